/*
 * Plays one side of the game as a computer opponent. Awake fixes which side it plays, Start finds
 * the scene managers it needs and may place terrain on the first turn, and NewPhase reads the
 * current phase and starts the matching decision routine. The two reinforcement routines shown
 * here first try one attack with a combat-only card, using the grid with the best combat ratio and
 * waiting for that attack to finish. They then place unit cards one at a time, waiting a scaled
 * delay before each animation, and finally enable the next-phase button. The Allied routine
 * resolves forced placements before greedily placing the best-scoring card and grid pairs, while
 * the Axis routine places alternate-placement cards first and then each remaining card on its own
 * best grid.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class AI : MonoBehaviour
{
    /// <summary>
    /// Set by Awake; until then isAllied falls back to the setup data so callers running before
    /// Awake still get the configured side.
    /// </summary>
    private static bool setup;
    /// <summary>
    /// Backing value for isAllied; its initializer is never read, because the getter returns the
    /// setup data until Awake has overwritten this field and set the flag.
    /// </summary>
    private static bool _isAllied = true;
    
    /// <summary>
    /// True when the AI plays the Allied (American) side. NewPhase uses it to decide which phases
    /// the AI acts in, and AnimateReinforcement uses it to choose which hand's fan animates the
    /// card.
    /// </summary>
    public static bool isAllied
    {
        get
        {
            // Failsafe
            if (!setup)
                return GameSetupData.setupAlliedAI;
            
            // Only reached after Awake, so this is the value copied from setup at that moment.
            return _isAllied;
        }
    }
    
    //Timers and Delays
    private float delayBetweenPlacementAnimations = 3f;

    // Modifiers for allied placements
    public int multiplePlacementModifier = -1;
    public int singlePlacementModifier = 1;
    public int encirclementMovementModifier = 10;

    // Modifiers for axis placements
    public int germanMoveForwardMultiplier = 2;
    public int americanMoveForwardModifier = 1;
    public int divisionMultiplier = 2;
    public int germanUnfriendlySupplyModifier = 2;
    public int germanUnclaimedSupplyModifier = 1;
    public int americanUnfriendlySupplyModifier = 2;
    public int americanUnclaimedSupplyModifier = 1;
    public float germanCombatRatioThreshold = -0.5f;

    /// <summary>
    /// Hand searched and animated when the AI plays the Allied side; it must be assigned before the
    /// Allied reinforcement routine runs, because that routine dereferences it without a check.
    /// </summary>
    public Nuts_GridHand alliedHand = null;
    /// <summary>
    /// Hand searched and animated when the AI plays the Axis side; the same assignment requirement
    /// holds for the Axis reinforcement routine.
    /// </summary>
    public Nuts_GridHand axisHand = null;

    public TempAnimTest opponentAnimation = null;
    public float americanCombatRatioThreshold = 0.1f;

    public GameGridManager gameGridManager = null;

    public int germanDontHitMechPreference = 10;

    public int dontKillHitPreference = 5;

    private TerrainModifier terrainModifier = null;

    private GamePhaseManager gamePhaseManager = null;

    private MovementManager movementManager = null;

    public int divisionToLookFor = 10;

    private Card opponentBugoutCard;

    private List<Card> opponentEngineerCombatGroupCards;

    private bool engineerCombatGroupPlayed = false;

    public WeatherManager weatherManager;

    private static bool confirmationHappend = false;

    private Nuts_GridPosition eventSelectedGrid = null;

    private void Awake()
    {
        // The side is copied once here, before any Start reads it; later changes to
        // GameSetupData.setupAlliedAI do not change isAllied after this point.
        _isAllied = GameSetupData.setupAlliedAI;
        // From here on the getter stops falling back to GameSetupData and returns the copied
        // value.
        setup = true;
    }

    /// <summary>
    /// Each manager is searched for only if it was not already assigned, so inspector assignments
    /// take precedence over scene lookup.
    /// </summary>
    private void Start()
    {
        if (terrainModifier == null)
        {
            terrainModifier = FindObjectOfType<TerrainModifier>();
        }

        if (gamePhaseManager == null)
        {
            gamePhaseManager = FindObjectOfType<GamePhaseManager>();
        }

        if (movementManager == null)
        {
            movementManager = FindObjectOfType<MovementManager>();
        }

        // gamePhaseManager is dereferenced here without a check, so Start expects a
        // GamePhaseManager to be found or assigned. Terrain is placed immediately only on the
        // first turn and only when the AI plays the Allied side.
        if (gamePhaseManager.isFirstTurn && isAllied)
        {
            DecideTerrainPlacement();
        }
    }

    /// <summary>
    /// Coroutine form of terrain placement for callers that need a pause first; WaitForSeconds
    /// counts scaled game time, so a time scale of zero would hold placement back indefinitely.
    /// </summary>
    public IEnumerator DecideTerrainPlacementAfterDelay(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        DecideTerrainPlacement();
    }

    /// <summary>
    /// Does nothing when no phase manager is known. In the draw and combat phases the AI acts only
    /// in its own side's phase, except that an Allied AI also runs an event-only routine in the
    /// German draw phase.
    /// </summary>
    public void NewPhase()
    {
        if (gamePhaseManager != null)
        {
            switch (gamePhaseManager.phase)
            {
                case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
                    if (isAllied)
                    {
                        StartCoroutine(DrawAndReinforcementDecision());
                    }
                    break;
                case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
                    if (!isAllied)
                    {
                        StartCoroutine(DrawAndReinforcementDecision());
                    }
                    else
                    {
                        StartCoroutine(DrawAndReinforcementEventOnlyDecision());
                    }
                    break;
                case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
                    // Movement runs in both sides' phases; the flag is true exactly when the phase
                    // belongs to the AI's side (isAllied in the American phase, !isAllied in the
                    // German one).
                    StartCoroutine(MovementDecision(isAllied));
                    break;
                case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
                    StartCoroutine(MovementDecision(!isAllied));
                    break;
                case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
                    if (isAllied)
                    {
                        CombatDecision();
                    }
                    break;
                case GamePhaseManager.GamePhase.GERMAN_COMBAT:
                    if (!isAllied)
                    {
                        CombatDecision();
                    }
                    break;
                case GamePhaseManager.GamePhase.AMERICAN_COHESION:
                    // Cohesion also runs for both sides, with the flag fixed by the phase rather
                    // than by which side the AI plays: true for American, false for German.
                    StartCoroutine(CohesionDecision(true));
                    break;
                case GamePhaseManager.GamePhase.GERMAN_COHESION:
                    StartCoroutine(CohesionDecision(false));
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// The card is animated by the opponent fan manager of the AI's own hand.
    /// </summary>
    private void AnimateReinforcement(Card chosenCard, Nuts_GridPosition nutsGridPosition)
    {
        if (isAllied)
        {
            alliedHand.opponentFanManager.AnimateCardToPoint(chosenCard, nutsGridPosition);
        }
        else
        {
            axisHand.opponentFanManager.AnimateCardToPoint(chosenCard, nutsGridPosition);
        }
    }

    /// <summary>
    /// True if either placement list has exactly one entry. For example, a card with three normal
    /// grids and one alternate grid counts as having one option, because the alternate list alone
    /// qualifies.
    /// </summary>
    private bool CardHasOneOptionOnly(Card card)
    {
        if ((card.gridsCanPlace != null && card.gridsCanPlace.Count == 1) ||
            (card.alternateGridsCanPlace != null && card.alternateGridsCanPlace.Count == 1))
        {
            return true;
        }
        return false;
    }

    private IEnumerator AlliedDrawAndReinforcementDecision()
    {
        // Attack any empty or probable winning spots
        
        List<object> attackOnlyUnits = alliedHand.FindAll(FindCombatOnlyPlaceUnit);

        // Attack step: every combat-only card is tried against every grid it can attack, each time
        // as a group containing only that card.
        if (attackOnlyUnits != null && attackOnlyUnits.Count > 0)
        {
            Card bestCard = null;
            Nuts_GridPosition bestGrid = null;
            // Starting at float.MinValue means any real ratio beats it. If every call leaves the
            // ratio at float.MinValue, bestCard stays null and no attack is made.
            float bestRatio = float.MinValue;
            bool bestToAssault = false;
            bool bestToCommitArmor = false;

            float ratio = float.MinValue;
            List<object> chosenCards = null;
            bool chosenAssault = false;
            bool chosenCommitArmor = false;

            foreach (Card card in attackOnlyUnits)
            {
                foreach (Nuts_GridPosition gridPosition in card.gridsCanAttack)
                {
                    ratio = float.MinValue;
                    chosenCards = null;
                    chosenAssault = false;
                    chosenCommitArmor = false;
                    CalculateAttackerCombatRatio(card, new List<object> {card}, gridPosition, out ratio, out chosenCards, out chosenAssault, out chosenCommitArmor);
                    // Strict comparison keeps the earliest card and grid on a tie; the assault and
                    // commit-armor choices are stored together with the ratio that produced them.
                    if (ratio > bestRatio)
                    {
                        bestCard = card;
                        bestGrid = gridPosition;
                        bestRatio = ratio;
                        bestToAssault = chosenAssault;
                        bestToCommitArmor = chosenCommitArmor;
                    }
                }
            }

            // Waiting on the attack coroutine means placement only begins after the attack has
            // finished.
            if (bestCard != null)
            {
                // For now, lets only play one attack
                yield return StartCoroutine(WaitForAttackIntoOccupiedCompletion(new List<object> {bestCard}, bestGrid, bestToAssault, bestToCommitArmor));
            }
        }
        
        // Placing the rest

        List<object> unitsToPlace = alliedHand.GetPlaceableUnitCardsInHand();
        
        // Maps each grid to every card that could be placed there, from both the normal and
        // alternate placement lists, so the first pass can spot grids with only one candidate.
        Dictionary<Nuts_GridPosition, List<Card>> possibleGridsToPlace = new Dictionary<Nuts_GridPosition, List<Card>>();
        
        // Collect which grids have units that can possibly 
        // be place there and which units can be placed that location
        foreach (Card card in unitsToPlace)
        {
            foreach (Nuts_GridPosition gridPosition in card.gridsCanPlace)
            {
                if (possibleGridsToPlace.ContainsKey(gridPosition))
                {
                    List<Card> cardList = possibleGridsToPlace[gridPosition];
                    cardList.Add(card);
                    possibleGridsToPlace[gridPosition] = cardList;
                }
                else
                {
                    List<Card> cardList = new List<Card>();
                    cardList.Add(card);
                    possibleGridsToPlace.Add(gridPosition, cardList);
                }
                
            }
            foreach (Nuts_GridPosition gridPosition in card.alternateGridsCanPlace)
            {
                if (possibleGridsToPlace.ContainsKey(gridPosition))
                {
                    List<Card> cardList = possibleGridsToPlace[gridPosition];
                    cardList.Add(card);
                    possibleGridsToPlace[gridPosition] = cardList;
                }
                else
                {
                    List<Card> cardList = new List<Card>();
                    cardList.Add(card);
                    possibleGridsToPlace.Add(gridPosition, cardList);
                }
                
            }
        }

        // Grids filled during this call; the second pass skips them so no grid receives two
        // placements here.
        List<Nuts_GridPosition> gridsPlacedToThisTurn = new List<Nuts_GridPosition>();
        List<Card> cardsForRemoval = new List<Card>();

        Dictionary<Nuts_GridPosition, double> gridsScoreComparison = new Dictionary<Nuts_GridPosition, double>();
        List<Nuts_GridPosition> gridsToConsider = new List<Nuts_GridPosition>();
        List<Card> thisGridOnlyCards = new List<Card>();
        Dictionary<Card, double> cardScoreComparison = new Dictionary<Card, double>();
        
        // First pass: settle placements that are forced or clearly best, one grid at a time. The
        // scratch collections below are cleared for each grid.
        foreach (KeyValuePair<Nuts_GridPosition, List<Card>> entry in possibleGridsToPlace)
        {
            cardsForRemoval.Clear();
            gridsScoreComparison.Clear();
            gridsToConsider.Clear();
            thisGridOnlyCards.Clear();
            cardScoreComparison.Clear();
            
            Card placedCard = null;
            
            // only one card could've possibly been placed here - see if it has only one possible place only
            if (entry.Value.Count == 1)
            {
                // Only one card can reach this grid. It is placed here either when the card has a
                // single option, or when this grid is the highest-scoring of all the grids the
                // card could use.
                Card card = entry.Value[0];
                
                Nuts_GridPosition chosenGrid = null;

                if (CardHasOneOptionOnly(card))
                {
                    chosenGrid = entry.Key;
                }
                else
                {
                    if (card.gridsCanPlace != null)
                    {
                        gridsToConsider.AddRange(card.gridsCanPlace);
                    }

                    if (card.alternateGridsCanPlace != null)
                    {
                        gridsToConsider.AddRange(card.alternateGridsCanPlace);
                    }

                    foreach (var gridToConsider in gridsToConsider)
                    {
                        double score = EvaluatePlacementLocation(card, gridToConsider);
                        // A score of double.MinValue is treated as not placeable, so that grid is
                        // left out of the comparison.
                        if (score > double.MinValue)
                        {
                            gridsScoreComparison[gridToConsider] = score;
                        }
                    }

                    if (gridsScoreComparison != null && gridsScoreComparison.Count > 0)
                    {
                        // On equal scores Aggregate keeps the left entry, so the grid listed first
                        // wins. For example, with scores A = 4 and B = 4, A is chosen, and this
                        // entry is used only if it is A.
                        var bestOfChoices = gridsScoreComparison.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
                        if (bestOfChoices == entry.Key)
                        {
                            chosenGrid = entry.Key;
                        }
                    }
                }
                
                if (chosenGrid != null)
                {
                    placedCard = card;
                }
            }
            else if (entry.Value.Count > 1)
            {
                // decide on the card - never place the card that has multiple grid options available if other cards have only one option available to them

                foreach (Card card in entry.Value)
                {
                    // Several cards can reach this grid; only those with a single option are
                    // considered, so a card with other choices never takes a grid that a
                    // single-option card needs.
                    if (CardHasOneOptionOnly(card))
                    {
                        thisGridOnlyCards.Add(card);
                    }
                }

                // Exactly one such card: it is placed without scoring. With none, nothing is
                // placed here in this pass.
                if (thisGridOnlyCards.Count == 1)
                {
                    Card card = thisGridOnlyCards[0];
                    placedCard = card;
                } 
                else if (thisGridOnlyCards.Count > 1)
                {
                    // Several single-option cards compete, so the highest placement score wins.
                    // Cards whose score is double.MinValue are left out of the comparison.
                    foreach (var cardToCompare in thisGridOnlyCards)
                    {
                        double placementScore = EvaluatePlacementLocation(cardToCompare, entry.Key);
                        if (placementScore > double.MinValue)
                        {
                            cardScoreComparison.Add(cardToCompare, placementScore);
                        }
                    }
                    if (cardScoreComparison != null && cardScoreComparison.Count > 0)
                    {
                        var bestCard = cardScoreComparison.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;

                        placedCard = bestCard;
                        // Every competing single-option card is removed, not just the winner, so
                        // the losers are not placed anywhere by the second pass either.
                        cardsForRemoval.AddRange(thisGridOnlyCards);
                    }
                }
            }

            if (placedCard != null)
            {
                // The wait is scaled by the global animation multiplier; for example, 3 seconds
                // with a multiplier of 0.5 becomes 1.5 seconds before the card animates.
                yield return new WaitForSeconds(delayBetweenPlacementAnimations*AnimationSpeed.animMultiplier);
                AnimateReinforcement(placedCard, entry.Key);
                gridsPlacedToThisTurn.Add(entry.Key);
                if (!cardsForRemoval.Contains(placedCard))
                {
                    cardsForRemoval.Add(placedCard);
                }
            }

            // Removing handled cards from every grid's candidate list stops later grids in this
            // loop from placing them again. A later list can shrink to zero, in which case that
            // grid is skipped. Only list contents change, not the dictionary itself, so the
            // enumeration stays valid.
            foreach (Card cardToRemove in cardsForRemoval)
            {
                unitsToPlace.Remove(cardToRemove);
                foreach (KeyValuePair<Nuts_GridPosition, List<Card>> tempEntry in possibleGridsToPlace)
                {
                    if (tempEntry.Value.Contains(cardToRemove))
                    {
                        tempEntry.Value.Remove(cardToRemove);
                    }
                }
            }
        }

        // Second pass: a greedy loop that, on each round, scores every free grid for every
        // remaining card and places the single best pair.
        List<PlacementEvaluation> bestCardEval = new List<PlacementEvaluation>();
        bool keepConsidering = true;

        while (keepConsidering)
        {
            keepConsidering = false;
            bestCardEval.Clear();
            cardsForRemoval.Clear();
        
            // For any cards that still have grids to choose from just pick best 
            foreach (Card card in unitsToPlace)
            {
                // A card with no free grid left is dropped from unitsToPlace; a card with free
                // grids that all score double.MinValue stays but produces no options.
                bool hasAvaliableGrids = false;
                if (card.gridsCanPlace != null)
                {
                    foreach (Nuts_GridPosition grid in card.gridsCanPlace)
                    {
                        if (!gridsPlacedToThisTurn.Contains(grid))
                        {
                            hasAvaliableGrids = true;
                            double score = EvaluatePlacementLocation(card, grid);
                            if (score > double.MinValue)
                            {
                                    bestCardEval.Add(new PlacementEvaluation(card, score, grid));
                            }
                        }
                    }
                }

                if (card.alternateGridsCanPlace != null)
                {
                    foreach (Nuts_GridPosition grid in card.alternateGridsCanPlace)
                    {
                        if (!gridsPlacedToThisTurn.Contains(grid))
                        {
                            hasAvaliableGrids = true;
                            double score = EvaluatePlacementLocation(card, grid);
                            if (score > double.MinValue)
                            {
                                    bestCardEval.Add(new PlacementEvaluation(card, score, grid));
                            }
                        }
                    }
                }

                if (!hasAvaliableGrids)
                {
                    cardsForRemoval.Add(card);
                }

            }

            if (bestCardEval != null && bestCardEval.Count > 0)
            {
                // All pairs sharing the top score are gathered. Random.Range with integer
                // arguments excludes the upper bound, so the index always falls between 0 and
                // Count - 1.
                double maxScore = bestCardEval.Max(option => option.score);
                List<PlacementEvaluation> bestPlacementOptions =
                    bestCardEval.FindAll(option => option.score == maxScore);
                PlacementEvaluation bestPlacement;
                if (bestPlacementOptions.Count > 1)
                {
                    bestPlacement = bestPlacementOptions[UnityEngine.Random.Range(0, bestPlacementOptions.Count)];
                }
                else
                {
                    bestPlacement = bestPlacementOptions[0];
                }

                // The loop repeats only after a placement, and each placement removes one card. It
                // therefore ends after at most as many rounds as there are cards, or as soon as a
                // round finds no scorable pair.
                keepConsidering = true;

                yield return new WaitForSeconds(delayBetweenPlacementAnimations*AnimationSpeed.animMultiplier);
                AnimateReinforcement(bestPlacement.card, bestPlacement.grid);
                gridsPlacedToThisTurn.Add(bestPlacement.grid);
                if (!cardsForRemoval.Contains(bestPlacement.card))
                {
                    cardsForRemoval.Add(bestPlacement.card);
                }
            }

            foreach (Card cardToRemove in cardsForRemoval)
            {
                unitsToPlace.Remove(cardToRemove);
            }
        }

        // Called only after the last placement animation has been started, so the player cannot
        // advance while the AI is still placing cards.
        gamePhaseManager.EnableNextPhaseButton();
    }

    /// <summary>
    /// Runs the same one-attack step as the Allied routine, then places reinforcements in two
    /// stages: cards matched by FindAlternatePlaceUnit first, then every other placeable card.
    /// </summary>
    private IEnumerator AxisDrawAndReinforcementDecision()
    {
        // Attack any empty or probable winning spots
        List<object> attackOnlyUnits = axisHand.FindAll(FindCombatOnlyPlaceUnit);

        if (attackOnlyUnits != null && attackOnlyUnits.Count > 0)
        {
            Card bestCard = null;
            Nuts_GridPosition bestGrid = null;
            float bestRatio = float.MinValue;
            bool bestToAssault = false;
            bool bestToCommitArmor = false;
            
            float ratio = float.MinValue;
            List<object> chosenCards = null;
            bool chosenAssault = false;
            bool chosenCommitArmor = false;
            
            foreach (Card card in attackOnlyUnits)
            {
                foreach (Nuts_GridPosition gridPosition in card.gridsCanAttack)
                {
                    ratio = float.MinValue;
                    chosenCards = null;
                    chosenAssault = false;
                    chosenCommitArmor = false;
                    CalculateAttackerCombatRatio(card,new List<object> {card}, gridPosition, out ratio, out chosenCards, out chosenAssault, out chosenCommitArmor);
                    if (ratio > bestRatio)
                    {
                        bestCard = card;
                        bestGrid = gridPosition;
                        bestRatio = ratio;
                        bestToAssault = chosenAssault;
                        bestToCommitArmor = chosenCommitArmor;
                    }
                }
            }

            if (bestCard != null)
            {
                // For now, lets only play one attack
                yield return StartCoroutine(WaitForAttackIntoOccupiedCompletion(new List<object> {bestCard}, bestGrid, bestToAssault, bestToCommitArmor));
            }
        }

        List<object> unitsToPlace = axisHand.GetPlaceableUnitCardsInHand();
        
        // Alternate-placement cards are handled as one group: all their alternate grids are scored
        // together, and at most one or two of them are placed.
        List<object> alternatePlaceUnits = unitsToPlace.FindAll(FindAlternatePlaceUnit);
        
        if (alternatePlaceUnits != null && alternatePlaceUnits.Count > 0)
        {
            List<PlacementEvaluation> placementOptions = new List<PlacementEvaluation>();
            foreach (Card card in alternatePlaceUnits)
            {
                foreach (Nuts_GridPosition grid in card.alternateGridsCanPlace)
                {
                    double score = EvaluatePlacementLocation(card, grid);
                    if (score > double.MinValue)
                    {
                        placementOptions.Add(new PlacementEvaluation(card, score, grid));
                    }
                }
            }

            if (placementOptions != null && placementOptions.Count > 0)
            {
                // The best alternate option is chosen by top score, with a random pick among ties,
                // and its card is taken out of unitsToPlace before animating.
                double maxScore = placementOptions.Max(option => option.score);
                List<PlacementEvaluation> bestPlacementOptions =
                    placementOptions.FindAll(option => option.score == maxScore);

                PlacementEvaluation bestPlacement;
                if (bestPlacementOptions.Count > 1)
                {
                    bestPlacement = bestPlacementOptions[UnityEngine.Random.Range(0, bestPlacementOptions.Count)];
                }
                else
                {
                    bestPlacement = bestPlacementOptions[0];
                }

                unitsToPlace.Remove(bestPlacement.card);
                
                yield return new WaitForSeconds(delayBetweenPlacementAnimations*AnimationSpeed.animMultiplier);
                AnimateReinforcement(bestPlacement.card, bestPlacement.grid);

                // When both theater flags are set, a second alternate placement is tried. Every
                // option in the same half (north or not north) as the first placement is
                // discarded, so the second lands in the other half.
                if (GameSetupData.setupPlayAsNorth && GameSetupData.setupPlayAsSouth)
                {
                    // Lets try to place one in the remaining theater too
                    // But only if we've been playing both sides
                    if (bestPlacement.grid.IsNorth())
                    {
                        placementOptions.RemoveAll(x => x.grid.IsNorth());
                    }
                    else
                    {
                        placementOptions.RemoveAll(x => !x.grid.IsNorth());
                    }
                    
                    // If the other half has no scorable options, only the first alternate
                    // placement happens.
                    if (placementOptions != null && placementOptions.Count > 0)
                    {
                        double maxSecondScore = placementOptions.Max(option => option.score);
                        List<PlacementEvaluation> secondPlacementOptions =
                            placementOptions.FindAll(option => option.score == maxSecondScore);

                        PlacementEvaluation bestSecondPlacement;
                        if (secondPlacementOptions.Count > 1)
                        {
                            bestSecondPlacement = secondPlacementOptions[UnityEngine.Random.Range(0, secondPlacementOptions.Count)];
                        }
                        else
                        {
                            bestSecondPlacement = secondPlacementOptions[0];
                        }

                        unitsToPlace.Remove(bestSecondPlacement.card);
                
                        yield return new WaitForSeconds(delayBetweenPlacementAnimations*AnimationSpeed.animMultiplier);
                        AnimateReinforcement(bestSecondPlacement.card, bestSecondPlacement.grid);
                    }
                }
            }
            
            // All alternate-placement cards are removed here, including ones that were not placed,
            // so they are skipped by the placement of the rest below.
            unitsToPlace.RemoveAll(FindAlternatePlaceUnit);
        }
        
        // Place the rest
        List<PlacementEvaluation> multiPlacementOptions = new List<PlacementEvaluation>();

        // Each remaining card is handled on its own: a card with exactly one grid is placed there
        // without scoring, and a card with several grids goes on its top-scoring grid, with ties
        // picked at random.
        foreach (Card card in unitsToPlace)
        {
            multiPlacementOptions.Clear();
            
            if (card.gridsCanPlace != null)
            {
                if (card.gridsCanPlace.Count == 1)
                {
                    yield return new WaitForSeconds(delayBetweenPlacementAnimations*AnimationSpeed.animMultiplier);
                    AnimateReinforcement(card, card.gridsCanPlace[0]);
                }
                else if (card.gridsCanPlace.Count > 1)
                {
                    foreach (Nuts_GridPosition grid in card.gridsCanPlace)
                    {
                        double score = EvaluatePlacementLocation(card, grid);
                        if (score > double.MinValue)
                        {
                            multiPlacementOptions.Add(new PlacementEvaluation(card, score, grid));
                        }
                    }

                    // If every grid scores double.MinValue, or the card has no grids, the card is
                    // left unplaced.
                    if (multiPlacementOptions != null && multiPlacementOptions.Count > 0)
                    {
                        double maxScore = multiPlacementOptions.Max(option => option.score);
                        List<PlacementEvaluation> bestMultiPlacementOptions =
                            multiPlacementOptions.FindAll(option => option.score == maxScore);

                        PlacementEvaluation bestPlacement;
                        if (bestMultiPlacementOptions.Count > 1)
                        {
                            bestPlacement = bestMultiPlacementOptions[UnityEngine.Random.Range(0, bestMultiPlacementOptions.Count)];
                        }
                        else
                        {
                            bestPlacement = bestMultiPlacementOptions[0];
                        }

                        yield return new WaitForSeconds(delayBetweenPlacementAnimations*AnimationSpeed.animMultiplier);
                        AnimateReinforcement(bestPlacement.card, bestPlacement.grid);
                    }
                }
            }
        }

        // Enabled once every placement animation has been started, as in the Allied routine.
        gamePhaseManager.EnableNextPhaseButton();
    }
}
