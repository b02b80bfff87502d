/*
 * Reacts to cards entering and leaving the GridPosition it is attached to. When a unit lands on a
 * dead-card pile while a famous general is in play, it gathers that side's famous general cards
 * tied to the unit's division. If no unit or card data of that division is left, it removes those
 * generals. Cards taken off a dead pile are deactivated and their attached events destroyed.
 * divisionToLookFor is shared state: it is written just before FindCardsOfDivision is used as a
 * FindAll predicate.
 */
using UnityEngine;
using SolneNixRedBlueTools;
using System.Collections.Generic;
using System;

public class Nuts_Container : MonoBehaviour {

	public GridPosition gridPosition;
	public bool isDeadCardPile;

	private GamePhaseManager gamePhaseManager;
	private GameGridManager gameGridManager;
	private CardListManager cardListManager;
	private DeckManagers deckManager;

	// Use this for initialization
	void Start () {
		// Falls back to a GridPosition on the same GameObject. If there is none, no events are
		// subscribed and neither handler ever runs.
		if (gridPosition == null) {
			gridPosition = gameObject.GetComponent<GridPosition>();
		};
		if (gridPosition != null) {
			gridPosition.cardAddedToGrid += CardAddedToGrid;
			gridPosition.cardRemovedFromGrid += CardRemovedFromGrid;
		};
	}

	/// <summary>
	/// Mirrors the subscriptions made in Start so a destroyed container receives no further
	/// callbacks.
	/// </summary>
	void OnDestroy() {
		if (gridPosition != null) {
			gridPosition.cardAddedToGrid -= CardAddedToGrid;
			gridPosition.cardRemovedFromGrid -= CardRemovedFromGrid;
		};
	}

	void CardAddedToGrid(GridPosition gridPosition, object card) {
		if (gameGridManager == null) {
			gameGridManager = FindObjectOfType<GameGridManager>();
		};
		// Exact type comparison, so only objects whose runtime type is exactly Card are handled.
		if (card.GetType() == typeof(Card)) {
			Card baseCard = card as Card;
			if (baseCard.isUnit) {
				if (isDeadCardPile && gameGridManager.famousGeneralInPlay) {
					RemoveFamousGeneralIfDivisionDestroyed(baseCard);
				}
			}
		}
	}

	void CardRemovedFromGrid(GridPosition gridPosition, object card) {
		if (card.GetType() == typeof(Card)) {
			Card baseCard = card as Card;
			// Only dead-card piles deactivate a card as it leaves; other containers leave it
			// untouched.
			if (isDeadCardPile) {
                baseCard.gameObject.SetActive(false);
				baseCard.DestroyAttachedEvents();
			}
		}
	}

	/// <summary>
	/// FindCardsOfDivision takes no division parameter, so the division it matches is passed
	/// through this field.
	/// </summary>
	int divisionToLookFor;
	void RemoveFamousGeneralIfDivisionDestroyed(Card card) {
		if (gameGridManager == null) {
			gameGridManager = FindObjectOfType<GameGridManager>();
		};
		if (cardListManager == null) {
			cardListManager = FindObjectOfType<CardListManager>();
		}
        if (deckManager == null) {
            deckManager = FindObjectOfType<DeckManagers>();
        };
		List<Card> famousGeneralsInPlay = new List<Card>();
		if (card.isAllied) {
			List<object> alliedCards = gameGridManager.globalGrid.FindAll(Nuts_GridPosition.FindAllied);
			foreach(Card gridCard in alliedCards) {
				// Only these three named generals count on the allied side, and only when their
				// eventSelectedDivision equals the destroyed unit's division.
				switch (gridCard.eventData.name) {
				case "Famous General: Gavin":
				case "Famous General: Clarke":
				case "Famous General: Middleton":
					if (gridCard.eventSelectedDivision == card.data.division)
						famousGeneralsInPlay.Add(gridCard);
					break;
				default:
					break;
				}
			}
		} else {
			List<object> axisCards = gameGridManager.globalGrid.FindAll(Nuts_GridPosition.FindAxis);
			foreach(Card gridCard in axisCards) {
				switch (gridCard.eventData.name) {
				case "Famous General: Bayerlein":
				case "Famous General: FM Model":
				case "Famous SS General: Peiper":
					if (gridCard.eventSelectedDivision == card.data.division)
						famousGeneralsInPlay.Add(gridCard);
					break;
				}
			}
		}
		// With no matching general there is nothing to remove, so the division search is skipped.
		if (famousGeneralsInPlay == null || famousGeneralsInPlay.Count == 0) {
			return;
		};
		if (card.isAllied) {
			// Any remaining match keeps the generals, whether it is a unit Card or a CardData of
			// the division, as found by gameGridManager.FindAll.
			divisionToLookFor = card.data.division;
			List<object> foundCards = gameGridManager.FindAll(FindCardsOfDivision);
			if (foundCards != null && foundCards.Count > 0) {
				return;
			}
		} else {
			divisionToLookFor = card.data.division;
			List<object> foundCards = gameGridManager.FindAll(FindCardsOfDivision);
			if (foundCards != null && foundCards.Count > 0) {
				return;
			}
		}
		// Example: a division-2 unit reaches the pile, Gavin has division 2 selected, and no other
		// division-2 unit or card data is found, so Gavin is removed.
		foreach (Card famousGeneralCard in famousGeneralsInPlay) {
			gameGridManager.RemoveFamousGeneralCard(famousGeneralCard);
		};
	}

	public void RemoveCardFromArea(Card card) {
		if (gridPosition != null && card != null) {
			gridPosition.RemoveCardFromArea(card);
		}
	}

	/// <summary>
	/// A Card matches only if it is a unit of divisionToLookFor; a CardData matches on division
	/// alone. Any other type returns false.
	/// </summary>
	public bool FindCardsOfDivision(object card) {
		if (card.GetType() == typeof(Card)) {
			Card baseCard = card as Card;
			if(baseCard.isUnit && baseCard.data.division == divisionToLookFor)
				return true;
		} else if (card.GetType() == typeof(CardData)) {
			CardData baseCard = card as CardData;
			if (baseCard.division == divisionToLookFor) {
				return true;
			}
		};
		return false;
	}

	public List<object> FindAll(Predicate<object> match) {
		return gridPosition.FindAll( match );
	}
}
