/*
 * Choice button: Setup stores a label and a number, and pressing the button passes that number to
 * the event selection's MakeChoice.
 */
using UnityEngine;

public class EventChoiceSelectionDisplay : MonoBehaviour {

	private GamePhaseManager gamePhaseManager;

	public UILabel choiceLabel;
	
	public int choice;
	
	void OnPress(bool isDown) {
		
		// The manager is looked up on the first press and cached after that.
		if(gamePhaseManager == null) {			
			gamePhaseManager = FindObjectOfType<GamePhaseManager>();
		}
		
		if(isDown) {
			gamePhaseManager.eventSelection.MakeChoice(choice);
		}
	}
	
	public void Setup(string label, int choiceType) {
		choiceLabel.text = label;
		choice = choiceType;
	}

}
