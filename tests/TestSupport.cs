// The engine stand-in's state is static, as Unity's is: tests run one at a time, each from a fresh engine and save folder.
// The usings below marked global hold for every test file.
global using System.Collections.Generic;
global using System.Linq;
global using UnityEngine;
global using Xunit;
global using Phase = GamePhaseManager.GamePhase;
using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	// Loads a scene through the start's own scene loader (tests begin behind the licence screen) and runs its first frames.
	public static void Scene(string name)
	{
		EngineHost.Reset();
		string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Host.Setup(folder);
		Host.Load(name);
		Host.Settle();
	}
}

// What the test classes of the scenes share: the engine's die (and the Allied AI choice) put back after each test, the
// Game scene's managers, the user's acts, the phase changes and a new game.
public abstract class GameTest : IDisposable
{
	// A die that shows the given faces, then always the last one (Random.Range(1, 7) is the game's d6); other draws give
	// their lowest value.
	protected class Dice : System.Random
	{
		readonly Queue<int> faces;
		int face;
		public Dice(params int[] faces) { this.faces = new Queue<int>(faces); face = faces.Last(); }
		public override int Next(int min, int max) { return max != 7 ? min : faces.Count > 0 ? faces.Dequeue() : face; }
	}

	readonly System.Random dice = UnityEngine.Random.Generator;

	public virtual void Dispose()
	{
		UnityEngine.Random.Generator = dice;
		GameSetupData.setupAlliedAI = false;
	}

	protected static GamePhaseManager Gpm => UnityEngine.Object.FindObjectOfType<GamePhaseManager>();
	protected static GameGridManager Board => UnityEngine.Object.FindObjectOfType<GameGridManager>();
	protected static DeckManagers Decks => UnityEngine.Object.FindObjectOfType<DeckManagers>();
	protected static WeatherManager Weather => UnityEngine.Object.FindObjectOfType<WeatherManager>();
	protected static AttackSetupManager Asm => UnityEngine.Object.FindObjectOfType<AttackSetupManager>();

	// An act and the frames after it.
	protected virtual void Act(string line)
	{
		Host.Act(line);
		Host.Settle(120);
	}

	// Next, confirming the "remaining actions" prompt when it comes.
	protected virtual void Next()
	{
		Act("tap Next");
		if (GameObject.Find("Confirm Dialog") != null)
		{
			Act("tap Yes");
		}
	}

	protected void NextTo(Phase phase, int most = 10)
	{
		for (int i = 0; i < most && Gpm.phase != phase; i++)
		{
			Next();
		}
		Assert.Equal(phase, Gpm.phase);
	}

	// A new game on a seeded die, its objectives panel closed (which sets up and deals).
	protected void NewGame(int seed = 3)
	{
		UnityEngine.Random.Generator = new System.Random(seed);
		Play.Scene("Game");
		Act("tap Objectives");
	}

	// The human German's start units: in each column the first five offered (artillery first), then Continue.
	protected void PickStartUnits()
	{
		GameSetupManager setup = UnityEngine.Object.FindObjectOfType<GameSetupManager>();
		while (setup.panel.activeSelf)
		{
			setup.validCards.OfType<Card>().OrderBy(c => !c.data.isArtilleryUnit).Take(5).ToList().ForEach(c => Act("tap " + c.name));
			Act("tap Continue");
		}
	}

	protected static Nuts_GridPosition Area(string name)
	{
		return Board.grids.First(g => g.name == name);
	}

	protected static List<Card> Units(Nuts_GridPosition grid, bool allied)
	{
		return grid.gridPosition.cards.OfType<Card>().Where(c => c.isUnit && c.data.isAllied == allied).ToList();
	}

	protected static List<Card> Units(string area, bool allied)
	{
		return Units(Area(area), allied);
	}

	// The side's units on the board.
	protected static List<Card> Units(bool allied)
	{
		return Board.activeGrids.SelectMany(g => Units(g, allied)).ToList();
	}
}
