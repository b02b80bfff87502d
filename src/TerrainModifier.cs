/*
 * Works out the terrain, weather, division and first-turn modifiers for one combat and exposes
 * them as public fields and conversion methods. CheckForConditions must run first for each combat.
 * It resets every field to neutral, counts cards per division on both sides, reads each defending
 * card's terrain and the fog state, then sets additive changes, multipliers, hit thresholds,
 * hit-absorb flags and readable description lists. The Modify methods and the hit-chance
 * properties then read those fields, so their results are only current after the latest
 * CheckForConditions call.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainModifier : MonoBehaviour
{
    public enum TerritoryType
    {
        NONE,
        RIVER,
        FOREST,
        RIDGE,
        CITY,
        TOWN,
        VILLAGE
    }

    /// <summary>
    /// Additive offsets added to a value before it is multiplied. The Unit fields feed the per-unit
    /// Modify methods and the Squad fields feed the Total Modify methods.
    /// </summary>
    public int attackerUnitInfantryChange;

    public int attackerUnitArmorChange;

    public int attackerUnitArtilleryChange;

    public int attackerSquadInfantryChange;

    public int attackerSquadArmorChange;

    public int attackerSquadArtilleryChange;

    public int defenderUnitInfantryChange;

    public int defenderUnitArmorChange;

    public int defenderUnitArtilleryChange;

    public int defenderSquadInfantryChange;

    public int defenderSquadArmorChange;

    public int defenderSquadArtilleryChange;

    /// <summary>
    /// Set together by CheckForConditions from town, city and village terrain. Flags are only ever
    /// switched on there, so several populated-area cards combine their absorbed hits.
    /// </summary>
    public bool defenderAbsorbsFifthHit;

    public bool defenderAbsorbsThirdHit;

    public bool defenderAbsorbsFirstHit;

    /// <summary>
    /// Hit thresholds on a six-sided scale. CheckForConditions resets infantry to 5 and armor and
    /// artillery to 4, and forest can raise the defender's artillery threshold to 5.
    /// </summary>
    public int defenderArtilleryHitThreshold;

    public int defenderArmorHitThreshold;

    public int defenderInfantryHitThreshold;

    public int attackerArtilleryHitThreshold;

    public int attackerArmorHitThreshold;

    public int attackerInfantryHitThreshold;

    /// <summary>
    /// Multipliers applied after the additive change. They reset to 1, are halved or doubled by
    /// terrain, and a squad artillery multiplier is set to 0 on the first turn.
    /// </summary>
    public float attackerUnitInfantryMultiplier = 1f;

    public float attackerUnitArmorMultiplier = 1f;

    public float attackerUnitArtilleryMultiplier = 1f;

    public float attackerSquadInfantryMultiplier = 1f;

    public float attackerSquadArmorMultiplier = 1f;

    public float attackerSquadArtilleryMultiplier = 1f;

    public float defenderUnitInfantryMultiplier = 1f;

    public float defenderUnitArmorMultiplier = 1f;

    public float defenderUnitArtilleryMultiplier = 1f;

    public float defenderSquadInfantryMultiplier = 1f;

    public float defenderSquadArmorMultiplier = 1f;

    public float defenderSquadArtilleryMultiplier = 1f;

    public List<string> territoryNames = new List<string>(6);

    public List<string> attackerSquadChanges = new List<string>();

    public List<string> defenderSquadChanges = new List<string>();

    public GamePhaseManager gamePhaseManager;

    public WeatherManager weatherManager;

    /// <summary>
    /// Last city, town or village seen among the defending cards in list order, or NONE when no
    /// such card is present.
    /// </summary>
    public TerritoryType defenderAbsorbTerritory;

    /// <summary>
    /// Chance of a hit given the threshold, for example threshold 4 gives 1 - 4/6 = 1/3 and
    /// threshold 5 gives 1 - 5/6 = 1/6.
    /// </summary>
    public float defenderArtilleryHitChance => 1f - defenderArtilleryHitThreshold / 6f;

    public float defenderArmorHitChance => 1f - defenderArmorHitThreshold / 6f;

    public float defenderInfantryHitChance => 1f - defenderInfantryHitThreshold / 6f;

    public float attackerArtilleryHitChance => 1f - attackerArtilleryHitThreshold / 6f;

    public float attackerArmorHitChance => 1f - attackerArmorHitThreshold / 6f;

    public float attackerInfantryHitChance => 1f - attackerInfantryHitThreshold / 6f;

    /// <summary>
    /// Computes floor((value + change) * multiplier) and raises any result below 1 to 1, so a
    /// nonzero value never drops to zero. For example 3 with change 1 and multiplier 0.5 gives
    /// floor(2) = 2, and 1 with change -1 gives 0, raised to 1. The same pattern is used by every
    /// Modify method in this class.
    /// </summary>
    public int attackerInfantryModify(int valueIn)
    {
        // A zero value stays zero, so modifiers cannot create strength that was not there.
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + attackerUnitInfantryChange) * attackerUnitInfantryMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int attackerArmorModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + attackerUnitArmorChange) * attackerUnitArmorMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int attackerArtilleryModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + attackerUnitArtilleryChange) * attackerUnitArtilleryMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    /// <summary>
    /// Total variants apply the Squad fields to a summed value instead of the Unit fields to a
    /// single unit's value.
    /// </summary>
    public int attackerTotalInfantryModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + attackerSquadInfantryChange) * attackerSquadInfantryMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int attackerTotalArmorModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + attackerSquadArmorChange) * attackerSquadArmorMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int attackerTotalArtilleryModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + attackerSquadArtilleryChange) * attackerSquadArtilleryMultiplier);
        // The floor of 1 is skipped when the multiplier is 0, so the first-turn artillery rule can
        // bring a nonzero total down to 0: 2 with multiplier 0 gives floor(0) = 0 and stays 0.
        if (modifiedValue < 1 && attackerSquadArtilleryMultiplier != 0f)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int defenderInfantryModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + defenderUnitInfantryChange) * defenderUnitInfantryMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int defenderArmorModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + defenderUnitArmorChange) * defenderUnitArmorMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int defenderArtilleryModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + defenderUnitArtilleryChange) * defenderUnitArtilleryMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int defenderTotalInfantryModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + defenderSquadInfantryChange) * defenderSquadInfantryMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int defenderTotalArmorModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + defenderSquadArmorChange) * defenderSquadArmorMultiplier);
        if (modifiedValue < 1)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    public int defenderTotalArtilleryModify(int valueIn)
    {
        if (valueIn == 0)
        {
            return 0;
        }
        int modifiedValue = Mathf.FloorToInt((valueIn + defenderSquadArtilleryChange) * defenderSquadArtilleryMultiplier);
        // Same zero-multiplier exception as the attacking side's artillery total, so first-turn
        // rules can cancel defending artillery entirely.
        if (modifiedValue < 1 && defenderSquadArtilleryMultiplier != 0f)
        {
            modifiedValue = 1;
        }
        return modifiedValue;
    }

    /// <summary>
    /// Cards arrive as objects and are cast to Card in each foreach, so every entry must be a Card.
    /// A null attackerCards list is treated as empty.
    /// </summary>
    public void CheckForConditions(List<object> attackerCards, List<object> defenderCards, bool isAttackerAllied, Nuts_GridPosition defendingGrid)
    {
        // Every modifier is reset before the rules are applied, because later steps add, halve or
        // double the current values and would otherwise stack on the previous combat's results.
        defenderAbsorbsFifthHit = false;
        defenderAbsorbsThirdHit = false;
        defenderAbsorbsFirstHit = false;
        attackerUnitInfantryMultiplier = 1f;
        attackerUnitArmorMultiplier = 1f;
        attackerUnitArtilleryMultiplier = 1f;
        attackerUnitInfantryChange = 0;
        attackerUnitArmorChange = 0;
        attackerUnitArtilleryChange = 0;
        attackerSquadInfantryMultiplier = 1f;
        attackerSquadArmorMultiplier = 1f;
        attackerSquadArtilleryMultiplier = 1f;
        attackerSquadInfantryChange = 0;
        attackerSquadArmorChange = 0;
        attackerSquadArtilleryChange = 0;
        defenderUnitInfantryMultiplier = 1f;
        defenderUnitArmorMultiplier = 1f;
        defenderUnitArtilleryMultiplier = 1f;
        defenderUnitInfantryChange = 0;
        defenderUnitArmorChange = 0;
        defenderUnitArtilleryChange = 0;
        defenderSquadInfantryMultiplier = 1f;
        defenderSquadArmorMultiplier = 1f;
        defenderSquadArtilleryMultiplier = 1f;
        defenderSquadInfantryChange = 0;
        defenderSquadArmorChange = 0;
        defenderSquadArtilleryChange = 0;
        defenderInfantryHitThreshold = 5;
        defenderArtilleryHitThreshold = 4;
        defenderArmorHitThreshold = 4;
        attackerInfantryHitThreshold = 5;
        attackerArtilleryHitThreshold = 4;
        attackerArmorHitThreshold = 4;
        defenderSquadChanges.Clear();
        attackerSquadChanges.Clear();
        bool onRidge = false;
        bool onRiver = false;
        bool inForest = false;
        bool inTown = false;
        bool inCity = false;
        bool inVillage = false;
        bool inFog = false;
        // Counts attacking cards per division; division 0 is skipped when bonuses are granted
        // below.
        Dictionary<int, int> attackerDivisionCounts = new Dictionary<int, int>();
        if (attackerCards != null)
        {
            foreach (Card attackerCard in attackerCards)
            {
                if (attackerDivisionCounts.ContainsKey(attackerCard.data.division))
                {
                    attackerDivisionCounts[attackerCard.data.division]++;
                    continue;
                }
                attackerDivisionCounts.Add(attackerCard.data.division, 1);
            }
        }
        // Each division with three or more attacking cards adds its own +1 and its own message, so
        // two such divisions give +2 to total armor and infantry.
        foreach (KeyValuePair<int, int> divisionCount in attackerDivisionCounts)
        {
            if (divisionCount.Key != 0 && divisionCount.Value >= 3)
            {
                attackerSquadArmorChange++;
                attackerSquadInfantryChange++;
                attackerSquadChanges.Add("Divisional integrity (3+ of the same attacking division)\n+1 Total armor and infantry if at least one already present");
            }
        }
        defenderAbsorbTerritory = TerritoryType.NONE;
        Dictionary<int, int> defenderDivisionCounts = new Dictionary<int, int>();
        // A single pass counts defending divisions and records which terrain types appear among
        // the defending cards.
        foreach (Card defenderCard in defenderCards)
        {
            if (defenderDivisionCounts.ContainsKey(defenderCard.data.division))
            {
                defenderDivisionCounts[defenderCard.data.division]++;
            }
            else
            {
                defenderDivisionCounts.Add(defenderCard.data.division, 1);
            }
            switch (defenderCard.terrainType)
            {
                case TerritoryType.NONE:
                    break;
                case TerritoryType.RIVER:
                    // River terrain only counts when ContainsOurRiver returns false for the
                    // defending grid.
                    if (!defendingGrid.ContainsOurRiver())
                    {
                        onRiver = true;
                    }
                    break;
                case TerritoryType.FOREST:
                    inForest = true;
                    break;
                case TerritoryType.RIDGE:
                    onRidge = true;
                    break;
                case TerritoryType.CITY:
                    inCity = true;
                    defenderAbsorbTerritory = TerritoryType.CITY;
                    break;
                case TerritoryType.TOWN:
                    inTown = true;
                    defenderAbsorbTerritory = TerritoryType.TOWN;
                    break;
                case TerritoryType.VILLAGE:
                    inVillage = true;
                    defenderAbsorbTerritory = TerritoryType.VILLAGE;
                    break;
            }
        }
        // The fog result is kept in inFog because the city rule further down depends on it.
        inFog = weatherManager.FogAtLocation(defendingGrid);
        if (inFog)
        {
            defenderUnitArmorChange--;
            defenderSquadChanges.Add("Heavy Fog\nEach units armor -1\nNegates first hit bonus for cities");
        }
        // Defenders need only two cards of a nonzero division for the same +1, and each qualifying
        // division stacks.
        foreach (KeyValuePair<int, int> divisionCount in defenderDivisionCounts)
        {
            if (divisionCount.Key != 0 && divisionCount.Value >= 2)
            {
                defenderSquadArmorChange++;
                defenderSquadInfantryChange++;
                defenderSquadChanges.Add("Divisional integrity (2+ of the same defending division)\n+1 Total armor and infantry if at least one already present");
            }
        }
        if (onRidge)
        {
            // Ridge doubles the defender's total armor; combined with fog and forest the per-unit
            // armor changes still apply first through the Unit fields.
            defenderSquadArmorMultiplier *= 2f;
            defenderSquadChanges.Add("Total armor doubled when on ridge");
        }
        if (inForest)
        {
            defenderUnitArmorChange++;
            defenderSquadChanges.Add("Each units armor +1 when on forest");
        }
        if (inForest)
        {
            // Forest halves the attacking side's total armor; with a ridge as well the multiplier
            // ends at 0.25.
            attackerSquadArmorMultiplier /= 2f;
            attackerSquadChanges.Add("Total armor halved attacking units in forest");
            // When the attacking side is not allied, forest raises the defender's artillery
            // threshold from 4 to 5, cutting its hit chance from 1/3 to 1/6.
            if (!isAttackerAllied)
            {
                defenderArtilleryHitThreshold = 5;
            }
        }
        // The description is chosen from the threshold after the forest step, so this check has to
        // stay after it.
        if (defenderArtilleryHitThreshold == 4)
        {
            defenderSquadChanges.Add("Artillery hit chance 1/3rd\nArmor hit chance 1/3rd\nInfantry hit chance 1/6th\n");
        }
        else
        {
            defenderSquadChanges.Add("German artillery hit chance 1/6th attacking units in forestAmerican artillery hit chance 1/3rd\nArmor hit chance 1/3rd\nInfantry hit chance 1/6th\n");
        }
        // Infantry totals against a counted river are halved, for example 5 becomes floor(2.5) =
        // 2.
        if (onRiver)
        {
            attackerSquadInfantryMultiplier /= 2f;
            attackerSquadChanges.Add("Total infantry halved against units on river");
        }
        if (onRidge)
        {
            // Ridge lowers each attacking unit's artillery by 1 before the total is formed, and
            // also halves total armor.
            attackerUnitArtilleryChange--;
            attackerSquadChanges.Add("Each units artillery -1 attacking units on ridge");
            attackerSquadArmorMultiplier /= 2f;
            attackerSquadChanges.Add("Total armor is halved attacking units on ridge");
        }
        if (inTown)
        {
            defenderAbsorbsFirstHit = true;
            defenderSquadChanges.Add("Town absorbs first hit");
        }
        if (inCity)
        {
            // Fog removes only the city's first-hit absorb; the third and fifth remain. A town or
            // village in the same grid can still set the first-hit flag.
            if (!inFog)
            {
                defenderSquadChanges.Add("City absorbs 1st, 3rd and 5th hit");
                defenderAbsorbsFirstHit = true;
            }
            else
            {
                defenderSquadChanges.Add("City absorbs 3rd and 5th hit, 1st negated due to heavy fog");
            }
            defenderAbsorbsThirdHit = true;
            defenderAbsorbsFifthHit = true;
        }
        if (inVillage)
        {
            defenderSquadChanges.Add("Village absorbs 1st and 3rd hit");
            defenderAbsorbsFirstHit = true;
            defenderAbsorbsThirdHit = true;
        }
        // On the first turn the allied side's total artillery multiplier becomes 0: the attacking
        // side's when it is allied, otherwise the defending side's.
        if (gamePhaseManager.isFirstTurn)
        {
            if (isAttackerAllied)
            {
                attackerSquadArtilleryMultiplier = 0f;
            }
            else
            {
                defenderSquadArtilleryMultiplier = 0f;
            }
        }
    }
}
