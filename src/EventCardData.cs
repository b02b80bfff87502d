/*
 * Serializable record for one event card. It holds text and art identifiers, the isAllied and
 * isNorth flags, the game phases in which the card may be played and disposed of, the kind of
 * target it plays on, a stat modifier, and precondition strings.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public partial class EventCardData {
	public enum PlayOn {Unit, Area, Bridge, Full_Map, Division, All_Units, Various, River, Two_Areas, Attackers, Defenders, FamousGeneral, Formation};
	public string id;
	public string photoID;
	public string icon;
	public string name;
	public string summary;
	public string effectSummary;
	public bool isAllied;
	public bool isNorth;
	public GamePhaseManager.GamePhase allowedPhase;
	public string disposal;//card to be discarded, destroyed, kept on table. effects etc
	public string placementPrompt;
	public GamePhaseManager.GamePhase disposalPhase;
	public PlayOn playOn;
	public Stat_Modifier statModifierToPlay;
	/// <summary>
	/// New instances start with an empty list rather than null.
	/// </summary>
	public List<string> preconditions = new List<string>();
}
