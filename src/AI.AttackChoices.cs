/*
 * Part of the AI class that chooses which attacking cards to commit and then stages the chosen
 * attack. CalculateBestForAttackType scores every card three ways after TerrainModifier
 * adjustment: armor plus artillery plus infantry, artillery plus infantry, and artillery alone.
 * For each score it builds one group from whole divisions and one from the best single cards, then
 * keeps whichever group gives the higher GetRatio. The four GetBest helpers build those groups
 * when a famous general or a mechanized card must be included, and return null when none can be.
 * StartCombatAfterDelay is a coroutine that plays the bonus event card, opens the combat analysis
 * panel and loads the AttackSetupManager with the chosen cards and options.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class AI : MonoBehaviour {
    /// <summary>
    /// Yields, so it must be driven as a Unity coroutine. The coordinated attack card takes
    /// precedence, and the famous general card is handled only when no coordinated card is given.
    /// Each played card is taken off its grid area and animated by TestFan. A wait scaled by
    /// AnimationSpeed.animMultiplier separates that animation from the card's effect.
    /// </summary>
    private IEnumerator StartCombatAfterDelay(float seconds, float combatRatio, List<object> attackerEventCards, Card coordinatedAttackCard, Card famousGeneralCard, int famousChosenDivision, Nuts_GridPosition famousChosenGrid, bool finalChosenAssault, bool finalChosenCommitArmor, List<object> finalChosenCards, Nuts_GridPosition finalChosenAttackToGrid, List<Nuts_GridPosition> finalChosenAttackFromGrids) {
        if (coordinatedAttackCard != null) {
            GridPosition currentGridPos = coordinatedAttackCard.GetGridPos();
            // A card with no grid position is skipped entirely: it gets no animation, no wait, and
            // is not destroyed.
            if (currentGridPos != null) {
                currentGridPos.RemoveCardFromArea(coordinatedAttackCard);
                TestFan fan = FindObjectOfType<TestFan>();
                fan.AnimateEventCardToPoint(coordinatedAttackCard, finalChosenAttackToGrid.gameObject, null);
                yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
                // The coordinated attack card is consumed here: it is deactivated at once so it
                // vanishes this frame, and is then destroyed.
                coordinatedAttackCard.gameObject.SetActive(false);
                Destroy(coordinatedAttackCard.gameObject);
            }
        }
        else if (famousGeneralCard != null) {
            GridPosition currentGridPos = famousGeneralCard.GetGridPos();
            if (currentGridPos != null) {
                currentGridPos.RemoveCardFromArea(famousGeneralCard);
                TestFan fan = FindObjectOfType<TestFan>();
                // The Patton card is matched by its exact event name and flies to the chosen grid
                // before PlayTrulyFamousGeneralCard. Every other famous general flies to the
                // weather indicator and is applied to famousChosenDivision.
                if (famousGeneralCard.eventData.name == "Truly Famous General: Patton") {
                    fan.AnimateEventCardToPoint(famousGeneralCard, famousChosenGrid.gameObject, null);
                    yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
                    gameGridManager.PlayTrulyFamousGeneralCard(famousGeneralCard, famousChosenGrid);
                }
                else {
                    fan.AnimateEventCardToPoint(famousGeneralCard, gameGridManager.weatherIndicatorLocation, null);
                    yield return new WaitForSeconds(delayBetweenPlacementAnimations * AnimationSpeed.animMultiplier);
                    gameGridManager.PlayFamousGeneralCard(famousGeneralCard, famousChosenDivision);
                }
            }
        }

        // This second wait runs in every case, even when no event card was played.
        yield return new WaitForSeconds(seconds * AnimationSpeed.animMultiplier);

        CombatAnalysisPanel panel = FindObjectOfType<CombatAnalysisPanel>();
        // An origin transform is passed only when the attack comes from exactly one grid; with
        // several origins, or none, it stays null.
        Transform attackFromTransform = null;
        if (finalChosenAttackFromGrids != null && finalChosenAttackFromGrids.Count == 1) {
            attackFromTransform = finalChosenAttackFromGrids[0].gameObject.transform;
        }
        // The panel lists the opposing side's defenders at the target grid: an Allied AI sees Axis
        // defenders, and the other side sees Allied ones. The final argument carries the same side
        // flag.
        if (isAllied) {
            panel.ShowPanel(false, false, finalChosenAttackToGrid.FindAll(Nuts_GridPosition.FindAxisDefenders), finalChosenCards, finalChosenAttackToGrid, finalChosenAttackFromGrids, finalChosenAttackToGrid.gameObject.transform, attackFromTransform, true);
        }
        else {
            panel.ShowPanel(false, false, finalChosenAttackToGrid.FindAll(Nuts_GridPosition.FindAlliedDefenders), finalChosenCards, finalChosenAttackToGrid, finalChosenAttackFromGrids, finalChosenAttackToGrid.gameObject.transform, attackFromTransform, false);
        }
        AttackSetupManager attackManager = FindObjectOfType<AttackSetupManager>();
        attackManager.SetupPanel(0, false, false);
        attackManager.isCommitArmor = finalChosenCommitArmor;
        attackManager.isFullAssault = finalChosenAssault;
        attackManager.AddAttackers(finalChosenCards);
        // Airstrike and infiltration cards are applied only for an attack from exactly one grid;
        // otherwise they are left where they are. The foreach casts each element to Card.
        if (finalChosenAttackFromGrids != null && finalChosenAttackFromGrids.Count == 1 && attackerEventCards != null && attackerEventCards.Count > 0) {
            foreach (Card card in attackerEventCards) {
                // Either side's airstrike card is matched by name, removed, destroyed and turned
                // into one AddAirstrike call, so two airstrike cards add two airstrikes.
                if (card.eventData.name == "U.S. Airstrikes" || card.eventData.name == "Luftwaffe Airstrike!") {
                    GridPosition currentGridPos = card.GetGridPos();
                    if (currentGridPos != null) {
                        currentGridPos.RemoveCardFromArea(card);
                        card.gameObject.SetActive(false);
                        Destroy(card.gameObject);
                        attackManager.AddAirstrike();
                    }
                }
                else if (card.eventData.name == "Infiltration Tactics") {
                    // Infiltration Tactics is removed from its grid area and then
                    // PlayInfiltrationTactics is called on it; unlike the airstrikes, this code
                    // does not destroy it.
                    GridPosition currentGridPos = card.GetGridPos();
                    if (currentGridPos != null) {
                        currentGridPos.RemoveCardFromArea(card);
                        card.PlayInfiltrationTactics();
                    }
                }
            }
        }
        // CombatDecision is assigned last, after the flags, attackers and airstrikes are in place.
        attackManager.attackCompleted = CombatDecision;
    }

    /// <summary>
    /// Picks up to four cards in descending score order and requires at least one of them to be in
    /// famousGeneralCards. Example with scores A=9, B=8, C=7, D=6 and a famous general G=3: A, B
    /// and C are taken, D is skipped because the last slot is held, and G fills it, giving
    /// [A,B,C,G].
    /// </summary>
    private List<object> GetBestFamousGeneralWithCards(Dictionary<object, int> cardDictionary, List<object> famousGeneralCards) {
        List<object> GetBestFamousGeneralWithCards = new List<object>();
        bool foundFamousGeneral = false;
        int maxNonFamousGenerals = 1;

        foreach (KeyValuePair<object, int> kvp in cardDictionary.OrderByDescending(key => key.Value)) {
            bool isFamousGeneral = famousGeneralCards.Contains(kvp.Key);
            // While no famous general has been taken, maxNonFamousGenerals is 1, so once three
            // cards are chosen every non-general is skipped. After a general is added the counter
            // drops to 0, and any card may fill the remaining slots.
            if ((4 - GetBestFamousGeneralWithCards.Count) <= maxNonFamousGenerals && !isFamousGeneral) {
                continue;
            }
            GetBestFamousGeneralWithCards.Add(kvp.Key);
            if (isFamousGeneral && maxNonFamousGenerals > 0) {
                maxNonFamousGenerals -= 1;
                foundFamousGeneral = true;
            }
            if (GetBestFamousGeneralWithCards.Count == 4) {
                break;
            }
        }
        // Returns null when no famous general was among the cards. If the dictionary runs out,
        // fewer than four cards may come back.
        if (foundFamousGeneral) {
            return GetBestFamousGeneralWithCards;
        }
        return null;
    }

    /// <summary>
    /// Same selection as GetBestFamousGeneralWithCards, but Nuts_GridPosition.FindMechanized
    /// replaces membership in the general list. The fourth slot is held for a mechanized card until
    /// one is chosen, and null comes back if none is.
    /// </summary>
    private List<object> GetBestCoordinatedWithCards(Dictionary<object, int> cardDictionary) {
        List<object> GetBestCoordinatedWithCards = new List<object>();
        bool foundMechanized = false;
        int maxNonMechanized = 1;

        foreach (KeyValuePair<object, int> kvp in cardDictionary.OrderByDescending(key => key.Value)) {
            bool isMechanized = Nuts_GridPosition.FindMechanized(kvp.Key);
            if ((4 - GetBestCoordinatedWithCards.Count) <= maxNonMechanized && !isMechanized) {
                continue;
            }
            GetBestCoordinatedWithCards.Add(kvp.Key);
            if (isMechanized && maxNonMechanized > 0) {
                maxNonMechanized -= 1;
                foundMechanized = true;
            }
            if (GetBestCoordinatedWithCards.Count == 4) {
                break;
            }
        }
        if (foundMechanized) {
            return GetBestCoordinatedWithCards;
        }
        return null;
    }

    /// <summary>
    /// Takes divisions in descending total and needs one that holds a famous general. Example with
    /// totals D1=20 and D2=15 without a general and D3=10 with one: D1 is taken, D2 is skipped and
    /// D3 is taken, so the cards of D1 and D3 are returned.
    /// </summary>
    private List<object> GetBestFamousGeneralDivisions(List<PotentialTotalWithCards> divisionList, List<object> famousGeneralCards) {
        List<object> GetBestFamousGeneralDivisions = new List<object>();
        bool foundFamousGeneral = false;
        int numberOfDivisions = 0;
        if (divisionList == null || famousGeneralCards == null) {
            return null;
        }
        foreach (PotentialTotalWithCards totalWithCards in divisionList.OrderByDescending(key => key.total)) {
            bool containsFamousGeneral = false;
            if (famousGeneralCards != null && totalWithCards.cards != null) {
                containsFamousGeneral = famousGeneralCards.Intersect(totalWithCards.cards).Any();
            }
            // The skip applies only while exactly one division has been taken and it held no
            // general. Once a second division is taken, every later division is added as well.
            if (!foundFamousGeneral && numberOfDivisions == 1 && !containsFamousGeneral) {
                continue;
            }
            GetBestFamousGeneralDivisions.AddRange(totalWithCards.cards);
            numberOfDivisions += 1;
            if (!foundFamousGeneral) {
                foundFamousGeneral = containsFamousGeneral;
            }
        }
        if (foundFamousGeneral) {
            return GetBestFamousGeneralDivisions;
        }
        return null;
    }

    /// <summary>
    /// Mechanized counterpart of GetBestFamousGeneralDivisions. The first division is always taken,
    /// divisions without a mechanized card are skipped until one is found, and null is returned if
    /// none has one.
    /// </summary>
    private List<object> GetBestCoordinatedDivisions(List<PotentialTotalWithCards> divisionList) {
        if (divisionList == null) {
            return null;
        }
        List<object> GetBestCoordinatedDivisions = new List<object>();
        bool foundMechanized = false;
        int numberOfDivisions = 0;
        foreach (PotentialTotalWithCards totalWithCards in divisionList.OrderByDescending(key => key.total)) {
            bool containsMechanized = false;
            containsMechanized = totalWithCards.cards.FindAll(Nuts_GridPosition.FindMechanized).Any();
            if (!foundMechanized && numberOfDivisions == 1 && !containsMechanized) {
                continue;
            }
            GetBestCoordinatedDivisions.AddRange(totalWithCards.cards);
            numberOfDivisions += 1;
            if (!foundMechanized) {
                foundMechanized = containsMechanized;
            }
        }
        if (foundMechanized) {
            return GetBestCoordinatedDivisions;
        }
        return null;
    }

    private void CalculateBestForAttackType(Card attackingCard, List<object> attackingCards, out List<object> chosenAssaultCards, out float chosenAssaultRatio, out List<object> chosenAssaultNoArmorCards, out float chosenAssaultNoArmorRatio, out List<object> chosenBombardCards, out float chosenBombardRatio, List<object> famousGenerals = null, List<object> firstLocationMechs = null) {
        // The TerrainModifier is looked up once and cached in the field.
        if (terrainModifier == null) {
            terrainModifier = FindObjectOfType<TerrainModifier>();
        }
        chosenAssaultCards = null;
        chosenAssaultNoArmorCards = null;
        chosenBombardCards = null;
        // Ratios start at float.MinValue so that the first real GetRatio result is taken.
        chosenAssaultRatio = float.MinValue;
        chosenAssaultNoArmorRatio = float.MinValue;
        chosenBombardRatio = float.MinValue;
        bool hasFirstLocationMechs = false;
        bool hasFamousGenerals = false;

        List<object> armorCards = new List<object>();
        List<object> famousGeneralCards = new List<object>();
        List<object> noArmorCards = new List<object>();
        List<object> famousArtilleryCards = new List<object>();
        List<object> artilleryCards = new List<object>();
        List<object> famousInfantryCards = new List<object>();

        if (firstLocationMechs != null) {
            hasFirstLocationMechs = true;
        }
        if (famousGenerals != null) {
            hasFamousGenerals = true;
        }

        List<int> divisionsWhereLikelyToEncounterMechanized = new List<int>();
        Dictionary<int, int> divisionCounter = new Dictionary<int, int>();
        // Cards with division 0 are left out of the count, so they never form a candidate
        // division.
        foreach (Card card in attackingCards) {
            if (card.data.division == 0) {
                continue;
            }

            int divisionCount;
            if (divisionCounter.TryGetValue(card.data.division, out divisionCount)) {
                divisionCounter[card.data.division] = divisionCount + 1;
            }
            else {
                divisionCounter.Add(card.data.division, 1);
            }
        }
        foreach (var divisionKVP in divisionCounter) {
            if (divisionKVP.Key == 0) {
                continue;
            }

            // A division needs at least three cards among the attackers to be a candidate. For
            // example, counts {1:3, 2:4, 3:2} give candidates 1 and 2.
            if (divisionKVP.Value >= 3) {
                divisionsWhereLikelyToEncounterMechanized.Add(divisionKVP.Key);
            }
        }

        // Division groups are built only when there are at least two candidates; otherwise
        // armorCards, noArmorCards and artilleryCards stay empty lists.
        if (divisionsWhereLikelyToEncounterMechanized.Count >= 2) {
            List<PotentialTotalWithCards> armorCardsInDivisionWithTotal = new List<PotentialTotalWithCards>();
            List<PotentialTotalWithCards> noArmorCardsInDivisionWithTotal = new List<PotentialTotalWithCards>();
            List<PotentialTotalWithCards> artilleryCardsInDivisionWithTotal = new List<PotentialTotalWithCards>();

            foreach (int division in divisionsWhereLikelyToEncounterMechanized) {
                // divisionToLookFor is a field, set on each pass before
                // FindAll(FindCardsOfDivision) collects that division's cards.
                divisionToLookFor = division;
                List<object> divisionCards = attackingCards.FindAll(FindCardsOfDivision);

                int armorCardTotal = 0;
                int noArmorCardTotal = 0;
                int artilleryCardTotal = 0;
                foreach (Card card in divisionCards) {
                    // Each card adds to three totals from its terrain-modified values. For
                    // example, armor 2, artillery 1 and infantry 3 add 6, 4 and 1 respectively.
                    int armor = terrainModifier.attackerArmorModify(card.GetArmor());
                    int artillery = terrainModifier.attackerArtilleryModify(card.GetArtillery());
                    int infantry = terrainModifier.attackerInfantryModify(card.GetInfantry());

                    armorCardTotal += armor + artillery + infantry;
                    noArmorCardTotal += artillery + infantry;
                    artilleryCardTotal += artillery;
                }

                armorCardsInDivisionWithTotal.Add(new PotentialTotalWithCards(armorCardTotal, divisionCards));
                noArmorCardsInDivisionWithTotal.Add(new PotentialTotalWithCards(noArmorCardTotal, divisionCards));
                artilleryCardsInDivisionWithTotal.Add(new PotentialTotalWithCards(artilleryCardTotal, divisionCards));
            }

            // In the famous-general and first-location-mechs branches, a helper returning null
            // replaces the empty list with null.
            if (hasFamousGenerals) {
                armorCards = GetBestFamousGeneralDivisions(armorCardsInDivisionWithTotal, famousGenerals);
                noArmorCards = GetBestFamousGeneralDivisions(noArmorCardsInDivisionWithTotal, famousGenerals);
                artilleryCards = GetBestFamousGeneralDivisions(artilleryCardsInDivisionWithTotal, famousGenerals);
            }
            else if (hasFirstLocationMechs) {
                armorCards = GetBestCoordinatedDivisions(armorCardsInDivisionWithTotal);
                noArmorCards = GetBestCoordinatedDivisions(noArmorCardsInDivisionWithTotal);
                artilleryCards = GetBestCoordinatedDivisions(artilleryCardsInDivisionWithTotal);
            }
            else {
                // With no extra requirement, each score simply takes the cards of its two
                // highest-totalled divisions.
                int count = 0;
                foreach (PotentialTotalWithCards totalWithCards in armorCardsInDivisionWithTotal.OrderByDescending(key => key.total)) {
                    if (count >= 2) {
                        continue;
                    }
                    armorCards.AddRange(totalWithCards.cards);
                    count += 1;
                    if (count >= 2) {
                        break;
                    }
                }
                count = 0;
                foreach (PotentialTotalWithCards totalWithCards in noArmorCardsInDivisionWithTotal.OrderByDescending(key => key.total)) {
                    if (count >= 2) {
                        continue;
                    }
                    noArmorCards.AddRange(totalWithCards.cards);
                    count += 1;
                    if (count >= 2) {
                        break;
                    }
                }
                count = 0;
                foreach (PotentialTotalWithCards totalWithCards in artilleryCardsInDivisionWithTotal.OrderByDescending(key => key.total)) {
                    if (count >= 2) {
                        continue;
                    }
                    artilleryCards.AddRange(totalWithCards.cards);
                    count += 1;
                    if (count >= 2) {
                        break;
                    }
                }
            }
        }

        Dictionary<object, int> armorCardsWithTotal = new Dictionary<object, int>();
        Dictionary<object, int> noArmorCardsWithTotal = new Dictionary<object, int>();
        Dictionary<object, int> artilleryCardsWithTotal = new Dictionary<object, int>();

        // Every attacking card becomes a dictionary key, so a card listed twice makes Add throw.
        foreach (Card card in attackingCards) {
            int armor = terrainModifier.attackerArmorModify(card.GetArmor());
            int artillery = terrainModifier.attackerArtilleryModify(card.GetArtillery());
            int infantry = terrainModifier.attackerInfantryModify(card.GetInfantry());
            armorCardsWithTotal.Add(card, armor + artillery + infantry);
            noArmorCardsWithTotal.Add(card, artillery + infantry);
            artilleryCardsWithTotal.Add(card, artillery);
        }

        // Up to four cards are picked per score. famousGeneralCards gets the full-score set,
        // famousArtilleryCards the artillery-plus-infantry set and famousInfantryCards the
        // artillery-only set.
        if (hasFamousGenerals) {
            famousGeneralCards = GetBestFamousGeneralWithCards(armorCardsWithTotal, famousGenerals);
            famousArtilleryCards = GetBestFamousGeneralWithCards(noArmorCardsWithTotal, famousGenerals);
            famousInfantryCards = GetBestFamousGeneralWithCards(artilleryCardsWithTotal, famousGenerals);
        }
        else if (hasFirstLocationMechs) {
            famousGeneralCards = GetBestCoordinatedWithCards(armorCardsWithTotal);
            famousArtilleryCards = GetBestCoordinatedWithCards(noArmorCardsWithTotal);
            famousInfantryCards = GetBestCoordinatedWithCards(artilleryCardsWithTotal);
        }
        else {
            // In the plain case the four highest-scoring cards are taken. Ties keep dictionary
            // order because OrderByDescending is stable.
            foreach (KeyValuePair<object, int> kvp in armorCardsWithTotal.OrderByDescending(key => key.Value)) {
                if (famousGeneralCards.Count >= 4) {
                    continue;
                }
                famousGeneralCards.Add(kvp.Key);
                if (famousGeneralCards.Count == 4) {
                    break;
                }
            }
            foreach (KeyValuePair<object, int> kvp in noArmorCardsWithTotal.OrderByDescending(key => key.Value)) {
                if (famousArtilleryCards.Count >= 4) {
                    continue;
                }
                famousArtilleryCards.Add(kvp.Key);
                if (famousArtilleryCards.Count == 4) {
                    break;
                }
            }
            foreach (KeyValuePair<object, int> kvp in artilleryCardsWithTotal.OrderByDescending(key => key.Value)) {
                if (famousInfantryCards.Count >= 4) {
                    continue;
                }
                famousInfantryCards.Add(kvp.Key);
                if (famousInfantryCards.Count == 4) {
                    break;
                }
            }
        }

        // For each attack kind the division set is tried first, and the per-card set replaces it
        // only on a strictly higher ratio, so a tie keeps the division set. The GetRatio flags are
        // true,true for assault, true,false for assault without armor and false,false for bombard.
        float armorRatio = GetRatio(armorCards, attackingCard, true, true);
        if (armorRatio > chosenAssaultRatio) {
            chosenAssaultRatio = armorRatio;
            chosenAssaultCards = armorCards;
        }
        float famousArmorRatio = GetRatio(famousGeneralCards, attackingCard, true, true);
        if (famousArmorRatio > chosenAssaultRatio) {
            chosenAssaultRatio = famousArmorRatio;
            chosenAssaultCards = famousGeneralCards;
        }

        float noArmorRatio = GetRatio(noArmorCards, attackingCard, true, false);
        if (noArmorRatio > chosenAssaultNoArmorRatio) {
            chosenAssaultNoArmorRatio = noArmorRatio;
            chosenAssaultNoArmorCards = noArmorCards;
        }
        float famousNoArmorRatio = GetRatio(famousArtilleryCards, attackingCard, true, false);
        if (famousNoArmorRatio > chosenAssaultNoArmorRatio) {
            chosenAssaultNoArmorRatio = famousNoArmorRatio;
            chosenAssaultNoArmorCards = famousArtilleryCards;
        }

        float artilleryRatio = GetRatio(artilleryCards, attackingCard, false, false);
        if (artilleryRatio > chosenBombardRatio) {
            chosenBombardRatio = artilleryRatio;
            chosenBombardCards = artilleryCards;
        }
        // If no ratio beats float.MinValue for a kind, that kind's cards output stays null.
        float famousArtilleryRatio = GetRatio(famousInfantryCards, attackingCard, false, false);
        if (famousArtilleryRatio > chosenBombardRatio) {
            chosenBombardRatio = famousArtilleryRatio;
            chosenBombardCards = famousInfantryCards;
        }
    }
}
