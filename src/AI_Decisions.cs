/*
 * Chooses moves for the computer player: which cards join an attack, which units advance or blitz
 * after combat, the fixed opening cards for each Axis column, and whether to play supply drops and
 * cohesion events. CalculateAttackerCombatRatio builds candidate card sets in three modes (assault
 * committing armor, assault without armor, non-assault). Each set is scored by GetRatio, which
 * takes expected hits from EstimateAttackerNumbers, subtracts the return hits and terrain
 * absorption worked out by EstimateDefenderNumbers, and combines them in EstimateCombatOutcome. A
 * shared terrainModifier is looked up lazily by every estimate method, and EstimateDefenderNumbers
 * must call CheckForConditions before it reads the absorption flags. CohesionDecision is a
 * coroutine that waits for each placement animation before it resolves the event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class AI : MonoBehaviour
{
    #region AttackOptionSelection
    /// <summary>
    /// Scores up to six candidate card sets, plus six extended sets on the first German combat
    /// turn, against the enemy units on defendingGrid, and returns the best through the out
    /// parameters. A later candidate replaces the current best only on a strictly greater ratio, so
    /// ties keep the earlier one. Since ratio starts at float.MinValue, chosenCards stays null when
    /// no candidate produces a real score. Every entry of attackingCards is cast to Card in the
    /// foreach loops, so each entry must be a Card.
    /// </summary>
    private void CalculateAttackerCombatRatio(Card attackingCard, List<object> attackingCards, Nuts_GridPosition defendingGrid, out float ratio, out List<object> chosenCards, out bool bestIsAssault, out bool bestCommitArmor)
    {
        bestIsAssault = false;
        bestCommitArmor = false;
        ratio = float.MinValue;
        chosenCards = null;
        // Every terrain-adjusted total below goes through terrainModifier, so it has to be
        // resolved before anything else runs.
        if (terrainModifier == null)
        {
            terrainModifier = FindObjectOfType<TerrainModifier>();
        }

        List<object> defenders;
        // The defenders are the side opposed to this AI: Axis cards when the AI is Allied, Allied
        // cards otherwise. The result is then narrowed to unit cards with FindUnits.
        if (isAllied)
        {
            defenders = defendingGrid.FindAll(Nuts_GridPosition.FindAxis);
        }
        else
        {
            defenders = defendingGrid.FindAll(Nuts_GridPosition.FindAllied);
        }
        if (defenders != null)
        {
            defenders = defenders.FindAll(Nuts_GridPosition.FindUnits);
        }
        // With no enemy units the method returns the defaults: ratio float.MinValue, chosenCards
        // null and both flags false.
        if (defenders == null || defenders.Count == 0)
        {
            return;
        }

        float armorHits = 0f;
        bool armorFirstCardAbsorbsHit;
        bool armorThirdCardAbsorbsHit;
        bool armorFifthCardAbsorbsHit;

        float normalHits = 0f;
        bool normalFirstCardAbsorbsHit;
        bool normalThirdCardAbsorbsHit;
        bool normalFifthCardAbsorbsHit;

        float infantryHits = 0f;
        bool infantryFirstCardAbsorbsHit;
        bool infantryThirdCardAbsorbsHit;
        bool infantryFifthCardAbsorbsHit;

        // One estimate per mode, using the same (assault, commitArmor) pairs that GetRatio later
        // receives: (true, true) for armor, (true, false) for normal and (false, false) for
        // infantry. Each estimate gives the hits expected on the attacker and which hits the
        // defender's terrain absorbs.
        EstimateDefenderNumbers(defenders, out armorHits, out armorFirstCardAbsorbsHit, out armorThirdCardAbsorbsHit, out armorFifthCardAbsorbsHit, true, true, !isAllied, defendingGrid);
        EstimateDefenderNumbers(defenders, out normalHits, out normalFirstCardAbsorbsHit, out normalThirdCardAbsorbsHit, out normalFifthCardAbsorbsHit, true, false, !isAllied, defendingGrid);
        EstimateDefenderNumbers(defenders, out infantryHits, out infantryFirstCardAbsorbsHit, out infantryThirdCardAbsorbsHit, out infantryFifthCardAbsorbsHit, false, false, !isAllied, defendingGrid);
        List<object> armorAssaultCards = new List<object>();
        List<object> normalAssaultCards = new List<object>();
        List<object> infantryAssaultCards = new List<object>();
        List<object> armorDefenseCards = new List<object>();
        List<object> normalDefenseCards = new List<object>();
        List<object> infantryDefenseCards = new List<object>();
        List<int> divisionsThatCanAssault = new List<int>();
        // Counts cards per division. Cards with division 0 are skipped, so they never count toward
        // a division assault.
        Dictionary<int, int> attackerDivisions = new Dictionary<int, int>(); //int is division, int is count
        foreach (Card card in attackingCards)
        {
            if (card.data.division != 0)
            {
                int count;
                if (attackerDivisions.TryGetValue(card.data.division, out count))
                {
                    attackerDivisions[card.data.division] = count + 1;
                }
                else
                {
                    attackerDivisions.Add(card.data.division, 1);
                }
            }
        }
        foreach (var kvp in attackerDivisions)
        {
            // A division can take part in an assault only if at least three of its cards are
            // attacking.
            if (kvp.Key != 0 && kvp.Value >= 3)
            {
                divisionsThatCanAssault.Add(kvp.Key);
            }
        }
        // Assault sets are built only when two or more divisions qualify. Otherwise the three
        // assault lists stay empty, GetRatio returns float.MinValue for them, and only the
        // top-four sets built below can be chosen.
        if (divisionsThatCanAssault.Count >= 2)
        {
            List<PotentialTotalWithCards> totalĀrmorCards = new List<PotentialTotalWithCards>();
            List<PotentialTotalWithCards> totalNormalCards = new List<PotentialTotalWithCards>();
            List<PotentialTotalWithCards> totalInfantryCards = new List<PotentialTotalWithCards>();
            foreach (var div in divisionsThatCanAssault)
            {
                // divisionToLookFor is instance state. It is overwritten on every pass just before
                // the FindCardsOfDivision filter and keeps the last division after the loop ends.
                divisionToLookFor = div;
                List<object> divisionCards = attackingCards.FindAll(FindCardsOfDivision);
                int divisionArmorTotal = 0;
                int divisionNormalTotal = 0;
                int divisionInfantryTotal = 0;
                foreach (Card card in divisionCards)
                {
                    // The mode totals are built as follows. Armor mode adds modified armor,
                    // artillery and infantry. Normal mode adds artillery and infantry. Infantry
                    // mode adds only artillery. For example, modified values of armor 2, artillery
                    // 1 and infantry 3 give 6, 4 and 1.
                    int modifiedArmor = terrainModifier.attackerArmorModify(card.GetArmor());
                    int modifiedArtillery = terrainModifier.attackerArtilleryModify(card.GetArtillery());
                    int modifiedInfantry = terrainModifier.attackerInfantryModify(card.GetInfantry());

                    divisionArmorTotal += modifiedArmor + modifiedArtillery + modifiedInfantry;
                    divisionNormalTotal += modifiedArtillery + modifiedInfantry;
                    divisionInfantryTotal += modifiedArtillery;
                }
                totalĀrmorCards.Add(new PotentialTotalWithCards(divisionArmorTotal, divisionCards));
                totalNormalCards.Add(new PotentialTotalWithCards(divisionNormalTotal, divisionCards));
                totalInfantryCards.Add(new PotentialTotalWithCards(divisionInfantryTotal, divisionCards));
            }
            // Takes the cards of the two divisions with the highest armor-mode total. With totals
            // 10, 7 and 12, the divisions at 12 and 10 are used. OrderByDescending is a stable
            // sort, so equal totals keep their original division order.
            int counter = 0;
            foreach (var panther in totalĀrmorCards.OrderByDescending(key => key.total))
            {
                if (counter < 2)
                {
                    armorAssaultCards.AddRange(panther.cards);
                    counter++;
                    if (counter == 2)
                    {
                        break;
                    }
                }
            }
            counter = 0;
            foreach (var panther in totalNormalCards.OrderByDescending(key => key.total))
            {
                if (counter < 2)
                {
                    normalAssaultCards.AddRange(panther.cards);
                    counter++;
                    if (counter == 2)
                    {
                        break;
                    }
                }
            }
            counter = 0;
            foreach (var panther in totalInfantryCards.OrderByDescending(key => key.total))
            {
                if (counter < 2)
                {
                    infantryAssaultCards.AddRange(panther.cards);
                    counter++;
                    if (counter == 2)
                    {
                        break;
                    }
                }
            }
        }
        // The same per-card totals are computed again, this time without grouping by division.
        // Each card becomes a dictionary key, so a card listed twice in attackingCards would make
        // Add throw.
        Dictionary<object, int> totalArmor = new Dictionary<object, int>();
        Dictionary<object, int> totalNormal = new Dictionary<object, int>();
        Dictionary<object, int> totalInfantry = new Dictionary<object, int>();
        foreach (Card card in attackingCards)
        {
            int modifiedArmor = terrainModifier.attackerArmorModify(card.GetArmor());
            int modifiedArtillery = terrainModifier.attackerArtilleryModify(card.GetArtillery());
            int modifiedInfantry = terrainModifier.attackerInfantryModify(card.GetInfantry());
            totalArmor.Add(card, modifiedArmor + modifiedArtillery + modifiedInfantry);
            totalNormal.Add(card, modifiedArtillery + modifiedInfantry);
            totalInfantry.Add(card, modifiedArtillery);
        }
        // Each mode's second set holds the four cards with the highest total for that mode,
        // whatever their division, or every card if fewer than four are attacking.
        foreach (var kvp in totalArmor.OrderByDescending(key => key.Value))
        {
            if (armorDefenseCards.Count < 4)
            {
                armorDefenseCards.Add(kvp.Key);
                if (armorDefenseCards.Count == 4)
                {
                    break;
                }
            }
        }
        foreach (var kvp in totalNormal.OrderByDescending(key => key.Value))
        {
            if (normalDefenseCards.Count < 4)
            {
                normalDefenseCards.Add(kvp.Key);
                if (normalDefenseCards.Count == 4)
                {
                    break;
                }
            }
        }
        foreach (var kvp in totalInfantry.OrderByDescending(key => key.Value))
        {
            if (infantryDefenseCards.Count < 4)
            {
                infantryDefenseCards.Add(kvp.Key);
                if (infantryDefenseCards.Count == 4)
                {
                    break;
                }
            }
        }
        //check if this is an armor only assault
        float armorOnlyRatio = GetRatio(armorAssaultCards, attackingCard, true, true, armorHits, armorFirstCardAbsorbsHit, armorThirdCardAbsorbsHit, armorFifthCardAbsorbsHit);
        if (armorOnlyRatio > ratio)
        {
            ratio = armorOnlyRatio;
            chosenCards = armorAssaultCards;
            bestIsAssault = true;
            bestCommitArmor = true;
        }
        // The two flags follow the mode, not the way the set was built. The top-four sets in armor
        // and normal modes still report bestIsAssault true, and in infantry mode both flags are
        // false.
        float armorOnlyDefenseRatio = GetRatio(armorDefenseCards, attackingCard, true, true, armorHits, armorFirstCardAbsorbsHit, armorThirdCardAbsorbsHit, armorFifthCardAbsorbsHit);
        if (armorOnlyDefenseRatio > ratio)
        {
            ratio = armorOnlyDefenseRatio;
            chosenCards = armorDefenseCards;
            bestIsAssault = true;
            bestCommitArmor = true;
        }

        //check if assault without commiting armor if not just armor
        float normalOnlyRatio = GetRatio(normalAssaultCards, attackingCard, true, false, normalHits, normalFirstCardAbsorbsHit, normalThirdCardAbsorbsHit, normalFifthCardAbsorbsHit);
        if (normalOnlyRatio > ratio)
        {
            ratio = normalOnlyRatio;
            chosenCards = normalAssaultCards;
            bestIsAssault = true;
            bestCommitArmor = false;
        }
        float normalOnlyDefenseRatio = GetRatio(normalDefenseCards, attackingCard, true, false, normalHits, normalFirstCardAbsorbsHit, normalThirdCardAbsorbsHit, normalFifthCardAbsorbsHit);
        if (normalOnlyDefenseRatio > ratio)
        {
            ratio = normalOnlyDefenseRatio;
            chosenCards = normalDefenseCards;
            bestIsAssault = true;
            bestCommitArmor = false;
        }

        float infantryOnlyRatio = GetRatio(infantryAssaultCards, attackingCard, false, false, infantryHits, infantryFirstCardAbsorbsHit, infantryThirdCardAbsorbsHit, infantryFifthCardAbsorbsHit);
        if (infantryOnlyRatio > ratio)
        {
            ratio = infantryOnlyRatio;
            chosenCards = infantryAssaultCards;
            bestIsAssault = false;
            bestCommitArmor = false;
        }
        float infantryOnlyDefenseRatio = GetRatio(infantryDefenseCards, attackingCard, false, false, infantryHits, infantryFirstCardAbsorbsHit, infantryThirdCardAbsorbsHit, infantryFifthCardAbsorbsHit);
        if (infantryOnlyDefenseRatio > ratio)
        {
            ratio = infantryOnlyDefenseRatio;
            chosenCards = infantryDefenseCards;
            bestIsAssault = false;
            bestCommitArmor = false;
        }
        //now try a bunch of modifications
        if (gamePhaseManager.isFirstTurn && gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT)
        {
            Card armorAssaultToTest = null;
            int armorAssaultValue = int.MinValue;
            Card armorDefenseToTest = null;
            int armorDefenseValue = int.MinValue;
            Card normalAssaultToTest = null;
            int normalAssaultValue = int.MinValue;
            Card normalDefenseToTest = null;
            int normalDefenseValue = int.MinValue;
            Card infantryAssaultToTest = null;
            int infantryAssaultValue = int.MinValue;
            Card infantryDefenseToTest = null;
            int infantryDefenseValue = int.MinValue;

            // The candidate pool is the attacking cards that match FindArtillery. The same mode
            // totals as above decide which card is strongest.
            List<object> artillery = attackingCards.FindAll(Nuts_GridPosition.FindArtillery);
            foreach (Card card in artillery)
            {
                int armorModified = terrainModifier.attackerArmorModify(card.GetArmor());
                int artilleryModified = terrainModifier.attackerArtilleryModify(card.GetArtillery());
                int infantryModified = terrainModifier.attackerInfantryModify(card.GetInfantry());
                int armorTotalModified = armorModified + artilleryModified + infantryModified;
                int normalTotalModified = artilleryModified + infantryModified;
                int infantryTotalModified = artilleryModified;

                // The comparison is strict, so among cards with equal totals the first one found
                // is kept. A card already in the set is never offered to it again.
                if (armorTotalModified > armorAssaultValue && !armorAssaultCards.Contains(card))
                {
                    armorAssaultToTest = card;
                    armorAssaultValue = armorTotalModified;
                }
                if (armorTotalModified > armorDefenseValue && !armorDefenseCards.Contains(card))
                {
                    armorDefenseToTest = card;
                    armorDefenseValue = armorTotalModified;
                }
                if (normalTotalModified > normalAssaultValue && !normalAssaultCards.Contains(card))
                {
                    normalAssaultToTest = card;
                    normalAssaultValue = normalTotalModified;
                }
                if (normalTotalModified > normalDefenseValue && !normalDefenseCards.Contains(card))
                {
                    normalDefenseToTest = card;
                    normalDefenseValue = normalTotalModified;
                }
                if (infantryTotalModified > infantryAssaultValue && !infantryAssaultCards.Contains(card))
                {
                    infantryAssaultToTest = card;
                    infantryAssaultValue = infantryTotalModified;
                }
                if (infantryTotalModified > infantryDefenseValue && !infantryDefenseCards.Contains(card))
                {
                    infantryDefenseToTest = card;
                    infantryDefenseValue = infantryTotalModified;
                }
            }
            if (armorAssaultToTest != null)
            {
                // The extended set is built on a copy, so the base list is left unchanged. If the
                // extended set wins, chosenCards points to the copy.
                List<object> armorCards = new List<object>(armorAssaultCards);
                armorCards.Add(armorAssaultToTest);
                float armorAssaultRatio = GetRatio(armorCards, attackingCard, true, true, armorHits, armorFirstCardAbsorbsHit, armorThirdCardAbsorbsHit, armorFifthCardAbsorbsHit);
                if (armorAssaultRatio > ratio)
                {
                    ratio = armorAssaultRatio;
                    chosenCards = armorCards;
                    bestIsAssault = true;
                    bestCommitArmor = true;
                }
            }
            if (armorDefenseToTest != null)
            {
                List<object> armorCards = new List<object>(armorDefenseCards);
                armorCards.Add(armorDefenseToTest);
                float armorDefenseRatio = GetRatio(armorCards, attackingCard, true, true, armorHits, armorFirstCardAbsorbsHit, armorThirdCardAbsorbsHit, armorFifthCardAbsorbsHit);
                if (armorDefenseRatio > ratio)
                {
                    ratio = armorDefenseRatio;
                    chosenCards = armorCards;
                    bestIsAssault = true;
                    bestCommitArmor = true;
                }
            }
            if (normalAssaultToTest != null)
            {
                List<object> normalCards = new List<object>(normalAssaultCards);
                normalCards.Add(normalAssaultToTest);
                float normalToTestRatio = GetRatio(normalCards, attackingCard, true, false, normalHits, normalFirstCardAbsorbsHit, normalThirdCardAbsorbsHit, normalFifthCardAbsorbsHit);
                if (normalToTestRatio > ratio)
                {
                    ratio = normalToTestRatio;
                    chosenCards = normalCards;
                    bestIsAssault = true;
                    bestCommitArmor = false;
                }
            }
            if (normalDefenseToTest != null)
            {
                List<object> normalCards = new List<object>(normalDefenseCards);
                normalCards.Add(normalDefenseToTest);
                float normalDefenseRatio = GetRatio(normalCards, attackingCard, true, false, normalHits, normalFirstCardAbsorbsHit, normalThirdCardAbsorbsHit, normalFifthCardAbsorbsHit);
                if (normalDefenseRatio > ratio)
                {
                    ratio = normalDefenseRatio;
                    chosenCards = normalCards;
                    bestIsAssault = true;
                    bestCommitArmor = false;
                }
            }
            if (infantryAssaultToTest != null)
            {
                List<object> infantryCards = new List<object>(infantryAssaultCards);
                infantryCards.Add(infantryAssaultToTest);
                float infantryToTestRatio = GetRatio(infantryCards, attackingCard, false, false, infantryHits, infantryFirstCardAbsorbsHit, infantryThirdCardAbsorbsHit, infantryFifthCardAbsorbsHit);
                if (infantryToTestRatio > ratio)
                {
                    ratio = infantryToTestRatio;
                    chosenCards = infantryCards;
                    bestIsAssault = false;
                    bestCommitArmor = false;
                }
            }
            if (infantryDefenseToTest != null)
            {
                List<object> infantryCards = new List<object>(infantryDefenseCards);
                infantryCards.Add(infantryDefenseToTest);
                float infantryDefenseRatio = GetRatio(infantryCards, attackingCard, false, false, infantryHits, infantryFirstCardAbsorbsHit, infantryThirdCardAbsorbsHit, infantryFifthCardAbsorbsHit);
                if (infantryDefenseRatio > ratio)
                {
                    ratio = infantryDefenseRatio;
                    chosenCards = infantryCards;
                    bestIsAssault = false;
                    bestCommitArmor = false;
                }
            }
        }
    }
    /// <summary>
    /// Returns float.MinValue for an empty set. It does the same when an attackingCard is given but
    /// is not in the set, because &amp;&amp; binds tighter than ||. A null attackingCard skips that
    /// membership check. When the set is valid, the result is the defender's net hits minus the
    /// hits expected back, as computed by EstimateCombatOutcome.
    /// </summary>
    private float GetRatio(List<object> attackers, Card attackingCard, bool assault, bool commitArmor, float hitsOnAttacker = 0, bool absorbed1 = false, bool absorbed3 = false, bool absorbed5 = false)
    {
        if (attackers == null || attackers.Count == 0 || attackingCard != null && !attackers.Contains(attackingCard))
        {
            return float.MinValue;
        }
        float attackingHits;
        EstimateAttackerNumbers(attackers, out attackingHits, assault, commitArmor);
        // A set expected to score no hits gets float.MinValue. Under the strict comparisons in
        // CalculateAttackerCombatRatio, it can then never be chosen.
        if (attackingHits == 0)
        {
            return float.MinValue;
        }
        return EstimateCombatOutcome(attackingHits, hitsOnAttacker, absorbed1, absorbed3, absorbed5);
    }
    /// <summary>
    /// Returns true as soon as any active grid with y of 4 or more holds an Axis card that also
    /// matches FindMechanized. Grids with y below 4 are skipped.
    /// </summary>
    private bool AxisUnitFourthOrHigher()
    {
        foreach (var grid in gameGridManager.activeGrids)
        {
            if (grid.y < 4)
            {
                continue;
            }
            List<object> units = grid.FindAll(Nuts_GridPosition.FindAxis);
            if (units != null)
            {
                units = units.FindAll(Nuts_GridPosition.FindMechanized);
                if (units != null && units.Count > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Fills the expected hits on the attacker and the three absorption flags for one mode. Hits
    /// stay 0 unless this AI is Allied and AxisUnitFourthOrHigher is false, so in every other case
    /// return fire is left out of the score.
    /// </summary>
    private void EstimateDefenderNumbers(List<object> defenders, out float hits, out bool firstAbsorbed, out bool thirdAbsorbed, out bool fifthAbsorbed, bool assault, bool commitedArmor, bool isDefenderAllied, Nuts_GridPosition defenderGrid)
    {
        if (terrainModifier == null)
        {
            terrainModifier = FindObjectOfType<TerrainModifier>();
        }
        hits = 0;
        firstAbsorbed = false;
        thirdAbsorbed = false;
        fifthAbsorbed = false;
        AttackSetupManager attackSetupManager = FindObjectOfType<AttackSetupManager>();
        // CheckForConditions runs first because the absorption flags read at the end come from
        // terrainModifier. Skipping it or reordering these lines would leave flags from an earlier
        // defender set.
        terrainModifier.CheckForConditions(null, defenders, !isDefenderAllied, defenderGrid);
        if (isAllied && !AxisUnitFourthOrHigher())
        {
            int infantry;
            int artillery;
            int armor;
            attackSetupManager.CalculateTotalDefenderNumbers(defenders, assault, commitedArmor, false, out artillery, out infantry, out armor);
            // Expected hits are each unit count multiplied by the matching attacker hit chance.
            // For example, artillery 2, armor 1 and infantry 3 with chances 0.5, 0.5 and 0.25 give
            // 1 + 0.5 + 0.75 = 2.25.
            hits = (artillery * terrainModifier.attackerArtilleryHitChance) + (armor * terrainModifier.attackerArmorHitChance) + (infantry * terrainModifier.attackerInfantryHitChance);
        }
        fifthAbsorbed = terrainModifier.defenderAbsorbsFifthHit;
        thirdAbsorbed = terrainModifier.defenderAbsorbsThirdHit;
        firstAbsorbed = terrainModifier.defenderAbsorbsFirstHit;
    }
    /// <summary>
    /// Returns the hits this card set is expected to land on the defender. The AttackSetupManager
    /// counts are computed with the given assault and commit-armor flags and weighted by the
    /// defender hit-chance fields.
    /// </summary>
    private void EstimateAttackerNumbers(List<object> attackers, out float hits, bool assault, bool commitedArmor)
    {
        if (terrainModifier == null)
        {
            terrainModifier = FindObjectOfType<TerrainModifier>();
        }
        hits = 0;
        AttackSetupManager attackSetupManager = FindObjectOfType<AttackSetupManager>();
        int infantry;
        int artillery;
        int armor;
        attackSetupManager.CalculateTotalAttackerNumbers(attackers, assault, commitedArmor, false, out artillery, out infantry, out armor);
        hits = (artillery * terrainModifier.defenderArtilleryHitChance) + (armor * terrainModifier.defenderArmorHitChance) + (infantry * terrainModifier.defenderInfantryHitChance);
    }
    /// <summary>
    /// Each absorb flag removes one hit once the raw hit count reaches its threshold of 5, 3 or 1.
    /// The thresholds are checked against the unmodified hitsOnDefender, so all three can apply at
    /// once. For example, 5.2 hits with all flags set become 2.2, and minus 1.5 hits on the
    /// attacker the score is 0.7. A result of 0.8 hits with first-hit absorption stays 0.8. The
    /// score can be negative.
    /// </summary>
    private float EstimateCombatOutcome(float hitsOnDefender, float hitsOnAttacker, bool defenderAbsorbFirst, bool defenderAbsorbThird, bool defenderAbsorbFifth)
    {
        float modifiedHitsOnDefender = hitsOnDefender;
        if (defenderAbsorbFifth && hitsOnDefender >= 5)
        {
            modifiedHitsOnDefender -= 1;
        }
        if (defenderAbsorbThird && hitsOnDefender >= 3)
        {
            modifiedHitsOnDefender -= 1;
        }
        if (defenderAbsorbFirst && hitsOnDefender >= 1)
        {
            modifiedHitsOnDefender -= 1;
        }
        return modifiedHitsOnDefender - hitsOnAttacker;
    }
    /// <summary>
    /// Returns the cards whose id is in idsToLookFor, in cardList order. The method removes each
    /// matched id from the caller's list, so each id matches at most one card (the first with that
    /// id), and the search stops once the list is empty. Null cards are skipped.
    /// </summary>
    private List<object> FindCardWithID(List<object> cardList, List<string> idsToLookFor)
    {
        List<object> cards = new List<object>();
        if (cardList == null || cardList.Count == 0 || idsToLookFor == null || idsToLookFor.Count == 0)
        {
            return cards;
        }
        foreach (Card card in cardList)
        {
            if (card != null)
            {
                if (idsToLookFor.Contains(card.id))
                {
                    cards.Add(card);
                    idsToLookFor.Remove(card.id);
                    if (idsToLookFor.Count == 0)
                    {
                        break;
                    }
                }
            }
        }
        return cards;
    }
    #endregion
    #region Card Selection
    #region InitialCardSelection
    /// <summary>
    /// Columns 0 to 5 each map to a fixed set of five card ids. Any other column leaves the result
    /// empty. When fewer than five cards are found an error is logged, but the partial list is
    /// still returned.
    /// </summary>
    public List<object> SelectInitialAxisCards(int columnNumber, List<object> validOptions)
    {
        List<object> selectedCards = new List<object>();
        switch (columnNumber)
        {
            case 0:
                selectedCards = FindCardWithID(validOptions, new List<string>
                {
                    "S104",
                    "S099",
                    "S111",
                    "S098",
                    "S100"
                });
                break;
            case 1:
                selectedCards = FindCardWithID(validOptions, new List<string>
                {
                    "S078",
                    "S079",
                    "S080",
                    "S082",
                    "S110"
                });
                break;
            case 2:
                selectedCards = FindCardWithID(validOptions, new List<string>
                {
                    "S085",
                    "S097",
                    "S086",
                    "S087",
                    "S088"
                });
                break;
            case 3:
                selectedCards = FindCardWithID(validOptions, new List<string>
                {
                    "N109",
                    "N085",
                    "N078",
                    "N079",
                    "N080"
                });
                break;
            case 4:
                selectedCards = FindCardWithID(validOptions, new List<string>
                {
                    "N091",
                    "N096",
                    "N082",
                    "N083",
                    "N084"
                });
                break;
            case 5:
                selectedCards = FindCardWithID(validOptions, new List<string>
                {
                    "N097",
                    "N113",
                    "N114",
                    "N115",
                    "N116"
                });
                break;
        }
        if (selectedCards.Count != 5)
        {
            Debug.LogError("only " + selectedCards.Count + " objects found in column " + columnNumber);
        }
        return selectedCards;
    }
    #endregion
    #region AfterAttackCardSelection
    /// <summary>
    /// Returns the units that should move into defendingNutsGrid. A unit is chosen when
    /// EvaluateMovementPosition rates the defending square strictly higher than its current square.
    /// A unit with no current square is compared against double.MinValue, so it almost always
    /// advances. Squares the advancers leave that touch an enemy then each keep one unit behind.
    /// </summary>
    public List<Card> SelectAdvanceCards(List<object> units, Nuts_GridPosition defendingNutsGrid)
    {
        List<Nuts_GridPosition> originalGridPositions = new List<Nuts_GridPosition>();
        List<Nuts_GridPosition> peopleToMoveOut = new List<Nuts_GridPosition>();
        List<Card> currentBestMove = new List<Card>();
        if (units != null && units.Count > 0)
        {
            // The loop walks backwards, so the first entries of currentBestMove come from the end
            // of units.
            for (int i = units.Count - 1; i >= 0; i--)
            {
                Card card = units[i] as Card;
                if (card != null)
                {
                    Nuts_GridPosition currentPos = card.GetNutsGrid();
                    double currentValue = double.MinValue;
                    if (currentPos != null)
                    {
                        currentValue = EvaluateMovementPosition(card, currentPos);
                    }
                    double newValue = EvaluateMovementPosition(card, defendingNutsGrid);

                    if (newValue > currentValue)
                    {
                        currentBestMove.Add(card);
                        // originalGridPositions makes sure each origin square is checked only
                        // once. The break stops after the first neighbour with enemies, so each
                        // square is added to peopleToMoveOut at most once.
                        if (currentPos != null && !originalGridPositions.Contains(currentPos))
                        {
                            originalGridPositions.Add(currentPos);
                            List<Nuts_GridPosition> neighbourPositions = neighbour_nodes(currentPos);
                            if (neighbourPositions != null && neighbourPositions.Count > 0)
                            {
                                foreach (var neighbour in neighbourPositions)
                                {
                                    if (neighbour.GetEnemiesCount(isAllied) > 0)
                                    {
                                        peopleToMoveOut.Add(currentPos);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // For each exposed origin, one unit is pulled back from the advance. A unit matched by
        // FindLeg is preferred, otherwise the first advancing unit from that square.
        foreach (var peps in peopleToMoveOut)
        {
            // Intersect keeps only the cards on that square that belong to this set of units,
            // without duplicates, so cards from other battles there are never held back.
            List<object> pepsInGrid = peps.gridPosition.cards.Intersect(units).ToList();
            if(pepsInGrid != null && pepsInGrid.Count > 0)
            {
                object legCard = pepsInGrid.Find(Nuts_GridPosition.FindLeg);
                if (legCard != null)
                {
                    currentBestMove.Remove((Card)legCard);
                }
                else
                {
                    object heldBack = pepsInGrid.Find(p => currentBestMove.Contains(p as Card));
                    if (heldBack != null)
                    {
                        currentBestMove.Remove((Card)heldBack);
                    }
                }
            }
        }
        return currentBestMove;
    }
    /// <summary>
    /// Moves up to blitz cards out of the battle. When blitzToSixth is set, every entry whose exact
    /// type is Card goes to the sixth area. Otherwise the cards go to the single destination that
    /// scores highest. Returns at once when there are no cards, blitz is 0, or there are no
    /// destinations and blitzToSixth is false.
    /// </summary>
    public void AttemptBlitz(AttackSetupManager attackSetupManager, List<object> possibleBlitzCards, int blitz, List<Nuts_GridPosition> blitzToLocations, bool blitzToSixth)
    {

        if (possibleBlitzCards == null || possibleBlitzCards.Count == 0 || blitz == 0 || (blitzToLocations == null || blitzToLocations.Count == 0) && !blitzToSixth)
        {
            return;
        }
        Nuts_GridPosition bestBlitzPosition = null;
        List<Card> topBlitzers = new List<Card>();
        if (blitzToSixth)
        {
            foreach (var card in possibleBlitzCards)
            {
                if (card.GetType() == typeof(Card))
                {
                    topBlitzers.Add((Card)card);
                }
            }
        }
        else
        {
            // topValue also rises with each card's current-square value, so a destination must
            // beat every current square seen so far, not only the card's own. For example, if card
            // A is at 3 and L1 scores 5 for it, then L1 is best with [A] and topValue 5. If card B
            // then sits at 6, B is added for L1 without being scored, and if L2 scores 7 for B the
            // list is reset to [B] at L2.
            double topValue = double.MinValue;
            foreach (Card card in possibleBlitzCards)
            {
                Nuts_GridPosition currentPos = card.GetNutsGrid();
                if (currentPos != null)
                {
                    double currentValue = EvaluateMovementPosition(card, currentPos);
                    if (currentValue > topValue)
                    {
                        topValue = currentValue;
                    }
                }
                foreach (var option in blitzToLocations)
                {
                    if (option == bestBlitzPosition)
                    {
                        topBlitzers.Add(card);
                        continue;
                    }
                    double newValue = EvaluateMovementPosition(card, option);
                    if (newValue > topValue)
                    {
                        bestBlitzPosition = option;
                        topBlitzers.Clear();
                        topValue = newValue;
                        topBlitzers.Add(card);
                    }
                }
            }
        }
        // Keeps only the first blitz entries, in the order they were added, so the number moved
        // never exceeds the allowance.
        if (topBlitzers.Count > blitz)
        {
            topBlitzers.RemoveRange(blitz, topBlitzers.Count - blitz);
        }
        // Each moved card is marked as having attacked, unselected, placed, and removed from the
        // battle. BlitzUsed then receives the number actually moved, which may be 0.
        foreach (var card in topBlitzers)
        {
            card.attackedThisTurn = true;
            card.Unselect();
            if (blitzToSixth)
            {
                gameGridManager.PlaceCardInSixth(card);
            }
            else if (bestBlitzPosition != null)
            {
                gameGridManager.PlaceCard(card, bestBlitzPosition);
            }
            attackSetupManager.RemoveCardFromBattle(card);
        }
        attackSetupManager.BlitzUsed(topBlitzers.Count);

    }
    #endregion
    #region EventCards
    #region SupplyDrop
    /// <summary>
    /// Plays the supply drop on the best allowed square and returns true, or returns false if no
    /// square qualifies. A square is skipped when a drop is already in progress there or when it
    /// holds no friendly units. Its score is the friendly unit count plus a row bonus: 5 - y for
    /// Allied cards and y for Axis cards. For example, for Allied, 2 units at y 1 score 6 and 3
    /// units at y 4 score 4. Ties keep the first square.
    /// </summary>
    public bool EvaluateAndPossiblyPlaySupplyDrop(Card eventCard)
    {
        if (eventCard == null)
        {
            return false;
        }
        Nuts_GridPosition bestPlacement = null;
        int bestPlacementValue = int.MinValue;
        foreach (var option in eventCard.validGridPos)
        {
            if (option.supplyDropInProgressSprite.gameObject.activeSelf)
            {
                //already in progress
                continue;
            }
            int friendlyCount = option.GetFriendlyUnitCount(eventCard.isAllied);
            if (friendlyCount == 0)
            {
                continue;
            }
            if (eventCard.isAllied)
            {
                friendlyCount += (5 - option.y);
            }
            else
            {
                friendlyCount += option.y;
            }
            if (friendlyCount > bestPlacementValue)
            {
                bestPlacement = option;
                bestPlacementValue = friendlyCount;
            }
        }
        if (bestPlacement != null)
        {
            eventCard.DoSupplyDrop(bestPlacement);
            return true;
        }
        return false;
    }
    #endregion
    /// <summary>
    /// Does nothing unless alliedCohesionTurn is true. The Allied branch handles "Malmédy
    /// Massacre", "Surrender Refusal" and "SS Scare", and the Axis branch handles "Propaganda
    /// Leaflets". Other event names are ignored.
    /// </summary>
    private IEnumerator CohesionDecision(bool alliedCohesionTurn)
    {
        if (!alliedCohesionTurn)
        {
            yield break;
        }
        List<object> eventCards = GetAllowedEventCardsInHand();
        if (eventCards == null)
        {
            yield break;
        }
        if (isAllied)
        {
            foreach (Card eventCard in eventCards)
            {
                switch (eventCard.eventData.name)
                {
                    case "Malmédy Massacre":
                        // Played only when more than two cards are valid targets. The event is
                        // resolved before its card is removed from its area, with no animation or
                        // wait.
                        if (eventCard.validCards != null && eventCard.validCards.Count > 2)
                        {
                            GridPosition currentGridPos = eventCard.GetGridPos();
                            if (currentGridPos != null)
                            {
                                eventCard.PlayMalmedyMassacre();
                                currentGridPos.RemoveCardFromArea(eventCard);
                            }
                        }
                        break;
                    case "Surrender Refusal":
                    case "SS Scare":
                        // Counts the valid target cards on each square so the event lands where it
                        // affects the most cards.
                        Dictionary<Nuts_GridPosition, int> cohesionCount = new Dictionary<Nuts_GridPosition, int>();
                        if (eventCard.validCards != null && eventCard.validCards.Count > 0)
                        {
                            foreach (Card test in eventCard.validCards)
                            {
                                Nuts_GridPosition currentPos = test.GetNutsGrid();
                                if (currentPos != null)
                                {
                                    if (cohesionCount.ContainsKey(currentPos))
                                    {
                                        cohesionCount[currentPos] = cohesionCount[currentPos] + 1;
                                    }
                                    else
                                    {
                                        cohesionCount[currentPos] = 1;
                                    }
                                }
                            }
                            if (cohesionCount != null && cohesionCount.Count > 0)
                            {
                                // Picks the first square whose count equals the highest count, so
                                // a tie goes to whichever tied square the dictionary lists first.
                                Nuts_GridPosition bestGrid = cohesionCount.Where(x => x.Value == cohesionCount.Values.Max()).FirstOrDefault().Key;
                                if (bestGrid != null)
                                {
                                    GridPosition currentGridPos = eventCard.GetGridPos();
                                    if (currentGridPos != null)
                                    {
                                        // The card is removed from its area and animated to the
                                        // square. The coroutine then waits a delay scaled by
                                        // animMultiplier, so the event takes effect after the
                                        // animation.
                                        currentGridPos.RemoveCardFromArea(eventCard);
                                        TestFan testFan = FindObjectOfType<TestFan>();
                                        testFan.AnimateEventCardToPoint(eventCard, bestGrid.gameObject);
                                        yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
                                        eventCard.PlayEventOnAreaBridgeRiver(eventCard.validCards, bestGrid);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }
        else
        {
            foreach (Card eventCard in eventCards)
            {
                switch (eventCard.eventData.name)
                {
                    case "Propaganda Leaflets":
                        // The target is chosen by EvaluatePropogandaLeafletsOptions. A null result
                        // means there were no valid cards, and the event is not played.
                        Card chosenTarget = EvaluatePropogandaLeafletsOptions(eventCard);
                        if (chosenTarget != null)
                        {
                            GridPosition currentGridPos = eventCard.GetGridPos();
                            if (currentGridPos != null)
                            {
                                currentGridPos.RemoveCardFromArea(eventCard);
                                TestFan testFan = FindObjectOfType<TestFan>();
                                testFan.AnimateEventCardToPoint(eventCard, chosenTarget.GetNutsGrid().gameObject);
                                yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
                                eventCard.EventCardSelection(chosenTarget);
                            }
                        }
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Scores each valid card by armor + infantry + artillery + cohesion and returns the highest,
    /// keeping the first on ties. For example, 2 + 3 + 1 + 4 = 10 beats a card scoring 9. Returns
    /// null when there are no valid cards.
    /// </summary>
    private Card EvaluatePropogandaLeafletsOptions(Card eventCard)
    {
        if (eventCard == null || eventCard.validCards == null)
        {
            return null;
        }
        Card topCard = null;
        int topValue = int.MinValue;
        foreach (Card card in eventCard.validCards)
        {
            int testValue = card.GetArmor() + card.GetInfantry() + card.GetArtillery() + card.GetCohesion();
            if (testValue > topValue)
            {
                topValue = testValue;
                topCard = card;
            }
        }
        return topCard;
    }
    #endregion
    #endregion
}
