// Settings, save slots, load and resume through the Menus and Game scenes that the start builds, and the save rules.

public class SaveTests : GameTest
{
	readonly float speed = AnimationSpeed.animMultiplier;

	// The statics a load or a settings change leaves behind are put back to their start values for the next test.
	public override void Dispose()
	{
		base.Dispose();
		GameSetupData.loadFromSave = false;
		GameSetupData.soundOn = GameSetupData.musicOn = GameSetupData.endTurnOn = true;
		GameSetupData.animChoice = 1;
		AnimationSpeed.animMultiplier = speed;
	}

	static MenuManager Menu { get { return UnityEngine.Object.FindObjectOfType<MenuManager>(); } }

	// An act and the frames after it (twice: a level load at the end of the frames needs one more for the new scene's Start).
	protected override void Act(string line)
	{
		base.Act(line);
		Host.Settle(120);
	}

	static string Ids(GridPosition area)
	{
		return string.Join(",", area.GetCardIDList().OrderBy(id => id));
	}

	// What a save must bring back: phase, day, decks, hands and the contents of every area (deck order is not kept).
	static string Snapshot()
	{
		var parts = new List<string> { Gpm.phase + " " + Gpm.days, Ids(Decks.playerDeckGrid), Ids(Decks.opponentDeckGrid),
			Ids(Decks.alliedHandGrid), Ids(Decks.axisHandGrid), Ids(Board.deadCards), Ids(Board.sixthGrid.gridPosition) };
		parts.AddRange(Board.activeGrids.Select(g => g.name + ":" + Ids(g.gridPosition)));
		return string.Join("\n", parts);
	}

	// A game saved to slot 2 from the pause menu's save panel is loaded back by the menu's load button, with its
	// phase's hint and phase help.
	[Fact]
	public void SavedGameLoadsBackFromTheMenu()
	{
		NewGame();
		NextTo(Phase.AMERICAN_MOVEMENT);
		Card card = Board.activeGrids.SelectMany(g => g.gridPosition.cards.OfType<Card>()).First(c => c.isUnit && c.isAllied && c.allowed);
		Nuts_GridPosition from = card.GetNutsGrid();
		Nuts_GridPosition to = new[] { from.gridAbove, from.gridLeft, from.gridRight, from.gridBelow }
			.First(g => Nuts_GridPosition.GridIsValid(g) && !g.IsBlocked(card) && !g.gridPosition.cards.OfType<Card>().Any(c => !c.isAllied));
		Act("tap " + from.name);
		Act("drag " + card.name + " to " + to.name);
		Act("tap Yes");
		card.AddHit(false, false);
		card.attackedThisTurn = true;
		string before = Snapshot(), area = to.name, id = card.id;

		Act("tap Pause");
		Act("tap Save");
		SavePanel panel = UnityEngine.Object.FindObjectOfType<SavePanel>();
		Assert.Equal("Empty Save Slot 2", panel.save2.text);
		Act("tap Save 2");
		Assert.False(panel.gameObject.activeSelf);
		Act("tap Save");
		Assert.StartsWith("Save 2 : ", panel.save2.text);
		Assert.EndsWith("North - Allied - 15 days left[-]", panel.save2.text);
		Assert.Equal("Empty Save Slot 3", panel.save3.text);

		Host.Load("Menus");
		Host.Settle();
		Act("tap Load Game");
		Act("tap Slot 2");
		Assert.Equal(3, Application.loadedLevel);
		Assert.Equal(before, Snapshot());
		Card loaded = Board.activeGrids.First(g => g.name == area).gridPosition.cards.OfType<Card>().Single(c => c.id == id);
		Assert.Equal(1, loaded.hits);
		Assert.True(loaded.movedThisTurn);
		Assert.True(loaded.attackedThisTurn);
		Assert.Equal("Select a grid to view units. Drag from list onto board to move.", GameObject.Find("Instruction").GetComponent<UILabel>().text);
		Act("press Phase Help");
		Assert.StartsWith("Select any square", GameObject.Find("Phase Help Text").GetComponent<UILabel>().text);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Settings chosen on the settings panel are read again by the next run's GameSetupData, and its toggles show them.
	[Fact]
	public void SettingsAreKeptForTheNextRun()
	{
		Play.Scene("Menus");
		Act("tap Settings");
		Act("tap Sound");
		Act("tap Fast");
		Act("tap End Turn Confirm");

		Dispose();
		EngineHost.Reset();
		Host.Load("Menus");
		Host.Settle();
		Assert.False(GameSetupData.soundOn);
		Assert.False(GameSetupData.endTurnOn);
		Assert.Equal(2, GameSetupData.animChoice);
		Assert.Equal(0.7f, AnimationSpeed.animMultiplier);
		Act("tap Settings");
		SettingsPanel panel = UnityEngine.Object.FindObjectOfType<SettingsPanel>();
		Assert.False(panel.soundToggle.value);
		Assert.True(panel.musicToggle.value);
		Assert.False(panel.endTurnToggle.value);
		Assert.Equal(new[] { false, false, true }, new[] { panel.slowToggle, panel.mediumToggle, panel.fastToggle }.Select(t => t.value));
	}

	// Home in the pause menu keeps the game in the resume slot and opens the menu, whose Resume brings it back.
	[Fact]
	public void HomeKeepsTheGameForResume()
	{
		NewGame();
		NextTo(Phase.AMERICAN_DRAW_AND_REINFORCEMENT);
		string before = Snapshot();
		Act("tap Pause");
		Act("tap Home");
		Assert.Equal(2, Application.loadedLevel);
		Assert.NotNull(Menu);
		Act("tap Resume");
		Assert.Equal(before, Snapshot());
		Act("tap Objectives");
		NextTo(Phase.AMERICAN_MOVEMENT);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Resume and a load slot with no save behind them leave the menu open (the game scene would read no save).
	[Fact]
	public void EmptySlotsLoadNothing()
	{
		Play.Scene("Menus");
		Act("tap Resume");
		Act("tap Load Game");
		Act("tap Slot 1");
		Assert.Equal(2, Application.loadedLevel);
		Assert.False(GameSetupData.loadFromSave);
		Assert.Equal(5, Menu.currentPanel);
	}

	// Units in the dead cards and the sixth position keep their saved state (hits, in the sixth, the area they
	// entered at, which a first-day reform reads).
	[Fact]
	public void DeadAndSixthUnitsKeepTheirState()
	{
		NewGame();
		Card dead = Board.activeGrids.SelectMany(g => g.gridPosition.cards.OfType<Card>()).First(c => c.isUnit && c.isAllied && c.data.isInfantry);
		Card mech = Board.activeGrids.SelectMany(g => g.gridPosition.cards.OfType<Card>()).First(c => c.isUnit && !c.isAllied && c.data.mechanized);
		string deadId = dead.id, mechId = mech.id, entry = dead.initialEntryPoint.name;
		dead.AddHit(false, false);
		Board.deadCards.AddCardToArea(dead);
		Board.PlaceCardInSixth(mech);
		GameSaveLoad saveLoad = UnityEngine.Object.FindObjectOfType<GameSaveLoad>();
		saveLoad.OnSave(1);
		saveLoad.OnLoad(1);
		GameSetupData.loadFromSave = true;
		Host.Load("Game");
		Host.Settle();
		dead = Board.deadCards.cards.OfType<Card>().Single(c => c.id == deadId);
		Assert.Equal(1, dead.hits);
		Assert.Equal(entry, dead.initialEntryPoint.name);
		Assert.True(Board.sixthGrid.gridPosition.cards.OfType<Card>().Single(c => c.id == mechId).inSixth);
	}
}
