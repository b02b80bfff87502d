// The AI opponent in the Game scene as the start builds it, on a seeded die, with the AI on either side; then
// the decisions it rests on (reference ai.md, section 6), on the scene's board cleared of units.
using System;
using System.Reflection;

public class AITests : GameTest
{
	// An act and the frames after it (the AI's turns take longer).
	protected override void Act(string line)
	{
		Host.Act(line);
		Host.Settle(300);
	}

	// The human's side of a phase change: Next (confirming its prompt), the steps of a combat the AI opened (commit,
	// hits done), and the cohesion checks that hold Next back.
	protected override void Next()
	{
		base.Next();
		for (int i = 0; i < 20 && Asm.combatSetup.activeSelf && Asm.currentType != AttackSetupManager.Type.Complete; i++)
		{
			Act(Asm.commitButton.gameObject.activeSelf ? "tap Commit" : "tap Hits Done");
		}
		if (!Gpm.nextPhaseButton.isEnabled && GameObject.Find("Check Cohesion") != null)
		{
			Act("tap Check Cohesion");
		}
		Assert.True(Gpm.nextPhaseButton.isEnabled, Gpm.phase + " kept the game");
		Assert.Empty(EngineHost.Exceptions);
	}

	// AI as Allied: the human picks the German start units and sends one artillery unit forward alone; the AI
	// reinforces, moves up, attacks the lone unit when it stands next to it, its hit unit is checked in its cohesion
	// phase (on a die that fails), and each of its phases hands the game back.
	// AI as Axis: it picks the German start units, reinforces, moves and hands back at its turn's end.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AIPlaysItsPhasesAndHandsBack(bool aiAllied)
	{
		GameSetupData.setupAlliedAI = aiAllied;
		NewGame(2);
		PickStartUnits();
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
		for (int day = 0; day < 2; day++)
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
		Card hit = Units(true).First(c => c.hits > 0);
		UnityEngine.Random.Generator = new Dice(6);
		while (Gpm.phase != Phase.AMERICAN_DRAW_AND_REINFORCEMENT)
		{
			Next();
		}
		Assert.Same(Board.deadCards, bait.GetGridPos());
		Assert.Same(Board.deadCards, hit.GetGridPos());
	}

	// The scene's board (north map, columns D-F) without units, for the decisions below.
	static void EmptyBoard()
	{
		Play.Scene("Game");
		foreach (Nuts_GridPosition grid in Board.grids)
		{
			grid.gridPosition.cards.OfType<Card>().ToList().ForEach(c => grid.gridPosition.RemoveCardFromArea(c));
		}
	}

	static int made;

	static List<Card> Place(string area, int count, bool allied, bool mech = true, int division = 8)
	{
		return Enumerable.Range(0, count).Select(i =>
		{
			Card card = Decks.CreateCard(new CardData { id = "T" + made++, name = "Unit", isAllied = allied, mechanized = mech, division = division, infantry = 1, armor = 1, artillery = 1, cohesion = 3 }, Decks.sceneParent);
			Board.PlaceCard(card, Area(area), false);
			return card;
		}).ToList();
	}

	static Card EventCard(string name)
	{
		return Decks.CreateCard(new EventCardData { id = "TE" + made++, name = name }, Decks.sceneParent);
	}

	static T Decide<T>(string method, params object[] args)
	{
		return (T)typeof(AI).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(UnityEngine.Object.FindObjectOfType<AI>(), args);
	}

	// Bridge Demolition: the highest intact bridge with German mech units right above it (an edge column only on run 5,
	// never above run 2), more mech units on a tie. Traffic Jams: an area of at least 3 German units with a free area
	// below it and no jam yet, most units plus run.
	[Fact]
	public void BridgeDemolitionAndTrafficJamsPickTheirArea()
	{
		EmptyBoard();
		Place("D2", 2, false);
		Place("E3", 1, false);
		Place("F3", 3, false);
		Place("E0", 2, false);
		List<Nuts_GridPosition> bridges = new[] { "D3", "E4", "F4", "E1" }.Select(Area).ToList();
		Assert.Equal("E4", Decide<Nuts_GridPosition>("EvaluateBridgeDemolitionChoices", bridges).name);
		Area("E4").bridgeIsDestroyed = true;
		Assert.Equal("D3", Decide<Nuts_GridPosition>("EvaluateBridgeDemolitionChoices", bridges).name);
		Place("E2", 3, false);
		bridges.Add(Area("E3"));
		Assert.Equal("E3", Decide<Nuts_GridPosition>("EvaluateBridgeDemolitionChoices", bridges).name);
		Place("F4", 1, false);
		bridges.Add(Area("F5"));
		Assert.Equal("F5", Decide<Nuts_GridPosition>("EvaluateBridgeDemolitionChoices", bridges).name);
		Assert.Null(Decide<Nuts_GridPosition>("EvaluateBridgeDemolitionChoices", new List<Nuts_GridPosition>()));

		EmptyBoard();
		Place("D2", 3, false);
		Place("E4", 3, false);
		Place("F4", 4, false);
		Place("F5", 1, true);
		Place("D4", 2, false);
		Card jams = EventCard("Traffic Jams!");
		jams.validGridPos = new[] { "D2", "E4", "F4", "D4" }.Select(Area).ToList();
		Assert.Equal("E4", Decide<Nuts_GridPosition>("EvaluateTrafficJamsChoices", jams).name);
		Area("E4").trafficJamIndicators.Add(new GameObject("Jam"));
		Assert.Equal("D2", Decide<Nuts_GridPosition>("EvaluateTrafficJamsChoices", jams).name);
	}

