/*
 * Works out where a card on the board may move this turn, and records the result both on the card
 * and on each target grid. EvaluateMovement first clears the card's gridsCanMove list and
 * canMoveToSixth flag. It then rejects cards in hand, the named engineer unit and cards with no
 * board grid, and goes on only in the mover's own movement phase unless told to ignore the phase.
 * A card with two moves reaches open neighbours, straight two-step cells and diagonals; with one
 * move it reaches only open neighbours. Each reachable grid gets a MovementDistance entry, and
 * distance-two cells also get a MovementVia list of the cells passed through.
 */
using System.Collections.Generic;
using UnityEngine;
using SolneNixRedBlueTools;

public class MovementManager : MonoBehaviour
{
	/// <summary>
	/// Can be set in the inspector; Start searches the scene only when it is left empty.
	/// </summary>
	public GameGridManager gameGrid;
	/// <summary>
	/// Always looked up in Start, and EvaluateMovement reads its phase, so movement must not be
	/// evaluated before Start has run.
	/// </summary>
	private GamePhaseManager gamePhase;
	
	void Start() {
		if (gameGrid == null) {
			gameGrid = FindObjectOfType<GameGridManager>();
		};
		gamePhase = FindObjectOfType<GamePhaseManager>();
	}
	
	/// <summary>
	/// Returns true only when gridsCanMove ends non-empty. The sixth grid is only flagged through
	/// canMoveToSixth and is never added to that list, so a card whose only move is to it returns
	/// false. With highlight set, grid highlights are also reset and repainted. ignorePhase skips
	/// the phase check.
	/// </summary>
	public bool EvaluateMovement(Card card, bool highlight, bool ignorePhase = false) {
		// Cleared before any early return, so a card rejected below never keeps targets from an
		// earlier call.
		card.gridsCanMove.Clear();
		card.canMoveToSixth = false;

		if (card.cardInHand()) {
			return false;
		};

		if (card.isUnit && card.data.name == "Engineer Combat Group") {
			return false;
		};

		Nuts_GridPosition cardNutsGrid = card.GetNutsGrid();

		if (cardNutsGrid == null) {
			return false;
		};

		// Example: an allied card during GERMAN_MOVEMENT with ignorePhase false skips this whole
		// block and returns false with an empty list.
		if ((card.data.isAllied && gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT) || (!card.data.isAllied && gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT) || ignorePhase) {
			if (highlight) {
				// Reset comes before any HighlightGrid call so highlights left from an earlier
				// card don't linger. Without highlight, existing highlights are left as they are.
				gameGrid.ResetMovementState();
			};
			
			// Any movesThisTurn value other than 2 or 1 falls through with no targets, so the
			// method returns false.
			if (card.movesThisTurn == 2) {
				// Each flag records that the neighbour on that side can be entered or passed
				// through. The diagonal checks further down use these flags as the first leg of an
				// L-shaped path.
				bool gridAboveOpenOrCanBypass     = false; 
				bool gridBelowOpenOrCanBypass     = false;
				bool gridLeftOpenOrCanBypass      = false; 
				bool gridRightOpenOrCanBypass     = false;
				
				if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridAbove)) { // Can move above (distance: 1)
					bool gridAboveOpen = !cardNutsGrid.gridAbove.IsBlocked(card);
					
					if (gridAboveOpen) {
						if (highlight) {
							cardNutsGrid.gridAbove.HighlightGrid();
						};
						cardNutsGrid.gridAbove.attachedData["MovementDistance"] = 1;
						card.gridsCanMove.Add(cardNutsGrid.gridAbove);
					};

					// A blocked neighbour for which CanBypass holds is not itself a target, but it
					// still opens the straight two-step route and the diagonal routes through it.
					if (gridAboveOpen || cardNutsGrid.gridAbove.CanBypass()) { // Can move further above? (distance: 2)
						gridAboveOpenOrCanBypass = true;

						// Distance-two cells are tested with IsBlocked(card, false, false, true),
						// whereas adjacent cells use plain IsBlocked(card).
						if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridAbove.gridAbove) && !cardNutsGrid.gridAbove.gridAbove.IsBlocked(card, false, false, true)) {
							if (highlight) {
								cardNutsGrid.gridAbove.gridAbove.HighlightGrid();
							};
							cardNutsGrid.gridAbove.gridAbove.attachedData["MovementDistance"] = 2;
							cardNutsGrid.gridAbove.gridAbove.attachedData["MovementVia"] = new List<Nuts_GridPosition>{cardNutsGrid.gridAbove};
							card.gridsCanMove.Add(cardNutsGrid.gridAbove.gridAbove);
						}
					}
				}
				
				// From row y == 5 the separate sixthGrid is one step away. It is flagged on the
				// card rather than added to gridsCanMove.
				if (cardNutsGrid.y == 5 && !gameGrid.sixthGrid.IsBlocked(card)) {
					if (highlight) {
						gameGrid.sixthGrid.HighlightGrid();
					};
					gameGrid.sixthGrid.attachedData["MovementDistance"] = 1;
					card.canMoveToSixth = true;
				};
				
				if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridBelow)) {
					bool gridBelowOpen = !cardNutsGrid.gridBelow.IsBlocked(card);
					
					if (gridBelowOpen) {
						if (highlight) {
							cardNutsGrid.gridBelow.HighlightGrid();
						};
						cardNutsGrid.gridBelow.attachedData["MovementDistance"] = 1;
						card.gridsCanMove.Add(cardNutsGrid.gridBelow);
					};

					if (gridBelowOpen || cardNutsGrid.gridBelow.CanBypass()) { // Can move further below? (distance: 2)
						gridBelowOpenOrCanBypass = true;

						if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridBelow.gridBelow) && !cardNutsGrid.gridBelow.gridBelow.IsBlocked(card, false, false, true)) {
							if (highlight) {
								cardNutsGrid.gridBelow.gridBelow.HighlightGrid();
							};
							cardNutsGrid.gridBelow.gridBelow.attachedData["MovementDistance"] = 2;
							cardNutsGrid.gridBelow.gridBelow.attachedData["MovementVia"] = new List<Nuts_GridPosition>{cardNutsGrid.gridBelow};
							card.gridsCanMove.Add(cardNutsGrid.gridBelow.gridBelow);
						} else if (!card.canMoveToSixth && cardNutsGrid.gridBelow.y == 5 && !gameGrid.sixthGrid.IsBlocked(card, false, false, true)) {
							if (highlight) {
								gameGrid.sixthGrid.HighlightGrid();
							};
							gameGrid.sixthGrid.attachedData["MovementDistance"] = 2;
							gameGrid.sixthGrid.attachedData["MovementVia"] = new List<Nuts_GridPosition>{cardNutsGrid.gridBelow};
							card.canMoveToSixth = true;
						}
					}
				}
				
				// Left and right neighbours must also have an active GameObject, a condition the
				// above and below neighbours are not tested for.
				if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridLeft) && cardNutsGrid.gridLeft.gameObject.activeSelf) {
					bool gridLeftOpen = !cardNutsGrid.gridLeft.IsBlocked(card);

					if (gridLeftOpen) {
						if (highlight) {
							cardNutsGrid.gridLeft.HighlightGrid();
						};
						cardNutsGrid.gridLeft.attachedData["MovementDistance"] = 1;
						card.gridsCanMove.Add(cardNutsGrid.gridLeft);
					};

					if (gridLeftOpen || cardNutsGrid.gridLeft.CanBypass()) { // Can move further left? (distance: 2)
						gridLeftOpenOrCanBypass = true;

						if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridLeft.gridLeft) && !cardNutsGrid.gridLeft.gridLeft.IsBlocked(card, false, false, true)) {
							if (highlight) {
								cardNutsGrid.gridLeft.gridLeft.HighlightGrid();
							};
							cardNutsGrid.gridLeft.gridLeft.attachedData["MovementDistance"] = 2;
							cardNutsGrid.gridLeft.gridLeft.attachedData["MovementVia"] = new List<Nuts_GridPosition>{cardNutsGrid.gridLeft};
							card.gridsCanMove.Add(cardNutsGrid.gridLeft.gridLeft);
						}
					}
				}
				
				if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridRight) && cardNutsGrid.gridRight.gameObject.activeSelf) {
					bool gridRightOpen = !cardNutsGrid.gridRight.IsBlocked(card);
					
					if (gridRightOpen) {
						if (highlight) {
							cardNutsGrid.gridRight.HighlightGrid();
						};
						cardNutsGrid.gridRight.attachedData["MovementDistance"] = 1;
						card.gridsCanMove.Add(cardNutsGrid.gridRight);
					};

					if (gridRightOpen || cardNutsGrid.gridRight.CanBypass()) { // Can move further right? (distance: 2)
						gridRightOpenOrCanBypass = true;

						if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridRight.gridRight) && !cardNutsGrid.gridRight.gridRight.IsBlocked(card, false, false, true)) {
							if (highlight) {
								cardNutsGrid.gridRight.gridRight.HighlightGrid();
							};
							cardNutsGrid.gridRight.gridRight.attachedData["MovementDistance"] = 2;
							cardNutsGrid.gridRight.gridRight.attachedData["MovementVia"] = new List<Nuts_GridPosition>{cardNutsGrid.gridRight};
							card.gridsCanMove.Add(cardNutsGrid.gridRight.gridRight);
						}
					}
				};
				
				// A diagonal can be reached by two L-shaped paths. Each path needs its first leg
				// flagged as open or bypassable and its corner cell unblocked, and the &&
				// short-circuit reads the second step only once the first leg is flagged.
				bool gridAboveLeftOpenOrCanBypass  = gridAboveOpenOrCanBypass && Nuts_GridPosition.GridIsValid(cardNutsGrid.gridAbove.gridLeft) && !cardNutsGrid.gridAbove.gridLeft.IsBlocked(card, false, false, true);
				bool gridLeftAboveOpenOrCanBypass  = gridLeftOpenOrCanBypass  && Nuts_GridPosition.GridIsValid(cardNutsGrid.gridLeft.gridAbove)  && !cardNutsGrid.gridLeft.gridAbove.IsBlocked(card, false, false, true);

				if (gridAboveLeftOpenOrCanBypass || gridLeftAboveOpenOrCanBypass) { // Can move left and above (distance: 2)
					// via holds the first-leg cells of whichever paths succeed. For example, above
					// open and left blocked without bypass gives [gridAbove]; both paths working
					// gives [gridAbove, gridLeft].
					List<Nuts_GridPosition> via = new List<Nuts_GridPosition>();

					if (gridAboveLeftOpenOrCanBypass) {
						via.Add(cardNutsGrid.gridAbove);
					}

					if (gridLeftAboveOpenOrCanBypass) {
						via.Add(cardNutsGrid.gridLeft);
					}

					if (highlight) {
						cardNutsGrid.gridAbove.gridLeft.HighlightGrid();
					};
					cardNutsGrid.gridAbove.gridLeft.attachedData["MovementDistance"] = 2;
					cardNutsGrid.gridAbove.gridLeft.attachedData["MovementVia"] = via;
					card.gridsCanMove.Add(cardNutsGrid.gridAbove.gridLeft);
				};

				bool gridAboveRightOpenOrCanBypass = gridAboveOpenOrCanBypass && Nuts_GridPosition.GridIsValid(cardNutsGrid.gridAbove.gridRight) && !cardNutsGrid.gridAbove.gridRight.IsBlocked(card, false, false, true);
				bool gridRightAboveOpenOrCanBypass = gridRightOpenOrCanBypass && Nuts_GridPosition.GridIsValid(cardNutsGrid.gridRight.gridAbove) && !cardNutsGrid.gridRight.gridAbove.IsBlocked(card, false, false, true);
				
				if (gridAboveRightOpenOrCanBypass || gridRightAboveOpenOrCanBypass) { // Can move right and above (distance: 2)
					List<Nuts_GridPosition> via = new List<Nuts_GridPosition>();

					if (gridAboveRightOpenOrCanBypass) {
						via.Add(cardNutsGrid.gridAbove);
					}

					if (gridRightAboveOpenOrCanBypass) {
						via.Add(cardNutsGrid.gridRight);
					}

					if (highlight) {
						cardNutsGrid.gridAbove.gridRight.HighlightGrid();
					};
					cardNutsGrid.gridAbove.gridRight.attachedData["MovementDistance"] = 2;
					cardNutsGrid.gridAbove.gridRight.attachedData["MovementVia"] = via;
					card.gridsCanMove.Add(cardNutsGrid.gridAbove.gridRight);
				};
				
				bool gridBelowLeftOpenOrCanBypass  = gridBelowOpenOrCanBypass && Nuts_GridPosition.GridIsValid(cardNutsGrid.gridBelow.gridLeft) && !cardNutsGrid.gridBelow.gridLeft.IsBlocked(card, false, false, true);
				bool gridLeftBelowOpenOrCanBypass  = gridLeftOpenOrCanBypass  && Nuts_GridPosition.GridIsValid(cardNutsGrid.gridLeft.gridBelow)  && !cardNutsGrid.gridLeft.gridBelow.IsBlocked(card, false, false, true);
				
				if (gridBelowLeftOpenOrCanBypass || gridLeftBelowOpenOrCanBypass) { // Can move left and below (distance: 2)
					List<Nuts_GridPosition> via = new List<Nuts_GridPosition>();

					if (gridBelowLeftOpenOrCanBypass) {
						via.Add(cardNutsGrid.gridBelow);
					}
					
					if (gridLeftBelowOpenOrCanBypass) {
						via.Add(cardNutsGrid.gridLeft);
					}
					
					if (highlight) {
						cardNutsGrid.gridBelow.gridLeft.HighlightGrid();
					};
					cardNutsGrid.gridBelow.gridLeft.attachedData["MovementDistance"] = 2;
					cardNutsGrid.gridBelow.gridLeft.attachedData["MovementVia"] = via;
					card.gridsCanMove.Add(cardNutsGrid.gridBelow.gridLeft);
				};

				bool gridBelowRightOpenOrCanBypass = gridBelowOpenOrCanBypass && Nuts_GridPosition.GridIsValid(cardNutsGrid.gridBelow.gridRight) && !cardNutsGrid.gridBelow.gridRight.IsBlocked(card, false, false, true);
				bool gridRightBelowOpenOrCanBypass = gridRightOpenOrCanBypass && Nuts_GridPosition.GridIsValid(cardNutsGrid.gridRight.gridBelow) && !cardNutsGrid.gridRight.gridBelow.IsBlocked(card, false, false, true);
				
				if (gridBelowRightOpenOrCanBypass || gridRightBelowOpenOrCanBypass) { // Can move right and below (distance: 2)
					List<Nuts_GridPosition> via = new List<Nuts_GridPosition>();

					if (gridBelowRightOpenOrCanBypass) {
						via.Add(cardNutsGrid.gridBelow);
					}
					
					if (gridRightBelowOpenOrCanBypass) {
						via.Add(cardNutsGrid.gridRight);
					}

					if (highlight) {
						cardNutsGrid.gridBelow.gridRight.HighlightGrid();
					};
					cardNutsGrid.gridBelow.gridRight.attachedData["MovementDistance"] = 2;
					cardNutsGrid.gridBelow.gridRight.attachedData["MovementVia"] = via;
					card.gridsCanMove.Add(cardNutsGrid.gridBelow.gridRight);
				};
				
			} else if (card.movesThisTurn == 1) {
				// With one move left, only the four adjacent cells are checked, all with plain
				// IsBlocked(card), and no MovementVia entry is written.
				if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridLeft) && !cardNutsGrid.gridLeft.IsBlocked(card)) {
					if (highlight) {
						cardNutsGrid.gridLeft.HighlightGrid();
					};
					cardNutsGrid.gridLeft.attachedData["MovementDistance"] = 1;
					card.gridsCanMove.Add(cardNutsGrid.gridLeft);
				};
				
				if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridRight) && !cardNutsGrid.gridRight.IsBlocked(card)) {
					if (highlight) {
						cardNutsGrid.gridRight.HighlightGrid();
					};
					cardNutsGrid.gridRight.attachedData["MovementDistance"] = 1;
					card.gridsCanMove.Add(cardNutsGrid.gridRight);
				};
				
				if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridAbove) && !cardNutsGrid.gridAbove.IsBlocked(card)) {
					if (highlight) {
						cardNutsGrid.gridAbove.HighlightGrid();
					};
					cardNutsGrid.gridAbove.attachedData["MovementDistance"] = 1;
					card.gridsCanMove.Add(cardNutsGrid.gridAbove);
				};
				
				if (Nuts_GridPosition.GridIsValid(cardNutsGrid.gridBelow) && !cardNutsGrid.gridBelow.IsBlocked(card)) {
					if (highlight) {
						cardNutsGrid.gridBelow.HighlightGrid();
					};
					cardNutsGrid.gridBelow.attachedData["MovementDistance"] = 1;
					card.gridsCanMove.Add(cardNutsGrid.gridBelow);
				};
				
				// Same one-step rule for the sixth grid as in the two-move branch.
				if (cardNutsGrid.y == 5 && !gameGrid.sixthGrid.IsBlocked(card)) {
					if (highlight) {
						gameGrid.sixthGrid.HighlightGrid();
					};
					gameGrid.sixthGrid.attachedData["MovementDistance"] = 1;
					card.canMoveToSixth = true;
				}
			}
		};
		
		// Only grids listed in gridsCanMove count toward the result; canMoveToSixth does not.
		return card.gridsCanMove.Count > 0;
	}
}
