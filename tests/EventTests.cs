// Event cards and map effects in the Game scene as the start builds it (human Allied, German AI), played
// through the user's acts on the shipped card data; then the card-rule expressions and preconditions they rest on.
using System;
using System.Globalization;

public class EventTests : GameTest
{
	// A draw that takes the first card of the deck (Random.Range(0, n) gives 0).
	class FirstPick : System.Random
	{
		public override int Next(int min, int max) { return min; }
	}

	// The deal or draw that ACT starts takes the named card from the top of DECK first.
	static void DrawFirst(GridPosition deck, string name, Action act)
	{
		object card = deck.cards.First(o => (o as EventCardData)?.name == name);
		deck.cards.Remove(card);
		deck.cards.Insert(0, card);
		UnityEngine.Random.Generator = new FirstPick();
		act();
		UnityEngine.Random.Generator = new System.Random(3);
	}

	// A new game (seeded die) with the named Allied event in the first hand.
	Card NewGameHolding(string eventName)
	{
		UnityEngine.Random.Generator = new System.Random(3);
		Play.Scene("Game");
		DrawFirst(Decks.playerDeckGrid, eventName, () => Act("tap Objectives"));
		return EventIn(Decks.alliedHandGrid, eventName);
	}

	static Card EventIn(GridPosition area, string name)
	{
		return area.cards.OfType<Card>().First(c => !c.isUnit && c.eventData.name == name);
	}

	// A battalion card drawn in the Allied draw highlights the areas of Allied units only; dropped on one, the
	// user picks a unit there, which gains +1 armour and keeps the card with it.
	[Fact]
	public void BattalionCardPlayedOnAUnitRaisesItsArmour()
	{
		NewGame();
		NextTo(Phase.GERMAN_COMBAT);
		DrawFirst(Decks.playerDeckGrid, "737th Tank Battalion", () => NextTo(Phase.AMERICAN_DRAW_AND_REINFORCEMENT));
		Card card = EventIn(Decks.alliedHandGrid, "737th Tank Battalion");
		Act("tap Events");
		card.SendMessage("OnPress", true);
		List<Nuts_GridPosition> lit = Board.activeGrids.Where(g => g.highlighted).ToList();
		Assert.NotEmpty(lit);
		Assert.All(Board.activeGrids, g => Assert.Equal(Units(g, true).Count > 0, lit.Contains(g)));
		Assert.Equal("Drag onto a highlighted area, then choose the unit.", GameObject.Find("Event Prompt").GetComponent<UILabel>().text);

		Nuts_GridPosition area = lit[0];
		Act("drag " + card.name + " to " + area.name);
		EventSelection panel = Gpm.eventSelection;
		Assert.True(panel.gameObject.activeSelf);
		Assert.Equal(Units(area, true), panel.table.GetComponentsInChildren<Card>());
		Card unit = Units(area, true)[0];
		int armour = unit.GetArmor();
		Act("tap " + unit.name);
		Act("tap Event Commit");
		Assert.False(panel.gameObject.activeSelf);
		Assert.Equal(armour + 1, unit.GetArmor());
		Assert.Equal((armour + 1).ToString(), unit.armor.text);
		Assert.DoesNotContain(card, Decks.alliedHandGrid.cards);
		Assert.Same(area, card.GetNutsGrid());
		Assert.Same(card, unit.cardModifier.statModifiers.Single().sourceCard);
	}

	// Mud, played by the user in the German draw (anywhere on the map, confirmed) once the weather has cleared
	// (as Weather Clears leaves it), turns the weather to mud, and German mechanised units then get one move instead of two.
	[Fact]
	public void MudPlayedByTheUserSlowsMechanisedUnits()
	{
		Card mud = NewGameHolding("Mud");
		Weather.SetWeatherClear(true);
		Next();
		Assert.Equal(Phase.GERMAN_DRAW_AND_REINFORCEMENT, Gpm.phase);
		Assert.True(mud.allowed);
		Card panzer = Units(false).First(c => c.data.mechanized);
		panzer.ResetMovement();
		Assert.Equal(2, panzer.movesThisTurn);

		Act("tap Events");
		Act("drag " + mud.name + " to D3");
		Act("tap Yes");
		Assert.True(Weather.mud);
		Assert.Equal("icon_event_mud", Weather.weatherIndicator.spriteName);
		Assert.True(mud == null);
		panzer.ResetMovement();
		Assert.Equal(1, panzer.movesThisTurn);
	}

