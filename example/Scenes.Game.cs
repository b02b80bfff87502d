// The scene "Game", as its scene file would hold it: the board, hands, decks, panels, managers and prefabs. No game logic.
// The order of creation is the scripts' execution order: the card lists and the board start before the decks are dealt,
// and the decks before the phase manager and weather (which read the dealt cards on a load).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Every object that Make or Prefab creates is added here. The deserialisation pass near the
	/// end of Game walks a copy of this list and fills the empty inspector fields of those objects'
	/// components.
	/// </summary>
	static readonly List<GameObject> gameObjects = new List<GameObject>();

	// Fields of a card that the game fills while it plays (event indicators, the dialog the decks hand over).
	static readonly string[] cardState = { "gridEventIndicator", "gridAdjacentEventIndicator", "confirmDialog" };

	/// <summary>
	/// Builds the whole hierarchy under "UI Root" and sets the inspector fields by hand. It then
	/// calls Own on every component whose type is in Card's assembly, and last wires the buttons.
	/// Own skips any field that already holds an object, so every assignment made before that pass
	/// is kept. Own only fills what was left null.
	/// </summary>
	public static void Game()
	{
		// Objects from an earlier call to Game would otherwise be walked again by the ownership
		// pass.
		gameObjects.Clear();
		GameObject root = Make("UI Root");
		Make<ES2Init>("ES2Init", root);
		Make<GameSaveLoad>("GameSaveLoad", root);
		// Kept in a local because the deck manager needs this same instance much later
		// (decks.cardLoad).
		CardLoad cardLoad = Make<CardLoad>("CardLoad", root);
		Make<EntityListManager>("EntityListManager", root);

		// The board: 36 areas, grids[y * 6 + x], columns A-F (x), runs 0-5 (y); the sixth position past run 5.
		GameObject map = Make("Map", root);
		map.AddComponent<UIWidget>().width = 610;
		GameGridManager ggm = Make<GameGridManager>("GameGridManager", root);
		ggm.mapWidget = map.GetComponent<UIWidget>();
		// The list is filled in index order, so index i is the area at x = i % 6 and y = i / 6.
		// For example, i = 14 gives x 2, y 2, named "C2". Neighbour reads the list back with the
		// matching y * 6 + x.
		ggm.grids = new List<Nuts_GridPosition>();
		ggm.rowLabels = Enumerable.Range(0, 6).Select(i => Make<UILabel>("Run " + i, map)).ToList();
		ggm.columnLabels = Enumerable.Range(0, 6).Select(i => Make<UILabel>("Column " + (char)('A' + i), map)).ToList();
		for (int i = 0; i < 36; i++)
		{
			ggm.grids.Add(Area(map, i % 6, i / 6));
		}
		// The links are set only after all 36 areas exist, because Neighbour indexes into
		// ggm.grids. Take B0 (x 1, y 0). gridAbove asks for y -1 and gets null. gridBelow is index
		// 7 (B1), gridLeft is index 0 (A0) and gridRight is index 2 (C0).
		foreach (Nuts_GridPosition grid in ggm.grids)
		{
			grid.gridAbove = Neighbour(ggm, grid, grid.x, grid.y - 1, "gridAbove");
			grid.gridBelow = Neighbour(ggm, grid, grid.x, grid.y + 1, "gridBelow");
			grid.gridLeft = Neighbour(ggm, grid, grid.x - 1, grid.y, "gridLeft");
			grid.gridRight = Neighbour(ggm, grid, grid.x + 1, grid.y, "gridRight");
		}
		// The sixth position has no x or y and is not in ggm.grids, so no area links to it. It
		// gets a smaller set of children than an area: only the German mech sprite and the
		// selection corners.
		GameObject sixth = Make("Sixth", map);
		sixth.AddComponent<UIWidget>();
		ggm.sixthGrid = sixth.AddComponent<Nuts_GridSixthPosition>();
		ggm.sixthGrid.gridPosition = sixth.AddComponent<GridPosition>();
		ggm.sixthGrid.countLabel = AreaChildren(sixth, "BackgroundSprite", "CounterBackground", "GermanMechSprite",
			"Top Left Tile Selection", "Top Right Tile Selection", "Bottom Left Tile Selection", "Bottom Right Tile Selection");

		// Decks, hands and the other card areas.
		GameObject hud = Make("HUD", root);
		// Each deck is a GridPosition carrying a Nuts_GridDeck, with a count label as its child.
		// Both are later handed to the deck manager.
		GridPosition playerDeck = Deck(hud, "PlayerDeck");
		GridPosition opponentDeck = Deck(hud, "OpponentDeck");
		ggm.deadCards = Make<GridPosition>("DeadGrid", root);
		// The dead pile sits on the root, not the map, and is marked by the isDeadCardPile flag on
		// its container.
		ggm.deadCards.gameObject.AddComponent<Nuts_Container>().isDeadCardPile = true;
		ggm.globalGrid = Make<GridPosition>("GlobalGrid", root);
		Nuts_GridHand alliedHand = Hand(hud, "AlliedHand", true);
		Nuts_GridHand axisHand = Hand(hud, "AxisHand", false);

		// Objects the code finds by name.
		foreach (string arrow in new[] { "AttackArrow1", "AttackArrow2", "MovementArrow1", "MovementArrow2", "Attack Arrow" })
		{
			Make<UISprite>(arrow, map);
		}
		// The panel's GameObject is the parent, so the label is made as a child of the panel.
		Make<UILabel>("Event Prompt", Make<UIPanel>("Event Prompt Panel", root).gameObject);
		Make<UIWidget>("Failed Unit", Make<UIPanel>("Unit Failed Cohesion Panel", root).gameObject);

		// The prefabs the game instantiates.
		GameObject unitCard = CardPrefab("UnitCard");
		GameObject eventCard = CardPrefab("EventCard");
		// The big-card prefab is shared: the opponent fan, both deal animations and both
		// event-play animations all get this one object.
		GameObject bigCard = Prefab<BigCardDisplay>("BigCard").gameObject;
		bigCard.AddComponent<UISprite>();
		GameObject cardBack = Prefab<UISprite>("CardBack").gameObject;
		GameObject eventEntry = Prefab<CardEventListEntry>("EventListEntry").gameObject;
		eventEntry.AddComponent<UIWidget>();
		// Both card prefabs share one event-list entry prefab. It is set here, before the
		// ownership pass, so Own leaves the field alone.
		foreach (Card card in new[] { unitCard, eventCard }.Select(o => o.GetComponent<Card>()))
		{
			card.eventListPrefab = eventEntry;
		}
		GameObject gridEvent = Prefab<EventDisplay>("Event At Grid").gameObject;
		GameObject label = Prefab<UILabel>("Label").gameObject;
		// The shot prefabs are handed to the attack manager later as combatShotFirePrefab and
		// combatShotSmokePrefab.
		GameObject fire = ShotPrefab("ShotFire");
		GameObject smoke = ShotPrefab("ShotSmoke");

		// The managers and panels (their Start runs in this order, after the board's).
		Make<MovementManager>("MovementManager", root);
		GameObject list = Make("Card List", hud);
		CardListManager cardList = Make<CardListManager>("CardListManager", root);
		cardList.alliedHand = alliedHand;
		cardList.axisHand = axisHand;
		cardList.listParent = list;
		cardList.listTable = list.AddComponent<UITable>();
		// Made inactive, unlike the terrain collider next to it.
		cardList.populationCollider = Make("PopulationCollider", list, false);
		Make("TerrainCollider", list);
		cardList.eventPrefab = gridEvent;
		// The two big-card displays differ only in the terrain flag: true for the terrain card,
		// false for the population card.
		Make<ShowTerrainBigCard>("Terrain Card", list).terrain = true;
		Make<ShowTerrainBigCard>("Population Card", list).terrain = false;
		TestFan fan = Make<TestFan>("OpponentFan", hud);
		fan.prefab = cardBack;
		fan.bigCardPrefab = bigCard;
		fan.parent = hud;
		// Both hands report to the same opponent fan.
		alliedHand.opponentFanManager = fan;
		axisHand.opponentFanManager = fan;
		TempAnimTest playerAnim = Make<TempAnimTest>("PlayerDeal", hud);
		// Only the player's animation sets playerAnim. The opponent's keeps the field's default.
		playerAnim.playerAnim = true;
		TempAnimTest enemyAnim = Make<TempAnimTest>("OpponentDeal", hud);
		foreach (TempAnimTest anim in new[] { playerAnim, enemyAnim })
		{
			anim.cardObject = bigCard;
			anim.parent = hud;
			// anim.name is the GameObject's name, so the blocks come out as "PlayerDeal Input
			// Block" and "OpponentDeal Input Block". Both start inactive.
			anim.inputBlock = Make(anim.name + " Input Block", hud, false);
		}
		ggm.playerEventPlay = Make<EventPlayAnimation>("PlayerEventPlay", hud);
		ggm.opponentEventPlay = Make<EventPlayAnimation>("OpponentEventPlay", hud);
		foreach (EventPlayAnimation play in new[] { ggm.playerEventPlay, ggm.opponentEventPlay })
		{
			play.bigCardPrefab = bigCard;
			play.parent = hud;
		}
		Make<BigCardDisplay>("BigCardDisplay", hud);

		// The combat setup panel starts inactive. All the combat widgets below are made as its
		// children.
		GameObject combat = Make("Combat Setup", root, false);
		AttackSetupManager attack = Make<AttackSetupManager>("AttackSetupManager", root);
		attack.combatSetup = combat;
		attack.listGrid = cardList.listTable;
		// Host.Button's result is used as a GameObject. commitButton stores its UIButton
		// component, while cancelLabel and blitzButton store the object itself.
		attack.commitButton = Host.Button("Commit", combat, attack.CommitToBattle).GetComponent<UIButton>();
		attack.cancelLabel = Host.Button("Cancel Combat", combat, attack.CancelCombat);
		attack.blitzButton = Host.Button("Blitz", combat, attack.BlitzButtonPressed);
		Host.Button("Combat Summary", combat, attack.ToggleCombatSummary);
		attack.coordinatedCombatSetupUnits = Make("Coordinated Units", combat, false);
		attack.coordinatedCombatSetupType = Make("Coordinated Type", combat, false);
		attack.combatShotFirePrefab = fire;
		attack.combatShotSmokePrefab = smoke;
		attack.combatHitPrefab = Prefab<UISprite>("Hit").gameObject;
		attack.combatFlashPrefab = Prefab<UISprite>("Flash").gameObject;
		foreach (string side in new[] { "left", "right" })
		{
			foreach (string kind in new[] { "Infantry", "Armor", "Artillery" })
			{
				// The field name is built from strings. For side "left" and kind "Armor", the
				// field leftArmorHighlight gets sprites leftArmorHighlight1 to
				// leftArmorHighlight4. GetField returns null for a name that does not exist, and
				// calling SetValue on that null throws. So these strings must match the
				// AttackSetupManager fields exactly.
				typeof(AttackSetupManager).GetField(side + kind + "Highlight").SetValue(attack,
					Enumerable.Range(1, 4).Select(i => Make<UISprite>(side + kind + "Highlight" + i, combat)).ToArray());
			}
			for (int i = 1; i <= 2; i++)
			{
				// This sets leftToggle1, leftToggle2, rightToggle1 and rightToggle2 through
				// reflection. The assignments just below read these fields, so this must run
				// first.
				typeof(AttackSetupManager).GetField(side + "Toggle" + i).SetValue(attack, Make<AttackToggleSwitch>(side + "Toggle" + i, combat).gameObject);
			}
		}
		attack.fullAssaultToggle = Make<UIToggle>("Full Assault", combat);
		attack.bombardBombardToggle = Make<UIToggle>("Bombard", combat);
		attack.armorCommitedToggle = Make<UIToggle>("Commit Armor", combat);
		attack.coordinatedFullAssaultToggle = Make<UIToggle>("Coordinated Full Assault", combat);
		attack.coordinatedBombardToggle = Make<UIToggle>("Coordinated Bombard", combat);
		attack.coordinatedArmorCommittedToggle = Make<UIToggle>("Coordinated Commit Armor", combat);
		foreach (UIToggle armor in new[] { attack.armorCommitedToggle, attack.coordinatedArmorCommittedToggle })
		{
			armor.gameObject.AddComponent<UpdateArmorCommitedToggle>().toggle = armor;
		}
		// The left switches drive the two bombard toggles; the right switches drive the two
		// full-assault toggles.
		attack.leftToggle1.GetComponent<AttackToggleSwitch>().toggleToSwitchFor = attack.bombardBombardToggle;
		attack.leftToggle2.GetComponent<AttackToggleSwitch>().toggleToSwitchFor = attack.coordinatedBombardToggle;
		attack.rightToggle1.GetComponent<AttackToggleSwitch>().toggleToSwitchFor = attack.fullAssaultToggle;
		attack.rightToggle2.GetComponent<AttackToggleSwitch>().toggleToSwitchFor = attack.coordinatedFullAssaultToggle;
		Make<CancelCombat>("Skip Animations", combat);
		// Each call makes eight objects named, for example, "Placement1" to "Placement8". Each has
		// a BoxCollider and a SmallPlacementIndicator, and the list holds the indicators in that
		// order.
		attack.smallPlacementIndicators = Indicators(combat, "Placement", 8);
		attack.coordinatedSmallPlacementIndicators1 = Indicators(combat, "Coordinated1 Placement", 8);
		attack.coordinatedSmallPlacementIndicators2 = Indicators(combat, "Coordinated2 Placement", 8);
		attack.coordinatedSmallPlacementIndicators3 = Indicators(combat, "Coordinated3 Placement", 8);
		// Four attacker and four defender badges are made. Each has 30 division sprites (see
		// Division).
		attack.divisionDisplays = Enumerable.Range(1, 4).Select(i => Division("Attacker Division" + i, combat)).ToList();
		attack.defenderDivisionDisplays = Enumerable.Range(1, 4).Select(i => Division("Defender Division" + i, combat)).ToList();
		GameObject hits = Make("Hit Assignment", root, false);
		attack.hitAssignScreen = Make<HitManager>("HitManager", root);
		attack.hitAssignScreen.panel = hits;
		attack.hitAssignScreen.table = hits.AddComponent<UITable>();
		attack.hitAssignScreen.previousGrid = Make<UITable>("Hit Source", hits);
		// The chained assignment gives the attack manager and the hit screen the same UIButton.
		// Like the Commit button, this button calls attack.CommitToBattle.
		attack.hitContinueButton = attack.hitAssignScreen.hitContinueButton = Host.Button("Hits Done", hits, attack.CommitToBattle).GetComponent<UIButton>();
		Host.Button("Undo Hits", hits, attack.hitAssignScreen.Undo);
		GameObject blitz = Make("Blitz Setup", root, false);
		attack.blitzSelection = Make<BlitzSelection>("BlitzSelection", root);
		attack.blitzSelection.blitzSetupPanel = blitz;
		attack.blitzSelection.table = blitz.AddComponent<UITable>();
		attack.blitzSelection.originalTable = cardList.listTable;
		attack.blitzSelection.blitzCommitButton = Host.Button("Commit Blitz", blitz, attack.blitzSelection.CommitBlitz);
		Host.Button("Cancel Blitz", blitz, attack.blitzSelection.CancelBlitz);
		CombatAnalysisPanel analysis = Make<CombatAnalysisPanel>("CombatAnalysis", root);
		analysis.panel = analysis.gameObject.AddComponent<UIPanel>();
		// The Attack button's click is a lambda that calls attack.SetupPanel. The sprite is then
		// added to the returned button object.
		analysis.button = Host.Button("Attack", analysis.gameObject, () => attack.SetupPanel());
		analysis.button.AddComponent<UISprite>();
		attack.combatAnalysis = analysis;
		attack.combatSummaryPanel = Make<CombatSummaryPanelManager>("Combat Summary", root);
		attack.combatSummaryPanel.defenderLabelPrefab = label;
		attack.combatSummaryPanel.originalTable = cardList.listTable;
		attack.combatSummaryPanel.gameObject.AddComponent<UIPanel>();
		attack.defenderHitAbsorbManager = Make<HitAbsorbManager>("HitAbsorbManager", combat);
		attack.defenderHitAbsorbManager.absorbIndicators = Enumerable.Range(1, 5).Select(i => Make<UISprite>("Absorb" + i, combat)).ToList();
		attack.airstrikeIndicatorManager = Make<AirstrikeIndicatorManager>("AirstrikeIndicatorManager", combat);
		attack.airstrikeIndicatorManager.airstrikeIndicators = Enumerable.Range(1, 4).Select(i => Make<UISprite>("Airstrike" + i, combat)).ToList();
		// Made inactive. Its confirm button is a child of it.
		CoordinatedAttackManager coordinated = Make<CoordinatedAttackManager>("CoordinatedAttackManager", root, false);
		coordinated.confirmButton = Host.Button("Coordinated Confirm", coordinated.gameObject, coordinated.ConfirmPressed);
		// The back button sits under the "Coordinated Type" object and returns to unit selection.
		Host.Button("Coordinated Back", attack.coordinatedCombatSetupType, attack.MoveBackToCoordinatedUnitSelection);
		EventSelection events = Make<EventSelection>("Event Selection", root, false);
		events.table = events.gameObject.AddComponent<UITable>();
		events.originalTable = cardList.listTable;
		events.eventCommitButton = Host.Button("Event Commit", events.gameObject, events.CommitToSelection);
		events.eventCancelButton = Host.Button("Event Cancel", events.gameObject, events.CancelEventSelection);
		events.bridgeChoice = Make<EventChoiceSelectionDisplay>("Bridge Choice", events.gameObject).gameObject;
		events.divisionSelectionPrefab = Prefab<EventDivisionSelectionDisplay>("DivisionChoice").gameObject;
		events.choiceSelectionPrefab = Prefab<EventChoiceSelectionDisplay>("Choice").gameObject;
		TerrainModifier terrain = Make<TerrainModifier>("TerrainModifier", root);
		analysis.terrainModifier = terrain;
		ggm.famousGeneralManager = Make<FamousGeneralManager>("FamousGeneralManager", root);
		ggm.fuelShortageManager = Make<FuelShortageManager>("FuelShortageManager", root);
		// The map-effect slots (shown while a general or a fuel shortage is in play), each with its tooltip.
		for (int i = 1; i <= 4; i++)
		{
			// Each manager gets four slots, numbered 1 to 4 and parented to the HUD. Each slot
			// starts hidden, with its own tooltip (see Slot).
			ggm.famousGeneralManager.famousGeneralVisuals.Add(Slot<FamousGeneralVisuals>("Famous General " + i, hud));
			ggm.fuelShortageManager.fuelShortageVisuals.Add(Slot<FuelShortageVisuals>("Fuel Shortage " + i, hud));
		}
		Make<Nuts_Formation>("Formation", root);
		Make<Nuts_GameModifiers>("GameModifiers", root);

		GameObject setup = Make("Setup Panel", root, false);
		GameSetupManager setupManager = Make<GameSetupManager>("GameSetupManager", root);
		setupManager.panel = setup;
		setupManager.table = setup.AddComponent<UITable>();
		setupManager.previousGrid = Make<UITable>("Setup Source", root); // where the chosen start units stay, outside the closed panel
		setupManager.hitContinueButton = Host.Button("Continue", setup, setupManager.NextColumn).GetComponent<UIButton>();
		GameObject reform = Make("Reform Panel", root, false);
		FirstTurnReform firstTurnReform = Make<FirstTurnReform>("FirstTurnReform", root);
		firstTurnReform.panel = reform;
		// First-turn reform is the only manager given the root itself.
		firstTurnReform.root = root;
		firstTurnReform.table = reform.AddComponent<UITable>();
		firstTurnReform.previousTable = cardList.listTable;
		ObjectivesPanelManager objectives = Make<ObjectivesPanelManager>("Objectives", root, false);
		objectives.gameObject.AddComponent<ObjectivesPress>();
		Nuts_ConfirmDialog confirm = Make<Nuts_ConfirmDialog>("Confirm Dialog", root, false);
		ResultScreenManager result = Make<ResultScreenManager>("Result Screen", root);
		foreach (string panel in new[] { "americanVictory", "americanDefeat", "germanVictory", "germanDefeat" })
		{
			// The reflection uses the panel string both as a field name and as the object's name.
			// For example, the americanVictory field gets an inactive child of the result screen,
			// and americanVictoryLabel gets a label inside that child.
			GameObject shown = Make(panel, result.gameObject, false);
			typeof(ResultScreenManager).GetField(panel).SetValue(result, shown);
			typeof(ResultScreenManager).GetField(panel + "Label").SetValue(result, Make<UILabel>(panel + "Label", shown));
		}
		PauseScreenManager pause = Make<PauseScreenManager>("Pause Screen", root, false);
		// The save panel is parented to the root, not to the pause screen, though only the pause
		// screen holds it.
		pause.savePanel = Make<SavePanel>("Save Panel", root, false);
		CohesionCheckManager cohesion = Make<CohesionCheckManager>("CohesionCheckManager", root);
		cohesion.cohesionCheckObject = Make("Cohesion Check", hud);
		// The cohesion button belongs to the grid manager but lives under the cohesion check
		// object. It is switched off as soon as it is made.
		ggm.cohesionCheckButton = Host.Button("Check Cohesion", cohesion.cohesionCheckObject, ggm.StartCohesionChecks);
		ggm.cohesionCheckButton.SetActive(false);
		WeatherManager weather = Make<WeatherManager>("WeatherManager", root);
		weather.weatherIndicator = Make<UISprite>("Weather", hud);
		// The tooltip sits on the weather sprite's own object. Its panel starts hidden under the
		// HUD.
		SideTooltip weatherTooltip = weather.weatherIndicator.gameObject.AddComponent<SideTooltip>();
		weatherTooltip.panel = Make("Weather Tooltip", hud, false);
		weatherTooltip.tooltipText = Make<UILabel>("Weather Tooltip Text", weatherTooltip.panel);
		weather.fogPrefab = Prefab<UISprite>("Fog").gameObject;
		// The grid manager gets the same indicator object as the weather manager.
		ggm.weatherIndicatorLocation = weather.weatherIndicator.gameObject;

		// The decks are dealt once the lists, board and panels have started.
		DeckManagers decks = Make<DeckManagers>("DeckManagers", root);
		decks.cardLoad = cardLoad;
		decks.gameGrid = ggm;
		decks.playerDeckGrid = playerDeck;
		decks.opponentDeckGrid = opponentDeck;
		// Hand puts Nuts_GridHand on the same object as a GridPosition, so each hand's
		// GridPosition is read back from there.
		decks.alliedHandGrid = alliedHand.GetComponent<GridPosition>();
		decks.axisHandGrid = axisHand.GetComponent<GridPosition>();
		decks.cardPrefab = unitCard;
		decks.eventCardPrefab = eventCard;
		decks.terrainPrefab = Prefab<UISprite>("Terrain").gameObject;
		// The card parent and the scene parent are the same "Cards" object.
		decks.sceneParent = Make("Cards", root);
		decks.parent = decks.sceneParent;
		decks.playerAnim = playerAnim;
		decks.enemyAnim = enemyAnim;
		decks.confirmPanel = confirm.gameObject;
		decks.objectivesPanelManager = objectives;
		decks.weatherManager = weather;
		// A back-reference, so the grid manager and the deck manager point at each other.
		ggm.deckManager = decks;

		GamePhaseManager gpm = Make<GamePhaseManager>("GamePhaseManager", root);
		gpm.nutsConfirm = confirm;
		gpm.alliedHand = alliedHand;
		gpm.axisHand = axisHand;
		gpm.weatherManager = weather;
		gpm.nextPhaseButton = Host.Button("Next", hud, gpm.CallMoveToNextPhase).GetComponent<UIButton>();
		// The highlight is a child of the Next button's object.
		gpm.nextPhaseHighlight = Make("Next Highlight", gpm.nextPhaseButton.gameObject);
		gpm.coordinatedAttackManager = coordinated;
		gpm.eventSelection = events;
		gpm.resultScreenManager = result;
		gpm.skorzenySelectionPanel = Make("Skorzeny Selection", root, false);
		gpm.capturedFuelSelectionTitle = Make("Captured Fuel Selection", root, false);
		GameHelp(root, hud, combat, pause); // the help reads the phase that the phase manager restores on a load
		// One AI instance is shared by the setup manager, the attack manager and the phase
		// manager.
		AI ai = Make<AI>("AI", root);
		ai.alliedHand = alliedHand;
		ai.axisHand = axisHand;
		ai.opponentAnimation = enemyAnim;
		ai.gameGridManager = ggm;
		ai.weatherManager = weather;
		setupManager.ai = ai;
		attack.ai = ai;
		gpm.ai = ai;

		// Unity's deserialisation: each component's lists and serializable objects exist, and its widgets are its own.
		foreach (GameObject made in gameObjects.ToList())
		{
			// Only components whose type lives in the same assembly as Card are passed to Own.
			// Other components on the same objects are left untouched.
			foreach (MonoBehaviour component in made.GetComponents<MonoBehaviour>())
			{
				if (component.GetType().Assembly == typeof(Card).Assembly)
				{
					Own(component);
				}
			}
		}

		// What the buttons are wired to.
		Host.Button("Yes", confirm.gameObject, confirm.Confirmed);
		// Confirmed and Denied are wired only after the ownership pass has filled the dialog's
		// empty fields.
		Host.Button("No", confirm.gameObject, confirm.Denied);
		foreach (GameObject panel in new[] { result.americanVictory, result.americanDefeat, result.germanVictory, result.germanDefeat })
		{
			// Every result panel gets a Main Menu button that calls the pause screen's OnHome.
			Host.Button("Main Menu", panel, pause.OnHome);
		}
		foreach (GameObject panel in new[] { objectives.gameObject, setup, reform, confirm.gameObject, cohesion.cohesionCheckObject, hits, blitz,
			result.americanVictory, result.americanDefeat, result.germanVictory, result.germanDefeat, pause.gameObject })
		{
			Host.Panel(panel);
		}
		Host.On("Units", cardList.ShowUnitHand);
		Host.On("Events", cardList.ShowEventHand);
		foreach (UIToggle mode in new[] { attack.fullAssaultToggle, attack.bombardBombardToggle, attack.coordinatedFullAssaultToggle, attack.coordinatedBombardToggle })
		{
			// A foreach variable is fresh on each pass, so each lambda keeps its own toggle.
			// Clicking always switches that toggle on, never off, and then lets the attack manager
			// update the attack type.
			Host.Button(mode.gameObject, () => { mode.Set(true); attack.UpdateAttackTypeToggle(mode); });
		}
		foreach (UIToggle armor in new[] { attack.armorCommitedToggle, attack.coordinatedArmorCommittedToggle })
		{
			// The armor toggles flip on each click instead of being forced on. The helper added
			// earlier then updates the toggle.
			Host.Button(armor.gameObject, () => { armor.Set(!armor.value); armor.GetComponent<UpdateArmorCommitedToggle>().UpdateToggle(); });
		}
		Host.On("Pause", pause.OnDisplay);
		Host.Button("Resume", pause.gameObject, pause.OnResume);
		Host.Button("Save", pause.gameObject, pause.OnSave);
		Host.Button("Home", pause.gameObject, pause.OnHome);
		Host.Button("Surrender", pause.gameObject, pause.OnSurrender);
		// Slots 1 to 4 each call their own method on the save panel.
		Host.Button("Save 1", pause.savePanel.gameObject, pause.savePanel.OnSaveOne);
		Host.Button("Save 2", pause.savePanel.gameObject, pause.savePanel.OnSaveTwo);
		Host.Button("Save 3", pause.savePanel.gameObject, pause.savePanel.OnSaveThree);
		Host.Button("Save 4", pause.savePanel.gameObject, pause.savePanel.OnSaveFour);
		Host.Button("Close Save", pause.savePanel.gameObject, pause.savePanel.HidePanel);
	}

	/// <summary>
	/// Every object goes through here, or through Prefab, so that the ownership pass can see it.
	/// Objects are active unless active is false.
	/// </summary>
	static GameObject Make(string name, GameObject parent = null, bool active = true)
	{
		GameObject go = Host.Make(name, parent, active);
		gameObjects.Add(go);
		return go;
	}

	static T Make<T>(string name, GameObject parent = null, bool active = true) where T : Component
	{
		return Make(name, parent, active).AddComponent<T>();
	}

	/// <summary>
	/// Prefabs are recorded in gameObjects just like scene objects, so their inspector fields are
	/// filled by Own as well.
	/// </summary>
	static T Prefab<T>(string name) where T : Component
	{
		GameObject go = Host.Prefab(name);
		gameObjects.Add(go);
		return go.AddComponent<T>();
	}

	// One board area, named by its column and run as the cards show them ("D0" is x 3, y 0), with the children its Start finds by name.
	static Nuts_GridPosition Area(GameObject map, int x, int y)
	{
		// The name is the column letter followed by the run. For example, x 2, y 4 gives "C4".
		GameObject go = Make(((char)('A' + x)).ToString() + y, map);
		go.AddComponent<UIWidget>();
		Nuts_GridPosition grid = go.AddComponent<Nuts_GridPosition>();
		grid.x = x;
		grid.y = y;
		grid.gridPosition = go.AddComponent<GridPosition>();
		// countLabel is the CounterLabel that AreaChildren makes after all the named sprites.
		grid.countLabel = AreaChildren(go, "BackgroundSprite", "CounterBackground", "AmericanMechSprite", "GermanMechSprite",
			"AmericanMixedMechSprite", "GermanMixedMechSprite", "LegSprite", "Top Left Tile", "Top Right Tile", "Bottom Left Tile",
			"Bottom Right Tile", "Top Left Tile Selection", "Top Right Tile Selection", "Bottom Left Tile Selection",
			"Bottom Right Tile Selection", "Forest", "River", "Ridge", "BridgeSprite", "Armored Engineer", "Town Icon", "City Icon",
			"Twin Icon");
		Make<UILabel>("Population Label", go);
		grid.supply = Make<SupplyState>("Supply", go);
		// First looks for the sprites AreaChildren has just made. First throws if no sprite has
		// that name, so "BridgeSprite" and "Armored Engineer" must stay in the list above.
		grid.bridgeSprite = go.GetComponentsInChildren<UISprite>().First(s => s.name == "BridgeSprite");
		grid.armoredEngineerSprite = go.GetComponentsInChildren<UISprite>().First(s => s.name == "Armored Engineer");
		return grid;
	}

	// The sprites an area finds by name, and its counter label.
	static UILabel AreaChildren(GameObject area, params string[] sprites)
	{
		// The sprites are made in the order given, and the counter label is made last and
		// returned.
		foreach (string sprite in sprites)
		{
			Make<UISprite>(sprite, area);
		}
		return Make<UILabel>("CounterLabel", area);
	}

	/// <summary>
	/// Only coordinates from 0 to 5 on both axes are valid. Outside that range, the area and field
	/// name go to Host.Leave and the link is null. Inside it, (4, 1) gives index 10, which is E1.
	/// </summary>
	static Nuts_GridPosition Neighbour(GameGridManager ggm, Nuts_GridPosition grid, int x, int y, string field)
	{
		if (x < 0 || x > 5 || y < 0 || y > 5)
		{
			Host.Leave(grid, field);
			return null;
		}
		return ggm.grids[y * 6 + x];
	}

	static GridPosition Deck(GameObject parent, string name)
	{
		GridPosition deck = Make<GridPosition>(name, parent);
		deck.gameObject.AddComponent<Nuts_GridDeck>().counter = Make<UILabel>(name + " Count", deck.gameObject);
		return deck;
	}

	static Nuts_GridHand Hand(GameObject parent, string name, bool allied)
	{
		GridPosition area = Make<GridPosition>(name, parent);
		// The hand's UITable is the grid of its own GridPosition.
		area.grid = area.gameObject.AddComponent<UITable>();
		Nuts_GridHand hand = area.gameObject.AddComponent<Nuts_GridHand>();
		hand.isAllied = allied;
		hand.playerHandUnitCountLabel = Make<UILabel>(name + " Units", area.gameObject);
		hand.playerHandEventCountLabel = Make<UILabel>(name + " Events", area.gameObject);
		return hand;
	}

	// A card prefab: the card with its modifiers and drag handling on one widget.
	static GameObject CardPrefab(string name)
	{
		// Card, sprite, collider, modifier, drag script and tween all sit on one object. The drag
		// script is pointed back at the card.
		Card card = Prefab<Card>(name);
		GameObject go = card.gameObject;
		go.AddComponent<UISprite>();
		go.AddComponent<BoxCollider>();
		card.cardModifier = go.AddComponent<Modifier_Attached>();
		card.dragScript = go.AddComponent<DragDropCard>();
		card.dragScript.card = card;
		// These two children are named after the fields they fill.
		card.hitsContainer = Make<UIPanel>("hitsContainer", go);
		card.eventListTable = Make<UITable>("eventListTable", go);
		card.ts = go.AddComponent<TweenScale>();
		return go;
	}

	static GameObject ShotPrefab(string name)
	{
		// The shot prefab is a widget with one child, "Particles", that carries the particle
		// scaler.
		GameObject go = Prefab<UIWidget>(name).gameObject;
		Make<LiveParticleScaler>("Particles", go);
		return go;
	}

	// A division badge: its background and one sprite per division number.
	static DivisionDisplay Division(string name, GameObject parent)
	{
		DivisionDisplay display = Make<DivisionDisplay>(name, parent);
		display.backgroundSprite = Make<UISprite>("Background", display.gameObject);
		// The sprites are named "Division 1" to "Division 30" and are stored in that order, so
		// list index i holds "Division i+1".
		display.divisionSprites = Enumerable.Range(1, 30).Select(i => Make<UISprite>("Division " + i, display.gameObject)).ToList();
		return display;
	}

	// A famous-general or fuel-shortage slot (hidden until used): its icon, division badge, tooltip and drop collider.
	static T Slot<T>(string name, GameObject parent) where T : Component
	{
		// The slot starts inactive. Its collider, tooltip and hidden tooltip panel are on or under
		// the slot's own object.
		T slot = Make<T>(name, parent, false);
		slot.gameObject.AddComponent<BoxCollider>();
		SideTooltip tooltip = slot.gameObject.AddComponent<SideTooltip>();
		tooltip.panel = Make(name + " Tooltip", slot.gameObject, false);
		tooltip.tooltipText = Make<UILabel>(name + " Tooltip Text", tooltip.panel);
		return slot;
	}

	static List<SmallPlacementIndicator> Indicators(GameObject parent, string name, int count)
	{
		// Each object is named name plus its number, starting at 1, and carries a BoxCollider and
		// the indicator. The list holds the indicators.
		return Enumerable.Range(1, count).Select(i => Make<BoxCollider>(name + i, parent).gameObject.AddComponent<SmallPlacementIndicator>()).ToList();
	}

	// What a prefab's or object's inspector fields hold: a widget field that the scene left empty is a child of its own
	// (not another object's of that name); a field of the game's own types is its own object's component of that type,
	// and a card or area field is state that starts empty.
	static void Own(MonoBehaviour component)
	{
		// GetFields does not return private fields declared in a base class, so those fields are
		// never filled here.
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			Type type = field.FieldType;
			// Unity's serialisation rule is followed. A field counts only if it is public or
			// marked SerializeField, and not marked NonSerialized. Its type must also derive from
			// UnityEngine.Object. Any field that already holds an object is skipped, which is why
			// the hand-made assignments in Game survive.
			if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.IsDefined(typeof(NonSerializedAttribute))
				|| !typeof(UnityEngine.Object).IsAssignableFrom(type) || (field.GetValue(component) as UnityEngine.Object) != null)
			{
				continue;
			}
			// && binds tighter than ||. So this branch takes any Card or Nuts_GridPosition field,
			// plus the cardState fields, but the cardState names count only on a Card.
			if (type == typeof(Card) || type == typeof(Nuts_GridPosition) || component is Card && cardState.Contains(field.Name))
			{
				// These fields are passed to Host.Leave and are not set here.
				Host.Leave(component, field.Name);
			}
			else if (type == typeof(DivisionDisplay))
			{
				// A DivisionDisplay field gets a full badge named after the field, made under the
				// component's object.
				field.SetValue(component, Division(field.Name, component.gameObject));
			}
			else if (type.Assembly == typeof(Card).Assembly)
			{
				// A field of one of the game's own types takes the same object's component of that
				// type. If there is none, the field stays null; no child is made for it.
				Component own = component.GetComponent(type);
				if (own != null)
				{
					field.SetValue(component, own);
				}
			}
			else if (type == typeof(GameObject))
			{
				// A GameObject field gets a new active child named after the field.
				field.SetValue(component, Make(field.Name, component.gameObject));
			}
			else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform))
			{
				// Any other component field gets a child named after the field, with a component
				// of exactly that type. Abstract types and Transform fields are skipped, so they
				// stay null.
				field.SetValue(component, Make(field.Name, component.gameObject).AddComponent(type));
			}
		}
	}
}
