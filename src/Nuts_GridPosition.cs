/*
 * A MonoBehaviour for one board square that mirrors the cards held by its GridPosition into NGUI
 * sprites and labels and applies square-level game rules. Start finds child sprites by name, then
 * subscribes to the GridPosition's card-added and card-removed events and to the
 * GamePhaseManager's card-moved and new-phase events. Those handlers recount units and divisions,
 * restyle population and encirclement markers, apply or strip event effects, and ask the
 * GameGridManager to recompute supply and movability. IsBlocked decides whether a card may enter,
 * and the cohesion, bugout, supply drop, fuel depot and bridge demolition routines roll dice and
 * show their results through coroutines. Input arrives through NGUI's OnPress, OnDragOver and
 * OnDragOut, which dispatch on the current phase to selection, movement-arrow and combat-targeting
 * logic; per-square data for that logic lives in attachedData and in flags that NewPhase resets.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Nuts_GridPosition : MonoBehaviour {
	/// <summary>
	/// The card container for this square. Every lookup below filters its cards, and Start falls
	/// back to the GridPosition on the same GameObject when this is left unset.
	/// </summary>
	public GridPosition gridPosition;

	/// <summary>
	/// Board coordinates. IsNorth, ContainsOurRiver, the twin-town check in UpdateTerrainGraphics
	/// and the bugout retreat, which steps to y + 1, all read them.
	/// </summary>
	public int x;
	public int y;

	public SupplyState supply;
	
	/// <summary>
	/// Orthogonal neighbours. Any of them may be null or inactive, so code tests them with
	/// GridIsValid before use. OnHighlight chains along them, and movement and attack arrows are
	/// rotated by comparing against them.
	/// </summary>
	public Nuts_GridPosition gridAbove;
	public Nuts_GridPosition gridLeft;
	public Nuts_GridPosition gridRight;
	public Nuts_GridPosition gridBelow;

	/// <summary>
	/// Start fills these from children named after the four corner tiles and their selection
	/// variants. The highlight methods recolour and toggle every sprite in gridSelectedSprites
	/// together.
	/// </summary>
	public List<UISprite> gridBackgroundSprites = new List<UISprite>();
	public List<UISprite> gridSelectedSprites = new List<UISprite>();

	// counts and stuff
	UISprite alliedMechSprite;
	UISprite axisMechSprite;
	UISprite alliedMixedMechSprite;
	UISprite axisMixedMechSprite;
	UISprite legSprite;
	UISprite countBackgroundSprite;
	public UILabel countLabel;
	UISprite backgroundSprite;

	GamePhaseManager gpm;
	GameGridManager ggm;
	public SelectionGrid selectionGrid;

	/// <summary>
	/// highlighted marks a square offered as a target, movementHighlighted one picked on the
	/// current move, blitz or coordinated attack, and combatHighlighted one that can be attacked.
	/// The Placement and Movement unhighlight methods rebuild the tile look from these flags.
	/// </summary>
	public bool highlighted;
	public bool movementHighlighted;
	public bool combatHighlighted;
	
	public GameObject contextObject;
	public UILabel contextLabel;
	
	public UISprite hitSprite;
	public UISprite cohesionCheckProgressSprite;
	public UISprite cohesionFailedSprite;
	/// <summary>
	/// Red used for the count label and the highlight sprite when units fail cohesion;
	/// UnHighlightGrid sets both back to white.
	/// </summary>
	Color failedCohesionColor = new Color(0.627451f, 0, 0);
	
	/// <summary>
	/// Loose per-square data keyed by string. This code reads "MovementDistance" (an int) and
	/// "MovementVia" (a list of squares) while dragging, and writes "attackerSelected" when this
	/// square is chosen as the attacking side.
	/// </summary>
	public Dictionary<string, object> attachedData = new Dictionary<string, object>();
	
	/// <summary>
	/// ShowHits sets this to the hit units of the checked side, and it is emptied after
	/// ShowCohesionCheckInProgress rolls for them. Failures go to cardsFailedCohesionCheck, which
	/// the result coroutines, ShowBugoutFailed and DestroyFailedUnits consume.
	/// </summary>
	List<object> cardsDueForCohesionCheck;
	List<object> cardsFailedCohesionCheck;
	public int failedCohesionCount;
	/// <summary>
	/// Output of the last IsBlocked call. It is true when every enemy unit here sits in a city,
	/// town or village, so entry counts as an encirclement rather than a block.
	/// </summary>
	public bool canBeEncircled;
	
	/// <summary>
	/// Set whenever any card arrives and cleared when each movement phase starts. IsBlocked refuses
	/// another allied reinforcement to the square while it is set.
	/// </summary>
	public bool reinforcedToThisTurn;

	public UISprite highlightSprite;

	UISprite citySprite;
	public UISprite cityOccupiedSprite;

	UISprite townSprite;
	public UISprite townOccupiedSprite;

	UISprite twinSprite;
	public UISprite twinOccupiedSprite;

	UISprite ridgeSprite;
	public UISprite bridgeSprite;

	UISprite forestSprite;
	UISprite riverSprite;

	UILabel populationLabel;
	
	public UISprite armoredEngineerSprite;

	public UISprite encircledSprite;
	public bool encircledUnit;
	public bool encircledUnitAllied;
	
	public Color occupiedCircleColor;

	public TerrainModifier.TerritoryType populationType;

	/// <summary>
	/// UpdateDivisionCounts rebuilds this from scratch on every add and remove, and cards with
	/// division 0 are left out.
	/// </summary>
	Dictionary<int, int> divisions = new Dictionary<int, int>();		// divisionNumber, divisionCount
	
	public UISprite mixedUnitBackground;

	/// <summary>
	/// IsBlocked reads these: an allied reinforcement may only be placed where alliedSupply or
	/// potentialAlliedSupply is true.
	/// </summary>
	public bool alliedSupply;
	public bool potentialAlliedSupply;

	public bool axisSupply;
	public bool potentialAxisSupply;

	public TerrainModifier.TerritoryType terrainType;

	Color alliedOccupiedColor = new Color(101f/255f, 203f/255f, 255f/255f);
	Color axisOccupiedColor = new Color(Color.red.r, Color.red.g, Color.red.b, 1);

	public UISprite outOfSupplySprite;
	public bool alliedOutOfSupply;
	public bool axisOutOfSupply;
	/// <summary>
	/// UpdateTerrainGraphics recomputes this as true when any terrain card here is bridged.
	/// </summary>
	public bool isBridged;

	public UISprite supplyDropInProgressSprite;
	
	CardListManager cardListManager;
	
	/// <summary>
	/// Per-turn flags reset in NewPhase. oneCardMovedOut is set when an axis unit leaves during
	/// German movement while traffic jam indicators are present.
	/// </summary>
	public bool capturedDepot;
	public bool canBypass;
	public bool bridgeIsDestroyed;
	public bool oneCardMovedOut;
	
	/// <summary>
	/// The Armored Engineers or SS Armored Engineers event card that gives this square an engineer
	/// bridge. While it is set, IsBlocked lets a mechanized axis card enter river terrain, and
	/// removing that card clears it.
	/// </summary>
	public Card bridgeCard;
	public bool bugoutAppliedThisTurn;
	public bool engineerCombatAppliedThisTurn;
	/// <summary>
	/// When set, IsBlocked counts the bridge here as usable even with allied units present.
	/// NewPhase clears it at the German draw and reinforcement phase.
	/// </summary>
	public bool MOD_BRIDGE_TEMP_OWNED;

	/// <summary>
	/// Number of population units that can take the cohesion bonus, set by UpdateOccupiedGraphics:
	/// 2 for a city or twin, 1 for a town.
	/// </summary>
	public int bonusCohesionCount;

	/// <summary>
	/// populationCohesionChoices holds the units chosen for the bonus and is kept stable across
	/// updates by DecideCohesionBonusIfSomeRemaining. possibleCohesionChoices holds every
	/// population unit seen on the last update.
	/// </summary>
	public List<Card> populationCohesionChoices = new List<Card>();
	public List<Card> possibleCohesionChoices = new List<Card>();

	public UISprite dropShadow;

	/// <summary>
	/// Indicator objects registered with the CardListManager. ClearTrafficJams removes them at the
	/// American draw and reinforcement phase.
	/// </summary>
	public List<GameObject> trafficJamIndicators = new List<GameObject>();
	static Dictionary<string, int> gm;
	/// <summary>
	/// Squares this one has already been attacked from. HasEnemies reports no enemies to those
	/// squares, and the list is cleared when either side's cohesion phase starts.
	/// </summary>
	public List<Nuts_GridPosition> gridsAttackedFromThisTurn = new List<Nuts_GridPosition>();
	public bool attemptedAttackIntoOccupiedThisTurn;

	/// <summary>
	/// Reason reported by IsBlocked. NOT_BLOCKED leaves the move open, ENEMIES_ONLY means enemy
	/// units outside a population block it, and OTHER covers the blitz, reinforcement, town-only
	/// and river rules. IsBlocked returns true for any value other than NOT_BLOCKED.
	/// </summary>
	public enum BlockType {
		INVALID = 0,
		NOT_BLOCKED = 1,
		ENEMIES_ONLY = 2,
		OTHER = 3,
	}

	#region Initialisation

	/// <summary>
	/// Caches child sprites by GameObject name and hides them, so the case labels must match the
	/// child names. Forest, River and Ridge are cached only when their objects are active, and the
	/// field stays null otherwise; UpdateTerrainGraphics checks for that null. The method then
	/// wires the event handlers that OnDestroy removes again, and finishes with HideHits, which
	/// also clears the highlight and so needs countLabel found first.
	/// </summary>
	void Start () {
		dropShadow.enabled = false;

		Transform[] trans = gameObject.GetComponentsInChildren<Transform>();
		foreach (Transform tran in trans) {
			switch (tran.gameObject.name) {
				case "BackgroundSprite":
					backgroundSprite = tran.gameObject.GetComponent<UISprite>();
					backgroundSprite.enabled = false;
					break;
				case "CounterBackground":
					countBackgroundSprite = tran.gameObject.GetComponent<UISprite>();
					countBackgroundSprite.enabled = false;
					break;
				case "CounterLabel":
					countLabel = tran.gameObject.GetComponent<UILabel>();
					countLabel.enabled = false;
					break;
				case "AmericanMechSprite":
					alliedMechSprite = tran.gameObject.GetComponent<UISprite>();
					alliedMechSprite.enabled = false;
					break;
				case "GermanMechSprite":
					axisMechSprite = tran.gameObject.GetComponent<UISprite>();
					axisMechSprite.enabled = false;
					break;
				case "AmericanMixedMechSprite":
					alliedMixedMechSprite = tran.gameObject.GetComponent<UISprite>();
					alliedMixedMechSprite.enabled = false;
					break;
				case "GermanMixedMechSprite":
					axisMixedMechSprite = tran.gameObject.GetComponent<UISprite>();
					axisMixedMechSprite.enabled = false;
					break;
				case "LegSprite":
					legSprite = tran.gameObject.GetComponent<UISprite>();
					legSprite.enabled = false;
					break;
				
				case "Top Left Tile":
					gridBackgroundSprites.Add(tran.gameObject.GetComponent<UISprite>());
					break;
				case "Top Right Tile":
					gridBackgroundSprites.Add(tran.gameObject.GetComponent<UISprite>());
					break;
				case "Bottom Left Tile":
					gridBackgroundSprites.Add(tran.gameObject.GetComponent<UISprite>());
					break;
				case "Bottom Right Tile":
					gridBackgroundSprites.Add(tran.gameObject.GetComponent<UISprite>());
					break;

				case "Top Left Tile Selection":
					gridSelectedSprites.Add(tran.gameObject.GetComponent<UISprite>());
					break;
				case "Top Right Tile Selection":
					gridSelectedSprites.Add(tran.gameObject.GetComponent<UISprite>());
					break;
				case "Bottom Left Tile Selection":
					gridSelectedSprites.Add(tran.gameObject.GetComponent<UISprite>());
					break;
				case "Bottom Right Tile Selection":
					gridSelectedSprites.Add(tran.gameObject.GetComponent<UISprite>());
					break;

				case "Forest":
					if (tran.gameObject.activeSelf) {
						forestSprite = tran.gameObject.GetComponent<UISprite>();
						forestSprite.enabled = false;
					}
					break;
				case "River":
					if (tran.gameObject.activeSelf) {
						riverSprite = tran.gameObject.GetComponent<UISprite>();
						riverSprite.enabled = false;
					}
					break;
				case "Ridge":
					if (tran.gameObject.activeSelf) {
						ridgeSprite = tran.gameObject.GetComponent<UISprite>();
						ridgeSprite.enabled = false;
					}
					break;
				case "BridgeSprite":
					bridgeSprite = tran.gameObject.GetComponent<UISprite>();
					bridgeSprite.enabled = false;
					break;
				
				case "Armored Engineer":
					armoredEngineerSprite = tran.gameObject.GetComponent<UISprite>();
					armoredEngineerSprite.enabled = false;
					break;
				
				case "Town Icon":
					townSprite = tran.gameObject.GetComponent<UISprite>();
					townSprite.enabled = false;
					break;
				case "City Icon":
					citySprite = tran.gameObject.GetComponent<UISprite>();
					citySprite.enabled = false;
					break;
				case "Twin Icon":
					twinSprite = tran.gameObject.GetComponent<UISprite>();
					twinSprite.enabled = false;
					break;
				case "Population Label":
					populationLabel = tran.gameObject.GetComponent<UILabel>();
					populationLabel.enabled = false;
					break;
			}
		}
		
		outOfSupplySprite.enabled = false;
		townOccupiedSprite.enabled = false;
		cityOccupiedSprite.enabled = false;
		twinOccupiedSprite.enabled = false;

		encircledSprite.enabled = false;

		mixedUnitBackground.enabled = false;

		// The inspector reference wins, and the component lookup only fills a missing one. If
		// neither exists, the card event subscriptions below are skipped.
		if (gridPosition == null)
			gridPosition = gameObject.GetComponent<GridPosition>();
		
		if (gridPosition != null) {
			gridPosition.cardAddedToGrid += CardAddedToGrid;
			gridPosition.cardRemovedFromGrid += CardRemovedFromGrid;
		}

		// The scene must contain a GamePhaseManager, because the subscriptions below dereference
		// the result directly.
		gpm = FindObjectOfType<GamePhaseManager>();
		gpm.cardMoved += CardMoved;
		gpm.nextPhaseStartNotifier += NewPhase;

		ggm = FindObjectOfType<GameGridManager>();
		
		supply = gameObject.GetComponentInChildren<SupplyState>();
		
		if (divisions == null)
			divisions = new Dictionary<int, int>();
		
		if (cardListManager == null) {
			cardListManager = FindObjectOfType<CardListManager>();
		}
		
		// divisions starts empty and is rebuilt whenever a card is added or removed.
		divisions.Clear();
		
		HideHits();
	}

	/// <summary>
	/// Unsubscribes from the same publishers Start used, so events no longer reach a destroyed
	/// square.
	/// </summary>
	void OnDestroy() {
		if (gpm != null) {
			gpm.nextPhaseStartNotifier -= NewPhase;
			gpm.cardMoved -= CardMoved;
		}

		if (gridPosition != null) {
			gridPosition.cardAddedToGrid -= CardAddedToGrid;
			gridPosition.cardRemovedFromGrid -= CardRemovedFromGrid;
		}
	}

	#endregion

	#region Generic

	/// <summary>
	/// Squares with x of 3 or more count as north. For example, x = 2 is south and x = 3 is north.
	/// </summary>
	public bool IsNorth() {
		return x >= 3;
	}

	/// <summary>
	/// True only for the squares (1,1), (2,1) and (3,1).
	/// </summary>
	public bool ContainsOurRiver() {
		return y == 1 && (x == 1 || x == 2 || x == 3);
	}

	/// <summary>
	/// Shows the white highlight when any unit card here passes EvaluateIsMovable. AI.isAllied
	/// names the AI side, so this acts only in the human side's movement phase; in other phases the
	/// highlight is left untouched.
	/// </summary>
	public void UpdateIsMovable() {
		bool anyMovable = false;
		foreach (object obj in gridPosition.cards) {
			if (obj.GetType() == typeof(Card)) {
				Card c = obj as Card;
				if (c.EvaluateIsMovable()) {
					anyMovable = true;
				}
			}
		}

		if ((AI.isAllied && gpm.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT) || (!AI.isAllied && gpm.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT)) {
			highlightSprite.color = Color.white;
			highlightSprite.enabled = anyMovable;
		}
	}

	/// <summary>
	/// Same pattern as UpdateIsMovable, applied to the human side's combat phase and using
	/// EvaluateHasEnemies.
	/// </summary>
	public void UpdateHasEnemies() {
		bool anyHasEnemies = false;
		foreach (object obj in gridPosition.cards) {
			if (obj.GetType() == typeof(Card)) {
				Card c = obj as Card;
				if (c.EvaluateHasEnemies()) {
					anyHasEnemies = true;
				}
			}
		}

		if ((AI.isAllied && gpm.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT) || (!AI.isAllied && gpm.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT)) {
			highlightSprite.color = Color.white;
			highlightSprite.enabled = anyHasEnemies;
		}
	}

	/// <summary>
	/// Applies a supply result for one side. A matching supply-drop event on the square forces
	/// inSupply to true whatever the argument says. The side's out-of-supply flag is always set,
	/// but the marker shows only when that side has units here, and each such unit is told its
	/// state. Example: allied, inSupply false, one allied unit and no drop event gives
	/// alliedOutOfSupply true with the marker on; adding a U.S. Supply Drop event turns both off.
	/// </summary>
	public void UpdateOutOfSupplyState(bool isAllied, bool inSupply) {
		if (isAllied) {
			List<object> alliedUnitsAtgrid = gridPosition.FindAll(FindAllied);
			List<object> eventsAtgrid = gridPosition.FindAll(FindEvents);
			// FindEvents keeps only objects of exact type Card, so the cast in this foreach holds.
			foreach (Card eventCard in eventsAtgrid) {
				if (eventCard.eventData.name == "U.S. Supply Drop") {
					inSupply = true;
				}
			}

			alliedUnitsAtgrid = alliedUnitsAtgrid.FindAll(FindUnits);
			if (alliedUnitsAtgrid.Count == 0) {
				alliedOutOfSupply = !inSupply;
				outOfSupplySprite.enabled = false;
			}
			else {
				alliedOutOfSupply = !inSupply;
				outOfSupplySprite.enabled = !inSupply;
			}

			foreach (Card c in alliedUnitsAtgrid) {
				c.SetOutOfSupplyState(inSupply);
			}
		}
		else {
			List<object> axisUnitsAtgrid = gridPosition.FindAll(FindAxis);
			List<object> eventsAtgrid = gridPosition.FindAll(FindEvents);
			foreach (Card eventCard in eventsAtgrid) {
				if (eventCard.eventData.name == "Supply Drop!") {
					inSupply = true;
				}
			}

			axisUnitsAtgrid = axisUnitsAtgrid.FindAll(FindUnits);
			if (axisUnitsAtgrid.Count == 0) {
				axisOutOfSupply = !inSupply;
				outOfSupplySprite.enabled = false;
			}
			else {
				axisOutOfSupply = !inSupply;
				outOfSupplySprite.enabled = !inSupply;
			}

			foreach (Card c in axisUnitsAtgrid) {
				c.SetOutOfSupplyState(inSupply);
			}
		}
	}

	/// <summary>
	/// Lights the highlight sprite when any unit card here has allowed set. This happens only on
	/// the player's turn and outside both cohesion phases; otherwise the highlight is switched off.
	/// </summary>
	public void UpdateAllowedHighlight() {
		if (gpm != null && gpm.isPlayerTurn() && gpm.phase != GamePhaseManager.GamePhase.AMERICAN_COHESION && gpm.phase != GamePhaseManager.GamePhase.GERMAN_COHESION) {
			List<object> highlightSpriteObjects = FindAll(FindAllowed);
			if (highlightSpriteObjects != null && highlightSpriteObjects.Count > 0) {
				highlightSpriteObjects = highlightSpriteObjects.FindAll(FindUnits);
				highlightSprite.enabled = highlightSpriteObjects.Count > 0;	
			} else {
				highlightSprite.enabled = false;
			}
		}
		else {
			highlightSprite.enabled = false;
		}
	}

	/// <summary>
	/// Handler for the phase-change notification. It hides the combat analysis panel and resets
	/// per-turn flags for the phase that is starting. Most draw, movement and combat phases also
	/// recount units, clear highlights and hide hit markers. The panel lookup expects an object
	/// named CombatAnalysis to exist.
	/// </summary>
	void NewPhase(bool reset) {
		GameObject objCombatAnalysisPanel = GameObject.Find("CombatAnalysis");
		CombatAnalysisPanel cpp = objCombatAnalysisPanel.GetComponent<CombatAnalysisPanel>();
		cpp.HidePanel();

		// This is cleared on every phase change, before the gpm null check.
		attemptedAttackIntoOccupiedThisTurn = false;

		if (gpm == null)
			return;
		
		switch (gpm.phase) {
			// Attack history is kept through combat and cleared only when a cohesion phase starts.
			// HasEnemies therefore excludes repeat attacks from the same square until then.
			case GamePhaseManager.GamePhase.GERMAN_COHESION:
				gridsAttackedFromThisTurn.Clear();
				break;
			case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
				// The German draw phase resets bridge ownership, bugout and depot capture for the
				// new turn.
				MOD_BRIDGE_TEMP_OWNED = false;
				bugoutAppliedThisTurn = false;
				capturedDepot = false;
				outOfSupplySprite.enabled = false;
				UpdateUnitCount();
				UnHighlightGrid(false);
				HideHits();
				break;	
			case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
				UpdateUnitCount();
				UnHighlightGrid(false);
				// Reinforcement and bypass flags reset only when movement begins. Cards placed
				// during the draw phase therefore still block further allied reinforcement here
				// until then.
				reinforcedToThisTurn = false;
				canBypass = false;
				oneCardMovedOut = false;
				HideHits();
				break;
			case GamePhaseManager.GamePhase.GERMAN_COMBAT:
				engineerCombatAppliedThisTurn = false;
				UpdateUnitCount();
				UnHighlightGrid(false);
				HideHits();
				break;

			case GamePhaseManager.GamePhase.AMERICAN_COHESION:
				gridsAttackedFromThisTurn.Clear();
				break;
			case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
				ClearTrafficJams();
				capturedDepot = false;
				outOfSupplySprite.enabled = false;
				UpdateUnitCount();
				UnHighlightGrid(false);
				HideHits();
				break;	
			case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
				UpdateUnitCount();
				UnHighlightGrid(false);
				reinforcedToThisTurn = false;
				oneCardMovedOut = false;
				canBypass = false;
				HideHits();
				break;
			case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
				UpdateUnitCount();
				UnHighlightGrid(false);
				HideHits();
				break;

			default:
				HideHits();
				break;
		}
	}
	
	/// <summary>
	/// Walks the list from the end because each indicator is removed from it inside the loop. Each
	/// indicator is also unregistered from the CardListManager.
	/// </summary>
	void ClearTrafficJams() {
		// trafficJamIndicators
		if (trafficJamIndicators.Count > 0) {
			if (cardListManager == null) {
				cardListManager = FindObjectOfType<CardListManager>();
			}
			
			for (int i = trafficJamIndicators.Count - 1; i >= 0; i--) {
				GameObject indicatorObj = trafficJamIndicators[i];
				cardListManager.RemoveGridEventIndicator(indicatorObj, this);
				trafficJamIndicators.Remove(indicatorObj);
			}
		}
	}

	/// <summary>
	/// During draw/reinforcement and movement phases, any card move clears this square's highlight
	/// and then recomputes the allowed highlight.
	/// </summary>
	void CardMoved(Card card) {
		if (gpm.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT || gpm.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT || gpm.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT || gpm.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT) {
			UnHighlightGrid(true);	
		}
	}

	/// <summary>
	/// Runs for every object added to the GridPosition. Only exact Card instances get card-specific
	/// handling; terrain and other objects go straight to the shared refresh at the end. The
	/// gridPosition parameter shadows the field of the same name. Division counts are updated
	/// before the occupied graphics, and grid-wide supply and movability are recalculated last so
	/// they see the new card.
	/// </summary>
	void CardAddedToGrid(GridPosition gridPosition, object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			c.SetNutsGrid(this);
			
			// Any arriving card, event or unit, marks the square as reinforced this turn.
			reinforcedToThisTurn = true;

			UpdateDivisionCounts();
			
			// For event cards, the famous-general event buffs allied units already here, and an
			// engineer event makes this the bridge square.
			if (!c.isUnit && c.isAllied && c.eventData.name == "Truly Famous General: Patton") {
				AddTrulyFamousGeneralToArea(c);
			}
			else if (!c.isUnit) {
				if (c.eventData.name == "Armored Engineers" || c.eventData.name == "SS Armored Engineers") {
					AddEngineerBridge(c);
				}
			}
			
			// A unit joining a square that already holds a Fortified Position event receives that
			// event's stat modifier, and its stats are recomputed immediately.
			if (c.isUnit && gridPosition != null) {
				List<object> eventsAtgrid = gridPosition.FindAll(FindEvents);
				if (eventsAtgrid != null && eventsAtgrid.Count > 0) {
					for (int i = eventsAtgrid.Count - 1; i >= 0; i--) {
						Card eventCard = eventsAtgrid[i] as Card;
						if (eventCard != null && eventCard.eventData != null) {
							if (eventCard.eventData.name == "Fortified Position") {
								c.cardModifier.AddStatModifier(eventCard.eventData.statModifierToPlay, c);
								c.RefreshStats();
							}
						}
					}
				}
			}
		}
		UpdateUnitCount();
		UpdateOccupiedGraphics();
		ggm.UpdateTilesSupply();
		ggm.UpdateIsMovable();
	}

	/// <summary>
	/// Finds every Fortified Position event here and detaches its modifier from all cards. It then
	/// takes the event out of its area and deactivates and destroys its GameObject. Deactivating
	/// hides the object at once, because Unity's Destroy takes effect only at the end of the frame.
	/// </summary>
	void DestroyFortifiedPosition () {
		List<object> eventsAtgrid = FindAll(FindEvents);
		if (eventsAtgrid != null && eventsAtgrid.Count > 0) {
			// Find the fortified position event
			for (int i = eventsAtgrid.Count - 1; i >= 0; i--) {
				Card eventCard = eventsAtgrid[i] as Card;
				if (eventCard.eventData.name == "Fortified Position") {
					eventCard.eventData.statModifierToPlay.DetachFromAllCards();
					GridPosition eventGP = eventCard.GetGridPos();
					if (eventGP != null) {
						eventGP.RemoveCardFromArea(eventCard);
					}
					eventCard.gameObject.SetActive(false);
					Destroy(eventCard.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Mirror of CardAddedToGrid. The card leaves the population cohesion choices, a leaving
	/// famous-general event strips its modifier from allied units, and a leaving bridge card
	/// removes the engineer bridge. A leaving unit drops any Fortified Position modifier it
	/// carried. Supply and movability are recalculated before the count and graphic updates.
	/// </summary>
	void CardRemovedFromGrid(GridPosition gridPosition, object card) {
		if (card != null && card.GetType() == typeof (Card)) {
			Card c = card as Card;
			
			if (populationCohesionChoices.Contains(c)) {
				populationCohesionChoices.Remove(c);
			}

			if (!c.isUnit && c.isAllied && c.eventData.name == "Truly Famous General: Patton") {
				RemoveTrulyFamousGeneralFromArea(c);
			}
			else if (!c.isUnit && card == bridgeCard) {
				RemoveEngineerBridge();
			}

			// An axis unit leaving during German movement while traffic jam indicators exist
			// records that one card has moved out.
			if (c.isUnit && !c.isAllied && gpm.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT) {
				if (trafficJamIndicators.Count > 0) {
					oneCardMovedOut = true;
				}
			}
			
			c.RefreshStats();
			// Remove fortified position
			if (c.isUnit && c.cardModifier != null && c.cardModifier.statModifiers != null) {
				for (int i = c.cardModifier.statModifiers.Count - 1; i >= 0; i--) {
					Stat_Modifier mod = c.cardModifier.statModifiers[i];
					if (mod != null && mod.sourceEventData != null) {
						if (mod.sourceEventData.name == "Fortified Position") {
							c.cardModifier.RemoveEventModifier(mod, c, true);
						}
					}
				}
			}
			
			// Units are filtered first and then allied ones. When none remain, the square loses
			// its Fortified Position.
			List<object> unitsAtgrid = FindAll(FindUnits);
			unitsAtgrid = unitsAtgrid.FindAll(FindAllied);
			if (unitsAtgrid.Count == 0) {
				DestroyFortifiedPosition();
			}
		}

		ggm.UpdateTilesSupply();
		UpdateUnitCount();
		ggm.UpdateIsMovable();
		UpdateDivisionCounts();
		UpdateOccupiedGraphics();
	}

	/// <summary>
	/// Returns the side of the first unit card found standing in a city, town or village, or false
	/// when there is none. UpdateUnitCount uses it as the tie-break when both sides have units
	/// here.
	/// </summary>
	bool IsUnitsInPopulationAllied() {
		List<object> unitCards = gridPosition.FindAll(FindUnits);

		foreach (Card card in unitCards) {
			switch (card.terrainType) {
				case TerrainModifier.TerritoryType.CITY:
					return card.isAllied;
				case TerrainModifier.TerritoryType.TOWN:
					return card.isAllied;
				case TerrainModifier.TerritoryType.VILLAGE:
					return card.isAllied;
			}
		}

		return false;
	}

	/// <summary>
	/// Drives the unit counter. There are four cases: mechanized and leg units together, mechanized
	/// only, leg only, or none. With one side present its background shows; with both sides,
	/// IsUnitsInPopulationAllied decides which side goes on mixedUnitBackground. The label counts
	/// unit cards of both sides. Example: two allied armour and one German infantry unit take the
	/// mixed-icon case with a count of 3.
	/// </summary>
	void UpdateUnitCount() {
		List<object> armoredUnitCards = gridPosition.FindAll(FindMechanized);
		List<object> legUnitCards = gridPosition.FindAll(FindLeg);
		
		if (armoredUnitCards.Count > 0 && legUnitCards.Count > 0) {
			// Show leg and mech icons
			List<object> alliedMixedMechCards = gridPosition.FindAll(FindAllied);
			if (alliedMixedMechCards != null) {
				alliedMixedMechCards = alliedMixedMechCards.FindAll(FindUnits);
			}
			List<object> axisMixedMechCards = gridPosition.FindAll(FindAxis);
			if (axisMixedMechCards != null) {
				axisMixedMechCards = axisMixedMechCards.FindAll(FindUnits);
			}

			// Only one side is present, so that side's background shows and the second background
			// is hidden.
			if (alliedMixedMechCards.Count > 0 && axisMixedMechCards.Count == 0) {
				backgroundSprite.spriteName = "HUD_icon_unit_USA";
				alliedMixedMechSprite.enabled = true;
				axisMixedMechSprite.enabled = false;
				
				mixedUnitBackground.enabled = false;
			}
			else if (axisMixedMechCards.Count > 0 && alliedMixedMechCards.Count == 0) {
				backgroundSprite.spriteName = "HUD_icon_unit_Germany";
				axisMixedMechSprite.enabled = true;
				alliedMixedMechSprite.enabled = false;
				
				mixedUnitBackground.enabled = false;
			}
			else if (IsUnitsInPopulationAllied()) {
				backgroundSprite.spriteName = "HUD_icon_unit_Germany";
				axisMixedMechSprite.enabled = true;
				alliedMixedMechSprite.enabled = false;
				
				mixedUnitBackground.enabled = true;
				mixedUnitBackground.spriteName = "HUD_icon_unit_USA";
			}
			else {
				backgroundSprite.spriteName = "HUD_icon_unit_USA";
				alliedMixedMechSprite.enabled = true;
				axisMixedMechSprite.enabled = false;
				
				mixedUnitBackground.enabled = true;
				mixedUnitBackground.spriteName = "HUD_icon_unit_Germany";
			}

			backgroundSprite.enabled = true;
			countBackgroundSprite.enabled = true;
			countLabel.enabled = true;
			countLabel.text = (armoredUnitCards.Count + legUnitCards.Count).ToString();
				
			axisMechSprite.enabled = false;
			alliedMechSprite.enabled = false;

			dropShadow.enabled = true;

			legSprite.enabled = true;
			// Supply visuals are shown whenever any unit is here and hidden only in the empty
			// case.
			supply.UpdateStateVisuals(true);
		}
		else if (armoredUnitCards.Count > 0) {
			// Show mech icon
			List<object> alliedMixedMechCards = armoredUnitCards.FindAll(FindAllied);
			List<object> axisMixedMechCards = armoredUnitCards.FindAll(FindAxis);
			
			if (alliedMixedMechCards.Count > 0 && axisMixedMechCards.Count == 0) {
				backgroundSprite.spriteName = "HUD_icon_unit_USA";
				alliedMechSprite.enabled = true;
				axisMechSprite.enabled = false;
				
				mixedUnitBackground.enabled = false;
			}
			else if (axisMixedMechCards.Count > 0 && alliedMixedMechCards.Count == 0) {
				backgroundSprite.spriteName = "HUD_icon_unit_Germany";
				axisMechSprite.enabled = true;
				alliedMechSprite.enabled = false;

				mixedUnitBackground.enabled = false;
			}
			else if (IsUnitsInPopulationAllied()) {
				backgroundSprite.spriteName = "HUD_icon_unit_Germany";
				axisMechSprite.enabled = true;
				alliedMechSprite.enabled = false;

				mixedUnitBackground.enabled = true;
				mixedUnitBackground.spriteName = "HUD_icon_unit_USA";
			}
			else {
				backgroundSprite.spriteName = "HUD_icon_unit_USA";
				alliedMechSprite.enabled = true;
				axisMechSprite.enabled = false;
				
				mixedUnitBackground.enabled = true;
				mixedUnitBackground.spriteName = "HUD_icon_unit_Germany";
			}

			backgroundSprite.enabled = true;
			countBackgroundSprite.enabled = true;
			countLabel.enabled = true;
			countLabel.text = armoredUnitCards.Count.ToString();
			legSprite.enabled = false;
			
			alliedMixedMechSprite.enabled = false;
			axisMixedMechSprite.enabled = false;
			
			dropShadow.enabled = true;
			supply.UpdateStateVisuals(true);
		}
		else if (legUnitCards.Count > 0) {
			List<object> alliedLegCards = legUnitCards.FindAll(FindAllied);
			List<object> axisLegCards = legUnitCards.FindAll(FindAxis);
			
			if (alliedLegCards.Count > 0 && axisLegCards.Count == 0) {
				backgroundSprite.spriteName = "HUD_icon_unit_USA";
				mixedUnitBackground.enabled = false;
			}
			else if (axisLegCards.Count > 0 && alliedLegCards.Count == 0) {
				backgroundSprite.spriteName = "HUD_icon_unit_Germany";
				mixedUnitBackground.enabled = false;
			}
			else if (IsUnitsInPopulationAllied()) {
				backgroundSprite.spriteName = "HUD_icon_unit_Germany";
				mixedUnitBackground.enabled = true;
				mixedUnitBackground.spriteName = "HUD_icon_unit_USA";
			}
			else {
				backgroundSprite.spriteName = "HUD_icon_unit_USA";
				mixedUnitBackground.enabled = true;
				mixedUnitBackground.spriteName = "HUD_icon_unit_Germany";
			}

			backgroundSprite.enabled = true;
			countBackgroundSprite.enabled = true;
			countLabel.enabled = true;
			countLabel.text = legUnitCards.Count.ToString();
			legSprite.enabled = true;
			
			alliedMechSprite.enabled = false;
			axisMechSprite.enabled = false;
			
			dropShadow.enabled = true;

			alliedMixedMechSprite.enabled = false;
			axisMixedMechSprite.enabled = false;
			
			supply.UpdateStateVisuals(true);
		}
		else {			
			backgroundSprite.enabled = false;
			countBackgroundSprite.enabled = false;
			countLabel.enabled = false;
			legSprite.enabled = false;
			
			alliedMechSprite.enabled = false;
			axisMechSprite.enabled = false;
			
			dropShadow.enabled = false;

			alliedMixedMechSprite.enabled = false;
			axisMixedMechSprite.enabled = false;
			
			mixedUnitBackground.enabled = false;
			supply.UpdateStateVisuals(false);
		}
	}
	
	/// <summary>
	/// TryGetValue leaves count at 0 for an absent key, so an unseen division returns 0 rather than
	/// throwing.
	/// </summary>
	public int CardsOfDivisionAtGrid(int division) {
		int count = 0;
		divisions.TryGetValue(division, out count);
		return count;
	}

	/// <summary>
	/// Returns the live dictionary, which UpdateDivisionCounts clears and refills on every add or
	/// remove. Any change a caller makes is lost on the next rebuild.
	/// </summary>
	public Dictionary<int, int> GetDivisionsAtGrid() {
		return divisions;
	}

	/// <summary>
	/// Adds card to Grids visual event indicator area
	/// </summary>
	/// <param name='eventCardData'>
	/// Event card data.
	/// </param>
	public void AddEventIndicator(EventCardData eventCardData) {
	}
	
	/// <summary>
	/// Gives unit cards whose terrain is NONE this square's terrain type, and units that already
	/// carry a type, such as a population type, keep it. Ends by refreshing the occupied graphics.
	/// </summary>
	void SetNoneCardsToTerrain(TerrainModifier.TerritoryType terrainType)
	{
		List<object> unitsAtgrid = gridPosition.FindAll(FindUnits);
		if (unitsAtgrid != null && unitsAtgrid.Count > 0) {
			foreach (Card unit in unitsAtgrid) {
				if (unit.terrainType == TerrainModifier.TerritoryType.NONE) {
					unit.SetTerrainType(terrainType);
				}
			}
		}
		UpdateOccupiedGraphics();
	}

	/// <summary>
	/// Rebuilds terrain visuals from the terrain cards here. River, forest and ridge set
	/// terrainType only when their sprite was found in Start, and the last one processed wins.
	/// isBridged is reset first and then set by any bridged terrain card; this method only ever
	/// switches the bridge sprite on.
	/// </summary>
	void UpdateTerrainGraphics() {
		isBridged = false;
		List<object> terCards = gridPosition.FindAll(FindTerrain);
		if (terCards != null && terCards.Count > 0) {
			int twinCount = 0;
			foreach (TerrainCardData ter in terCards) {
				if (ter.isBridged && bridgeSprite != null) {
					bridgeSprite.enabled = true;
					isBridged = true;
				}
				switch (ter.terrainType) {
					case TerrainModifier.TerritoryType.RIVER:
						if (riverSprite != null) {
							terrainType = TerrainModifier.TerritoryType.RIVER;
							riverSprite.enabled = true;
							SetNoneCardsToTerrain(TerrainModifier.TerritoryType.RIVER);
						}
						break;
					case TerrainModifier.TerritoryType.FOREST:
						if (forestSprite != null) {
							terrainType = TerrainModifier.TerritoryType.FOREST;
							forestSprite.enabled = true;
							SetNoneCardsToTerrain(TerrainModifier.TerritoryType.FOREST);
						}
						break;
					case TerrainModifier.TerritoryType.RIDGE:
						if (ridgeSprite != null) {
							terrainType = TerrainModifier.TerritoryType.RIDGE;
							ridgeSprite.enabled = true;
							SetNoneCardsToTerrain(TerrainModifier.TerritoryType.RIDGE);
						}
						break;
					
					case TerrainModifier.TerritoryType.CITY:
						if (citySprite != null) {
							citySprite.enabled = true;
							populationType = TerrainModifier.TerritoryType.CITY;
							if (populationLabel != null) {
								populationLabel.enabled = true;
								populationLabel.text = ter.name;
							}
						}
						break;
					case TerrainModifier.TerritoryType.TOWN:
						// Square (4,2) can hold two town cards. The first still shows as a town.
						// The second raises twinCount to 2, swaps to the twin icon, sets the
						// population type to VILLAGE, re-types units already marked TOWN and shows
						// a combined label.
						if (x == 4 && y == 2) {
							twinCount++;
						}
						
						if (twinCount < 2) {
							if (townSprite != null) {
								townSprite.enabled = true;
								populationType = TerrainModifier.TerritoryType.TOWN;
								if (populationLabel != null) {
									populationLabel.enabled = true;
									populationLabel.text = ter.name;
								}
							}
						}
						else {					
							if (townSprite != null)
								townSprite.enabled = false;
	
							if (twinSprite != null) {
								twinSprite.enabled = true;
								populationType = TerrainModifier.TerritoryType.VILLAGE;
								UpdatePopulatedCardsToVillage();
								if (populationLabel != null) {
									populationLabel.enabled = true;
									populationLabel.text = "Malmédy\nTrois Ponts";
								}
							}
						}
						break;
					case TerrainModifier.TerritoryType.VILLAGE:
						if (twinSprite != null) {
							twinSprite.enabled = true;
							populationType = TerrainModifier.TerritoryType.VILLAGE;
							if (populationLabel != null) {
								populationLabel.enabled = true;
								populationLabel.text = ter.name;
							}
						}
						break;
				}
			}
		}
		UpdateOccupiedGraphics();
	}

	/// <summary>
	/// Re-types unit cards marked TOWN as VILLAGE, so they match the twin population shown once a
	/// second town card arrives.
	/// </summary>
	void UpdatePopulatedCardsToVillage() {
		// rename population compnents where town is found
		List<object> unitsAtGrid = FindAll(FindUnits);
		if (unitsAtGrid != null && unitsAtGrid.Count > 0) {
			foreach (object obj in unitsAtGrid) {
				if (obj.GetType() == typeof(Card)) {
					Card card = obj as Card;
					if (card != null && card.terrainType == TerrainModifier.TerritoryType.TOWN) {
						card.SetTerrainType(TerrainModifier.TerritoryType.VILLAGE);
					}
				}
			}
		}
	}

	/// <summary>
	/// Called when card added or removed, and updates highlight graphics if population/encircelled units in it
	/// </summary>
	public void UpdateOccupiedGraphics() {
		// Scans the unit cards once. Each unit's own terrain type decides whether it occupies the
		// city, town or twin, and the side flags keep the side of the last unit seen in each. Any
		// unit outside population sets confirmedEncircledState and records its side in
		// encircledSubState, again with the last one winning.
		bool occupiedTown = false;
		bool occupiedCity = false;
		bool occupiedTwin = false;

		bool alliedCity = true;
		bool alliedTown = true;
		bool alliedTwin = true;
		bool confirmedEncircledState = false;
		bool encircledSubState = false;

		bool engineerCombatPresent = false;

		List<object> unitCards = gridPosition.FindAll(FindUnits);
		List<Card> populationCards = new List<Card>();

		// The encircled marker is cleared first and is turned back on only through ShowEncircled
		// below.
		encircledSprite.enabled = false;
		encircledUnit = false;

		foreach (Card card in unitCards) {
			if (card.data.name == "Engineer Combat Group") {
				engineerCombatPresent = true;
			}

			switch (card.terrainType) {
				case TerrainModifier.TerritoryType.CITY:
					occupiedCity = true;
					alliedCity = card.isAllied;
					populationCards.Add(card);
					break;
				case TerrainModifier.TerritoryType.TOWN:
					occupiedTown = true;
					alliedTown = card.isAllied;
					if (!card.data.mechanized) {	// main reason for doing this: prevents a single Engineer Combat Unit making a town allied territory
						populationCards.Add(card);
					}
					break;
				case TerrainModifier.TerritoryType.VILLAGE:
					occupiedTwin = true;
					alliedTwin = card.isAllied;
					populationCards.Add(card);
					break;
				default: {
					confirmedEncircledState = true;
					encircledSubState = card.isAllied;
				}
				break;

			}
		}

		if (!occupiedCity && !occupiedTown && !occupiedTwin) {
			encircledUnit = false;
		}
		
		cityOccupiedSprite.enabled = occupiedCity;

		// A city lets up to 2 units take the cohesion bonus. possibleCohesionChoices is copied
		// before DecideCohesionBonusIfSomeRemaining runs, because that method removes entries from
		// populationCards. With 2 or fewer units, populationCohesionChoices is replaced by
		// populationCards itself.
		if (occupiedCity) {
			possibleCohesionChoices.Clear();
			possibleCohesionChoices.AddRange(populationCards);

			bonusCohesionCount = 2;
			if (populationCards.Count > 2) {
				DecideCohesionBonusIfSomeRemaining(2, populationCards);
			}
			else {
				populationCohesionChoices = populationCards;
			}

			if (alliedCity) {
				citySprite.color = alliedOccupiedColor;
				cityOccupiedSprite.color = alliedOccupiedColor;

				// The encircled marker appears when the population holder and the last unit
				// outside it are on opposite sides. The argument passed is the holder's side.
				if (confirmedEncircledState && encircledSubState == false) {
					ShowEncircled(true);
				}
			}
			else {
				citySprite.color = axisOccupiedColor;
				cityOccupiedSprite.color = axisOccupiedColor;

				if (confirmedEncircledState && encircledSubState == true) {
					ShowEncircled(false);
				}
			}
		}
		else {
			if (citySprite != null)
				citySprite.color = Color.white;

			if (cityOccupiedSprite != null)
				cityOccupiedSprite.color = Color.white;
		}
		
		// The city, town and twin blocks each clear possibleCohesionChoices and set
		// bonusCohesionCount when occupied. When several are occupied, the last block to run
		// decides both values and populationCohesionChoices.
		townOccupiedSprite.enabled = occupiedTown;

		if (occupiedTown) {
			possibleCohesionChoices.Clear();
			possibleCohesionChoices.AddRange(populationCards);
			
			// Example: three infantry units in a town with no earlier choice give a bonus of 1,
			// and populationCohesionChoices becomes the first of them.
			bonusCohesionCount = 1;
			if (populationCards.Count > 1) {
				DecideCohesionBonusIfSomeRemaining(1, populationCards);
			}
			else {
				populationCohesionChoices = populationCards;
			}

			if (alliedTown) {
				townSprite.color = alliedOccupiedColor;
				townOccupiedSprite.color = alliedOccupiedColor;
				
				if (confirmedEncircledState && encircledSubState == false) {
					ShowEncircled(true);
				}
			}
			else {
				townSprite.color = axisOccupiedColor;
				townOccupiedSprite.color = axisOccupiedColor;
				
				if (confirmedEncircledState && encircledSubState == true) {
					ShowEncircled(false);
				}
			}
		}
		else {
			if (townSprite != null)
				townSprite.color = Color.white;
			if (townOccupiedSprite != null)
				townOccupiedSprite.color = Color.white;
		}

		twinOccupiedSprite.enabled = occupiedTwin;

		if (occupiedTwin) {
			possibleCohesionChoices.Clear();
			possibleCohesionChoices.AddRange(populationCards);
			
			bonusCohesionCount = 2;
			if (populationCards.Count > 2) {
				DecideCohesionBonusIfSomeRemaining(2, populationCards);
			}
			else {
				populationCohesionChoices = populationCards;
			}

			if (alliedTwin) {
				twinSprite.color = alliedOccupiedColor;
				twinOccupiedSprite.color = alliedOccupiedColor;
				
				if (confirmedEncircledState && encircledSubState == false) {
					ShowEncircled(true);
				}
			}
			else {
				twinSprite.color = axisOccupiedColor;
				twinOccupiedSprite.color = axisOccupiedColor;
				
				if (confirmedEncircledState && encircledSubState == true) {
					ShowEncircled(false);
				}
			}
		}
		else
		{
			if (twinSprite != null)
				twinSprite.color = Color.white;
			if (twinOccupiedSprite != null)
				twinOccupiedSprite.color = Color.white;
		}

		// A present Engineer Combat Group forces the allied-coloured encircled marker, whatever
		// the population checks found.
		if (engineerCombatPresent) {
			ShowEncircled(true);
		}
		
		// If this square is the selected one, the card list is refreshed to show the change.
		if (gpm.selectedGrid == this) {
			cardListManager.SelectGrid(gameObject);
		}
	}

	/// <summary>
	/// Turns on the encircled marker and records which side it belongs to. occupiedCircleColor
	/// keeps the chosen colour for other readers.
	/// </summary>
	void ShowEncircled(bool isEncircledUnitAllied) {
		encircledSprite.enabled = true;
		encircledUnit = true;
		encircledUnitAllied = isEncircledUnitAllied;

		if (isEncircledUnitAllied) {
			encircledSprite.color = alliedOccupiedColor;
			occupiedCircleColor = alliedOccupiedColor;
		}
		else {
			encircledSprite.color = axisOccupiedColor;
			occupiedCircleColor = axisOccupiedColor;
		}
	}

	/// <summary>
	/// Keeps earlier cohesion choices stable. Choices no longer in the population are dropped and
	/// their stats refreshed, while those still present are removed from unitsInPopulation, leaving
	/// only unassigned units. The free slots, bonusCount minus the remaining choices, are then
	/// filled from the front of that list. Example: bonus 2, choices [A], population [A, B, C]; A
	/// stays, the list becomes [B, C], one slot is free, and B is added. The caller's list is
	/// changed in place.
	/// </summary>
	void DecideCohesionBonusIfSomeRemaining(int bonusCount, List<Card> unitsInPopulation) {
		// remove all cards that are not within the units in population
		for (int i = populationCohesionChoices.Count - 1; i >= 0; i--) {
			Card card = populationCohesionChoices[i];
			if (unitsInPopulation.Contains(card)) {
				unitsInPopulation.Remove(card);
			}
			else {
				populationCohesionChoices.Remove(card);
				card.RefreshStats();
			}
		}

		if (unitsInPopulation != null && unitsInPopulation.Count > 0) {
			// we now have unitsInPopulation that are completely allocatable to a cohesion choice
			int cohesionCount = bonusCount - populationCohesionChoices.Count;
			// Only 1 or 2 free slots are filled; with no free slot nothing is added.
			if (cohesionCount == 1) {
				populationCohesionChoices.Add(unitsInPopulation[0]);
				unitsInPopulation[0].RefreshStats();
			}
			else if (cohesionCount == 2) {
				if (unitsInPopulation.Count == 1) {
					populationCohesionChoices.Add(unitsInPopulation[0]);
					unitsInPopulation[0].RefreshStats();
				}
				else {
					// add all of them
					populationCohesionChoices.Add(unitsInPopulation[0]);
					unitsInPopulation[0].RefreshStats();
					populationCohesionChoices.Add(unitsInPopulation[1]);
					unitsInPopulation[1].RefreshStats();
				}
			}
		}
	}

	/// <summary>
	/// Counts cards per division across all Card objects here, units and events alike, skipping
	/// division 0. Example: divisions 7, 7 and 12 give {7: 2, 12: 1}.
	/// </summary>
	void UpdateDivisionCounts() {
		divisions.Clear();
		
		foreach (object obj in gridPosition.cards) {
			if (obj.GetType() == typeof(Card)) {
				Card c = obj as Card;
				if (c.data.division != 0) {
					int count;
					
					if (divisions.TryGetValue(c.data.division, out count))
						divisions[c.data.division] = count + 1;
					else
						divisions.Add(c.data.division, 1);
				}
			}
		}
	}

	/// <summary>
	/// Adds the event's stat modifier to each allied unit card now on this square and refreshes its
	/// stats. Nothing happens when the event has no modifier to play.
	/// </summary>
	public void AddTrulyFamousGeneralToArea(Card card) {
		// find allied cards and add event
		if (card.eventData.statModifierToPlay != null) {
			List<object> friendiesAtgrid = FindAll(FindAllied);
			
			if (friendiesAtgrid != null && friendiesAtgrid.Count > 0) {
				// Find the allied cards
				friendiesAtgrid = friendiesAtgrid.FindAll(FindUnits);
				
				if (friendiesAtgrid != null && friendiesAtgrid.Count > 0) {
					foreach (Card c in friendiesAtgrid) {
						c.AddCardModifier(card.eventData.statModifierToPlay);
						c.RefreshStats();
					}
				}
			}
		}
	}

	/// <summary>
	/// Reverse of AddTrulyFamousGeneralToArea. It destroys the attached modifier on each allied
	/// unit here and refreshes its stats.
	/// </summary>
	public void RemoveTrulyFamousGeneralFromArea(Card card) {
		// find allied cards and remove event
		if (card.eventData.statModifierToPlay != null) {
			List<object> friendiesAtgrid = FindAll(FindAllied);
			
			if (friendiesAtgrid != null && friendiesAtgrid.Count > 0) {
				// Find the allied cards
				friendiesAtgrid = friendiesAtgrid.FindAll(FindUnits);
				
				if (friendiesAtgrid != null && friendiesAtgrid.Count > 0) {
					foreach (Card c in friendiesAtgrid) {
						c.DestroyAttachedEvent(card.eventData.statModifierToPlay, true);
						c.RefreshStats();
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds a terrain card and redraws the terrain, which also refreshes the occupied graphics,
	/// then recomputes supply over the grid. A null terrain card or a missing GridPosition does
	/// nothing.
	/// </summary>
	public void AddTerrainToArea(TerrainCardData terrain) {
		if (gridPosition != null && terrain != null) {
			gridPosition.AddCardToArea(terrain);
			UpdateTerrainGraphics();
			ggm.UpdateTilesSupply();
		}
	}

	IEnumerator RepositionGrid() {
		// The next line must be a WaitForEndOfFrame, or NGUI draws all active child vertically down screen and attaches all children to this grid
		yield return new WaitForEndOfFrame();
		// Two end-of-frame waits pass before the NGUI grid is told to reposition its children.
		yield return new WaitForEndOfFrame();
		gridPosition.grid.repositionNow = true;
	}

	/// <summary>
	/// Hides the highlight and returns how many units of the given side have hits here, excluding
	/// Engineer Combat Groups. Those units are stored for ShowCohesionCheckInProgress, which runs
	/// the checks. The hit marker appears only if hitSprite exists.
	/// </summary>
	public int ShowHits(bool isAllied) {
		highlightSprite.enabled = false;
		int numHitUnits = 0;

		List<object> unitsWithHits = gridPosition.FindAll(FindCardsWithHits);
		if (unitsWithHits != null && unitsWithHits.Count > 0) {
			List<object> unitsAlliedWithHits = null;
			if (isAllied) {
				unitsAlliedWithHits = unitsWithHits.FindAll(FindAllied);
			}
			else {
				unitsAlliedWithHits = unitsWithHits.FindAll(FindAxis);
			}

			if (unitsAlliedWithHits != null && unitsAlliedWithHits.Count > 0) {
				if (hitSprite != null) {
					// cardsDueForCohesionCheck receives the filtered list itself, which
					// ShowCohesionCheckInProgress later clears.
					cardsDueForCohesionCheck = unitsAlliedWithHits;
					hitSprite.enabled = true;
				}
			}

			numHitUnits = unitsAlliedWithHits.Count;
		}

		return numHitUnits;
	}

	/// <summary>
	/// Rolls cohesion for each stored unit that still has hits. A pass clears its hits, and a fail
	/// adds it to cardsFailedCohesionCheck. failedCohesionCount is set at once, while the failed
	/// marks appear after 3 seconds scaled by AnimationSpeed.animMultiplier. With nothing stored,
	/// it only resets the count and hides the hit marker.
	/// </summary>
	public void ShowCohesionCheckInProgress() {
		failedCohesionCount = 0;
		
		if (hitSprite != null)
			hitSprite.enabled = false;
		
		if (cardsDueForCohesionCheck != null && cardsDueForCohesionCheck.Count > 0) {
			if (cohesionCheckProgressSprite != null)
				cohesionCheckProgressSprite.gameObject.SetActive(true);
			
			if (cardsFailedCohesionCheck == null)
				cardsFailedCohesionCheck = new List<object>();

			cardsFailedCohesionCheck.Clear();

			// The failed marker sprite is shared with the bugout flow, which switches it to the
			// event atlas, so the unit atlas and icon are restored here when needed.
			if (cohesionFailedSprite.atlas != ggm.nutsAtlas) {
				cohesionFailedSprite.atlas = ggm.nutsAtlas;
				cohesionFailedSprite.spriteName = "HUD_icon_deadunit";
			}
			
			// three seconds of message displayed
			// now do checks
			foreach (Card card in cardsDueForCohesionCheck) {
				if (card.hits > 0) {
					// A true result from CohesionCheck.DoCheck is a pass.
					if (CohesionCheck.DoCheck(card, card.GetIgnoreFailOnSix())) {
						card.hits = 0;
					}
					else {
						cardsFailedCohesionCheck.Add(card);
					}
				}
			}
			
			failedCohesionCount = cardsFailedCohesionCheck.Count;
			
			cardsDueForCohesionCheck.Clear();
			// The stored list is already cleared, so a second call without a new ShowHits rolls
			// nothing.
			StartCoroutine( ShowCoheshionResultInSeconds(3 * AnimationSpeed.animMultiplier) );
		}
	}
	
	/// <summary>
	/// After the delay, failed units are flagged, refreshed and shown with the failure look. With
	/// no failures, the markers and highlight are cleared.
	/// </summary>
	IEnumerator ShowCoheshionResultInSeconds(float seconds) {
		yield return new WaitForSeconds(seconds);

		if (cardsFailedCohesionCheck != null && cardsFailedCohesionCheck.Count > 0) {
			foreach (Card card in cardsFailedCohesionCheck) {
				card.cohesionFailed = true;
				card.Refresh();
			}
			ShowCohesionCheckFailed();
		}
		else {
			HideHits();
		}
	}
	
	/// <summary>
	/// Moves failed unist to dead cards area
	/// </summary>
	public void DestroyFailedUnits() {
		// Sends every failed unit to the dead cards area and empties the list. It does nothing
		// before any check has created the list, and it uses its own GameGridManager lookup
		// instead of the cached field.
		if (cardsFailedCohesionCheck == null)
			return;
		
		GameGridManager ggm = FindObjectOfType<GameGridManager>();
		foreach (Card card in cardsFailedCohesionCheck) {
			ggm.deadCards.AddCardToArea(card);
		}
		
		cardsFailedCohesionCheck.Clear();
	}

	/// <summary>
	/// Units that failed a bugout retreat one row to y+1 when that square exists and does not block
	/// them. The row is read from the first failed card, and nothing moves from row 5 or above. Those
	/// that fall back leave the failed list and lose their failed mark; the others stay on it.
	/// </summary>
	public IEnumerator ShowBugoutFailed(float seconds) {
		ShowCohesionCheckFailed();

		yield return new WaitForSeconds(seconds);

		if (cohesionFailedSprite != null)
			cohesionFailedSprite.enabled = false;

		countLabel.color = Color.white;
		highlightSprite.color = Color.white;

		// The retreat row comes from the first failed card's square. ShowBugOutResultsInSeconds
		// starts this coroutine only when the failed list is non-empty.
		Card firstCard = cardsFailedCohesionCheck[0] as Card;
		Nuts_GridPosition gridBehind = null;
		Nuts_GridPosition currentGrid = firstCard.GetNutsGrid();
		// Example: failed units on (2,3) try (2,4), and from y = 5 or higher nothing retreats. If
		// the square behind is missing, the coroutine ends with every unit left on the failed
		// list.
		if (currentGrid.y < 5) {
			gridBehind = ggm.getNutsGrid(currentGrid.x, currentGrid.y + 1);
			if (gridBehind == null) {
				yield break;
			}

			// Iterates a copy because retreating units are removed from cardsFailedCohesionCheck
			// inside the loop. Each unit is tested with an ordinary one-step IsBlocked.
			foreach (Card alliedCard in new List<object>(cardsFailedCohesionCheck)) {
				if (!gridBehind.IsBlocked(alliedCard, false, false, false)) {
					cardsFailedCohesionCheck.Remove(alliedCard);
					alliedCard.cohesionFailed = false;
					ggm.PlaceCard(alliedCard, gridBehind, false);
				}
			}
		}
	}

	/// <summary>
	/// Swaps the progress marker for the failed marker and turns the count label and highlight red;
	/// UnHighlightGrid puts the colours back.
	/// </summary>
	public void ShowCohesionCheckFailed() {
		if (hitSprite != null)
			hitSprite.enabled = false;

		if (cohesionCheckProgressSprite != null)
			cohesionCheckProgressSprite.gameObject.SetActive(false);

		if (cohesionFailedSprite != null)
			cohesionFailedSprite.enabled = true;

		countLabel.color = failedCohesionColor;
		highlightSprite.color = failedCohesionColor;
	}

	/// <summary>
	/// Rolls cohesion for every allied card here, whether or not it has hits, and collects the
	/// failures. It then shows the progress marker and starts the result coroutine. It returns
	/// early, with no visuals, when no allied card is here.
	/// </summary>
	public void DoBugOutFever(string eventSpriteName) {
		List<object> alliedUnitsAtgrid = FindAll(FindAllied);
		
		if (alliedUnitsAtgrid == null || alliedUnitsAtgrid.Count == 0) {
			return;
		}

		if (cohesionCheckProgressSprite != null)
			cohesionCheckProgressSprite.gameObject.SetActive(true);

		if (cardsFailedCohesionCheck == null)
			cardsFailedCohesionCheck = new List<object>();
		cardsFailedCohesionCheck.Clear();
		
		// three seconds of message displayed
		// now do checks
		foreach (Card card in alliedUnitsAtgrid) {
			if (CohesionCheck.DoCheck(card, card.GetIgnoreFailOnSix())) {
			}
			else {
				cardsFailedCohesionCheck.Add(card);
			}
		}
		
		StartCoroutine( ShowBugOutResultsInSeconds(3 * AnimationSpeed.animMultiplier) );
	}

	/// <summary>
	/// With failures, it marks the units, switches the shared failed marker to the event atlas and
	/// starts ShowBugoutFailed for the retreat. Otherwise HideHits clears everything.
	/// </summary>
	IEnumerator ShowBugOutResultsInSeconds(float seconds) {
		yield return new WaitForSeconds(seconds);

		if (cardsFailedCohesionCheck != null && cardsFailedCohesionCheck.Count > 0) {
			foreach (Card card in cardsFailedCohesionCheck) {
				card.cohesionFailed = true;
				card.Refresh();
			}

			if (cohesionFailedSprite.atlas != ggm.eventAtlas) {
				cohesionFailedSprite.atlas = ggm.eventAtlas;
				cohesionFailedSprite.spriteName = "icon_event_cohesioncheck";
			}

			StartCoroutine(ShowBugoutFailed(3 * AnimationSpeed.animMultiplier));
		}
		else {
			HideHits();
		}
	}

	/// <summary>
	/// Clears the hit, progress and failed markers and the grid highlight, without rechecking
	/// allowed units.
	/// </summary>
	public void HideHits() {
		if (hitSprite != null)
			hitSprite.enabled = false;
		
		if (cohesionCheckProgressSprite != null)
			cohesionCheckProgressSprite.gameObject.SetActive(false);

		if (cohesionFailedSprite != null)
			cohesionFailedSprite.enabled = false;
		
		UnHighlightGrid(false);
	}
	#endregion
	
	#region Visuals
	/// <summary>
	/// Shows event cards and hides unit cards in this square's card list, then repositions the NGUI
	/// grid two frames later. ShowUnitCards does the reverse.
	/// </summary>
	public void ShowEventCards() {
		// Find the events
		List<object> unitsAtgrid = gridPosition.FindAll(FindUnits);
		List<object> eventsAtgrid = gridPosition.FindAll(FindEvents);
		
		foreach (Card c in eventsAtgrid) {
			NGUITools.SetActive(c.gameObject, true);
		}
		
		foreach (Card c in unitsAtgrid) {
			NGUITools.SetActive(c.gameObject, false);
		}
		
		StartCoroutine(RepositionGrid());
	}

	public void ShowUnitCards() {
		// Find the units
		List<object> unitsAtgrid = gridPosition.FindAll(FindUnits);
		List<object> eventsAtgrid = gridPosition.FindAll(FindEvents);
		
		foreach (Card c in unitsAtgrid) {
			NGUITools.SetActive(c.gameObject, true);
		}
		
		foreach (Card c in eventsAtgrid) {
			NGUITools.SetActive(c.gameObject, false);
		}
		
		StartCoroutine(RepositionGrid());
	}
	#endregion
	
	#region FuelEvents and Related
	/// <summary>
	/// True when any Card here has isSS set, units and events alike.
	/// </summary>
	public bool ContainsSS_Unit() {
		List<object> ssUnitsAtgrid = FindAll(FindSS);
		return ssUnitsAtgrid != null && ssUnitsAtgrid.Count > 0;
	}
	#endregion
	
	#region Predicates
	/// <summary>
	/// Predicates for List.FindAll over mixed card containers. They compare exact runtime types, so
	/// only objects of exactly Card, or of the named data types, can match, and anything else
	/// returns false.
	/// </summary>
	public static bool FindArtillery(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.data.isArtilleryUnit;
		}
		
		return false;
	}

	public static bool FindAllied(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.isAllied;
		}

		return false;
	}

	public static bool FindAlliedDefenders(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.isUnit && c.isAllied;
		}
		
		return false;
	}

	/// <summary>
	/// Matches any Card that is not allied, events included. Callers filter with FindUnits when
	/// they want units only.
	/// </summary>
	public static bool FindAxis(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return !c.isAllied;
		}

		return false;
	}
	
	/// <summary>
	/// Counts axis units as defenders, plus axis Armored Engineers and SS Armored Engineers events.
	/// A square holding only those events therefore still has a nonzero axis defender count in
	/// CombatOnPress.
	/// </summary>
	public static bool FindAxisDefenders(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			if (c.isUnit) {
				return !c.isAllied;
			}
			else if (!c.isAllied) {
				// add support for engineers doing bridge ops
				if (c.eventData.name == "Armored Engineers" || c.eventData.name == "SS Armored Engineers") {
					return true;
				}
			}
		}
		
		return false;
	}

	public static bool FindMechanized(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			if (c.isUnit) {
				return c.data.mechanized;
			}
		}
		
		return false;
	}
	
	public static bool FindLeg(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			if (c.isUnit) {
				return !c.data.mechanized;
			}
		}
		
		return false;
	}

	/// <summary>
	/// For a Card, units read their CardData and events their EventCardData, while raw data objects
	/// are read directly. FindIsSouth is the negation for the same types, and both return false for
	/// unknown types.
	/// </summary>
	public static bool FindIsNorth(object card) {
		System.Type type = card.GetType();
		
		if (type == typeof (Card)) {
			Card c = card as Card;
			if (c.isUnit) {
				return c.data.isNorth;
			}
			
			return c.eventData.isNorth;
		}
		
		if (type == typeof (CardData)) {
			CardData c = card as CardData;
			return c.isNorth;
		}
		
		if (type == typeof (EventCardData)) {
			EventCardData c = card as EventCardData;
			return c.isNorth;
		}
		
		if (type == typeof (TerrainCardData)) {
			TerrainCardData c = card as TerrainCardData;
			return c.isNorth;
		}
		
		return false;
	}
	
	public static bool FindIsSouth(object card) {
		System.Type type = card.GetType();
		
		if (type == typeof (Card)) {
			Card c = card as Card;
			if (c.isUnit) {
				return !c.data.isNorth;
			}
			
			return !c.eventData.isNorth;
		}
		
		if (type == typeof (CardData)) {
			CardData c = card as CardData;
			return !c.isNorth;
		}
		
		if (type == typeof (EventCardData)) {
			EventCardData c = card as EventCardData;
			return !c.isNorth;
		}
		
		if (type == typeof (TerrainCardData)) {
			TerrainCardData c = card as TerrainCardData;
			return !c.isNorth;
		}
		
		return false;
	}

	static bool FindOutOfSupply(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.outOfSupply;
		}

		return false;
	}

	public static bool FindSS(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.data.isSS;
		}
		
		return false;
	}
	
	public static bool FindUSFamousGeneral(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return !c.isUnit && c.eventData.isAllied && c.eventData.name.StartsWith("Famous General:");
		}
		
		return false;
	}

	public static bool FindCardsWithHits(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			// engineer combat group has a hit to represent step reduction, do not count it
			return c.isUnit && c.hits > 0 && c.data.name != "Engineer Combat Group";
		}
		
		return false;
	}

	public static bool FindCardsWithoutHits(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.isUnit && c.hits == 0;
		}
		
		return false;
	}

	public static bool FindUnits(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.isUnit;
		}
		
		return false;
	}

	public static bool FindEvents(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return !c.isUnit && c.eventData != null;
		}
		
		return false;
	}
	
	public static bool FindEventData(object card) {
		if (card.GetType() == typeof (EventCardData)) {
			return true;
		}
		
		return false;
	}
	
	public static bool FindCards(object card) {
		if (card.GetType() == typeof (Card)) {
			return true;
		}
		
		return false;
	}
	
	public static bool FindTerrain(object card) {
		if (card.GetType() == typeof (TerrainCardData)) {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Uses the card's stored hasEnemy flag, whereas AlliedThatCanAttack and AxisThatCanAttack
	/// re-evaluate enemies on each call.
	/// </summary>
	public static bool CanAttack(object card) {
		if (card.GetType() == typeof (Card)) {
			Card creature = card as Card;
			return creature.hasEnemy && !creature.CardCantAttack();
		}

		return false;
	}

	public static bool AlliedThatCanAttack(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.isAllied && !c.CardCantAttack() && c.EvaluateHasEnemies();
		}
		
		return false;
	}

	public static bool AxisThatCanAttack(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return !c.isAllied && !c.CardCantAttack() && c.EvaluateHasEnemies();
		}
		
		return false;
	}

	public static bool InPopulation(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.terrainType == TerrainModifier.TerritoryType.CITY || c.terrainType == TerrainModifier.TerritoryType.TOWN || c.terrainType == TerrainModifier.TerritoryType.VILLAGE;
		}

		return false;
	}

	public static bool FindAllowed(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return c.allowed;
		}

		return false;
	}

	public static bool FindArmoredEngineerCards(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return !c.isUnit && (c.eventData.name == "Armored Engineers" || c.eventData.name == "SS Armored Engineers");
		}

		return false;
	}

	public static bool FindBridgeDemolitionCards(object card) {
		if (card.GetType() == typeof (Card)) {
			Card c = card as Card;
			return !c.isUnit && c.eventData.name == "Bridge Demolition";
		}

		return false;
	}

	/// <summary>
	/// Forwards to the GridPosition so code outside this class can filter this square's cards with
	/// the predicates above.
	/// </summary>
	public List<object> FindAll(System.Predicate<object> match) {
		return gridPosition.FindAll(match);
	}

	#endregion

	#region Highlighting

	public void SetSupplyState(SupplyState.SupplyStates state) {
		if (supply != null) {
			supply.SetState(state);
		}
	}

	/// <summary>
	/// Reports Unclaimed when Start found no SupplyState child.
	/// </summary>
	public SupplyState.SupplyStates GetSupplyState() {
		if (supply != null) {
			return supply.currentState;
		}

		return SupplyState.SupplyStates.Unclaimed;
	}

	public void GridTerrainInfo() {
	}
	
	/// <summary>
	/// Shows the engineer marker and sets the event card's cohesion to 1 for Armored Engineers or 2
	/// for SS Armored Engineers. It then records the card as bridgeCard and asks DeckManagers to
	/// re-evaluate bridge cards.
	/// </summary>
	public void AddEngineerBridge(Card card) {
		armoredEngineerSprite.enabled = true;
		if (card.eventData.name == "Armored Engineers") {
			card.data.cohesion = 1;
		}
		else if (card.eventData.name == "SS Armored Engineers") {
			card.data.cohesion = 2;
		}
		this.bridgeCard = card;
		DeckManagers dm = FindObjectOfType<DeckManagers>();
		dm.ReEvaluateBridgeCards();
	}
	
	/// <summary>
	/// Clearing bridgeCard makes IsBlocked again stop mechanized axis cards at the river unless the
	/// terrain bridge is usable.
	/// </summary>
	public void RemoveEngineerBridge() {
		armoredEngineerSprite.enabled = false;
		bridgeCard = null;
		DeckManagers dm = FindObjectOfType<DeckManagers>();
		dm.ReEvaluateBridgeCards();
	}
	
	// An ordinary one-step move: not a blitz, a reinforcement or a second step.
	public bool IsBlocked(Card card) {
		return IsBlocked(card, false, false, false);
	}
	
	/// <summary>
	/// Convenience overload that discards the block reason. Its defaults treat the move as a
	/// reinforcement, unlike the single-argument overload.
	/// </summary>
	public bool IsBlocked(Card card, bool blitzMoveAttempt, bool isReinforcement = true, bool isSecondMove = false) {
		BlockType blockTypeIgnore;
		return IsBlocked(card, blitzMoveAttempt, out blockTypeIgnore, isReinforcement, isSecondMove);
	}
	
	/// <summary>
	/// Decides whether card may enter this square and reports why through blocked. As a side effect
	/// it resets canBeEncircled and may set it. Allied and axis cards follow mirrored rules for
	/// enemies and town-only movement. The reinforcement-supply and same-turn reinforcement rules
	/// apply only to allied cards, and the river rule only to axis cards.
	/// </summary>
	public bool IsBlocked(Card card, bool blitzMoveAttempt, out BlockType blocked, bool isReinforcement = true, bool isSecondMove = false) {
		blocked = BlockType.NOT_BLOCKED;
		canBeEncircled = false;
		
		if (card.data.isAllied) {
			// An allied reinforcement cannot go to a square that has already received a card this
			// turn.
			if (this.reinforcedToThisTurn && isReinforcement) {
				blocked = BlockType.OTHER;
			}
			else {
				List<object> enemyCardsAtgrid = gridPosition.FindAll(FindAxis);
				if (enemyCardsAtgrid != null) {
					enemyCardsAtgrid = enemyCardsAtgrid.FindAll(FindUnits);
				}
				
				if (enemyCardsAtgrid.Count > 0) {
					// A blitz may never enter a square holding enemy units. Otherwise entry is
					// allowed only when every enemy unit stands in a city, town or village, and a
					// single enemy outside population gives ENEMIES_ONLY. Example: two German
					// units, one in a town and one with no population type, leave canBeEncircled
					// false, so the square is blocked.
					if (blitzMoveAttempt) {
						blocked = BlockType.OTHER;
					}
					else {
						canBeEncircled = true;

						foreach (Card c in enemyCardsAtgrid) {
							if (c.terrainType != TerrainModifier.TerritoryType.CITY && c.terrainType != TerrainModifier.TerritoryType.TOWN && c.terrainType != TerrainModifier.TerritoryType.VILLAGE) {
								canBeEncircled = false;
							}
						}
						
						// caclulate meeting engagement
						if (!canBeEncircled) {
							blocked = BlockType.ENEMIES_ONLY;
						}
					}
				}
				else {
					// A card restricted to towns and cities, making a normal move into a square
					// without enemies, passes only where the supply state is American and a city,
					// town or village terrain card is present. Anything else is OTHER.
					if (card.modMoveToTownsAndCitiesOnly() && !isReinforcement) {
						bool blockMovement = false;
						if (GetSupplyState() == SupplyState.SupplyStates.American) {
							if (ggm == null) {
								ggm = FindObjectOfType<GameGridManager>();
							}
							
							List<object> alliedTerrainAtgrid = gridPosition.FindAll(FindTerrain);
							foreach (TerrainCardData alliedTerCard in alliedTerrainAtgrid) {
								if (alliedTerCard.terrainType == TerrainModifier.TerritoryType.CITY ||
									alliedTerCard.terrainType == TerrainModifier.TerritoryType.TOWN ||
									alliedTerCard.terrainType == TerrainModifier.TerritoryType.VILLAGE) {
									blockMovement = true;
									break;
								}
							}
						}
						
						if (!blockMovement) {
							blocked = BlockType.OTHER;
						}
					}
					else {
						// Reinforcements can't be placed out of supply
						if (isReinforcement && !(alliedSupply || potentialAlliedSupply)) {
							blocked = BlockType.OTHER;
						}
					}
				}
			}
		}
		else {
			List<object> alliedCardsAtgrid = gridPosition.FindAll(FindAllied);
			if (alliedCardsAtgrid != null) {
				alliedCardsAtgrid = alliedCardsAtgrid.FindAll(FindUnits);
			}
			
			// Mirror of the allied enemy check, with allied units as the enemy.
			if (alliedCardsAtgrid.Count > 0) {
				if (blitzMoveAttempt) {
					blocked = BlockType.OTHER;
				}
				else {
					canBeEncircled = true;

					foreach (Card c in alliedCardsAtgrid) {
						if (c.terrainType != TerrainModifier.TerritoryType.CITY && c.terrainType != TerrainModifier.TerritoryType.TOWN && c.terrainType != TerrainModifier.TerritoryType.VILLAGE) {
							canBeEncircled = false;
						}
					}
					
					// caclulate meeting engagement
					if (!canBeEncircled) {
						blocked = BlockType.ENEMIES_ONLY;
					}
				}
			}
			else {
				// Axis version of the towns-and-cities restriction, keyed on the German supply
				// state. Axis reinforcements get no supply check here.
				if (card.modMoveToTownsAndCitiesOnly() && !isReinforcement) {
					bool blockMovement = false;
					if (GetSupplyState() == SupplyState.SupplyStates.German) {
						if (ggm == null) {
							ggm = FindObjectOfType<GameGridManager>();
						}
						
						List<object> alliedTerrainAtgrid = gridPosition.FindAll(FindTerrain);
						foreach (TerrainCardData alliedTerCard in alliedTerrainAtgrid) {
							if (alliedTerCard.terrainType == TerrainModifier.TerritoryType.CITY ||
							    alliedTerCard.terrainType == TerrainModifier.TerritoryType.TOWN ||
							    alliedTerCard.terrainType == TerrainModifier.TerritoryType.VILLAGE) {
								blockMovement = true;
								break;
							}
						}
					}
					
					if (!blockMovement) {
						blocked = BlockType.OTHER;
					}
				}
			}

			// mechanized units can only cross a river over a usable bridge
			if (card.isMechanizedForMovement()) {
				if (ggm == null) {
					ggm = FindObjectOfType<GameGridManager>();
				}

				List<object> terrainAtgrid = gridPosition.FindAll(FindTerrain);
				bool bridgeUsable = false;
				if (!bridgeIsDestroyed) {
					foreach (TerrainCardData terCard in terrainAtgrid) {
						if (terCard.isBridged) {
							if (alliedCardsAtgrid.Count == 0 ||
							    (canBeEncircled && alliedCardsAtgrid.Count == 0 &&
							     terCard.terrainType != TerrainModifier.TerritoryType.CITY &&
							     terCard.terrainType != TerrainModifier.TerritoryType.TOWN &&
							     terCard.terrainType != TerrainModifier.TerritoryType.VILLAGE) ||
							    MOD_BRIDGE_TEMP_OWNED) {
								bridgeUsable = true;
								break;
							}
						}
					}
				}

				if (!bridgeUsable && bridgeCard == null) {
					foreach (TerrainCardData terCard in terrainAtgrid) {
						if (terCard.terrainType == TerrainModifier.TerritoryType.RIVER) {
							blocked = BlockType.OTHER;
						}
					}
				}
			}
		}
		
		// Any reason other than NOT_BLOCKED counts as blocked.
		return blocked != BlockType.NOT_BLOCKED;
	}
	
	public bool CanBypass() {
		return canBypass;
	}
	
	/// <summary>
	/// Shows red attackable tiles; CombatUnhighlightGrid restores the white moveable sprite and
	/// hides it.
	/// </summary>
	public void CombatHighlightGrid() {
		combatHighlighted = true;
		
		foreach (UISprite sprite in gridSelectedSprites) {
			sprite.color = Color.red;
			sprite.spriteName = "hud_tile_attackable";
			sprite.enabled = true;
		}
	}
	
	public void CombatUnhighlightGrid() {
		combatHighlighted = false;
		
		foreach (UISprite sprite in gridSelectedSprites) {
			sprite.color = Color.white;
			sprite.spriteName = "hud_tile_moveable";
			sprite.enabled = false;
		}
	}
	
	public void HighlightGrid() {
		highlighted = true;
		
		foreach (UISprite sprite in gridSelectedSprites) {
			sprite.color = Color.green;
			sprite.enabled = true;
		}
	}

	/// <summary>
	/// Full reset of this square's highlight state, including the count label colour that a failed
	/// cohesion check turned red. With recheckAllowed set, it lights the highlight again for
	/// allowed units.
	/// </summary>
	public void UnHighlightGrid(bool recheckAllowed) {
		highlighted = false;

		highlightSprite.enabled = false;
		highlightSprite.color = Color.white;
		countLabel.color = Color.white;

		foreach (UISprite sprite in gridSelectedSprites) {
			sprite.color = Color.white;
			sprite.spriteName = "hud_tile_moveable";
			sprite.enabled = false;
		}
		
		if (recheckAllowed) {
			UpdateAllowedHighlight();
		}
	}
	
	public void MovementHighlightGrid() {
		movementHighlighted = true;
		
		foreach (UISprite sprite in gridSelectedSprites) {
			sprite.color = Color.green;
			sprite.spriteName = "hud_tile_moveable_selected";
			sprite.enabled = true;
		}
	}

	/// <summary>
	/// Falls back to the plain green highlight while the square is still offered as a target, and
	/// otherwise hides the tiles.
	/// </summary>
	public void MovementUnhighlightGrid() {
		movementHighlighted = false;
		
		if (highlighted) {
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.color = Color.green;
				sprite.spriteName = "hud_tile_moveable";
				sprite.enabled = true;
			}
		}
		else {
			foreach (UISprite sprite in gridSelectedSprites)
			{
				sprite.color = Color.white;
				sprite.spriteName = "hud_tile_moveable";
				sprite.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Drag-over look. The combat highlight takes precedence over the target highlight, and an
	/// unhighlighted square shows nothing.
	/// </summary>
	void PlacementHighlightGrid() {
		if (combatHighlighted) {
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.color = Color.red;
				sprite.spriteName = "hud_tile_selected";
				sprite.enabled = true;
			}
		}
		else if (highlighted) {
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.color = Color.green;
				sprite.spriteName = "hud_tile_selected";
				sprite.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Restores the look from before the drag-over with the same precedence, hiding the tiles when
	/// neither flag is set.
	/// </summary>
	void PlacementUnhighlightGrid() {
		if (combatHighlighted) {
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.color = Color.red;
				sprite.spriteName = "hud_tile_attackable";
				sprite.enabled = true;
			}
		}
		else if (highlighted) {
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.color = Color.green;
				sprite.spriteName = "hud_tile_moveable";
				sprite.enabled = true;
			}
		}
		else {
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.color = Color.white;
				sprite.spriteName = "hud_tile_moveable";
				sprite.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Colours this square, or clears it when isDown is false, then passes the call to the
	/// neighbour in direction dir (0 above, 1 left, 2 right, 3 below). A whole line of squares is
	/// painted until a missing or inactive square ends the chain. Example: dir 3 paints this
	/// square, the one below it, the one below that, and so on.
	/// </summary>
	public void OnHighlight(int dir, bool isDown, bool isAllied, Color color) {
		if (isDown) {
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.color = color;
				sprite.enabled = true;
			}
		}
		else {
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.color = Color.white;
				sprite.enabled = false;
			}
		}
		
		if (dir == 0 && GridIsValid(gridAbove)) {
			gridAbove.OnHighlight(dir, isDown, isAllied, color);
		}
		else if (dir == 1 && GridIsValid(gridLeft)) {
			gridLeft.OnHighlight(dir, isDown, isAllied, color);
		}
		else if (dir == 2 && GridIsValid(gridRight)) {
			gridRight.OnHighlight(dir, isDown, isAllied, color);
		}
		else if (dir == 3 && GridIsValid(gridBelow)) {
			gridBelow.OnHighlight(dir, isDown, isAllied, color);
		}
	}

	/// <summary>
	/// Checks activeSelf only, so a square under an inactive parent still counts as valid.
	/// </summary>
	public static bool GridIsValid(Nuts_GridPosition gridToTest) {
		if (gridToTest == null || !gridToTest.gameObject.activeSelf) {
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// For AI to use for detecting the presence of enemy cards without using LINQ
	/// </summary>
	/// <param name='cardIsAllied'>
	/// True if card is allied, false if axis
	/// </param>
	public bool HasEnemies(bool cardIsAllied, Nuts_GridPosition attackingGrid, out int enemyCount) {
		// Same test as the overload below, but it also reports the count. It returns false with a
		// count of 0 when this square was already attacked from attackingGrid this turn. For an
		// allied card the enemies are axis units, and for an axis card they are allied units.
		enemyCount = 0;

		if (gridPosition == null) {
			return false;
		}

		if (gridsAttackedFromThisTurn.Contains(attackingGrid)) {
			return false;
		}
		
		if (cardIsAllied) {
			List<object> enemyCardsAtgrid = gridPosition.FindAll(FindAxis);
			if (enemyCardsAtgrid != null) {
				enemyCardsAtgrid = enemyCardsAtgrid.FindAll(FindUnits);
				if (enemyCardsAtgrid != null) {
					enemyCount = enemyCardsAtgrid.Count;
				}
			}
			return enemyCount > 0;
		}

		List<object> ourCardsAtgrid = gridPosition.FindAll(FindAllied);
		if (ourCardsAtgrid != null) {
			ourCardsAtgrid = ourCardsAtgrid.FindAll(FindUnits);
			if (ourCardsAtgrid != null) {
				enemyCount = ourCardsAtgrid.Count;
			}
		}
		return enemyCount > 0;
	}
	
	/// <summary>
	/// For AI to use for detecting the presence of enemy cards without using LINQ
	/// </summary>
	/// <param name='cardIsAllied'>
	/// True if card is allied, false if axis
	/// </param>
	public bool HasEnemies(bool cardIsAllied, Nuts_GridPosition attackingGrid) {
		if (gridPosition == null)
		{
			return false;
		}
		
		if (gridsAttackedFromThisTurn.Contains(attackingGrid)) {
			return false;
		}
		
		if (cardIsAllied) {
			List<object> enemyCardsAtgrid = gridPosition.FindAll(FindAxis);
			if (enemyCardsAtgrid != null) {
				enemyCardsAtgrid = enemyCardsAtgrid.FindAll(FindUnits);
				if (enemyCardsAtgrid != null && enemyCardsAtgrid.Count > 0)
				{
					return true;
				}
			}
			return false;
		}
		
		List<object> ourCardsAtgrid = gridPosition.FindAll(FindAllied);
		if (ourCardsAtgrid != null) {
			ourCardsAtgrid = ourCardsAtgrid.FindAll(FindUnits);
			if (ourCardsAtgrid != null && ourCardsAtgrid.Count > 0)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns mechanized units of the requested side whose movesThisTurn is 2 or more, walking
	/// backwards as it removes the others. With returnOnFirstValid it returns a one-element list
	/// holding the last qualifying card in list order. Null means no mechanized unit of that side,
	/// and an empty list means none has reached 2 moves.
	/// </summary>
	public List<object> GetMechSuitiableForBypass(bool shouldBeAllied, bool returnOnFirstValid) {
		if (gridPosition == null) {
			return null;
		}
		
		List<object> mechUnitCardsAtgrid = gridPosition.FindAll(FindMechanized);
		if (mechUnitCardsAtgrid == null || mechUnitCardsAtgrid.Count == 0) {
			return null;
		}

		if (shouldBeAllied) {
			mechUnitCardsAtgrid = mechUnitCardsAtgrid.FindAll(FindAllied);
		}
		else {
			mechUnitCardsAtgrid = mechUnitCardsAtgrid.FindAll(FindAxis);
		}
		
		if (mechUnitCardsAtgrid == null || mechUnitCardsAtgrid.Count == 0) {
			return null;
		}
		
		for (int i = mechUnitCardsAtgrid.Count - 1; i >= 0; i--) {
			Card c = mechUnitCardsAtgrid[i] as Card;
			if (c.movesThisTurn < 2) {
				mechUnitCardsAtgrid.Remove(c);
			}
			else if (returnOnFirstValid) {
				List<object> singleCardInTheList = new List<object>();
				singleCardInTheList.Add(c);
				return singleCardInTheList;
			}
		}
		
		return mechUnitCardsAtgrid;
	}

	/// <summary>
	/// Returns every Card of the side, events included, or null when there is no GridPosition.
	/// </summary>
	public List<object> GetCardsOfSide(bool cardIsAllied) {
		if (gridPosition == null) {
			return null;
		}
		
		if (cardIsAllied) {
			List<object> friendlyCardsAtgrid = gridPosition.FindAll(FindAllied);
			return friendlyCardsAtgrid;
		}
		
		List<object> enemyCardsAtgrid = gridPosition.FindAll(FindAxis);
		return enemyCardsAtgrid;
	}
	
	public int GetEnemiesCount(bool cardIsAllied) {
		List<object> enemyCardsAtgrid = GetCardsOfSide(!cardIsAllied);
		
		if (enemyCardsAtgrid != null && enemyCardsAtgrid.Count > 0) {
			enemyCardsAtgrid = enemyCardsAtgrid.FindAll(FindUnits);
			return enemyCardsAtgrid.Count;
		}
		return 0;
	}

	public int GetFriendlyUnitCount(bool cardIsAllied) {
		List<object> friendlyCardsAtgrid = GetCardsOfSide(cardIsAllied);
		
		if (friendlyCardsAtgrid != null && friendlyCardsAtgrid.Count > 0) {
			friendlyCardsAtgrid = friendlyCardsAtgrid.FindAll(FindUnits);
			if (friendlyCardsAtgrid != null) {
				return friendlyCardsAtgrid.Count;
			}
		}
		return 0;
	}
	
	/// <summary>
	/// True when this square holds no units of either side and at least one valid neighbour holds
	/// axis units.
	/// </summary>
	public bool MeetsBugoutConditions() {
		return GetFriendlyUnitCount(false) + GetEnemiesCount(false) == 0 &&
			((GridIsValid(gridAbove) && gridAbove.GetFriendlyUnitCount(false) > 0) ||
			 (GridIsValid(gridBelow) && gridBelow.GetFriendlyUnitCount(false) > 0) ||
			 (GridIsValid(gridLeft) && gridLeft.GetFriendlyUnitCount(false) > 0) ||
			 (GridIsValid(gridRight) && gridRight.GetFriendlyUnitCount(false) > 0));
	}
	
	public void StartAttemptSupplyDrop(Card supplyDropCard) {
		StartCoroutine(AttemptSupplyDrop(supplyDropCard));
	}
	
	/// <summary>
	/// The die roll happens before anything is shown: Random.Range(1, 7) gives 1 to 6. U.S. Supply
	/// Drop succeeds on 1 to 4 (4 in 6) and Supply Drop! on 1 or 2 (2 in 6); any other event ends
	/// the coroutine at once with no visuals. After a scaled 3-second wait the marker turns green
	/// and the card is placed here, or turns red, and it hides 1.5 scaled seconds later.
	/// </summary>
	IEnumerator AttemptSupplyDrop(Card supplyDropCard) {
		bool supplyDropSuccess = false;
		
		int roll = Random.Range (1, 7);
		
		if (supplyDropCard.eventData.name == "U.S. Supply Drop") {
			if (roll < 5) {
				supplyDropSuccess = true;
			}
		}
		else if (supplyDropCard.eventData.name == "Supply Drop!") {
			if (roll < 3) {
				supplyDropSuccess = true;
			}
		}
		else {
			yield break;
		}
		
		supplyDropInProgressSprite.spriteName = "icon_event_supplydrop";
		supplyDropInProgressSprite.color = Color.white;
		supplyDropInProgressSprite.gameObject.SetActive(true);
		
		cohesionCheckProgressSprite.gameObject.SetActive(true);
		
		yield return new WaitForSeconds(3 * AnimationSpeed.animMultiplier);
		
		cohesionCheckProgressSprite.gameObject.SetActive(false);
		
		if (supplyDropSuccess) {
			supplyDropInProgressSprite.color = Color.green;
			ggm.PlaceCard(supplyDropCard, this, true);
		}
		else {
			supplyDropInProgressSprite.color = Color.red;
		}
		
		yield return new WaitForSeconds(1.5f * AnimationSpeed.animMultiplier);
		
		supplyDropInProgressSprite.gameObject.SetActive(false);
	}

	public void StartAttemptVonDerHeydteDrop(Card vonDerHeydeDrop) {
		StartCoroutine(AttemptVonDerHeydteDrop(vonDerHeydeDrop));
	}

	/// <summary>
	/// Succeeds on a 5 or 6 (2 in 6). On success the card is placed here, and on failure it goes to
	/// the dead cards area. The timing matches AttemptSupplyDrop.
	/// </summary>
	IEnumerator AttemptVonDerHeydteDrop(Card vonDerHeydteDrop) {
		bool vonDerHeydteDropSuccess = false;
		
		int roll = Random.Range (1, 7);
		
		if (roll > 4) {
			vonDerHeydteDropSuccess = true;
		}
		
		supplyDropInProgressSprite.spriteName = "icon_event_supplydrop";
		supplyDropInProgressSprite.color = Color.white;
		supplyDropInProgressSprite.gameObject.SetActive(true);
		
		cohesionCheckProgressSprite.gameObject.SetActive(true);
		
		yield return new WaitForSeconds(3 * AnimationSpeed.animMultiplier);
		
		cohesionCheckProgressSprite.gameObject.SetActive(false);
		
		if (vonDerHeydteDropSuccess) {
			supplyDropInProgressSprite.color = Color.green;
			ggm.PlaceCard(vonDerHeydteDrop, this, true);
		}
		else {
			supplyDropInProgressSprite.color = Color.red;
			ggm.deadCards.AddCardToArea(vonDerHeydteDrop);
		}
		
		yield return new WaitForSeconds(1.5f * AnimationSpeed.animMultiplier);
		
		supplyDropInProgressSprite.gameObject.SetActive(false);
	}
	
	public void StartFuelDepotCapture(Card fuelDepotCaptureCard, bool isPlayer) {
		StartCoroutine(AttemptFuelDepotCapture(fuelDepotCaptureCard, isPlayer));
	}
	
	/// <summary>
	/// Succeeds on a 1 or 2 (2 in 6). On success a grid event indicator is added and the card is
	/// placed here. A human player then picks an adjacent square from the highlighted neighbours,
	/// while the AI picks at once and gets an adjacent indicator. On failure the card is destroyed.
	/// </summary>
	IEnumerator AttemptFuelDepotCapture(Card fuelDepotCaptureCard, bool isPlayer) {
		bool fuelDepotCaptureSuccess = false;
		
		int roll = Random.Range (1, 7);
		
		if (roll < 3) {
			fuelDepotCaptureSuccess = true;
		}
		
		supplyDropInProgressSprite.spriteName = "icon_event_capturedfuel";
		supplyDropInProgressSprite.color = Color.white;
		supplyDropInProgressSprite.gameObject.SetActive(true);
		
		cohesionCheckProgressSprite.gameObject.SetActive(true);
		
		// three seconds of message displayed
		// now do checks
		
		yield return new WaitForSeconds(3 * AnimationSpeed.animMultiplier);
		
		cohesionCheckProgressSprite.gameObject.SetActive(false);
		
		if (fuelDepotCaptureSuccess) {
			if (cardListManager == null) {
				cardListManager = FindObjectOfType<CardListManager>();
			}
			
			fuelDepotCaptureCard.gridEventIndicator = cardListManager.AddGridEventIndicator(fuelDepotCaptureCard.eventData.name, fuelDepotCaptureCard.eventData.icon, this);
			
			supplyDropInProgressSprite.color = Color.green;
			ggm.PlaceCard(fuelDepotCaptureCard, this, true);
			
			if (isPlayer) {
				ggm.ResetHighlights();
				ggm.ResetMovementHighlights();
				
				// initiate adjacent grid selection
				if (GridIsValid(gridAbove)) {
					gridAbove.HighlightGrid();
				}
				if (GridIsValid(gridBelow)) {
					gridBelow.HighlightGrid();
				}
				if (GridIsValid(gridLeft)) {
					gridLeft.HighlightGrid();
				}
				if (GridIsValid(gridRight)) {
					gridRight.HighlightGrid();
				}
				
				// From here on, OnPress during German movement routes presses to
				// CapturedFuelSelectionOnPress until a highlighted square is chosen.
				gpm.capturedFuelSelectionMode = true;
				gpm.capturedFuelSelectionCard = fuelDepotCaptureCard;
				gpm.capturedFuelSelectionTitle.SetActive(true);
			}
			else {
				AI ai = FindObjectOfType<AI>();
				Nuts_GridPosition adjacentChoice = ai.GetFuelDepotSelection(this);
				fuelDepotCaptureCard.eventAdjacentGridSelection = adjacentChoice;
				
				if (cardListManager == null) {
					cardListManager = FindObjectOfType<CardListManager>();
				}
				
				fuelDepotCaptureCard.gridAdjacentEventIndicator = cardListManager.AddGridEventIndicator("Adjacent " + fuelDepotCaptureCard.eventData.name, fuelDepotCaptureCard.eventData.icon, adjacentChoice);
			}
		}
		else {
			supplyDropInProgressSprite.color = Color.red;
			fuelDepotCaptureCard.gameObject.SetActive(false);
			Destroy(fuelDepotCaptureCard.gameObject);
		}
		
		yield return new WaitForSeconds(1.5f * AnimationSpeed.animMultiplier);
		
		supplyDropInProgressSprite.gameObject.SetActive(false);
	}
	
	public void StartBridgeDemolition(Card bridgeDemolitionCard) {
		StartCoroutine(AttemptBridgeDemolition(bridgeDemolitionCard));
	}
	
	/// <summary>
	/// Succeeds on 1 to 5 (5 in 6). Success sets bridgeIsDestroyed, which IsBlocked reads, and
	/// shows the blown bridge sprite. The card is destroyed after the display either way.
	/// </summary>
	IEnumerator AttemptBridgeDemolition(Card bridgeDemolitionCard) {
		bool bridgeDemolitionSuccess = false;
		
		int roll = Random.Range (1, 7);
		
		if (roll < 6) {
			bridgeDemolitionSuccess = true;
		}
		
		supplyDropInProgressSprite.spriteName = "icon_event_bridgedemolition";
		supplyDropInProgressSprite.color = Color.white;
		supplyDropInProgressSprite.gameObject.SetActive(true);
		
		cohesionCheckProgressSprite.gameObject.SetActive(true);
		
		// three seconds of message displayed
		// now do checks
		
		yield return new WaitForSeconds(3 * AnimationSpeed.animMultiplier);
		
		cohesionCheckProgressSprite.gameObject.SetActive(false);
		
		if (bridgeDemolitionSuccess) {
			supplyDropInProgressSprite.color = Color.green;
			bridgeIsDestroyed = true;
			bridgeSprite.spriteName = "map_icon_bridge_blown";
			
			DeckManagers deckManager = FindObjectOfType<DeckManagers>();
			if (deckManager != null) {
				deckManager.ReEvaluateBridgeDemolitionCards();
			}
		}
		else {
			supplyDropInProgressSprite.color = Color.red;
		}
		
		yield return new WaitForSeconds(1.5f * AnimationSpeed.animMultiplier);
		
		supplyDropInProgressSprite.gameObject.SetActive(false);
		
		bridgeDemolitionCard.gameObject.SetActive(false);
		Destroy(bridgeDemolitionCard.gameObject);
	}
	#endregion
	
	#region OnPress and Related
	/// <summary>
	/// NGUI drag-over handler. It uses the dragged object's Card, falling back to a Card under this
	/// square, and does nothing unless that card is allowed. Units act only in draw/reinforcement
	/// phases (placement highlight) and movement phases (path preview); events highlight any
	/// targeted square.
	/// </summary>
	void OnDragOver(GameObject draggedObject) {
		Card selectedCard = draggedObject.GetComponent<Card>();
		if (selectedCard == null) {
			selectedCard = gameObject.GetComponentInChildren<Card>();
		}

		if (selectedCard != null && selectedCard.allowed) {
			if (selectedCard.isUnit) {
				switch (gpm.phase) {
					case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
						DrawAndReinforcementOnDragOver(selectedCard);
						break;
					case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
						MovementOnDragOver(selectedCard);
						break;
					case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
						DrawAndReinforcementOnDragOver(selectedCard);
						break;
					case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
						MovementOnDragOver(selectedCard);
						break;
				}
			}
			else {	// Events
				EventOnDragOver(selectedCard);
			}
		}
	}
	
	void EventOnDragOver(Card card) {
		if (highlighted) {
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.color = Color.green;
				sprite.spriteName = "hud_tile_selected";
				sprite.enabled = true;
			}
		}
	}
	
	void DrawAndReinforcementOnDragOver(Card card) {
		PlacementHighlightGrid();
	}
	
	/// <summary>
	/// Previews a move from the card's square to this one using attachedData "MovementDistance". A
	/// missing value or -1 means not reachable, 0 clears the preview, 1 highlights this square with
	/// one arrow, and 2 highlights a path through an intermediate square with two arrows. Cards
	/// still in hand are ignored. The stored value is unboxed as int, so it must have been stored
	/// as an int.
	/// </summary>
	public void MovementOnDragOver(Card card) {
		if (!card.cardInHand())
		{
			object obj;
			attachedData.TryGetValue("MovementDistance", out obj);
			int movementDistance = -1;
			
			if (obj != null) {
				movementDistance = (int) obj;
			}
			
			if (movementDistance == -1)
			{
				// not allowed to move here this turn
				return;
			}
			else if (movementDistance == 0)
			{
				ggm.ResetMovementHighlights();
			}
			else if (movementDistance == 1)
			{
				ggm.ResetMovementHighlights();
				
				MovementHighlightGrid();
				
				// place arrow
				GameObject arrow1Obj = GameObject.Find("MovementArrow1");
				if (arrow1Obj != null) {
					UISprite arrow1Sprite = arrow1Obj.GetComponent<UISprite>();
					if (arrow1Sprite != null) {
						Nuts_GridPosition draggedCardGrid = card.GetNutsGrid();
						
						arrow1Obj.transform.position = draggedCardGrid.gameObject.transform.position;
						
						// Arrow angles used throughout: 0 when the target is to the left, 180
						// right, 270 above and 90 below.
						if (this == draggedCardGrid.gridLeft) {
							arrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 0);
						}
						else if (this == draggedCardGrid.gridRight) {
							arrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 180);
						}
						else if (this == draggedCardGrid.gridAbove) {
							arrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 270);
						}
						else if (this == draggedCardGrid.gridBelow) {
							arrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 90);
						}
						
						arrow1Sprite.enabled = true;
					}
				}
			}
			else if (movementDistance == 2)
			{
				object obj2 = null;
				attachedData.TryGetValue("MovementVia", out obj2);
				List<Nuts_GridPosition> moveViaGrids = obj2 as List<Nuts_GridPosition>;
				// Prefers an intermediate square that is adjacent to this one, already
				// movement-highlighted and listed in "MovementVia", checked in the order above,
				// below, left, right. Otherwise the first listed square is used. The choice is
				// stored in card.moveViaGrid.
				if (moveViaGrids != null && moveViaGrids.Count > 0) {
					// test which of the viable grids is the move via grid, else use the first available option
					if (GridIsValid(gridAbove) && gridAbove.movementHighlighted && moveViaGrids.Contains(gridAbove)) {
						// movementHighlighted was read before this reset. Arrow 2 runs from the
						// intermediate square to this one, while arrow 1 is only re-enabled and
						// keeps the position and angle it last had.
						ggm.ResetMovementHighlights();
						gridAbove.MovementHighlightGrid();
						MovementHighlightGrid();
						
						// place arrow
						GameObject arrow2Obj = GameObject.Find("MovementArrow2");
						if (arrow2Obj != null) {
							UISprite arrow2Sprite = arrow2Obj.GetComponent<UISprite>();
							if (arrow2Sprite != null) {
								arrow2Obj.transform.position = gridAbove.gameObject.transform.position;
								
								arrow2Obj.transform.rotation = Quaternion.Euler(0, 0, 90);
								
								arrow2Sprite.enabled = true;
							}
						}
						
						GameObject arrow1Obj = GameObject.Find("MovementArrow1");
						if (arrow1Obj != null) {
							UISprite arrow1Sprite = arrow1Obj.GetComponent<UISprite>();
							if (arrow1Sprite != null) {
								arrow1Sprite.enabled = true;
							}
						}
						
						card.moveViaGrid = gridAbove;
					}
					else if (GridIsValid(gridBelow) && gridBelow.movementHighlighted && moveViaGrids.Contains(gridBelow)) {
						ggm.ResetMovementHighlights();
						gridBelow.MovementHighlightGrid();
						MovementHighlightGrid();
						
						// place arrow
						GameObject arrow2Obj = GameObject.Find("MovementArrow2");
						if (arrow2Obj != null) {
							UISprite arrow2Sprite = arrow2Obj.GetComponent<UISprite>();
							if (arrow2Sprite != null) {
								arrow2Obj.transform.position = gridBelow.gameObject.transform.position;
								
								arrow2Obj.transform.rotation = Quaternion.Euler(0, 0, 270);
								
								arrow2Sprite.enabled = true;
							}
						}
						
						GameObject arrow1Obj = GameObject.Find("MovementArrow1");
						if (arrow1Obj != null) {
							UISprite arrow1Sprite = arrow1Obj.GetComponent<UISprite>();
							if (arrow1Sprite != null) {
								arrow1Sprite.enabled = true;
							}
						}
						
						card.moveViaGrid = gridBelow;
					}
					else if (GridIsValid(gridLeft) && gridLeft.movementHighlighted && moveViaGrids.Contains(gridLeft)) {
						ggm.ResetMovementHighlights();
						gridLeft.MovementHighlightGrid();
						MovementHighlightGrid();
						
						// place arrow
						GameObject arrow2Obj = GameObject.Find("MovementArrow2");
						if (arrow2Obj != null) {
							UISprite arrow2Sprite = arrow2Obj.GetComponent<UISprite>();
							if (arrow2Sprite != null) {
								arrow2Obj.transform.position = gridLeft.gameObject.transform.position;
								
								arrow2Obj.transform.rotation = Quaternion.Euler(0, 0, 180);
								
								arrow2Sprite.enabled = true;
							}
						}
						
						GameObject arrow1Obj = GameObject.Find("MovementArrow1");
						if (arrow1Obj != null) {
							UISprite arrow1Sprite = arrow1Obj.GetComponent<UISprite>();
							if (arrow1Sprite != null) {
								arrow1Sprite.enabled = true;
							}
						}
						
						card.moveViaGrid = gridLeft;
					}
					else if (GridIsValid(gridRight) && gridRight.movementHighlighted && moveViaGrids.Contains(gridRight)) {
						ggm.ResetMovementHighlights();
						gridRight.MovementHighlightGrid();
						MovementHighlightGrid();
						
						// place arrow
						GameObject arrow2Obj = GameObject.Find("MovementArrow2");
						if (arrow2Obj != null) {
							UISprite arrow2Sprite = arrow2Obj.GetComponent<UISprite>();
							if (arrow2Sprite != null) {
								arrow2Obj.transform.position = gridRight.gameObject.transform.position;
								
								arrow2Obj.transform.rotation = Quaternion.Euler(0, 0, 0);
								
								arrow2Sprite.enabled = true;
							}
						}
						
						GameObject arrow1Obj = GameObject.Find("MovementArrow1");
						if (arrow1Obj != null) {
							UISprite arrow1Sprite = arrow1Obj.GetComponent<UISprite>();
							if (arrow1Sprite != null) {
								arrow1Sprite.enabled = true;
							}
						}
						
						card.moveViaGrid = gridRight;
					}
					else {
						ggm.ResetMovementHighlights();
						
						// Fallback path: arrow 1 goes from the card's square to the intermediate
						// square, and arrow 2 goes from there to this square.
						Nuts_GridPosition moveViaGrid = moveViaGrids[0];
						moveViaGrid.MovementHighlightGrid();
						MovementHighlightGrid();
						card.moveViaGrid = moveViaGrid;
						
						// place arrow
						GameObject arrow1Obj = GameObject.Find("MovementArrow1");
						if (arrow1Obj != null) {
							UISprite arrow1Sprite = arrow1Obj.GetComponent<UISprite>();
							if (arrow1Sprite != null) {
								Nuts_GridPosition draggedCardGrid = card.GetNutsGrid();
								
								arrow1Obj.transform.position = draggedCardGrid.gameObject.transform.position;
								
								if (draggedCardGrid == moveViaGrid.gridLeft) {
									arrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 180);
								}
								else if (draggedCardGrid == moveViaGrid.gridRight) {
									arrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 0);
								}
								else if (draggedCardGrid == moveViaGrid.gridAbove) {
									arrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 90);
								}
								else if (draggedCardGrid == moveViaGrid.gridBelow) {
									arrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 270);
								}
								
								arrow1Sprite.enabled = true;
							}
						}
						
						GameObject arrow2Obj = GameObject.Find("MovementArrow2");
						if (arrow2Obj != null) {
							UISprite arrow2Sprite = arrow2Obj.GetComponent<UISprite>();
							if (arrow2Sprite != null) {
								arrow2Obj.transform.position = moveViaGrid.gameObject.transform.position;
								
								if (this == moveViaGrid.gridLeft) {
									arrow2Obj.transform.rotation = Quaternion.Euler(0, 0, 0);
								}
								else if (this == moveViaGrid.gridRight) {
									arrow2Obj.transform.rotation = Quaternion.Euler(0, 0, 180);
								}
								else if (this == moveViaGrid.gridAbove) {
									arrow2Obj.transform.rotation = Quaternion.Euler(0, 0, 270);
								}
								else if (this == moveViaGrid.gridBelow) {
									arrow2Obj.transform.rotation = Quaternion.Euler(0, 0, 90);
								}
								
								arrow2Sprite.enabled = true;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Restores the pre-drag look unless the touch is still over this square; every phase uses
	/// PlacementUnhighlightGrid.
	/// </summary>
	void OnDragOut(GameObject draggedObject) {
		if (UICamera.currentTouch != null && UICamera.currentTouch.current != gameObject)
		{
			// Separated as in future may be different moved highlights, separate to cursor highlight, and distance highlights.
			switch (gpm.phase) {
				case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
					PlacementUnhighlightGrid();
					break;
				case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
					PlacementUnhighlightGrid();
					break;
				default:
					PlacementUnhighlightGrid();
					break;
			}
		}
	}

	/// <summary>
	/// Only presses with isDown act. An active skorzenyMoveSelection takes the press first and ends
	/// handling. Combat phases go to CombatOnPress with the moving side, and German movement in
	/// captured-fuel mode goes to CapturedFuelSelectionOnPress. Every other listed phase just
	/// selects the square through ShowGridCards.
	/// </summary>
	public void OnPress(bool isDown) {
		// Special selection screens
		if (gpm.skorzenyMoveSelection != null) {
			// Skorzeny [EVENT OPTION]: Our activated grid chosen!
			gpm.skorzenyMoveSelection.SkorzenyMoveChosen(this);
			
			return;
		}
		
		switch (gpm.phase) {
			case GamePhaseManager.GamePhase.START:
				if (isDown) {
					ShowGridCards();
				}
				break;
			case GamePhaseManager.GamePhase.AMERICAN_COHESION:
				if (isDown) {
					ShowGridCards();
				}
				break;
			case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
				if (isDown) {
					CombatOnPress(true);
				}
				break;
			case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
				if (isDown) {
					ShowGridCards();
				}
				break;
			case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
				if (isDown) {
					ShowGridCards();
				}
				break;

			case GamePhaseManager.GamePhase.GERMAN_COHESION:
				if (isDown) {
					ShowGridCards();
				}
				break;
			case GamePhaseManager.GamePhase.GERMAN_COMBAT:
				if (isDown) {
					CombatOnPress(false);
				}
				break;
			case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
				if (isDown) {
					ShowGridCards();
				}
				break;
			case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
				if (isDown) {
					if (gpm.capturedFuelSelectionMode) {
						CapturedFuelSelectionOnPress();
					}
					else {
						ShowGridCards();
					}
				}
				break;
		}
	}

	/// <summary>
	/// Accepts only a highlighted neighbour. It ends the selection mode, records this square on the
	/// captured fuel card and adds an adjacent indicator here.
	/// </summary>
	void CapturedFuelSelectionOnPress() {
		if (highlighted) {
			ggm.ResetHighlights();
			ggm.ResetMovementHighlights();
			
			gpm.capturedFuelSelectionMode = false;
			gpm.capturedFuelSelectionTitle.SetActive(false);
			
			gpm.capturedFuelSelectionCard.eventAdjacentGridSelection = this;
			
			if (cardListManager == null) {
				cardListManager = FindObjectOfType<CardListManager>();
			}
			
			gpm.capturedFuelSelectionCard.gridAdjacentEventIndicator = cardListManager.AddGridEventIndicator("Adjacent " + gpm.capturedFuelSelectionCard.eventData.name, gpm.capturedFuelSelectionCard.eventData.icon, this);
		}
	}

	/// <summary>
	/// Combat-highlights every square that any of the given cards can attack.
	/// </summary>
	void HighlightAttackable(List<object> attackUnits) {
		foreach (Card card in attackUnits) {
			foreach (Nuts_GridPosition grid in card.gridsCanAttack) {
				grid.CombatHighlightGrid();
			}
		}
	}

	/// <summary>
	/// For AI
	/// </summary>
	/// <param name='attackerAllied'>
	/// Attacker is allied.
	/// </param>
	public List<Nuts_GridPosition> GetCardAttackableGrids(bool attackerAllied) {
		// Union of gridsCanAttack over all cards of the side here, events included, without
		// duplicates.
		List<Nuts_GridPosition> gridsAvailable = new List<Nuts_GridPosition>();
		List<object> attackUnits = null;
		if (attackerAllied) {
			attackUnits = gridPosition.FindAll(FindAllied);
		}
		else {
			attackUnits = gridPosition.FindAll(FindAxis);
		}
		
		foreach (Card card in attackUnits) {
			foreach (Nuts_GridPosition grid in card.gridsCanAttack) {
				if (!gridsAvailable.Contains(grid)) {
					gridsAvailable.Add(grid);
				}
			}
		}
		return gridsAvailable;
	}
	
	bool ContainsFamousGeneral(List<object> cards) {
		foreach (Card card in cards) {
			if (card.FamousGeneralAttached()) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Handles a press on the target square. Combat is possible only when the selected square
	/// carries "attackerSelected", this square is adjacent to it or the selected square holds an
	/// encircled unit, and its cards can attack here; the stored flag then decides. On success the
	/// attack tiles and arrow are shown, along with the combat analysis panel in the human side's
	/// phase. Otherwise attack highlights are reset and this square is selected.
	/// </summary>
	void CombatSelectUnfriendlyGrid(bool attackerAllied, List<object> defenders) {
		
		// Select unfriendly grid to consider attacking
		// check whether friendly grid has already been selected
		bool combatIsPossible = false;
		
		// Confirm that the selectedGrid HAS the attackerSelected key
		
		if (gpm.selectedGrid != null) {
			object obj = null;
			
			if (gpm.selectedGrid.attachedData.TryGetValue("attackerSelected", out obj)) {
				if (this == gpm.selectedGrid.gridAbove ||
				    this == gpm.selectedGrid.gridBelow ||
				    this == gpm.selectedGrid.gridLeft ||
				    this == gpm.selectedGrid.gridRight ||
				    gpm.selectedGrid.encircledUnit) {
					List<Nuts_GridPosition> attackableGrids = gpm.selectedGrid.GetCardAttackableGrids(attackerAllied);
					if (attackableGrids != null && attackableGrids.Contains(this)) {
						combatIsPossible = (bool) obj;
					}
				}
			}
		}
		
		bool attackerContainsFamousGeneral = false;
		
		if (combatIsPossible) {
			// AI.isAllied names the AI side, so the panel shows only during the human side's
			// combat phase.
			bool showCombatPreviewPanel = (!AI.isAllied && gpm.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT) || (AI.isAllied && gpm.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT);
			
			List<object> attackers = null;
			
			if (attackerAllied) {
				attackers = gpm.selectedGrid.FindAll(FindAllied);
			}
			else {
				attackers = gpm.selectedGrid.FindAll(FindAxis);
			}
			
			attackers = attackers.FindAll(CanAttack);
			// add cards attached to the attacker to set (without duplicates)
			
			if (ContainsFamousGeneral(attackers)) {
				// With a famous general among the attackers, cards of the same side from this
				// square's other neighbours join the attack, and everything is filtered again by
				// CanAttack afterwards.
				attackerContainsFamousGeneral = true;
				
				if (attackerAllied) {
					if (GridIsValid(gridLeft) && gridLeft != gpm.selectedGrid) {
						attackers.AddRange( gridLeft.FindAll(FindAllied) );
					}
					if (GridIsValid(gridRight) && gridRight != gpm.selectedGrid) {
						attackers.AddRange( gridRight.FindAll(FindAllied) );
					}
					if (GridIsValid(gridAbove) && gridAbove != gpm.selectedGrid) {
						attackers.AddRange( gridAbove.FindAll(FindAllied) );
					}
					if (GridIsValid(gridBelow) && gridBelow != gpm.selectedGrid) {
						attackers.AddRange( gridBelow.FindAll(FindAllied) );
					}
				}
				else {
					if (GridIsValid(gridLeft) && gridLeft != gpm.selectedGrid) {
						attackers.AddRange( gridLeft.FindAll(FindAxis) );
					}
					if (GridIsValid(gridRight) && gridRight != gpm.selectedGrid) {
						attackers.AddRange( gridRight.FindAll(FindAxis) );
					}
					if (GridIsValid(gridAbove) && gridAbove != gpm.selectedGrid) {
						attackers.AddRange( gridAbove.FindAll(FindAxis) );
					}
					if (GridIsValid(gridBelow) && gridBelow != gpm.selectedGrid) {
						attackers.AddRange( gridBelow.FindAll(FindAxis) );
					}
				}
			}
			
			attackers = attackers.FindAll(CanAttack);
			
			if (showCombatPreviewPanel) {
				GameObject objCombatAnalysisPanel = GameObject.Find("CombatAnalysis");
				CombatAnalysisPanel cpp = objCombatAnalysisPanel.GetComponent<CombatAnalysisPanel>();
				cpp.ShowPanel(true, true, defenders, attackers, this, new List<Nuts_GridPosition>{gpm.selectedGrid}, 
				              gridPosition.transform, gpm.selectedGrid.transform, attackerAllied);
				cpp.attackerContainsFamousGeneral = attackerContainsFamousGeneral;
			}
			
			foreach (UISprite sprite in gridSelectedSprites) {
				sprite.spriteName = "hud_tile_attackable_selected";
				sprite.enabled = true;
			}
			
			GameObject attackArrow1Obj = GameObject.Find("AttackArrow1");
			if (attackArrow1Obj != null) {
				UISprite arrow1Sprite = attackArrow1Obj.GetComponent<UISprite>();
				
				// When the attacking square is this square itself, as in the encircled case, the
				// arrow is positioned but not shown.
				if (arrow1Sprite != null && this != gpm.selectedGrid) {
					arrow1Sprite.enabled = true;
				}
				
				attackArrow1Obj.transform.position = gpm.selectedGrid.gameObject.transform.position;
				
				if (this == gpm.selectedGrid.gridAbove) {
					attackArrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 270);
				}
				else if (this == gpm.selectedGrid.gridBelow) {
					attackArrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 90);
				}
				else if (this == gpm.selectedGrid.gridLeft) {
					attackArrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 0);
				}
				else if (this == gpm.selectedGrid.gridRight) {
					attackArrow1Obj.transform.rotation = Quaternion.Euler(0, 0, 180);
				}
			}
		}
		else {
			ggm.ResetAttackHighlights();
			ShowGridCards();
		}
	}
	
	/// <summary>
	/// Selects this square as the attacker. It becomes the selected square and is marked
	/// "attackerSelected", and other highlights are cleared before the squares its units can attack
	/// are lit. With no attack-capable units, the square is only selected.
	/// </summary>
	void CombatSelectFriendlyGrid(List<object> unitsThatCanAttack) {
		// Select friendly grid to attack from
		if (unitsThatCanAttack.Count > 0) {
			ShowGridCards();
			attachedData["attackerSelected"] = true;
			ggm.ResetHighlights();
			ggm.ResetAttackHighlights();	// We have already highlighted some from last selected square, so remove them all
			HighlightAttackable(unitsThatCanAttack);
		}
		else {
			ggm.ResetAttackHighlights();
			ShowGridCards();
		}
	}

	/// <summary>
	/// Combat press handler. Blitz mode toggles this square as the blitz destination behind a
	/// confirm dialog, and coordinated-attack mode toggles it as a location; both act only on
	/// highlighted squares. Otherwise the units here decide: both sides present makes it attacker,
	/// target or both; only the moving side makes it attacker; only the enemy makes it target; an
	/// empty square is just selected.
	/// </summary>
	void CombatOnPress(bool turnIsAllied) {
		/*
		If I am not attackable - bail
		If either friendly or unfriendly square is not selected - fall into set up an attack,
		else, we are attacking, so ack
		*/
		AttackSetupManager asm = FindObjectOfType<AttackSetupManager>();
		
		if (asm.blitzMode) {
			if (highlighted) {
				if (movementHighlighted) {
					MovementUnhighlightGrid();
					
					BlitzSelection blitzSelection = FindObjectOfType<BlitzSelection>();
					blitzSelection.UnselectGrid();
					
					DeckManagers deckManager = FindObjectOfType<DeckManagers>();
					deckManager.confirmPanel.SetActive(false);
				}
				else {
					BlitzSelection blitzSelection = FindObjectOfType<BlitzSelection>();
					if (blitzSelection.SelectGrid(this)) {
						MovementHighlightGrid();
						
						DeckManagers deckManager = FindObjectOfType<DeckManagers>();
						deckManager.confirmPanel.SetActive(true);
						Nuts_ConfirmDialog confirmPanel = deckManager.confirmPanel.GetComponent<Nuts_ConfirmDialog>();
						
						// Confirm runs the blitz, and deny unselects the grid.
						confirmPanel.Setup(Vector3.zero, "Blitz to location " + gameObject.name + "?", true);
						confirmPanel.confirmPressed = new Nuts_ConfirmDialog.ConfirmPressed(blitzSelection.DoBlitz);
						confirmPanel.denyPressed = new Nuts_ConfirmDialog.DenyPressed(blitzSelection.UnselectGrid);
					}
				}
			}
		}
		else if (gpm.coordinatedAttackMode) {
			if (highlighted) {
				if (movementHighlighted) {
					MovementUnhighlightGrid();
					gpm.coordinatedAttackManager.RemoveLocation(this);
				}
				else {
					if (gpm.coordinatedAttackManager.AddLocation(this)) {
						MovementHighlightGrid();
					}
				}
			}
		}
		else {
			List<object> alliedDefenders = gridPosition.FindAll(FindAlliedDefenders);
			List<object> axisDefenders = gridPosition.FindAll(FindAxisDefenders);
			
			GameObject objCombatAnalysisPanel = GameObject.Find("CombatAnalysis");
			CombatAnalysisPanel cpp = objCombatAnalysisPanel.GetComponent<CombatAnalysisPanel>();
			cpp.HidePanel();
			
			if (alliedDefenders.Count > 0 && axisDefenders.Count > 0) {
				// I can be selected or have something selected
				// if I have been selected
				
				ggm.ResetAttackHighlights();	// Highlight this card, and cards that can be attacked if needs be
				
				bool iAmAttackable = false;
				
				object obj = null;
				
				if (gpm.selectedGrid != null && gpm.selectedGrid.attachedData.TryGetValue("attackerSelected", out obj)) {
					if (this == gpm.selectedGrid.gridAbove ||
					    this == gpm.selectedGrid.gridBelow ||
					    this == gpm.selectedGrid.gridLeft ||
					    this == gpm.selectedGrid.gridRight) {
						List<Nuts_GridPosition> attackableGrids = gpm.selectedGrid.GetCardAttackableGrids(turnIsAllied);
						
						if (attackableGrids != null && attackableGrids.Contains(this)) {
							iAmAttackable = (bool)obj;
						}
					}
				}
				
				
				if (iAmAttackable) {
					// When this square is attackable and its encircled unit's side matches the
					// moving side, the square is treated only as a target. Otherwise it is
					// selected as the attacker first and then tested as a target.
					if ((turnIsAllied && encircledUnitAllied) || (!turnIsAllied && !encircledUnitAllied)) {
						if (turnIsAllied) {
							CombatSelectUnfriendlyGrid(true, axisDefenders);
						}
						else {
							CombatSelectUnfriendlyGrid(false, alliedDefenders);
						}
					}
					else {
						if (turnIsAllied) {
							List<object> unitsThatCanAttack = alliedDefenders.FindAll(CanAttack);
							CombatSelectFriendlyGrid(unitsThatCanAttack);
							CombatSelectUnfriendlyGrid(true, axisDefenders);
						}
						else {
							List<object> unitsThatCanAttack = axisDefenders.FindAll(CanAttack);
							CombatSelectFriendlyGrid(unitsThatCanAttack);
							CombatSelectUnfriendlyGrid(false, alliedDefenders);
						}
					}
				}
				else {
					if (turnIsAllied) {
						List<object> unitsThatCanAttack = alliedDefenders.FindAll(CanAttack);
						
						CombatSelectFriendlyGrid(unitsThatCanAttack);
						CombatSelectUnfriendlyGrid(true, axisDefenders);
					}
					else {
						List<object> unitsThatCanAttack = axisDefenders.FindAll(CanAttack);
						
						CombatSelectFriendlyGrid(unitsThatCanAttack);
						CombatSelectUnfriendlyGrid(false, alliedDefenders);
					}
				}
			}
			else if (alliedDefenders.Count == 0 && axisDefenders.Count == 0) {
				ggm.ResetAttackHighlights();	// We're not interested in any highlight whatsoever, or in examining this grid, but for the backend, clear highlighting
				ShowGridCards();
				return;
			}
			else if (alliedDefenders.Count > 0) {
				if (turnIsAllied) {
					List<object> unitsThatCanAttack = alliedDefenders.FindAll(CanAttack);
					
					CombatSelectFriendlyGrid(unitsThatCanAttack);
				}
				else {
					CombatSelectUnfriendlyGrid(false, alliedDefenders);
				}
			}
			else if (axisDefenders.Count > 0) {
				if (turnIsAllied) {
					CombatSelectUnfriendlyGrid(true, axisDefenders);
				}
				else {
					List<object> unitsThatCanAttack = axisDefenders.FindAll(CanAttack);
					
					CombatSelectFriendlyGrid(unitsThatCanAttack);
				}
			}
		}
	}

	public void AdjacentFuelSelection() {
		// Do nothing, only need referencing
	}

	/// <summary>
	/// Clears movement and target highlights, shows this square in the card list and tells the
	/// GamePhaseManager that it was selected.
	/// </summary>
	public void ShowGridCards() {
		ggm.ResetMovementHighlights();
		ggm.ResetHighlights();

		if (cardListManager == null) {
			cardListManager = FindObjectOfType<CardListManager>();
		}
		if (cardListManager != null) {
			cardListManager.SelectGrid(gameObject);
		}

		gpm.GridSelected(this);
	}
	#endregion
}