	// Weather cards play themselves when their phase comes and they would change the weather: in the foul weather of the
	// start (where Mud's precondition refuses it) the German AI keeps its Foul Weather, the user's Weather Clears plays
	// from the hand, and the AI's Foul Weather then plays from its fan.
	[Fact]
	public void WeatherCardsPlayThemselves()
	{
		Card clears = NewGameHolding("Weather Clears");
		DrawFirst(Decks.opponentDeckGrid, "Foul Weather", Next);
		Card foul = EventIn(Decks.axisHandGrid, "Foul Weather");
		NextTo(Phase.GERMAN_MOVEMENT);
		Assert.Equal("icon_event_foulweather", Weather.weatherIndicator.spriteName);
		Assert.Contains(foul, Decks.axisHandGrid.cards);
		Assert.False(Allows("currentWeather(FOUL) == 0"));
		NextTo(Phase.AMERICAN_MOVEMENT);
		Assert.True(Weather.WeatherClear);
		Assert.Contains("Weather Clear", Weather.weatherIndicator.GetComponent<SideTooltip>().tooltipText.text);
		Assert.True(clears == null);
		NextTo(Phase.GERMAN_MOVEMENT);
		Assert.False(Weather.WeatherClear);
		Assert.True(foul == null);
	}

	// Fuel Shortage, played by the user on a German division (picked in the division choice), makes its mech units foot
	// units, shows in a fuel-shortage slot, and reaches a unit of that division placed later from the hand.
	[Fact]
	public void FuelShortageMakesADivisionFootIncludingNewArrivals()
	{
		Card fuel = NewGameHolding("Fuel Shortage");
		Next();
		Assert.True(fuel.allowed);
		Card panzer = fuel.validCards.OfType<Card>().First();
		Assert.True(panzer.isMechanizedForMovement());
		Act("tap Events");
		Act("drag " + fuel.name + " to " + panzer.GetNutsGrid().name);
		EventDivisionSelectionDisplay choice = Gpm.eventSelection.GetComponentsInChildren<EventDivisionSelectionDisplay>()
			.Single(d => d.divisionDisplayed == panzer.data.division);
		choice.SendMessage("OnPress", true);
		Act("tap Event Commit");
		Assert.False(panzer.isMechanizedForMovement());
		Assert.True(GameObject.Find("Fuel Shortage 1") != null);
		Assert.Equal(panzer.data.division, Board.fuelShortageManager.fuelShortageVisuals[0].selectedDivision);
		Assert.Contains(fuel, Board.globalGrid.cards);

		Assert.False(Board.famousGeneralInPlay);
		Decks.LoadNewCard(panzer.data);
		Card arrival = Decks.axisHandGrid.cards.OfType<Card>().Last();
		Board.PlaceCard(arrival, panzer.GetNutsGrid());
		Assert.False(arrival.isMechanizedForMovement());
	}

	// A famous general, played by the user on a division, backs its units (+1 infantry for Gavin) and shows in a general
	// slot; the German "Suspicious MP detains General" dropped on that slot negates it and is used up.
	[Fact]
	public void FamousGeneralBacksItsDivisionUntilDetained()
	{
		Card gavin = NewGameHolding("Famous General: Gavin");
		NextTo(Phase.AMERICAN_COMBAT);
		Assert.True(gavin.allowed);
		Card unit = gavin.validCards.OfType<Card>().First();
		int infantry = unit.GetInfantry();
		Act("tap Events");
		Act("drag " + gavin.name + " to " + unit.GetNutsGrid().name);
		Gpm.eventSelection.GetComponentsInChildren<EventDivisionSelectionDisplay>()
			.Single(d => d.divisionDisplayed == unit.data.division).SendMessage("OnPress", true);
		Act("tap Event Commit");
		Assert.Equal(infantry + 1, unit.GetInfantry());
		Assert.True(Board.famousGeneralInPlay);
		GameObject slot = GameObject.Find("Famous General 1");
		Assert.Same(gavin, slot.GetComponent<FamousGeneralVisuals>().famousGeneralCard);
		Assert.Same(gavin, unit.GetFamousGeneralAttached());

		Decks.LoadNewCard(Decks.opponentDeckGrid.cards.OfType<EventCardData>().First(e => e.name == "Suspicious MP detains General"));
		Card mp = EventIn(Decks.axisHandGrid, "Suspicious MP detains General");
		mp.OnDragDropRelease(slot, mp.transform.parent);
		Host.Settle();
		Assert.True(gavin.eventData.statModifierToPlay.negateFamousGeneral);
		Assert.Equal(0.5f, slot.GetComponent<FamousGeneralVisuals>().famousGeneralSprite.alpha);
		Assert.Null(unit.GetFamousGeneralAttached());
		Assert.DoesNotContain(mp, Decks.axisHandGrid.cards);
		Assert.True(mp == null);
	}

