/*
 * Decides when to play the bugout confusion and engineer combat group event cards, arranges units
 * between terrain types, and scores the board by path search. Each event runs either straight from
 * an evaluation method or through a WaitFor coroutine. The coroutine shows a confirm dialog and
 * yields each frame until a completion callback sets the shared confirmationHappend flag. Those
 * callbacks read eventSelectedGrid, opponentBugoutCard and opponentEngineerCombatGroupCards, so
 * these fields are filled before the callback runs. axisUninterruptedTurnsTowardsGoal uses A_Star,
 * which returns the row numbers of a path toward row 5, to score how far units can advance past
 * blocking grids.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class AI : MonoBehaviour
{
    /// <summary>
    /// Searches the four neighbours of gridToBugout for the largest group of same-division cards
    /// that GetCardsThatPositivelyMove accepts. When a group of at least two exists, it plays the
    /// bugout card by moving that group into gridToBugout. Nothing happens when gridToBugout is
    /// null or no group qualifies.
    /// </summary>
    public void EvaluateAndPossiblyPlayBugoutConfusion(Card bugoutConfusionCard, Nuts_GridPosition gridToBugout)
    {
        List<Card> bestCards = new List<Card>();
        if (gridToBugout != null)
        {
            // This result only gates the neighbour: it is null when the neighbour is invalid or
            // holds no axis cards. The division counts below come from GetDivisionsAtGrid on the
            // neighbour itself, not from this list.
            List<object> gridLeftUnits = GetAxisUnits(gridToBugout.gridLeft);
            if (gridLeftUnits != null)
            {
                Dictionary<int, int> gridDivisionCount = gridToBugout.gridLeft.GetDivisionsAtGrid();
                foreach (KeyValuePair<int, int> entry in gridDivisionCount)
                {
                    // Only divisions with at least two entries at the neighbour can form a group.
                    if (entry.Value >= 2)
                    {
                        // divisionToLookFor is shared class state. It is assigned one division at
                        // a time, immediately before the FindCardsOfDivision search, so the search
                        // runs for this entry's key.
                        divisionToLookFor = entry.Key;
                        List<object> divisionUnits = gridToBugout.gridLeft.FindAll(FindCardsOfDivision);
                        if (divisionUnits != null && divisionUnits.Count >= 2)
                        {
                            List<Card> cardsThatMove = GetCardsThatPositivelyMove(divisionUnits, gridToBugout.gridLeft, gridToBugout);
                            // A candidate replaces the best only when it has strictly more movers,
                            // so on ties the earlier neighbour wins in the order left, right,
                            // above, below. Example: 3 movers on the left and 3 above keeps the
                            // left group, while 4 below would replace it.
                            if (cardsThatMove.Count >= 2 && cardsThatMove.Count > bestCards.Count)
                            {
                                bestCards = cardsThatMove;
                            }
                        }
                    }
                }
            }

            // Right, above and below repeat the left-neighbour search against the same bestCards,
            // so all four neighbours compete for one winner.
            List<object> gridRightUnits = GetAxisUnits(gridToBugout.gridRight);
            if (gridRightUnits != null)
            {
                Dictionary<int, int> gridDivisionCount = gridToBugout.gridRight.GetDivisionsAtGrid();
                foreach (KeyValuePair<int, int> entry in gridDivisionCount)
                {
                    if (entry.Value >= 2)
                    {
                        divisionToLookFor = entry.Key;
                        List<object> divisionUnits = gridToBugout.gridRight.FindAll(FindCardsOfDivision);
                        if (divisionUnits != null && divisionUnits.Count >= 2)
                        {
                            List<Card> cardsThatMove = GetCardsThatPositivelyMove(divisionUnits, gridToBugout.gridRight, gridToBugout);
                            if (cardsThatMove.Count >= 2 && cardsThatMove.Count > bestCards.Count)
                            {
                                bestCards = cardsThatMove;
                            }
                        }
                    }
                }
             }

            List<object> gridAboveUnits = GetAxisUnits(gridToBugout.gridAbove);
            if (gridAboveUnits != null)
            {
                Dictionary<int, int> gridDivisionCount = gridToBugout.gridAbove.GetDivisionsAtGrid();
                foreach (KeyValuePair<int, int> entry in gridDivisionCount)
                {
                    if (entry.Value >= 2)
                    {
                        divisionToLookFor = entry.Key;
                        List<object> divisionUnits = gridToBugout.gridAbove.FindAll(FindCardsOfDivision);
                        if (divisionUnits != null && divisionUnits.Count >= 2)
                        {
                            List<Card> cardsThatMove = GetCardsThatPositivelyMove(divisionUnits, gridToBugout.gridAbove, gridToBugout);
                            if (cardsThatMove.Count >= 2 && cardsThatMove.Count > bestCards.Count)
                            {
                                bestCards = cardsThatMove;
                            }
                        }
                    }
                }
            }

            List<object> gridBelowUnits = GetAxisUnits(gridToBugout.gridBelow);
            if (gridBelowUnits != null)
            {
                Dictionary<int, int> gridDivisionCount = gridToBugout.gridBelow.GetDivisionsAtGrid();
                foreach (KeyValuePair<int, int> entry in gridDivisionCount)
                {
                    if (entry.Value >= 2)
                    {
                        divisionToLookFor = entry.Key;
                        List<object> divisionUnits = gridToBugout.gridBelow.FindAll(FindCardsOfDivision);
                        if (divisionUnits != null && divisionUnits.Count >= 2)
                        {
                            List<Card> cardsThatMove = GetCardsThatPositivelyMove(divisionUnits, gridToBugout.gridBelow, gridToBugout);
                            if (cardsThatMove.Count >= 2 && cardsThatMove.Count > bestCards.Count)
                            {
                                bestCards = cardsThatMove;
                            }
                        }
                    }
                }
            }
        }

        //If no good cards, don't play bugout confusion
        if (bestCards.Count == 0)
        {
            return;
        }

        //play bugout confusion card
        opponentBugoutCard = bugoutConfusionCard;
        // BugoutCardsSelected reads opponentBugoutCard and eventSelectedGrid, so both are set
        // before the call. It removes and destroys the event card and places bestCards on the
        // grid.
        eventSelectedGrid = gridToBugout;
        BugoutCardsSelected(bestCards);
    }

    /// <summary>
    /// Decides whether an engineer combat group stops opponentCard, or is played against it, as the
    /// card moves to moveToGrid, possibly through viaGrid. Returns true only when it has placed
    /// opponentCard itself. moveToGrid must not be null, because its supply state is read first.
    /// </summary>
    public bool EvaluateApplyEngineerCombat(Card engineerCombatCard, Card opponentCard, Nuts_GridPosition viaGrid, Nuts_GridPosition moveToGrid)
    {
        bool movingToAlliedGrid = moveToGrid.GetSupplyState() == SupplyState.SupplyStates.American;
        bool viaGridAllied = false;
        if (viaGrid != null)
        {
            viaGridAllied = viaGrid.GetSupplyState() == SupplyState.SupplyStates.American;
        }

        if (engineerCombatCard != null)
        {
            // A via grid already marked engineerCombatAppliedThisTurn halts the mover there
            // without spending the card. EngineerCombatGroupConfirm sets that mark.
            if (viaGrid != null && viaGrid.engineerCombatAppliedThisTurn)
            {
                gameGridManager.PlaceCard(opponentCard, viaGrid, true);
                return true;
            }
            else if (viaGrid != null && viaGridAllied)
            {
                // Only a mechanized mover outside the north triggers the play. When the via grid
                // is American-supplied but this test fails, the destination is not examined and
                // the method returns false.
                if (opponentCard.data.mechanized && !viaGrid.IsNorth())
                {
                    // The flag is cleared before the animation coroutine starts. The coroutine
                    // sets it again after the scaled delay, and EngineerCombatGroupConfirm also
                    // sets it through EngineerCombatGroupComplete.
                    confirmationHappend = false;
                    StartCoroutine(AnimateEventCard(engineerCombatCard, viaGrid.gameObject));
                    // EngineerCombatGroupConfirm takes its card from
                    // opponentEngineerCombatGroupCards[0] and its target from eventSelectedGrid,
                    // so both are filled in first. It puts a new engineer unit on the grid before
                    // opponentCard is placed there.
                    opponentEngineerCombatGroupCards = new List<Card> { engineerCombatCard };
                    eventSelectedGrid = viaGrid;
                    EngineerCombatGroupConfirm();
                    gameGridManager.PlaceCard(opponentCard, viaGrid, true);
                    return true;
                }
            }
            else if (movingToAlliedGrid)
            {
                // Same rule as for the via grid, applied to the destination when there is no via
                // grid or the via grid is not American-supplied.
                if (opponentCard.data.mechanized && !moveToGrid.IsNorth())
                {
                    confirmationHappend = false;
                    StartCoroutine(AnimateEventCard(engineerCombatCard, moveToGrid.gameObject));
                    opponentEngineerCombatGroupCards = new List<Card> { engineerCombatCard };
                    eventSelectedGrid = moveToGrid;
                    EngineerCombatGroupConfirm();
                    gameGridManager.PlaceCard(opponentCard, moveToGrid, true);
                    return true;
                }
            }
        }
        else if (viaGrid != null && viaGrid.engineerCombatAppliedThisTurn)
        {
            // Without an engineer card, the mover can still be stopped by a group already played
            // on the via grid this turn.
            gameGridManager.PlaceCard(opponentCard, viaGrid, true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Flies the event card to the target object through the scene's TestFan. It sets
    /// confirmationHappend after delayBetweenPlacementAnimations scaled by
    /// AnimationSpeed.animMultiplier; WaitForSeconds counts scaled game time.
    /// </summary>
    private IEnumerator AnimateEventCard(Card eventCard, GameObject pointToAnimateTo)
    {
        TestFan testFan = FindObjectOfType<TestFan>();
        testFan.AnimateEventCardToPoint(eventCard, pointToAnimateTo, null);
        yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
        confirmationHappend = true;
    }

    /// <summary>
    /// For each active, non-encircled grid, assigns terrain types to this side's units. A lone unit
    /// takes the grid's terrain type. On grids with a population type, two or more units are
    /// rebalanced so that half, rounded down, sit on the population type and the rest on the
    /// terrain type.
    /// </summary>
    private void DecideTerrainPlacement()
    {
        List<object> units = null;
        foreach (Nuts_GridPosition grid in gameGridManager.activeGrids)
        {
            if (grid.encircledUnit)
            {
                continue;
            }

            // isAllied selects which side's cards are arranged.
            if (isAllied)
            {
                units = grid.FindAll(Nuts_GridPosition.FindAllied);
            }
            else
            {
                units = grid.FindAll(Nuts_GridPosition.FindAxis);
            }
            if (units == null || units.Count == 0)
            {
                continue;
            }
            units = units.FindAll(Nuts_GridPosition.FindUnits);
            if (units == null || units.Count == 0)
            {
                continue;
            }

            // Count is at least 1 here, so this branch handles exactly one unit. Grids with two or
            // more units and a population type of NONE keep their current terrain types.
            if (units.Count < 2)
            {
                foreach (Card card in units)
                {
                    card.SetTerrainType(grid.terrainType);
                }
            }
            else if (grid.populationType != TerrainModifier.TerritoryType.NONE)
            {
                List<Card> populationCards = new List<Card>();
                List<Card> terrainCards = new List<Card>();
                foreach (Card card in units)
                {
                    // A card whose terrain type matches neither the population type nor the grid
                    // terrain goes into neither list and is left unchanged.
                    if (card.terrainType == grid.populationType)
                    {
                        populationCards.Add(card);

                    }
                    else if (card.terrainType == grid.terrainType)
                    {
                        terrainCards.Add(card);
                    }
                }

                // Example: 4 population and 1 terrain card give cardsToFlip 2 and cardDiff 2, so
                // two population cards switch and the grid ends with 2 population and 3 terrain. 0
                // and 3 give cardDiff -1, so one terrain card switches. The terrain list always
                // has at least -cardDiff entries, so indexing [0] stays in range.
                int cardsToFlip = Mathf.FloorToInt((populationCards.Count + terrainCards.Count) / 2);
                int cardDiff = populationCards.Count - cardsToFlip;
                if (cardDiff > 0)
                {
                    for (int i = 0; i < cardDiff; i++)
                    {
                        Card cardToSwitch = populationCards[0];
                        cardToSwitch.SetTerrainType(grid.terrainType);
                        populationCards.Remove(cardToSwitch);
                        terrainCards.Add(cardToSwitch);
                    }
                }
                else if (cardDiff < 0)
                {
                    for (int i = 0; i < -cardDiff; i++)
                    {
                        Card cardToSwitch = terrainCards[0];
                        cardToSwitch.SetTerrainType(grid.populationType);
                        terrainCards.Remove(cardToSwitch);
                        populationCards.Add(cardToSwitch);
                    }
                }
            }
            // Only grids that reach this point refresh their graphics; grids skipped by continue
            // are not redrawn.
            grid.UpdateOccupiedGraphics();
        }
    }

    /// <summary>
    /// Returns the grid a two-step move passes through, taken from the move's attached data. The
    /// card's own moveViaGrid is used when it is among the offered vias; otherwise the first
    /// offered via is used. Any other distance, a missing key or an empty via list gives null.
    /// </summary>
    private Nuts_GridPosition GetViaGrid(Card card, Dictionary<string, object> attachedData)
    {
        object movementDistance;
        attachedData.TryGetValue("MovementDistance", out movementDistance);
        if (movementDistance == null)
        {
            return null;
        }

        // Unboxing requires the stored value to be a boxed int.
        int movementDist = (int)movementDistance;
        if (movementDist == 2)
        {
            object movementVias;
            if (!attachedData.TryGetValue("MovementVia", out movementVias))
            {
                return null;
            }

            List<Nuts_GridPosition> viaGrids = movementVias as List<Nuts_GridPosition>;
            if (viaGrids == null || viaGrids.Count == 0)
            {
                return null;
            }

            if (card.moveViaGrid == null)
            {
                return viaGrids[0];
            }
            else
            {
                if (viaGrids.Contains(card.moveViaGrid))
                {
                    return card.moveViaGrid;
                }
                else
                {
                    return viaGrids[0];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns this grid's axis cards filtered to units, or null when the grid is invalid or holds
    /// no axis cards at all. The result can be an empty list when axis cards exist but none are
    /// units, so callers that test only for null may receive zero entries.
    /// </summary>
    private List<object> GetAxisUnits(Nuts_GridPosition gridPos)
    {
        if (!Nuts_GridPosition.GridIsValid(gridPos))
        {
            return null;
        }

        List<object> axisUnits = gridPos.FindAll(Nuts_GridPosition.FindAxis);
        if (axisUnits == null || axisUnits.Count == 0)
        {
            return null;
        }

        axisUnits = axisUnits.FindAll(Nuts_GridPosition.FindUnits);
        return axisUnits;
    }

    /// <summary>
    /// Confirm handler for the bugout dialog. It gathers axis units from the four neighbours of
    /// eventSelectedGrid and opens the event selection with BugoutCardsSelected as its callback, or
    /// finishes at once when there are none.
    /// </summary>
    private void BugoutPlaceConfirm()
    {
        List<object> bugoutSelectCards = new List<object>();
        if (eventSelectedGrid != null)
        {
            List<object> gridLeftUnits = GetAxisUnits(eventSelectedGrid.gridLeft);
            if (gridLeftUnits != null)
            {
                bugoutSelectCards.AddRange(gridLeftUnits);
            }

            List<object> gridRightUnits = GetAxisUnits(eventSelectedGrid.gridRight);
            if (gridRightUnits != null)
            {
                bugoutSelectCards.AddRange(gridRightUnits);
            }

            List<object> gridAboveUnits = GetAxisUnits(eventSelectedGrid.gridAbove);
            if (gridAboveUnits != null)
            {
                bugoutSelectCards.AddRange(gridAboveUnits);
            }

            List<object> gridBelowUnits = GetAxisUnits(eventSelectedGrid.gridBelow);
            if (gridBelowUnits != null)
            {
                bugoutSelectCards.AddRange(gridBelowUnits);
            } 
        }

        if (bugoutSelectCards.Count > 0)
        {
            gamePhaseManager.eventSelection.Setup(bugoutSelectCards, "Bugout Confusion", "Choose unit(s) to move\nMust be from the same grid and division", 1, false, false);
            // BugoutCardsSelected, once called back, needs opponentBugoutCard and
            // eventSelectedGrid still set.
            gamePhaseManager.eventSelection.cardsSelected = BugoutCardsSelected;
        }
        else
        {
            BugoutPlaceComplete();
        }
    }

    /// <summary>
    /// Consumes the bugout event card: it is removed from its grid area, eventSelectedGrid is
    /// flagged bugoutAppliedThisTurn, and the card is deactivated and destroyed. Every selected
    /// card is then placed on eventSelectedGrid, and the flow ends through BugoutPlaceComplete.
    /// </summary>
    private void BugoutCardsSelected(List<Card> selectedCards)
    {
        GridPosition currentGrid = opponentBugoutCard.GetGridPos();
        if (currentGrid != null)
        {
            currentGrid.RemoveCardFromArea(opponentBugoutCard);
        }
        eventSelectedGrid.bugoutAppliedThisTurn = true;
        opponentBugoutCard.gameObject.SetActive(false);
        Destroy(opponentBugoutCard.gameObject);

        foreach (Card selectedCard in selectedCards)
        {
            gameGridManager.PlaceCard(selectedCard, eventSelectedGrid, false);
        }

        BugoutPlaceComplete();
    }

    /// <summary>
    /// Every bugout path ends here. Setting confirmationHappend releases WaitForBugoutConfirmation,
    /// and the highlight resets undo MovementHighlightGrid.
    /// </summary>
    private void BugoutPlaceComplete()
    {
        confirmationHappend = true;
        gameGridManager.ResetHighlights();
        gameGridManager.ResetMovementHighlights();
    }

    /// <summary>
    /// Shows the card's confirm dialog over the highlighted grid and yields once per frame until
    /// confirmationHappend turns true. Confirm leads to BugoutPlaceConfirm and deny to
    /// BugoutPlaceComplete, and both paths end by setting the flag.
    /// </summary>
    private IEnumerator WaitForBugoutConfirmation(Card opponentBugoutCard, Nuts_GridPosition gridPosition)
    {
        confirmationHappend = false;
        opponentBugoutCard.confirmDialog.SetActive(true);
        gridPosition.MovementHighlightGrid();
        // Set here because BugoutPlaceConfirm and BugoutCardsSelected read it after the dialog
        // closes.
        eventSelectedGrid = gridPosition;
        Nuts_ConfirmDialog nutsConfirm = opponentBugoutCard.confirmDialog.GetComponent<Nuts_ConfirmDialog>();
        nutsConfirm.Setup(Vector3.zero, "Place Bugout Confusion card?\nThis will allow adjacent axis division to move to the highlighted grid, and cannot be attacked next turn", true);
        nutsConfirm.confirmPressed = BugoutPlaceConfirm;
        nutsConfirm.denyPressed = BugoutPlaceComplete;
        while (!confirmationHappend)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Same wait pattern for the engineer combat group. The dialog is taken from the first card in
    /// the list, so the list must be non-empty. Confirm runs EngineerCombatGroupConfirm and deny
    /// runs EngineerCombatGroupComplete; both set confirmationHappend.
    /// </summary>
    private IEnumerator WaitForEngineerCombatGroupConfirmation(List<Card> engineerCombatCards, Nuts_GridPosition gridPosition)
    {
        confirmationHappend = false;
        engineerCombatCards[0].confirmDialog.SetActive(true);
        gridPosition.MovementHighlightGrid();
        eventSelectedGrid = gridPosition;
        Nuts_ConfirmDialog nutsConfirm = engineerCombatCards[0].confirmDialog.GetComponent<Nuts_ConfirmDialog>();
        nutsConfirm.Setup(Vector3.zero, "Place Engineer Combat Group?", true);
        nutsConfirm.confirmPressed = EngineerCombatGroupConfirm;
        nutsConfirm.denyPressed = EngineerCombatGroupComplete;
        while (!confirmationHappend)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Opens the combat analysis and attack setup panels for an attack by chosenCards on bestGrid.
    /// It then yields each frame until the attack setup calls attackCompleted. Null or empty input
    /// ends it at once without touching confirmationHappend.
    /// </summary>
    private IEnumerator WaitForAttackIntoOccupiedCompletion(List<object> chosenCards, Nuts_GridPosition bestGrid, bool bestAssault, bool bestCommitArmor)
    {
        if (chosenCards == null || chosenCards.Count == 0  || bestGrid == null)
        {
            yield break;
        }
        confirmationHappend = false;
        List<object> defenders = null;
        if (isAllied)
        {
            // Defenders are taken from the side opposite to isAllied.
            defenders = bestGrid.FindAll(Nuts_GridPosition.FindAxisDefenders);
        }
        else
        {
            defenders = bestGrid.FindAll(Nuts_GridPosition.FindAlliedDefenders);
        }

        // GameObject.Find returns null when no active object has this name, and the next line
        // would then throw.
        GameObject analysis = GameObject.Find("CombatAnalysis");
        CombatAnalysisPanel combatAnalysisPanel = analysis.GetComponent<CombatAnalysisPanel>();
        combatAnalysisPanel.ShowPanel(false, false, defenders, null, bestGrid, null, bestGrid.transform, null, isAllied);

        AttackSetupManager attackSetupManager = FindObjectOfType<AttackSetupManager>();
        attackSetupManager.SetupPanel(0, false, false);
        attackSetupManager.AddAttackers(chosenCards);
        attackSetupManager.isCommitArmor = bestCommitArmor;
        attackSetupManager.isFullAssault = bestAssault;
        // Within this method only attackCompleted sets confirmationHappend, so the loop below
        // waits on the attack panel.
        attackSetupManager.attackCompleted = attackCompleted;
        while (!confirmationHappend)
        {
            yield return null;
        }
    }

    private void attackCompleted()
    {
        confirmationHappend = true;
    }

    /// <summary>
    /// Turns the first engineer combat event card into an on-board unit. The event card leaves its
    /// grid area and the list, and eventSelectedGrid is marked so that later moves through it stop
    /// there. A new CardData with fixed values is created through DeckManagers and placed on
    /// eventSelectedGrid, and the event card is destroyed.
    /// </summary>
    private void EngineerCombatGroupConfirm()
    {
        Card opponentECCard = opponentEngineerCombatGroupCards[0];
        GridPosition gridPos = opponentECCard.GetGridPos();
        if (gridPos != null)
        {
            gridPos.RemoveCardFromArea(opponentECCard);
        }
        eventSelectedGrid.engineerCombatAppliedThisTurn = true;

        opponentEngineerCombatGroupCards.Remove(opponentECCard);
        opponentECCard.gameObject.SetActive(false);

        CardData eventECData = new CardData();
        // The unit id is the event card's id with "Unit" appended; the unit is always created as
        // an allied card.
        eventECData.id = opponentECCard.eventData.id + "Unit";
        eventECData.photoID = "N44";
        eventECData.name = "Engineer Combat Group";
        eventECData.division = 0; // no division (HQ)
        eventECData.cohesion = 2;
        eventECData.infantry = 1;
        eventECData.armor = 1;
        eventECData.artillery = 0;
        eventECData.mechanized = false;
        eventECData.isInfantry = false;
        eventECData.isAllied = true;
        DeckManagers deckManagers = FindObjectOfType<DeckManagers>();
        Card eventECCard = deckManagers.CreateCard(eventECData, deckManagers.sceneParent);

        gameGridManager.PlaceCard(eventECCard, eventSelectedGrid, true);

        Destroy(opponentECCard.gameObject);
        // engineerCombatGroupPlayed is set before EngineerCombatGroupComplete releases any waiting
        // coroutine.
        engineerCombatGroupPlayed = true;
        EngineerCombatGroupComplete();
    }

    private void EngineerCombatGroupComplete()
    {
        confirmationHappend = true;
    }

    /// <summary>
    /// Acts as if card were dropped on a grid. Highlights and movement state are cleared first, so
    /// EvaluateMovement starts from a clean board; then the grid's drag-over handling runs for the
    /// card.
    /// </summary>
    private void MoveToPosition(Card card, Nuts_GridPosition gridToMoveTo)
    {
        gameGridManager.ResetHighlights();
        gameGridManager.ResetMovementHighlights();
        gameGridManager.ResetMovementState();
        movementManager.EvaluateMovement(card, false, false);
        gridToMoveTo.MovementOnDragOver(card);
    }

    /// <summary>
    /// Same steps as the grid overload, for a Nuts_GridSixthPosition target.
    /// </summary>
    private void MoveToPosition(Card card, Nuts_GridSixthPosition gridToMoveTo)
    {
        gameGridManager.ResetHighlights();
        gameGridManager.ResetMovementHighlights();
        gameGridManager.ResetMovementState();
        movementManager.EvaluateMovement(card, false, false);
        gridToMoveTo.MovementOnDragOver(card);
    }

    #region A Star Movement
    /// <summary>
    /// Walks up from startGrid to the first grid with enemies, then sums friendly units in every
    /// grid below that one down to the end of the column, which can include grids below startGrid.
    /// Returns int.MaxValue when startGrid is invalid or no grid up the column holds enemies.
    /// Example: with enemies two grids above start, 0 friendly in the grid between, 1 at start and
    /// 2 below start, the result is 3.
    /// </summary>
    private int AlliedUnitsBetweenAxisAndGoal(Nuts_GridPosition startGrid)
    {
        if (Nuts_GridPosition.GridIsValid(startGrid))
        {
            Nuts_GridPosition curGrid = startGrid;
            Nuts_GridPosition curAxisGrid = null;
            while (Nuts_GridPosition.GridIsValid(curGrid))
            {
                if (curGrid.GetEnemiesCount(true) > 0)
                {
                    curAxisGrid = curGrid;
                    break;
                }
                curGrid = curGrid.gridAbove;
            }

            int curAlliedPossibleMvts = 0;
            if (curAxisGrid != null)
            {
                curGrid = curAxisGrid.gridBelow;
                while (Nuts_GridPosition.GridIsValid(curGrid))
                {
                    curAlliedPossibleMvts += curGrid.GetFriendlyUnitCount(true);
                    curGrid = curGrid.gridBelow;
                }
                return curAlliedPossibleMvts;
            }
        }
        return int.MaxValue;
    }

    /// <summary>
    /// Sums GetFriendlyUnitCount over the whole column containing grid: it climbs to the top valid
    /// grid, then walks down.
    /// </summary>
    private int AlliedUnitsInColumn(Nuts_GridPosition grid)
    {
        Nuts_GridPosition topGrid = grid;
        Nuts_GridPosition farAboveGrid = null;
        while (Nuts_GridPosition.GridIsValid(topGrid))
        {
            farAboveGrid = topGrid;
            topGrid = topGrid.gridAbove;
        }
        int curMoves = 0;
        topGrid = farAboveGrid;
        while (Nuts_GridPosition.GridIsValid(topGrid))
        {
            curMoves += topGrid.GetFriendlyUnitCount(true);
            topGrid = topGrid.gridBelow;
        }
        return curMoves;
    }

    /// <summary>
    /// Row estimate for A_Star: 6 minus the row, so y 2 gives 4 and the goal row y 5 gives 1. All
    /// grids share the same formula, so only differences in y affect the ordering.
    /// </summary>
    private int heuristic_cost_estimate(Nuts_GridPosition start)
    {
        return 6 - start.y;
    }

    /// <summary>
    /// Lists the valid neighbours in the fixed order above, right, below, left; an invalid grid
    /// yields an empty list. This order sets insertion order in the open set, which decides ties
    /// there.
    /// </summary>
    private List<Nuts_GridPosition> neighbour_nodes(Nuts_GridPosition grid)
    {
        List<Nuts_GridPosition> row = new List<Nuts_GridPosition>();
        if (!Nuts_GridPosition.GridIsValid(grid))
        {
            return row;
        }

        if (Nuts_GridPosition.GridIsValid(grid.gridAbove))
        {
            row.Add(grid.gridAbove);
        }
        if (Nuts_GridPosition.GridIsValid(grid.gridRight))
        {
            row.Add(grid.gridRight);
        }
        if (Nuts_GridPosition.GridIsValid(grid.gridBelow))
        {
            row.Add(grid.gridBelow);
        }
        if (Nuts_GridPosition.GridIsValid(grid.gridLeft))
        {
            row.Add(grid.gridLeft);
        }

        return row;
    }

    /// <summary>
    /// Walks predecessors back from end and prepends each grid's y, so the result runs from the
    /// start row to end's row. It stops at the first grid with no predecessor, which is the search
    /// start. Example: a straight path from y 2 to y 5 gives [2, 3, 4, 5].
    /// </summary>
    private List<int> calculatePathProgress(Nuts_GridPosition start, Nuts_GridPosition end, Dictionary<Nuts_GridPosition, Nuts_GridPosition> cameFrom)
    {
        List<int> totalPath = new List<int>();
        Nuts_GridPosition curGrid = end;
        while (curGrid != null)
        {
            totalPath.Insert(0, curGrid.y);
            Nuts_GridPosition prevGrid = null;
            if (!cameFrom.TryGetValue(curGrid, out prevGrid))
            {
                break;
            }
            curGrid = prevGrid;
        }
        return totalPath;
    }

    /// <summary>
    /// A* over the active grids with a cost of 1 per step; the goal is any grid at y 5, and
    /// neighbours whose blocked value is above 0 are excluded. Returns the y sequence of the path.
    /// When no goal is reachable, it returns the path to the closed grid with the lowest f score.
    /// blocked must contain every valid neighbour, because a missing key throws.
    /// </summary>
    private List<int> A_Star(Nuts_GridPosition start, Dictionary<Nuts_GridPosition, int> blocked)
    {
        List<Nuts_GridPosition> closedSet = new List<Nuts_GridPosition>();
        List<Nuts_GridPosition> openSet = new List<Nuts_GridPosition> { start };
        Dictionary<Nuts_GridPosition, Nuts_GridPosition> cameFrom = new Dictionary<Nuts_GridPosition, Nuts_GridPosition>();

        Dictionary<Nuts_GridPosition, int> g_score = new Dictionary<Nuts_GridPosition, int>();
        Dictionary<Nuts_GridPosition, int> f_score = new Dictionary<Nuts_GridPosition, int>();
        foreach (Nuts_GridPosition grid in gameGridManager.activeGrids)
        {
            g_score.Add(grid, int.MaxValue);
            f_score.Add(grid, int.MaxValue);
        }
        // The start grid itself is never checked against blocked.
        g_score[start] = 0;
        f_score[start] = heuristic_cost_estimate(start);

        Nuts_GridPosition current = null;
        while (openSet.Count > 0)
        {
            // Picks the open grid with the lowest f score. On a tie the later entry in openSet
            // wins, because the lambda keeps l only when it is strictly lower.
            current = openSet.Aggregate((l, r) => f_score[l] < f_score[r] ? l : r);
            // The goal is tested when a grid is taken from the open set, so a start already at y 5
            // returns [5].
            if (current.y == 5)
            {
                return calculatePathProgress(start, current, cameFrom);
            }
            openSet.Remove(current);
            closedSet.Add(current);

            List<Nuts_GridPosition> neighbors = neighbour_nodes(current);
            foreach (Nuts_GridPosition neighbor in neighbors)
            {
                if (closedSet.Contains(neighbor) || blocked[neighbor] > 0)
                {
                    continue;
                }

                int temp_g_score = g_score[current] + 1;
                // A grid that is neither closed nor open is new; an open grid is updated only when
                // this route is strictly shorter.
                if (!openSet.Contains(neighbor) || temp_g_score < g_score[neighbor])
                {
                    if (cameFrom.ContainsKey(neighbor))
                    {
                        cameFrom[neighbor] = current;
                    }
                    else
                    {
                        cameFrom.Add(neighbor, current);
                    }
                    
                    g_score[neighbor] = temp_g_score;
                    f_score[neighbor] = temp_g_score + heuristic_cost_estimate(neighbor);
                    if (!openSet.Contains(neighbor))
                    {
                        openSet.Add(neighbor);
                    }
                }
            }
        }
        // closedSet holds at least the start here, so Aggregate has input. Moving straight forward
        // keeps f constant (g rises by 1 while the estimate falls by 1), and sideways or backward
        // steps raise it. Among equally scored grids, the one closed last is chosen.
        Nuts_GridPosition deepestGrid = closedSet.Aggregate((l, r) => f_score[l] < f_score[r] ? l : r);
        if (deepestGrid != null)
        {
            return calculatePathProgress(start, deepestGrid, cameFrom);
        }
        return new List<int>(0);
    }
    #endregion

    #region Map Analysis
    /// <summary>
    /// Scores how far units counted by GetEnemiesCount can advance toward row 5 past grids holding
    /// friendly units, optionally after a simulated one-unit move from oldGrid to newGrid. More
    /// reachable progress makes the result more negative. It builds a block map, flood-fills a
    /// backRows region from six seed grids, then runs A_Star for each occupied grid from its lower
    /// and side neighbours and averages the capped progress.
    /// </summary>
    private double axisUninterruptedTurnsTowardsGoal(Nuts_GridPosition oldGrid, Nuts_GridPosition newGrid, bool evaluatingForAlliedSide, bool evaluatingForAxisMech = false)
    {
        List<Nuts_GridPosition> backRows = new List<Nuts_GridPosition>();
        Dictionary<Nuts_GridPosition, int> gridHasEnemy = new Dictionary<Nuts_GridPosition, int>();
        foreach (Nuts_GridPosition grid in gameGridManager.activeGrids)
        {
            // Grids with an allied-encircled unit count as open (0); every other grid carries its
            // friendly unit count, and A_Star treats any count above 0 as a wall.
            if (!grid.encircledUnit || !grid.encircledUnitAllied)
            {
                gridHasEnemy.Add(grid, grid.GetFriendlyUnitCount(true));
            }
            else
            {
                gridHasEnemy.Add(grid, 0);
            }
        }

        bool hasFreshAxis = false;
        // In the allied-side case, one friendly unit moves from oldGrid to newGrid in the map, so
        // newGrid must be a key. hasFreshAxis records that oldGrid is left empty, letting the
        // flood fill pass through it. Example: oldGrid with 1 unit drops to 0 and sets
        // hasFreshAxis.
        if (oldGrid != newGrid && evaluatingForAlliedSide)
        {
            if (oldGrid != null)
            {
                gridHasEnemy[oldGrid]--;
                if (gridHasEnemy[oldGrid] == 0)
                {
                    hasFreshAxis = true;
                }
            }
            gridHasEnemy[newGrid]++;
        }

        List<Nuts_GridPosition> toProcess = new List<Nuts_GridPosition>();
        List<Nuts_GridPosition> processed = new List<Nuts_GridPosition>();

        // The first six entries of gameGridManager.grids seed the queue and are always in
        // backRows, so grids must hold at least six.
        toProcess.Add(gameGridManager.grids[0]);
        toProcess.Add(gameGridManager.grids[1]);
        toProcess.Add(gameGridManager.grids[2]);
        toProcess.Add(gameGridManager.grids[3]);
        toProcess.Add(gameGridManager.grids[4]);
        toProcess.Add(gameGridManager.grids[5]);
        backRows.AddRange(toProcess);
        // Breadth-first flood from the seeds. A grid spreads to its valid unseen neighbours and
        // joins backRows only when it is German-supplied and not encircled, when it is the vacated
        // oldGrid, or, in the non-allied case, when it is newGrid. In the allied case newGrid
        // never spreads. Grids reached that do not qualify are marked processed without spreading.
        while (toProcess.Count > 0)
        {
            Nuts_GridPosition current = toProcess[0];
            SupplyState.SupplyStates curGridState = current.GetSupplyState();

            if ((newGrid != current && evaluatingForAlliedSide) || !evaluatingForAlliedSide)
            {
                if ((curGridState == SupplyState.SupplyStates.German && !current.encircledUnit) ||
                    (hasFreshAxis && oldGrid == current ||
                    (!evaluatingForAlliedSide && newGrid == current)))
                {
                    if (Nuts_GridPosition.GridIsValid(current.gridAbove) && !toProcess.Contains(current.gridAbove) && !processed.Contains(current.gridAbove))
                    {
                        toProcess.Add(current.gridAbove);
                    }
                    if (Nuts_GridPosition.GridIsValid(current.gridBelow) && !toProcess.Contains(current.gridBelow) && !processed.Contains(current.gridBelow))
                    {
                        toProcess.Add(current.gridBelow);
                    }
                    if (Nuts_GridPosition.GridIsValid(current.gridLeft) && !toProcess.Contains(current.gridLeft) && !processed.Contains(current.gridLeft))
                    {
                        toProcess.Add(current.gridLeft);
                    }
                    if (Nuts_GridPosition.GridIsValid(current.gridRight) && !toProcess.Contains(current.gridRight) && !processed.Contains(current.gridRight))
                    {
                        toProcess.Add(current.gridRight);
                    }
                    backRows.Add(current);
                }
            }
            processed.Add(current);
            toProcess.Remove(current);
        }

        double value = 0;
        foreach (Nuts_GridPosition grid in gameGridManager.activeGrids)
        {
            int enemyCount = grid.GetEnemiesCount(true);
            int mechAdjust = 0;

            // In the non-allied case the moved unit is simulated in the enemy count: newGrid gains
            // one and oldGrid loses one. mechAdjust carries that change to the mechanized check
            // below.
            if (!evaluatingForAlliedSide)
            {
                if (grid == newGrid)
                {
                    enemyCount++;
                    mechAdjust = 1;
                }
                else if (grid == oldGrid)
                {
                    enemyCount--;
                    mechAdjust = -1;
                }
            }

            // Only grids with a positive count are scored. A grid whose encirclement is not allied
            // adds a flat 10 instead of running paths.
            if (enemyCount > 0)
            {
                double curValue = 0;
                if (!grid.encircledUnit || (grid.encircledUnit && grid.encircledUnitAllied))
                {
                    // Only whether this path is empty is used; an empty path adds 10 and skips the
                    // grid.
                    List<int> cameFrom = A_Star(grid, gridHasEnemy);
                    if (cameFrom.Count == 0)
                    {
                        value += 10;
                        continue;
                    }

                    // One path is taken per valid neighbour below, left and right; above is not
                    // included. A neighbour holding friendly units contributes an empty path,
                    // which later counts as 0 progress.
                    List<List<int>> backTriggers = new List<List<int>>();
                    if (Nuts_GridPosition.GridIsValid(grid.gridBelow))
                    {
                        if (gridHasEnemy[grid.gridBelow] == 0)
                        {
                            backTriggers.Add(A_Star(grid.gridBelow, gridHasEnemy));
                        }
                        else
                        {
                            backTriggers.Add(new List<int>(0));
                        }
                    }
                    if (Nuts_GridPosition.GridIsValid(grid.gridLeft))
                    {
                        if (gridHasEnemy[grid.gridLeft] == 0)
                        {
                            backTriggers.Add(A_Star(grid.gridLeft, gridHasEnemy));
                        }
                        else
                        {
                            backTriggers.Add(new List<int>(0));
                        }
                    }
                    if (Nuts_GridPosition.GridIsValid(grid.gridRight))
                    {
                        if (gridHasEnemy[grid.gridRight] == 0)
                        {
                            backTriggers.Add(A_Star(grid.gridRight, gridHasEnemy));
                        }
                        else
                        {
                            backTriggers.Add(new List<int>(0));
                        }
                    }

                    // mechGrid is true when the grid has axis mechanized cards. With
                    // evaluatingForAxisMech on the moved-from or moved-to grid, the adjusted count
                    // must also stay above 0. Example: oldGrid holding one mechanized axis card
                    // with mechAdjust -1 gives 0, so it is not a mechanized grid.
                    bool mechGrid = false;
                    List<object> axisUnits = grid.FindAll(Nuts_GridPosition.FindAxis);
                    if (axisUnits != null)
                    {
                        axisUnits = axisUnits.FindAll(Nuts_GridPosition.FindMechanized);
                        if (axisUnits != null && axisUnits.Count > 0)
                        {
                            if (mechAdjust == 0 || !evaluatingForAxisMech)
                            {
                                mechGrid = true;
                            }
                            else if (axisUnits.Count + mechAdjust > 0)
                            {
                                mechGrid = true;
                            }
                        }
                    }

                    // Caps how far each path counts: mechanized back-row grids keep the first 4
                    // rows, and every other grid keeps 2. The first entry is the neighbour's own
                    // row, so 2 means one step onward.
                    for (int i=0; i<backTriggers.Count; i++)
                    {

                        if (backTriggers[i].Count == 0)
                        {
                            continue;
                        }
                        if (!backRows.Contains(grid))
                        {
                            if (backTriggers[i].Count > 2)
                            {
                                backTriggers[i].RemoveRange(2, backTriggers[i].Count - 2);
                            }
                        }
                        else if (mechGrid)
                        {
                            if (backTriggers[i].Count > 4)
                            {
                                backTriggers[i].RemoveRange(4, backTriggers[i].Count - 4);
                            }
                        }
                        else
                        {
                            if (backTriggers[i].Count > 2)
                            {
                                backTriggers[i].RemoveRange(2, backTriggers[i].Count - 2);
                            }
                        }
                    }

                    List<int> backTriggerTurns = new List<int>();
                    bool triggersHome = false;
                    foreach (List<int> backTrigger in backTriggers)
                    {
                        if (backTrigger.Count > 0)
                        {
                            // The highest row reached within the cap is that trigger's progress;
                            // reaching row 5 sets triggersHome.
                            int max = Mathf.Max(backTrigger.ToArray());

                            if (max == 5)
                            {
                                triggersHome = true;
                            }

                            backTriggerTurns.Add(max);
                        }
                        else
                        {
                            backTriggerTurns.Add(0);
                        }
                    } 

                    // Example: trigger maxima 3, 0 and 4 average 2.33, which subtracts about 233.
                    // Reaching row 5 costs a further 100, and grids outside backRows get 10 back.
                    // Average of an empty sequence throws, so the grid needs at least one valid
                    // neighbour below, left or right.
                    curValue -= backTriggerTurns.Average() * 100;
                    if (triggersHome)
                    {
                        curValue -= 100;
                    }
                    if (!backRows.Contains(grid))
                    {
                        curValue += 10;
                    }
                    
                }
                else if (grid.encircledUnit && !grid.encircledUnitAllied)
                {
                    curValue += 10;
                }

                value += curValue;
            }
        }
        return value;
    }
    #endregion
}
