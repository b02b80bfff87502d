/*
 * Manages one side's hand. It subscribes to its GridPosition's add and remove events. On each
 * change during either draw-and-reinforcement phase, it re-evaluates placement for every card and
 * the allowed-units highlight. After any change it updates the next-turn status and either the
 * opponent fan or the player count labels, depending on whether isAllied matches AI.isAllied. It
 * then asks the grid to reposition two frames later. ShowEventCards and ShowUnitCards toggle card
 * visibility by type before the same reposition.
 */
using UnityEngine;
using System.Collections;

public class Nuts_GridHand : MonoBehaviour {

	private GridPosition gridPosition;

	public GameObject handLocation;
	public CardListManager cardListManager;
	public TestFan opponentFanManager;
	private GamePhaseManager gamePhaseManager;
	public UISprite highlightSprite;

	public bool isAllied;
	public UILabel playerHandUnitCountLabel;
	public UILabel playerHandEventCountLabel;

	// Use this for initialization
	void Start () 
	{
		if (gridPosition == null) {
			gridPosition = gameObject.GetComponent<GridPosition>();
		};
		if (gridPosition != null) {
			gridPosition.cardAddedToGrid += CardAddedToGrid;
			gridPosition.cardRemovedFromGrid += CardRemovedFromGrid;
		};
		if (gamePhaseManager == null) {
			gamePhaseManager = FindObjectOfType<GamePhaseManager>();
		};
		// Called for either side at start, so opponentFanManager must be assigned on both hands.
		UpdateOpponentCardHand();
	}

	void OnDestroy() {
		if (gridPosition != null) {
			gridPosition.cardAddedToGrid -= CardAddedToGrid;
			gridPosition.cardRemovedFromGrid -= CardRemovedFromGrid;
		};
	}

	/// <summary>
	/// The grid reposition is requested only after two frame ends, so it comes after the SetActive
	/// changes its caller has just made.
	/// </summary>
	IEnumerator RepositionGrid() {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		gridPosition.grid.repositionNow = true;
	}

	public int GetEventCardCount() {
		var foundCards = gridPosition.FindAll(Nuts_GridPosition.FindEvents);
		return foundCards.Count;
	}

	public int GetUnitCardCount() {
		var foundCards = gridPosition.FindAll(Nuts_GridPosition.FindUnits);
		return foundCards.Count;
	}
	
	public System.Collections.Generic.List<object> GetPlaceableUnitCardsInHand() {
		return gridPosition.FindAll(FindPlaceableUnits);
	}

	public void ShowEventCards() {
		var foundCards = gridPosition.FindAll(Nuts_GridPosition.FindEvents);
		// Each card is cast to Card. Event cards are refreshed and shown, and all others are
		// hidden.
		foreach(Card card in gridPosition.cards) {
			if (foundCards.Contains(card)) {
				card.Refresh();
				NGUITools.SetActive(card.gameObject, true);
			} else {
				NGUITools.SetActive(card.gameObject, false);
			}
		}
		StartCoroutine(RepositionGrid());
	}

	public void ShowUnitCards() {
		var foundCards = gridPosition.FindAll(Nuts_GridPosition.FindUnits);
		foreach(Card card in gridPosition.cards) {
			if (foundCards.Contains(card)) {
				NGUITools.SetActive(card.gameObject, true);
			} else {
				NGUITools.SetActive(card.gameObject, false);
			}
		}
		StartCoroutine(RepositionGrid());
	}

	/// <summary>
	/// A unit counts as placeable when gridsCanPlace or alternateGridsCanPlace has at least one
	/// entry; anything that is not exactly a Card is rejected.
	/// </summary>
	static bool FindPlaceableUnits(object card) {
		if (card.GetType() == typeof(Card)) {
			Card baseCard = card as Card;
			return baseCard.isUnit && (baseCard.gridsCanPlace.Count > 0 || baseCard.alternateGridsCanPlace.Count > 0);
		} else {
			return false;
		}
	}

	public System.Collections.Generic.List<object> FindAll(System.Predicate<object> match) {
        return gridPosition.FindAll( match );
	}
 
	public void UpdateUnitsAllowedHighlight() {
		// Only the hand whose side differs from AI.isAllied can light up; the AI side's hand
		// always has its highlight off.
		if (AI.isAllied != isAllied) {
			var allowedCards = FindAll(Nuts_GridPosition.FindAllowed);
			if (allowedCards != null && allowedCards.Count > 0) {
				// Narrows the allowed cards to units. An empty result turns the highlight off
				// below.
				allowedCards = allowedCards.FindAll(Nuts_GridPosition.FindUnits);
			};
			if (allowedCards != null) {
				highlightSprite.enabled = allowedCards.Count > 0;
			} else {
				highlightSprite.enabled = false;
			};
		} else {
			highlightSprite.enabled = false;
		};
	}
	
	void UpdateOpponentCardHand() {
		// The fan shows the total card count, units and events together.
		opponentFanManager.numberOfCards = gridPosition.cards.Count;
		opponentFanManager.UpdateHandDisplay();
	}

	void UpdatePlayerCardHand() {
		playerHandUnitCountLabel.text = GetUnitCardCount().ToString();
		playerHandEventCountLabel.text = GetEventCardCount().ToString();
	}

	void CardAddedToGrid(GridPosition gridPosition, object card) {
		if (gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT || gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT) {
			// The gridPosition parameter hides the field, so this loop walks the grid that raised
			// the event.
			foreach (var _card in gridPosition.cards) {
				if (_card.GetType() == typeof(Card)) {
					Card baseCard = _card as Card;
					baseCard.EvaluateIsPlaceable(false);
					baseCard.Refresh();
				}
			}
			UpdateUnitsAllowedHighlight();
		}
		gamePhaseManager.UpdateNextTurnStatus();
		// Example: AI.isAllied true and isAllied true updates the fan; if they differ, the unit
		// and event labels are updated instead.
		if (AI.isAllied == isAllied) {
			UpdateOpponentCardHand();
		} else {
			UpdatePlayerCardHand();
		}
		StartCoroutine(RepositionGrid());
	}
	
	void CardRemovedFromGrid(GridPosition gridPosition, object card) {
		// Same steps as CardAddedToGrid, so a removal refreshes placement, status and displays
		// exactly as an addition does.
		if (gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT || gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT) {
			foreach (var _card in gridPosition.cards) {
				if (_card.GetType() == typeof(Card)) {
					Card baseCard = _card as Card;
					baseCard.EvaluateIsPlaceable(false);
					baseCard.Refresh();
				}
			}
			UpdateUnitsAllowedHighlight();
		}
		gamePhaseManager.UpdateNextTurnStatus();
		if (AI.isAllied == isAllied) {
			UpdateOpponentCardHand();
		} else {
			UpdatePlayerCardHand();
		}
		StartCoroutine(RepositionGrid());
	}
}
