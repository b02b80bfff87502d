using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public partial class AI : MonoBehaviour {

	//grid's enemy count is option because in most cases that's what you're using it for, and specifying friendly or not is redundant

	//gridPos is the location which we want to know around, friendlyAllied indicates what allegience we recognize as friendly
	private void enemiesWithinTwoGrids (Nuts_GridPosition gridPos, bool friendlyAllied, out int enemiesOne, out int enemiesTwo)
	{
		// Both counts start at zero, so a position at the map edge just contributes fewer cells.
		// The "one" ring is the four orthogonal neighbours; the "two" ring is the cells reached
		// through them (diagonals only via above and below, plus two straight steps in each
		// direction).
		enemiesOne = 0;
		enemiesTwo = 0;
		//check the positions above our location, it gets counted in one and its surrounding spaces get counted in two
		if (Nuts_GridPosition.GridIsValid (gridPos.gridAbove)) {
			// Each cell is counted only when GridIsValid passes, so edge and off-map cells add
			// nothing.
			enemiesOne += gridPos.gridAbove.GetEnemiesCount (friendlyAllied);
			if (Nuts_GridPosition.GridIsValid (gridPos.gridAbove.gridLeft)) {
				enemiesTwo += gridPos.gridAbove.gridLeft.GetEnemiesCount (friendlyAllied);
			}
			if (Nuts_GridPosition.GridIsValid (gridPos.gridAbove.gridRight)) {
				enemiesTwo += gridPos.gridAbove.gridRight.GetEnemiesCount (friendlyAllied);
			}
			if (Nuts_GridPosition.GridIsValid (gridPos.gridAbove.gridAbove)) {
				enemiesTwo += gridPos.gridAbove.gridAbove.GetEnemiesCount (friendlyAllied);
			}
		}

		//check the positions to the left of our location, the main space gets counted in one, its surrounding gets counted in two
		if (Nuts_GridPosition.GridIsValid (gridPos.gridLeft)) {
			enemiesOne += gridPos.gridLeft.GetEnemiesCount (friendlyAllied);
			if (Nuts_GridPosition.GridIsValid (gridPos.gridLeft.gridLeft)) {
				enemiesTwo += gridPos.gridLeft.gridLeft.GetEnemiesCount (friendlyAllied);
			}
		}

		//check the positions to the right of our location, the main space gets counted in one, its surrounding gets counted in two
		if (Nuts_GridPosition.GridIsValid (gridPos.gridRight)) {
			enemiesOne += gridPos.gridRight.GetEnemiesCount (friendlyAllied);
			if (Nuts_GridPosition.GridIsValid (gridPos.gridRight.gridRight)) {
				enemiesTwo += gridPos.gridRight.gridRight.GetEnemiesCount (friendlyAllied);
			}
		}

		//check the positions below our location, the main space gets counted in one, its surrounding gets counted in two
		if (Nuts_GridPosition.GridIsValid (gridPos.gridBelow)) {
			enemiesOne += gridPos.gridBelow.GetEnemiesCount (friendlyAllied);
			if (Nuts_GridPosition.GridIsValid (gridPos.gridBelow.gridLeft)) {
				enemiesTwo += gridPos.gridBelow.gridLeft.GetEnemiesCount (friendlyAllied);
			}
			if (Nuts_GridPosition.GridIsValid (gridPos.gridBelow.gridRight)) {
				enemiesTwo += gridPos.gridBelow.gridRight.GetEnemiesCount (friendlyAllied);
			}
			if (Nuts_GridPosition.GridIsValid (gridPos.gridBelow.gridBelow)) {
				enemiesTwo += gridPos.gridBelow.gridBelow.GetEnemiesCount (friendlyAllied);;
			}
		}
	}

	/// <summary>
	/// This is a coroutine. It plays the allowed event cards one at a time, waiting for each
	/// placement animation, and only then hands off to the side-specific reinforcement routine.
	/// </summary>
	IEnumerator DrawAndReinforcementDecision() {

		//disable the button
		gamePhaseManager.DisableNextPhaseButton();

		//delay for opponents animation
		yield return new WaitForSeconds (opponentAnimation.totalDelay);

		//possible allowed event cards
		List<object> allowedEventCards = GetAllowedEventCardsInHand();

		//iterate over the cards, playing any that should be played now
		if (allowedEventCards != null) {
			foreach (Card eventCard in allowedEventCards) {
				
				// Event cards are dispatched by their display name, so renaming an event's data
				// breaks this match.
				switch (eventCard.eventData.name) {
				case "Reconstitution":
					if (eventCard.EvaluateConditions (false, null, null)) {
						// Random.Range with ints excludes the upper bound, so the index always
						// falls inside validCards.
						Card randomChoice = eventCard.validCards [Random.Range (0, eventCard.validCards.Count)] as Card;
						GridPosition currentGridPos = eventCard.GetGridPos ();
						if (currentGridPos != null) {
							Nuts_GridPosition targetGridPos = randomChoice.GetNutsGrid ();
							if (targetGridPos != null) {
								// The card is taken out of its current area before it animates, so
								// it is never in two places at once.
								currentGridPos.RemoveCardFromArea (eventCard);
								TestFan testFan = FindObjectOfType<TestFan> ();
								testFan.AnimateEventCardToPoint (eventCard, targetGridPos.gameObject);
								// The wait lets the animation finish before the event's effect is
								// applied.
								yield return new WaitForSeconds (delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
								eventCard.PlayReconstitution (randomChoice.data.division, targetGridPos);
								// The card is deactivated first because Destroy only takes effect
								// at the end of the frame.
								eventCard.gameObject.SetActive (false);
								Destroy (eventCard.gameObject);
							}
						}
					}
					break;

				case "759th Tank Battalion":
				case "803rd TD Battalion":
				case "737th Tank Battalion":
				case "761st Tank Battalion":
				case "818th TD Battalion":
					if (eventCard.validCards != null && eventCard.validCards.Count > 0) {
						// This continue moves on to the next event card in the hand, not just out
						// of the switch, so a card already carrying a Battalion modifier is never
						// replayed.
						if(eventCard.cardModifier != null && eventCard.cardModifier.ContainsStatModifierContainingText("Battalion")) {
							continue;
						}
						Card bestCard = null;
						// The int.MinValue sentinels mean nothing has been chosen yet.
						int bestEnemyOneCount = int.MinValue;
						int bestEnemyTotal = int.MinValue;
						int highestRow = int.MinValue;
						foreach (Card card in eventCard.validCards) {
							Nuts_GridPosition gridPos = card.GetNutsGrid ();
							int enemiesInOne;
							int enemiesInTwo;
							enemiesWithinTwoGrids (gridPos, true, out enemiesInOne, out enemiesInTwo);
							int totalEnemies = enemiesInOne + enemiesInTwo;
							// Until a pick exists, the first target with any enemies in range is
							// taken; otherwise the highest-row target so far is held as a
							// fallback. Once a pick exists, only targets with enemies can replace
							// it.
							if (bestEnemyTotal == int.MinValue) {
								if (totalEnemies > 0) {
									bestCard = card;
									bestEnemyOneCount = enemiesInOne;
									bestEnemyTotal = totalEnemies;
									highestRow = gridPos.y;
								} else if (gridPos.y > highestRow) {
									bestCard = card;
									bestEnemyOneCount = enemiesInOne;
									bestEnemyTotal= totalEnemies;
									highestRow = gridPos.y;
								}
							} else if (totalEnemies > 0) {
								//first check for highest row
								if (gridPos.y > highestRow) {
									bestCard = card;
									bestEnemyOneCount = enemiesInOne;
									bestEnemyTotal = totalEnemies;
									highestRow = gridPos.y;
								}
								//then check for total enemies
								else if (gridPos.y == highestRow) {
									if (totalEnemies > bestEnemyTotal) {
										bestCard = card;
										bestEnemyOneCount = enemiesInOne;
										bestEnemyTotal = totalEnemies;
										highestRow = gridPos.y;
									}
									//last check for enemies in one
									else if (totalEnemies == bestEnemyTotal && enemiesInOne > bestEnemyOneCount) {
										bestCard = card;
										bestEnemyOneCount = enemiesInOne;
										bestEnemyTotal = totalEnemies;
										highestRow = gridPos.y;
									}
								}
							}
						}
						if (bestCard != null) {
							GridPosition currentGridPos = eventCard.GetGridPos ();
							if (currentGridPos != null) {
								currentGridPos.RemoveCardFromArea (eventCard);
								TestFan testFan = FindObjectOfType<TestFan> ();
								// The target is looked up again from bestCard, so the animation
								// ends on the chosen unit's grid.
								testFan.AnimateEventCardToPoint (eventCard, bestCard.GetNutsGrid ().gameObject);
								yield return new WaitForSeconds (delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
								eventCard.EventCardSelection (bestCard);
							}
						}
					}
					break;


				case "Rearguard Forces":
				case "Scratch Forces":
					if (eventCard.validCards != null && eventCard.validCards.Count > 0) {

						Card bestCard = null;
						int bestEnemyTotal = int.MinValue;
						int highestRow = int.MinValue;

						foreach (Card card in eventCard.validCards) {
							// Units already carrying a Forces modifier are skipped, so the same
							// unit never receives a second Forces card.
							if(card.cardModifier != null && card.cardModifier.ContainsStatModifierContainingText("Forces")) {
								continue;
							}
							Nuts_GridPosition gridPos = card.GetNutsGrid ();
							int enemiesInOne;
							int enemiesInTwo;
							// Only the adjacent (one-ring) count is used here; the two-ring result
							// is ignored.
							enemiesWithinTwoGrids (gridPos, true, out enemiesInOne, out enemiesInTwo);

							// This follows the same sentinel rule as the Battalion cards, but
							// scores by adjacent enemies only. Ties on row keep the earlier unit.
							if (bestEnemyTotal == int.MinValue) {
								if (enemiesInOne  > 0) {
									bestCard = card;
									bestEnemyTotal = enemiesInOne;
									highestRow = gridPos.y;
								} else if (gridPos.y > highestRow) {
									bestCard = card;
									bestEnemyTotal = enemiesInOne;
									highestRow = gridPos.y;
								}
							} else if (enemiesInOne > 0) {
								//first check for highest row
								if (gridPos.y > highestRow) {
									bestCard = card;
									bestEnemyTotal = enemiesInOne;
									highestRow = gridPos.y;
								}
								//then check for total enemies
								else if (gridPos.y == highestRow && enemiesInOne > bestEnemyTotal) {
									bestCard = card;
									bestEnemyTotal = enemiesInOne;
									highestRow = gridPos.y;
								}
							}
						}
						if (bestCard != null) {
							GridPosition currentGridPos = eventCard.GetGridPos ();
							if (currentGridPos != null) {
								currentGridPos.RemoveCardFromArea (eventCard);
								TestFan testFan = FindObjectOfType<TestFan> ();
								testFan.AnimateEventCardToPoint (eventCard, bestCard.GetNutsGrid ().gameObject);
								yield return new WaitForSeconds (delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
								eventCard.EventCardSelection (bestCard);
							}
						}
					}
					break;
				default:
					break;
				}
			}
		}

		//start art places/moves stuff
		if (isAllied) {
			// The side-specific routine is started as a separate coroutine, so this one ends
			// without waiting for it.
			StartCoroutine (AlliedDrawAndReinforcementDecision ());
		} else {
			StartCoroutine (AxisDrawAndReinforcementDecision ());
		}
	}

	/// <summary>
	/// This returns null rather than an empty list when the hand has no events, or no allowed
	/// events; callers test for null.
	/// </summary>
	private List<object> GetAllowedEventCardsInHand()
	{
		List<object> allowedCards = null;

		if (isAllied) {
			// Cards are first filtered to events, then to those currently allowed to be played.
			allowedCards = alliedHand.FindAll(Nuts_GridPosition.FindEvents);
		} else {
			allowedCards = axisHand.FindAll(Nuts_GridPosition.FindEvents);
		}
		if (allowedCards == null || allowedCards.Count == 0) {
			return null;
		}
		allowedCards = allowedCards.FindAll(Nuts_GridPosition.FindAllowed);
		if (allowedCards == null || allowedCards.Count == 0) {
			return null;
		}
		return allowedCards;
	}

	private IEnumerator DrawAndReinforcementEventOnlyDecision()
	{
		//possible allowed event cards
		List<object> eventCards = GetAllowedEventCardsInHand();
		// With no allowed events there is nothing to decide, so the coroutine ends at once.
		if (eventCards == null) {
			yield break;
		}

		//flags for if we played mud already or not
		bool playedMud = weatherManager.mud;

		//then we iterate over the event cards that could be played after we decide whether or not to reinforce
		foreach (Card eventCard in eventCards) {
			switch (eventCard.eventData.name) {

			case "Mud":
				if(!playedMud) {
					GridPosition currentGridPos = eventCard.GetGridPos ();
					if (currentGridPos != null) {
						currentGridPos.RemoveCardFromArea (eventCard);
						TestFan testFan = FindObjectOfType<TestFan> ();
						// PlayMud is passed as the animation callback, so the weather changes when
						// the card arrives and there is no wait here.
						testFan.AnimateEventCardToPoint (eventCard, gameGridManager.weatherIndicatorLocation, weatherManager.PlayMud);
						playedMud = true;
						eventCard.gameObject.SetActive (false);
						Destroy (eventCard.gameObject);
					}
				}
				break;

			case "Fuel Shortage":
				int divisionChoice = EvaluatePlayFuelShortage (eventCard);
				// A result of 0 means no division qualified; division 0 is excluded in the
				// evaluator, so 0 can serve as "none".
				if (divisionChoice != 0) {
					GridPosition currentGridPos = eventCard.GetGridPos ();
					if (currentGridPos != null) {
						currentGridPos.RemoveCardFromArea (eventCard);
						TestFan testFan = FindObjectOfType<TestFan> ();
						testFan.AnimateEventCardToPoint (eventCard, gameGridManager.weatherIndicatorLocation);
						yield return new WaitForSeconds (delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
						gameGridManager.PlayFuelShortageCard (eventCard, divisionChoice);
					}
				}
				break;

			case "Looting":
				int numberChosen = EvaluatePlayLooting (eventCard);
				// A result of 0 means no qualifying mechanized unit was found.
				if (numberChosen != 0) {
					GridPosition currentGridPos = eventCard.GetGridPos ();
					if (currentGridPos != null) {
						currentGridPos.RemoveCardFromArea (eventCard);
						TestFan testFan = FindObjectOfType<TestFan> ();
						testFan.AnimateEventCardToPoint (eventCard, gameGridManager.weatherIndicatorLocation);
						yield return new WaitForSeconds (delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
						gameGridManager.PlayLootingCard (eventCard, numberChosen);
					}
				}
				break;

			case "Traffic Jams!":
				Nuts_GridPosition eventGridSelection = EvaluateTrafficJamsChoices(eventCard);
				if (eventGridSelection != null) {
					GridPosition currentGridPos = eventCard.GetGridPos ();
					//first remove the event card from the current grid space
					if (currentGridPos != null) {
						currentGridPos.RemoveCardFromArea (eventCard);
						//then animate it to the new point
						TestFan testFan = FindObjectOfType<TestFan> ();
						testFan.AnimateEventCardToPoint (eventCard, eventGridSelection.gameObject);
						yield return new WaitForSeconds (delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
						//now tell our card list manager to add an event to the grid
						CardListManager cardListManager = FindObjectOfType<CardListManager> ();
						// The indicator is stored on the grid; EvaluateTrafficJamsChoices skips
						// any grid whose list is non-empty, so a grid gets at most one jam.
						eventGridSelection.trafficJamIndicators.Add(cardListManager.AddGridEventIndicator (eventCard.eventData.name, eventCard.eventData.icon, eventGridSelection));
						//remove our event card from play
						eventCard.gameObject.SetActive(false);
						GameObject.Destroy(eventCard.gameObject);
						//show the unit row again
						cardListManager.ShowUnitHand();
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// A lower score means the card should take the hit sooner. The score is the sum of armor,
	/// artillery, infantry and cohesion, plus penalties. For example, 2+0+1+3 = 6 for a plain unit.
	/// </summary>
	private int evaluateCardForHit(Card card)
	{
		int returnNum = 0;
		returnNum += card.GetArmor ();
		returnNum += card.GetArtillery ();
		returnNum += card.GetInfantry ();
		returnNum += card.GetCohesion ();
		// When this AI plays Axis, mechanized units get an extra penalty so they tend to be hit
		// later.
		if (!isAllied && card.data.mechanized) {
			returnNum += germanDontHitMechPreference;
		}
		// When hits already equal cohesion, this card is given the don't-kill penalty.
		if (card.hits == card.GetCohesion ()) {
			returnNum += dontKillHitPreference;
		}
		return returnNum;
	}

	/// <summary>
	/// This removes at most one hit-absorbing event per call and reports whether it did, so each
	/// allocated hit consumes exactly one event.
	/// </summary>
	private bool EventTakenLastHit(List<object> cards)
	{
		foreach (Card c in cards) {
			List<Card> events = c.GetAttachedEventsThatAbsorbHits ();
			if (events != null && events.Count > 0) {
				foreach (Card e in events) {
					//we found an event to absorb a hit, so we chose that and cycle back through
					//don't want to let them absorb damage over and over if we shouldn't though, we can change this later if it's a problem
					c.DestroyAttachedEvent (e.eventData.statModifierToPlay, true);
					return true;
				}
			}
		}
		return false;
	}

	public List<object> HitAllocationDecision(int hitsToAllocate, int currentPhase, List<object> cards)
	{
		//create a dictionary so we can make a simple comparison on whether or not we should be hitting a card
		//key is card, int is preference value (lower is better, only positive int values)
		Dictionary<Card, int> hitDecisions = new Dictionary<Card, int>();

		//now iterate over the amount of hits to make our decision for who is next to take a hit
		for (int i = 0; i < hitsToAllocate; i++) {
			
			//clear the dict so we aren't double checking for cards
			hitDecisions.Clear ();

			//check for cards that we haven't damaged yet
			List<object> cardsWithoutHits = cards.FindAll(Nuts_GridPosition.FindCardsWithoutHits);
			if (cardsWithoutHits != null && cardsWithoutHits.Count > 0) {
				foreach (Card card in cardsWithoutHits) {
					hitDecisions.Add (card, evaluateCardForHit (card));
				}
			} else {
				//else evaluate all available cards
				if (EventTakenLastHit (cards)) {
					//need to pick another card after killing an event
					continue;
				}
				foreach (Card card in cards) {
					// The dictionary is cleared every iteration, so Add never meets a duplicate
					// key unless the list itself holds one card twice.
					hitDecisions.Add (card, evaluateCardForHit (card));
				}
			}

			//we now have a dictionary of keys and values, each value corresponds with how good it is to hit, lowest hits are first

			//pick game piece that has the lowest value
			//test so we know at least one value has been pulled up
			int lowestValue = int.MaxValue;
			Card bestCard = null;
			foreach (KeyValuePair<Card, int> decision in hitDecisions) {
				// The comparison is strict, so on equal scores the first card enumerated keeps the
				// hit.
				if (decision.Value < lowestValue) {
					bestCard = decision.Key;
					lowestValue = decision.Value;
				}
			}

			//assign the hit if we found something good
			if (bestCard != null) {
				//run a check for cohesion to see if we should even be hitting it (only needed for axis on first turn)
				if (CohesionCheck.ValueForCard (bestCard) > 0) {
					// The second argument is true only in phase 0.
					bestCard.AddHit (true, currentPhase == 0);
					if (CohesionCheck.ValueForCard (bestCard) <= 0) {
						//take the card out of play
						//if it's our first turn and it's an allied infantry card
						if (gamePhaseManager.isFirstTurn && bestCard.data.isInfantry && bestCard.isAllied) {
							//save it to a list for when we save the game at the end of the first turn
							gamePhaseManager.alliedInfantryEliminatedFirstTurn.Add (bestCard);
							bestCard.gameObject.SetActive (false);
						} else {
							bestCard.gameObject.SetActive (false);
						}

						// The dead card is removed from the caller's list so later iterations
						// cannot pick it. The list is returned early once empty.
						cards.Remove (bestCard);
						gameGridManager.deadCards.AddCardToArea (bestCard);

						if (cards.Count == 0) {
							return cards;
						}
					}
				}
			}
			else {
				// With nothing to score, the remaining hits are not allocated.
				return cards;
			}
		}
		return cards;
	}

	private bool FindCardsOfDivision(object card)
	{
		// The exact type is compared, so subclasses of Card do not match.
		if (card.GetType() == typeof(Card)) {
			Card c = card as Card;
			// This reads divisionToLookFor, which must be set before the predicate is used.
			return (c.isUnit && c.data.division == divisionToLookFor);
		}
		return false;
	}

	//use as a predicate for alternate placement (artillery, panzer lehr)
	private static bool FindAlternatePlaceUnit(object card)
	{
		if (card.GetType() == typeof(Card)) {
			Card c = card as Card;
			return (c.isUnit && c.alternateGridsCanPlace != null && c.alternateGridsCanPlace.Count > 0);
		}
		return false;
	}

	//use as a predicat for units that can only attack into combat (overal artillery, heydte drop)
	private static bool FindCombatOnlyPlaceUnit(object card)
	{
		if (card.GetType () == typeof(Card)) {
			Card c = card as Card;
			// Von der Heydte Drop is excluded by name. A match needs no placement grids of either
			// kind and at least one attack grid.
			return (c.isUnit && c.data.name != "Von der Heydte Drop" && (c.gridsCanPlace == null || c.gridsCanPlace.Count == 0) && (c.alternateGridsCanPlace == null || c.alternateGridsCanPlace.Count == 0) && (c.gridsCanAttack != null && c.gridsCanAttack.Count > 0));
		}
		return false;
	}

	//use as a predicate for units that can be placed in multiple positions
	private static bool FindMultiPlaceUnit(object card)
	{
		if (card.GetType () == typeof(Card)) {
			Card c = card as Card;
			// Multi-placement needs the flag plus more than one grid in either placement list.
			return (c.isUnit && c.hasMultiplePlacementLocations && ((c.gridsCanPlace != null && c.gridsCanPlace.Count > 1) || (c.alternateGridsCanPlace != null && c.alternateGridsCanPlace.Count > 1)));
		}
		return false;
	}

	//use as a predicate for units that can move/attack
	private static bool FindMovableUnit(object card)
	{
		if (card.GetType () == typeof(Card)) {
			Card c = card as Card;
			// gridsCanMove is read without a null check, so it must be non-null for units.
			return (c.isUnit && (c.gridsCanMove.Count > 0 || c.canMoveToSixth));
		}
		return false;
	}

	//use as a predicate to find movable artillery specifically
	private static bool FindArtilleryUnit(object card)
	{
		if (card.GetType () == typeof(Card)) {
			Card c = card as Card;
			return (c.isUnit && c.data.isArtilleryUnit);
		}
		return false;
	}

	/// <summary>
	/// A tie counts as greater half the time, so equal scores are broken at random.
	/// </summary>
	private bool DecideIsGreater(double newScore, double currentScore)
	{
		if (newScore > currentScore) {
			return true;
		} else if (newScore == currentScore) {
			if (Random.value >= 0.5f) {
				return true;
			}
		}
		return false;
	}

	//placement locations are scored by the power of the unit plus the score of the position
	private double EvaluatePlacementLocation(Card card, Nuts_GridPosition position)
	{
		//power of the unit
		int score = card.GetArtillery () + card.GetInfantry () + card.GetArmor ();
		//add the score of the position
		double returnScore = score + EvaluateMovementPosition(card, position);
		return returnScore;
	}

	private int EnemiesNearbyCount(Card card, Nuts_GridPosition position)
	{
		int enemiesNearby = 0;
		//enemies to the left
		if (Nuts_GridPosition.GridIsValid (position.gridLeft)) {
			enemiesNearby += position.gridLeft.GetEnemiesCount (card.isAllied);
		}
		//enemies to the right
		if (Nuts_GridPosition.GridIsValid (position.gridRight)) {
			enemiesNearby += position.gridRight.GetEnemiesCount (card.isAllied);
		}
		//enemies above
		if (Nuts_GridPosition.GridIsValid (position.gridAbove)) {
			enemiesNearby += position.gridAbove.GetEnemiesCount (card.isAllied);
		}
		//enemies below
		if (Nuts_GridPosition.GridIsValid (position.gridBelow)) {
			enemiesNearby += position.gridBelow.GetEnemiesCount (card.isAllied);
		}
		return enemiesNearby;
	}

	private int FriendlyNearbyCount(Card card, Nuts_GridPosition position)
	{
		int friendliesNearby = 0;
		//friendlies to the left
		if (Nuts_GridPosition.GridIsValid (position.gridLeft)) {
			friendliesNearby += position.gridLeft.GetFriendlyUnitCount (card.isAllied);
		}
		//friendlies to the right
		if (Nuts_GridPosition.GridIsValid (position.gridRight)) {
			friendliesNearby += position.gridRight.GetFriendlyUnitCount (card.isAllied);
		}
		//friendlies above
		if (Nuts_GridPosition.GridIsValid (position.gridAbove)) {
			friendliesNearby += position.gridAbove.GetFriendlyUnitCount (card.isAllied);
		}
		//friendlies below
		if (Nuts_GridPosition.GridIsValid (position.gridBelow)) {
			friendliesNearby += position.gridBelow.GetFriendlyUnitCount (card.isAllied);
		}
		return friendliesNearby;
	}

	private static bool FindAlliedMovableUnits(object card)
	{
		if (card.GetType () == typeof(Card)) {
			Card c = card as Card;
			// CardCantMove excludes units that are otherwise in range.
			return (c.isUnit && c.isAllied && !c.CardCantMove() && (c.gridsCanMove.Count > 0 || c.canMoveToSixth));
		}
		return false;
	}

	private static bool FindAxisMovableUnits(object card)
	{
		if (card.GetType () == typeof(Card)) {
			Card c = card as Card;
			return (c.isUnit && !c.isAllied && !c.CardCantMove() && (c.gridsCanMove.Count > 0 || c.canMoveToSixth));
		}
		return false;
	}

	private Nuts_GridPosition EvaluateHeavyFogChoices(Card eventCard)
	{
		Nuts_GridPosition pickThisGrid = null;
		int currentMaxFriendlies = int.MinValue;

		//check all the cards that are valid
		foreach (Nuts_GridPosition gridPos in eventCard.validGridPos) {
			//first check if the grid has fog
			if (weatherManager.FogAtLocation (gridPos)) {
				continue;
			}

			//we want to check if the grid is a city first
			//if it isn't then we can't place this card there
			if (gridPos.populationType != TerrainModifier.TerritoryType.CITY) {
				continue;
			}

			//then we want to check if the city has more than one allied card (otherwise there is no reason to place heavy fog on it)
			List<object> gridCards = gridPos.GetCardsOfSide (true);
			// At least two allied cards must share the city.
			if (gridCards != null && gridCards.Count > 1) {
				
				//grab the count of allied forces within the grid
				int alliedArmorCount = 0;
				List<object> alliedUnits = gridCards.FindAll (Nuts_GridPosition.FindUnits);
				foreach (Card alliedUnit in alliedUnits) {
					alliedArmorCount += alliedUnit.GetArmor ();
				}

				//then we want to evaluate if there are cards that would lead us into combat
				List<Nuts_GridPosition> neighbours = neighbour_nodes(gridPos);
				foreach (Nuts_GridPosition potentialNeighbour in neighbours) {
					//see if there are any cards in the direction we want to attack
					List<object> axisCards = potentialNeighbour.GetCardsOfSide (false);
					if (axisCards == null || axisCards.Count == 0) {
						continue;
					}
					//clean it down to the units that can actually attack if there are any
					axisCards = axisCards.FindAll (Nuts_GridPosition.FindUnits);
					if (axisCards == null || axisCards.Count == 0) {
						continue;
					}
					//if there are units that can attack, then we can default to calculating their attack strength
					float combatRatioStrength = float.MinValue;
					List<object> defenders;
					bool canAttack;
					bool isFlank;
					// No attacker card is passed; the ratio comes from the Axis units in this
					// neighbour against the city.
					CalculateAttackerCombatRatio (null, axisCards, gridPos, out combatRatioStrength, out defenders, out canAttack, out isFlank);
					//and if we found units that can attack, and we are using units that beat our minimum threshold we know we want to play this event
					if (canAttack && combatRatioStrength > germanCombatRatioThreshold) {
						//if we want this position, we want to see if we have more armor, if we do, we pick that one instead
						if (alliedArmorCount > currentMaxFriendlies) {
							pickThisGrid = gridPos;
							currentMaxFriendlies = alliedArmorCount;
						}
						// One qualifying neighbour is enough, so the remaining neighbours of this
						// city are not checked.
						break;
					}
				}
			}
		}
		return pickThisGrid;
	}

	//when playing fuel shortage, find located division with the most axis units that are between the rouen and the allied units
	private int EvaluatePlayFuelShortage(Card eventCard)
	{
		FuelShortageManager fuelShortageManager = FindObjectOfType<FuelShortageManager> ();
		Dictionary<int, int> divisionByValue = new Dictionary<int, int> ();
		//cycle through all our valid cards due to the fuel shortage
		foreach (Card mechanizedUnit in eventCard.validCards) {
			// Division 0 is excluded, which keeps 0 free as the "none" result.
			if (mechanizedUnit.data.mechanized && mechanizedUnit.data.division != 0) {
				if (!fuelShortageManager.DivisionHasFuelShortage (mechanizedUnit.data.division)) {
					//first find the (number of spaces between axis 
					Nuts_GridPosition unitPos = mechanizedUnit.GetNutsGrid ();
					// Each unit scores 6 minus the clamped allied count between it and the goal,
					// so it ranges from 1 to 6. For example, 0 allied gives 6, 2 gives 4, and 9 is
					// clamped to 5 and gives 1.
					int value = 6 - Mathf.Clamp (AlliedUnitsBetweenAxisAndGoal (unitPos), 0, 5);
					//then add it to a dictionary, if it already contains the value then we add a new amount to the value, other wise we just drop it in
					if (divisionByValue.ContainsKey (mechanizedUnit.data.division)) {
						divisionByValue [mechanizedUnit.data.division] += value;
					} else {
						divisionByValue.Add (mechanizedUnit.data.division, value);
					}
				}
			}
		}
		//finally, we want to grab the top division number, find its total, then end the method
		foreach (KeyValuePair<int, int> pair in divisionByValue.OrderByDescending(key => key.Value)) {
			return pair.Key;
		}
		return 0;
	}

	private Nuts_GridPosition EvaluateTrafficJamsChoices(Card trafficJamsCard)
	{
		//find the grid that has the most enemies in it, going horizontally give extra points to grid spaces that are higher than others
		//second pass: prefer grids that don't have enemies south of them
		int maxEnemiesFound = 0;
		Nuts_GridPosition bestGrid = null;

		//first check if the grid has no enemies south of it
		foreach (Nuts_GridPosition gridPos in trafficJamsCard.validGridPos) {
			// A grid needs a valid cell below it with no allied units, and no existing traffic
			// jam.
			if (Nuts_GridPosition.GridIsValid (gridPos.gridBelow) && gridPos.gridBelow.GetFriendlyUnitCount (true) == 0 && gridPos.trafficJamIndicators.Count == 0) {
				int enemiesAtLocation = gridPos.GetEnemiesCount (true);
				// At least 3 allied units are required.
				if (enemiesAtLocation >= 3) {
					// The score is enemies plus row, and must beat the best so far, which starts
					// at 0. For example, 3 enemies on row 4 scores 7 and beats 4 enemies on row 2,
					// which scores 6.
					if (enemiesAtLocation + gridPos.y > maxEnemiesFound) {
						maxEnemiesFound = enemiesAtLocation + gridPos.y;
						bestGrid = gridPos;
					}
				}
			}
		}
		return bestGrid;
	}

	//when playing looting, find located division with the most axis units that are between the rouen and the allied units
	private int EvaluatePlayLooting(Card eventCard)
	{
		Dictionary<int, int> divisionByValue = new Dictionary<int, int> ();
		//cycle through all our valid cards due to the fuel shortage
		foreach (Card mechanizedUnit in eventCard.validCards) {
			if (mechanizedUnit.data.mechanized && mechanizedUnit.data.division != 0) {
				//first find the (number of spaces between axis 
				Nuts_GridPosition unitPos = mechanizedUnit.GetNutsGrid ();
				int value = 6 - Mathf.Clamp (AlliedUnitsBetweenAxisAndGoal (unitPos), 0, 5);
				//then add it to a dictionary, if it already contains the value then we add a new amount to the value, other wise we just drop it in
				if (divisionByValue.ContainsKey (mechanizedUnit.data.division)) {
					divisionByValue [mechanizedUnit.data.division] += value;
				} else {
					divisionByValue.Add (mechanizedUnit.data.division, value);
				}
			}
		}
		//finally, we want to grab the top division number, find its total, then end the method
		foreach (KeyValuePair<int, int> pair in divisionByValue.OrderByDescending(key => key.Value)) {
			return pair.Key;
		}
		return 0;
	}

	//prefers ending adjacent to north of allied infantry units (cards are valid for only where they would be, not where they cannot be)
	private Nuts_GridPosition EvaluateBugOutFeverChoices(Card eventCard)
	{
		Nuts_GridPosition pickThisGrid = null;
		int currentMaxAxis = int.MinValue;

		//check all the cards that are valid
		foreach (Nuts_GridPosition gridPos in eventCard.validGridPos) {
			//first check if the grid has allied units
			if (gridPos.GetEnemiesCount (false) < 1) {
				continue;
			}
			//then check if the grid above is valid
			if (gridPos.gridAbove != null) {
				//grab the cards of to the north of the grid (doesn't need to be allied), and combined with the current grid's amount of enemies, pick whichever is the highest after checking all grids
				List<object> gridCards = gridPos.gridAbove.FindAll (Nuts_GridPosition.FindAxis);
				if (gridCards == null || gridCards.Count == 0) {
					continue;
				}
				gridCards = gridCards.FindAll (Nuts_GridPosition.FindUnits);
				if (gridCards == null || gridCards.Count == 0) {
					continue;
				}
				// The score is allied units here plus Axis units directly north of this grid.
				int combinedCount = gridPos.GetEnemiesCount (false) + gridCards.Count;
				if (combinedCount > currentMaxAxis) {
					pickThisGrid = gridPos;
					currentMaxAxis = combinedCount;
				}
			}
		}
		return pickThisGrid;
	}

	//only play bypass route if the grid is mechanized and there are park units in that grid


	private Nuts_GridPosition EvaluateBypassRouteChoices(Card eventCard)
	{
		Nuts_GridPosition pickThisGrid = null;
		//currentMax is offset by movement rewarded to grid players could move a total of two spaces
		double currentMaxSpaceGain = double.MinValue;

		foreach (Nuts_GridPosition gridPos in eventCard.validGridPos) {
			//filter to only valid and unplayed grids (not sure the second check matters if I don't prevent the card from being played here)
			if (!gridPos.canBypass && Nuts_GridPosition.GridIsValid (gridPos.gridAbove)) {
				//check if the grid is not on the highest row, and if it isn't the highest row, has no enemies below it
				//we are only worried about the first line of defense because if we move forward and the enemy is behind us, we can deal with that if it pops back up after us
				if (gridPos.y != 5 && Nuts_GridPosition.GridIsValid (gridPos.gridBelow) && gridPos.gridBelow.GetEnemiesCount (false) > 0) {
					continue;
				}
				//check if the grid above has axis units
				List<object> gridCards = gridPos.gridAbove.FindAll (Nuts_GridPosition.FindAxis);
				if (gridCards == null || gridCards.Count == 0) {
					continue;
				}
				//limit the units to mechanized
				gridCards = gridCards.FindAll (Nuts_GridPosition.FindMechanized);
				if (gridCards == null || gridCards.Count == 0) {
					continue;
				}
				//finally limit it down to units that have not moved yet
				gridCards = gridCards.FindAll (FindAxisMovableUnits);
				if (gridCards == null || gridCards.Count == 0) {
					continue;
				}

				//then we simulate a move up by ... 1 unit and see how much better choosing that is, starting with the highest one we find that has not already moved
				Card unitChosen = null;
				foreach (Card movableUnit in gridCards) {
					// Only a unit with exactly 2 moves this turn is used. The first one found
					// wins.
					if (movableUnit.movesThisTurn == 2) {
						unitChosen = movableUnit;
						break;
					}
				}
				//see if we found a unit that we could move
				if (unitChosen != null) {
					//and if we do, update the current score we are using based on the difference in value between the grids
					Nuts_GridPosition currentUnitPos = unitChosen.GetNutsGrid ();
					double scoreDifference = EvaluateMovementPosition (unitChosen, gridPos) - EvaluateMovementPosition (unitChosen, currentUnitPos);
					// Only a real improvement counts, so a zero or negative gain never picks a
					// grid.
					if (scoreDifference > 0 && scoreDifference > currentMaxSpaceGain) {
						pickThisGrid = gridPos;
						currentMaxSpaceGain = scoreDifference;
					}
				}
			}
		}
		return pickThisGrid;
	}

	private Card EvaluateSuspiciousMPChoices(Card eventCard)
	{
		//find the units that are famous generals
		List<object> generals = gameGridManager.globalGrid.FindAll (Nuts_GridPosition.FindUSFamousGeneral);
		Card pickThisUnit = null;

		if (generals != null && generals.Count > 0) {
			//cycle over them and count the number of units of their divisions, pick the one that has the highest amount
			int unitCount = 1;
			foreach (Card fGenUnit in generals) {
				// The static divisionToLookFor is shared state; it is set here just before the
				// FindCardsOfDivision predicate runs.
				GameGridManager.divisionToLookFor = fGenUnit.eventSelectedDivision;
				List<object> unitCards = gameGridManager.FindAll (GameGridManager.FindCardsOfDivision);
				if (unitCards != null && unitCards.Count > unitCount) {
					unitCount = unitCards.Count;
					pickThisUnit = fGenUnit;
				}
			}
		}

		return pickThisUnit;
	}
}
