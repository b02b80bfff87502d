/*
 * Shows the objectives text for the chosen side and starts the game when dismissed. The counts 6
 * and 3 follow the same both-sides rule as VictoryAmount in Nuts_GridSixthPosition.
 */
using UnityEngine;

public class ObjectivesPanelManager : MonoBehaviour {
	public UILabel descriptionLabel;
	public DeckManagers deckManagers;
	bool allied;
	
	public void Setup(bool isAllied)
	{
		// The panel is activated first because GetDescriptionString adds the placement hint only
		// while this object is active.
		gameObject.SetActive(true);
		allied = isAllied;
		descriptionLabel.text = GetDescriptionString();
	}
	
	
	public string GetDescriptionString()
	{
		string descString = string.Empty;
		
		if (allied)
		{
			if (deckManagers.playingNorth && deckManagers.playingSouth)
			{
				descString = "Allow no more than 6 German mech units to pass the 5th row before the 15th turn";	
			}
			else	
			{
				descString = "Allow no more than 3 German mech units to pass the 5th row before the 15th turn";	
			}
		}
		else
		{
			if (deckManagers.playingNorth && deckManagers.playingSouth)
			{
				descString = "Move 6 German mech units beyond the 5th row\n\nWin before 15th turn";
			}
			else
			{
				descString = "Move 3 German mech units beyond the 5th row\n\nWin before 15th turn";
			}
		}
		
		// PauseScreenManager calls this method while the panel may be inactive, and in that case
		// the placement hint is left off.
		if (allied && gameObject.activeSelf)
		{
			descString += "\n\nYou may place your units in Towns or Cities during the start phase";
		}
		
		return descString;
	}

	/// <summary>
	/// Hides the panel before asking DeckManagers to start the game.
	/// </summary>
	public void Done()
	{
		gameObject.SetActive(false);
		deckManagers.StartGame();
	}
}
