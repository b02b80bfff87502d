using UnityEngine;
using Utilities;

/// <summary>
/// Script on the border icons of bridges. If a bridge can be blown up, these icons
/// are used to represent what side of the river the bridge is on (and thus what
/// area will be destroyed) and what the score will be at the end.
/// </summary>
public class BridgeChoice : MonoBehaviour {

    void Start() {

    }

    void Update() {

    }
}
