/*
 * Drives the card list panel that shows either a side's hand or the contents of a board grid.
 * Start hooks NextPhase into the phase manager, so every phase change reselects a hand and hides
 * the list. SelectGrid rebuilds the context header, the unit count, the terrain and population
 * icons and the encircled marker from the grid's cards. It also records the terrain and population
 * cards that ShowTerrainCard and ShowPopulationCard later enlarge. Event indicators are kept per
 * grid and only the selected grid's are shown. CustomListSort sets the row order of the list
 * table, and the cohesion choice callbacks write the chosen units back and redraw the grid.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardListManager : MonoBehaviour 
{
	public Nuts_GridHand 		alliedHand; 
	public Nuts_GridHand		axisHand;
	
	private GameObject 			selectedGrid;
	private DeckManagers 		deckManagers;
	private GamePhaseManager 	gamePhaseManager;
	
	public GameObject 			listParent;
	public UITable				listTable;
	
	public UISprite				eventLightSprite;
	public UISprite 			unitLightSprite;
	public UISprite 			contextSprite;
	public UILabel				contextGridLabel;
	public UILabel				contextInfo;
	public UISprite				contextSphere;
	
	public UISprite 			forestIcon;
	public UISprite 			ridgeIcon;
	public UISprite 			riverIcon;
	public UISprite 			cityIcon;
	public UISprite			 	townIcon;
	public UISprite 			twinIcon;

	public UILabel				populationLabel;
	public UILabel				terrainLabel;
	public UISprite 			terrainBarTop;
	public UISprite				terrainBarBottom;
	public UISprite				townTopIcon;
	public UISprite				cityTopIcon;
	public UISprite				twinTopIcon;
	public UISprite				encircledTopIcon;
	public GameObject			populationCollider;
	public GameObject			cohesionChoiceButton;
	public GameObject			eventPrefab;
	
 	public TerrainCardData 		gridTerrainCard;
	public TerrainCardData 		gridPopulationCard;
	
	/// <summary>
	/// Event indicator rows for each grid position, filled by AddGridEventIndicator and shown or
	/// hidden together by ToggleGridEventIndicators.
	/// </summary>
	private Dictionary<Nuts_GridPosition, List<GameObject>> events = new Dictionary<Nuts_GridPosition, List<GameObject>>();
	
	// Use this for initialization
	void Start () 
	{
		deckManagers = FindObjectOfType<DeckManagers>();
		gamePhaseManager = FindObjectOfType<GamePhaseManager>();
		// NextPhase runs on every phase start, and OnDestroy removes this handler so the phase
		// manager keeps no reference to a destroyed panel.
		gamePhaseManager.nextPhaseStartNotifier += NextPhase;
			
		HideAllCards();

		if(listTable != null)
		{
			// The list table orders its children with CustomListSort instead of its default order.
			listTable.onCustomSort = CustomListSort;
		}
	}

	void OnDestroy ()
	{
		if(gamePhaseManager != null)
		{
			gamePhaseManager.nextPhaseStartNotifier -= NextPhase;
		}
	}

	/// <summary>
	/// The reset flag is ignored, so every phase start picks the hand for the side given by
	/// AI.isAllied and then hides everything, including that hand's cards.
	/// </summary>
	private void NextPhase (bool reset)
	{
		SelectSide();
		HideAllCards();
	}

	/// <summary>
	/// When AI.isAllied is true the Axis hand is selected and the deck managers switch to German;
	/// otherwise the Allied hand is selected and they switch to US.
	/// </summary>
	private void SelectSide ()
	{
		if(AI.isAllied == true)
		{
			SelectAxisHand();
		}
		else
		{
			SelectAlliedHand();
		}
	}

	/// <summary>
	/// The grid selection is cleared first, so the hand replaces any selected board grid. The
	/// header then shows the German sphere, and every terrain and population element, the
	/// population collider and the cohesion button are turned off.
	/// </summary>
	private void SelectAxisHand ()
	{
		gamePhaseManager.UnselectCurrentGrid(); 
		selectedGrid = axisHand.gameObject;
		deckManagers.PlayAsGerman();
		
		contextSprite.enabled = true;
		contextGridLabel.enabled = true;
		contextInfo.enabled = true;
		contextSphere.enabled = true;
		
		contextGridLabel.text = "Hand";
		contextInfo.text = "Units";
		contextSphere.spriteName = "HUD_component_sphere_germany";
		
		forestIcon.enabled = false;
		ridgeIcon.enabled = false;
		riverIcon.enabled = false;
		cityIcon.enabled = false;
		townIcon.enabled = false;
		twinIcon.enabled = false;
		populationLabel.enabled = false;
		terrainLabel.enabled = false;
		terrainBarBottom.enabled = false;
		cityTopIcon.enabled = false;
		townTopIcon.enabled = false;
		twinTopIcon.enabled = false;
		encircledTopIcon.enabled = false;
		terrainBarTop.gameObject.SetActive(false);
		
		populationCollider.SetActive(false);
		cohesionChoiceButton.SetActive(false);
	}

	/// <summary>
	/// Same steps as SelectAxisHand, but with the Allied hand, the US deck and the USA sphere.
	/// </summary>
	private void SelectAlliedHand ()
	{
		gamePhaseManager.UnselectCurrentGrid();		
		selectedGrid = alliedHand.gameObject;
		deckManagers.PlayAsUS();
		contextSprite.enabled = true;
		contextGridLabel.enabled = true;
		contextInfo.enabled = true;
		contextSphere.enabled = true;
		
		contextGridLabel.text = "Hand";
		contextInfo.text = "Units";
		contextSphere.spriteName = "HUD_component_sphere_usa";
		
		forestIcon.enabled = false;
		ridgeIcon.enabled = false;
		riverIcon.enabled = false;
		cityIcon.enabled = false;
		townIcon.enabled = false;
		twinIcon.enabled = false;
		
		cityTopIcon.enabled = false;
		townTopIcon.enabled = false;
		twinTopIcon.enabled = false;
		encircledTopIcon.enabled = false;
		
		populationLabel.enabled = false;
		terrainLabel.enabled = false;
		terrainBarBottom.enabled = false;
		terrainBarTop.gameObject.SetActive(false);
		
		populationCollider.SetActive(false);
		cohesionChoiceButton.SetActive(false);
	}

	/// <summary>
	/// Shows a board grid's contents in the list: its units, its event indicators, its terrain and
	/// population icons and its encircled state. Called from outside and again after a cohesion
	/// choice to redraw the grid.
	/// </summary>
	public void SelectGrid (GameObject grid)
	{
		
		// Selection is ignored when AI.isAllied is true during any of the three AMERICAN phases
		// listed, or false during the three GERMAN ones.
		if( (AI.isAllied && (gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT || gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT )) ||
			(!AI.isAllied && (gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT || gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT || gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT) ))
		{
			return;
		}
			
		selectedGrid = grid;
		ShowUnitCards();
		
		// Both cards are cleared so that ShowTerrainCard and ShowPopulationCard do nothing unless
		// the loop below finds such a card on this grid.
		gridPopulationCard = null;
		gridTerrainCard = null;
		
		unitLightSprite.enabled = false;
		eventLightSprite.enabled = false;
		
		contextSprite.enabled = true;
		contextGridLabel.enabled = true;
		contextInfo.enabled = true;
		contextSphere.enabled = false;
		
		contextGridLabel.text = grid.gameObject.name;
		
		Nuts_GridPosition selectedNutsGridPosition = selectedGrid.GetComponent<Nuts_GridPosition>();
		
		ToggleGridEventIndicators(selectedNutsGridPosition);
		
		// The count label uses the singular only for exactly one unit, for example "1 UNIT", "0
		// UNITS" or "3 UNITS". It is left unchanged when FindAll returns null.
		List<object> units = selectedNutsGridPosition.FindAll(Nuts_GridPosition.FindUnits);
		if(units != null)
		{
			if(units.Count == 0)
			{
				contextInfo.text = "0 UNITS";
			}
			else if(units.Count == 1)
			{
				contextInfo.text = "1 UNIT";
			}
			else
			{
				contextInfo.text = units.Count + " UNITS";
			}
		}

		// Only when the phase's underlying enum value is 0, dragging is switched on for the units
		// of the side opposite to AI.isAllied: Axis units when it is true, Allied units when it is
		// false.
		if((int)gamePhaseManager.phase == 0 && units != null)
		{
			List<object> unitCards = null;
			if(AI.isAllied)
			{
				unitCards = units.FindAll(Nuts_GridPosition.FindAxis);
				
			}
			else
			{
				unitCards = units.FindAll(Nuts_GridPosition.FindAllied);
			}
			
			if(unitCards != null)
			{
				foreach(Card unitCard in unitCards)
				{
					unitCard.dragScript.enabled = true;
				}
			}
		}
		
		// Every terrain and population element is turned off and both labels emptied before the
		// loop, so none of the previous grid's state is left behind.
		forestIcon.enabled = false;
		ridgeIcon.enabled = false;
		riverIcon.enabled = false;
		cityIcon.enabled = false;
		townIcon.enabled = false;
		twinIcon.enabled = false;
		
		cityTopIcon.enabled = false;
		townTopIcon.enabled = false;
		twinTopIcon.enabled = false;
		encircledTopIcon.enabled = false;
		
		populationLabel.enabled = false;
		terrainLabel.enabled = false;
		
		populationLabel.text = string.Empty;
		terrainLabel.text = string.Empty;
		terrainBarBottom.enabled = false;
		terrainBarTop.gameObject.SetActive(false);
		
		populationCollider.SetActive(false);
		cohesionChoiceButton.SetActive(false);
		
		// If a grid holds more than one card of a kind, the last one in the list sets the label
		// and the recorded card.
		List<object> terrainCards = selectedNutsGridPosition.FindAll(Nuts_GridPosition.FindTerrain);
		
		if(terrainCards != null && terrainCards.Count > 0)
		{
			int townCount = 0;
			foreach(TerrainCardData terrainCard in terrainCards)
			{
				switch(terrainCard.terrainType)
				{
					case TerrainModifier.TerritoryType.RIVER:
						gridTerrainCard = terrainCard;
						riverIcon.enabled = true;
						terrainLabel.enabled = true;
						terrainLabel.text = terrainCard.name;
						break;
					case TerrainModifier.TerritoryType.FOREST:
						gridTerrainCard = terrainCard;
						forestIcon.enabled = true;
						terrainLabel.enabled = true;
						terrainLabel.text = terrainCard.name;
						break;
					case TerrainModifier.TerritoryType.RIDGE:
						gridTerrainCard = terrainCard;
						ridgeIcon.enabled = true;
						terrainLabel.enabled = true;
						terrainLabel.text = terrainCard.name;
						break;
					case TerrainModifier.TerritoryType.CITY:
						gridPopulationCard = terrainCard;
						cityIcon.enabled = true;
						populationLabel.enabled = true;
						populationLabel.text = terrainCard.name;
						cityTopIcon.enabled = true;
						terrainBarBottom.enabled = true;
						terrainBarTop.gameObject.SetActive(true);
						
						// A city shows the cohesion button only with more than two possible
						// choices; a single town needs more than one.
						if(selectedNutsGridPosition.possibleCohesionChoices.Count > 2)
						{
							cohesionChoiceButton.SetActive(true);
						}
						break;
					case TerrainModifier.TerritoryType.TOWN:
						// Only a TOWN card whose entryPoint is exactly (4, 2) increments the
						// counter. The first such card gives a count of 1 and is shown as a normal
						// town; a second one makes it 2 and switches the display to the twin icon
						// and the fixed two-line label.
						if(terrainCard.entryPoint.x == 4.0f && terrainCard.entryPoint.y == 2.0f)
						{
							townCount++;
						}
						
						if(townCount < 2)
						{
							gridPopulationCard = terrainCard;
							townIcon.enabled = true;
							populationLabel.enabled = true;
							populationLabel.text = terrainCard.name;
							townTopIcon.enabled = true;
							terrainBarBottom.enabled = true;
							terrainBarTop.gameObject.SetActive(true);
							
							if(selectedNutsGridPosition.possibleCohesionChoices.Count > 1)
							{
								cohesionChoiceButton.SetActive(true);
							}
						}
						else
						{
							townIcon.enabled = false;
							twinIcon.enabled = true;
							populationLabel.enabled = true;
							// The twin branch does not set gridPopulationCard, so the card
							// recorded by an earlier town stays.
							populationLabel.text = "Malmédy\nTrois Ponts";
							townTopIcon.enabled = false;
							twinTopIcon.enabled = true;
							terrainBarBottom.enabled = true;
							terrainBarTop.gameObject.SetActive(true);
							
							if(selectedNutsGridPosition.possibleCohesionChoices.Count > 2)
							{
								cohesionChoiceButton.SetActive(true);
							}
						}
						break;
					case TerrainModifier.TerritoryType.VILLAGE:
						gridPopulationCard = terrainCard;
						twinIcon.enabled = true;
						populationLabel.enabled = true;
						populationLabel.text = terrainCard.name;
						twinTopIcon.enabled = true;
						terrainBarBottom.enabled = true;
						terrainBarTop.gameObject.SetActive(true);
						
						if(selectedNutsGridPosition.possibleCohesionChoices.Count > 2)
						{
							cohesionChoiceButton.SetActive(true);
						}
						break;
					default:
						break;
				}	
			}
		}
		
		// The encircled marker takes the grid's occupied circle color.
		if(selectedNutsGridPosition.encircledUnit == true)
		{
			encircledTopIcon.enabled = true;
			encircledTopIcon.color = selectedNutsGridPosition.occupiedCircleColor;
		}
		else
		{
			encircledTopIcon.enabled = false;
		}
	}

	public void ShowUnitHand ()
	{
		SelectSide();
		ShowUnitCards();
		unitLightSprite.enabled = true;
		eventLightSprite.enabled = false;
		
		contextSprite.enabled = true;
		contextGridLabel.enabled = true;
		contextInfo.enabled = true;
		contextSphere.enabled = true;
		
		contextGridLabel.text = "Hand";
		contextInfo.text = "Units";
	}

	public void ShowEventHand ()
	{
		SelectSide();
		ShowEventCards();
		unitLightSprite.enabled = false;
		eventLightSprite.enabled = true;
		
		contextSprite.enabled = true;
		contextGridLabel.enabled = true;
		contextInfo.enabled = true;
		contextSphere.enabled = true;
		
		contextGridLabel.text = "Hand";
		contextInfo.text = "Events";
	}

	/// <summary>
	/// Enlarges the terrain card recorded by the last SelectGrid; does nothing when that grid had
	/// none or no BigCardDisplay is found.
	/// </summary>
	public void ShowTerrainCard()
	{
		if(gridTerrainCard == null)
		{
			return;
		}
		
		BigCardDisplay bigCardDisplay = FindObjectOfType<BigCardDisplay>();
		if(bigCardDisplay != null)
		{
			bigCardDisplay.ShowCard(gridTerrainCard,true);
		}
	}

	public void ShowPopulationCard()
	{
		if(gridPopulationCard == null)
		{
			return;
		}
		
		BigCardDisplay bigCardDisplay = FindObjectOfType<BigCardDisplay>();
		if(bigCardDisplay != null)
		{
			bigCardDisplay.ShowCard(gridPopulationCard,true);
		}
	}

	public void HideCard ()
	{
		BigCardDisplay bigCardDisplay = FindObjectOfType<BigCardDisplay>();
		if(bigCardDisplay != null)
		{
			bigCardDisplay.HideCard();
		}
	}

	/// <summary>
	/// Resets the panel to empty: all header, terrain and population elements off, every Card under
	/// listParent deactivated and every event indicator hidden.
	/// </summary>
	private void HideAllCards ()
	{
		unitLightSprite.enabled = false;
		eventLightSprite.enabled = false;
		
		contextSprite.enabled = false;
		contextGridLabel.enabled = false;
		contextInfo.enabled = false;
		contextSphere.enabled = false;
		
		forestIcon.enabled = false;
		ridgeIcon.enabled = false;
		riverIcon.enabled = false;
		cityIcon.enabled = false;
		townIcon.enabled = false;
		twinIcon.enabled = false;
		populationLabel.enabled = false;
		terrainLabel.enabled = false;
		terrainBarBottom.enabled = false;
		terrainBarTop.gameObject.SetActive(false);
		populationCollider.SetActive(false);
		
		townTopIcon.enabled = false;
		twinTopIcon.enabled = false;
		cityTopIcon.enabled = false;
		encircledTopIcon.enabled = false;
		cohesionChoiceButton.SetActive(false);
		
		Card[] cards = listParent.GetComponentsInChildren<Card>();
		foreach(Card card in cards)
		{
			NGUITools.SetActive(card.gameObject,false);
		}
		
		ToggleGridEventIndicators(null);
	}
	
	/// <summary>
	/// The indicators of the given grid are shown and those of every other grid hidden, so passing
	/// null hides them all.
	/// </summary>
	private void ToggleGridEventIndicators(Nuts_GridPosition gridPosition)
	{
		foreach(KeyValuePair<Nuts_GridPosition, List<GameObject>> kvp in events)
		{
			if(kvp.Key == gridPosition)
			{
				foreach(GameObject eventObject in kvp.Value)
				{
					NGUITools.SetActive(eventObject,true);
				}
			}
			else
			{
				foreach(GameObject eventObject in kvp.Value)
				{
					NGUITools.SetActive(eventObject,false);
				}
			}
		}
	}

	/// <summary>
	/// The list is cleared first. Then the selected object shows its own units: a hand through
	/// Nuts_GridHand, otherwise a board grid through Nuts_GridPosition. A hand is checked first
	/// when both components are present.
	/// </summary>
	private void ShowUnitCards ()
	{
		if(selectedGrid != null)
		{
			Nuts_GridHand nutsGridHand = selectedGrid.GetComponent<Nuts_GridHand>();
			Nuts_GridPosition nutsGridPosition = selectedGrid.GetComponent<Nuts_GridPosition>();
			Card[] cards = listParent.GetComponentsInChildren<Card>();
			foreach(Card card in cards)
			{
				NGUITools.SetActive(card.gameObject,false);
			}
			
			ToggleGridEventIndicators(null);
			
			if(nutsGridHand != null)
			{
				nutsGridHand.ShowUnitCards();
			}
			else if(nutsGridPosition != null)
			{
				nutsGridPosition.ShowUnitCards();
			}
			
		}
	}

	/// <summary>
	/// Only a hand can show event cards; for a board grid the list is just cleared.
	/// </summary>
	private void ShowEventCards ()
	{
		if(selectedGrid != null)
		{
			Nuts_GridHand nutsGridHand = selectedGrid.GetComponent<Nuts_GridHand>();
			Card[] cards = listParent.GetComponentsInChildren<Card>();
			
			foreach(Card card in cards)
			{
				NGUITools.SetActive(card.gameObject,false);
			}
			
			ToggleGridEventIndicators(null);

			if(nutsGridHand != null)
			{
				nutsGridHand.ShowEventCards();
			}
		}
	}
	
	/// <summary>
	/// Comparer for the list table; a negative result places a before b. "Event At Grid" rows come
	/// first, then TerrainBarTop. Then come the combat setup ordering, TerrainBarBottom, and
	/// population cards versus other cards.
	/// </summary>
	static public int CustomListSort(Transform a, Transform b)
	{		
		if(a.name.StartsWith("Event At Grid"))
		{
			if(b.name.StartsWith("Event At Grid"))
			{
				return 0;
			}
			else
			{
				return -1;
			}
		}
		else if(b.name.StartsWith("Event At Grid"))
		{
			if(a.name.StartsWith("Event At Grid"))
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}
		else if(a.name == "TerrainBarTop")
		{
			if(b.name == "TerrainBarTop")
			{
				return 0;
			}
			else
			{
				return -1;
			}
		}
		else if(b.name == "TerrainBarTop")
		{
			if(a.name == "TerrainBarTop")
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}
		
		// The phase and attack setup managers are read from whichever of the two rows is a card, a
		// taking precedence.
		Card aCard = a.GetComponent<Card>();
		Card bCard = b.GetComponent<Card>();
		
		GamePhaseManager gpm = null;
		AttackSetupManager attackSetupManager = null;
		
		if(aCard != null)
		{
			gpm = aCard.gamePhase;
			attackSetupManager = aCard.attackSetupManager;
		}
		else if(bCard != null)
		{
			gpm = bCard.gamePhase;
			attackSetupManager = bCard.attackSetupManager;
		}
		
		if(gpm != null)
		{
			if(gpm.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gpm.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT)
			{
				if(attackSetupManager != null && attackSetupManager.currentType == AttackSetupManager.Type.Setup)
				{
					bool aIsCard = aCard != null && aCard.isUnit == true;
					bool bIsCard = bCard != null && bCard.isUnit == true;
					
					// Only in a combat phase with setup active, more than one attacking grid and
					// two unit cards: cards on the first attacking grid come first, then allowed
					// before not allowed.
					if(attackSetupManager.attackingNutsGrids != null && 
						attackSetupManager.attackingNutsGrids.Count > 1 &&
						aIsCard == true && bIsCard == true)
					{
						Nuts_GridPosition aGrid = aCard.GetNutsGrid();
						Nuts_GridPosition bGrid = bCard.GetNutsGrid();
						if(aGrid == attackSetupManager.attackingNutsGrids[0] && bGrid == attackSetupManager.attackingNutsGrids[0])
						{
							return 0;
						}
						else if(aGrid == attackSetupManager.attackingNutsGrids[0])
						{
							return -1;
						}
						else if(bGrid == attackSetupManager.attackingNutsGrids[0])
						{
							return 1;
						}
						else
						{
							if(aCard.allowed == bCard.allowed)
							{
								if(aGrid == bGrid)
								{
									return 0;
								}
								else if(aGrid == null)
								{
									return 1;
								}
								else if(bGrid == null)
								{
									return -1;
								}
								else
								{
									// Cards in the same column sort by y ascending and cards in
									// the same row by x ascending. Cards on grids that differ in
									// both x and y, or on the same grid, fall through to the later
									// rules.
									if(aGrid.x == bGrid.x) //vertical
									{
										if(aGrid.y == bGrid.y)
										{
											return 0;
										}
										else if(aGrid.y > bGrid.y)
										{
											return 1;
										}
										else
										{
											return -1;
										}
									}
									else if(aGrid.y == bGrid.y) //horizontal
									{
										if(aGrid.x == bGrid.x)
										{
											return 0;
										}
										else if(aGrid.x > bGrid.x)
										{
											return 1;
										}
										else
										{
											return -1;
										}
									}
								}
							}	
							else
							{
								if(aCard.allowed == true)
								{
									return -1;
								}
								else if(bCard.allowed == true)
								{
									return 1;
								}
							}
						}
					}
				}
			}
		}
		
		// TerrainBarBottom goes after city, town and village cards and before any other card.
		if(a.name == "TerrainBarBottom")
		{
			if(bCard != null)
			{
				if(bCard.terrainType == TerrainModifier.TerritoryType.CITY || 
					bCard.terrainType == TerrainModifier.TerritoryType.TOWN || 
					bCard.terrainType == TerrainModifier.TerritoryType.VILLAGE)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
		}
		else if(b.name == "TerrainBarBottom")
		{
			if(aCard != null)
			{
				if(aCard.terrainType == TerrainModifier.TerritoryType.CITY || 
				   aCard.terrainType == TerrainModifier.TerritoryType.TOWN || 
				   aCard.terrainType == TerrainModifier.TerritoryType.VILLAGE)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
		}
		
		// City, town and village cards come before other cards; within each group allowed cards
		// come first.
		if(aCard != null && bCard != null)
		{
			bool aIsTown = aCard.terrainType == TerrainModifier.TerritoryType.CITY || 
				aCard.terrainType == TerrainModifier.TerritoryType.TOWN || 
				aCard.terrainType == TerrainModifier.TerritoryType.VILLAGE;
			
			bool bIsTown = bCard.terrainType == TerrainModifier.TerritoryType.CITY || 
				bCard.terrainType == TerrainModifier.TerritoryType.TOWN || 
				bCard.terrainType == TerrainModifier.TerritoryType.VILLAGE;
			
			if(aIsTown == bIsTown)
			{
				if(aCard.allowed == bCard.allowed)
				{
					return 0;	
				}
				else if(aCard.allowed)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
			else if(aIsTown)
			{
				return -1;
			}
			else if(bIsTown)
			{
				return 1;
			}
		}
		else if(aCard != null)
		{
			return 1;
		}
		else if(bCard != null)
		{
			return -1;
		}
		
		return 0;
	}

	/// <summary>
	/// Adds an indicator row from the event prefab under listParent and records it for the grid,
	/// creating the grid's list on first use. The object is returned so the caller can later pass
	/// it to RemoveGridEventIndicator.
	/// </summary>
	public GameObject AddGridEventIndicator (string eventName, string eventSpriteName, Nuts_GridPosition gridPosition)
	{
		GameObject eventObject = NGUITools.AddChild(listParent,eventPrefab);
		EventDisplay eventDisplay = eventObject.GetComponent<EventDisplay>();
		
		if(eventDisplay != null)
		{
			eventDisplay.DisplayEvent(eventName,eventSpriteName);
		}
		
		if(events.ContainsKey(gridPosition))
		{
			List<GameObject> gridEvents = events[gridPosition];
			gridEvents.Add(eventObject);
			events[gridPosition] = gridEvents;
		}
		else
		{
			events.Add(gridPosition, new List<GameObject>() { eventObject });
		}
		
 		return eventObject;
	}
	
	/// <summary>
	/// The object is destroyed even when the grid has no recorded list or the object is not in it.
	/// </summary>
	public void RemoveGridEventIndicator(GameObject eventObject, Nuts_GridPosition gridPosition)
	{
		if(events.ContainsKey(gridPosition))
		{
			List<GameObject> gridEvents = events[gridPosition];
			gridEvents.Remove(eventObject);
			events[gridPosition] = gridEvents;
		}
		
		Destroy(eventObject);
	}
	
	/// <summary>
	/// Opens the event selection over the grid's possible cohesion choices. A bonus count of 1 uses
	/// the single-card callback and a count of 2 the multi-card callback; any other count opens
	/// nothing.
	/// </summary>
	public void OpenCohesionChoice ()
	{
		Nuts_GridPosition nutsGridPosition = selectedGrid.GetComponent<Nuts_GridPosition>();
		
		List<object> possibleChoices = new List<object>();
		
		foreach(Card choice in nutsGridPosition.possibleCohesionChoices)
		{
			possibleChoices.Add(choice);
		}
		
		if(nutsGridPosition.bonusCohesionCount == 1)
		{
			gamePhaseManager.eventSelection.Setup(possibleChoices,"Terrain Cohesion Bonus","Choose which unit gets +1 cohesion bonus",0,false,false);
			gamePhaseManager.eventSelection.cardSelected = OneChohesionChoiceSelection;
		}
		else if(nutsGridPosition.bonusCohesionCount == 2)
		{
			gamePhaseManager.eventSelection.Setup(possibleChoices,"Terrain Cohesion Bonus","Choose which 2 units get +1 cohesion bonus",6,false,false);
			gamePhaseManager.eventSelection.cardsSelected = TwoCohesionChoiceSelection; 
		}
	}

	/// <summary>
	/// Stores the single chosen card, then refreshes every possible choice so that cards which lost
	/// the bonus update too, and redraws the grid through SelectGrid.
	/// </summary>
	private void OneChohesionChoiceSelection(Card chosenCard)
	{
		Nuts_GridPosition nutsGridPosition = selectedGrid.GetComponent<Nuts_GridPosition>();
		
		nutsGridPosition.populationCohesionChoices = new List<Card>() { chosenCard };
		
		foreach(Card card in nutsGridPosition.possibleCohesionChoices)
		{
			card.RefreshStats();
		}

		SelectGrid(selectedGrid);
	}

	/// <summary>
	/// Stores the chosen cards as given, refreshes every possible choice and redraws the grid, as
	/// in the single-choice callback.
	/// </summary>
	private void TwoCohesionChoiceSelection(List<Card> chosenCards)
	{
		Nuts_GridPosition nutsGridPosition = selectedGrid.GetComponent<Nuts_GridPosition>();
		
		nutsGridPosition.populationCohesionChoices = chosenCards;			

		foreach(Card card in nutsGridPosition.possibleCohesionChoices)
		{
			card.RefreshStats();
		}

		SelectGrid(selectedGrid);
	}
}
