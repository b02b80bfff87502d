/*
 * Drives a modal panel where the player answers an event by picking cards, a division or a
 * numbered choice. SetupDivisions or Setup fills the panel and nulls every callback delegate, so
 * callers must assign the delegate they need after setup. AddSelection, RemoveSelection,
 * AddDivisionSelection and MakeChoice update the selection and toggle the commit button.
 * CommitToSelection hides the panel, sends the cards back to originalTable, fires the delegate
 * that matches unitSelectionType and destroys the generated tiles; CancelEventSelection undoes
 * setup without firing. Modes 0 and 4 pick one card, modes 1, 5 and 6 pick several, and mode 2
 * offers Move or Sabotage.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventSelection : MonoBehaviour {

	/// <summary>
	/// Holds the cards that Setup moved into the panel, so that commit and cancel can walk the list
	/// and move them back. SetupDivisions sets it to null.
	/// </summary>
	private List<object> cardsCanSelect;
	
	public UITable table;
	/// <summary>
	/// The cards return to this table, and its Card children are hidden whenever a setup runs.
	/// </summary>
	public UITable originalTable;

	private Card selectedCard;
	/// <summary>
	/// selectedCard serves modes 0 and 4, and selectedCards serves modes 1, 5 and 6. Setup creates
	/// selectedCards only for modes 1, 5 and 6.
	/// </summary>
	private List<Card> selectedCards;
	
	private EventDivisionSelectionDisplay selectedDivision;
	
	public GameObject eventCommitButton;
	public GameObject eventCancelButton;
	public UILabel titleLabel;
	public UILabel promptLabel;
	
	public GameObject divisionSelectionPrefab;
	
	public delegate void DivisionSelected(int divisionSelected);
	public DivisionSelected divisionSelected;
	
	
	public GameObject choiceSelectionPrefab;
	
	public delegate void CardSelected(Card cardSelected);
	public CardSelected cardSelected;
	
	public delegate void CardsSelected(List<Card> selectedCards);
	public CardsSelected cardsSelected;
	
	public delegate void ChoiceMade(int choice);
	public ChoiceMade choiceMade;
	public int unitSelectionType;
	
	/// <summary>
	/// Holds the last value passed to MakeChoice. It is reset to 0 only when a non-bridge commit
	/// runs while a card or card list is held.
	/// </summary>
	public int choiceMadeValue;
	
	public GameObject bridgeChoice;
	
	/// <summary>
	/// Tiles instantiated by SetupDivisions and by Setup's mode 2. Commit and cancel destroy them
	/// and clear these lists.
	/// </summary>
	private List<GameObject> divisionSelections = new List<GameObject>();
	private List<GameObject> choiceSelections = new List<GameObject>();

	public void SetupDivisions(List<int> possibleDivisions, string eventName, string eventPrompt) {
	
		// Callbacks left over from a previous event are dropped here, so they must be assigned
		// after this call.
		divisionSelected = null;
		cardSelected = null;
		cardsSelected = null;
		choiceMade = null;
		
		bridgeChoice.SetActive(false);
		
		
		eventCancelButton.SetActive(true);
		
		// Hides the cards still under originalTable while the panel is open.
		Card[] cards = originalTable.GetComponentsInChildren<Card>();
		foreach(Card card in cards) {
			NGUITools.SetActive(card.gameObject, false);
		}
		
		selectedCard = null;
		selectedDivision = null;
		
		// With no divisions the panel is never activated, although the callbacks have already been
		// cleared and the cards hidden.
		if(possibleDivisions == null || possibleDivisions.Count == 0) {
			return;
		}
				
		cardsCanSelect = null;
		
		table.repositionNow = true;
		gameObject.SetActive(true);
		eventCommitButton.SetActive(false);
		
		titleLabel.text = eventName;
		promptLabel.text = eventPrompt;
		
		foreach(int availableDivision in possibleDivisions) {
						
			// Each tile is tracked so that commit or cancel can destroy it.
			GameObject eventDivision = NGUITools.AddChild(table.gameObject, divisionSelectionPrefab);
			divisionSelections.Add(eventDivision);
			
			EventDivisionSelectionDisplay eventDivSelection = eventDivision.GetComponentInChildren<EventDivisionSelectionDisplay>();
			eventDivSelection.SetDivision(availableDivision);
		}
		
	}
	
	public void Setup(List<object> possibleReformCards, string eventName, string eventPrompt, int selectionType = 0, bool showCancel = false, bool hasValidBridge = false) {
		
		divisionSelected = null;
		cardSelected = null;
		cardsSelected = null;
		choiceMade = null;
		
		bridgeChoice.SetActive(false);
		
		// Cancel visibility follows showCancel, but modes 1, 2 and 6 force it off below.
		eventCancelButton.SetActive(showCancel);
		unitSelectionType = selectionType;
		
		Card[] cards = originalTable.GetComponentsInChildren<Card>();
		foreach(Card card in cards) {
			NGUITools.SetActive(card.gameObject, false);
		}
		
		selectedCard = null;
		selectedDivision = null;		
		
		// Modes 1 and 6 collect several cards without a cancel option, and mode 5 collects several
		// cards but keeps the cancel setting.
		if(unitSelectionType == 1 || unitSelectionType == 6) {
			eventCancelButton.SetActive(false);
			selectedCards = new List<Card>();
		} else if(selectionType == 2) {
			eventCancelButton.SetActive(false);			
		} else if(unitSelectionType == 5) {
			selectedCards = new List<Card>();
		}
		

		
		//needs to be card selection or All Units card selection or Various
		if(unitSelectionType == 0 || unitSelectionType == 1 || unitSelectionType == 4 || unitSelectionType == 5 || unitSelectionType == 6) {
				
			// A null or empty card list returns before the panel is activated or labelled.
			if(possibleReformCards == null || possibleReformCards.Count == 0) {
				return;
			}
					
			cardsCanSelect = possibleReformCards;
		
			// The foreach casts each object to Card, so any element that is not a Card throws
			// InvalidCastException.
			foreach(Card reformable in possibleReformCards) {
				
				reformable.inEventPanel = true;
				reformable.Unselect();
				reformable.gameObject.SetActive(true);
				
				// The card is reparented into the panel table. MarkParentAsChanged lets NGUI
				// widgets pick up their new panel.
				reformable.gameObject.transform.parent = table.gameObject.transform;
				NGUITools.MarkParentAsChanged(reformable.gameObject);
				
				reformable.Refresh();
				
				reformable.unavaliableOverlay.enabled = false;
				
				// Mode 1 labels each card with the name of its grid position object, or leaves the
				// label blank when there is none.
				if(unitSelectionType == 1) {
					
					Nuts_GridPosition nutsGrid = reformable.GetNutsGrid();
					
					if(nutsGrid != null) {
						reformable.locationLabel.text = nutsGrid.gameObject.name;
					} else {
						reformable.locationLabel.text = string.Empty;
					}
				}
			}
			
			// Mode 4 with a valid bridge adds the bridge button. Its choice number 0 is not used,
			// because MakeChoice in mode 4 clears selectedCard and commits.
			if(unitSelectionType == 4 && hasValidBridge) {
				bridgeChoice.SetActive(true);
				EventChoiceSelectionDisplay bridgeSelect = bridgeChoice.GetComponent<EventChoiceSelectionDisplay>();
				bridgeSelect.Setup("Bridge Name", 0);
			}
			
			
		} else if(unitSelectionType == 2) {
			
			// Move is omitted only for this exact prompt text, so the caller's prompt must match
			// character for character.
			if(eventPrompt != "Select to reduce infantry value by 1, (unit has no valid locations to move)") {
				
				GameObject moveSelection = NGUITools.AddChild(table.gameObject, choiceSelectionPrefab);
				EventChoiceSelectionDisplay eventMoveChoice = moveSelection.GetComponent<EventChoiceSelectionDisplay>();
				eventMoveChoice.Setup("Move", 1);
				choiceSelections.Add(moveSelection);
			}
			
			// Sabotage is always offered in mode 2. Move reports 1 and Sabotage reports 2 through
			// choiceMade.
			GameObject sabotageSelection = NGUITools.AddChild(table.gameObject, choiceSelectionPrefab);
			EventChoiceSelectionDisplay eventSabotageChoice = sabotageSelection.GetComponent<EventChoiceSelectionDisplay>();
			eventSabotageChoice.Setup("Sabotage", 2);
			choiceSelections.Add(sabotageSelection);
			
		}
		
		// Mode values with no branch above also reach this point and show only the title and
		// prompt.
		table.repositionNow = true;
		gameObject.SetActive(true);
		eventCommitButton.SetActive(false);
		
		titleLabel.text = eventName;
		promptLabel.text = eventPrompt;
		
		
	}
	
	/// <summary>
	/// Runs before a card is added in mode 1. It drops each selected card whose division or grid
	/// position differs from the new card, or drops all of them when the new card's division is 0.
	/// For example, with cards selected from division 5 at square A, adding a division 5 card at
	/// square B removes them all.
	/// </summary>
	private void ClearInvalidBugoutConfusionSelections(Card card) {
		
		// Walks the list backwards so that removing an entry does not shift entries not yet
		// visited.
		for(int i = selectedCards.Count-1;i>=0;i--) {
			Card card2 = selectedCards[i];
			if(card.data.division == 0 || card.data.division != card2.data.division || card2.GetNutsGrid() != card.GetNutsGrid()) {
				card2.Unselect();
				selectedCards.Remove(card2);
			}
		}
	}
	
	public void AddSelection(Card cardToAdd) {
		
		// Modes 0 and 4 overwrite the single selection without unselecting the previous card.
		if(unitSelectionType == 0 || unitSelectionType == 4) {
			selectedCard = cardToAdd;
			eventCommitButton.SetActive(true);
		} else if(unitSelectionType == 1) {
			
			if(selectedCards.Count > 0) {
				ClearInvalidBugoutConfusionSelections(cardToAdd);
			}
			
			selectedCards.Add(cardToAdd);
			eventCommitButton.SetActive(true);
		} else if(unitSelectionType == 5) {
			selectedCards.Add(cardToAdd);
			eventCommitButton.SetActive(true);
		} else if(unitSelectionType == 6) {
			// Mode 6 keeps at most two cards, so a third drops the oldest first. For example, [A,
			// B] plus C gives [B, C].
			if(selectedCards.Count == 2) {
				Card firstCard = selectedCards[0];
				firstCard.Unselect();
				RemoveSelection(firstCard);
			}
			selectedCards.Add(cardToAdd);
			eventCommitButton.SetActive(true);
		}
		
	}
	
	public void RemoveSelection(Card cardToRemove) {
		
		if(unitSelectionType == 0 || unitSelectionType == 4) {
			// Clears the selection only when the card is the current one, so removing any other
			// card leaves it untouched.
			if(selectedCard == cardToRemove) {
				selectedCard = null;
				eventCommitButton.SetActive(false);
			}
		} else if(unitSelectionType == 1 || unitSelectionType == 5 || unitSelectionType == 6) {
			if(selectedCards.Contains(cardToRemove)) {
				selectedCards.Remove(cardToRemove);
				
				// Commit stays available while at least one card remains selected.
				if(selectedCards.Count == 0) {
					eventCommitButton.SetActive(false);
				}
			}
		}
		
	}
	
	public void AddDivisionSelection(EventDivisionSelectionDisplay divisionSelection) {
		
		// Only one division can be selected: the previous tile's tick is cleared before the new
		// tile is stored.
		if(selectedDivision != null) {
			selectedDivision.Unselect();
		}
		
		selectedDivision = divisionSelection;
		eventCommitButton.SetActive(true);
	}
	
	public void RemoveDivisionSelection(EventDivisionSelectionDisplay divisionSelection) {
		if(selectedDivision == divisionSelection) {
			selectedDivision.Unselect();
			selectedDivision = null;
			eventCommitButton.SetActive(false);
		}
	}
	
	public void MakeChoice(int choice) {
	
		
		// Choosing commits at once. In mode 4 the bridge is signalled by passing a null
		// selectedCard to cardSelected.
		if(unitSelectionType == 4) {
			//bridge choice
			selectedCard = null;
			CommitToSelection();
		} else {
		
			choiceMadeValue = choice;
			CommitToSelection();
		}
	}
	
	/// <summary>
	/// Moves the cards back to originalTable as active objects (commit leaves them inactive),
	/// destroys the tiles and hides the panel without firing any callback. Only cardSelected and
	/// divisionSelected are nulled here; the next setup nulls the rest.
	/// </summary>
	public void CancelEventSelection() {
		
		if(cardsCanSelect != null) {
			foreach(Card reformable in cardsCanSelect) {
				reformable.inEventPanel = false;
				reformable.Unselect();
				reformable.gameObject.SetActive(true);
				
				reformable.gameObject.transform.parent = originalTable.gameObject.transform;
				NGUITools.MarkParentAsChanged(reformable.gameObject);
				
				reformable.Refresh();	
				
				reformable.unavaliableOverlay.enabled = false;
			}
		}
		
		if(divisionSelections != null) {
			foreach(GameObject choice in divisionSelections) {
				Destroy(choice);
			}
			divisionSelections.Clear();
		}
		
		if(choiceSelections != null) {
			foreach(GameObject choice in choiceSelections) {
				Destroy(choice);
			}	
			
			choiceSelections.Clear();
		}
		
		cardSelected = null;
		divisionSelected = null;

		originalTable.repositionNow = true;
		gameObject.SetActive(false);
		
	}
	

	
	public void CommitToSelection() {
	
		
		// The mode is saved before any callback runs, because a callback that calls Setup would
		// change unitSelectionType.
		int currentUnitSelectionType = unitSelectionType;
		gameObject.SetActive(false);
		
		if(cardsCanSelect != null) {
			foreach(Card eventCard in cardsCanSelect) {
				eventCard.inEventPanel = false;
				eventCard.Unselect();
				// Cards go back inactive, whereas cancel reactivates them.
				eventCard.gameObject.SetActive(false);
				
				eventCard.gameObject.transform.parent = originalTable.gameObject.transform;
				NGUITools.MarkParentAsChanged(eventCard.gameObject);
				
				eventCard.Refresh();
				
				eventCard.unavaliableOverlay.enabled = false;
			}
			
			if(currentUnitSelectionType == 0 || currentUnitSelectionType == 4) {
				if(cardSelected != null) {
					cardSelected(selectedCard);
					// Each delegate is nulled after it is invoked, so it fires at most once per
					// event.
					cardSelected = null;
				}	
			} else if(currentUnitSelectionType == 1 || currentUnitSelectionType == 5 || currentUnitSelectionType == 6) {
				if(cardsSelected != null) {
					cardsSelected(selectedCards);
					cardsSelected = null;
				}	
			}
		}
		
		if(currentUnitSelectionType == 2) {
			
			
			// Choice tiles are destroyed before choiceMade is invoked.
			foreach(GameObject choice in choiceSelections) {
					Destroy(choice);
			}
			
				
			if(choiceMade != null) {
				choiceMade(choiceMadeValue);
				choiceMade = null;
			}
		
			choiceSelections.Clear();	
		}
		
		if(divisionSelections != null) {
			foreach(GameObject choice in divisionSelections) {
				Destroy(choice);
			}
			
			// The division callback needs both a handler and a picked tile, and it passes the
			// tile's division number.
			if(divisionSelected != null && selectedDivision != null) {
				divisionSelected(selectedDivision.divisionDisplayed);
				divisionSelected = null;
			}
			
			divisionSelections.Clear();
		}
		
		if(currentUnitSelectionType != 4) {
			// not for bridge events
			if(selectedCard != null || selectedCards != null) {
				cardSelected = null;
				cardsSelected = null;
				divisionSelected = null;
				choiceMade = null;
				selectedCard = null;
				selectedCards = null;
				choiceMadeValue = 0;
			}
		}
		// Lets originalTable lay out the returned cards.
		originalTable.repositionNow = true;
	}
	

}
