using UnityEngine;
using SolneNixRedBlueTools;

/// <summary>
/// Empty component with no behaviour.
/// </summary>
public class Nuts_Formation : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
