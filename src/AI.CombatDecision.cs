/*
 * Chooses and starts the AI side's one combat for the combat phase, or ends the phase when no
 * attack scores well enough. CombatDecision groups every friendly unit that can attack by its
 * grid. It then scores candidate attacks from a stack under a truly famous general, stacks with
 * famous generals attached, event cards in hand, encircled combat and plain attacks on the four
 * neighbouring grids, and keeps whichever ratio is strictly highest. If that ratio reaches the
 * side's threshold, it presses the grids and hands every choice to StartCombatAfterDelay.
 * Otherwise it starts the AICombatDecisionsOver coroutine, which plays famous general event cards
 * and re-enables the next phase button that CombatDecision disabled at its start.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class AI : MonoBehaviour
{
    /// <summary>
    /// Scores the Coordinated Attacks card by pairing the two strongest neighbouring attacker
    /// stacks against each of the card's valid target grids, trying three combat modes per target.
    /// cardsAtGrids maps a grid to the cards able to attack from it. All out values are shared
    /// across targets and modes, so a result is kept only when its summed ratio beats every earlier
    /// one. If no target yields two scoring neighbours, bestRatio stays float.MinValue, bestCards
    /// and bestAttackGrid stay null and bestAttackFromGrids stays empty.
    /// </summary>
    private void EvaluateToPlayCoordinatedAttackCombinations(Card coordinatedAttack, Dictionary<Nuts_GridPosition, List<object>> cardsAtGrids, out float bestRatio, out List<object> bestCards, out bool bestIsAssault, out bool bestCommitArmor, out Nuts_GridPosition bestAttackGrid, out List<Nuts_GridPosition> bestAttackFromGrids)
    {
        // float.MinValue is the "nothing found" sentinel; callers compare against it with a strict
        // greater-than, so an untouched result never wins.
        bestRatio = float.MinValue;
        bestCards = null;
        bestIsAssault = true;
        bestCommitArmor = true;
        bestAttackGrid = null;
        // Starts as an empty list rather than null, and stays empty when no pair of stacks
        // qualifies.
        bestAttackFromGrids = new List<Nuts_GridPosition>();

        foreach (Nuts_GridPosition validCoordAttackGrid in coordinatedAttack.validGridPos)
        {
            // Only targets with at least five enemy units, as counted by GetEnemiesCount(false),
            // are scored; a target with four is skipped outright.
            if (validCoordAttackGrid.GetEnemiesCount(false) < 5)
            {
                continue;
            }

            // Per-neighbour results for the three modes, keyed by the grid the stack attacks from.
            // A neighbour appears in all six dictionaries or in none, because the six Add calls in
            // each block run together.
            Dictionary<Nuts_GridPosition, float> combatRatios = new Dictionary<Nuts_GridPosition, float>();
            Dictionary<Nuts_GridPosition, float> combatRatiosArmorCommits = new Dictionary<Nuts_GridPosition, float>();
            Dictionary<Nuts_GridPosition, float> combatRatiosArmorLimited = new Dictionary<Nuts_GridPosition, float>();
            Dictionary<Nuts_GridPosition, List<object>> bestCardCombos = new Dictionary<Nuts_GridPosition, List<object>>();
            Dictionary<Nuts_GridPosition, List<object>> bestCardCombosArmorCommits = new Dictionary<Nuts_GridPosition, List<object>>();
            Dictionary<Nuts_GridPosition, List<object>> bestCardCombosArmorLimited = new Dictionary<Nuts_GridPosition, List<object>>();

            // Each of the four blocks handles one neighbour the same way: it must be a valid grid,
            // hold cards in cardsAtGrids, and pass HasEnemies(false, neighbour) on the target.
            if (Nuts_GridPosition.GridIsValid(validCoordAttackGrid.gridAbove) && cardsAtGrids.ContainsKey(validCoordAttackGrid.gridAbove) && validCoordAttackGrid.HasEnemies(false, validCoordAttackGrid.gridAbove))
            {
                // Only mechanized units make the stack eligible. A neighbour with none is dropped,
                // though when it qualifies the full card list is still passed to the calculation
                // below.
                List<object> validMechAttackers = cardsAtGrids[validCoordAttackGrid.gridAbove].FindAll(Nuts_GridPosition.FindMechanized);
                if (validMechAttackers != null && validMechAttackers.Count > 0)
                {
                    // CalculateBestForAttackType returns the best card set and ratio for each of
                    // the three modes from this stack, with the mechanized subset as its last
                    // argument.
                    CalculateBestForAttackType(null, cardsAtGrids[validCoordAttackGrid.gridAbove], out List<object> bestCardsTemp, out float bestRatioTemp,
                        out List<object> bestCardsTempArmorC, out float bestRatioTempArmorC,
                        out List<object> bestCardsTempArmorL, out float bestRatioTempArmorL,
                        null, validMechAttackers);
                    // Stored under the neighbour so the pairing below can look up the card set
                    // that produced each ratio.
                    combatRatios.Add(validCoordAttackGrid.gridAbove, bestRatioTemp);
                    bestCardCombos.Add(validCoordAttackGrid.gridAbove, bestCardsTemp);
                    combatRatiosArmorCommits.Add(validCoordAttackGrid.gridAbove, bestRatioTempArmorC);
                    bestCardCombosArmorCommits.Add(validCoordAttackGrid.gridAbove, bestCardsTempArmorC);
                    combatRatiosArmorLimited.Add(validCoordAttackGrid.gridAbove, bestRatioTempArmorL);
                    bestCardCombosArmorLimited.Add(validCoordAttackGrid.gridAbove, bestCardsTempArmorL);
                }
            }
            // Same scoring for the neighbour below the target.
            if (Nuts_GridPosition.GridIsValid(validCoordAttackGrid.gridBelow) && cardsAtGrids.ContainsKey(validCoordAttackGrid.gridBelow) && validCoordAttackGrid.HasEnemies(false, validCoordAttackGrid.gridBelow))
            {
                List<object> validMechAttackers = cardsAtGrids[validCoordAttackGrid.gridBelow].FindAll(Nuts_GridPosition.FindMechanized);
                if (validMechAttackers != null && validMechAttackers.Count > 0)
                {
                    CalculateBestForAttackType(null, cardsAtGrids[validCoordAttackGrid.gridBelow], out List<object> bestCardsTemp, out float bestRatioTemp,
                        out List<object> bestCardsTempArmorC, out float bestRatioTempArmorC,
                        out List<object> bestCardsTempArmorL, out float bestRatioTempArmorL,
                        null, validMechAttackers);
                    combatRatios.Add(validCoordAttackGrid.gridBelow, bestRatioTemp);
                    bestCardCombos.Add(validCoordAttackGrid.gridBelow, bestCardsTemp);
                    combatRatiosArmorCommits.Add(validCoordAttackGrid.gridBelow, bestRatioTempArmorC);
                    bestCardCombosArmorCommits.Add(validCoordAttackGrid.gridBelow, bestCardsTempArmorC);
                    combatRatiosArmorLimited.Add(validCoordAttackGrid.gridBelow, bestRatioTempArmorL);
                    bestCardCombosArmorLimited.Add(validCoordAttackGrid.gridBelow, bestCardsTempArmorL);
                }
            }
            // Same scoring for the neighbour to the right.
            if (Nuts_GridPosition.GridIsValid(validCoordAttackGrid.gridRight) && cardsAtGrids.ContainsKey(validCoordAttackGrid.gridRight) && validCoordAttackGrid.HasEnemies(false, validCoordAttackGrid.gridRight))
            {
                List<object> validMechAttackers = cardsAtGrids[validCoordAttackGrid.gridRight].FindAll(Nuts_GridPosition.FindMechanized);
                if (validMechAttackers != null && validMechAttackers.Count > 0)
                {
                    CalculateBestForAttackType(null, cardsAtGrids[validCoordAttackGrid.gridRight], out List<object> bestCardsTemp, out float bestRatioTemp,
                        out List<object> bestCardsTempArmorC, out float bestRatioTempArmorC,
                        out List<object> bestCardsTempArmorL, out float bestRatioTempArmorL,
                        null, validMechAttackers);
                    combatRatios.Add(validCoordAttackGrid.gridRight, bestRatioTemp);
                    bestCardCombos.Add(validCoordAttackGrid.gridRight, bestCardsTemp);
                    combatRatiosArmorCommits.Add(validCoordAttackGrid.gridRight, bestRatioTempArmorC);
                    bestCardCombosArmorCommits.Add(validCoordAttackGrid.gridRight, bestCardsTempArmorC);
                    combatRatiosArmorLimited.Add(validCoordAttackGrid.gridRight, bestRatioTempArmorL);
                    bestCardCombosArmorLimited.Add(validCoordAttackGrid.gridRight, bestCardsTempArmorL);
                }
            }
            // Same scoring for the neighbour to the left.
            if (Nuts_GridPosition.GridIsValid(validCoordAttackGrid.gridLeft) && cardsAtGrids.ContainsKey(validCoordAttackGrid.gridLeft) && validCoordAttackGrid.HasEnemies(false, validCoordAttackGrid.gridLeft))
            {
                List<object> validMechAttackers = cardsAtGrids[validCoordAttackGrid.gridLeft].FindAll(Nuts_GridPosition.FindMechanized);
                if (validMechAttackers != null && validMechAttackers.Count > 0)
                {
                    CalculateBestForAttackType(null, cardsAtGrids[validCoordAttackGrid.gridLeft], out List<object> bestCardsTemp, out float bestRatioTemp,
                        out List<object> bestCardsTempArmorC, out float bestRatioTempArmorC,
                        out List<object> bestCardsTempArmorL, out float bestRatioTempArmorL,
                        null, validMechAttackers);
                    combatRatios.Add(validCoordAttackGrid.gridLeft, bestRatioTemp);
                    bestCardCombos.Add(validCoordAttackGrid.gridLeft, bestCardsTemp);
                    combatRatiosArmorCommits.Add(validCoordAttackGrid.gridLeft, bestRatioTempArmorC);
                    bestCardCombosArmorCommits.Add(validCoordAttackGrid.gridLeft, bestCardsTempArmorC);
                    combatRatiosArmorLimited.Add(validCoordAttackGrid.gridLeft, bestRatioTempArmorL);
                    bestCardCombosArmorLimited.Add(validCoordAttackGrid.gridLeft, bestCardsTempArmorL);
                }
            }

            // get best combined ratios
            float bestCombinedRatio = 0f;
            List<object> bestCardCombo = new List<object>();
            List<Nuts_GridPosition> bestGrids = new List<Nuts_GridPosition>();
            // Walks neighbours from highest ratio down, summing the first two whose ratio is not
            // the sentinel. Example: ratios 2.0, 1.5 and 0.8 give 2.0 + 1.5 = 3.5 from the top two
            // grids. With only one scoring neighbour the count never reaches two, and this mode
            // records nothing.
            foreach (KeyValuePair<Nuts_GridPosition, float> combatRatio in combatRatios.OrderByDescending(key => key.Value))
            {
                // A neighbour whose calculation found no option keeps float.MinValue and is
                // skipped without ending the walk.
                if (combatRatio.Value > float.MinValue)
                {
                    bestCombinedRatio += combatRatio.Value;
                    bestCardCombo.AddRange(bestCardCombos[combatRatio.Key]);
                    bestGrids.Add(combatRatio.Key);
                }
                // Two stacks is the fixed size of this attack. Once two are reached, the pair is
                // compared with the best so far, and the walk stops whether or not it won.
                if (bestGrids.Count == 2)
                {
                    if (bestCombinedRatio > bestRatio)
                    {
                        // Copies are taken because bestCardCombo and bestGrids are cleared and
                        // reused by the next mode.
                        bestCards = new List<object>(bestCardCombo);
                        bestIsAssault = true;
                        bestCommitArmor = true;
                        bestAttackGrid = validCoordAttackGrid;
                        bestAttackFromGrids = new List<Nuts_GridPosition>(bestGrids);
                        bestRatio = bestCombinedRatio;
                    }
                    break;
                }
            }
            // Resets the accumulators so the second mode's sum starts from zero.
            bestCombinedRatio = 0f;
            bestCardCombo.Clear();
            bestGrids.Clear();
            // Second mode: results from the ArmorCommits dictionaries are recorded as an assault
            // without an armor commit.
            foreach (KeyValuePair<Nuts_GridPosition, float> combatRatio in combatRatiosArmorCommits.OrderByDescending(key => key.Value))
            {
                if (combatRatio.Value > float.MinValue)
                {
                    bestCombinedRatio += combatRatio.Value;
                    bestCardCombo.AddRange(bestCardCombosArmorCommits[combatRatio.Key]);
                    bestGrids.Add(combatRatio.Key);
                }
                if (bestGrids.Count == 2)
                {
                    if (bestCombinedRatio > bestRatio)
                    {
                        bestCards = new List<object>(bestCardCombo);
                        bestIsAssault = true;
                        bestCommitArmor = false;
                        bestAttackGrid = validCoordAttackGrid;
                        bestAttackFromGrids = new List<Nuts_GridPosition>(bestGrids);
                        bestRatio = bestCombinedRatio;
                    }
                    break;
                }
            }
            // Resets again for the third mode.
            bestCombinedRatio = 0f;
            bestCardCombo.Clear();
            bestGrids.Clear();
            // Third mode: results from the ArmorLimited dictionaries are recorded as neither an
            // assault nor an armor commit.
            foreach (KeyValuePair<Nuts_GridPosition, float> combatRatio in combatRatiosArmorLimited.OrderByDescending(key => key.Value))
            {
                if (combatRatio.Value > float.MinValue)
                {
                    bestCombinedRatio += combatRatio.Value;
                    bestCardCombo.AddRange(bestCardCombosArmorLimited[combatRatio.Key]);
                    bestGrids.Add(combatRatio.Key);
                }
                if (bestGrids.Count == 2)
                {
                    if (bestCombinedRatio > bestRatio)
                    {
                        bestCards = new List<object>(bestCardCombo);
                        bestIsAssault = false;
                        bestCommitArmor = false;
                        bestAttackGrid = validCoordAttackGrid;
                        bestAttackFromGrids = new List<Nuts_GridPosition>(bestGrids);
                        bestRatio = bestCombinedRatio;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that closes the AI's combat phase. It plays each allowed famous general and Patton
    /// card in hand on the best division or grid and waits after each animation. Only then does it
    /// re-enable the next phase button. CombatDecision starts it both when there are no attackers
    /// and when no candidate reaches the threshold.
    /// </summary>
    IEnumerator AICombatDecisionsOver()
    {
        // GetAllowedEventCardsInHand may return null; the check below treats null and empty alike.
        List<object> allowedCurrentEventCards = GetAllowedEventCardsInHand();

        // make decisions
        if (allowedCurrentEventCards != null && allowedCurrentEventCards.Count > 0)
        {
            // Every matching card is handled in turn, so more than one general can be played in
            // one pass.
            foreach (Card eventCard in allowedCurrentEventCards)
            {
                // Dispatch is by the event's name, so these strings must match eventData.name
                // exactly; any other card is ignored here.
                switch (eventCard.eventData.name)
                {
                    case "Famous General: Gavin":
                    case "Famous General: Clarke":
                    case "Famous General: Middleton":
                    case "Famous General: Bayerlein":
                    case "Famous General: FM Model":
                    case "Famous SS General: Peiper":
                        // Counts eligible valid cards per division, so the general goes to the
                        // division with most units.
                        Dictionary<int, int> divisionCardCount = new Dictionary<int, int>();
                        foreach (Card validCard in eventCard.validCards)
                        {
                            // Division 0 is excluded, as is any card for which
                            // FamousGeneralAttached(false, true) is true.
                            if (validCard.data.division != 0 && !validCard.FamousGeneralAttached(false, true))
                            {
                                if (divisionCardCount.ContainsKey(validCard.data.division))
                                {
                                    divisionCardCount[validCard.data.division]++;
                                }
                                else
                                {
                                    divisionCardCount.Add(validCard.data.division, 1);
                                }
                            }
                        }

                        // With no eligible cards there is no division to choose, and the card
                        // stays in hand.
                        if (divisionCardCount.Count > 0)
                        {
                            // Picks the division with the highest count. The lambda keeps the
                            // right-hand entry unless the left one is strictly larger, so a tie
                            // goes to the later entry: if division 7 enumerates before division 9
                            // and both count 3, division 9 is chosen.
                            int bestDivisionChoice = divisionCardCount.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
                            GridPosition oldGridPos = eventCard.GetGridPos();
                            // A card with no grid area is not played, and the loop moves on to the
                            // next card.
                            if (oldGridPos != null)
                            {
                                // The card leaves its hand area before the animation. The wait,
                                // scaled by AnimationSpeed.animMultiplier, puts a pause between
                                // the animation and the effect applied after it.
                                oldGridPos.RemoveCardFromArea(eventCard);
                                // Assumes a TestFan exists in the scene.
                                TestFan fan = FindObjectOfType<TestFan>();
                                fan.AnimateEventCardToPoint(eventCard, gameGridManager.weatherIndicatorLocation, null);
                                yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
                                gameGridManager.PlayFamousGeneralCard(eventCard, bestDivisionChoice);
                            }
                        }
                        break;
                    case "Truly Famous General: Patton":
                        // Patton goes to the valid grid holding most friendly units, as counted by
                        // GetFriendlyUnitCount(true).
                        Dictionary<Nuts_GridPosition, int> gridCardCount = new Dictionary<Nuts_GridPosition, int>();
                        foreach (Nuts_GridPosition validGrid in eventCard.validGridPos)
                        {
                            // Dictionary.Add throws on a repeated key, so validGridPos must not
                            // list a grid twice.
                            gridCardCount.Add(validGrid, validGrid.GetFriendlyUnitCount(true));
                        }

                        // An empty validGridPos leaves the card in hand.
                        if (gridCardCount.Count > 0)
                        {
                            // Same tie rule as for divisions: on equal counts the later grid wins.
                            Nuts_GridPosition bestGridChoice = gridCardCount.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
                            GridPosition oldGridPos = eventCard.GetGridPos();
                            if (oldGridPos != null)
                            {
                                oldGridPos.RemoveCardFromArea(eventCard);
                                TestFan fan = FindObjectOfType<TestFan>();
                                // Famous general cards animate to the weather indicator location,
                                // but Patton's card animates onto the chosen grid itself.
                                fan.AnimateEventCardToPoint(eventCard, bestGridChoice.gameObject, null);
                                yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
                                gameGridManager.PlayTrulyFamousGeneralCard(eventCard, bestGridChoice);
                            }
                        }
                        break;
                }
            }
        }

        // end phase
        gamePhaseManager.EnableNextPhaseButton();
    }

    /// <summary>
    /// Entry point for the AI's combat decision. Candidates are compared in a fixed order with a
    /// strict greater-than, so on equal ratios the earliest one stays. The order is: truly famous
    /// general stack, attached famous generals, event cards in hand order, then for each grid its
    /// encircled, left, right, above and below attacks. Each accepted candidate overwrites every
    /// best and event variable, so nothing from an earlier winner mixes with a later one.
    /// </summary>
    void CombatDecision()
    {
        // disable next phase button to prevent player creating exception
        gamePhaseManager.DisableNextPhaseButton();

        // AI playing the phase
        List<Nuts_GridPosition> bestAttackGrids = new List<Nuts_GridPosition>();
        // Target grid of the chosen combat; null means no candidate was accepted.
        Nuts_GridPosition bestAttackGrid = null;
        // Sentinel start; any candidate above float.MinValue replaces it.
        float bestRatio = float.MinValue;
        List<object> bestCards = null;
        bool bestIsAssault = false;
        bool bestCommitArmor = false;
        // cardToPlay is set only by Coordinated Attacks. eventCardToPlay and eventDivision are set
        // by famous general and Patton cards in hand, and trulyFamousGeneralGrid by Patton only.
        Card cardToPlay = null;
        Card eventCardToPlay = null;
        int eventDivision = 0;
        Nuts_GridPosition trulyFamousGeneralGrid = null;
        List<object> validAttackers;
        // Attackers that already have a famous general attached, gathered for their own
        // evaluation.
        List<object> famousGeneralCards = new List<object>();

        // find all attacking gridpositions,
        // remembering a stack commanded by a truly famous general separately
        Dictionary<Nuts_GridPosition, List<object>> attackerHexGrids = new Dictionary<Nuts_GridPosition, List<object>>();
        // Grid of a stack commanded by a truly famous general; if several grids qualify, the last
        // one seen is kept.
        Nuts_GridPosition attackerHexGridWithFamCommand = null;
        if (isAllied)
        {
            // The side's predicate passed to FindAll selects which units count as attackers.
            validAttackers = gameGridManager.FindAll(Nuts_GridPosition.AlliedThatCanAttack);
        }
        else
        {
            validAttackers = gameGridManager.FindAll(Nuts_GridPosition.AxisThatCanAttack);
        }
        if (validAttackers == null || validAttackers.Count == 0)
        {
            // if has no valid attackers, end phase
            StartCoroutine(AICombatDecisionsOver());
            return;
        }
        else
        {
            // Groups attackers by the grid they stand on. Units whose GetNutsGrid returns null are
            // left out of the grouping but can still be in famousGeneralCards, which is filled
            // first.
            foreach (Card attacker in validAttackers)
            {
                if (attacker.FamousGeneralAttached(false, false))
                {
                    famousGeneralCards.Add(attacker);
                }
                Nuts_GridPosition gridPos = attacker.GetNutsGrid();
                if (gridPos != null)
                {
                    List<object> cards;
                    if (attackerHexGrids.TryGetValue(gridPos, out cards))
                    {
                        if (gameGridManager.GetTrulyFamousGeneralAtGrid(gridPos) != null)
                        {
                            attackerHexGridWithFamCommand = gridPos;
                        }
                        cards.Add(attacker);
                        attackerHexGrids[gridPos] = cards;
                    }
                    else
                    {
                        List<object> cardList = new List<object> { attacker };
                        cards = cardList;
                        attackerHexGrids[gridPos] = cards;
                    }
                }
            }
        }

        // check combat with famous generals and truly famous
        if (attackerHexGridWithFamCommand != null)
        {
            float hexGridBestRatio = float.MinValue;
            bool hexGridBestIsAssault = false;
            bool hexGridBestCommitArmor = false;
            Nuts_GridPosition hexGridBestAttackGrid = null;
            List<Nuts_GridPosition> hexGridBestAttackFromGrids = null;
            int hexGridEventDivisionChoice = 0;
            List<object> hexGridBestCards = null;
            // Evaluates the stack under the truly famous general with both flags true. An accepted
            // result clears every event variable, so no card from hand is played with it.
            EvaluateFamousGeneralCombinations(attackerHexGrids[attackerHexGridWithFamCommand], true, attackerHexGrids, true,
                out hexGridBestRatio, out hexGridBestCards, out hexGridBestIsAssault, out hexGridBestCommitArmor, out hexGridBestAttackGrid, out hexGridBestAttackFromGrids, out hexGridEventDivisionChoice, out Nuts_GridPosition hexGridBestTrulyFamousGeneralGrid);
            if (hexGridBestRatio > bestRatio)
            {
                bestAttackGrid = hexGridBestAttackGrid;
                bestAttackGrids = hexGridBestAttackFromGrids;
                bestRatio = hexGridBestRatio;
                bestCards = hexGridBestCards;
                bestIsAssault = hexGridBestIsAssault;
                bestCommitArmor = hexGridBestCommitArmor;
                cardToPlay = null;
                eventDivision = 0;
                eventCardToPlay = null;
                trulyFamousGeneralGrid = null;
            }
        }

        if (famousGeneralCards.Count > 0)
        {
            float genricFindBestRatio = float.MinValue;
            bool genricFindBestIsAssault = false;
            bool genricFindBestCommitArmor = false;
            Nuts_GridPosition genricFindBestAttackGrid = null;
            List<Nuts_GridPosition> genricFindBestAttackFromGrids = null;
            int genricFindEventDivisionChoice = 0;
            List<object> genricFindBestCards = null;
            // Evaluates attackers with famous generals already attached. Like the block above, an
            // accepted result carries no event card.
            EvaluateFamousGeneralCombinations(famousGeneralCards, true, attackerHexGrids, false,
                out genricFindBestRatio, out genricFindBestCards, out genricFindBestIsAssault, out genricFindBestCommitArmor, out genricFindBestAttackGrid, out genricFindBestAttackFromGrids, out genricFindEventDivisionChoice, out Nuts_GridPosition genricFindBestTrulyFamousGeneralGrid);
            if (genricFindBestRatio > bestRatio)
            {
                bestAttackGrid = genricFindBestAttackGrid;
                bestAttackGrids = genricFindBestAttackFromGrids;
                bestRatio = genricFindBestRatio;
                bestCards = genricFindBestCards;
                bestIsAssault = genricFindBestIsAssault;
                bestCommitArmor = genricFindBestCommitArmor;
                cardToPlay = null;
                eventDivision = 0;
                eventCardToPlay = null;
                trulyFamousGeneralGrid = null;
            }
        }

        // get event cards
        List<object> allowedCurrentEventCards = GetAllowedEventCardsInHand();

        // check combat with event cards
        if (allowedCurrentEventCards != null && allowedCurrentEventCards.Count > 0)
        {
            foreach (Card eventCard in allowedCurrentEventCards)
            {
                switch (eventCard.eventData.name)
                {
                    // Scores the two-stack mechanized attack. If it wins, the Coordinated Attacks
                    // card itself goes to StartCombatAfterDelay as cardToPlay.
                    case "Coordinated Attacks":
                        float coordAttackBestRatio = float.MinValue;
                        bool coordAttackBestIsAssault = false;
                        bool coordAttackBestCommitArmor = false;
                        Nuts_GridPosition coordAttackBestAttackGrid = null;
                        List<Nuts_GridPosition> coordAttackBestAttackFromGrids = null;
                        List<object> coordAttackBestCards = null;

                        EvaluateToPlayCoordinatedAttackCombinations(eventCard, attackerHexGrids,
                            out coordAttackBestRatio, out coordAttackBestCards, out coordAttackBestIsAssault, out coordAttackBestCommitArmor, out coordAttackBestAttackGrid, out coordAttackBestAttackFromGrids);
                        if (coordAttackBestRatio > bestRatio)
                        {
                            bestAttackGrid = coordAttackBestAttackGrid;
                            bestAttackGrids = coordAttackBestAttackFromGrids;
                            bestRatio = coordAttackBestRatio;
                            bestCards = coordAttackBestCards;
                            bestIsAssault = coordAttackBestIsAssault;
                            bestCommitArmor = coordAttackBestCommitArmor;
                            cardToPlay = eventCard;
                            eventDivision = 0;
                            eventCardToPlay = null;
                            trulyFamousGeneralGrid = null;
                        }

                        break;
                    case "Famous General: Gavin":
                    case "Famous General: Clarke":
                    case "Famous General: Middleton":
                    case "Famous General: Bayerlein":
                    case "Famous General: FM Model":
                    case "Famous SS General: Peiper":
                        float fMGeneralBestRatio = float.MinValue;
                        bool fMGeneralBestIsAssault = false;
                        bool fMGeneralBestCommitArmor = false;
                        Nuts_GridPosition fMGeneralBestAttackGrid = null;
                        List<Nuts_GridPosition> fMGeneralBestAttackFromGrids = null;
                        int fMGeneralEventDivisionChoice = 0;
                        List<object> fMGeneralBestCards = null;

                        // Evaluates the general's valid cards as if the card were played. A result
                        // is taken only when a non-zero division was chosen, so a high ratio with
                        // no division cannot win.
                        EvaluateFamousGeneralCombinations(eventCard.validCards, false, attackerHexGrids, false,
                            out fMGeneralBestRatio, out fMGeneralBestCards, out fMGeneralBestIsAssault, out fMGeneralBestCommitArmor, out fMGeneralBestAttackGrid, out fMGeneralBestAttackFromGrids, out fMGeneralEventDivisionChoice, out Nuts_GridPosition fMGeneralBestTrulyFamousGeneralGrid);
                        if (fMGeneralEventDivisionChoice != 0 && fMGeneralBestRatio > bestRatio)
                        {
                            bestAttackGrid = fMGeneralBestAttackGrid;
                            bestAttackGrids = fMGeneralBestAttackFromGrids;
                            bestRatio = fMGeneralBestRatio;
                            bestCards = fMGeneralBestCards;
                            bestIsAssault = fMGeneralBestIsAssault;
                            bestCommitArmor = fMGeneralBestCommitArmor;
                            cardToPlay = null;
                            eventDivision = fMGeneralEventDivisionChoice;
                            eventCardToPlay = eventCard;
                            trulyFamousGeneralGrid = null;
                        }
                        break;
                    case "Truly Famous General: Patton":
                        float firstTrulyFamousBestRatio = float.MinValue;
                        bool firstTrulyFamousBestIsAssault = false;
                        bool firstTrulyFamousBestCommitArmor = false;
                        Nuts_GridPosition firstTrulyFamousBestAttackGrid = null;
                        List<Nuts_GridPosition> firstTrulyFamousBestAttackFromGrids = null;
                        int firstTrulyFamousEventDivisionChoice = 0;
                        List<object> firstTrulyFamousBestCards = null;
                        Nuts_GridPosition firstTrulyFamousBestTrulyFamousGeneralGrid = null;

                        // Same evaluation with the last flag set to true. A result is taken only
                        // when it names a grid for Patton, which is passed on as
                        // trulyFamousGeneralGrid.
                        EvaluateFamousGeneralCombinations(eventCard.validCards, false, attackerHexGrids, true,
                            out firstTrulyFamousBestRatio, out firstTrulyFamousBestCards, out firstTrulyFamousBestIsAssault, out firstTrulyFamousBestCommitArmor, out firstTrulyFamousBestAttackGrid, out firstTrulyFamousBestAttackFromGrids, out firstTrulyFamousEventDivisionChoice, out firstTrulyFamousBestTrulyFamousGeneralGrid);
                        if (firstTrulyFamousBestTrulyFamousGeneralGrid != null && firstTrulyFamousBestRatio > bestRatio)
                        {
                            bestAttackGrid = firstTrulyFamousBestAttackGrid;
                            bestAttackGrids = firstTrulyFamousBestAttackFromGrids;
                            bestRatio = firstTrulyFamousBestRatio;
                            bestCards = firstTrulyFamousBestCards;
                            bestIsAssault = firstTrulyFamousBestIsAssault;
                            bestCommitArmor = firstTrulyFamousBestCommitArmor;
                            cardToPlay = null;
                            eventDivision = firstTrulyFamousEventDivisionChoice;
                            eventCardToPlay = eventCard;
                            trulyFamousGeneralGrid = firstTrulyFamousBestTrulyFamousGeneralGrid;
                        }
                        break;
                }
            }
        }

        // Plain attacks: each grouped stack is tried against its own grid when that grid is
        // encircled, and against each of its four neighbours that hold enemies.
        foreach (KeyValuePair<Nuts_GridPosition, List<object>> attackerHexGrid in attackerHexGrids)
        {
            // check enclircled combat
            if (attackerHexGrid.Key.encircledUnit)
            {
                float isolatedBestRatio = float.MinValue;
                bool isolatedIsAssault = false;
                bool isolatedCommitArmor = false;
                List<object> isolatedBestCards = null;
                // Encircled combat uses the stack's own grid as the target, and records the same
                // grid as the single source.
                CalculateAttackerCombatRatio(null, attackerHexGrid.Value, attackerHexGrid.Key,
                    out isolatedBestRatio, out isolatedBestCards, out isolatedIsAssault, out isolatedCommitArmor);
                if (isolatedBestRatio > bestRatio)
                {
                    bestAttackGrid = attackerHexGrid.Key;
                    bestAttackGrids = new List<Nuts_GridPosition> { attackerHexGrid.Key };
                    bestRatio = isolatedBestRatio;
                    bestCards = isolatedBestCards;
                    bestIsAssault = isolatedIsAssault;
                    bestCommitArmor = isolatedCommitArmor;
                    cardToPlay = null;
                    eventDivision = 0;
                    eventCardToPlay = null;
                    trulyFamousGeneralGrid = null;
                }
                // When the encircled unit's side matches the AI's side, the neighbour checks are
                // skipped for this stack; otherwise the stack may also attack outward.
                if (attackerHexGrid.Key.encircledUnitAllied == isAllied)
                {
                    // skip check other side
                    continue;
                }
            }
            // check left combat
            if (Nuts_GridPosition.GridIsValid(attackerHexGrid.Key.gridLeft) && attackerHexGrid.Key.gridLeft.HasEnemies(isAllied, attackerHexGrid.Key))
            {
                // Each direction block scores the whole stack against that neighbour and records
                // the stack's grid as the only source.
                float leftBestRatio = float.MinValue;
                bool leftIsAssault = false;
                bool leftCommitArmor = false;
                List<object> leftBestCards = null;
                CalculateAttackerCombatRatio(null, attackerHexGrid.Value, attackerHexGrid.Key.gridLeft,
                    out leftBestRatio, out leftBestCards, out leftIsAssault, out leftCommitArmor);
                if (leftBestRatio > bestRatio)
                {
                    bestAttackGrid = attackerHexGrid.Key.gridLeft;
                    bestAttackGrids = new List<Nuts_GridPosition> { attackerHexGrid.Key };
                    bestRatio = leftBestRatio;
                    bestCards = leftBestCards;
                    bestIsAssault = leftIsAssault;
                    bestCommitArmor = leftCommitArmor;
                    cardToPlay = null;
                    eventDivision = 0;
                    eventCardToPlay = null;
                    trulyFamousGeneralGrid = null;
                }
            }
            // right
            if (Nuts_GridPosition.GridIsValid(attackerHexGrid.Key.gridRight) && attackerHexGrid.Key.gridRight.HasEnemies(isAllied, attackerHexGrid.Key))
            {
                float rightBestRatio = float.MinValue;
                bool rightIsAssault = false;
                bool rightCommitArmor = false;
                List<object> rightBestCards = null;
                CalculateAttackerCombatRatio(null, attackerHexGrid.Value, attackerHexGrid.Key.gridRight,
                    out rightBestRatio, out rightBestCards, out rightIsAssault, out rightCommitArmor);
                if (rightBestRatio > bestRatio)
                {
                    bestAttackGrid = attackerHexGrid.Key.gridRight;
                    bestAttackGrids = new List<Nuts_GridPosition> { attackerHexGrid.Key };
                    bestRatio = rightBestRatio;
                    bestCards = rightBestCards;
                    bestIsAssault = rightIsAssault;
                    bestCommitArmor = rightCommitArmor;
                    cardToPlay = null;
                    eventDivision = 0;
                    eventCardToPlay = null;
                    trulyFamousGeneralGrid = null;
                }
            }
            // above
            if (Nuts_GridPosition.GridIsValid(attackerHexGrid.Key.gridAbove) && attackerHexGrid.Key.gridAbove.HasEnemies(isAllied, attackerHexGrid.Key))
            {
                float aboveBestRatio = float.MinValue;
                bool aboveIsAssault = false;
                bool aboveCommitArmor = false;
                List<object> aboveBestCards = null;
                CalculateAttackerCombatRatio(null, attackerHexGrid.Value, attackerHexGrid.Key.gridAbove,
                    out aboveBestRatio, out aboveBestCards, out aboveIsAssault, out aboveCommitArmor);
                // For the Axis side, an attack on the grid above loses 0.25, so a raw 1.5 counts
                // as 1.25. The sentinel check leaves a missing result at float.MinValue.
                if (!isAllied && aboveBestRatio != float.MinValue)
                {
                    aboveBestRatio -= 0.25f;
                }
                if (aboveBestRatio > bestRatio)
                {
                    bestAttackGrid = attackerHexGrid.Key.gridAbove;
                    bestAttackGrids = new List<Nuts_GridPosition> { attackerHexGrid.Key };
                    bestRatio = aboveBestRatio;
                    bestCards = aboveBestCards;
                    bestIsAssault = aboveIsAssault;
                    bestCommitArmor = aboveCommitArmor;
                    cardToPlay = null;
                    eventDivision = 0;
                    eventCardToPlay = null;
                    trulyFamousGeneralGrid = null;
                }
            }
            // below
            if (Nuts_GridPosition.GridIsValid(attackerHexGrid.Key.gridBelow) && attackerHexGrid.Key.gridBelow.HasEnemies(isAllied, attackerHexGrid.Key))
            {
                float belowBestRatio = float.MinValue;
                bool belowIsAssault = false;
                bool belowCommitArmor = false;
                List<object> belowBestCards = null;
                CalculateAttackerCombatRatio(null, attackerHexGrid.Value, attackerHexGrid.Key.gridBelow,
                    out belowBestRatio, out belowBestCards, out belowIsAssault, out belowCommitArmor);
                // For the Axis side, an attack on the grid below gains 0.25, so a raw 1.5 counts
                // as 1.75 and beats the same attack on the grid above.
                if (!isAllied && belowBestRatio != float.MinValue)
                {
                    belowBestRatio += 0.25f;
                }
                if (belowBestRatio > bestRatio)
                {
                    bestAttackGrid = attackerHexGrid.Key.gridBelow;
                    bestAttackGrids = new List<Nuts_GridPosition> { attackerHexGrid.Key };
                    bestRatio = belowBestRatio;
                    bestCards = belowBestCards;
                    bestIsAssault = belowIsAssault;
                    bestCommitArmor = belowCommitArmor;
                    cardToPlay = null;
                    eventDivision = 0;
                    eventCardToPlay = null;
                    trulyFamousGeneralGrid = null;
                }
            }
        }

        // Each side has its own threshold. The candidate must reach it (>=) and must have a target
        // grid.
        if (isAllied)
        {
            if (bestRatio >= americanCombatRatioThreshold && bestAttackGrid != null)
            {
                // start combat
                List<object> eventCards = GetAllowedEventCardsInHand();
                // With exactly one source stack, its grid is pressed before the target. Two-stack
                // attacks press only the target and pass their sources in bestAttackGrids.
                if (bestAttackGrids != null && bestAttackGrids.Count == 1)
                {
                    bestAttackGrids[0].OnPress(true);
                }
                bestAttackGrid.OnPress(true);
                // The return keeps AICombatDecisionsOver from also running in this call once
                // combat is scheduled.
                StartCoroutine(StartCombatAfterDelay(2.0f, bestRatio, eventCards,
                    cardToPlay, eventCardToPlay, eventDivision, trulyFamousGeneralGrid,
                    bestIsAssault, bestCommitArmor, bestCards,
                    bestAttackGrid, bestAttackGrids));
                return;
            }
        }
        else
        {
            if (bestRatio >= germanCombatRatioThreshold && bestAttackGrid != null)
            {
                // check for play critical event cards
                List<object> eventCards = GetAllowedEventCardsInHand();
                if (eventCards != null && eventCards.Count > 0)
                {
                    if (bestAttackGrids != null && bestAttackGrids.Count == 1) // dont check if multiple stacks, conditions are not impemented AI checks
                    {
                        foreach (Card eventCard in eventCards)
                        {
                            switch (eventCard.eventData.name)
                            {
                                case "Ammo Shortage":
                                    // Ammo Shortage is placed on the target only when the ratio is
                                    // below 1.5 and more than one enemy unit is there. Example:
                                    // ratio 1.2 against two enemies plays it; ratio 1.6 does not.
                                    if (bestRatio < 1.5f && bestAttackGrid.GetEnemiesCount(false) > 1)
                                    {
                                        gameGridManager.PlaceCard(eventCard, bestAttackGrid, false);
                                    }
                                    break;
                                case "Screamin' Meemies":
                                    // FindScreaminMeemiesChoice receives bestCards; a null result
                                    // keeps the event in hand.
                                    Card choice = FindScreaminMeemiesChoice(eventCard, bestCards);
                                    if (choice != null)
                                    {
                                        GridPosition oldGridPos = eventCard.GetGridPos();
                                        if (oldGridPos != null)
                                        {
                                            oldGridPos.RemoveCardFromArea(eventCard);
                                            eventCard.EventCardSelection(choice);
                                        }
                                    }
                                    break;
                                case "SS Fanatical Effort":
                                    // A division above 0 plays the card: it leaves the hand area,
                                    // goes to the dead cards area, and then its effect is applied
                                    // to that division.
                                    int divisionChoice = FindSSFantaticalEffortChoice(eventCard, bestCards);
                                    if (divisionChoice > 0)
                                    {
                                        GridPosition oldGridPos = eventCard.GetGridPos();
                                        if (oldGridPos != null)
                                        {
                                            oldGridPos.RemoveCardFromArea(eventCard);
                                            gameGridManager.deadCards.AddCardToArea(eventCard);
                                            gameGridManager.PlayFanaticalEffort(eventCard, divisionChoice);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
                // start combat
                if (bestAttackGrids != null && bestAttackGrids.Count == 1)
                {
                    // Same pressing order as the Allied branch: the single source first, then the
                    // target.
                    bestAttackGrids[0].OnPress(true);
                }
                bestAttackGrid.OnPress(true);
                // As on the Allied side, the return skips AICombatDecisionsOver once combat is
                // scheduled.
                StartCoroutine(StartCombatAfterDelay(2.0f, bestRatio, eventCards,
                    cardToPlay, eventCardToPlay, eventDivision, trulyFamousGeneralGrid,
                    bestIsAssault, bestCommitArmor, bestCards,
                    bestAttackGrid, bestAttackGrids));
                return;
            }
        }

        // Reached when no candidate met the threshold or none had a target grid; the phase then
        // ends through the coroutine without combat.
        StartCoroutine(AICombatDecisionsOver());
    }
}
