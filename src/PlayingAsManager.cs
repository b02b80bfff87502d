/*
 * Switches the side label and icon. Choosing Germany shows startChoices and hides startOnly;
 * choosing the U.S.A. does the reverse.
 */
using UnityEngine;

public class PlayingAsManager : MonoBehaviour {
	public UILabel playingAsLabel;
	public UISprite playingAsSprite;
	public GameObject startOnly;
	public GameObject startChoices;
	public void PlayAsAxis()
	{
		playingAsLabel.text = "playing as: germany";
		
		playingAsSprite.spriteName = "HUD_icon_turn_germany";
		
		startOnly.SetActive(false);
		startChoices.SetActive(true);
	}
	
	
	public void PlayAsUSA()
	{
		playingAsLabel.text = "playing as: U.S.A.";
		
		playingAsSprite.spriteName = "HUD_icon_turn_USA";
		
		startOnly.SetActive(true);
		startChoices.SetActive(false);
	}
}
