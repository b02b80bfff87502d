/*
 * Drives one board tile. It caches its child sprites, redraws its corner highlight sprites as
 * cards are dragged over it in reinforcement and movement phases, and toggles blitz selection on
 * presses during combat. It listens to its GridPosition for added and removed cards, recounting
 * units and switching to a German win when the tile holds enough cards. It also listens to the
 * GamePhaseManager for phase starts and card moves, clearing highlights. The highlighted flag, set
 * through HighlightGrid, decides which look the unhighlight and drag methods restore, and the
 * cached fields stay null until Start has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Nuts_GridSixthPosition : MonoBehaviour 
{
	/// <summary>
	/// May be assigned in the inspector; otherwise Start takes the GridPosition on this GameObject.
	/// </summary>
	public GridPosition gridPosition;
	private UISprite axisMechSprite;
	private UISprite countBackgroundSprite;
	public UILabel countLabel;
	private UISprite backgroundSprite;
	private GamePhaseManager gpm;
	private GameGridManager ggm;
	/// <summary>
	/// While true, drag-out and movement-unhighlight restore a green hud_tile_moveable look instead
	/// of hiding the corners.
	/// </summary>
	public bool highlighted;
	/// <summary>
	/// Doubles as the blitz-target selected marker that CombatOnPress toggles.
	/// </summary>
	public bool movementHighlighted;
	public UISprite highlightSprite;
	private CardListManager cardListManager;
	private DeckManagers deckManagers;
	/// <summary>
	/// Holds the corner sprites found by name in Start; every highlight method recolours all of
	/// them.
	/// </summary>
	public List<UISprite> gridSelectedSprites = new List<UISprite>();
	/// <summary>
	/// Set once this tile has switched the phase to GERMAN_WIN.
	/// </summary>
	public bool completed;
	/// <summary>
	/// Number of grid entries that matched FindMechanized at the last recount.
	/// </summary>
	public int unitCount;
	/// <summary>
	/// MovementOnDragOver reads "MovementDistance" from here as a boxed int and "MovementVia" as a
	/// List&lt;Nuts_GridPosition&gt;.
	/// </summary>
	public Dictionary<string, System.Object> attachedData = new Dictionary<string, System.Object>();
	
	/// <summary>
	/// Returns the card count that ends the game: 6 when both playingNorth and playingSouth are
	/// set, otherwise 3. Because the check uses &gt;=, the third card already wins with one side
	/// playing.
	/// </summary>
	public int VictoryAmount()
	{
		if (deckManagers.playingNorth && deckManagers.playingSouth)
		{
			return 3*2; // double for dual players
		}
		else
		{
			return 3;
		}
	}
		
	/// <summary>
	/// Takes the Card from the dragged object, falling back to a Card under this tile, and ignores
	/// cards that are not allowed. Unit cards are handled only in the four draw/reinforcement and
	/// movement phases; any other card gets the event highlight.
	/// </summary>
	private void OnDragOver (GameObject draggedObject)
	{
		Card card = draggedObject.GetComponent<Card>();
		
		if (card == null)
		{
			card = GetComponentInChildren<Card>();
		}
		
		if (card != null && card.allowed)
		{
			if (card.isUnit)
			{
				switch (gpm.phase)
				{
				case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
				{
					DrawAndReinforcementOnDragOver(card);
					break;
				}
					
				case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
				{
					MovementOnDragOver(card);
					break;
				}
					
				case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
				{
					DrawAndReinforcementOnDragOver(card);
					break;
				}
					
				case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
				{
					MovementOnDragOver(card);
					break;
				}
					
				default:
					break;				
				}
			}
			else
			{
				EventOnDragOver(card);
			}
		}
	}
	
	/// <summary>
	/// Only a tile that is already highlighted is switched to the green selected sprite; other
	/// tiles stay as they are.
	/// </summary>
	private void EventOnDragOver(Card card)
	{
		if (highlighted)
		{
			foreach (var item in gridSelectedSprites)
			{
				item.color = Color.green;
				item.spriteName = "hud_tile_selected";
				
				item.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Reinforcement drags use the same look as placement.
	/// </summary>
	private void DrawAndReinforcementOnDragOver(Card card)
	{
		PlacementHighlightGrid();
	}
	
	/// <summary>
	/// Draws movement feedback from the distance stored in attachedData. Missing distance (-1) does
	/// nothing, 0 only clears, 1 highlights this tile with one arrow, and 2 highlights the via tile
	/// and this one with two arrows.
	/// </summary>
	public void MovementOnDragOver(Card card)
	{
		// Cards still in hand are skipped; the arrows start from the card's board tile, taken from
		// GetNutsGrid.
		if (!card.cardInHand())
		{
			System.Object ob;
			// A missing key leaves ob null, so dist stays -1 and nothing is redrawn. A stored
			// value must be a boxed int or the unboxing cast throws InvalidCastException.
			attachedData.TryGetValue("MovementDistance", out ob);
			
			int dist = -1;
			
			if (ob != null)
			{
				dist = (int)ob;
			}
			
			if (dist == -1)
			{
			}
			else
			if (dist == 0)
			{
				// Distance 0 only clears old movement highlights and draws no arrow.
				ggm.ResetMovementHighlights();
			}
			else
			
			if (dist == 1)
			{
				// Old highlights are cleared first, so only this tile shows the movement look; the
				// first arrow is then moved onto the card's current tile and turned 90 degrees
				// about Z.
				ggm.ResetMovementHighlights();
				MovementHighlightGrid();
				GameObject arrowObject = GameObject.Find("MovementArrow1");
				if (arrowObject != null)
				{
					UISprite sprite = arrowObject.GetComponent<UISprite>();
					if (sprite != null)
					{
						Nuts_GridPosition grid = card.GetNutsGrid();
						arrowObject.transform.position = grid.gameObject.transform.position;
						arrowObject.transform.rotation = Quaternion.Euler(0, 0, 90);
						sprite.enabled = true;
					}
				}
			}
			else 
			if (dist == 2)
			{
				// Distance 2 needs an intermediate tile, the first entry of MovementVia. With no
				// list or an empty one, nothing is redrawn and moveViaGrid is left unchanged.
				System.Object obVia = null;
				attachedData.TryGetValue("MovementVia", out obVia);
				List<Nuts_GridPosition> moveVia = obVia as List<Nuts_GridPosition>;
				
				if (moveVia != null && moveVia.Count>0)
				{
					ggm.ResetMovementHighlights();
					Nuts_GridPosition fromGrid = moveVia[0];
					fromGrid.MovementHighlightGrid();
					this.MovementHighlightGrid();

				
					// Stores the intermediate tile on the card as moveViaGrid.
					card.moveViaGrid = fromGrid; 
					
					GameObject arrowObject = GameObject.Find("MovementArrow1");
					if (arrowObject != null)
					{
						UISprite sprite = arrowObject.GetComponent<UISprite>();
						if (sprite != null)
						{
							Nuts_GridPosition grid = card.GetNutsGrid();
							arrowObject.transform.position = grid.gameObject.transform.position;
							arrowObject.transform.rotation = Quaternion.Euler(0, 0, 90);
							sprite.enabled = true;
						}
					}
					
					// The second arrow is placed on the intermediate tile with the same 90-degree
					// turn as the first.
					GameObject arrowObject2 = GameObject.Find("MovementArrow2");
					if (arrowObject2 != null)
					{
						UISprite sprite = arrowObject2.GetComponent<UISprite>();
						if (sprite != null)
						{
							Nuts_GridPosition grid = fromGrid;
							arrowObject2.transform.position = grid.gameObject.transform.position;
							arrowObject2.transform.rotation = Quaternion.Euler(0, 0, 90);
							sprite.enabled = true;
						}
					}
				}
			}
		}
	}
	
	private void OnDragOut (GameObject draggedObject)
	{
		// Acts only when the current touch has moved to another object. Every phase, including the
		// default, ends in PlacementUnhighlightGrid.
		if (UICamera.currentTouch != null && UICamera.currentTouch.current != gameObject)
		{
			switch (gpm.phase)
			{
			case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
			{
				PlacementUnhighlightGrid();
				break;
			}
				
			case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
			{
				PlacementUnhighlightGrid();
				break;
			}
				
			default:
				PlacementUnhighlightGrid();
				break;				
			}
		}
	}
	
	// An ordinary one-step move: not a blitz, a reinforcement or a second step.
	public bool IsBlocked(Card card)
	{
		return IsBlocked(card, false, false, false);
	}
	
	/// <summary>
	/// Returns false only for a non-allied, mechanized unit card when isReinforcement is false.
	/// Because isReinforcement defaults to true, a call giving only card and blitzMoveAttempt
	/// returns true.
	/// </summary>
	public bool IsBlocked(Card card, bool blitzMoveAttempt, bool isReinforcement=true, bool isSecondMove=false)
	{
		if (isReinforcement)
		{
			return true;
		}
		
		if (card.isAllied)
		{
			return true;
		}
		
		if (!card.isUnit)
		{
			return true;
		}
		
		if (!card.data.mechanized)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Sets the flag that the drag and unhighlight methods test, and shows all corners in green
	/// while keeping their current sprite name.
	/// </summary>
	public void HighlightGrid()
	{
		highlighted = true;
		
		foreach (var item in gridSelectedSprites)
		{
			item.color = Color.green;			
			item.enabled = true;
		}
	}
	
	/// <summary>
	/// Full reset: clears highlighted, hides highlightSprite and every corner, and returns colours
	/// to white and sprite names to hud_tile_moveable.
	/// </summary>
	public void UnHighlightGrid(bool recheckAllowed)
	{
		highlighted = false;
		
		highlightSprite.enabled = false;
		highlightSprite.color = Color.white;
		countLabel.color = Color.white;;
		
		foreach (var item in gridSelectedSprites)
		{
			item.color = Color.white;					
			item.spriteName = "hud_tile_moveable";
			item.enabled = false;
		}
	}
	
	/// <summary>
	/// The movement look is green hud_tile_moveable_selected on every corner, applied whatever
	/// highlighted is.
	/// </summary>
	public void MovementHighlightGrid()
	{
		movementHighlighted = true;
		
		foreach (var item in gridSelectedSprites)
		{
			item.color = Color.green;
			item.spriteName = "hud_tile_moveable_selected";
			item.enabled = true;
		}
	}
	
	/// <summary>
	/// Falls back to the plain highlighted look when highlighted is set, otherwise hides the
	/// corners.
	/// </summary>
	public void MovementUnhighlightGrid()
	{
		movementHighlighted = false;
		
		if (highlighted)
		{
			foreach (var item in gridSelectedSprites)
			{
				item.color = Color.green;
				item.spriteName = "hud_tile_moveable";
				item.enabled = true;
			}
		}
		else
		{
			foreach (var item in gridSelectedSprites)
			{
				item.color = Color.white;
				item.spriteName = "hud_tile_moveable";
				item.enabled = false;
			}
		}
	}
	
	
	/// <summary>
	/// Only a highlighted tile gets the selected sprite, so dragging over a tile that is not
	/// offered shows nothing.
	/// </summary>
	private void PlacementHighlightGrid()
	{
		if (highlighted)
		{
			foreach (var item in gridSelectedSprites)
			{
				item.color = Color.green;
				item.spriteName = "hud_tile_selected";
				item.enabled = true;
			}
		}
	}
	
	
	/// <summary>
	/// Restores the same two looks as MovementUnhighlightGrid but leaves movementHighlighted
	/// untouched.
	/// </summary>
	private void PlacementUnhighlightGrid()
	{
		if (highlighted)
		{
			foreach (var item in gridSelectedSprites)
			{
				item.color = Color.green;
				item.spriteName = "hud_tile_moveable";
				item.enabled = true;
			}
		}
		else
		{
			foreach (var item in gridSelectedSprites)
			{
				item.color = Color.white;
				item.spriteName = "hud_tile_moveable";
				item.enabled = false;
			}
		}
	}
	
	
	/// <summary>
	/// Shows all corners in the given colour while isDown is true, otherwise hides them in white.
	/// </summary>
	public void OnHighlight(int dir, bool isDown, bool isAllied, Color color)
	{
		if (isDown)
		{
			foreach (var item in gridSelectedSprites)
			{
				item.color = color;
				item.enabled = true;
			}
		}
		else
		{
			foreach (var item in gridSelectedSprites)
			{
				item.color = Color.white;
				item.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Reacts only to press-down in either side's combat phase, passing true for the American turn.
	/// </summary>
	public void OnPress (bool isDown)
	{
		switch (gpm.phase)
		{
		case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
		{
			if (isDown)
			{
				CombatOnPress(true);
			}
			
			break;
		}
			
		case GamePhaseManager.GamePhase.GERMAN_COMBAT:
		{
			if (isDown)
			{
				CombatOnPress(false);
			}
			
			break;
		}
			
		default:
			break;				
		}
	}
	
	/// <summary>
	/// Toggles this tile as the blitz target, but only while AttackSetupManager is in blitz mode
	/// and the tile is highlighted. A press on an already selected tile deselects it and hides the
	/// confirm panel. Otherwise BlitzSelection decides whether the tile may be chosen; on success
	/// the confirm dialog opens with DoBlitz and UnselectGrid as its answers.
	/// </summary>
	private void CombatOnPress(bool turnIsAllied)
	{
		AttackSetupManager asm = FindObjectOfType<AttackSetupManager>() as AttackSetupManager;
		if (asm.blitzMode && highlighted)
		{
			if (movementHighlighted)
			{
				MovementUnhighlightGrid();

				BlitzSelection bs = FindObjectOfType<BlitzSelection>() as BlitzSelection;
				bs.UnselectGrid();
				DeckManagers dm = FindObjectOfType<DeckManagers>() as DeckManagers;
				dm.confirmPanel.SetActive(false);
			}
			else
			{
				BlitzSelection bs = FindObjectOfType<BlitzSelection>() as BlitzSelection;
				if (bs.SelectSixthGrid(this))
				{
					MovementHighlightGrid();
					DeckManagers dm = FindObjectOfType<DeckManagers>() as DeckManagers;
					dm.confirmPanel.SetActive(true);
					Nuts_ConfirmDialog cd = dm.confirmPanel.GetComponent<Nuts_ConfirmDialog>();
					// The prompt names the tile by its GameObject name.
					cd.Setup(Vector3.zero, "Blitz to location " + gameObject.name + "?", true);

					cd.confirmPressed = bs.DoBlitz;
					cd.denyPressed = bs.UnselectGrid;
				}
			}
		}
	}
	
	// Use this for initialization
	void Start () 
	{		
		// GetComponentsInChildren also returns this object's own Transform. Children are matched
		// by exact GameObject name, so a renamed child is not cached.
		UnityEngine.Transform[] components = gameObject.GetComponentsInChildren<Transform>();
		foreach(var component in components)
		{		
			switch (component.gameObject.name)
			{
			case "BackgroundSprite":
			{
				backgroundSprite = component.gameObject.GetComponent<UISprite>();
				backgroundSprite.enabled = false;
				break;
			}
				
			case "CounterBackground":
			{
				countBackgroundSprite = component.gameObject.GetComponent<UISprite>();
				countBackgroundSprite.enabled = false;
				break;
			}
				
			case "CounterLabel":
			{
				countLabel = component.gameObject.GetComponent<UILabel>();
				countLabel.enabled = false;
				break;
			}
				
			case "GermanMechSprite":
			{
				axisMechSprite = component.gameObject.GetComponent<UISprite>();
				axisMechSprite.enabled = false;
				break;
			}
				
			// All four corner sprites go into gridSelectedSprites in hierarchy order.
			case "Top Left Tile Selection":
			{
				gridSelectedSprites.Add(component.gameObject.GetComponent<UISprite>());
				break;
			}
				
			case "Top Right Tile Selection":
			{
				gridSelectedSprites.Add(component.gameObject.GetComponent<UISprite>());
				break;
			}
			case "Bottom Left Tile Selection":
			{
				gridSelectedSprites.Add(component.gameObject.GetComponent<UISprite>());
				break;
			}
				
			case "Bottom Right Tile Selection":
			{
				gridSelectedSprites.Add(component.gameObject.GetComponent<UISprite>());
				break;
			}
				
			default:
				break;
			}
		}
		
		// An inspector-assigned GridPosition takes precedence. Without either one, no grid events
		// arrive and no card counting happens.
		if (gridPosition == null)
		{
			gridPosition = gameObject.GetComponent<GridPosition>();
		}
		
		if (gridPosition != null)
		{
			gridPosition.cardAddedToGrid += CardAddedToGrid;
			gridPosition.cardRemovedFromGrid += CardRemovedFromGrid;
		}
		
		// gpm must exist, because the subscriptions below dereference it.
		gpm = FindObjectOfType<GamePhaseManager>() as GamePhaseManager;
		
		gpm.cardMoved += CardMoved;
		gpm.nextPhaseStartNotifier+= NewPhase;
		
		ggm = FindObjectOfType<GameGridManager>() as GameGridManager;
		
		deckManagers = FindObjectOfType<DeckManagers>() as DeckManagers;
		
		if (cardListManager == null) 
		{ 
			cardListManager = FindObjectOfType<CardListManager>() as CardListManager; 
		}
	}
	
	/// <summary>
	/// Removes exactly the handlers Start added, so a destroyed tile is no longer called by the
	/// phase manager or its grid.
	/// </summary>
	private void OnDestroy()
	{
		if (gpm != null)
		{
			gpm.nextPhaseStartNotifier -= NewPhase;
			gpm.cardMoved -= CardMoved;
		}
		
		if (gridPosition != null)
		{
			gridPosition.cardAddedToGrid -= CardAddedToGrid;
			gridPosition.cardRemovedFromGrid -= CardRemovedFromGrid;	
		}
	}
	
	/// <summary>
	/// At the start of each side's draw, movement and combat phases, the tile recounts its units
	/// and clears all highlighting. Cohesion and every other phase leave it untouched.
	/// </summary>
	private void NewPhase(bool reset)
	{	
		if (gpm == null)
		{
			return;
		}
		
		switch (gpm.phase)
		{
		case GamePhaseManager.GamePhase.GERMAN_COHESION:
		{
			break;
		}
			
		case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
		{
			UpdateUnitCount();
			UnHighlightGrid(false);
			break;
		}
			
		case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
		{
			UpdateUnitCount();
			UnHighlightGrid(false);
			break;
		}
			
		case GamePhaseManager.GamePhase.GERMAN_COMBAT:
		{
			UpdateUnitCount();
			UnHighlightGrid(false);
			break;
		}
			
		case GamePhaseManager.GamePhase.AMERICAN_COHESION:
		{
			break;
		}
			
		case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
		{
			UpdateUnitCount();
			UnHighlightGrid(false);
			break;
		}
			
		case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
		{
			UpdateUnitCount();
			UnHighlightGrid(false);
			break;
		}
			
		case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
		{
			UpdateUnitCount();
			UnHighlightGrid(false);
			break;
		}
			
		default:
			break;				
		}
	}
	
	
	/// <summary>
	/// Any card move during a draw/reinforcement or movement phase clears this tile's highlighting,
	/// wherever the card went.
	/// </summary>
	private void CardMoved(Card card)
	{
		if (gpm.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT ||
			gpm.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT ||
			gpm.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT ||
			gpm.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT)
		{
			UnHighlightGrid(true); 
		}
	}
	
	/// <summary>
	/// The exact-type test skips any object that is not exactly a Card, subclasses included. A
	/// placed Card has its Nuts grid cleared. Once the grid holds VictoryAmount cards or more, for
	/// example a third card with one side playing, the phase jumps to GERMAN_WIN. The gridPosition
	/// parameter hides the field of the same name, and every addition ends with a recount.
	/// </summary>
	private void CardAddedToGrid(GridPosition gridPosition, System.Object card)
	{	
		if (card.GetType() == typeof(Card))
		{
			Card localCard = card as Card;
			
			localCard.SetNutsGrid(null);
			
			if (gridPosition.cards.Count >= VictoryAmount())
			{
				gpm.phase = GamePhaseManager.GamePhase.GERMAN_WIN;
				completed = true;
			}
		}
		
		UpdateUnitCount();
	}
	
	
	private void CardRemovedFromGrid(GridPosition gridPosition, System.Object card)
	{	
		UpdateUnitCount();
	}
	
	
	/// <summary>
	/// Counts grid entries that match Nuts_GridPosition.FindMechanized. With at least one match it
	/// shows the German icon, mech sprite and count, so 2 matches display "2"; with none, all four
	/// elements are hidden.
	/// </summary>
	private void UpdateUnitCount()
	{	
		List<System.Object> obs = gridPosition.FindAll(Nuts_GridPosition.FindMechanized);		
		unitCount = obs.Count;
						
		if (obs.Count > 0)
		{	
			backgroundSprite.spriteName = "HUD_icon_unit_Germany";
			
			axisMechSprite.enabled = true;
			backgroundSprite.enabled = true;
			countBackgroundSprite.enabled = true;
			countLabel.enabled = true;
			countLabel.text = obs.Count.ToString(); 
		}
		else
		{
			backgroundSprite.enabled = false;
			countBackgroundSprite.enabled = false;
			countLabel.enabled = false;			
			axisMechSprite.enabled = false;
		}
	}
	
	/// <summary>
	/// Passes the predicate straight to the GridPosition.
	/// </summary>
	public List<System.Object> FindAll (System.Predicate<System.Object> match)
	{
		return gridPosition.FindAll(match);
	}
}
