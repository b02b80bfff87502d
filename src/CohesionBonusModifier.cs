/*
 * Gives a one-point cohesion bonus to a limited number of cards on one terrain type.
 * LoadCoheshionBonuses sets the type, the count and whether mechanized cards are excluded; each
 * AddBonus call that grants the bonus spends one slot.
 */
using UnityEngine;

public class CohesionBonusModifier : MonoBehaviour
{
    public int numberOfUnits;
    public TerrainModifier.TerritoryType territoryType;
    public bool legOnly = true;

    public void LoadCoheshionBonuses(TerrainModifier.TerritoryType type)
    {
        territoryType = type;
        if (type == TerrainModifier.TerritoryType.CITY || type == TerrainModifier.TerritoryType.VILLAGE)
        {
            numberOfUnits = 2;
            legOnly = false;
        }
        else if (type == TerrainModifier.TerritoryType.TOWN)
        {
            numberOfUnits = 1;
            legOnly = true;
        }
        else if (type == TerrainModifier.TerritoryType.RIDGE)
        {
            numberOfUnits = 1;
            legOnly = false;
        }
    }

    public void AddBonus(Card card)
    {
        if (numberOfUnits > 0 && card.terrainType == territoryType)
        {
            // The test reduces to "not mechanized, or not leg-only". For TOWN, a mechanized card
            // is skipped without using the slot, and the first other card gets bonusCohesion 1 and
            // leaves no slots.
            if (!card.data.mechanized || (card.data.mechanized && (!legOnly)))
            {
                card.bonusCohesion = 1;
                numberOfUnits--;
            }
        }
    }
}
