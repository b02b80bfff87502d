/*
 * Holds one card's serialized data: identity, cohesion, three entry points, infantry, armor and
 * artillery values, and side and rule flags. CardDefines keeps shared slide-back timing and
 * display scales.
 */
using UnityEngine;

[System.Serializable]
public partial class CardData
{
	public string name;
	public int division;
	public string id;
	public string photoID;
	public int cohesion;
	
	public Vector2 entryPoint;
	public Vector2 entryPoint2;
	public Vector2 entryPoint3;
	
	public int infantry;
	public int armor;
	public int artillery; 
	
	public bool mechanized;
	public bool isInfantry; 
	public bool isAllied;
	public bool isNorth;
	public bool isSS;
	public bool isStart;
	public bool reinforceOnly;
	public bool isArtilleryUnit;
	public bool mayNotCounterbattery;
	public bool mechOnTurnOfEntry;
}

public static class CardDefines
{
	public const float 	timeToSlideBack = 0.15f;
	
	public static Vector3 smallScale = Vector3.one;
	/// <summary>
	/// The full scale is four times the small scale on every axis, and the large position is the
	/// world origin.
	/// </summary>
	public static Vector3 fullScale = Vector3.one * 4.0f;
	public static Vector3 largePosition = Vector3.zero;
}
