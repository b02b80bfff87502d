/*
 * Runs the turn cycle of a two-side grid-and-card game. It tracks the current phase and the days
 * left, moves through four German phases and then four American ones, and refreshes the HUD labels
 * for each phase. MoveToNextPhase is the central coroutine. It can stop early to show a
 * confirmation dialog, and the confirm callback restarts it with nextPhaseHighlight switched on so
 * the same prompt is skipped. Other scene objects subscribe to the public delegate fields. On each
 * phase change this class clears event state held by AttackSetupManager, runs the grid's supply
 * and cohesion checks, and tells the AI a new phase has begun.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GamePhaseManager : MonoBehaviour {
	/// <summary>
	/// Days remaining. A new game starts at 15, the count drops by one each time American combat
	/// ends, and reaching 0 ends the game through CheckHasWon.
	/// </summary>
	public int days;
	public UILabel daysCountNumber;
	public UILabel daysCountText;
	
	/// <summary>
	/// Current phase. Within this class it is set by Start when loading, by MoveToNextPhase, and by
	/// CheckHasWon when the game is won.
	/// </summary>
	public GamePhase phase;
	
	public UILabel state;
	public UILabel instruction;
	
	public UISprite sprite;
	public UILabel sideLabel;
	
	public NextPhaseStart nextPhaseStartNotifier;
	
	public GameGridManager gameGrid;
	public MovingIntoGridDelegate movingIntoGrid;
	public MovingIntoGridDelegate movingFromGrid;
	public delegate void CardMovedDelegate(Card card);
	public CardMovedDelegate cardMoved;
	public GridAttacked gridAttacked;
	public UILabel context;
	public CardUnselected cardUnselected;
	/// <summary>
	/// Grid whose selection sprites are currently shown. UnselectCurrentGrid hides them but keeps
	/// this reference, so a later call resets the same grid again.
	/// </summary>
	public Nuts_GridPosition selectedGrid;
	public Nuts_GridHand alliedHand;
	public Nuts_GridHand axisHand;
	public UIButton nextPhaseButton;
	public GameObject nextPhaseHighlight;
	public Nuts_ConfirmDialog nutsConfirm;
	/// <summary>
	/// True until the first American combat phase ends. While it is true, entering American draw
	/// may trigger the first-turn reform step.
	/// </summary>
	public bool isFirstTurn;
	public delegate void GridBlitzed(Nuts_GridPosition grid);
	public GridBlitzed gridBlitzed;
	public EventSelection eventSelection;
	/// <summary>
	/// Set when a combat phase ends with a supply-drop check, and cleared when the player confirms
	/// the end-turn prompt.
	/// </summary>
	public bool  aboutToMoveToCohesion;
	public bool coordinatedAttackMode;
	public CoordinatedAttackManager coordinatedAttackManager;
	public bool capturedFuelSelectionMode;
	public Card capturedFuelSelectionCard;
	public GameObject capturedFuelSelectionTitle;
	public WeatherManager weatherManager;
	public Card skorzenyMoveSelection;
	public GameObject skorzenySelectionPanel;
	
	public ResultScreenManager resultScreenManager;
	private GameSaveLoad gameSaveLoad;
	public AI ai;
	/// <summary>
	/// Limits the supply-drop prompt to one showing per phase change. After the player confirms,
	/// the rerun skips the prompt. The flag is cleared once the phase switch runs.
	/// </summary>
	bool supplyConfirmationPromptShown = false;
	public static int supplyDropsInProgress=0;
	/// <summary>
	/// Allied infantry lost in the opening turn. It is handed to FirstTurnReform when American draw
	/// begins for the first time.
	/// </summary>
	public List<Card> alliedInfantryEliminatedFirstTurn = new List<Card>();

	/// <summary>
	/// Phases in cycle order: START, the four German phases, then the four American ones. Of the
	/// remaining values, only AMERICAN_WIN is assigned in this class, by CheckHasWon.
	/// </summary>
	public enum GamePhase
	{
		START,
		GERMAN_COHESION,
		GERMAN_DRAW_AND_REINFORCEMENT,
		GERMAN_MOVEMENT,
		GERMAN_COMBAT,
		AMERICAN_COHESION,
		AMERICAN_DRAW_AND_REINFORCEMENT,
		AMERICAN_MOVEMENT,
		AMERICAN_COMBAT,
		GERMAN_WIN,
		AMERICAN_WIN,
		ANYTIME,
		EITHER_COMBAT
	}
	
	/// <summary>
	/// The Skorzeny panel is visible exactly when a card is selected, and passing null hides it.
	/// </summary>
	public void SetSkorzenyMove(Card cardtoSet){
		skorzenyMoveSelection=cardtoSet;
		if (skorzenyMoveSelection==null){
			skorzenySelectionPanel.SetActive(false);
		}
		else{
			skorzenySelectionPanel.SetActive(true);
		}
	}
	
	/// <summary>
	/// Each wrapper below checks for null first, because a delegate field with no subscribers is
	/// null and invoking it would throw a NullReferenceException.
	/// </summary>
	public void GridWasBlitzed(Nuts_GridPosition grid)
	{
		if (gridBlitzed != null)
		{
			gridBlitzed(grid);
		}
	}
	
	public void MovingFromGrid(Nuts_GridPosition grid)
	{
		if (movingFromGrid != null)
		{
			movingFromGrid(grid);
		}
	}
	
	public void MovingIntoGrid(Nuts_GridPosition grid)
	{
		if (movingIntoGrid != null)
		{
			movingIntoGrid(grid);
		}
	}
	
	public void CardMoved(Card card)
	{
		if (cardMoved != null)
		{
			cardMoved(card);
		}
	}
	
	public void GridWasAttacked(Nuts_GridPosition attackedGrid, List<object> attackers)
	{
		if (gridAttacked != null)
		{
			gridAttacked(attackedGrid, attackers);
		}
	}
	
	/// <summary>
	/// The card argument is not used. Listeners are told to clear their selection only when
	/// singleOnly is true.
	/// </summary>
	public void CardSelected(Card card, bool singleOnly)
	{
		if (singleOnly)
		{
			if (cardUnselected != null)
			{
				cardUnselected();
			}
		}
	}
	
	/// <summary>
	/// The previous grid is cleared first so that only one grid shows the selected sprite at a
	/// time.
	/// </summary>
	public void GridSelected(Nuts_GridPosition nutsGrid)
	{
		UnselectCurrentGrid();
		selectedGrid = nutsGrid;
		
		foreach (UISprite selectedSprite in nutsGrid.gridSelectedSprites)
		{
			selectedSprite.color=Color.white;
			selectedSprite.spriteName = "hud_tile_selected";
			selectedSprite.enabled = true;
		}
		
	}
	

	/// <summary>
	/// Clears the grid's attackerSelected flag and hides its sprites. The sprite name goes back to
	/// the moveable tile so that re-enabling them elsewhere shows the plain tile.
	/// </summary>
	public void UnselectCurrentGrid()
	{
		if (selectedGrid != null)
		{
            selectedGrid.attachedData["attackerSelected"] = false;
			
			foreach (UISprite selectedSprite in selectedGrid.gridSelectedSprites)
			{
				selectedSprite.color=Color.white;
				selectedSprite.spriteName = "hud_tile_moveable";
				selectedSprite.enabled = false;
			}
		}
	}

	/// <summary>
	/// References left unassigned in the scene are found at startup. A loaded game restores days,
	/// the first-turn flag, the phase and the active event effects. A new game starts with 15 days
	/// on the first turn.
	/// </summary>
	void Start () {
		if (gameGrid == null)
		{
			gameGrid = FindObjectOfType<GameGridManager>();
		}
		if (ai == null)
		{
			ai = FindObjectOfType<AI>();
		}
		if(GameSetupData.loadFromSave){
			days = GameSetupData.loadDays;
			isFirstTurn=GameSetupData.firstDay;
			UpdateDaysText ();
			phase = GameSetupData.loadPhase;
			UpdatePhaseIndicator();
			
			AttackSetupManager attackSetupManager= FindObjectOfType<AttackSetupManager>();
			attackSetupManager.malmedyMassacreInPlay=GameSetupData.malmedyMassacreInPlay;
			
			if (!string.IsNullOrEmpty(GameSetupData.boundaryConfusionSelectedID)){
				// The Boundary Confusion target is looked up again by its saved card ID, and its
				// indicator is re-added so the restored effect is visible.
				attackSetupManager.boundaryConfusionCard=gameGrid.FindCardWithID(GameSetupData.boundaryConfusionSelectedID);
				attackSetupManager.boundaryConfusionCardID=GameSetupData.boundaryConfusionSourceID;
				attackSetupManager.boundaryConfusionCard.AddEventIndicator("Boundary Confusion","One unit is prevented from firing this phase", "icon_event_boundaryconfusion", "S120");
			}
		}
		else{
			days = 15;
			UpdateDaysText();
			isFirstTurn=true;
		}
	}
	
	/// <summary>
	/// Pluralises the label: 2 gives "Days Left", 1 gives "Day Left", and 0 or below leaves only
	/// the number.
	/// </summary>
	void UpdateDaysText()
	{
		daysCountNumber.text = days.ToString ();
		if (days > 1)
		{
			daysCountText.text = "Days Left";
		}
		else if (days == 1)
		{
			daysCountText.text = "Day Left";
		}
		else
		{
			daysCountText.text = string.Empty;
		}
	}
	
	/// <summary>
	/// Turning the highlight on makes the first guard in MoveToNextPhase fail, so the rerun started
	/// here does not ask the same question again.
	/// </summary>
	void MoveToNextPhaseConfirm()
	{
		aboutToMoveToCohesion=false;
		nextPhaseHighlight.SetActive(true);
		StartCoroutine(MoveToNextPhase());
	}
	
	/// <summary>
	/// Declining leaves the phase and all state unchanged.
	/// </summary>
	void MoveToNextPhaseDeny()
	{

	}
	/// <summary>
	/// When AI.isAllied is true, the AI plays the American side and the human owns the German
	/// phases; otherwise the human owns the American ones. START, the win phases and the remaining
	/// values always return false.
	/// </summary>
	public bool isPlayerTurn (){
		if(AI.isAllied){
			if(phase==GamePhaseManager.GamePhase.GERMAN_COHESION ||
			   phase==GamePhaseManager.GamePhase.GERMAN_COMBAT || 
			   phase==GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT || 
			   phase==GamePhaseManager.GamePhase.GERMAN_MOVEMENT ){
				return true;
			}
		}
		else{
			if(phase==GamePhaseManager.GamePhase.AMERICAN_COHESION ||
			   phase==GamePhaseManager.GamePhase.AMERICAN_COMBAT || 
			   phase==GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT || 
			   phase==GamePhaseManager.GamePhase.AMERICAN_MOVEMENT ){
				return true;
			}
		}
		return false;
		
	}

	/// <summary>
	/// Saves with OnSave(0) before the phase advances, so the save reflects the state at the end of
	/// the phase.
	/// </summary>
	public void CallMoveToNextPhase(){
		if (gameSaveLoad==null){
			gameSaveLoad=FindObjectOfType<GameSaveLoad>();
		}
		bool success=gameSaveLoad.OnSave(0);
		StartCoroutine(MoveToNextPhase());
	}

	/// <summary>
	/// Advances exactly one step per completed run. Any prompt ends the run with yield break, and a
	/// later confirm starts a fresh run.
	/// </summary>
	public IEnumerator MoveToNextPhase()
	{
		// The highlight is off while UpdateNextTurnStatus still finds allowed actions for the
		// human. The end-turn warning therefore appears only on the player's own turn, and only
		// when the endTurnOn setting is enabled.
		if(!nextPhaseHighlight.activeSelf && isPlayerTurn() && GameSetupData.endTurnOn){
			nutsConfirm.gameObject.SetActive(true);
			nutsConfirm.Setup(Vector3.zero,"You still have remaining actions.  Are you sure your want to end the turn?",true);
			nutsConfirm.confirmPressed=MoveToNextPhaseConfirm;
			nutsConfirm.denyPressed=MoveToNextPhaseDeny;
			yield break;
		}
		
		// Becomes true when the AI plays a supply drop. The supply check below then waits 4.5
		// seconds times the animation multiplier.
		bool AIattemptedSupplyDrop=false;
		if(!nutsConfirm.gameObject.activeSelf && GameSetupData.endTurnOn){
			// Leaving German combat leads into American cohesion and its supply check, so the
			// Allied hand is searched for a playable "U.S. Supply Drop" event.
			if (phase==GamePhase.GERMAN_COMBAT){
				aboutToMoveToCohesion=true;
				DeckManagers deckManager = FindObjectOfType<DeckManagers>();
				List<object> eventCards=deckManager.alliedHandGrid.FindAll(Nuts_GridPosition.FindEvents);
				AI ai= FindObjectOfType<AI>();
				foreach (Card eventCard in eventCards){
					if (eventCard.eventData.name=="U.S. Supply Drop" && eventCard.EvaluateEventConditions(false, null, null)){
						// only check for player, ai checks for itself
						if (AI.isAllied){
							if (ai.EvaluateAndPossiblyPlaySupplyDrop(eventCard)){
								AIattemptedSupplyDrop=true;
							}
						}
						else if (!supplyConfirmationPromptShown){
							supplyConfirmationPromptShown=true;// only need to prompt to play event once
							// prompt only for player
							nutsConfirm.gameObject.SetActive(true);
							nutsConfirm.Setup(Vector3.zero,"You may play your U.S. Supply Drop card to keep units in supply. Continue anyway?",true);
							nutsConfirm.confirmPressed=MoveToNextPhaseConfirm;
							nutsConfirm.denyPressed=MoveToNextPhaseDeny;
							yield break;
						}
					}
				}
			}
			else if (phase==GamePhase.AMERICAN_COMBAT){
				aboutToMoveToCohesion=true;
				DeckManagers deckManager = FindObjectOfType<DeckManagers>();
				List<object> eventCards=deckManager.axisHandGrid.FindAll(Nuts_GridPosition.FindEvents);
				
				AI ai= FindObjectOfType<AI>();

				foreach (Card eventCard in eventCards){
					if (eventCard.eventData.name=="Supply Drop!" && eventCard.EvaluateEventConditions(false, null, null)){
						// only check for player, ai checks for itself
						if (!AI.isAllied){
							if (ai.EvaluateAndPossiblyPlaySupplyDrop(eventCard)){
								AIattemptedSupplyDrop=true;
							}
						}
						else if (!supplyConfirmationPromptShown){
							supplyConfirmationPromptShown=true;
							// prompt only for player
							nutsConfirm.gameObject.SetActive(true);
							nutsConfirm.Setup(Vector3.zero,"You may play your Supply Drop! card to keep units in supply. Continue anyway?",true);
							nutsConfirm.confirmPressed=MoveToNextPhaseConfirm;
							nutsConfirm.denyPressed=MoveToNextPhaseDeny;
							yield break;
						}
					}
				}
			}
		}
		
		supplyConfirmationPromptShown=false;
		// The usual order is START, then German cohesion, draw, movement and combat, then the
		// American phases in the same order, and back to German cohesion. A cohesion phase is
		// skipped straight to draw when the grid reports that no cohesion checks are needed.
		switch (phase) {
		case GamePhase.START:
			phase=GamePhase.GERMAN_COHESION;
			if(AIattemptedSupplyDrop){yield return new WaitForSeconds(4.5f*AnimationSpeed.animMultiplier);}
			// The supply check runs with false before German cohesion and with true before
			// American cohesion.
			gameGrid.CheckForOutOfSupply(false);
			gameGrid.ResetHighlights();
			
			// Skipping cohesion still clears the event effects (Malmedy Massacre, Boundary
			// Confusion) that leaving cohesion would otherwise clear.
			if (!gameGrid.CheckIfCohesionChecksNeeded(false)){
				AttackSetupManager attackSetupManager=FindObjectOfType<AttackSetupManager>();
				attackSetupManager.malmedyMassacreInPlay=false;
				if (attackSetupManager.boundaryConfusionCard!=null){
					attackSetupManager.boundaryConfusionCard.RemoveEventIndicator(attackSetupManager.boundaryConfusionCardID);
				}
				attackSetupManager.boundaryConfusionCard=null;
				attackSetupManager.boundaryConfusionCardID=string.Empty;
				phase=GamePhase.GERMAN_DRAW_AND_REINFORCEMENT;
			}
			break;
		case GamePhase.GERMAN_COHESION:{
				AttackSetupManager attackSetupManager=FindObjectOfType<AttackSetupManager>();
				attackSetupManager.malmedyMassacreInPlay=false;
				// Units that failed their cohesion checks are removed before the event effects are
				// cleared.
				gameGrid.DestroyFailedUnits();
				if (attackSetupManager.boundaryConfusionCard!=null){
					attackSetupManager.boundaryConfusionCard.RemoveEventIndicator(attackSetupManager.boundaryConfusionCardID);
				}
				attackSetupManager.boundaryConfusionCard=null;
				attackSetupManager.boundaryConfusionCardID=string.Empty;
			}
			phase=GamePhase.GERMAN_DRAW_AND_REINFORCEMENT;
			break;
		case GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
			axisHand.highlightSprite.enabled = false;
			weatherManager.ClearFog();
			phase=GamePhase.GERMAN_MOVEMENT;
			break;
		case GamePhase.GERMAN_MOVEMENT:
			phase=GamePhase.GERMAN_COMBAT;
			break;
		case GamePhase.GERMAN_COMBAT:
			// Hits on SS Fanatical Effort units are applied when German combat ends, before any
			// American supply or cohesion work.
			gameGrid.ApplyHitsToSSFanaticalEffortUnits();
			phase=GamePhase.AMERICAN_COHESION;
			gameGrid.ResetHighlights();

			if(AIattemptedSupplyDrop){yield return new WaitForSeconds(4.5f*AnimationSpeed.animMultiplier);}
			gameGrid.CheckForOutOfSupply(true);
			if (!gameGrid.CheckIfCohesionChecksNeeded(true)){
				AttackSetupManager attackSetupManager=FindObjectOfType<AttackSetupManager>();
				if (attackSetupManager.boundaryConfusionCard!=null){
					attackSetupManager.boundaryConfusionCard.RemoveEventIndicator(attackSetupManager.boundaryConfusionCardID);
				}
				attackSetupManager.boundaryConfusionCard=null;
				attackSetupManager.boundaryConfusionCardID=string.Empty;
				phase=GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT;
			}
			
			break;
		case GamePhase.AMERICAN_COHESION:
			gameGrid.DestroyFailedUnits();
			{
				AttackSetupManager attackSetupManager=FindObjectOfType<AttackSetupManager>();
				if (attackSetupManager.boundaryConfusionCard!=null){
					attackSetupManager.boundaryConfusionCard.RemoveEventIndicator(attackSetupManager.boundaryConfusionCardID);
				}
				attackSetupManager.boundaryConfusionCard=null;
				attackSetupManager.boundaryConfusionCardID=string.Empty;
			}
			phase=GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT;
			break;
		case GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
			alliedHand.highlightSprite.enabled = false;
			phase=GamePhase.AMERICAN_MOVEMENT;
			break;
		case GamePhase.AMERICAN_MOVEMENT:
			phase=GamePhase.AMERICAN_COMBAT;
			break;
		case GamePhase.AMERICAN_COMBAT:
			// One full round uses one day. For example, a new game goes from 15 to 14 after the
			// first American combat, and isFirstTurn becomes false at the same point.
			days--;
			UpdateDaysText();
			isFirstTurn=false;
			if(AIattemptedSupplyDrop){yield return new WaitForSeconds(4.5f*AnimationSpeed.animMultiplier);}
			phase=GamePhase.GERMAN_COHESION;
			gameGrid.ResetHighlights();
			gameGrid.CheckForOutOfSupply(false);
			if (!gameGrid.CheckIfCohesionChecksNeeded(false)){
				AttackSetupManager attackSetupManager=FindObjectOfType<AttackSetupManager>();
				attackSetupManager.malmedyMassacreInPlay=false;
				if (attackSetupManager.boundaryConfusionCard!=null){
					attackSetupManager.boundaryConfusionCard.RemoveEventIndicator(attackSetupManager.boundaryConfusionCardID);
				}
				attackSetupManager.boundaryConfusionCard=null;
				attackSetupManager.boundaryConfusionCardID=string.Empty;
				phase=GamePhase.GERMAN_DRAW_AND_REINFORCEMENT;
			}
				
			break;
		}
		// Runs only during the opening round, because isFirstTurn is still true when American draw
		// is first reached.
		if (isFirstTurn && phase==GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT){
			if(alliedInfantryEliminatedFirstTurn.Count>0){
				FirstTurnReform firstTurnReform= FindObjectOfType<FirstTurnReform>();
				firstTurnReform.Setup(alliedInfantryEliminatedFirstTurn);
				// The wait grows with the number of reformed units. For example, 2 units at a
				// multiplier of 1 wait 3 + 4 = 7 seconds.
				yield return new WaitForSeconds(3f*AnimationSpeed.animMultiplier + (alliedInfantryEliminatedFirstTurn.Count*2 * AnimationSpeed.animMultiplier));
			}
		}
		
		// Victory is checked after every phase change. On a win the phase becomes AMERICAN_WIN;
		// otherwise highlights are reset, listeners get reset=true, and the AI starts its handling
		// of the new phase.
		if (CheckHasWon()) {
			GameOver();
		} else {
			if (gameGrid != null)
			{
				gameGrid.ResetHighlights();
				gameGrid.ResetMovementHighlights();
			}
			if (nextPhaseStartNotifier != null)
			{
				nextPhaseStartNotifier(true);
			}
			this.ai.NewPhase ();
		}
		// Runs in both branches. For AMERICAN_WIN all three helpers return empty strings.
		UpdatePhaseIndicator();
	}
	
	public void UpdatePhaseIndicator()
	{
		sprite.spriteName = GetPhaseSprite (phase);
		state.text = GetPhaseName(phase);
		sideLabel.text = GetSideLabel(phase);
	}

	/// <summary>
	/// Passes the negation of AI.isAllied, the days left and the final phase to the result screen.
	/// </summary>
	public void GameOver()
	{
		resultScreenManager.Setup(!AI.isAllied, days, phase);
	}

	/// <summary>
	/// Returns one icon per side. START, the win phases and the remaining values map to an empty
	/// sprite name.
	/// </summary>
	string GetPhaseSprite(GamePhase phase)
	{
		switch (phase) {
		case GamePhase.AMERICAN_COHESION:
			return "HUD_icon_turn_USA";
		case GamePhase.AMERICAN_COMBAT:
			return "HUD_icon_turn_USA";
		case GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
			return "HUD_icon_turn_USA";
		case GamePhase.AMERICAN_MOVEMENT:
			return "HUD_icon_turn_USA";
		case GamePhase.GERMAN_COHESION:
			return "HUD_icon_turn_germany";
		case GamePhase.GERMAN_COMBAT:
			return "HUD_icon_turn_germany";
		case GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
			return "HUD_icon_turn_germany";
		case GamePhase.GERMAN_MOVEMENT:
			return "HUD_icon_turn_germany";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// The label is relative to the human: the same phase reads "Your Turn" or "Opponent" depending
	/// on AI.isAllied.
	/// </summary>
	string GetSideLabel(GamePhase phase)
	{
		switch (phase) {
		case GamePhase.AMERICAN_COHESION:
			return AI.isAllied ? "Opponent" : "Your Turn";
		case GamePhase.AMERICAN_COMBAT:
			return AI.isAllied ? "Opponent" : "Your Turn";
		case GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
			return AI.isAllied ? "Opponent" : "Your Turn";
		case GamePhase.AMERICAN_MOVEMENT:
			return AI.isAllied ? "Opponent" : "Your Turn";
		case GamePhase.GERMAN_COHESION:
			return AI.isAllied ? "Your Turn" : "Opponent";
		case GamePhase.GERMAN_COMBAT:
			return AI.isAllied ? "Your Turn" : "Opponent";
		case GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
			return AI.isAllied ? "Your Turn" : "Opponent";
		case GamePhase.GERMAN_MOVEMENT:
			return AI.isAllied ? "Your Turn" : "Opponent";
		default:
			return string.Empty;
		}
	}

	string GetPhaseName(GamePhase phase)
	{
		switch (phase) {
		case GamePhase.AMERICAN_COHESION:
			return "Cohesion Check";
		case GamePhase.AMERICAN_COMBAT:
			return "Combat";
		case GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
			return "Draw & Reinforcement";
		case GamePhase.AMERICAN_MOVEMENT:
			return "Movement";
		case GamePhase.GERMAN_COHESION:
			return "Cohesion Check";
		case GamePhase.GERMAN_COMBAT:
			return "Combat";
		case GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
			return "Draw & Reinforcement";
		case GamePhase.GERMAN_MOVEMENT:
			return "Movement";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Both sides share the same instruction text for matching phases, and non-play phases return
	/// empty.
	/// </summary>
	string GetPhaseInstruction(GamePhase phase)
	{
		switch (phase) {
		case GamePhase.AMERICAN_COHESION:
			return "Any units with hits will be checked, and either will die or have its hits cleared.";
		case GamePhase.AMERICAN_COMBAT:
			return "Select any grid with enemys adjacent, then select the enemy to initiate combat.";
		case GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
			return "To play units onto the grid, drag them from the left onto their highlighted location.";
		case GamePhase.AMERICAN_MOVEMENT:
			return "Select a grid to view the list of units at that location, drag a unit to move it.";
		case GamePhase.GERMAN_COHESION:
			return "Any units with hits will be checked, and either will die or have its hits cleared.";
		case GamePhase.GERMAN_COMBAT:
			return "Select any grid with enemys adjacent, then select the enemy to initiate combat.";
		case GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
			return "To play units onto the grid, drag them from the left onto their highlighted location.";
		case GamePhase.GERMAN_MOVEMENT:
			return "Select a grid to view the list of units at that location, drag a unit to move it.";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Lights the next-phase highlight when the human has nothing left to do. For example, in
	/// American draw with no allowed cards left in the Allied hand, the highlight turns on. During
	/// the AI's phases and cohesion phases the highlight is left as it is.
	/// </summary>
	public void UpdateNextTurnStatus()
	{
		switch (this.phase) {
		case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
				if (!AI.isAllied) {
				List<object> allowed = this.alliedHand.FindAll (Nuts_GridPosition.FindAllowed);
				this.nextPhaseHighlight.SetActive(allowed.Count == 0);
			}
			break;
		case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
		case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
				if (!AI.isAllied) {
				// Grid positions are first filtered to allowed ones and then to the moving side's
				// units, so only the human's remaining options count.
				List<object> foundAllowed = this.gameGrid.FindAll (Nuts_GridPosition.FindAllowed);
				List<object> found = foundAllowed.FindAll(Nuts_GridPosition.FindAllied);
				this.nextPhaseHighlight.SetActive(found.Count == 0);
			}
			break;
		case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
				if (AI.isAllied) {
				List<object> allowed = this.axisHand.FindAll (Nuts_GridPosition.FindAllowed);
				this.nextPhaseHighlight.SetActive(allowed.Count == 0);
			}
			break;
		case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
		case GamePhaseManager.GamePhase.GERMAN_COMBAT:
			if (AI.isAllied) {
				List<object> foundAllowed = this.gameGrid.FindAll (Nuts_GridPosition.FindAllowed);
				List<object> found = foundAllowed.FindAll(Nuts_GridPosition.FindAxis);
				this.nextPhaseHighlight.SetActive(found.Count == 0);
			}
			break;
		}
	}
	/// <summary>
	/// The button and its highlight are always toggled together.
	/// </summary>
	public void DisableNextPhaseButton()
	{
		nextPhaseButton.isEnabled = false;
		nextPhaseHighlight.SetActive(false);
	}
	
	public void EnableNextPhaseButton()
	{
		nextPhaseButton.isEnabled = true;
		nextPhaseHighlight.SetActive(true);
	}
	
	/// <summary>
	/// The only ending checked here is running out of days. Because days drops only when American
	/// combat ends, this fires right after that phase. Note that the check also rewrites phase as a
	/// side effect.
	/// </summary>
	public bool CheckHasWon()
	{
		if (days == 0)
		{
			this.phase = GamePhase.AMERICAN_WIN;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Receives true from MoveToNextPhase whenever a new phase starts without the game ending.
	/// </summary>
	public delegate void NextPhaseStart(bool reset);
	public delegate void MovingIntoGridDelegate(Nuts_GridPosition grid);
	public delegate void MovingFromGridDelegate(Nuts_GridPosition grid);
	public delegate void GridAttacked(Nuts_GridPosition attackedGrid, List<object> attackers);
	public delegate void CardUnselected();
}