	// Looting and Fuel Shortage name the German mech division with the fewest Allied units between it and the far edge
	// (division 0 and leg units left out); Fuel Shortage passes over a division that already has one. Suspicious MP takes
	// the played Allied general (kept in the global grid) whose division has the most units.
	[Fact]
	public void EventsPickTheirDivision()
	{
		EmptyBoard();
		Card eventCard = EventCard("Looting");
		eventCard.validCards = Place("D1", 1, false, true, 8).Concat(Place("E2", 1, false, true, 9)).Concat(Place("F1", 1, false, false, 10))
			.Concat(Place("F2", 1, false, true, 0)).Cast<object>().ToList();
		Place("D3", 1, true);
		Assert.Equal(9, Decide<int>("EvaluatePlayLooting", eventCard));
		Assert.Equal(9, Decide<int>("EvaluatePlayFuelShortage", eventCard));
		Card shortage = EventCard("Fuel Shortage");
		shortage.eventSelectedDivision = 9;
		UnityEngine.Object.FindObjectOfType<FuelShortageManager>().fuelShortageList.Add(shortage);
		Assert.Equal(8, Decide<int>("EvaluatePlayFuelShortage", eventCard));

		Place("E4", 2, true, false, 1);
		Place("E5", 3, true, false, 2);
		List<Card> generals = new List<Card>();
		foreach (int division in new[] { 1, 2 })
		{
			Card general = EventCard("Famous General: Division " + division);
			general.eventData.isAllied = true;
			general.eventSelectedDivision = division;
			Board.globalGrid.AddCardToArea(general);
			generals.Add(general);
		}
		Assert.Same(generals[1], Decide<Card>("EvaluateSuspiciousMPChoices", EventCard("Suspicious MP")));
	}

	// After a won attack the units that score better in the taken area advance, but an origin area next to Allied units
	// keeps one of its own, and units from other areas still go.
	[Fact]
	public void AdvanceKeepsAUnitInAnExposedArea()
	{
		EmptyBoard();
		List<Card> exposed = Place("E0", 2, false);
		Card covered = Place("D1", 1, false)[0];
		Place("F0", 1, true);
		List<Card> advancing = UnityEngine.Object.FindObjectOfType<AI>().SelectAdvanceCards(exposed.Append(covered).Cast<object>().ToList(), Area("D0"));
		Assert.Contains(covered, advancing);
		Assert.Single(exposed.Except(advancing));
	}

	// Coordinated Attacks: the scores of two German mech stacks next to a target of five Allied units add up, so the
	// combined attack can win, with both stacks' units and areas.
	[Fact]
	public void CoordinatedAttackAddsUpBothStacks()
	{
		EmptyBoard();
		Place("E2", 5, true, false);
		Dictionary<Nuts_GridPosition, List<object>> stacks = new[] { "D2", "F2" }.ToDictionary(Area, a => Place(a, 3, false).Cast<object>().ToList());
		Card coordinated = EventCard("Coordinated Attacks");
		coordinated.validGridPos = new List<Nuts_GridPosition> { Area("E2") };
		object[] args = { coordinated, stacks, null, null, null, null, null, null };
		typeof(AI).GetMethod("EvaluateToPlayCoordinatedAttackCombinations", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(UnityEngine.Object.FindObjectOfType<AI>(), args);
		Assert.True((float)args[2] > float.MinValue);
		Assert.Equal(stacks.Values.SelectMany(c => c).ToHashSet(), ((List<object>)args[3]).ToHashSet());
		Assert.Equal(new[] { "D2", "F2" }, ((List<Nuts_GridPosition>)args[7]).Select(g => g.name).OrderBy(n => n));
	}
}
