/*
 * Holds the per-card state that changes during play, such as moves and attacks this turn, hits,
 * supply and event targets, in a serializable class that Unity can store with a component.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CardState  {

public int eventSelectedDivision;
public bool statNegateFamousGeneral;
public bool statIgnoreFuelShortage;
public int movesThisTurn;
public bool movedThisTurn;
public bool attackedThisTurn;
public bool cohesionFailed;
public bool attackedBySSUnitLastTurn;
public bool hitFromArtilleryAttack;
public bool outOfSupply;
public bool inSixth;
/// <summary>
/// ID strings start empty rather than null, so a card with no selection holds an empty string.
/// </summary>
public string eventGridSelectionID = string.Empty;
    public string eventAdjacentGridSelectionID = string.Empty;
public int occupiedModifiers;
public int bonusCohesion;
public List<string> statSourceIDS = new List<string>();
public int hits;
    public string initialEntryPointID = string.Empty;
    public TerrainModifier.TerritoryType terrainType;
    public GamePhaseManager.GamePhase disposalPhase;
    public string eventPlayedOnSingleTargetID = string.Empty;
    public string skorzenyTeamsTargetID = string.Empty;
}
