/*
 * Empty MonoBehaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;
using SolneNixRedBlueTools;

public class Nuts_GameModifiers : MonoBehaviour
{
	void Start() {
	
	}
	
	void Update() {
	
	}
}
