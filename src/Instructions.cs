/*
 * Shows a one-line instruction for the current game phase in a label, rewriting it each time
 * GamePhaseManager announces a new phase.
 */
using UnityEngine;

public class Instructions : MonoBehaviour {

		public UILabel label;

		/// <summary>
		/// Found once in Start; OnDestroy unsubscribes only if it was set.
		/// </summary>
		GamePhaseManager gamePhaseManager;
		
	// Use this for initialization
	void Start () {

			if (gamePhaseManager == null)
			{
				gamePhaseManager = FindObjectOfType<GamePhaseManager>();	
			}

			gamePhaseManager.nextPhaseStartNotifier += new GamePhaseManager.NextPhaseStart(NewPhase);

			// Called directly so the label matches the phase already running when this object
			// starts, before any notification arrives.
			NewPhase (true);
	
	}	

	void OnDestroy()
	{
		if (gamePhaseManager != null)
		{
			// A fresh delegate removes the earlier one because delegates compare equal by target
			// and method.
			gamePhaseManager.nextPhaseStartNotifier -= new GamePhaseManager.NextPhaseStart(NewPhase);
		}
	}

	void NewPhase(bool reset)
	{
		// Cleared first, so the cohesion phases and any phase not listed leave the label empty.
		label.text = string.Empty;
		
		switch (gamePhaseManager.phase)
		{
			case GamePhaseManager.GamePhase.START:
					label.text = "View your cards by clicking on the bottom left."; 
				break;
			case GamePhaseManager.GamePhase.GERMAN_COHESION:
			case GamePhaseManager.GamePhase.AMERICAN_COHESION:
				break;
			// In each side's draw, movement and combat phases, the AI.isAllied check picks between
			// that phase's action text and the shared opponent-turn text. The American phases show
			// the action text when it is false, and the German phases when it is true.
			case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
					if (AI.isAllied == false)
					{
							label.text = "Drag a unit from list onto the board to deploy. Available tiles will highlight in green.";
					}
					else
					{
							label.text = "Opponents turn, you may play any valid event cards during this phase."; 
					}
				break;
				
				case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
					if (AI.isAllied == true)
						{
								label.text = "Drag a unit from list onto the board to deploy. Available tiles will highlight in green.";
						}
						else
						{
							label.text = "Opponents turn, you may play any valid event cards during this phase."; 
						}
				break;
				
			case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
					if (AI.isAllied == false)
					{
						label.text = "Select a grid to view units. Drag from list onto board to move.";
					}else{
							label.text = "Opponents turn, you may play any valid event cards during this phase."; 
					}
				break;
				
				case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
					if (AI.isAllied == true)
						{
								label.text = "Select a grid to view units. Drag from list onto board to move.";
						}else{
							label.text = "Opponents turn, you may play any valid event cards during this phase."; 
						}
				break;
				
			case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
					if (AI.isAllied == false)
					{
						label.text = "Select a grid to view combat targets. Select a red highlighted tile to see defenders combat totals, and setup combat.";
					}else{
							label.text = "Opponents turn, you may play any valid event cards during this phase."; 
					}
				break;
				
				case GamePhaseManager.GamePhase.GERMAN_COMBAT:
					if (AI.isAllied == true)
						{
								label.text = "Select a grid to view combat targets. Select a red highlighted tile to see defenders combat totals, and setup combat.";
						}else{
							label.text = "Opponents turn, you may play any valid event cards during this phase."; 
						}
				break;
				
			default:
				break;
		}
}
}
