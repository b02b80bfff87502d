// The Game scene as the start builds it (GameSetupData's defaults: North map, human Allied, German AI), played through
// the user's acts (taps, drags, Next) on the shipped card data, and the rules those jobs rest on.

public class GameTests : GameTest
{
	// A new game as the menus leave it by default, whatever an earlier test chose.
	public GameTests()
	{
		GameSetupData.setupPlayAsNorth = true;
		GameSetupData.setupPlayAsSouth = false;
		GameSetupData.setupAlliedAI = false;
		GameSetupData.randomiseAxisSetup = false;
		GameSetupData.loadFromSave = false;
		GameSetupData.endTurnOn = true;
		AnimationSpeed.animMultiplier = 0.5f;
	}

	public override void Dispose()
	{
		base.Dispose();
		GameSetupData.setupPlayAsSouth = GameSetupData.randomiseAxisSetup = false;
		GameSetupData.setupPlayAsNorth = true;
	}

	// Next after the cohesion checks a cohesion phase asks for.
	protected override void Next()
	{
		if (GameObject.Find("Check Cohesion") != null)
		{
			Act("tap Check Cohesion");
		}
		base.Next();
	}

	// The cards come from the XML, the Allied start units and terrain stand on the board, the AI picks the German
	// start units column by column and both hands are dealt.
	[Fact]
	public void NewGameDealsAndPlacesTheStartUnits()
	{
		NewGame();
		Assert.All(new[] { "D0", "E0", "F0" }, name => Assert.Equal(5, Units(name, false).Count));
		List<Card> allied = Units(true);
		Assert.NotEmpty(allied);
		Assert.All(allied, card => Assert.Same(card.GetGridPos(), card.GetNutsGrid().gridPosition));
		Assert.Contains(Board.activeGrids, g => g.gridPosition.cards.OfType<TerrainCardData>().Any());
		Assert.Equal(7, Decks.alliedHandGrid.Count());
		Assert.Equal(13, Decks.axisHandGrid.Count());
		Assert.False(Board.grids[0].gameObject.activeSelf);
	}

	// Human German: the start units are tapped column by column; Continue shows at 5 picks with artillery.
	[Fact]
	public void GermanPlayerPicksTheStartUnitsColumnByColumn()
	{
		GameSetupData.setupAlliedAI = true;
		NewGame();
		GameSetupManager setup = UnityEngine.Object.FindObjectOfType<GameSetupManager>();
		foreach (string column in new[] { "D0", "E0", "F0" })
		{
			List<Card> offered = setup.table.GetComponentsInChildren<Card>().OrderBy(c => !c.data.isArtilleryUnit).Take(5).ToList();
			offered.ForEach(card => Act("tap " + card.name));
			Assert.NotNull(GameObject.Find("Continue"));
			Act("tap Continue");
			Assert.Equal(offered, Units(column, false));
		}
		Assert.NotEmpty(Decks.axisHandGrid.cards);
	}

	// The phases run in order, a day passes after the American combat, and the last day ends in the result screen.
	[Fact]
	public void PhasesAndDaysRunToTheResultScreen()
	{
		NewGame();
		Assert.Contains("3 German mech units", Decks.objectivesPanelManager.descriptionLabel.text);
		List<Phase> seen = new List<Phase>();
		while (seen.Count < 8 && (seen.Count == 0 || Gpm.phase != Phase.AMERICAN_COMBAT))
		{
			Next();
			seen.Add(Gpm.phase);
		}
		Assert.Equal(seen.OrderBy(p => p), seen);
		Assert.Equal(Phase.AMERICAN_COMBAT, seen.Last());
		Assert.Equal(15, Gpm.days);
		Next();
		Assert.Equal(14, Gpm.days);
		NextTo(Phase.AMERICAN_COMBAT);
		Gpm.days = 1;
		Next();
		Assert.Equal(Phase.AMERICAN_WIN, Gpm.phase);
		Assert.True(UnityEngine.Object.FindObjectOfType<ResultScreenManager>().americanVictory.activeSelf);
	}

	// The AI's moves tell the cards that a card moved, as the human's do.
	[Fact]
	public void AiMovesRaiseCardMoved()
	{
		NewGame();
		List<Card> moved = new List<Card>();
		Gpm.cardMoved += moved.Add;
		NextTo(Phase.GERMAN_MOVEMENT);
		Assert.NotEmpty(moved);
		Assert.All(moved, card => Assert.False(card.data.isAllied));
	}

