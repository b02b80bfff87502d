using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

/// <summary>
/// A stack of stat changes applied to a card; it is serialised as XML, except for the live object
/// references.
/// </summary>
public class Stat_Modifier{
	public int infantryChange;
	public int armorChange;
	public int artilleryChange;
	public int cohesionChange;		   
	/// <summary>
	/// Multipliers default to 1 so a new modifier leaves stats as they are.
	/// </summary>
	public int infantryMultiplier = 1;
	public int armorMultiplier = 1;
	public int artilleryMultiplier = 1;
	public int cohesionMultiplier = 1;
	public bool reduceToZero = true;
							
	public bool ignoreCohesionFailOnSix = false; // Used by Ambush! event, when rolled on defence, it allows the defender to pass cohesion on a 6.
				
	public string name;
	
	public bool MOD_CANT_MOVE = false;
	public bool MOD_CANT_ATTACK = false;
	public bool MOD_CHANGE_MECH_TO_LEG = false;
	public bool MOD_MOVE_TO_TOWNS_AND_CITIES_ONLY;
	public bool ignoreFuelShortage;
	public bool negateFamousGeneral;
	
	[XmlIgnore]
	public System.Collections.Generic.List<Card> attachedCards;
	
	public string sourceCardID;	// The source card is found by its ID alone to allow for save on Hot Seat games.
	
	[XmlIgnore]
	public EventCardData sourceEventData;

	[XmlIgnore]
	private Card cachedSourceCard;

	public Stat_Modifier(){
		attachedCards = new List<Card>();
	}

	/// <summary>
	/// Looks the card up by sourceCardID on first use and keeps it. An empty ID gives null, and a
	/// failed lookup is tried again next time.
	/// </summary>
	public Card sourceCard{
		get{
			if (cachedSourceCard != null){
				return cachedSourceCard;
			}
			if (string.IsNullOrEmpty (sourceCardID)){
				return null;
			}

			GameGridManager gameGridManager = UnityEngine.Object.FindObjectOfType<GameGridManager>();
			cachedSourceCard = gameGridManager.FindCardWithID(sourceCardID);
			return cachedSourceCard;
		}
	}

	/// <summary>
	/// Detach this modifier from all cards attached.
	/// </summary>
	/// <param name="destroyIfZero">If set to <c>true</c> then the modifier is destroyed if the attached card has no other attachments.</param>
	public void DetachFromAllCards( bool destroyIfZero = true){
		// Walks backwards because DestroyAttachedEvent may remove this card from attachedCards.
		for( int i=attachedCards.Count-1; i>=0; i--){
			Card card = attachedCards[i];
			
			card.DestroyAttachedEvent(this, destroyIfZero);
			
			card.RefreshStats();
		}
		// Cleared at the end so any entries left behind are dropped.
		attachedCards.Clear();

	}
}
