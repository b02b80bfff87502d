/*
 * Holds one terrain card's data and serialises it by hand through ISerializable. GetObjectData
 * writes named fields and the deserialisation constructor reads them back. Only name, side, north
 * flag, entry point, bridge, start flag and terrain type are written, so id and photoID come back
 * null. Entry point coordinates are stored as 16-bit integers, so any fractional part is dropped.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization;

[Serializable]
public partial class TerrainCardData : ISerializable
{
	public string name;
	public string id;
	public string photoID;
	
	public TerrainModifier.TerritoryType terrainType;
	
	public bool isBridged;
	public bool isAllied;
	public bool isNorth;
	public bool isStart;
	
	public Vector2 entryPoint;
	
    //Deserialization constructor. 
    public TerrainCardData(SerializationInfo info, StreamingContext ctxt)
    { 
		name = (string)info.GetString("name");
		isAllied = (bool)info.GetBoolean("isAllied");
		isNorth = (bool)info.GetBoolean("isNorth"); 
		// Reads back the two Int16 coordinates written by GetObjectData; an entry point of (3, 5)
		// round-trips unchanged.
		entryPoint = new Vector2( (int)info.GetInt16("entryPointX"), (int)info.GetInt16("entryPointY") ); 
		isBridged = (bool)info.GetBoolean("isBridged"); 	
		isStart = (bool)info.GetBoolean("isStart"); 
		terrainType = (TerrainModifier.TerritoryType) info.GetValue("terrainType", typeof(TerrainModifier.TerritoryType));
    }

    //Custom Serialization operation
    public void GetObjectData ( SerializationInfo info, StreamingContext ctxt )
    {
		info.AddValue( "name", name ); 
		info.AddValue( "isAllied", isAllied ); 
		info.AddValue( "isNorth", isNorth ); 
		info.AddValue( "entryPointX", (Int16) entryPoint.x); 
		info.AddValue( "entryPointY", (Int16) entryPoint.y); 
		info.AddValue( "isBridged", isBridged); 		
		info.AddValue( "terrainType", terrainType); 		
		info.AddValue( "isStart", isStart); 		
    }    
	
	/// <summary>
	/// Parameterless constructor for building cards in code; all fields keep their defaults.
	/// </summary>
	public TerrainCardData(){}
	
}
