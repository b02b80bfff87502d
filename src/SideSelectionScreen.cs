/*
 * Shows or hides the side selection screen by toggling its GameObject.
 */
using UnityEngine;

public class SideSelectionScreen : MonoBehaviour {
	public void SideSelected()
	{
		gameObject.SetActive(false);
	}	
	
	public void OpenScreen()
	{
		gameObject.SetActive(true);
	}
}
