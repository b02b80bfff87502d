using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameGridManager : MonoBehaviour {
	public List<Nuts_GridPosition> grids;
	public Nuts_GridSixthPosition sixthGrid;
	public List<UILabel> rowLabels;
	public List<UILabel> columnLabels;
	public DeckManagers deckManager;
	public Color highlightedColor;
	public Color standardColor;
	public GameObject parent;
	public List<Nuts_Container> divisionContainers = new List<Nuts_Container>();
	public UILabel cohesionCheckUnitLabel;
	public UILabel cohesionCheckTitle;
	public GameObject cohesionCheckButton;
	public GameObject cohesionInstruction;
	public UIWidget mapWidget;
	public UISprite leftSideIndicator;
	public UISprite rightSideIndicator;
	
	public int width = 6;
	public int amount = 36;
	
	private GamePhaseManager gpm = null;
	private bool playingNorth = true;
	private bool playingSouth = true;

	[HideInInspector]
	public List<Nuts_GridPosition> activeGrids = new List<Nuts_GridPosition>();
	
	//	Miscellaneous placements
	public GridPosition globalGrid;
	public GridPosition deadCards;

	public GameObject weatherIndicatorLocation;
	
	public bool aboutToChangeWeather;
	
	//	Event Animations
	public EventPlayAnimation playerEventPlay;
	public EventPlayAnimation opponentEventPlay;
	public UISprite eventCardBack;
	public UIAtlas eventAtlas;
	public UIAtlas nutsAtlas;

	/// <summary>
	/// Shared input for FindCardsOfDivision, since a Predicate&lt;object&gt; takes no extra
	/// argument.
	/// </summary>
	public static int divisionToLookFor;

	/// <summary>
	/// Counts famous and truly famous generals. PlaceCard applies division modifiers to new units
	/// only while this is above zero.
	/// </summary>
	public bool famousGeneralInPlay{ get { return famousGeneralsInPlayCount > 0; } }
	private int famousGeneralsInPlayCount = 0;

	public AudioClip cardSound;
	public FamousGeneralManager famousGeneralManager;
	public FuelShortageManager fuelShortageManager;

	/// <summary>
	/// Set when an axis card from the hand enters through an alternate zone; cleared in NewPhase.
	/// </summary>
	public bool northAxisAlternateReinforcementUsed = false;
	public bool southAxisAlternateReinforcementUsed = false;
	
	void Start(){
		playingNorth = GameSetupData.setupPlayAsNorth;
		playingSouth = GameSetupData.setupPlayAsSouth;

		if(playingNorth && playingSouth){
			// With both fronts, activeGrids is the same list object as grids, not a copy, so
			// changes to one show in the other.
			activeGrids = grids;
		}else if(playingNorth){
			for(int i = 0; i < grids.Count; i++){
				// Grids come in runs of six. North-only play keeps positions 3–5 of each run (e.g.
				// grid 22, since 22 % 6 = 4) and hides column labels 0–2; south-only play keeps
				// positions 0–2.
				bool activeGrid = (i % 6) >= 3;
				grids[i].gameObject.SetActive(activeGrid);
				if(activeGrid){
					activeGrids.Add(grids[i]);
				}
			}
			columnLabels[0].gameObject.SetActive(false);
			columnLabels[1].gameObject.SetActive(false);
			columnLabels[2].gameObject.SetActive(false);
		}else if(playingSouth){
			for(int i = 0; i < grids.Count; i++){
				bool activeGrid = (i % 6) < 3;
				grids[i].gameObject.SetActive(activeGrid);
				if(activeGrid){
					activeGrids.Add(grids[i]);
				}
			}
			columnLabels[3].gameObject.SetActive(false);
			columnLabels[4].gameObject.SetActive(false);
			columnLabels[5].gameObject.SetActive(false);
		}

		//	Find where we actually want to place new cards in the game.
		if(deckManager == null) deckManager = FindObjectOfType<DeckManagers>();
		
		//	Bind an event for the next phase start.
		if(gpm == null) gpm = FindObjectOfType<GamePhaseManager>();
		if(gpm != null){
			gpm.nextPhaseStartNotifier += NewPhase;
		}
		
		//	Update our highlights for combat/movement.
		ResetHighlights();
		ResetAttackHighlights();
		ResetMovementHighlights();

		//	Size our arrows to follow the grid size.
		SizeArrows();
		
		//	Visually render our overmap and move the grid around.
		SizeAndPositionGrids();
	}
	
	/// <summary>
	/// Unbinds so gpm no longer calls NewPhase on a destroyed object.
	/// </summary>
	void OnDestroy(){
		//	Unbind our next phase start event.
		if(gpm != null){
			gpm.nextPhaseStartNotifier -= NewPhase;
		}
	}

	private void SizeAndPositionGrids(){
		//	Generate our "builds": the highlighting "line" around our combat zone and the margin between the adjacent building cells.
		int build = 0;
		if(playingNorth && playingSouth){
			build = 10;
		} else {
			build = 4;
		}

		//	Our overall map border.
		int mapBorder = 0;

		//	Get The height of our map based on the tray size.
		if(playingNorth && playingSouth){
			// Example: with both fronts, a map 610 high gives floor((610 - 10) / 6) = 100 per
			// cell. A single front uses the map width and a build of 4.
			mapBorder = Mathf.FloorToInt(((float)mapWidget.height - (float)build) / 6f);
		}
		else{
			mapBorder = Mathf.FloorToInt(((float)mapWidget.width - (float)build) / 6f);
		}
		
		// Rendering grid variables
		int column = 0;
		int row = 0;
		
		//	Get a value of our borderWidth/2 to allow us to center both high bordered grids and low bordered grids.
		int gridOffsetCenter = Mathf.RoundToInt((float)mapBorder / 2f);
		
		//	Our starting position for the grids.
		Vector3 posMarker = Vector3.zero;
		
		//	Based on the number of fronts we're playing, this allows us to render the grids from the bottom right corner.
		if(playingNorth && playingSouth){
			//	Assuming we're playing both sides, we are setting the first cell a number of grids up to the top.
			posMarker = new Vector3((float)mapBorder * 2.5f, -(float)mapBorder * 2.5f);
		} else if(playingSouth) {
			//	If we're only playing one half of the board, we are setting the first cell a number of grids up to the top.
			posMarker = new Vector3((float)mapBorder * 2.5f, -(float)mapBorder * 1f);
		} else if(playingNorth){
			//	If we're only playing one half of the board, we are setting the first cell a number of grids up to the top.
			posMarker = new Vector3((float)mapBorder * 2.5f, -(float)mapBorder * 4f);
		}

		//	Unfortunatly because this is before the overmap setup, we manually have to check which row labels we're rendering.
		foreach(Nuts_GridPosition grid in grids){
			//	Bind our widget component, so we can freely alter the height.
			UIWidget widget = grid.gameObject.GetComponent<UIWidget>();
			
			//	Give us our border setting this is always consistent.
			widget.height = mapBorder;
			
			grid.gameObject.transform.localPosition = posMarker;

			//	Manual rendering of our row labels.
			//	We have a bit of a dependency here: we know roughly that its 6 tiles per row, and part of that is how we split our 6 tile grid.
			if(playingNorth){
				//	If we're playing on the north, we want the row label rendered off the top.
				if (column == 5) {
					// The chained assignment also shifts posMarker. This only touches cells after
					// the last visible one of the run, which are either reset at the run end or
					// hidden.
					rowLabels[row].transform.localPosition = posMarker = posMarker + new Vector3 (0, mapBorder * 0.5f);
					rowLabels[row].width = mapBorder;
				}
			} else{
				//	If we're not on the north, we want it on the bottom of the grid instead.
				if(column == 2) {
					rowLabels[row].transform.localPosition = posMarker = posMarker + new Vector3 (0, mapBorder * 0.5f);
					rowLabels[row].width = mapBorder;
				}
			}
			
			//	Cell presentation.
			column++;
			// Cells step by mapBorder + 2. With mapBorder 100, north-only positions 3–5 land at y
			// -94, 8 and 110, and south-only positions 0–2 at -100, 2 and 104, so either half sits
			// in the same band.
			posMarker = posMarker + new Vector3(0, mapBorder + 2);
			if (column > 5) {
				//	Starting our grid render again
				if (playingNorth && playingSouth){
					//	We're rendering two fronts, so we need to be a little further right.
					posMarker = new Vector3(posMarker.x - mapBorder - 2, -(float)mapBorder * 2.5f);
				}
				else if(playingSouth){
					posMarker = new Vector3(posMarker.x - mapBorder - 2, -(float)mapBorder * 1f);
				}
				else if(playingNorth){
					posMarker = new Vector3(posMarker.x - mapBorder - 2, -(float)mapBorder * 4f);
				}
				column = 0;
				row++;
			}
		}

		//	Render our 6th reinforcement slot, find the 6th grid's widget to manipulate its height to our border setting.
		UIWidget sixthWidget = sixthGrid.gameObject.GetComponent<UIWidget>();
		
		//	Find our center marker of the 6th grid from a grid of the row.
		Vector3 sideRenderMarker = Vector3.zero;
		if(playingNorth && playingSouth){
			//	We take the grid's position and add the middle grid width to it, so we know about where we should render around this point.
			sideRenderMarker = grids[21].gameObject.transform.localPosition + new Vector3(gridOffsetCenter + 1, -(gridOffsetCenter  +1), 0);
			
			//	Height is the grid row + border width * 2.
			rightSideIndicator.width = mapBorder * 6 + build + build;
			leftSideIndicator.width = mapBorder * 6 + build + build;
			sixthWidget.height = mapBorder * 6 + build + build;
		} else if(playingNorth) {
			//	We take the grid's position and add the middle grid width to it, so we know about where we should render around this point.
			sideRenderMarker = grids[22].gameObject.transform.localPosition + new Vector3(gridOffsetCenter + 1, 0, 0);
			
			//	Height is the grid row + border width * 2.
			rightSideIndicator.width = mapBorder * 3 + build + build;
			leftSideIndicator.width = mapBorder * 3 + build + build;
			sixthWidget.height = mapBorder * 3 + build + build;

			leftSideIndicator.leftType = UIBasicSprite.AdvancedType.Invisible;
			rightSideIndicator.rightType = UIBasicSprite.AdvancedType.Invisible;
		} else if(playingSouth) {
			//	We take the grid's position and add the middle grid width to it, so we know about where we should render around this point.
			sideRenderMarker = grids[19].gameObject.transform.localPosition + new Vector3(gridOffsetCenter + 1, 0, 0);

			//	Height is the grid row + border width * 2.
			rightSideIndicator.width = mapBorder * 3 + build + build;
			leftSideIndicator.width = mapBorder * 3 + build + build;
			sixthWidget.height = mapBorder * 3 + build + build;

			leftSideIndicator.rightType = UIBasicSprite.AdvancedType.Invisible;
			rightSideIndicator.leftType = UIBasicSprite.AdvancedType.Invisible;
		}

		rightSideIndicator.height = mapBorder * 1 + build + build;
		rightSideIndicator.gameObject.transform.localPosition = sideRenderMarker + new Vector3(((float)mapBorder * 2.5f), 0);
		
		//	Positioning of our highlight.
		leftSideIndicator.height = mapBorder * 5 + build + build;
		leftSideIndicator.gameObject.transform.localPosition = sideRenderMarker - new Vector3((float)mapBorder / 2f, 0);
		
		//	Positioning of sixth grid.
		sixthWidget.width = mapBorder;
		sixthGrid.gameObject.transform.localPosition = sideRenderMarker - new Vector3((float)mapBorder * 3.5f + build, 0);
	}

	public void DestroyFailedUnits(){
		//	Go through all grids to destroy units.
		foreach (Nuts_GridPosition grid in activeGrids) {
			grid.DestroyFailedUnits();
		}
	}

	/// <summary>
	/// Matches by GameObject name among activeGrids only; the first match wins.
	/// </summary>
	public Nuts_GridPosition getGridWithID(string id){
		foreach(Nuts_GridPosition grid in activeGrids){
			if(grid.gameObject.name == id){
				return grid;
			}
		}
		return null;
	}

	/// <summary>
	/// -1 in either argument means no cell. The index is column * width + row, e.g. row 2, column 3
	/// gives 3 * 6 + 2 = 20. It indexes grids, not activeGrids, so hidden cells can be returned.
	/// </summary>
	public Nuts_GridPosition getNutsGrid(int row, int column){
		if(row == -1 || column == -1){
			return null;
		}

		//	Calculate which one of the grids we should be checking
		int chosenGridValue = (column * width) + row;
		
		//	If we're out of bounds, we know the column & row are invalid: they're out of bounds.
		if(chosenGridValue < 0 || chosenGridValue >= grids.Count) {
			return null;
		}
		
		//	If the grid is null, we know this column & row doesn't have a valid grid attached.
		if(grids[chosenGridValue] == null) {
			return null;
		}
		
		//	We want to return the index'th grid in the list, because we know that layout order.
		return grids[chosenGridValue];
	}

	#region COHESION CHECK

	public void StartCohesionChecks(){
		cohesionCheckButton.SetActive(false);
		cohesionCheckTitle.text = "CHECKING...";
		foreach(Nuts_GridPosition grid in activeGrids){
			grid.ShowCohesionCheckInProgress();
		}
		StartCoroutine(UpdateCohesionFailedLabel(3f));
	}

	IEnumerator UpdateCohesionFailedLabel(float seconds){
		// The delay scales with animMultiplier, e.g. 3 s at 0.5 waits 1.5 s. Failure counts are
		// read only after it.
		yield return new WaitForSeconds(seconds * AnimationSpeed.animMultiplier);
		cohesionCheckTitle.text = "COMPLETE";
		int totalFailed = 0;
		foreach(Nuts_GridPosition grid in activeGrids){
			totalFailed += grid.failedCohesionCount;
		}
		if(totalFailed == 0){
			cohesionCheckUnitLabel.text = "ALL PASSED";
		} else if(totalFailed == 1){
			cohesionInstruction.SetActive(true);
			cohesionCheckUnitLabel.text = "1 UNIT FAILED";
		} else {
			cohesionInstruction.SetActive(true);
			cohesionCheckUnitLabel.text = totalFailed + " UNITS FAILED";
		}
		// Re-enables the button that CheckIfCohesionChecksNeeded disabled.
		gpm.EnableNextPhaseButton();
	}

	public void UpdateIsMovable() {
		if(gpm.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT || gpm.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT){
			foreach(Nuts_GridPosition grid in activeGrids){
				grid.UpdateIsMovable();
			}
			gpm.UpdateNextTurnStatus();
		}
	}

	public void UpdateHasEnemies() {
		if(gpm.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gpm.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT){
			foreach(Nuts_GridPosition grid in activeGrids){
				if(! grid.gameObject.activeSelf){
					continue;
				}
				grid.UpdateHasEnemies();
			}
			gpm.UpdateNextTurnStatus();
		}
	}

	public void ResetMovementState() {
		//	Reset our movement and via context for each cell.
		foreach(Nuts_GridPosition grid in activeGrids){
			if(!grid.gameObject.activeSelf){
				continue;
			}
			grid.attachedData.Remove("MovementDistance");
			grid.attachedData.Remove("MovementVia");
		}
		// The sixth slot is cleared too, since PlaceCardInSixth reads its MovementVia.
		sixthGrid.attachedData.Remove("MovementDistance");
		sixthGrid.attachedData.Remove("MovementVia");
	}

	public void SetDefaultMovementContexts() {
		foreach(Nuts_GridPosition grid in activeGrids){
			if(!grid.gameObject.activeSelf){
				continue;
			}
		}
	}

	public void ApplyHitsToSSFanaticalEffortUnits(){
		List<object> ssCards = FindAll(Nuts_GridPosition.FindSS);
		// FindAll builds a fresh list, so changes the hits make to the grids do not alter what
		// this loop walks. Non-Card results are skipped.
		for(int i = ssCards.Count - 1; i >= 0; i--){
			Card card = ssCards[i] as Card;
			if(card != null){
				card.ApplyHitsToSSFanaticalEffortCards();
			}
		}
	}

	/// <summary>
	/// Only activeGrids are searched; the sixth slot, globalGrid and deadCards are not.
	/// </summary>
	public List<object> FindAll(Predicate<object> match){
		List<object> total = new List<object>();
		foreach(Nuts_GridPosition grid in activeGrids){
			total.AddRange(grid.FindAll(match));
		}
		return total;
	}

	#endregion
	
	#region PRE-PHASE STUFF

	public void ResetHighlights() {
		foreach(Nuts_GridPosition grid in activeGrids){
			// The grid selected in gpm keeps its highlight; the attack and movement resets make
			// the same exception.
			if(grid != gpm.selectedGrid){
				grid.UnHighlightGrid(true);
			}
		}
	}
	
	/// <summary>
	/// Arrow length follows the height of grids[0]'s widget as it stands when this is called.
	/// Missing arrows or sprites are skipped.
	/// </summary>
	private void SizeArrows() {
		UIWidget widget = grids[0].gameObject.GetComponent<UIWidget>();
		if(widget == null) {
			return;
		}
		int gridWidth = widget.height;
		
		GameObject arrowObj = GameObject.Find("AttackArrow1");
		if(arrowObj != null){
			UISprite arrow = arrowObj.GetComponent<UISprite>();
			if(arrow != null) {
				arrow.height = gridWidth;
			}
		}
		
		GameObject arrow2Obj = GameObject.Find("AttackArrow2");
		if(arrow2Obj != null){
			UISprite arrow2 = arrow2Obj.GetComponent<UISprite>();
			if(arrow2 != null) {
				arrow2.height = gridWidth;
			}
		}

		GameObject arrow3Obj = GameObject.Find("MovementArrow1");
		if(arrow3Obj != null){
			UISprite arrow3 = arrow3Obj.GetComponent<UISprite>();
			if(arrow3 != null) {
				arrow3.height = gridWidth;
			}
		}
		
		GameObject arrow4Obj = GameObject.Find("MovementArrow2");
		if(arrow4Obj != null){
			UISprite arrow4 = arrow4Obj.GetComponent<UISprite>();
			if(arrow4 != null) {
				arrow4.height = gridWidth;
			}
		}
	}

	#endregion

	#region COMBAT INFO HIGHLIGHTING
	
	public void ResetAttackHighlights() {
		GameObject arrowObj = GameObject.Find("AttackArrow1");
		if(arrowObj != null){
			UISprite arrow = arrowObj.GetComponent<UISprite>();
			if(arrow != null) {
				arrow.enabled = false;
			}
		}
		
		GameObject arrow2Obj = GameObject.Find("AttackArrow2");
		if(arrow2Obj != null){
			UISprite arrow2 = arrow2Obj.GetComponent<UISprite>();
			if(arrow2 != null) {
				arrow2.enabled = false;
			}
		}
		
		foreach(Nuts_GridPosition grid in activeGrids){
			if(grid != gpm.selectedGrid){
				grid.CombatUnhighlightGrid();
			}
		}
	}
	
	public void ResetMovementHighlights() {
		foreach(Nuts_GridPosition grid in activeGrids){
			if(grid != gpm.selectedGrid){
				grid.CombatUnhighlightGrid();
				grid.MovementUnhighlightGrid();
			}
		}
		// The sixth slot is not in activeGrids, so it is cleared separately.
		sixthGrid.MovementUnhighlightGrid();
		
		GameObject arrow3Obj = GameObject.Find("MovementArrow1");
		if(arrow3Obj != null){
			UISprite arrow3 = arrow3Obj.GetComponent<UISprite>();
			if(arrow3 != null) {
				arrow3.enabled = false;
			}
		}
		
		GameObject arrow4Obj = GameObject.Find("MovementArrow2");
		if(arrow4Obj != null){
			UISprite arrow4 = arrow4Obj.GetComponent<UISprite>();
			if(arrow4 != null) {
				arrow4.enabled = false;
			}
		}
	}
	
	#endregion

	#region TURN START PROCESSING

	private void NewPhase(bool reset) {
		// Supply is recomputed and the reinforcement flags reset at the start of every phase, not
		// only every turn.
		UpdateTilesSupply();
		ResetAttackHighlights();

		northAxisAlternateReinforcementUsed = false;
		southAxisAlternateReinforcementUsed = false;
		
		// Movement data is dropped when a combat phase starts, so distances from the last movement
		// phase are not reused.
		switch(gpm.phase) {
		case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
			ResetMovementState();
			break;
		case GamePhaseManager.GamePhase.GERMAN_COMBAT:
			ResetMovementState();
			break;
		}
	}

	#endregion

	public Card GetTrulyFamousGeneralAtGrid(Nuts_GridPosition grid){
		if(grid == null){
			return null;
		}

		List<object> allCards = grid.FindAll(Nuts_GridPosition.FindAllied);
		if(allCards != null && allCards.Count > 0) {
			allCards = allCards.FindAll(Nuts_GridPosition.FindEvents);
			if(allCards != null && allCards.Count > 0) {
				foreach(Card card in allCards) {
					if(card.eventData.name == "Truly Famous General: Patton"){
						return card;
					}
				}
			}
		}

		return null;
	}

	#region CARD PLCEMENT

	/// <summary>
	/// Moves a card into the sixth slot and returns true when that ends the game. The first
	/// recorded via cell is turned German, and attached events are destroyed before the card enters
	/// so their stat mods do not follow it.
	/// </summary>
	public bool PlaceCardInSixth(Card card) {
		if(GameSetupData.soundOn){
			NGUITools.PlaySound(cardSound);
		}
		object attachedVia = null;
		sixthGrid.attachedData.TryGetValue("MovementVia", out attachedVia);
		List<Nuts_GridPosition> moveVia = attachedVia as List<Nuts_GridPosition>;
		if(moveVia != null && moveVia.Count > 0){
			Nuts_GridPosition via = moveVia[0];
			via.SetSupplyState(SupplyState.SupplyStates.German);
		}
		
		//	Move the card in data.
		GridPosition movingFrom = card.GetGridPos();
		movingFrom.RemoveCardFromArea(card);
		
		//*	Destroy remaining stat mods attached here.
		card.DestroyAttachedEvents();
		card.inSixth = true;
		sixthGrid.gridPosition.AddCardToArea(card);
		
		//	Check victory condition.
		if(sixthGrid.completed){
			gpm.GameOver();
			return true;
		}
		return false;
	}

	/// <summary>
	/// One alternate reinforcement per front, tracked separately for north and south.
	/// </summary>
	public bool AxisAlternateReinforcementUsed(Nuts_GridPosition gridPos){
		if(gridPos.IsNorth()){
			return northAxisAlternateReinforcementUsed;
		} else {
			return southAxisAlternateReinforcementUsed;
		}
	}
	
	public void PlaceCard(Card card, Nuts_GridPosition gridPosition, bool playSound = true) {
		Card mustBeMovedFamousGeneral = null;
		bool firstCardInGridFamous = false;
		if(playSound && GameSetupData.soundOn) {
			NGUITools.PlaySound(cardSound);
		}
		//	If its from the hand, subtract a turn from the card, else leave it.
		if(card.cardInHand()){
			// Hand cards are charged one move here; the movement block below skips hand cards, so
			// they are not charged twice.
			card.movesThisTurn--;
			//	Check if an axis card is being placed in an alternate reinforcement zone.
			if(!card.isAllied && !card.gridsCanPlace.Contains(gridPosition) && card.alternateGridsCanPlace.Contains(gridPosition)) {
				if(gridPosition.IsNorth()) {
					northAxisAlternateReinforcementUsed = true;
				} else {
					southAxisAlternateReinforcementUsed = true;
				}
			}
			
			//	If its in our hand we have to move it from one of our special decks.
			GridPosition cardDeck = card.GetGridPos();
			if(cardDeck != null){
				cardDeck.RemoveCardFromArea(card);
			}

			//	Famous General
			if ((famousGeneralInPlay || fuelShortageManager.fuelShortageList.Count > 0) && card.isUnit) {
				List<object> famousGenerals = null;
				if(card.isAllied){
					famousGenerals = globalGrid.FindAll(Nuts_GridPosition.FindEvents);
					foreach (Card famousGeneral in famousGenerals) {
						switch (famousGeneral.eventData.name) {
						case "Famous General: Gavin":
						case "Famous General: Clarke":
						case "Famous General: Middleton":
						case "Fuel Shortage":
							if (famousGeneral.eventSelectedDivision == card.data.division) {
								card.AddCardModifier(famousGeneral.eventData.statModifierToPlay);
								card.RefreshStats();
							}
							break;
						default:
							break;
						}
					}
				} else {
					famousGenerals = globalGrid.FindAll(Nuts_GridPosition.FindEvents);
					foreach (Card famousGeneral in famousGenerals) {
						switch (famousGeneral.eventData.name) {
						case "Famous General: Bayerlein":
						case "Famous General: FM Model":
						case "Famous SS General: Peiper":
						case "Fuel Shortage":
							if (famousGeneral.eventSelectedDivision == card.data.division) {
								card.AddCardModifier(famousGeneral.eventData.statModifierToPlay);
								card.RefreshStats();
							}
							break;
						default:
							break;
						}
					}
				}
			}
			
			// Overrides the decrement above: such units always enter with exactly one move.
			if (card.data.mechOnTurnOfEntry){
				card.movesThisTurn = 1;
			}
		}

		else if(famousGeneralInPlay && card.isUnit && card.isAllied) {
			// An allied unit moving on the board picks up the modifier of a truly famous general
			// already at the destination.
			Card famousGeneral = GetTrulyFamousGeneralAtGrid(gridPosition);
			if (famousGeneral != null){
				card.AddCardModifier(famousGeneral.eventData.statModifierToPlay);
				card.RefreshStats();
			}
			
			Nuts_GridPosition source = card.GetNutsGrid();
			// The source is checked before the card leaves it, so a count of 1 means the moving
			// card is the last allied unit there.
			Card trulyFamousGeneral = GetTrulyFamousGeneralAtGrid(source);
			if(trulyFamousGeneral != null){
				List<object> associatedCards = source.FindAll(Nuts_GridPosition.FindAllied);
				if(associatedCards != null && associatedCards.Count > 0){
					associatedCards = associatedCards.FindAll(Nuts_GridPosition.FindUnits);
					if(associatedCards != null && associatedCards.Count > 0){
						// If this was the only allied unit, the general follows automatically;
						// otherwise it is offered only if it has not moved this turn.
						if(associatedCards.Count == 1){
							mustBeMovedFamousGeneral = trulyFamousGeneral;
							firstCardInGridFamous = true;
						}
						else if(!trulyFamousGeneral.movedThisTurn){
							mustBeMovedFamousGeneral = trulyFamousGeneral;
							firstCardInGridFamous = false;
						}
					}
				}
			}
		}
		

		GridPosition oldPos = card.GetGridPos();
		if(oldPos != null){
			oldPos.RemoveCardFromArea(card);
		}
		
		/*	MOVEMENT HANDLING	*/
		int moveStatus = 0;
		// Movement costs apply in both movement phases and also while a skorzenyMoveSelection is
		// pending.
		if(gpm.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT || gpm.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT || gpm.skorzenyMoveSelection != null){
			//	Evaluate if this card moved at all.
			card.movementManager.EvaluateMovement(card, false, gpm.skorzenyMoveSelection != null);
			
			//	Move normally here.
			object result;
			gridPosition.attachedData.TryGetValue("MovementDistance", out result);
			if(result != null){
				moveStatus = (int)result;
			}
			bool movementDelayed = moveStatus == 2;
			
			//	Subtract their movement restrictions.
			if(!card.cardInHand()){
				if(card.isMechanizedForMovement()){
					// A delayed move uses up all remaining moves of a mechanized unit; other units
					// lose one move either way.
					if(movementDelayed){
						card.movesThisTurn = 0;
						card.movedThisTurn = true;
					}
					else{
						card.movesThisTurn = card.movesThisTurn - 1;
						card.movedThisTurn = true;
					}
				}else{
					card.movesThisTurn = card.movesThisTurn - 1;
					card.movedThisTurn = true;
				}
			}
		}
		
		//	Move the card in data.
		if(card.cardInHand()){
			if(card.data.isAllied){
				deckManager.alliedHandGrid.RemoveCardFromArea(card);
			} else {
				deckManager.axisHandGrid.RemoveCardFromArea(card);
			}
		}
		card.gameObject.transform.position = gridPosition.transform.position;
		
		SupplyState.SupplyStates supplyState;
		if(card.isAllied){
			supplyState = SupplyState.SupplyStates.American;
		} else {
			supplyState = SupplyState.SupplyStates.German;
		}
		
		// On a delayed move the card keeps its via cell if it is still among the recorded ones,
		// else the first is taken. The via cell takes the mover's supply side unless it can be
		// bypassed, and only units claim it.
		if(moveStatus == 2){
			object attachedVia;
			gridPosition.attachedData.TryGetValue("MovementVia", out attachedVia);
			List<Nuts_GridPosition> moveVia = attachedVia as List<Nuts_GridPosition>;
			if(moveVia != null && moveVia.Count > 0){
				if(card.moveViaGrid == null || !moveVia.Contains(card.moveViaGrid)) {
					card.moveViaGrid = moveVia[0];
				}
				if(card.moveViaGrid != null && !card.moveViaGrid.CanBypass() && card.isUnit){
					card.moveViaGrid.SetSupplyState(supplyState);
				}
			}
		}
		// Only units change the cell's supply side; event cards leave it as it was.
		if(card.isUnit){
			gridPosition.SetSupplyState(supplyState);
		}
		gridPosition.gridPosition.AddCardToArea(card);
		card.SetTerrainType(gridPosition.terrainType);
		card.Refresh();
		

		gridPosition.UpdateOccupiedGraphics();
		// A general that must follow is placed once the unit is in its destination. When the AI
		// plays the allied side it decides; otherwise a panel asks the player.
		if (mustBeMovedFamousGeneral != null) {
			if(firstCardInGridFamous) {
				PlaceCard(mustBeMovedFamousGeneral, gridPosition);
			} else if (AI.isAllied) {
				AI aiController = FindObjectOfType<AI>();
				if(aiController.ShouldMoveTrulyFamous(mustBeMovedFamousGeneral, gridPosition)) {
					PlaceCard(mustBeMovedFamousGeneral, gridPosition);
				}
			} else {
				mustBeMovedFamousGeneral.OpenMoveTrulyFamousGeneralPanel(gridPosition);
			}
		}
	}

	#endregion
	
	#region OUT OF SUPPLY SHIT

	/// <summary>
	/// Uses the flags from UpdateTilesSupply, so it must run after the latest supply pass.
	/// </summary>
	public void CheckForOutOfSupply(bool isAllied){
		foreach(Nuts_GridPosition grid in activeGrids){
			//	Check for if a Nuts_GridPosition is out of supply.
			if(isAllied){
				grid.UpdateOutOfSupplyState(isAllied, grid.alliedSupply);
				continue;
			}
			grid.UpdateOutOfSupplyState(isAllied, grid.axisSupply);
		}
	}
	
	#endregion
	
	#region COHESION CHECK BOADCAST
	
	public bool CheckIfCohesionChecksNeeded(bool isAllied) {
		bool checksNeeded = false;
		int cohesionChecks = 0;
		foreach(Nuts_GridPosition grid in activeGrids){
			cohesionChecks += grid.ShowHits(isAllied);
		}
		if(cohesionChecks > 0){
			if(cohesionChecks == 1){
				cohesionCheckUnitLabel.text = "1 UNIT";
			}else{
				cohesionCheckUnitLabel.text = cohesionChecks + " UNITS";
			}
			
			checksNeeded = true;
			cohesionCheckTitle.text = "READY TO CHECK";
			// Stays disabled until UpdateCohesionFailedLabel finishes. With no hits the labels and
			// button are left untouched and false is returned.
			gpm.DisableNextPhaseButton();
			cohesionCheckButton.SetActive(true);
			cohesionInstruction.SetActive(false);
		}

		return checksNeeded;
	}

	#endregion
	
	#region SUPPLY CHECKS
	
	/// <summary>
	/// Called at every phase start from NewPhase. CheckForOutOfSupply reads the flags set here, so
	/// it must run after this.
	/// </summary>
	public void UpdateTilesSupply() {
		List<Nuts_GridPosition> searched = new List<Nuts_GridPosition>();
		List<Nuts_GridPosition> allSearched = new List<Nuts_GridPosition>();
		List<Nuts_GridPosition> axisSearched = new List<Nuts_GridPosition>();
		List<Nuts_GridPosition> alliedSearched = new List<Nuts_GridPosition>();
		List<Nuts_GridPosition> potentialAxisSearched = new List<Nuts_GridPosition>();
		List<Nuts_GridPosition> potentialAlliedSearched = new List<Nuts_GridPosition>();
		
		//	Setup by defaulting all search reset values.
		foreach(Nuts_GridPosition grid in activeGrids){
			grid.alliedSupply = false;
			grid.axisSupply = false;
			grid.potentialAlliedSupply = false;
			grid.potentialAxisSupply = false;
		}
		
		
		// Axis supply is traced from grids 0–5, the first run of six. A cell counts as supplied
		// only if its state is German and it holds no encircled unit, and only such cells pass the
		// search on to their neighbours; a non-matching cell that is reached gets the potential
		// flag instead.
		searched.Add(grids[0]);
		searched.Add(grids[1]);
		searched.Add(grids[2]);
		searched.Add(grids[3]);
		searched.Add(grids[4]);
		searched.Add(grids[5]);
		
		//	For all existing grids
		while (searched.Count > 0) {
			Nuts_GridPosition current = searched[0];
			SupplyState.SupplyStates state = current.GetSupplyState();
			
			//	Set up our supplies and such.
			if (state == SupplyState.SupplyStates.German && !current.encircledUnit) {
				//	Add to search, if unsearched.
				if(Nuts_GridPosition.GridIsValid(current.gridAbove) && !searched.Contains(current.gridAbove) && !allSearched.Contains(current.gridAbove)) {
					searched.Add(current.gridAbove);
				}
				if(Nuts_GridPosition.GridIsValid(current.gridBelow) && !searched.Contains(current.gridBelow) && !allSearched.Contains(current.gridBelow)) {
					searched.Add(current.gridBelow);
				}
				if(Nuts_GridPosition.GridIsValid(current.gridLeft) && !searched.Contains(current.gridLeft) && !allSearched.Contains(current.gridLeft)) {
					searched.Add(current.gridLeft);
				}
				if(Nuts_GridPosition.GridIsValid(current.gridRight) && !searched.Contains(current.gridRight) && !allSearched.Contains(current.gridRight)) {
					searched.Add(current.gridRight);
				}
				
				//	Set enemy supplied state
				axisSearched.Add(current);
				current.axisSupply = true;
				current.potentialAxisSupply = false;
			} else {
				//	Set potential supplied state
				potentialAxisSearched.Add(current);
				current.potentialAxisSupply = true;
				current.axisSupply = false;
			}
			
			//	Done searching, remove it from our queue and add it to our searched list.
			allSearched.Add(current);
			searched.Remove(current);
		}
		
		// Both lists are cleared so the allied pass can revisit cells the axis pass already
		// handled.
		searched.Clear();
		allSearched.Clear();
		
		// Allied supply is traced from the other edge cells: position 0 of runs 1–4 (6, 12, 18,
		// 24), the whole last run (30–35) and position 5 of runs 1–4 (29, 23, 17, 11). Grids 0–5
		// are never seeds here.
		searched.Add(grids[6]);
		searched.Add(grids[12]);
		searched.Add(grids[18]);
		searched.Add(grids[24]);
		searched.Add(grids[30]);
		searched.Add(grids[31]);
		searched.Add(grids[32]);
		searched.Add(grids[33]);
		searched.Add(grids[34]);
		searched.Add(grids[35]);
		searched.Add(grids[29]);
		searched.Add(grids[23]);
		searched.Add(grids[17]);
		searched.Add(grids[11]);
		
		//	For all existing grids
		while (searched.Count > 0) {
			Nuts_GridPosition current = searched[0];
			SupplyState.SupplyStates state = current.GetSupplyState();
			
			//	Set up our supplies and such.
			if (state == SupplyState.SupplyStates.American && !current.encircledUnit) {
				//	Add to search, if unsearched.
				if(Nuts_GridPosition.GridIsValid(current.gridAbove) && !searched.Contains(current.gridAbove) && !allSearched.Contains(current.gridAbove)) {
					searched.Add(current.gridAbove);
				}
				if(Nuts_GridPosition.GridIsValid(current.gridBelow) && !searched.Contains(current.gridBelow) && !allSearched.Contains(current.gridBelow)) {
					searched.Add(current.gridBelow);
				}
				if(Nuts_GridPosition.GridIsValid(current.gridLeft) && !searched.Contains(current.gridLeft) && !allSearched.Contains(current.gridLeft)) {
					searched.Add(current.gridLeft);
				}
				if(Nuts_GridPosition.GridIsValid(current.gridRight) && !searched.Contains(current.gridRight) && !allSearched.Contains(current.gridRight)) {
					searched.Add(current.gridRight);
				}
				
				//	Set enemy supplied state
				alliedSearched.Add(current);
				current.alliedSupply = true;
				current.potentialAlliedSupply = false;
			} else {
				//	Set potential supplied state
				potentialAlliedSearched.Add(current);
				current.potentialAlliedSupply = true;
				current.alliedSupply = false;
			}
			
			//	Done searching, remove it from our queue and add it to our searched list.
			allSearched.Add(current);
			searched.Remove(current);
		}
	}
	
	#endregion

	#region Division Searching
	
	/// <summary>
	/// Reads the static divisionToLookFor, so callers set it just before FindAll. Only objects
	/// whose type is exactly Card and that are units match.
	/// </summary>
	public static bool FindCardsOfDivision(System.Object card) {
		//	If its a card, check if its got my division.
		if(card.GetType() == typeof(Card)) {
			Card cardMove = card as Card;
			return (cardMove.isUnit && cardMove.data.division == divisionToLookFor);
		}
		//	All other cases we don't want this card.
		return false;
	}

	#endregion

	#region FAMOUS GENERAL

	/// <summary>
	/// Placed in globalGrid so that PlaceCard applies the modifier to units of this division
	/// entering later. Units already on active grids get it now.
	/// </summary>
	public void PlayFamousGeneralCard (Card card, int selectedDivision) {
		card.eventSelectedDivision = selectedDivision;
		globalGrid.AddCardToArea(card);
		famousGeneralsInPlayCount += 1;
		famousGeneralManager.AddFamousGeneral(card);
		//	Seek out our division.
		divisionToLookFor = selectedDivision;
		List<object> associatedCards = FindAll(FindCardsOfDivision);
		if(card.eventData.statModifierToPlay != null && associatedCards != null && associatedCards.Count > 0){
			foreach(Card cardItem in associatedCards) {
				cardItem.AddCardModifier(card.eventData.statModifierToPlay);
				cardItem.RefreshStats();
			}
		}
	}
	
	#endregion FAMOUS GENERAL

	#region FAMOUS GENERAL: THE LOOTERS

	/// <summary>
	/// Not put in globalGrid, so units of the division that enter later do not receive it; only
	/// units already on active grids do. Fanatical effort works the same way.
	/// </summary>
	public void PlayLootingCard (Card card, int selectedDivision) {
		//	Seek out our division.
		card.eventSelectedDivision = selectedDivision;
		divisionToLookFor = selectedDivision;
		List<object> associatedCards = FindAll(FindCardsOfDivision);
		if(card.eventData.statModifierToPlay != null && associatedCards != null && associatedCards.Count > 0){
			foreach(Card cardItem in associatedCards) {
				cardItem.AddCardModifier(card.eventData.statModifierToPlay);
				cardItem.RefreshStats();
			}
		}
	}
	
	#endregion

	#region FANATICAL EFFORT

	public void PlayFanaticalEffort (Card card, int selectedDivision) {
		//	Seek out our division.
		card.eventSelectedDivision = selectedDivision;
		divisionToLookFor = selectedDivision;
		List<object> associatedCards = FindAll(FindCardsOfDivision);
		if(card.eventData.statModifierToPlay != null && associatedCards != null && associatedCards.Count > 0){
			foreach(Card cardItem in associatedCards) {
				cardItem.AddCardModifier(card.eventData.statModifierToPlay);
				cardItem.RefreshStats();
			}
		}
	}
	
	#endregion
	
	#region FUEL SHORTAGE

	/// <summary>
	/// Clamped after the modifier is added and before stats refresh. The card goes into globalGrid,
	/// but the general count is not raised.
	/// </summary>
	public void PlayFuelShortageCard (Card card, int selectedDivision) {
		card.eventSelectedDivision = selectedDivision;
		globalGrid.AddCardToArea(card);
		fuelShortageManager.AddFuelShortage(card);
		//	Seek out our division.
		divisionToLookFor = selectedDivision;
		List<object> associatedCards = FindAll(FindCardsOfDivision);
		if(card.eventData.statModifierToPlay != null && associatedCards != null && associatedCards.Count > 0){
			foreach(Card cardItem in associatedCards) {
				cardItem.AddCardModifier(card.eventData.statModifierToPlay);
				cardItem.ClampToFuelShortage();
				cardItem.RefreshStats();
			}
		}
	}
	
	#endregion FUEL SHORTAGE

	#region TRULY FAMOUS GENERAL

	/// <summary>
	/// -1 means no division. The count is raised before PlaceCard, so famousGeneralInPlay already
	/// holds during the placement.
	/// </summary>
	public void PlayTrulyFamousGeneralCard (Card card, Nuts_GridPosition selectedGrid) {
		card.eventSelectedDivision = -1;
		famousGeneralsInPlayCount += 1;
		famousGeneralManager.AddFamousGeneral(card);
		PlaceCard(card, selectedGrid);
	}
	
	/// <summary>
	/// Detaches the modifier from every card before the count drops. SetActive(false) hides the
	/// object at once, because Destroy only takes effect at the end of the frame.
	/// </summary>
	public void RemoveFamousGeneralCard (Card card) {
		GridPosition generalGrid = card.GetGridPos();
		if(generalGrid != null) {
			generalGrid.RemoveCardFromArea(card);
		}
		
		card.eventData.statModifierToPlay.DetachFromAllCards(false);
		famousGeneralsInPlayCount -= 1;
		globalGrid.RemoveCardFromArea(card);
		famousGeneralManager.RemoveFamousGeneral(card);
		card.gameObject.SetActive(false);
		GameObject.Destroy(card.gameObject);
	}

	#endregion

	#region TRULY FAMOUS GENERAL: PATTON

	/// <summary>
	/// The flag sits on the shared modifier, so it affects every card carrying it. The division's
	/// units are refreshed so the change shows.
	/// </summary>
	public void NegateFamousGeneralCard(Card card){
		card.eventData.statModifierToPlay.negateFamousGeneral = true;
		famousGeneralManager.UpdateVisuals();
		//	Seek out our division.
		divisionToLookFor = card.eventSelectedDivision;
		List<object> associatedCards = FindAll(FindCardsOfDivision);
		if(associatedCards != null && associatedCards.Count > 0){
			foreach(Card cardItem in associatedCards) {
				cardItem.RefreshStats();
			}
		}
	}

	/// <summary>
	/// Units that have already moved keep their spent moves; only unmoved ones get their movement
	/// reset.
	/// </summary>
	public void NegateFuelShortage(Stat_Modifier statModifier){
		statModifier.ignoreFuelShortage = true;
		foreach(Card card in statModifier.attachedCards){
			card.DisplayFuelShortageSupressed(statModifier.sourceEventData.id);
			if(!card.movedThisTurn){
				card.ResetMovement();
			}
		}
		fuelShortageManager.UpdateVisuals();
	}

	#endregion

	#region KAMPFGRUPPE PEIPER

	/// <summary>
	/// Grids 24–35 are the last two runs of six; counts axis mechanized cards there.
	/// </summary>
	public int GermanMechsInRowsFourAndFive(){
		int count = 0;
		
		for(int i = 24; i < grids.Count; i++){
			//	Verify im looking at a valid Nuts_GridPosition.
			if(Nuts_GridPosition.GridIsValid(grids[i])){
				List<object> axisCards = grids[i].FindAll(Nuts_GridPosition.FindAxis);
				axisCards = axisCards.FindAll(Nuts_GridPosition.FindMechanized);
				count += axisCards.Count;
			}
		}
		return count;
	}

	#endregion KAMPFGRUPPE PEIPER

	#region CARD DIRECTORY METHODS

	/// <summary>
	/// Search order is active grids, sixth slot, deadCards, then globalGrid; the first match wins
	/// and null means not found. Hand decks are not searched.
	/// </summary>
	public Card FindCardWithID(string cardID){
		Card foundCard = null;
		foreach(Nuts_GridPosition grid in activeGrids){
			foundCard = FindCardInList(cardID, grid.gridPosition.cards);
			if(foundCard != null){
				return foundCard;
			}
		}
		foundCard = FindCardInList(cardID, sixthGrid.gridPosition.cards);
		if(foundCard != null){
			return foundCard;
		}
		foundCard = FindCardInList(cardID, deadCards.cards);
		if(foundCard != null){
			return foundCard;
		}
		foundCard = FindCardInList(cardID, globalGrid.cards);
		if(foundCard != null){
			return foundCard;
		}
		return foundCard;
	}

	/// <summary>
	/// Only objects whose type is exactly Card are compared; a null or empty ID returns null.
	/// </summary>
	public Card FindCardInList(string cardID, List<object> list){
		if(string.IsNullOrEmpty(cardID)){
			return null;
		}
		
		if(list == null || list.Count == 0){
			return null;
		}
		
		foreach(object obj in list){
			if(obj.GetType() == typeof(Card)){
				Card cardCast = obj as Card;
				if(cardCast.id == cardID){
					return cardCast;
				}
			}
		}

		return null;
	}

	#endregion
}
