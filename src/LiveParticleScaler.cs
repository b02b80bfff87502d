using UnityEngine;

/// <summary>
/// Sits on a combat shot particle effect and scales it to the container it is shown in.
/// </summary>
public class LiveParticleScaler : MonoBehaviour
{
    /// <summary>
    /// scale is the container width over the base width of 200; flip mirrors the effect
    /// horizontally so that it points at the other side.
    /// </summary>
    public void SetScale(float scale, bool flip)
    {
        gameObject.transform.localScale = new Vector3(flip ? -scale : scale, scale, scale);
    }
}