	// Axis game (seed 2): the Allied AI plays Clarke (+1 armour) on Infantry Regiment 63's division at the end of its
	// combat; the user's Suspicious MP, dragged onto his slot in the German movement, detains him and the +1 goes.
	[Fact]
	public void DetainedGeneralAddsNothing()
	{
		GameSetupData.setupAlliedAI = true;
		NewGame(2);
		PickStartUnits();
		Decks.LoadNewCard(Decks.opponentDeckGrid.cards.OfType<EventCardData>().First(e => e.name == "Famous General: Clarke"));
		NextTo(Phase.AMERICAN_COMBAT);
		Card unit = Units(true).Single(c => c.data.name == "Placeholder Infantry Regiment 63");
		Assert.Equal("Famous General: Clarke", unit.GetFamousGeneralAttached().eventData.name);
		int armour = unit.GetArmor();
		NextTo(Phase.GERMAN_MOVEMENT);
		Act("tap Events");
		Act("drag " + EventIn(Decks.axisHandGrid, "Suspicious MP detains General").name + " to Famous General 1");
		Assert.Equal((armour - 1).ToString(), unit.armor.text);
	}

	// One precondition line, made into a card's conditions as the decks make them, and checked as the cards' are.
	static bool Allows(string line, out List<Nuts_GridPosition> grids, out List<object> cards)
	{
		Card card = Decks.CreateCard(new EventCardData { name = "Rule", preconditions = { line } }, Decks.sceneParent);
		return UnityEngine.Object.FindObjectOfType<EntityListManager>().EvaluateConditions(card.conditions, null, null, out grids, out cards);
	}

	static bool Allows(string line)
	{
		List<Nuts_GridPosition> grids;
		List<object> cards;
		return Allows(line, out grids, out cards);
	}

