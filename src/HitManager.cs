/*
 * Lets the player spread a pool of combat hits over candidate cards in a panel. Setup loads the
 * pool and the candidates. Enabling the panel moves the cards into the table and places forced
 * hits. AddHit and Undo change the pool, the hit history and the destroy list. Disabling calls
 * Close, which returns survivors to their grid and removes the dead. Once every card holds a hit,
 * OtherCardsHaveOneHit also spends hits on attached events that absorb them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HitManager	: MonoBehaviour
{
		public	UILabel					hitCounterLabel;
		public  UILabel 				hitAssignTitle;
		public  UILabel					hitAutoCounterAndInstructions;
	
		public	int						hitsToAllocate;
		/// <summary>
		/// Holds the caller's list itself, so cards removed here when they die also leave the
		/// caller's list.
		/// </summary>
		public	List<object>			validCards;
		public	List<object>			cardsToDestroy;
	
		/// <summary>
		/// Key is the absorbing event card and value is the card carrying it; each event absorbs
		/// one hit at most.
		/// </summary>
		public	Dictionary<Card,Card>	eventCardsToDestroy;
	
		public	UITable					previousGrid;
	
		public	UITable					table;

		public	UIButton				hitContinueButton;
	
		public	AttackSetupManager		attackSetupManager;	

		public  GameObject				panel;
		public  GameObject				undoButton;
	
		int	autoAssignedHits = 0;
	
		/// <summary>
		/// Cards in the order AddHit accepted them; Undo pops from the end, and event absorptions
		/// are never recorded here.
		/// </summary>
		List<object>  					hitAssignOrder = new List<object>();  
	
		public void Setup(int hitsToAssign, List<object> unitsToAssignTo,
		UITable grid, string hitTitleString)
		{
			// Init
			cardsToDestroy			= new List<object>();
			eventCardsToDestroy		= new Dictionary<Card, Card>();
	
			hitsToAllocate 			= hitsToAssign;
			autoAssignedHits		= 0;
			
			// Units to assign to
			validCards 				= unitsToAssignTo;
			
			// Attack order
			hitAssignOrder.Clear ();
			
			// Layout
			previousGrid			= grid;
			hitAssignTitle.text		= hitTitleString;
	
			UpdateLabel ();
			UpdateUndoAllowed ();
		}
			
		/// <summary>
		/// Places only hits the player has no choice about. If some card has zero hits and
		/// untouched cards do not outnumber the pool, each untouched card takes one: three
		/// untouched cards and four hits place three and leave one, while five and four place none.
		/// A lone candidate then takes hits until the pool empties or the card dies.
		/// </summary>
		void AutoAssignNonDecisions()
		{
			autoAssignedHits		= 0;
	
			// 1 hits automatic assignment
			if (OtherCardsHaveOneHit() == false)
			{
				List<Card>	zeroHitCards = new List<Card>();
	
				foreach (Card card in validCards)
				{
						if (card.hits == 0){
					zeroHitCards.Add(card);
						}
				}
	
				if (zeroHitCards.Count <= hitsToAllocate)
				{
					foreach (Card card in zeroHitCards)
					{
						AddHit (card);
						autoAssignedHits++;
					}
				}
			}
	
			// Assign all hits to the sole hitable card
			if (validCards.Count == 1)
			{
				Card	lastCard = validCards[0] as Card;
	
				// Without the cohesion break this loop would never end, since a refused AddHit
				// leaves hitsToAllocate unchanged.
				while (hitsToAllocate > 0 && validCards.Count > 0)
				{
						// AddHit refuses every hit on a card at zero cohesion or less, so the panel can only close.
						if (CohesionCheck.ValueForCard(lastCard) <= 0)
						{
								hitContinueButton.gameObject.SetActive(true);
								break;
						}
						AddHit (lastCard);
						autoAssignedHits++;
				}
			}
			
			UpdateLabel ();
	}
			

		/// <summary>
		/// Survivors go back under previousGrid, hidden. The lists are then set to null, so a
		/// second Close without a new Setup skips those blocks.
		/// </summary>
		public void Close()
		{
		
		if (validCards != null)
		{
			// With no candidate left, the attack setup is marked complete.
			if (validCards.Count == 0){
						attackSetupManager.SetAsComplete();
			}
		
			foreach (Card cards in validCards)
			{
				cards.gameObject.transform.parent = previousGrid.gameObject.transform;
				NGUITools.MarkParentAsChanged(cards.gameObject);
						cards.gameObject.SetActive (false);
						cards.inHitPanel = false;
						cards.Refresh ();
						cards.unavaliableOverlay.enabled = !cards.allowed;
			}
			
			validCards = null;
			
			hitAssignOrder.Clear();
		}
	
		GameGridManager cardGridManager = FindObjectOfType<GameGridManager>();
	
		if (cardsToDestroy != null)
		{
			GamePhaseManager gamePhaseManager = FindObjectOfType<GamePhaseManager>();
	
			foreach (Card card in cardsToDestroy)
			{
				attackSetupManager.RemoveCardFromBattle(card);
	
				// Do not record events involving infantry being destroyed in the first turn - need to re-add
				if (gamePhaseManager.isFirstTurn == true && card.data.isInfantry == true && card.data.isAllied == true)
				{
					gamePhaseManager.alliedInfantryEliminatedFirstTurn.Add(card);
	
					cardGridManager.deadCards.AddCardToArea(card);
	
					card.DestroyAttachedEvents();
				}
				else
				{
									cardGridManager.deadCards.AddCardToArea(card);
								}
			}
			
			cardsToDestroy = null;
			
			// The carrier card drops the modifier of each event that absorbed a hit.
			foreach (KeyValuePair<Card, Card> entry in eventCardsToDestroy)
			{
					entry.Value.DestroyAttachedEvent(entry.Key.eventData.statModifierToPlay, true);
			}
				
				eventCardsToDestroy = null;
			}
	
			// Hide grid cards
			Card[]		allCardsInGrid = table.gameObject.GetComponentsInChildren<Card>(true);
			
			foreach (Card c in allCardsInGrid)
			{
					c.gameObject.SetActive (false);
			}
	
		
		if (previousGrid != null)
		{
			previousGrid.repositionNow = true;
		}
		}
		
		/// <summary>
		/// The setter acts only on a change. Turning off calls Close before hiding the panel;
		/// turning on reparents the candidates under the table and runs automatic assignment.
		/// </summary>
		public bool isEnabled
		{
			get
			{
				return panel.activeSelf;
			}
		
		   	set
		   {
				if (isEnabled != value)
				{
							if (!value)
							{
								Close();
							}
							else
							{
								// With no card to take hits the panel can only close, as AddHit lets it once the pool empties.
								hitContinueButton.gameObject.SetActive(validCards.Count == 0);
	
										foreach (object obj in validCards)
								{
										Card card = obj as Card;
									
										if (card != null)
									{
												card.inHitPanel = true;
												card.Refresh ();
												card.unavaliableOverlay.enabled = false;
												card.gameObject.SetActive(true);
												card.gameObject.transform.parent = table.gameObject.transform;
												NGUITools.MarkParentAsChanged(card.gameObject);
												
												NGUITools.SetDirty(card.gameObject);
									}
								}
								
								table.repositionNow = true;
								table.enabled = true;
							
							OtherCardsHaveOneHit();
							AutoAssignNonDecisions();
							}
							
							panel.SetActive (value);
						}
			}
		}
		
		/// <summary>
		/// Ignored when the pool is empty, when the card is not a candidate, when it already has a
		/// hit while another card has none, or when its cohesion is zero or less. A killing hit
		/// queues the card for Close and drops it from the candidates.
		/// </summary>
		public void AddHit(Card card)
		{
						// Do not assign hits to the wrong Card
				if (hitsToAllocate > 0 && validCards.Contains(card))
				{
						// Ensure 1 hit no rule is followed
						if (card.hits == 0 || ((card.hits >= 1) && OtherCardsHaveOneHit()))
						{
								// You cannot kill a card with a hit from the cohesion if the cohesion is 0 or less
									if (CohesionCheck.ValueForCard(card) > 0)
								{
										hitAssignOrder.Add(card);						
										card.AddHit(true, attackSetupManager.currentType == AttackSetupManager.Type.ArtilleryHit);
								hitsToAllocate--;
								
										if (CohesionCheck.ValueForCard(card) <= 0)
										{
												cardsToDestroy.Add(card);
												card.SetAsDead();
												validCards.Remove(card);
								}
									
										// With the pool spent or no candidate left, no further hit
										// can land, so continuing is allowed.
										if (hitsToAllocate == 0 || validCards.Count == 0)
								{
										     hitContinueButton.gameObject.SetActive(true);              
								}
							}
								} 
				}
			
			UpdateLabel();
						UpdateUndoAllowed ();
	
						// Rechecked so that, once the last zero-hit card is hit, absorbing events
						// take from the remaining pool.
						OtherCardsHaveOneHit();
		}
		
		void UpdateUndoAllowed()
		{
			undoButton.SetActive(hitAssignOrder != null && hitAssignOrder.Count > 0);
					}
		
		void AddEventHit(Card cardWithEvent, Card eventCard)
		{
				if (hitsToAllocate > 0 && !eventCardsToDestroy.ContainsKey(eventCard))
				{
						eventCardsToDestroy.Add(eventCard, cardWithEvent);			
						hitsToAllocate--;
		}
		
		UpdateLabel ();
						UpdateUndoAllowed ();
		}
		
		public void UpdateLabel()
		{
			hitCounterLabel.text = string.Empty;
	
			if (autoAssignedHits == 1)
			{
				hitAutoCounterAndInstructions.text = "[D7B255FF]" + autoAssignedHits + " hit automatically allocated[-]\nAll units must take at least one hit before any may take a second";
						}
					else if (autoAssignedHits > 0)
			{
				hitAutoCounterAndInstructions.text = "[D7B255FF]" + autoAssignedHits + " hits automatically allocated[-]\nAll units must take at least one hit before any may take a second";
					}
						else
						{
								hitAutoCounterAndInstructions.text = "\nAll units must take at least one hit before any may take a second";
			}
	
				if (hitsToAllocate > 0 && validCards != null && validCards.Count > 0)
			{
						if (hitsToAllocate == 1)
				{
					hitCounterLabel.text = "[D7B255FF]" + hitsToAllocate + " HIT[-]";
				}
				else
				{
					hitCounterLabel.text = "[D7B255FF]" + hitsToAllocate + " HITS[-]";
				}
			}
		}

		/// <summary>
		/// True when no candidate has zero hits, which holds trivially for an empty list. That path
		/// also spends hits on absorbing events, so callers may see the pool change.
		/// </summary>
		bool OtherCardsHaveOneHit()
		{
			foreach (Card card in validCards)
			{
				if (card.hits == 0)
				{
					return false;
				}
			}

			// We've exited so all cards have one hit or more
			CheckEventCardsThatAbsorbHits();

			return true;
			}
	

		public void Undo()
		{
			if (hitAssignOrder.Count > 0)
			{
				Card card = hitAssignOrder[hitAssignOrder.Count - 1] as Card;
	
				if (card != null)
				{
					hitAssignOrder.RemoveAt(hitAssignOrder.Count - 1);
								card.RemoveHit ();
					hitsToAllocate++;
	
								if (cardsToDestroy.Contains(card))
					{
						cardsToDestroy.Remove(card);
					}
	
								card.SetAsAlive ();
					if (!validCards.Contains(card))
					{
						validCards.Add(card);
					}
	
					UpdateLabel();
	
					hitContinueButton.gameObject.SetActive(false);

					// A card back at zero hits forbids absorption, so every absorbed hit is
					// refunded: two absorbing events give two hits back.
					if (OtherCardsHaveOneHit() == false)
					{
						hitsToAllocate += eventCardsToDestroy.Count;
						UpdateLabel();
						eventCardsToDestroy.Clear();
					}
				}
			}
	
			UpdateUndoAllowed();
		}
	
		/// <summary>
		/// Stops as soon as the pool is empty; events already charged are skipped on repeat calls.
		/// </summary>
		void CheckEventCardsThatAbsorbHits()
		{
			if (hitsToAllocate > 0)
			{
				foreach (Card cardWithEvent in validCards)
				{
					List<Card>	tmpEvents = cardWithEvent.GetAttachedEventsThatAbsorbHits();
	
					if (tmpEvents != null && tmpEvents.Count > 0)
					{
						foreach (Card eventCard in tmpEvents)
						{
							AddEventHit(cardWithEvent, eventCard);
	
							if (hitsToAllocate == 0)
							{
								hitContinueButton.gameObject.SetActive(true);	
								return;
							}
						}
					}
				}
			}
	}
		
	
}
