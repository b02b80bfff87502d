/*
 * Toggleable division tile. Each press flips its tick and adds itself to, or removes itself from,
 * the event selection, which keeps at most one division selected.
 */
using UnityEngine;

public class EventDivisionSelectionDisplay : MonoBehaviour {

	private GamePhaseManager gamePhaseManager;
	
	public DivisionDisplay divisionDisplay;
	public UISprite tickSprite;
	private bool selected;

	/// <summary>
	/// Stays -1 until SetDivision runs. EventSelection reads this value to report the chosen
	/// division on commit.
	/// </summary>
	public int divisionDisplayed = -1;
	
	void OnPress(bool isDown) {
		
		
		if(gamePhaseManager == null) {			
			gamePhaseManager = FindObjectOfType<GamePhaseManager>();
		}
		
		if(isDown) {
			// The tick state is changed locally first, and then the event selection is told about
			// it.
			if(selected) {
				Unselect();
				gamePhaseManager.eventSelection.RemoveDivisionSelection(this);
			} else {
				Select();
				gamePhaseManager.eventSelection.AddDivisionSelection(this);
			}
		}
	}
	
	public void SetDivision(int division) {
		divisionDisplayed = division;
		divisionDisplay.ShowDivision(division);
	}
	
	public void Select() {
		selected = true;
		tickSprite.enabled = true;
	}
	
	public void Unselect() {
		selected = false;
		tickSprite.enabled = false;
	}
}