	// A second game deals by its own side, not the side of the game before it.
	[Fact]
	public void SecondGameTakesItsOwnSide()
	{
		Play.Scene("Game");
		GameSetupData.setupAlliedAI = true;
		Play.Scene("Game");
		Assert.True(AI.isAllied);
		Assert.Contains(Decks.playerDeckGrid.cards, card => card is Card && !((Card)card).data.isAllied);
	}

	// A hit unit is checked in its side's cohesion phase; a failed roll sends it to the dead cards at Next.
	[Fact]
	public void FailedCohesionCheckEliminatesTheUnit()
	{
		NewGame();
		NextTo(Phase.GERMAN_COMBAT);
		Card unit = Units(true).First();
		unit.AddHit(false, false);
		Next();
		Assert.Equal(Phase.AMERICAN_COHESION, Gpm.phase);
		Assert.False(Gpm.nextPhaseButton.isEnabled);
		UnityEngine.Random.Generator = new Dice(6);
		Act("tap Check Cohesion");
		Assert.True(unit.cohesionFailed);
		Assert.True(Gpm.nextPhaseButton.isEnabled);
		Next();
		Assert.Same(Board.deadCards, unit.GetGridPos());
	}

	// Seed 13: the AI's Bug Out Fever on F3, then on F4, sends Infantry Regiment 63 back to F5; it is no failed
	// unit of the areas it left, so when it passes the next American cohesion check it stays in F5.
	[Fact]
	public void UnitThatFellBackAfterBugOutFeverStays()
	{
		NewGame(13);
		NextTo(Phase.AMERICAN_COMBAT);
		Next();
		NextTo(Phase.GERMAN_COMBAT);
		Card unit = Units("F5", true).Single(c => c.id == "N001");
		Assert.False(unit.cohesionFailed);
		unit.AddHit(false, false);
		Next();
		UnityEngine.Random.Generator = new Dice(1);
		Next();
		Assert.Contains(unit, Units("F5", true));
	}

	// The first-turn reform: Allied infantry that the human's own hit assignment eliminates on day 1 goes to the
	// dead cards; at the first American draw it reforms on a 1, one run behind its entry area, and its card shows there.
	[Fact]
	public void FirstDayInfantryEliminatedByTheHumanReforms()
	{
		NewGame();
		Card card = Units(true).First(c => c.data.isInfantry && c.GetNutsGrid().y < 5);
		Nuts_GridPosition entry = card.GetNutsGrid();
		Asm.defendingCardsList = new List<object> { card };
		Asm.defendingNutsGrid = entry;
		HitManager hits = Asm.hitAssignScreen;
		hits.Setup(0, new List<object> { card }, hits.previousGrid, "");
		hits.cardsToDestroy.Add(card);
		hits.Close();
		Assert.Same(Board.deadCards, card.GetGridPos());
		Assert.Contains(card, Gpm.alliedInfantryEliminatedFirstTurn);
		NextTo(Phase.GERMAN_COMBAT);
		UnityEngine.Random.Generator = new Dice(1);
		Next();
		Assert.Equal(Phase.AMERICAN_DRAW_AND_REINFORCEMENT, Gpm.phase);
		Assert.Same(entry.gridBelow, card.GetNutsGrid());
		Act("tap " + entry.gridBelow.name);
		Assert.NotNull(GameObject.Find(card.name));
	}

	// South map, human German, randomised start: the start infantry stands in A1, next to the German units in A0,
	// which attack it on day 1 and eliminate it; at the first American draw it reforms (on a 1) one run behind, in A2.
	[Fact]
	public void GermanFirstDayAttackReachesTheSouthStartInfantry()
	{
		GameSetupData.setupPlayAsNorth = false;
		GameSetupData.setupPlayAsSouth = GameSetupData.setupAlliedAI = GameSetupData.randomiseAxisSetup = true;
		NewGame();
		NextTo(Phase.GERMAN_COMBAT);
		Card infantry = Units("A1", true).Single();
		Act("tap A0");
		Act("tap A1");
		Act("tap Attack");
		Units("A0", false).ForEach(card => Act("tap " + card.name));
		Act("tap Full Assault");
		UnityEngine.Random.Generator = new Dice(6);
		Act("tap Commit");
		Act("tap Commit");
		Assert.Contains(infantry, Gpm.alliedInfantryEliminatedFirstTurn);
		UnityEngine.Random.Generator = new Dice(1);
		Next();
		Assert.Contains(infantry, Units("A2", true));
	}

