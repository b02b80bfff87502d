using UnityEngine;

/// <summary>
/// Script to disable object on mobile devices. Used for example, to prevent
/// hover event support from adding overwhelming amounts of UI sound SFX triggers.
/// </summary>
public class DisableForMobile : MonoBehaviour {

    void Start() {
        // Start runs after Awake, so this object's Awake calls still happen first.
        if (Application.isMobilePlatform) {
            gameObject.SetActive(false);
        }
    }
}
