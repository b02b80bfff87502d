// The AI opponent (job 16) in the Game scene as the start builds it, on a seeded die, with the AI on either side; then
// the decisions it rests on (reference ai.md, section 6), on the scene's board cleared of units.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Phase = GamePhaseManager.GamePhase;

public class AITests : IDisposable
{
	readonly System.Random dice = UnityEngine.Random.Generator;

	public void Dispose()
	{
		UnityEngine.Random.Generator = dice;
		GameSetupData.setupAlliedAI = false;
	}

	static GamePhaseManager Gpm { get { return UnityEngine.Object.FindObjectOfType<GamePhaseManager>(); } }
	static GameGridManager Board { get { return UnityEngine.Object.FindObjectOfType<GameGridManager>(); } }
	static DeckManagers Decks { get { return UnityEngine.Object.FindObjectOfType<DeckManagers>(); } }
	static AttackSetupManager Combat { get { return UnityEngine.Object.FindObjectOfType<AttackSetupManager>(); } }

	static void Act(string line)
	{
		Host.Act(line);
		Host.Settle(300);
	}

	static List<Card> Units(bool allied)
	{
		return Board.activeGrids.SelectMany(g => g.gridPosition.cards.OfType<Card>()).Where(c => c.isUnit && c.data.isAllied == allied).ToList();
	}

	static Nuts_GridPosition Area(string name)
	{
		return Board.grids.First(g => g.name == name);
	}

	// The human's side of a phase change: Next (confirming its prompt), the steps of a combat the AI opened (commit,
	// hits done), and the cohesion checks that hold Next back.
	static void Next()
	{
		Act("tap Next");
		if (GameObject.Find("Confirm Dialog") != null)
		{
			Act("tap Yes");
		}
		for (int i = 0; i < 20 && Combat.combatSetup.activeSelf && Combat.currentType != AttackSetupManager.Type.Complete; i++)
		{
			Act(Combat.commitButton.gameObject.activeSelf ? "tap Commit" : "tap Hits Done");
		}
		if (!Gpm.nextPhaseButton.isEnabled && GameObject.Find("Check Cohesion") != null)
		{
			Act("tap Check Cohesion");
		}
		Assert.True(Gpm.nextPhaseButton.isEnabled, Gpm.phase + " kept the game");
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 16, AI as Allied: the human picks the German start units and sends one artillery unit forward alone; the AI
	// reinforces, moves up, attacks the lone unit when it stands next to it, and each of its phases hands the game back.
	// AI as Axis: it picks the German start units, reinforces, moves and hands back at its turn's end.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AIPlaysItsPhasesAndHandsBack(bool aiAllied)
	{
		UnityEngine.Random.Generator = new System.Random(3);
		GameSetupData.setupAlliedAI = aiAllied;
		Play.Scene("Game");
		Act("tap Objectives");
		GameSetupManager setup = UnityEngine.Object.FindObjectOfType<GameSetupManager>();
		while (setup.panel.activeSelf)
		{
			List<Card> offered = setup.validCards.OfType<Card>().OrderBy(c => !c.data.isArtilleryUnit).Take(5).ToList();
			offered.ForEach(c => Act("tap " + c.name));
			Act("tap Continue");
		}
		Assert.Equal(new[] { 5, 5, 5 }, new[] { "D0", "E0", "F0" }.Select(a => Area(a).GetFriendlyUnitCount(false)));
		int allied = Units(true).Count, axis = Units(false).Count;
		if (!aiAllied)
		{
			Next();
			Assert.Equal(Phase.GERMAN_DRAW_AND_REINFORCEMENT, Gpm.phase);
			Assert.True(Units(false).Count > axis);
			Next();
			Assert.Contains(Units(false), c => c.movedThisTurn);
			Next();
			Next();
			Assert.Equal(Phase.AMERICAN_DRAW_AND_REINFORCEMENT, Gpm.phase);
			return;
		}
		Card bait = Units(false).First(c => c.data.isArtilleryUnit && c.GetNutsGrid().name == "F0");
		for (int day = 15; day >= 14; day--)
		{
			while (Gpm.phase != Phase.GERMAN_MOVEMENT)
			{
				Next();
			}
			Act("tap " + bait.GetNutsGrid().name);
			Act("drag " + bait.name + " to " + bait.gridsCanMove.OrderByDescending(g => g.y).ThenBy(g => Math.Abs(g.x - 4)).First().name);
			Act("tap Yes");
			Next();
			Next();
			Assert.True(Units(true).Count > allied);
			Next();
			Assert.Contains(Units(true), c => c.movedThisTurn);
			Next();
		}
		Assert.True(bait.hits > 0);
		Card hit = Units(true).Single(c => c.hits > 0);
		while (Gpm.phase != Phase.AMERICAN_DRAW_AND_REINFORCEMENT)
		{
			Next();
		}
		Assert.Same(Board.deadCards, bait.GetGridPos());
		Assert.Same(Board.deadCards, hit.GetGridPos());
	}
}