	// The Allied draw tops up the hand, and a unit dragged from the hand onto its entry area is placed there.
	[Fact]
	public void DrawnUnitIsPlacedAtItsEntry()
	{
		NewGame();
		NextTo(Phase.AMERICAN_DRAW_AND_REINFORCEMENT);
		Assert.Equal(9, Decks.alliedHandGrid.Count());
		Act("tap Units");
		Card card = Decks.alliedHandGrid.cards.OfType<Card>().First(c => c.isUnit && c.allowed);
		card.EvaluateIsPlaceable(true);
		Nuts_GridPosition entry = Board.activeGrids.First(g => g.highlighted);
		Act("drag " + card.name + " to " + entry.name);
		Act("tap Yes");
		Assert.Same(entry, card.GetNutsGrid());
		Assert.Equal(8, Decks.alliedHandGrid.Count());
	}

	// A unit dragged to a neighbouring area moves there (the cards listening for moves into an area hear of it once the
	// unit stands there), claims its supply, and the Next highlight shows whether units can still move; a unit dragged
	// onto its area's population slot takes the town's terrain.
	[Fact]
	public void UnitMovesToANeighbourAndClaimsItsSupply()
	{
		NewGame();
		NextTo(Phase.AMERICAN_MOVEMENT);
		Card card = Units(true).First(c => c.allowed);
		Gpm.UpdateNextTurnStatus();
		Assert.False(Gpm.nextPhaseHighlight.activeSelf);
		Nuts_GridPosition from = card.GetNutsGrid();
		Nuts_GridPosition to = new[] { from.gridAbove, from.gridLeft, from.gridRight, from.gridBelow }
			.First(g => Nuts_GridPosition.GridIsValid(g) && !g.IsBlocked(card) && Units(g, false).Count == 0);
		bool heardThere = false;
		Gpm.movingIntoGrid += grid => heardThere = Units(grid, true).Contains(card);
		Act("tap " + from.name);
		Act("drag " + card.name + " to " + to.name);
		Act("tap Yes");
		Assert.Same(to, card.GetNutsGrid());
		Assert.True(heardThere);
		Assert.True(card.movedThisTurn);
		Assert.Equal(SupplyState.SupplyStates.American, to.GetSupplyState());
		Card townUnit = Units(true).First(c => c.GetNutsGrid().populationType != TerrainModifier.TerritoryType.NONE);
		Act("tap " + townUnit.GetNutsGrid().name);
		Act("drag " + townUnit.name + " to PopulationCollider");
		Assert.Equal(townUnit.GetNutsGrid().populationType, townUnit.terrainType);
	}

	// Traffic jam (human German, randomised start): once one unit has left a jammed area, the others there stay.
	[Fact]
	public void TrafficJamLetsOneUnitOut()
	{
		GameSetupData.setupAlliedAI = true;
		GameSetupData.randomiseAxisSetup = true;
		NewGame();
		NextTo(Phase.GERMAN_MOVEMENT);
		Nuts_GridPosition jammed = Board.activeGrids.First(g => Units(g, false).Count(c => c.allowed) >= 2);
		jammed.trafficJamIndicators.Add(new GameObject("Traffic Jam"));
		Card first = Units(jammed, false).First(c => c.allowed);
		Nuts_GridPosition to = first.gridsCanMove.First(g => (int)g.attachedData["MovementDistance"] == 1 && !g.canBypass);
		Act("tap " + jammed.name);
		Act("drag " + first.name + " to " + to.name);
		Act("tap Yes");
		Assert.Same(to, first.GetNutsGrid());
		Assert.True(jammed.oneCardMovedOut);
		Assert.All(Units(jammed, false), card => Assert.False(card.EvaluateIsMovable()));
	}

	// Pressing a card, or an area's town card, shows it on the big card; the weather tooltip's text shows while
	// Weather is held.
	[Fact]
	public void PressedCardShowsOnTheBigCard()
	{
		NewGame();
		Act("tap Units");
		Card card = Decks.alliedHandGrid.cards.OfType<Card>().First(c => c.isUnit);
		Host.Act("tap " + card.name);
		BigCardDisplay big = UnityEngine.Object.FindObjectOfType<BigCardDisplay>();
		Assert.Equal(card.data.name, big.unitLabel.text);
		Assert.Equal(card.data.infantry.ToString(), big.infantryLabel.text);
		Assert.True(big.divisionDisplay.divisionSprites[card.data.division - 1].enabled);
		TerrainCardData town = Board.activeGrids.SelectMany(g => g.gridPosition.cards.OfType<TerrainCardData>())
			.First(t => t.terrainType == TerrainModifier.TerritoryType.CITY || t.terrainType == TerrainModifier.TerritoryType.TOWN);
		Act("tap " + Board.getNutsGrid((int)town.entryPoint.x, (int)town.entryPoint.y).name);
		Host.Act("press Population Card");
		Assert.Equal(town.name, big.unitLabel.text);
		Assert.Equal(town.terrainType.ToString(), big.locationTypeLabel.text);
		Act("press Weather");
		Assert.Contains("Foul Weather", GameObject.Find("Weather Tooltip Text").GetComponent<UILabel>().text);
		Act("release Weather");
		Assert.Null(GameObject.Find("Weather Tooltip Text"));
	}

