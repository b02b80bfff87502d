/*
 * Acts as one unit slot in the attack setup view. It shows an attacking card's type icon, side
 * background and division, or else a blank, valid, invalid or hidden slot. Every public setter
 * runs Init lazily first, so it works even when called before Start; Init finds the
 * AttackSetupManager and leaves the slot blank and valid. Pressing a filled slot removes its card
 * from the attack setup and unselects the card. SetBlank disables the collider, so an empty slot
 * takes no presses until SetCard enables it again.
 */
using UnityEngine;

public class SmallPlacementIndicator : MonoBehaviour {
	public UISprite germanMechIndicator;
	public UISprite americanMechIndicator;
	public UISprite legIndicator;
	
	public UISprite background;
	public UISprite placementBackground;
	
	public DivisionDisplay divisionDisplay;
		
	Card selectedCard;
	
	AttackSetupManager attackSetupManager;
	
	/// <summary>
	/// Guards Init so it runs once, whether from Start or from the first setter call.
	/// </summary>
	bool init = false;
	
	void Start () {
		if(!init)
			Init();
	}
	
	void Init()
	{
		attackSetupManager = Object.FindObjectOfType<AttackSetupManager>();
		init = true;
		SetBlank();
		SetValid();
	}
	
	void OnPress(bool isDown)
	{
		// Only the press-down edge acts, and only when a manager was found and a card is held.
		if(isDown && attackSetupManager != null)
		{
			if(selectedCard!=null)
			{
				attackSetupManager.RemoveSetupAttacker(selectedCard);
				selectedCard.Unselect();
			}
		}
	}
	
	public void SetCard(Card attacker)
	{
		if(!init)
			Init();
		selectedCard = attacker;
		if(attacker!=null)
		{
			// Mechanised units show their side's vehicle icon and other units the leg icon; all
			// three icons are set on each call so none stays on from a previous card.
			if(attacker.data.mechanized)
			{
				germanMechIndicator.enabled = false;
				americanMechIndicator.enabled = false;
				if(attacker.data.isAllied)
					americanMechIndicator.enabled = true;
				else
					germanMechIndicator.enabled = true;

				legIndicator.enabled = false;
			}
			else
			{
				legIndicator.enabled = true;
				germanMechIndicator.enabled = false;
				americanMechIndicator.enabled = false;
			}
		}
		// Side picks both the division display flag and the background sprite name.
		if(attacker.data.isAllied)
		{
			divisionDisplay.ShowDivision(true, attacker.data.division);
			background.spriteName = "HUD_icon_unit_USA";
		}
		else
		{
			divisionDisplay.ShowDivision(false, attacker.data.division);
			background.spriteName = "HUD_icon_unit_Germany";
		}
		
		background.gameObject.SetActive(true);
		
		// Re-enables the collider that SetBlank turned off, making the filled slot pressable.
		GetComponent<Collider>().enabled = true;
	}
	
	public void SetBlank()
	{
		if(!init)
			Init();
		legIndicator.enabled = false;
		germanMechIndicator.enabled = false;
		americanMechIndicator.enabled = false;
		
		background.gameObject.SetActive(false);
		GetComponent<Collider>().enabled = false;
	}
	
	public void SetValid()
	{
		if(!init)
			Init();
		placementBackground.enabled = true;
		placementBackground.spriteName = "HUD_component_combat_unitslot";
	}
	
	public void SetInvalid()
	{
		if(!init)
			Init();
		// Clears the unit icons and background first, then shows the invalid slot sprite;
		// SetHidden does the same but turns the slot background off.
		SetBlank();
		placementBackground.enabled = true;
		placementBackground.spriteName = "HUD_component_combat_unitslotinvalid";
	}
	public void SetHidden()
	{
		if(!init)
			Init();
		SetBlank();
		placementBackground.enabled = false;
	}
}
