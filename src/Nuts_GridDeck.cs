/*
 * Keeps a UILabel showing how many cards are on the GridPosition of the same GameObject, and
 * rewrites it on every card added or removed event.
 */
using UnityEngine;

public class Nuts_GridDeck : MonoBehaviour {

	private GridPosition gridPosition;

	public UILabel counter;

	// Use this for initialization
	void Start () {
		if (gridPosition == null) {
			gridPosition = gameObject.GetComponent<GridPosition>();
		};
		if (gridPosition != null) {
			gridPosition.cardAddedToGrid += CardAddedToGrid;
			gridPosition.cardRemovedFromGrid += CardRemovedFromGrid;
		};
	}
	
	void OnDestroy() {
		if (gridPosition != null) {
			gridPosition.cardAddedToGrid -= CardAddedToGrid;
			gridPosition.cardRemovedFromGrid -= CardRemovedFromGrid;
		};
	}

	void CardAddedToGrid(GridPosition gridPosition, object card) {
		UpdateNumber();
	}
	void CardRemovedFromGrid(GridPosition gridPosition, object card) {
		UpdateNumber();
	}

	void UpdateNumber() {
		// Not called from Start, so the label keeps its initial text until the first add or
		// remove.
		counter.text = gridPosition.cards.Count.ToString();
	}
}