	// Cohesion roll: passes at or under cohesion less each hit after the first, never at 0 or less; a 6 always fails unless
	// ignored.
	[Theory]
	[InlineData(3, 1, 3, false, true)]
	[InlineData(3, 0, 4, false, false)]
	[InlineData(3, 1, 4, false, false)]
	[InlineData(6, 1, 6, false, false)]
	[InlineData(6, 1, 6, true, true)]
	[InlineData(1, 2, 1, false, false)]
	public void CohesionRoll(int cohesion, int hits, int roll, bool ignoreSix, bool passes)
	{
		Play.Scene("Game");
		Card card = Units(true).First();
		card.data.cohesion = cohesion;
		card.hits = hits;
		UnityEngine.Random.Generator = new Dice(roll);
		Assert.Equal(passes, CohesionCheck.DoCheck(card, ignoreSix));
	}

	// Entering an area: enemies in the open make a meeting engagement, enemies all in a town may be encircled, a river
	// stops German mechanized units unless a bridge stands, only German mechanized units move on into the sixth position,
	// and an area reinforced this turn takes no more Allied units.
	[Fact]
	public void BlockingRules()
	{
		NewGame();
		Card allied = Units(true).First();
		Nuts_GridPosition german = Area("D0");
		Nuts_GridPosition.BlockType blocked;
		german.IsBlocked(allied, false, out blocked, false);
		Assert.Equal(Nuts_GridPosition.BlockType.ENEMIES_ONLY, blocked);
		Units(german, false).ForEach(c => c.terrainType = TerrainModifier.TerritoryType.TOWN);
		Assert.False(german.IsBlocked(allied, false, out blocked, false));
		german.IsBlocked(allied, true, out blocked, false);
		Assert.Equal(Nuts_GridPosition.BlockType.OTHER, blocked);

		Card mech = Units("E0", false).First(c => c.data.mechanized);
		Nuts_GridPosition river = Board.activeGrids.First(g => g.gridPosition.cards.Count == 0);
		Assert.False(river.IsBlocked(mech, false, false));
		river.AddTerrainToArea(new TerrainCardData { name = "River", terrainType = TerrainModifier.TerritoryType.RIVER });
		Assert.True(river.IsBlocked(mech, false, false));
		river.AddTerrainToArea(new TerrainCardData { name = "Bridge", terrainType = TerrainModifier.TerritoryType.NONE, isBridged = true });
		Assert.False(river.IsBlocked(mech, false, false));

		Assert.False(Board.sixthGrid.IsBlocked(mech, false, false));
		Assert.True(Board.sixthGrid.IsBlocked(mech, false, true));
		Assert.True(Board.sixthGrid.IsBlocked(allied, false, false));

		Nuts_GridPosition home = allied.GetNutsGrid();
		home.reinforcedToThisTurn = false;
		Assert.False(home.IsBlocked(allied, false, true));
		home.reinforcedToThisTurn = true;
		Assert.True(home.IsBlocked(allied, false, true));
	}

	// Supply: the German trace runs from run 0 through German areas only; the Allied trace from the Allied edges.
	[Fact]
	public void SupplyIsTracedFromTheSidesEdges()
	{
		NewGame();
		Board.UpdateTilesSupply();
		Assert.True(Area("D0").axisSupply);
		Nuts_GridPosition cut = Area("D3");
		Assert.Empty(cut.gridPosition.cards.OfType<Card>());
		cut.SetSupplyState(SupplyState.SupplyStates.German);
		Board.UpdateTilesSupply();
		Assert.False(cut.axisSupply);
		Nuts_GridPosition edge = Area("F5");
		edge.SetSupplyState(SupplyState.SupplyStates.American);
		Board.UpdateTilesSupply();
		Assert.True(edge.alliedSupply);
	}
}
