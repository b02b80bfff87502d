/*
 * One of a linked pair of side-choice cards. Pressing it selects this side, tells PlayingAsManager
 * and GameSetupData which side the player takes, and greys out the other card. Start applies the
 * inspector's isSelected value, so the pair's visuals begin in a consistent state.
 */
using UnityEngine;

public class SideChoiceCard : MonoBehaviour {
	public UISprite cardSprite;
	public UISprite buttonSprite;
	public UILabel buttonLabel;
	public UISprite highlightSprite;
	
	public SideChoiceCard otherSideChoice;
	
	public bool isSelected = false;
	public bool isAllied;
	
	public PlayingAsManager playingAsManager;
	public GameSetupData gameSetupData;

	void Start () {
		if(isSelected)
		{
			Select();
		}
		else
		{
			Unselect();
		}
	}
	
	void OnPress()
	{
		Select();
		// Unselect only changes visuals, so the other card does not push its side to the managers
		// and overwrite this choice.
		otherSideChoice.Unselect();		
	}
	
	public void Select()
	{
		if(isAllied)
		{
			playingAsManager.PlayAsUSA();
			gameSetupData.SetPlayerAllied();
		}
		else
		{
			playingAsManager.PlayAsAxis();
			gameSetupData.SetPlayerAxis();
		}
		
		isSelected=true;
		cardSprite.color = Color.white;
		buttonSprite.color = Color.white;
		buttonLabel.color = Color.white;
		highlightSprite.enabled = true;
	}
	
	public void Unselect()
	{
		isSelected = false;
		cardSprite.color = Color.gray;
		buttonSprite.color = Color.gray;
		buttonLabel.color = Color.gray;
		highlightSprite.enabled = false;
	}
}
