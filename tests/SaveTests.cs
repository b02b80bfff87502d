// Settings, save slots, load and resume through the Menus and Game scenes that the start builds, and the save rules.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Phase = GamePhaseManager.GamePhase;

public class SaveTests : IDisposable
{
	readonly System.Random dice = UnityEngine.Random.Generator;

	// The statics a load or a settings change leaves behind are put back to their start values for the next test.
	public void Dispose()
	{
		UnityEngine.Random.Generator = dice;
		GameSetupData.loadFromSave = false;
		GameSetupData.soundOn = GameSetupData.musicOn = GameSetupData.endTurnOn = true;
		GameSetupData.animChoice = 1;
	}

	static GamePhaseManager Gpm { get { return UnityEngine.Object.FindObjectOfType<GamePhaseManager>(); } }
	static GameGridManager Board { get { return UnityEngine.Object.FindObjectOfType<GameGridManager>(); } }
	static DeckManagers Decks { get { return UnityEngine.Object.FindObjectOfType<DeckManagers>(); } }
	static MenuManager Menu { get { return UnityEngine.Object.FindObjectOfType<MenuManager>(); } }

	static void Act(string line)
	{
		Host.Act(line);
		Host.Settle(120);
	}

	static void NewGame()
	{
		UnityEngine.Random.Generator = new System.Random(3);
		Play.Scene("Game");
		Act("tap Objectives");
	}

	static void NextTo(Phase phase)
	{
		for (int i = 0; i < 10 && Gpm.phase != phase; i++)
		{
			Act("tap Next");
			if (GameObject.Find("Confirm Dialog") != null)
			{
				Act("tap Yes");
			}
		}
		Assert.Equal(phase, Gpm.phase);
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

	// Job 5: a game saved to slot 2 from the pause menu's save panel is loaded back by the menu's load button.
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
		Menu.LoadGame(2);
		Host.Settle(120);
		Host.Settle(120);
		Assert.Equal(before, Snapshot());
		Card loaded = Board.activeGrids.First(g => g.name == area).gridPosition.cards.OfType<Card>().Single(c => c.id == id);
		Assert.Equal(1, loaded.hits);
		Assert.True(loaded.movedThisTurn);
		Assert.True(loaded.attackedThisTurn);
		Assert.Empty(EngineHost.Exceptions);
	}
}
