/*
 * Copies the static GameSetupData settings onto the UI toggles when the panel wakes. Each toggle
 * or button callback is then forwarded straight to the matching GameSetupData setter, so the panel
 * itself keeps no settings.
 */
using UnityEngine;

public class SettingsPanel : MonoBehaviour {
	public UIToggle soundToggle;
	public UIToggle musicToggle;
	public UIToggle endTurnToggle;
	public UIToggle slowToggle;
	public UIToggle mediumToggle;
	public UIToggle fastToggle;
	
	bool initialised = false;
	
	void Awake()
	{
		soundToggle.value = GameSetupData.soundOn;
		musicToggle.value = GameSetupData.musicOn;
		endTurnToggle.value = GameSetupData.endTurnOn;
		
		// Only the toggle for the stored choice is set true; any value other than 0, 1 or 2 leaves
		// all three speed toggles as they were.
		switch(GameSetupData.animChoice)
		{
			case 0: slowToggle.value = true; break;
			case 1: mediumToggle.value = true; break;
			case 2: fastToggle.value = true; break;
		}		
	}
	
	public void HidePanel()
	{
		gameObject.SetActive(false);
	}
	
	public void SetAnimSpeedSlow()
	{
		GameSetupData.SetAnimSpeedSlow();
	}
	public void SetAnimSpeedNormal()
	{
		GameSetupData.SetAnimSpeedNormal();
	}
	public void SetAnimSpeedFast()
	{
		GameSetupData.SetAnimSpeedFast();
	}
	public void SetSound(bool value)
	{
		GameSetupData.SetSound(value);
	}
	public void SetMusic(bool value)
	{
		GameSetupData.SetMusic(value);
	}
	public void SetEndConfirm(bool value)
	{
		GameSetupData.SetEndConfirm(value);
	}
}
