using UnityEngine;

public class BinScript : MonoBehaviour
{
    /// <summary>
    /// Empty constructor; Unity creates MonoBehaviours itself and doesn't pass arguments.
    /// </summary>
    public BinScript()
    {

    }
    // Use this for initialization
    void Start()
    {
    }
	
    // Update is called once per frame
    void Update()
    {
	
    }
}