	// The rule language: * / % bind tighter than + -, both group left to right, parentheses group, a leading minus
	// negates; numbers have a decimal point whatever the culture; the six comparisons; TRUE and FALSE are variables
	// from the context.
	[Theory]
	[InlineData("1+2*3 == 7", true)]
	[InlineData("8-2-1 == 5", true)]
	[InlineData("(1+2)*3 == 9", true)]
	[InlineData("7 % 4 != 3", false)]
	[InlineData("2 <= 1", false)]
	[InlineData("2 >= 2", true)]
	[InlineData("1 < 1", false)]
	[InlineData("2 > 1", true)]
	[InlineData("TRUE + FALSE == 1", true)]
	[InlineData("1 - 3 == -2", true)]
	[InlineData("1.5 * 2 == 3", true)]
	public void RuleExpression(string line, bool value)
	{
		Play.Scene("Game");
		CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = comma;
		try
		{
			Assert.Equal(value, Allows(line));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	// A precondition with a side that does not read (empty, an unknown name) is left out, as a line that is not one
	// comparison is, and the card is still made.
	[Fact]
	public void UnreadablePreconditionsAreLeftOut()
	{
		Play.Scene("Game");
		Card card = Decks.CreateCard(new EventCardData { name = "Rule", preconditions = { "== 1", "ab1 + 1 == 2", "1 == 2 == 3", "2 > 1" } }, Decks.sceneParent);
		Assert.Single(card.conditions);
	}

	// Functions with an argument (unitSide, currentWeather, attackDivisionCount) or without one (locationRow,
	// unitIsMech) pick the units and areas a card may go to; a failing precondition refuses the card outright.
	[Fact]
	public void FunctionsPickTheTargets()
	{
		NewGameHolding("Mud");
		List<Nuts_GridPosition> grids;
		List<object> cards;
		List<Card> onBoard = Board.activeGrids.SelectMany(g => g.gridPosition.cards.OfType<Card>()).Where(c => c.isUnit).ToList();
		Assert.True(Allows("unitSide(AXIS) == 1", out grids, out cards));
		Assert.Equal(onBoard.Where(c => !c.isAllied), cards.Cast<Card>());
		Assert.Equal(onBoard.Where(c => !c.isAllied).Select(c => c.GetNutsGrid()).Distinct().OrderBy(g => g.name), grids.OrderBy(g => g.name));
		Assert.True(Allows("unitIsMech() == 1", out grids, out cards));
		Assert.Equal(onBoard.Where(c => c.data.mechanized), cards.Cast<Card>());
		Assert.True(Allows("locationRow() >= 3", out grids, out cards));
		Assert.Equal(Board.activeGrids.Where(g => g.y >= 3), grids);

		Assert.True(Allows("currentWeather(FOUL) == 1"));
		Weather.SetWeatherClear(true);
		Assert.False(Allows("currentWeather(FOUL) == 1"));

		AttackSetupManager attack = Asm;
		attack.isAttackAllied = true;
		attack.currentAttackers.AddRange(onBoard.Where(c => c.isAllied).GroupBy(c => c.data.division).Take(2).Select(g => g.First()));
		Assert.True(Allows("attackDivisionCount(ALLIED) == 2"));
	}

	// Weather: foul at the start, which keeps mud off; mud lies on clear weather, and foul weather ends it; fog lies on
	// one area (where currentWeather(FOGGY) holds), lifts there, and clears everywhere when the German draw ends.
	[Fact]
	public void WeatherRules()
	{
		NewGameHolding("Mud");
		Next();
		Assert.False(Weather.WeatherClear);
		Weather.PlayMud();
		Assert.False(Weather.mud);
		Weather.SetWeatherClear(true);
		Weather.PlayMud();
		Assert.True(Weather.mud);
		Weather.SetWeatherClear(false);
		Assert.False(Weather.mud);
		Assert.Equal("icon_event_foulweather", Weather.weatherIndicator.spriteName);

		List<Nuts_GridPosition> grids;
		List<object> cards;
		Nuts_GridPosition area = Board.activeGrids.First(g => g.name == "D3");
		CardListManager list = UnityEngine.Object.FindObjectOfType<CardListManager>();
		Weather.PlaceHeavyFog(area, list.AddGridEventIndicator("Heavy Fog", "icon_event_heavyfog", area));
		Assert.True(Allows("currentWeather(FOGGY) == 1", out grids, out cards));
		Assert.Equal(new[] { area }, grids);
		Assert.True(Weather.LiftFog(area));
		Assert.False(Allows("currentWeather(FOGGY) == 1"));
		Weather.PlaceHeavyFog(area, list.AddGridEventIndicator("Heavy Fog", "icon_event_heavyfog", area));
		Next();
		Assert.Equal(Phase.GERMAN_MOVEMENT, Gpm.phase);
		Assert.False(Weather.FogAtLocation(area));
	}

	// An Allied AI's "Fog Lifts Suddenly!" lifts the fog over the area a German attack goes into, and is used up.
	[Fact]
	public void AIFogLiftIsUsedUp()
	{
		GameSetupData.setupAlliedAI = true;
		Play.Scene("Game");
		Decks.LoadNewCard(Decks.opponentDeckGrid.cards.OfType<EventCardData>().First(e => e.name == "Fog Lifts Suddenly!"));
		Card fogLifts = EventIn(Decks.alliedHandGrid, "Fog Lifts Suddenly!");
		Nuts_GridPosition area = Board.activeGrids.First(g => g.gridPosition.cards.OfType<Card>().Any(c => c.isUnit && c.isAllied));
		Weather.PlaceHeavyFog(area, new GameObject("Fog Indicator"));
		AttackSetupManager attack = Asm;
		attack.defendingNutsGrid = area;
		attack.defendingCardsList = new List<object>(Units(area, true));
		Gpm.phase = Phase.GERMAN_COMBAT;
		fogLifts.Refresh();
		Gpm.GridWasAttacked(area, new List<object>(Units(area.gridAbove ?? area, false)));
		Host.Settle();
		Assert.False(Weather.FogAtLocation(area));
		Assert.DoesNotContain(fogLifts, Decks.alliedHandGrid.cards);
		Assert.True(fogLifts == null);
	}
}
