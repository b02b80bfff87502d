// The scenes "Intro" (level 1), "Menus" (level 2) and "MoreGames", and the help that "Game" holds, as their scene files would
// hold them. No game logic.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	// Level 1: the intro movie on the desktop player, the handheld player object, and the skip button (pressed, as NGUI
	// sends it: "tap Skip").
	public static void Intro()
	{
		GameObject root = Host.Make("UI Root");
		BelsaNexStartMovie movie = Host.Make<BelsaNexStartMovie>("Intro", root);
		movie.DesktopVideoPlayerObject = Host.Make("Desktop Video Player", root);
		DesktopVideoPlayer desktop = movie.DesktopVideoPlayerObject.AddComponent<DesktopVideoPlayer>();
		movie.HandheldVideoPlayerObject = Host.Make("Handheld Video Player", root, false);
		movie.HandheldVideoPlayerObject.AddComponent<HandheldVideoPlayer>().handheldVideoString = new[] { "Intro.mp4" };
		Host.Make<CancelOnPress>("Skip", root).desktopVideoPlayer = desktop;
	}

	// The tutorial's movies in TutorialPanel.TutorialVideos order, and the buttons that play them one by one.
	static readonly string[] tutorialVideos = { "BigCard", "SideCard", "PhaseIndicator", "UnitPlacement", "MechMovement",
		"TerrainExplanation", "ChangeTerrain", "CombatInitiating", "CombatCommitting", "CombatBombardment", "CombatArmor",
		"CombatHitAssign", "Supply", "CohesionCheck", "Encirclement" };

	// Level 2: the main menu's nine panels (MenuManager's order), the music, the settings and the save loader.
	public static void Menus()
	{
		GameObject root = Host.Make("UI Root");
		Host.Make<ES2Init>("ES2Init", root);
		Host.Make<GameSaveLoad>("GameSaveLoad", root);
		Host.Make<GameSetupData>("GameSetupData");
		GameObject music = Host.Make("Music");
		music.AddComponent<AudioSource>().clip = new AudioClip { name = "Menu Music", length = 120f };
		music.AddComponent<MusicManager>();
		MenuManager menu = Host.Make<MenuManager>("MenuManager", root);
		Host.Leave(menu, "currentSelectedPanel");
		menu.panels = new[] { "Main Menu", "Map Choice", "Side Choice", "Credits", "Settings", "Load", "Help", "Loading", "Rules" }
			.Select((name, i) => Host.Panel(Host.Make(name, root, i == 0))).ToList();
		GameObject[] panel = menu.panels.ToArray();

		Host.Button("New Game", panel[0], menu.OpenMapChoice);
		Host.Button("Load Game", panel[0], menu.OpenLoadPanel);
		Host.Button("Resume", panel[0], menu.LoadResume);
		Host.Button("Settings", panel[0], () => menu.OpenSettingsPanel(4));
		Host.Button("Help", panel[0], menu.OpenHelpPanel);
		Host.Button("Credits", panel[0], menu.OpenCreditsPanel);
		Host.Button("More Games", panel[0], menu.OpenMoreGames);
		Host.Button("Quit", panel[0], menu.QuitGame);

		MapSelectionManager map = panel[1].AddComponent<MapSelectionManager>();
		map.northSprite = Host.Button("North", panel[1], map.NorthSelected).AddComponent<UISprite>();
		map.southSprite = Host.Button("South", panel[1], map.SouthSelected).AddComponent<UISprite>();
		map.fullSprite = Host.Button("Full", panel[1], map.FullSelected).AddComponent<UISprite>();
		Host.Button("Next", panel[1], menu.OpenSideChoice);
		Host.Button("Back", panel[1], menu.OpenMainMenu);

		// The side choice: two cards that select each other's partner, their tooltips and the start buttons.
		panel[2].AddComponent<SideSelectionScreen>();
		PlayingAsManager playingAs = panel[2].AddComponent<PlayingAsManager>();
		SideChoiceCard allied = SideCard(panel[2], "Allied", "The U.S.A. holds the Ardennes front against the German offensive.");
		SideChoiceCard axis = SideCard(panel[2], "Axis", "Germany attacks through the Ardennes towards the Meuse.");
		allied.isAllied = allied.isSelected = true;
		allied.otherSideChoice = axis;
		axis.otherSideChoice = allied;
		playingAs.startOnly = Host.Button("Start", panel[2], menu.StartGame);
		playingAs.startChoices = Host.Make("Start Choices", panel[2]);
		Host.Button("Start Game", playingAs.startChoices, menu.StartGame);
		Host.Button("Randomised Start", playingAs.startChoices, menu.StartGameRandomised);
		Host.Button("Back", panel[2], menu.OpenMapChoice);

		Host.Button("Back", panel[3], menu.OpenMainMenu);

		Settings(panel[4]);
		Host.Button("Back", panel[4], menu.OpenMainMenu);

		for (int slot = 1; slot <= 4; slot++)
		{
			int fileNumber = slot;
			Host.Button("Slot " + slot, panel[5], () => menu.LoadGame(fileNumber));
		}
		Host.Button("Back", panel[5], menu.OpenMainMenu);

		Help(panel[6], root);
		Host.Button("Rules", panel[6], menu.OpenHelpRulesPanel);
		Host.Button("Back", panel[6], menu.OpenMainMenu);

		Host.Make<UILabel>("Loading Label", panel[7]).text = "Loading...";

		Rules(panel[8]);
		Host.Button("Back", panel[8], menu.OpenHelpPanel);
	}

	// The help panel: the tutorial's video buttons (its player outside the panel, under root) and the help pages.
	static TutorialPanel Help(GameObject panel, GameObject root)
	{
		TutorialPanel tutorial = panel.AddComponent<TutorialPanel>();
		tutorial.handheldVideoString = tutorialVideos.Select(v => v + ".mp4").ToArray();
		tutorial.handheldVideoPlayer = Host.Make<HandheldVideoPlayer>("Video Player", root, false);
		tutorial.table = Host.Make<UITable>("Videos", panel);
		tutorial.thingToCopy = tutorial.table.gameObject.AddComponent<UIWidget>();
		tutorial.thingToCopy.height = 40;
		Action[] plays = { tutorial.PlayBigCard, tutorial.PlaySideCard, tutorial.PlayPhaseIndicator, tutorial.PlayUnitPlacement,
			tutorial.PlayMechMovement, tutorial.PlayTerrainExplanation, tutorial.PlayChangeTerrain, tutorial.PlayInitiating,
			tutorial.PlayCombatCommittingUncommitting, tutorial.PlayCombatBombardment, tutorial.PlayCombatArmor, tutorial.PlayHitAssign,
			tutorial.PlaySupply, tutorial.PlayCohesionCheck, tutorial.PlayEncirclement };
		tutorial.optionsWidgets = Enumerable.Range(0, plays.Length)
			.Select(i => Host.Button(tutorialVideos[i] + " Video", tutorial.table.gameObject, plays[i]).AddComponent<UIWidget>()).ToList();
		HelpScreenManager pages = Host.Make<HelpScreenManager>("Help Pages", panel);
		pages.sprites = Enumerable.Range(1, 5).Select(i => new Sprite { name = "Help Page " + i }).ToList();
		pages.sprite = Host.Make<UI2DSprite>("Page", pages.gameObject);
		pages.sprite.sprite2D = pages.sprites[0];
		pages.leftButton = Host.Button("Left", pages.gameObject, pages.OnLeft);
		pages.leftButton.SetActive(false);
		pages.rightButton = Host.Button("Right", pages.gameObject, pages.OnRight);
		return tutorial;
	}

	// The rules: one label per section in a table, sized from the page widget.
	static void Rules(GameObject panel)
	{
		UIWidget page = Host.Make<UIWidget>("Rules Page", panel);
		page.width = 600;
		UITable rules = Host.Make<UITable>("Rules Table", page.gameObject);
		for (int section = 1; section <= 15; section++)
		{
			RulesText text = Host.Make<RulesText>("Section " + section, rules.gameObject);
			text.section = section;
			text.label = text.gameObject.AddComponent<UILabel>();
			text.table = rules;
			text.widget = page;
		}
	}

	// Settings: NGUI's toggles call the panel's handlers with their new value; the speeds are one toggle group.
	static SettingsPanel Settings(GameObject panel)
	{
		SettingsPanel settings = panel.AddComponent<SettingsPanel>();
		settings.soundToggle = Toggle(panel, "Sound", () => settings.SetSound(settings.soundToggle.value));
		settings.musicToggle = Toggle(panel, "Music", () => settings.SetMusic(settings.musicToggle.value));
		settings.endTurnToggle = Toggle(panel, "End Turn Confirm", () => settings.SetEndConfirm(settings.endTurnToggle.value));
		List<UIToggle> speeds = new List<UIToggle>();
		settings.slowToggle = Toggle(panel, "Slow", settings.SetAnimSpeedSlow, speeds);
		settings.mediumToggle = Toggle(panel, "Normal", settings.SetAnimSpeedNormal, speeds);
		settings.fastToggle = Toggle(panel, "Fast", settings.SetAnimSpeedFast, speeds);
		return settings;
	}

	// The help that the Game scene holds (its builder calls this): the phase hint, the held phase and combat tooltips, and
	// the pause screen's help (videos and pages), rules text and settings, each closed by its own button.
	static void GameHelp(GameObject root, GameObject hud, GameObject combat, PauseScreenManager pause)
	{
		Make<Instructions>("Instructions", hud).label = Make<UILabel>("Instruction", hud);
		ToggleTooltip phaseHelp = Make<ToggleTooltip>("Phase Help", hud);
		phaseHelp.tooltip = Make("Phase Help Tooltip", phaseHelp.gameObject, false);
		phaseHelp.tooltipLabel = Make<UILabel>("Phase Help Text", phaseHelp.tooltip);
		CombatToolTip combatHelp = Make<CombatToolTip>("Combat Help", combat);
		combatHelp.tooltip = Make("Combat Help Tooltip", combatHelp.gameObject, false);
		combatHelp.tooltipLabel = Make<UILabel>("Combat Help Text", combatHelp.tooltip);

		TutorialPanel help = Help(Host.Panel(Host.Make("Help", root, false)), root);
		Host.Button("Close", help.gameObject, help.OnHide);
		Host.Button("Rules", help.gameObject, pause.OnHelpText);
		pause.helpPanel = help;
		pause.helpTextPanel = Host.Panel(Host.Make("Rules", root, false));
		Rules(pause.helpTextPanel);
		Host.Button("Close", pause.helpTextPanel, () => pause.helpTextPanel.SetActive(false));
		SettingsPanel settings = Settings(Host.Panel(Host.Make("Settings", root, false)));
		Host.Button("Close", settings.gameObject, settings.HidePanel);
		pause.settingsPanel = settings.gameObject;
		Host.Button("Help", pause.gameObject, pause.OnHelp);
		Host.Button("Settings", pause.gameObject, pause.OnSettings);
	}

	// A side card (pressed as NGUI sends it: "tap Axis") with its button, highlight and a held tooltip ("press Axis Info").
	static SideChoiceCard SideCard(GameObject parent, string side, string tooltip)
	{
		SideChoiceCard card = Host.Make<SideChoiceCard>(side, parent);
		card.cardSprite = card.gameObject.AddComponent<UISprite>();
		card.buttonSprite = Host.Make<UISprite>(side + " Button", card.gameObject);
		card.buttonLabel = Host.Make<UILabel>(side + " Button Label", card.buttonSprite.gameObject);
		card.buttonLabel.text = side;
		card.highlightSprite = Host.Make<UISprite>(side + " Highlight", card.gameObject);
		SideTooltip info = Host.Make<SideTooltip>(side + " Info", card.gameObject);
		info.panel = Host.Make(side + " Tooltip", info.gameObject, false);
		info.tooltipText = Host.Make<UILabel>(side + " Tooltip Text", info.panel);
		info.tooltipText.text = tooltip;
		return card;
	}

	// A toggle: a tap flips it (or, in a group, turns it on and the group's others off) and calls its handler.
	static UIToggle Toggle(GameObject parent, string name, Action handler, List<UIToggle> group = null)
	{
		UIToggle toggle = null;
		toggle = Host.Button(name, parent, () =>
		{
			group?.ForEach(t => t.value = false);
			toggle.value = group != null || !toggle.value;
			handler();
		}).AddComponent<UIToggle>();
		group?.Add(toggle);
		return toggle;
	}

	// The "MoreGames" scene: the more-games page in a web view, its show/hide toggle, the connection problem panel and
	// the way back. A link followed in the shown page ("type URL") is loaded by the web view.
	public static void MoreGames()
	{
		GameObject root = Host.Make("UI Root");
		MoreGamesController moreGames = Host.Make<MoreGamesController>("Toggle Page", root);
		moreGames.SKU = "0";
		moreGames.connectionProb = Host.Make("Connection Problem", root, false);
		Host.Make<UILabel>("Connection Problem Label", moreGames.connectionProb).text = "No internet connection.";
		Host.Button("Back", root, moreGames.OnBack);
		Host.On("type", link =>
		{
			UniWebView view = UnityEngine.Object.FindObjectOfType<UniWebView>();
			if (view.isVisible)
			{
				view.url = link;
				view.Load();
			}
		});
	}
}
