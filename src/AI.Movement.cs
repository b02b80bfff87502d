using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class AI : MonoBehaviour
{
	// Evaluate the best Skorzeny move, prioritizing: 1) moving a non-special unit the furthest towards the enemy (across multiple moves) & 2) moving the furthest forward
	private Card EvaluateSkorzenyGrids(Card eventCard, out Nuts_GridPosition positionToMoveCardTo)
	{
		// Starts at MinValue so the first qualifying grid always becomes the best; bestCard and
		// the out position stay null when no grid qualifies.
		double bestResult = double.MinValue;
		Card bestCard = null;
		positionToMoveCardTo = null;
		foreach (Nuts_GridPosition gridPos in eventCard.validGridPos)
		{
			// Only grids that hold units of the side passed as true, that can still move, and that
			// touch a friendly neighbour are scored.
			List<object> gridUnits = gridPos.GetCardsOfSide(true);
			if (gridUnits == null || gridUnits.Count == 0)
			{
				continue;
			}
			gridUnits = gridUnits.FindAll(Nuts_GridPosition.FindUnits);
			if (gridUnits == null || gridUnits.Count == 0)
			{
				continue;
			}
			List<Card> validCards = new List<Card>();
			foreach (Card allyCard in gridUnits)
			{
				if (movementManager.EvaluateMovement(allyCard, false, true))
				{
					validCards.Add(allyCard);
				}
			}
			if (validCards.Count == 0)
			{
				continue;
			}
			List<Nuts_GridPosition> surroundingGrids = neighbour_nodes(gridPos);
			bool hasFriendlyAdjacent = false;
			foreach (Nuts_GridPosition adjacent in surroundingGrids)
			{
				if (adjacent.GetFriendlyUnitCount(false) > 0)
				{
					hasFriendlyAdjacent = true;
					break;
				}
			}
			if (!hasFriendlyAdjacent)
			{
				continue;
			}

			// Count how many valid cards on the grid are not in terrain protection
			int cardsNotInTerrain = 0;
			// Every unit on the grid is counted here, not only the ones that passed the movement
			// check.
			foreach (object gridObject in gridUnits)
			{
				Card cardOnGrid = gridObject as Card;
				if (cardOnGrid.terrainType != TerrainModifier.TerritoryType.CITY && cardOnGrid.terrainType != TerrainModifier.TerritoryType.TOWN && cardOnGrid.terrainType != TerrainModifier.TerritoryType.VILLAGE)
				{
					cardsNotInTerrain++;
				}
			}

			// Only analyze the grid if we have at least one unit that isn't in terrain protection but not everything on the grid is
			if (cardsNotInTerrain > 0 && cardsNotInTerrain < 3)
			{
				double bestCardResult = double.MinValue;
				Nuts_GridPosition bestToMove = null;
				Card bestCardToMove = null;
				foreach (Card allyCard in gridUnits)
				{
					// Set this flag if the current card isn't in a terrain modifier.  If the grid we are considering has only one non-terrain-derived unit, prefer working that card!
					bool isInTerrainEligibleCard = false;
					if (allyCard.terrainType != TerrainModifier.TerritoryType.CITY && allyCard.terrainType != TerrainModifier.TerritoryType.TOWN && allyCard.terrainType != TerrainModifier.TerritoryType.VILLAGE)
					{
						isInTerrainEligibleCard = true;
					}
					foreach (Nuts_GridPosition endPos in allyCard.gridsCanMove)
					{
						// Only moves that end further up the board count, plus moves along row 5
						// when the unit already starts there, since row 5 has no row above it.
						if (endPos.y > gridPos.y || (gridPos.y == 5 && endPos.y == 5))
						{
							// The turn count is negated so fewer turns to the goal gives the
							// higher score; among equal scores the higher end row wins.
							double result = -axisUninterruptedTurnsTowardsGoal(gridPos, endPos, true);
							// bestToMove is never null when scores tie, because the first accepted
							// move always beats double.MinValue and sets it.
							if (result > bestCardResult || (result == bestCardResult && endPos.y > bestToMove.y))
							{
								bestCardToMove = allyCard;
								bestCardResult = result;
								bestToMove = endPos;
								// The +20 bonus goes onto this grid's best score only when it is
								// set, so a grid with exactly one exposed unit beats grids whose
								// units are all equally placed.
								if (isInTerrainEligibleCard && cardsNotInTerrain == 1)
								{
									bestCardResult += 20;
								}
							}
						}
					}
				}
				// A best move that ends on its own starting grid is dropped, since it would not
				// move the unit.
				if (bestCardResult > bestResult && bestToMove != gridPos)
				{
					bestResult = bestCardResult;
					positionToMoveCardTo = bestToMove;
					bestCard = bestCardToMove;
				}
			}
		}
		return bestCard;
	}

	Nuts_GridPosition EvaluateEngineerBridgeChoices(Card eventCard)
	{
		Nuts_GridPosition bestGridPos = null;
		int bestGridPosEval = int.MinValue;
		foreach (Nuts_GridPosition gridPos in eventCard.validGridPos)
		{
			// Skips grids that already have a bridge or engineers, so the same crossing is not
			// built twice.
			if (gridPos.bridgeCard != null || gridPos.armoredEngineerSprite.enabled == true)
			{
				continue;
			}
			// Gathers the cards from the grids above, left and right; the grid below is not
			// counted.
			List<object> adjacentCards = new List<object>();
			if (Nuts_GridPosition.GridIsValid(gridPos.gridAbove))
			{
				List<object> cardsAbove = gridPos.gridAbove.FindAll(Nuts_GridPosition.FindAxis);
				if (cardsAbove != null)
				{
					adjacentCards.AddRange(cardsAbove);
				}
			}
			if (Nuts_GridPosition.GridIsValid(gridPos.gridLeft))
			{
				List<object> cardsLeft = gridPos.gridLeft.FindAll(Nuts_GridPosition.FindAxis);
				if (cardsLeft != null)
				{
					adjacentCards.AddRange(cardsLeft);
				}
			}
			if (Nuts_GridPosition.GridIsValid(gridPos.gridRight))
			{
				List<object> cardsRight = gridPos.gridRight.FindAll(Nuts_GridPosition.FindAxis);
				if (cardsRight != null)
				{
					adjacentCards.AddRange(cardsRight);
				}
			}
			if (adjacentCards == null || adjacentCards.Count == 0)
			{
				continue;
			}
			adjacentCards = adjacentCards.FindAll(Nuts_GridPosition.FindMechanized);
			if (adjacentCards == null || adjacentCards.Count == 0)
			{
				continue;
			}
			// Score is adjacent mechanized cards plus row, so one row further north outweighs one
			// more vehicle. Example: 2 vehicles at y 3 scores 5, 1 vehicle at y 4 scores 5 as
			// well, and the first grid seen keeps the tie.
			int isBestPositionEval = adjacentCards.Count + gridPos.y;
			if (isBestPositionEval > bestGridPosEval)
			{
				bestGridPos = gridPos;
				bestGridPosEval = isBestPositionEval;
			}
		}
		return bestGridPos;
	}

	/// <summary>
	/// Returns 0 for anything that is not exactly a Card or has no grid, so such entries sort as if
	/// they were on the southern row.
	/// </summary>
	private int GetCardGridY(object card)
	{
		if (card.GetType() == typeof(Card))
		{
			Card allyCard = card as Card;
			Nuts_GridPosition allyCardGrid = allyCard.GetNutsGrid();
			if (allyCardGrid != null)
			{
				return allyCardGrid.y;
			}
		}
		return 0;
	}

	/// <summary>
	/// Counts the mechanized cards in the grid above this one, only for rows 2 and up; lower rows
	/// always give 0.
	/// </summary>
	private int AxisMechsBlocked(Nuts_GridPosition grid)
	{
		if (Nuts_GridPosition.GridIsValid(grid) && grid.y >= 2 && Nuts_GridPosition.GridIsValid(grid.gridAbove))
		{
			List<object> cardsConnected = grid.gridAbove.FindAll(Nuts_GridPosition.FindAxis);
			if (cardsConnected != null)
			{
				cardsConnected = cardsConnected.FindAll(Nuts_GridPosition.FindMechanized);
				if (cardsConnected != null && cardsConnected.Count > 0)
				{
					return cardsConnected.Count;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Picks an intact bridge that blocks at least one mechanized card. The highest row wins, and
	/// on equal rows the grid blocking more cards wins. Columns 0 and 5 only qualify on row 5.
	/// </summary>
	Nuts_GridPosition EvaluateBridgeDemolitionChoices(List<Nuts_GridPosition> validGrids)
	{
		if (validGrids == null || validGrids.Count == 0)
		{
			return null;
		}
		Nuts_GridPosition bestGrid = null;
		int mechsBlocked = 0;
		foreach (Nuts_GridPosition grid in validGrids)
		{
			int mechsInConflict = AxisMechsBlocked(grid);
			// mechsInConflict must be above zero, so a bridge with nothing behind it is never
			// chosen even if it is the only valid grid.
			if (grid.bridgeIsDestroyed == false && (grid.y == 5 || (grid.x != 5 && grid.x != 0)) && mechsInConflict > 0)
			{
				if (bestGrid == null || grid.y > bestGrid.y)
				{
					bestGrid = grid;
					mechsBlocked = mechsInConflict;
				}
				else if (grid.y == bestGrid.y && mechsInConflict > mechsBlocked)
				{
					bestGrid = grid;
					mechsBlocked = mechsInConflict;
				}
			}
		}
		return bestGrid;
	}

	/// <summary>
	/// Plays events first, then moves each movable unit one at a time, giving the human a chance to
	/// react, and re-enables the next phase button on every exit path.
	/// </summary>
	private IEnumerator MovementDecision(bool isAISide)
	{
		// Players shouldn't be able to press next phase while AI is choosing moves.
		gamePhaseManager.DisableNextPhaseButton();

		// Play event cards first...
		if (isAllied == true)    // Dev Note: No allied event cards buff the AI right now and we don't have need a lot of decisionmaking nuance, so this is pretty simple but mostly cut and paste code
		{
			// Each event in hand is looked at once per call, so several events can be played in
			// one movement phase.
			List<object> alliedEventCards = GetAllowedEventCardsInHand();    // Note that each turn AI has the opportunity to play each event, it does not play one event at the start of the turn
			if (alliedEventCards != null)
			{
				Card pattonsPrayer = null;
				bool hasWeatherClears = false;
				foreach (Card eventCard in alliedEventCards)
				{
					switch (eventCard.eventData.name)
					{
						case "Weather Clears":
							hasWeatherClears = true;
							break;
						case "Patton's Prayer":
							pattonsPrayer = eventCard;
							break;
						case "Team Cherry":
							GridPosition currentPos = eventCard.GetGridPos();
							if (currentPos != null && eventCard.validGridPos != null && eventCard.validGridPos.Count > 0)
							{
								eventCard.eventGridSelection = eventCard.validGridPos[Random.Range(0, eventCard.validGridPos.Count)];
								currentPos.RemoveCardFromArea(eventCard);
								eventCard.PlayTeamCherry();
							}
							break;
						case "Bridge Demolition":
							if (eventCard.validGridPos != null && eventCard.validGridPos.Count > 0)
							{
								Nuts_GridPosition chosenGridPos = EvaluateBridgeDemolitionChoices(eventCard.validGridPos);
								if (chosenGridPos != null)
								{
									GridPosition currentGridPos = eventCard.GetGridPos();
									if (currentGridPos != null)
									{
										currentGridPos.RemoveCardFromArea(eventCard);
										TestFan testFan = FindObjectOfType<TestFan>();
										testFan.AnimateEventCardToPoint(eventCard, chosenGridPos.gameObject);
										yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
										chosenGridPos.StartBridgeDemolition(eventCard);
									}
								}
							}
							break;
						case "Fortified Position":
							if (eventCard.validGridPos != null && eventCard.validGridPos.Count > 0)
							{
								List<Nuts_GridPosition> positionsWithThreeOrMoreUnits = new List<Nuts_GridPosition>();
								foreach (Nuts_GridPosition gridPos in eventCard.validGridPos)
								{
									if (gridPos.GetFriendlyUnitCount(true) >= 3)
									{
										positionsWithThreeOrMoreUnits.Add(gridPos);
									}
								}
								if (positionsWithThreeOrMoreUnits.Count > 0)
								{
									Nuts_GridPosition chosenGridPos = positionsWithThreeOrMoreUnits[Random.Range(0, positionsWithThreeOrMoreUnits.Count)];
									GridPosition currentGridPos = eventCard.GetGridPos();
									if (currentGridPos != null)
									{
										currentGridPos.RemoveCardFromArea(eventCard);
										TestFan testFan = FindObjectOfType<TestFan>();
										testFan.AnimateEventCardToPoint(eventCard, chosenGridPos.gameObject);
										eventCard.PlayEventOnAreaBridgeRiver(eventCard.validCards, chosenGridPos);
									}
								}
							}
							break;
					}
				}
				// Patton's Prayer is held back when Weather Clears is also in hand.
				if (hasWeatherClears == false && pattonsPrayer != null)
				{
					GridPosition currentGridPos = pattonsPrayer.GetGridPos();
					if (currentGridPos != null)
					{
						currentGridPos.RemoveCardFromArea(pattonsPrayer);
						TestFan testFan = FindObjectOfType<TestFan>();
						testFan.AnimateEventCardToPoint(pattonsPrayer, gameGridManager.weatherIndicatorLocation);
						// Destroy only takes effect at the end of the frame, so the card is
						// deactivated first to hide it at once.
						yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);    // Not technically necessary, but since we have the pause and the card movement identical to the above we should include it
						WeatherManager weatherManager = FindObjectOfType<WeatherManager>();
						weatherManager.SetWeatherClear(true);
						pattonsPrayer.gameObject.SetActive(false);
						Destroy(pattonsPrayer.gameObject);
					}
				}
			}
		}
		else
		{
			List<object> axisEventCards = GetAllowedEventCardsInHand();    // Note that each turn AI has the opportunity to play each event, it does not play one event at the start of the turn
			if (axisEventCards != null && axisEventCards.Count > 0)
			{
				foreach (Card eventCard in axisEventCards)
				{
					switch (eventCard.eventData.name)
					{
						case "Skorzeny Teams":
							if (eventCard.validCards != null && eventCard.validCards.Count > 0)
							{
								Nuts_GridPosition chosenMoveToForCard = null;
								Card chosenCard = EvaluateSkorzenyGrids(eventCard, out chosenMoveToForCard);
								if (chosenCard != null && chosenMoveToForCard != null)
								{
									GridPosition currentPos = eventCard.GetGridPos();
									if (currentPos != null)
									{
										currentPos.RemoveCardFromArea(eventCard);
										Nuts_GridPosition chosenCardGrid = chosenCard.GetNutsGrid();
										if (chosenCardGrid != null)
										{
											TestFan testFan = FindObjectOfType<TestFan>();
											testFan.AnimateEventCardToPoint(eventCard, chosenCardGrid.gameObject);
											yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
											eventCard.AIdoSkorzenyTeam(chosenCard, chosenMoveToForCard);
										}
									}
								}
							}
							break;
						case "Suspicious MP detains General":
							Card suspiciousChoice = EvaluateSuspiciousMPChoices(eventCard);
							if (suspiciousChoice != null)
							{
								GridPosition currentPos = eventCard.GetGridPos();
								if (currentPos != null)
								{
									currentPos.RemoveCardFromArea(eventCard);
									TestFan testFan = FindObjectOfType<TestFan>();
									testFan.AnimateEventCardToPoint(eventCard, gameGridManager.weatherIndicatorLocation);
									yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
									gameGridManager.NegateFamousGeneralCard(suspiciousChoice);
									eventCard.gameObject.SetActive(false);
									Destroy(eventCard.gameObject);
								}
							}
							break;
						case "SS Armored Engineers":
						case "Armored Engineers":
							Nuts_GridPosition engineerGridChoice = EvaluateEngineerBridgeChoices(eventCard);
							if (engineerGridChoice != null)
							{
								AnimateReinforcement(eventCard, engineerGridChoice);
								yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
							}
							break;

						case "Bypass Route":
							Nuts_GridPosition bypassRouteChoice = EvaluateBypassRouteChoices(eventCard);
							if (bypassRouteChoice != null)
							{
								AnimateReinforcement(eventCard, bypassRouteChoice);
								yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
								GridPosition currentGridPos = eventCard.GetGridPos();
								if (currentGridPos != null)
								{
									currentGridPos.RemoveCardFromArea(eventCard);
								}
								eventCard.gameObject.SetActive(false);
								// Reset canMove flags in neighboring positions
								bypassRouteChoice.canBypass = true;
								if (Nuts_GridPosition.GridIsValid(bypassRouteChoice.gridLeft))
								{
									bypassRouteChoice.gridLeft.UpdateIsMovable();
								}
								if (Nuts_GridPosition.GridIsValid(bypassRouteChoice.gridRight))
								{
									bypassRouteChoice.gridRight.UpdateIsMovable();
								}
								if (Nuts_GridPosition.GridIsValid(bypassRouteChoice.gridAbove))
								{
									bypassRouteChoice.gridAbove.UpdateIsMovable();
								}
								if (Nuts_GridPosition.GridIsValid(bypassRouteChoice.gridBelow))
								{
									bypassRouteChoice.gridBelow.UpdateIsMovable();
								}
							}
							break;

						case "Bug Out Fever!":
							Nuts_GridPosition bugOutFeverChoice = EvaluateBugOutFeverChoices(eventCard);
							if (bugOutFeverChoice != null)
							{
								GridPosition currentGridPos = eventCard.GetGridPos();
								if (currentGridPos != null)
								{
									currentGridPos.RemoveCardFromArea(eventCard);
									bugOutFeverChoice.DoBugOutFever(eventCard.eventData.icon);
									eventCard.gameObject.SetActive(false);
									Destroy(eventCard.gameObject);
								}
							}
							break;

						case "Heavy Fog":
							Nuts_GridPosition heavyFogChoice = EvaluateHeavyFogChoices(eventCard);
							if (heavyFogChoice != null)
							{
								GridPosition currentGridPos = eventCard.GetGridPos();
								if (currentGridPos != null)
								{
									currentGridPos.RemoveCardFromArea(eventCard);
									TestFan testFan = FindObjectOfType<TestFan>();
									testFan.AnimateEventCardToPoint(eventCard, heavyFogChoice.gameObject);
									yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);

									// Add indicator to list FIRST and get the object directly
									CardListManager cardListManager = FindObjectOfType<CardListManager>();
									if (cardListManager != null)
									{
										GameObject heavyFogListIndicator = cardListManager.AddGridEventIndicator(eventCard.eventData.name, eventCard.eventData.icon, heavyFogChoice);
										cardListManager.ShowUnitHand();
										WeatherManager weatherManager = FindObjectOfType<WeatherManager>();
										weatherManager.PlaceHeavyFog(heavyFogChoice, heavyFogListIndicator);
										eventCard.gameObject.SetActive(false);
										Destroy(eventCard.gameObject);
									}
								}
							}
							break;

						case "Captured Fuel Depot":
							if (eventCard.validGridPos != null && eventCard.validGridPos.Count > 0)
							{
								// Select a random valid position from the eventCard's own validGridPos list
								Nuts_GridPosition chosenPosition = eventCard.validGridPos[Random.Range(0, eventCard.validGridPos.Count)];

								GridPosition currentGridPos = eventCard.GetGridPos();
								if (currentGridPos != null)
								{
									currentGridPos.RemoveCardFromArea(eventCard);
									TestFan testFan = FindObjectOfType<TestFan>();
									testFan.AnimateEventCardToPoint(eventCard, chosenPosition.gameObject);
									yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);

									// AI always selects friendly position since enemyUsable is false
									eventCard.eventGridSelection = chosenPosition;
									chosenPosition.StartFuelDepotCapture(eventCard, false);
								}
							}
							break;

					}
				}
			}
		}

		// When this is not the AI's side, only events are played and no units are moved.
		if (isAISide == false)
		{
			gamePhaseManager.EnableNextPhaseButton();
			yield break;
		}

		// Ask manager for a list of all allowed alied cards on the board, including reserves
		// Loop through each card, figure out which positions it could move to and score them.
		// Once scores are finished, decide which one we're actually going to use.
		List<object> movableCards = new List<object>();
		if (isAllied == true)
		{
			movableCards = gameGridManager.FindAll(FindAlliedMovableUnits);
		}
		else
		{
			movableCards = gameGridManager.FindAll(FindAxisMovableUnits);
		}
		if (movableCards == null || movableCards.Count == 0)
		{
			// Consider terrain EVENT placement even if AI has no cards on the board
			DecideTerrainPlacement();
			gamePhaseManager.EnableNextPhaseButton();
			yield break;
		}

		// Check for opponent Bugout Confusion events and see if we should use it
		opponentBugoutCard = null;
		bool bugoutPreviousAllowed = false;
		opponentEngineerCombatGroupCards = null;

		if (isAllied == true)
		{
			DeckManagers deckManager = FindObjectOfType<DeckManagers>();
			List<object> enemyEventCards = deckManager.playerHand().FindAll(Nuts_GridPosition.FindEvents);
			if (enemyEventCards != null && enemyEventCards.Count > 0)
			{
				foreach (Card card in enemyEventCards)
				{
					if (card.eventData.name == "Bugout Confusion")
					{
						opponentBugoutCard = card;
						break;
					}
				}
			}
		}
		else
		{
			DeckManagers deckManager = FindObjectOfType<DeckManagers>();
			List<object> enemyEventCards = deckManager.playerHand().FindAll(Nuts_GridPosition.FindEvents);
			if (enemyEventCards != null && enemyEventCards.Count > 0)
			{
				foreach (Card card in enemyEventCards)
				{
					if (card.eventData.name == "Engineer Combat Group")
					{
						if (opponentEngineerCombatGroupCards == null)
						{
							opponentEngineerCombatGroupCards = new List<Card> { card };
						}
						else
						{
							opponentEngineerCombatGroupCards.Add(card);
						}
					}
				}
			}
		}

		if (movableCards != null && movableCards.Count > 0)
		{
			// Sort cards by y grid position: allies from north to south (y 5 to 0), axis from south to north (y 0 to 5)
			if (isAllied == true)
			{
				movableCards = movableCards.OrderByDescending(card => GetCardGridY(card)).ToList();
			}
			else
			{
				movableCards = movableCards.OrderBy(card => GetCardGridY(card)).ToList();
			}

			foreach (object cardObject in movableCards)
			{
				Card card = cardObject as Card;
				// Movement state is reset before each unit, otherwise the last unit's reachable
				// grids would leak into this check.
				gameGridManager.ResetMovementState();
				movementManager.EvaluateMovement(card, false, false);
				if ((card.gridsCanMove != null && card.gridsCanMove.Count > 0) || card.canMoveToSixth == true)
				{
					// Get current position
					Nuts_GridPosition currentCardPos = card.GetNutsGrid();
					Nuts_GridPosition chosenGridPos = null;

					if (card.canMoveToSixth == false)
					{
						// Starts at int.MinValue, so the first candidate is compared against it
						// through DecideIsGreater.
						double bestCombinedResult = int.MinValue;
						Nuts_GridPosition bestCombinedGrid = null;

						foreach (Nuts_GridPosition possibleMovement in card.gridsCanMove)
						{
							double firstGridResult = EvaluateMovementPosition(card, possibleMovement);

							// Start by considering moving to the first grid and staying there (a common option)
							double samePositionResult = firstGridResult * 2;
							if (DecideIsGreater(samePositionResult, bestCombinedResult))
							{
								bestCombinedResult = samePositionResult;
								bestCombinedGrid = possibleMovement;
							}

							List<Nuts_GridPosition> secondTurnNeighbours = neighbour_nodes(possibleMovement);
							while (secondTurnNeighbours.Count > 0)
							{
								// Second-step neighbours already reachable this turn are skipped,
								// since the first loop scores them on their own.
								if (!(card.gridsCanMove.Contains(secondTurnNeighbours[0])) && !(secondTurnNeighbours[0].IsBlocked(card)))   // Dev Note: Do we want the card still on the board in this calcuation, or set inplay false, or current grid false? This works quite well at the moment; more testing is needed for deltas
								{
									double secondGridResult = EvaluateMovementPosition(card, secondTurnNeighbours[0]);
									secondGridResult += firstGridResult;
									if (DecideIsGreater(secondGridResult, bestCombinedResult))
									{
										bestCombinedResult = secondGridResult;
										// A good second step is credited to the first grid on the
										// path, because only that first move is made this turn.
										bestCombinedGrid = possibleMovement;
									}
								}
								secondTurnNeighbours.RemoveAt(0);
							}
						}

						// After evaluating all moves (and neighbor moves), consider staying still
						if (currentCardPos != null)
						{
							double stayStillResult = EvaluateMovementPosition(card, currentCardPos);
							// If stay still is MaxValue (game over condition), always prefer it
							// Otherwise prefer staying still when it scores at least as well as the best move
							if (stayStillResult == double.MaxValue || (stayStillResult * 2) >= bestCombinedResult)
							{
								bestCombinedResult = stayStillResult * 2;
								bestCombinedGrid = currentCardPos;
							}
						}

						// Choosing to stay leaves chosenGridPos null, and unless the unit can move
						// to the sixth grid nothing is animated for it.
						if (bestCombinedGrid != currentCardPos)
						{
							chosenGridPos = bestCombinedGrid;
						}
					}

					if (chosenGridPos != null || card.canMoveToSixth == true)
					{
						card.moveViaGrid = null;
						bool gridStartedAllied = false;

						if (card.canMoveToSixth == true)
						{
							MoveToPosition(card, gameGridManager.sixthGrid);
						}
						else
						{
							MoveToPosition(card, chosenGridPos);
							// Supply state is read before the wait, while the grid still shows the
							// side that held it before this move.
							gridStartedAllied = (chosenGridPos.GetSupplyState() == SupplyState.SupplyStates.American);
						}

						Nuts_GridPosition viaGrid = null;
						if (card.canMoveToSixth == true)
						{
							viaGrid = GetViaGrid(card, gameGridManager.sixthGrid.attachedData);
						}
						else
						{
							viaGrid = GetViaGrid(card, chosenGridPos.attachedData);
						}
						bool viaStartedAllied = false;
						if (viaGrid != null)
						{
							viaStartedAllied = viaGrid.GetSupplyState() == SupplyState.SupplyStates.American;
						}

						// After this yield the movement animation is finished, and the via grid
						// and end grid checks below rely on that.
						yield return new WaitForSeconds(1f * AnimationSpeed.animMultiplier);    // When we return, the movement animation has completed and the card is finally in place and waiting for supply calculations to complete

						// The flag is cleared before each unit because
						// WaitForEngineerCombatGroupConfirmation sets it when the human plays the
						// card.
						engineerCombatGroupPlayed = false;
						if (opponentEngineerCombatGroupCards != null && opponentEngineerCombatGroupCards.Count > 0)
						{
							// A via grid already marked by Engineer Combat Group this turn stops
							// the unit there whether or not the opponent holds the card now.
							if (viaGrid != null && viaGrid.engineerCombatAppliedThisTurn == true)
							{
								// We're on a modified grid, but not the end grid - force us there
								gameGridManager.PlaceCard(card, viaGrid, true);
								gameGridManager.ResetHighlights();
								gameGridManager.ResetMovementHighlights();
								gameGridManager.ResetMovementState();
								engineerCombatGroupPlayed = true;
							}
							else if (viaGrid != null && viaStartedAllied == true && !viaGrid.IsNorth())
							{
								yield return StartCoroutine(WaitForEngineerCombatGroupConfirmation(opponentEngineerCombatGroupCards, viaGrid));
								if (engineerCombatGroupPlayed == true)
								{
									// We want to move to the viaGrid because that's where the wrench is that caused us to consider the ECG event
									gameGridManager.PlaceCard(card, viaGrid, true);
									gameGridManager.ResetHighlights();
									gameGridManager.ResetMovementHighlights();
									gameGridManager.ResetMovementState();
								}
							}
							else if (gridStartedAllied == true && card.canMoveToSixth == false && !chosenGridPos.IsNorth())
							{
								yield return StartCoroutine(WaitForEngineerCombatGroupConfirmation(opponentEngineerCombatGroupCards, chosenGridPos));
								if (engineerCombatGroupPlayed == true)
								{
									gameGridManager.PlaceCard(card, chosenGridPos, true);
									gameGridManager.ResetHighlights();
									gameGridManager.ResetMovementHighlights();
									gameGridManager.ResetMovementState();
								}
							}
						}
						else if (viaGrid != null && viaGrid.engineerCombatAppliedThisTurn == true)
						{
							// We're on a modified grid, but not the end grid - force us there
							gameGridManager.PlaceCard(card, viaGrid, true);
							gameGridManager.ResetHighlights();
							gameGridManager.ResetMovementHighlights();
							gameGridManager.ResetMovementState();
							engineerCombatGroupPlayed = true;
						}

						// The normal placement only happens when Engineer Combat Group did not
						// already stop the unit on another grid.
						if (engineerCombatGroupPlayed == false)
						{
							if (card.canMoveToSixth == true)
							{
								gameGridManager.PlaceCardInSixth(card);
							}
							else
							{
								gameGridManager.PlaceCard(card, chosenGridPos, true);
							}
							gamePhaseManager.CardMoved(card);
							gameGridManager.ResetHighlights();
							gameGridManager.ResetMovementHighlights();
							gameGridManager.ResetMovementState();

							if (opponentBugoutCard != null)
							{
								// The grid the unit left is checked, and the human is only asked
								// when the result changes to allowed, so the same offer is not
								// repeated for each unit.
								bool newAllowed = currentCardPos.MeetsBugoutConditions();
								if (bugoutPreviousAllowed != newAllowed)
								{
									bugoutPreviousAllowed = newAllowed;
									if (newAllowed == true)
									{
										yield return StartCoroutine(WaitForBugoutConfirmation(opponentBugoutCard, currentCardPos));
									}
								}
							}
						}
					}
				}
			}
		}

		DecideTerrainPlacement();

		gamePhaseManager.EnableNextPhaseButton();
	}

	/// <summary>
	/// Returns the cards that score higher on bugoutGrid than on startGrid; on a tie the card is
	/// left out.
	/// </summary>
	private List<Card> GetCardsThatPositivelyMove(List<object> cardsToEvaluate, Nuts_GridPosition startGrid, Nuts_GridPosition bugoutGrid)
	{
		List<Card> cardsThatMoved = new List<Card>();
		foreach (Card card in cardsToEvaluate)
		{
			if (EvaluateMovementPosition(card, bugoutGrid) > EvaluateMovementPosition(card, startGrid))
			{
				cardsThatMoved.Add(card);
			}
		}
		return cardsThatMoved;
	}
}
