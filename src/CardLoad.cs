/*
 * Loads the card definitions at startup. Start sets three resource names, then reads the unit,
 * event and terrain cards in that order. Each is a text resource that XmlSerializer parses into a
 * list field of CardData, EventCardData or TerrainCardData. In CardData, fields tagged with
 * XmlAttribute come from attributes of each card element, and the other public fields come from
 * child elements. A failure in any load is logged rather than thrown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System;
public partial class CardData
{
/// <summary>
/// Each tagged stat is read from the card element's attribute of that name; an attribute missing
/// from the XML leaves the constructor's value in place.
/// </summary>
[System.Xml.Serialization.XmlAttribute("moves")]
    public int moves;
[System.Xml.Serialization.XmlAttribute("movesOptional")]
public int movesOptional;
[System.Xml.Serialization.XmlAttribute("combat")]
public int combat;
[System.Xml.Serialization.XmlAttribute("range")]
public int range;
[System.Xml.Serialization.XmlAttribute("corp")]
public int corp;
[System.Xml.Serialization.XmlAttribute("army")]
public int army;
[System.Xml.Serialization.XmlAttribute("reserve")]
public int reserve;
[System.Xml.Serialization.XmlAttribute("supply")]
public int supply;
[System.Xml.Serialization.XmlAttribute("recon")]
    public bool recon;
[System.Xml.Serialization.XmlAttribute("spearheadPointCost")]
public int spearheadPointCost;
/// <summary>
/// Starts empty rather than null, so a card without this element still holds an empty string.
/// </summary>
public string alliedMovementModifier = string.Empty;
public bool bridgeReady;
public bool axisParatrooper;
public bool ability;
public bool attachment;
public bool terrainChangeable;
public bool onlyChangeEvenTernoin;
public bool axisPreparation;
public bool axisEntrenchment;
public bool starsAndStripes;
public bool skorzenyTeam;
public bool noSSDefense;
public bool noSSOffense;
/// <summary>
/// XmlSerializer runs this parameterless constructor on each card before filling in what the XML
/// holds, so every stat zeroed here, cohesion and mechanized included, is the default for a card
/// that omits it.
/// </summary>
public CardData()
{
moves = 0;
movesOptional = 0;
cohesion = 0;
combat = 0;
range = 0;
corp = 0;
army = 0;
reserve = 0;
supply = 0;
spearheadPointCost = 0;
bridgeReady = false;
axisParatrooper = false;
mechanized = false;
ability = false;
attachment = false;
terrainChangeable = false;
onlyChangeEvenTernoin = false;
axisPreparation = false;
axisEntrenchment = false;
starsAndStripes = false;
skorzenyTeam = false;
noSSDefense = false;
noSSOffense = false;
}
}
public partial class EventCardData
{
public string side;
public int order;
public int amount;
public EventCardData()
{
}
}
public partial class TerrainCardData
{
public int movementCost;
public int airSupplyRange;
public int reserveRange;
public int supplyRange;
}
public class CardLoad: MonoBehaviour {
	private Rect _Save;
	private Rect _Load;
	private Rect _SaveMSG;
	private Rect _LoadMSG;
	private bool _ShouldSave;
	private bool _ShouldLoad;
	private bool _SwitchSave;
	private bool _SwitchLoad;
	private string _FileName;
private string _EventFileName;
private string _TerrainFileName;
	private Vector3 VPosition;
	
	
	
	
public List<CardData> cardList;
public List<TerrainCardData> terrainList;
public List<EventCardData> eventList;
/// <summary>
/// The names must be set before TempLoad, because each loader passes its name to Resources.Load.
/// </summary>
void Start()
{
_FileName = "Cards";
_TerrainFileName = "CardsTerrain";
_EventFileName = "CardsEvent";
TempLoad();
}
void TempLoad()
{
// One try covers all three loads, so an exception in the unit load skips the event and terrain
// loads, and those lists keep their previous value; the error is only logged.
try
{
LoadUnitXML();
LoadEventXML();
		LoadTerrainXML();
    }
    catch (System.Exception e)
    {
UnityEngine.Debug.LogError(e.ToString());
}
}

private  string UTF8ByteArrayToString(byte[] characters) {

		System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
        string constructedString = encoding.GetString(characters);
        return (constructedString);
    }

private byte[] StringToUTF8ByteArray(string pXmlString) {
        System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
        byte[] byteArray = encoding.GetBytes(pXmlString);
        return byteArray;
    }

/// <summary>
/// Encodes the XML text as UTF-8 bytes and feeds them to a serializer built for the requested type;
/// for a List type the root element must be the serializer's default list root, such as
/// ArrayOfCardData for List&lt;CardData&gt;.
/// </summary>
private object DeserializeObject(string pXmlizedString, System.Type type) {
        System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(type);
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(StringToUTF8ByteArray(pXmlizedString));
        return xs.Deserialize(memoryStream);
    }



private void LoadUnitXML()
{
UnityEngine.Object loadedObject = Resources.Load(_FileName);
// The asset's ToString text is used as the XML; a missing or empty resource leaves cardList as it
// was and raises no error.
if (loadedObject != null && loadedObject.ToString() != string.Empty)
            cardList = (List<CardData>)DeserializeObject(loadedObject.ToString(), typeof(List<CardData>));
        else
{
}
}
private void LoadEventXML()
{
UnityEngine.Object loadedObject = Resources.Load(_EventFileName);
if (loadedObject != null && loadedObject.ToString() != string.Empty)
            eventList = (List<EventCardData>)DeserializeObject(loadedObject.ToString(), typeof(List<EventCardData>));
        else
{

}
}
private void LoadTerrainXML()
{
    UnityEngine.Object loadedObject = Resources.Load(_TerrainFileName);
    if (loadedObject != null && loadedObject.ToString() != string.Empty)
                terrainList = (List<TerrainCardData>)DeserializeObject(loadedObject.ToString(), typeof(List<TerrainCardData>));
            else
    {
    
    }
    }
}
