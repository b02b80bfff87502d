/*
 * Scores candidate grids for moving a card and picks cards or divisions for several event choices.
 * Movement scoring splits by side. The axis side combines a supply-network flood fill with values
 * from A_Star, then overrides with double.MaxValue when a position must be held or taken. The
 * allied side builds on axisUninterruptedTurnsTowardsGoal, minus row and leftover movement. When
 * no card is given, both evaluators call gameGridManager.ResetMovementState before scoring.
 * EvaluateFamousGeneralCombinations groups friendly grids by the strongly held enemy grid they
 * border. It sums each group's best per-attack-type scores to find the strongest combination that
 * includes a famous-general card.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;
using System;

public partial class AI : MonoBehaviour
{
	/// <summary>
	/// Gives an invalid grid double.MinValue. Otherwise the score has two parts: 10 for each
	/// supplied grid that lacks axisSupply but holds friendly units, plus a value from A_Star that
	/// is weighted by 100.
	/// </summary>
	private double axisMovementScoreEvaluation(Nuts_GridPosition newGrid, bool evaluatingForAxisMech = false)
	{
		if (!Nuts_GridPosition.GridIsValid(newGrid))
		{
			return double.MinValue;
		}

		// grids gathers every grid reached by the supply search, including the six seed grids
		// whether or not they pass the supply test. Later, it decides whether newGrid is treated
		// as on the network.
		List<Nuts_GridPosition> grids = new List<Nuts_GridPosition>();
		Dictionary<Nuts_GridPosition, int> preExistingCards = new Dictionary<Nuts_GridPosition, int>();

		foreach (Nuts_GridPosition grid in gameGridManager.activeGrids)
		{
			// A grid holding an encircled allied unit is recorded with zero friendly cards; every
			// other active grid gets its current friendly count.
			if (!grid.encircledUnit || !grid.encircledUnitAllied)
			{
				preExistingCards.Add(grid, grid.GetFriendlyUnitCount(true)); //Not undoable because pre-existing
			}
			else
			{
				preExistingCards.Add(grid, 0);
			}
		}

		double score = 0;

		List<Nuts_GridPosition> supplyChecks = new List<Nuts_GridPosition>();
		List<Nuts_GridPosition> computed = new List<Nuts_GridPosition>();
		// The first six entries of gameGridManager.grids seed the search; invalid entries are
		// skipped.
		for (int i = 0; i < 6; i++)
		{
			if (Nuts_GridPosition.GridIsValid(gameGridManager.grids[i]))
			{
				supplyChecks.Add(gameGridManager.grids[i]);
			}
		}

		grids.AddRange(supplyChecks);

		while (supplyChecks.Count > 0)//Discover the new supply lines
		{
			// Works like a queue: the head is taken, expanded, marked computed and removed. The
			// Contains and computed checks keep any grid from being queued twice, so the loop
			// ends.
			Nuts_GridPosition supplyCheck = supplyChecks[0];
			SupplyState.SupplyStates supplytype = supplyCheck.GetSupplyState();

			// newGrid passes even when it is not German-supplied or holds an encircled unit, so
			// the search treats the candidate as already supplied and continues through it.
			if ((supplytype == SupplyState.SupplyStates.German && !supplyCheck.encircledUnit) || newGrid == supplyCheck)
			{
				// Counts grids newly brought into supply: reached by the search, not yet flagged
				// axisSupply, and holding friendly units.
				if (!supplyCheck.axisSupply && supplyCheck.GetFriendlyUnitCount(false) > 0)
				{
					score += 10;
				}

				if (Nuts_GridPosition.GridIsValid(supplyCheck.gridAbove))
				{
					if (!supplyChecks.Contains(supplyCheck.gridAbove) && !computed.Contains(supplyCheck.gridAbove))
					{
						supplyChecks.Add(supplyCheck.gridAbove);
					}
				}
				if (Nuts_GridPosition.GridIsValid(supplyCheck.gridBelow))
				{
					if (!supplyChecks.Contains(supplyCheck.gridBelow) && !computed.Contains(supplyCheck.gridBelow))
					{
						supplyChecks.Add(supplyCheck.gridBelow);
					}
				}
				if (Nuts_GridPosition.GridIsValid(supplyCheck.gridLeft))
				{
					if (!supplyChecks.Contains(supplyCheck.gridLeft) && !computed.Contains(supplyCheck.gridLeft))
					{
						supplyChecks.Add(supplyCheck.gridLeft);
					}
				}
				if (Nuts_GridPosition.GridIsValid(supplyCheck.gridRight))
				{
					if (!supplyChecks.Contains(supplyCheck.gridRight) && !computed.Contains(supplyCheck.gridRight))
					{
						supplyChecks.Add(supplyCheck.gridRight);
					}
				}

				grids.Add(supplyCheck);
			}
			computed.Add(supplyCheck);
			supplyChecks.Remove(supplyCheck);
		}

		// A candidate with an encircled non-allied unit gets no path score, only the supply part.
		if (!newGrid.encircledUnit || (newGrid.encircledUnit && newGrid.encircledUnitAllied))
		{
			// A_Star receives the pre-existing counts so the path uses card totals from before
			// this move.
			List<int> path = A_Star(newGrid, preExistingCards);

			if (path.Count != 0)
			{
				if (!grids.Contains(newGrid))
				{
					// A candidate off the supply network only considers the first two path values.
					if (path.Count > 2)
					{
						path.RemoveRange(2, path.Count - 2);
					}
				}
				else
				{
					// On the network, a mechanized mover may reach four path values deep, other
					// cards two.
					if (evaluatingForAxisMech)
					{
						if (path.Count > 4)
						{
							path.RemoveRange(4, path.Count - 4);
						}
					}
					else
					{
						if (path.Count > 2)
						{
							path.RemoveRange(2, path.Count - 2);
						}
					}
				}
				// path is non-empty here, so Mathf.Max gets at least one value.
				int pathValue = Mathf.Max(path.ToArray());

				// Example: path [3, 5, 1] for an off-network grid is trimmed to [3, 5], so
				// pathValue is 5 and the score gains 100 + 500 = 600.
				if (pathValue == 5)
				{
					score += 100;
				}

				score += pathValue * 100;
			}
		}

		return score;
	}

	/// <summary>
	/// Scores an allied move. A card that is alone on its grid is pinned there in two cases: the
	/// grid above holds enemies, or its grid blocks a bypass. Staying then scores double.MaxValue
	/// and every other grid double.MinValue. Otherwise, higher rows and leftover movement lower the
	/// score. A null card resets movement state and scores as if placing a new card.
	/// </summary>
	private double EvaluateAlliedMovementPosition(Card card, Nuts_GridPosition grid)
	{
		Nuts_GridPosition curG = null;
		if (card != null)
		{
			curG = card.GetNutsGrid();

			if (curG != null && curG.GetFriendlyUnitCount(true) == 1)//Check for the attack/defend stay
			{
				if (Nuts_GridPosition.GridIsValid(curG.gridAbove) && curG.gridAbove.GetEnemiesCount(true) > 0)
				{
					if (grid == curG)
					{
						return double.MaxValue;
					}
					else
					{
						return double.MinValue;
					}
				}
				else if (GridBlocksBypass(curG))
				{
					if (grid == curG)
					{
						return double.MaxValue;
					}
					else
					{
						return double.MinValue;
					}
				}
			}
		}
		else
		{
			gameGridManager.ResetMovementState();
		}

		// curG may be null here, either because no card was passed or because the card has no
		// grid.
		double score = axisUninterruptedTurnsTowardsGoal(curG, grid, true, false);
		score -= grid.y;

		object remainingMovement;
		// MovementDistance is read from the grid's attachedData. When present it must be a boxed
		// int for the cast below to unbox.
		grid.attachedData.TryGetValue("MovementDistance", out remainingMovement);

		if (remainingMovement != null)
		{
			score -= (int)remainingMovement;
		}

		// The +2 bonus for filling an empty blocking grid applies only when the card is new,
		// staying put, or leaving a grid that still keeps other friendly units.
		if (curG == null || curG == grid || curG.GetFriendlyUnitCount(true) > 1)
		{
			if (grid.GetFriendlyUnitCount(true) == 0 && GridBlocksBypass(grid))
			{
				score += 2;
			}
		}

		// New placements favour columns 1 to 4 by one point.
		if (curG == null)
		{
			if (grid.x == 1 || grid.x == 2 || grid.x == 3 || grid.x == 4)
			{
				score += 1;
			}
		}

		return score;
	}

	/// <summary>
	/// True when the grid directly above holds at least one friendly unit and the grid two rows up
	/// holds enemies. Example: friendly at (x, y+1), enemy at (x, y+2), gives true for (x, y).
	/// </summary>
	private bool GridBlocksBypass(Nuts_GridPosition grid)
	{
		if (Nuts_GridPosition.GridIsValid(grid.gridAbove) && grid.gridAbove.GetFriendlyUnitCount(true) >= 1)
		{
			if (Nuts_GridPosition.GridIsValid(grid.gridAbove.gridAbove) && grid.gridAbove.gridAbove.GetEnemiesCount(true) > 0)
			{
				return true;
			}
		}

		return false;
	}


	/// <summary>
	/// Scores an axis move. It starts from axisMovementScoreEvaluation, with deeper paths for
	/// mechanized cards. It then adds the row change. It returns double.MaxValue either to keep a
	/// lone card on an edge column or near enemies, or to move into an empty edge grid or an empty
	/// grid beside enemies. Several candidates can therefore tie at double.MaxValue.
	/// </summary>
	private double EvaluateAxisMovementPosition(Card card, Nuts_GridPosition grid)
	{
		Nuts_GridPosition curG = null;
		if (card != null)
		{
			curG = card.GetNutsGrid();
		}
		else
		{
			gameGridManager.ResetMovementState();
		}

		double score = axisMovementScoreEvaluation(grid, card != null && card.isMechanizedForMovement());

		if (curG != null)
		{
			// Example: moving from y = 2 to y = 4 adds 2; a sideways move adds 0 and then loses
			// any leftover MovementDistance.
			int moveAmt = grid.y - curG.y;
			score += moveAmt;

			if (moveAmt == 0)
			{
				object remainingMovement;
				grid.attachedData.TryGetValue("MovementDistance", out remainingMovement);

				if (remainingMovement != null)
				{
					score -= (int)remainingMovement;
				}
			}

			// The pinning checks below run after the score is built, so double.MaxValue overrides
			// it; they only return when grid is the current grid.
			int curGFriendlyCount = curG.GetFriendlyUnitCount(false);
			if (curGFriendlyCount == 1)
			{
				if (curG.x == 0 || curG.x == 5)
				{
					if (curG == grid)
					{
						return double.MaxValue;
					}
				}
			}

			List<Nuts_GridPosition> curGneighbours = neighbour_nodes(curG);
			if (curGneighbours != null && curGneighbours.Count > 0)
			{
				foreach (Nuts_GridPosition neigh in curGneighbours)
				{
					int enemyCount = neigh.GetEnemiesCount(false);
					if (enemyCount > 0)
					{
						// A lone card next to enemies stays. So does a card with at most one
						// companion when the enemy neighbour sits in column 0 or 5 at row 1.
						if (curGFriendlyCount == 1 || ((neigh.x == 0 || neigh.x == 5) && neigh.y == 1 && curGFriendlyCount <= 2))
						{
							if (curG == grid)
							{
								return double.MaxValue;
							}
						}
					}
				}
			}

		}

		// For a real move, the destination thresholds are one lower than the current-grid ones
		// above: zero friendlies, or at most one for the edge row-1 case.
		if (curG == null || curG != grid)
		{
			int gridFriendlyCount = grid.GetFriendlyUnitCount(false);
			if (gridFriendlyCount == 0)
			{

				if (grid.x == 0 || grid.x == 5)
				{
					return double.MaxValue;
				}
			}

			List<Nuts_GridPosition> gridNeighbours = neighbour_nodes(grid);
			if (gridNeighbours != null && gridNeighbours.Count > 0)
			{
				foreach (Nuts_GridPosition neigh in gridNeighbours)
				{
					int enemyCount = neigh.GetEnemiesCount(false);
					if (enemyCount > 0)
					{
						if (gridFriendlyCount == 0 || ((neigh.x == 0 || neigh.x == 5) && neigh.y == 1 && gridFriendlyCount <= 1))
						{
							return double.MaxValue;
						}
					}
				}
			}
		}

		return score;
	}





	/// <summary>
	/// card must be non-null, because isAllied is read before dispatch. The null-card branches in
	/// the two evaluators are reached only by calling them directly.
	/// </summary>
	private double EvaluateMovementPosition(Card card, Nuts_GridPosition grid)
	{
		if (!Nuts_GridPosition.GridIsValid(grid))
		{
			return double.MinValue;
		}

		if (card.isAllied)
		{
			return EvaluateAlliedMovementPosition(card, grid);
		}
		else
		{
			return EvaluateAxisMovementPosition(card, grid);
		}
	}

	/// <summary>
	/// Picks uniformly at random among cards that are both valid targets of the event and in
	/// attackingCards. It returns null on any missing input or when there is no overlap. Intersect
	/// uses default equality, and the as-cast yields null for a match that is not a Card.
	/// </summary>
	private Card FindScreaminMeemiesChoice(Card eventCard, List<object> attackingCards)
	{
		if (eventCard == null || eventCard.gameObject == null)
		{
			return null;
		}
		else if (attackingCards == null || attackingCards.Count == 0)
		{
			return null;
		}
		else if (eventCard.validCards == null || eventCard.validCards.Count == 0)
		{
			return null;
		}

		var matches = eventCard.validCards.Intersect(attackingCards).ToList();

		if (matches.Count > 0)
		{
			return matches[UnityEngine.Random.Range(0, matches.Count)] as Card;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Same selection as FindScreaminMeemiesChoice, but it returns the chosen card's division, and
	/// 0 where that method would return null.
	/// </summary>
	private int FindSSFantaticalEffortChoice(Card eventCard, List<object> attackingCards)
	{
		if (eventCard == null || eventCard.gameObject == null)
		{
			return 0;
		}
		else if (attackingCards == null || attackingCards.Count == 0)
		{
			return 0;
		}
		else if (eventCard.validCards == null || eventCard.validCards.Count == 0)
		{
			return 0;
		}

		var matches = eventCard.validCards.Intersect(attackingCards).ToList();

		if (matches.Count > 0)
		{
			Card choice = matches[UnityEngine.Random.Range(0, matches.Count)] as Card;
			return choice.data.division;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Finds the best multi-grid attack that includes a card with a famous general attached. It
	/// sets the out values and, if alreadyPlayed is false, a predicted activation grid or division.
	/// bestRatio begins at float.MinValue and bestCards at null, so null bestCards means no
	/// combination qualified.
	/// </summary>
	private void EvaluateFamousGeneralCombinations(List<object> cardsWithFamousGeneralAttached, bool alreadyPlayed, Dictionary<Nuts_GridPosition, List<object>> cardsAtGrids, bool trulyFamousGeneral, out float bestRatio, out List<object> bestCards, out bool bestIsAssault, out bool bestCommitArmor, out Nuts_GridPosition bestAttackGrid, out List<Nuts_GridPosition> bestAttackFromGrids, out int decidedDivision, out Nuts_GridPosition decidedGrid)
	{
		decidedDivision = 0;
		decidedGrid = null;

		bestRatio = float.MinValue;
		bestCards = null;
		bestIsAssault = true;
		bestCommitArmor = true;
		bestAttackGrid = null;
		bestAttackFromGrids = new List<Nuts_GridPosition>();
		Dictionary<Nuts_GridPosition, List<Nuts_GridPosition>> gridsThatContainGrids = new Dictionary<Nuts_GridPosition, List<Nuts_GridPosition>>();
		int enCount;

		// Builds target to source grids. Any orthogonal neighbour reporting more than five enemies
		// through HasEnemies becomes a target, and the current grid is listed as one of its
		// sources. A grid can be a source for up to four targets.
		foreach (KeyValuePair<Nuts_GridPosition, List<object>> entry in cardsAtGrids)
		{
			enCount = 0;
			if (Nuts_GridPosition.GridIsValid(entry.Key.gridAbove) && entry.Key.gridAbove.HasEnemies(isAllied, entry.Key, out enCount) && enCount > 5)
			{
				if (gridsThatContainGrids.ContainsKey(entry.Key.gridAbove))
				{
					List<Nuts_GridPosition> temp = gridsThatContainGrids[entry.Key.gridAbove];
					temp.Add(entry.Key);
					gridsThatContainGrids[entry.Key.gridAbove] = temp;
				}
				else
				{
					gridsThatContainGrids.Add(entry.Key.gridAbove, new List<Nuts_GridPosition>() { entry.Key });
				}
			}
			if (Nuts_GridPosition.GridIsValid(entry.Key.gridRight) && entry.Key.gridRight.HasEnemies(isAllied, entry.Key, out enCount) && enCount > 5)
			{
				if (gridsThatContainGrids.ContainsKey(entry.Key.gridRight))
				{
					List<Nuts_GridPosition> temp = gridsThatContainGrids[entry.Key.gridRight];
					temp.Add(entry.Key);
					gridsThatContainGrids[entry.Key.gridRight] = temp;
				}
				else
				{
					gridsThatContainGrids.Add(entry.Key.gridRight, new List<Nuts_GridPosition>() { entry.Key });
				}
			}
			if (Nuts_GridPosition.GridIsValid(entry.Key.gridBelow) && entry.Key.gridBelow.HasEnemies(isAllied, entry.Key, out enCount) && enCount > 5)
			{
				if (gridsThatContainGrids.ContainsKey(entry.Key.gridBelow))
				{
					List<Nuts_GridPosition> temp = gridsThatContainGrids[entry.Key.gridBelow];
					temp.Add(entry.Key);
					gridsThatContainGrids[entry.Key.gridBelow] = temp;
				}
				else
				{
					gridsThatContainGrids.Add(entry.Key.gridBelow, new List<Nuts_GridPosition>() { entry.Key });
				}
			}
			if (Nuts_GridPosition.GridIsValid(entry.Key.gridLeft) && entry.Key.gridLeft.HasEnemies(isAllied, entry.Key, out enCount) && enCount > 5)
			{
				if (gridsThatContainGrids.ContainsKey(entry.Key.gridLeft))
				{
					List<Nuts_GridPosition> temp = gridsThatContainGrids[entry.Key.gridLeft];
					temp.Add(entry.Key);
					gridsThatContainGrids[entry.Key.gridLeft] = temp;
				}
				else
				{
					gridsThatContainGrids.Add(entry.Key.gridLeft, new List<Nuts_GridPosition>() { entry.Key });
				}
			}
		}

		foreach (KeyValuePair<Nuts_GridPosition, List<Nuts_GridPosition>> entry in gridsThatContainGrids)
		{
			if (entry.Value.Count < 2)//Assaults are only possible with two or more cards
			{
				continue;
			}

			//Let's do some combination calcs

			Dictionary<Nuts_GridPosition, float> gridScoresA = new Dictionary<Nuts_GridPosition, float>();
			Dictionary<Nuts_GridPosition, float> gridScoresT = new Dictionary<Nuts_GridPosition, float>();
			Dictionary<Nuts_GridPosition, float> gridScoresC = new Dictionary<Nuts_GridPosition, float>();

			Dictionary<Nuts_GridPosition, List<object>> cardsA = new Dictionary<Nuts_GridPosition, List<object>>();
			Dictionary<Nuts_GridPosition, List<object>> cardsT = new Dictionary<Nuts_GridPosition, List<object>>();
			Dictionary<Nuts_GridPosition, List<object>> cardsC = new Dictionary<Nuts_GridPosition, List<object>>();

			Dictionary<Nuts_GridPosition, float> gridFScoresA = new Dictionary<Nuts_GridPosition, float>();
			Dictionary<Nuts_GridPosition, float> gridFScoresT = new Dictionary<Nuts_GridPosition, float>();
			Dictionary<Nuts_GridPosition, float> gridFScoresC = new Dictionary<Nuts_GridPosition, float>();

			Dictionary<Nuts_GridPosition, List<object>> fCardsA = new Dictionary<Nuts_GridPosition, List<object>>();
			Dictionary<Nuts_GridPosition, List<object>> fCardsT = new Dictionary<Nuts_GridPosition, List<object>>();
			Dictionary<Nuts_GridPosition, List<object>> fCardsC = new Dictionary<Nuts_GridPosition, List<object>>();

			foreach (Nuts_GridPosition from in entry.Value)
			{
				List<object> indCardsA;
				float scoreA;
				List<object> indCardsT;
				float scoreT;
				List<object> indCardsC;
				float scoreC;

				// Gets, for this source grid alone, the best cards and score for three attack
				// types. The suffixes match the flags set later: A is an assault with armour, T an
				// assault without armour, and C a counterattack.
				CalculateBestForAttackType(null, cardsAtGrids[from], out indCardsA, out scoreA, out indCardsT, out scoreT, out indCardsC, out scoreC, null, null);

				gridScoresA.Add(from, scoreA);
				cardsA.Add(from, indCardsA);

				gridScoresT.Add(from, scoreT);
				cardsT.Add(from, indCardsT);

				gridScoresC.Add(from, scoreC);
				cardsC.Add(from, indCardsC);

				bool contains;
				contains = false;

				bool containsT;
				containsT = false;

				bool containsC;
				containsC = false;

				// The F dictionaries get exactly one entry per source grid. If the best set
				// already holds a famous-general card it is reused; otherwise a second
				// CalculateBestForAttackType call is made, passing cardsWithFamousGeneralAttached,
				// and its result is stored.
				if (cardsWithFamousGeneralAttached != null && cardsWithFamousGeneralAttached.Count > 0)
				{
					if (indCardsA != null && indCardsA.Count > 0)
					{
						contains = indCardsA.Intersect(cardsWithFamousGeneralAttached).Any();
					}

					if (indCardsT != null && indCardsT.Count > 0)
					{
						containsT = indCardsT.Intersect(cardsWithFamousGeneralAttached).Any();
					}

					if (indCardsC != null && indCardsC.Count > 0)
					{
						containsC = indCardsC.Intersect(cardsWithFamousGeneralAttached).Any();
					}
				}

				if (contains)
				{
					gridFScoresA.Add(from, scoreA);
					fCardsA.Add(from, indCardsA);
				}

				if (containsT)
				{
					gridFScoresT.Add(from, scoreT);
					fCardsT.Add(from, indCardsT);
				}

				if (containsC)
				{
					gridFScoresC.Add(from, scoreC);
					fCardsC.Add(from, indCardsC);
				}

				if (!contains || !containsT || !containsC)
				{
					CalculateBestForAttackType(null, cardsAtGrids[from], out indCardsA, out scoreA, out indCardsT, out scoreT, out indCardsC, out scoreC, cardsWithFamousGeneralAttached, null);

					if (!contains)
					{
						gridFScoresA.Add(from, scoreA);
						fCardsA.Add(from, indCardsA);
					}

					if (!containsT)
					{
						gridFScoresT.Add(from, scoreT);
						fCardsT.Add(from, indCardsT);
					}

					if (!containsC)
					{
						gridFScoresC.Add(from, scoreC);
						fCardsC.Add(from, indCardsC);
					}
				}
			}

			//Assault
			float combinedScore = 0f;
			List<object> combinedCards = new List<object>();
			List<Nuts_GridPosition> combinedGrids = new List<Nuts_GridPosition>();
			List<Nuts_GridPosition> removeGridsA = new List<Nuts_GridPosition>();
			// Grids are taken in descending score order and at most three are summed, so a
			// combined assault uses the three strongest contributing grids. The sum starts at
			// zero.
			foreach (KeyValuePair<Nuts_GridPosition, float> key in gridScoresA.OrderByDescending(key => key.Value))//Add together to find bestScore
			{
				// Entries at float.MinValue are skipped and do not count toward the three.
				if (key.Value > float.MinValue)
				{
					combinedScore += key.Value;
					combinedCards.AddRange(cardsA[key.Key]);
					combinedGrids.Add(key.Key);
					removeGridsA.Add(key.Key);
				}

				if (combinedGrids.Count == 3)
				{
					break;
				}
			}

			if (combinedCards != null && combinedCards.Count > 0 && cardsWithFamousGeneralAttached != null)
			{
				bool containsFG = combinedCards.Intersect(cardsWithFamousGeneralAttached).Any();
				//We don't hae any cards with famous general, and we have grids that could accomodate a famous general
				if (!containsFG && removeGridsA.Count > 0)
				{
					foreach (Nuts_GridPosition gr in removeGridsA)
					{
						if (gridFScoresA.ContainsKey(gr) && fCardsA[gr] != null)
						{
							combinedScore -= gridScoresA[gr];
							foreach (object c in cardsA[gr])
							{
								combinedCards.Remove(c);
							}
							combinedScore += gridFScoresA[gr];
							combinedCards.AddRange(fCardsA[gr]);
							break;
						}
					}
				}
			}

			if (combinedCards != null && combinedCards.Count > 0 && cardsWithFamousGeneralAttached != null)
			{
				bool containsFG = combinedCards.Intersect(cardsWithFamousGeneralAttached).Any();
				// Accepted only if it beats the running best across all targets and types, uses at
				// least two grids, and now holds a famous-general card. Ties keep the earlier
				// candidate, so A wins over T and T over C.
				if (combinedScore > bestRatio && combinedGrids.Count >= 2 && containsFG)
				{
					bestCards = new List<object>(combinedCards);
					bestIsAssault = true;
					bestCommitArmor = true;
					bestAttackGrid = entry.Key;
					bestAttackFromGrids = new List<Nuts_GridPosition>(combinedGrids);
					bestRatio = combinedScore;
				}
			}

			//Assault Truck/Light
			combinedScore = 0f;
			combinedCards.Clear();
			combinedGrids.Clear();
			List<Nuts_GridPosition> removeGridsT = new List<Nuts_GridPosition>();

			foreach (KeyValuePair<Nuts_GridPosition, float> key in gridScoresT.OrderByDescending(key => key.Value))//Add together to find bestScore
			{
				if (key.Value > float.MinValue)
				{
					combinedScore += key.Value;
					combinedCards.AddRange(cardsT[key.Key]);
					combinedGrids.Add(key.Key);
					removeGridsT.Add(key.Key);
				}

				if (combinedGrids.Count == 3)
				{
					break;
				}
			}

			if (combinedCards != null && combinedCards.Count > 0 && cardsWithFamousGeneralAttached != null)
			{
				bool containsFG = combinedCards.Intersect(cardsWithFamousGeneralAttached).Any();
				//We don't hae any cards with famous general, and we have grids that could accomodate a famous general
				if (!containsFG && removeGridsT.Count > 0)
				{
					foreach (Nuts_GridPosition gr in removeGridsT)
					{
						if (gridFScoresT.ContainsKey(gr) && fCardsT[gr] != null)
						{
							combinedScore -= gridScoresT[gr];
							foreach (object c in cardsT[gr])
							{
								combinedCards.Remove(c);
							}
							combinedScore += gridFScoresT[gr];
							combinedCards.AddRange(fCardsT[gr]);
							break;
						}
					}
				}
			}

			if (combinedCards != null && combinedCards.Count > 0 && cardsWithFamousGeneralAttached != null)
			{
				bool containsFG = combinedCards.Intersect(cardsWithFamousGeneralAttached).Any();
				if (combinedScore > bestRatio && combinedGrids.Count >= 2 && containsFG)
				{
					bestCards = new List<object>(combinedCards);
					bestIsAssault = true;
					bestCommitArmor = false;
					bestAttackGrid = entry.Key;
					bestAttackFromGrids = new List<Nuts_GridPosition>(combinedGrids);
					bestRatio = combinedScore;
				}
			}

			//Counterattack
			combinedScore = 0f;
			combinedCards.Clear();
			combinedGrids.Clear();
			List<Nuts_GridPosition> removeGridsC = new List<Nuts_GridPosition>();
			foreach (KeyValuePair<Nuts_GridPosition, float> key in gridScoresC.OrderByDescending(key => key.Value))//Add together to find bestScore
			{
				if (key.Value > float.MinValue)
				{
					combinedScore += key.Value;
					combinedCards.AddRange(cardsC[key.Key]);
					combinedGrids.Add(key.Key);
					removeGridsC.Add(key.Key);
				}

				if (combinedGrids.Count == 3)
				{
					break;
				}
			}

			// Unlike the two assault branches, this skips the Count check. An empty list still
			// fails the containsFG test, so nothing is accepted from it.
			if (combinedCards != null && cardsWithFamousGeneralAttached != null)
			{
				bool containsFG = combinedCards.Intersect(cardsWithFamousGeneralAttached).Any();
				//We don't hae any cards with famous general, and we have grids that could accomodate a famous general
				if (!containsFG && removeGridsC.Count > 0)
				{
					foreach (Nuts_GridPosition gr in removeGridsC)
					{
						if (gridFScoresC.ContainsKey(gr) && fCardsC[gr] != null)
						{
							combinedScore -= gridScoresC[gr];
							foreach (object c in cardsC[gr])
							{
								combinedCards.Remove(c);
							}
							combinedScore += gridFScoresC[gr];
							combinedCards.AddRange(fCardsC[gr]);
							break;
						}
					}
				}
			}

			if (combinedCards != null && cardsWithFamousGeneralAttached != null)
			{
				bool containsFG = combinedCards.Intersect(cardsWithFamousGeneralAttached).Any();
				if (combinedScore > bestRatio && combinedGrids.Count >= 2 && containsFG)
				{
					bestCards = new List<object>(combinedCards);
					bestIsAssault = false;
					bestCommitArmor = false;
					bestAttackGrid = entry.Key;
					bestAttackFromGrids = new List<Nuts_GridPosition>(combinedGrids);
					bestRatio = combinedScore;
				}
			}

			// Runs once for each qualifying target, using the best combination found so far. The
			// decided values left at the end come from the last pass that assigned them.
			if (!alreadyPlayed)//We need to calculate a player Card attack/grid if we're going to defend against this famous general
			{
				//We need to decide a card to activate and a grid to attack from in order to decide what to do

				if (trulyFamousGeneral)//We know what card from what division is being famous and will ALWAYS activate the grid will the most cards
				{
					//Find the grid with the most cards
					int best = 0;
					// Chooses the source grid in the best combination that holds the most cards.
					// Ties keep the first, and if no grid has a card, decidedGrid keeps its
					// previous value.
					foreach (Nuts_GridPosition g in bestAttackFromGrids)
					{
						if (cardsAtGrids[g].Count > best)
						{
							best = cardsAtGrids[g].Count;
							decidedGrid = g;
						}
					}
				}
				else//We don't know what card from what division is being famous, but we can decide
				{
					//First we need to find all from cards from the bestCards
					List<object> fromCards = new List<object>();
					// Only famous-general cards within bestCards are candidates for the predicted
					// division.
					if (bestCards != null && cardsWithFamousGeneralAttached != null)
					{
						fromCards = bestCards.Intersect(cardsWithFamousGeneralAttached).ToList();
					}

					//Now we compute the biggest division out of that list of cards
					Dictionary<int, int> divisions = new Dictionary<int, int>();
					int divCount = 0;
					int dec = 0;
					foreach (Card fromCard in fromCards)
					{
						// Each division is examined once. Cards with FamousGeneralAttached(false,
						// true) true are skipped.
						if (!divisions.ContainsKey(fromCard.data.division) && !fromCard.FamousGeneralAttached(false, true))
						{
							divisions.Add(fromCard.data.division, 1);
							// divisionToLookFor is a static field assigned right before the
							// FindAll call that uses FindCardsOfDivision, so the count belongs to
							// this card's division. The two statements must stay in this order.
							GameGridManager.divisionToLookFor = fromCard.data.division;
							List<object> temp = gameGridManager.FindAll(GameGridManager.FindCardsOfDivision);
							if (temp != null && temp.Count > divCount)
							{
								divCount = temp.Count;
								dec = fromCard.data.division;
							}
						}
					}

					// The division with the most cards on the board wins, with the first found
					// kept on a tie. It stays 0 if no candidate card qualified.
					decidedDivision = dec;
				}
			}
		}
	}
}
