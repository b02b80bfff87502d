// Combat in the Game scene as the start builds it: a human attack from the user's taps to its result, and the
// rules it rests on (attacker limits, assault against bombardment, hit assignment with Undo, terrain absorption, blitz).
using Type = AttackSetupManager.Type;

public class CombatTests : GameTest
{
	// An event card of that name, made by the decks as they deal one.
	static Card Event(string name, string id = "T")
	{
		return Decks.CreateCard(new EventCardData { id = id, name = name, effectSummary = "",
			statModifierToPlay = new Stat_Modifier { sourceCardID = id } }, Decks.sceneParent);
	}

	// A new game (seed 3) played by Next to the Allied combat: Allied units stand in F3 and E4, next to the German
	// airborne unit in E3.
	void ToAlliedCombat(Phase phase = Phase.AMERICAN_COMBAT)
	{
		NewGame();
		NextTo(phase, 12);
	}

	// The taps that open an attack from one area into another and pick its units.
	void OpenAttack(string from, string into, params Card[] attackers)
	{
		Act("tap " + from);
		Act("tap " + into);
		Act("tap Attack");
		foreach (Card card in attackers)
		{
			Act("tap " + card.name);
		}
	}

	// The armour toggle flips its shown state; the commitment is the game's (kept from the last combat).
	void CommitArmour(bool commit, string toggle = "Commit Armor")
	{
		for (int i = 0; i < 2 && Asm.isCommitArmor != commit; i++)
		{
			Act("tap " + toggle);
		}
		Assert.Equal(commit, Asm.isCommitArmor);
	}

	// Commit, place hits and go on until the combat is over.
	void Fight()
	{
		for (int i = 0; i < 12 && Asm.currentType != Type.Complete; i++)
		{
			Act(Asm.hitAssignScreen.isEnabled ? "tap Hits Done" : "tap Commit");
		}
		Assert.Equal(Type.Complete, Asm.currentType);
	}

	// F3 attacks E3 (Attack and Commit take no tap before an attack is open). The analysis shows the defender,
	// the listed unit is added, a full assault with armour is committed; the dice kill the defender and put one hit on
	// the attacker, which the human places (undone and placed again); the summary shows, and the attacker's card, on the
	// screen again, advances it into the emptied area.
	[Fact]
	public void HumanAttackRunsFromTheTapsToTheAdvance()
	{
		ToAlliedCombat();
		Card attacker = Units("F3", true).Single();
		Card defender = Units("E3", false).Single();
		Act("tap Attack");
		Act("tap Commit");
		Assert.False(Asm.combatSetup.activeSelf);
		Act("tap F3");
		Act("tap E3");
		CombatAnalysisPanel analysis = Asm.combatAnalysis;
		Assert.True(analysis.button.activeSelf);
		Assert.Equal(defender.GetInfantry().ToString(), analysis.infantryLabel.text);
		Act("tap Attack");
		Assert.True(Asm.combatSetup.activeSelf);
		Act("tap " + attacker.name);
		Assert.Equal(new object[] { attacker }, Asm.currentAttackers);
		Act("tap Full Assault");
		CommitArmour(true);
		Assert.Equal(attacker.GetInfantry().ToString(), Asm.attackerInfantryLabel.text);
		Act("tap Combat Summary");
		Assert.True(Asm.combatSummaryPanel.isVisible);

		// Armour 1 shot, then infantry 3 shots at the defender and its 2 back: 6 6 6 1 hit, 6 1 hits once.
		UnityEngine.Random.Generator = new Dice(6, 6, 6, 1, 6, 1);
		Act("tap Commit");
		Act("tap Commit");
		Act("tap Commit");
		Assert.Equal("Assign Hits", Asm.commitButtonLabel.text);
		Act("tap Commit");
		HitManager hits = Asm.hitAssignScreen;
		Assert.True(hits.isEnabled);
		Assert.Equal(1, attacker.hits);
		Act("tap Undo Hits");
		Assert.Equal(0, attacker.hits);
		Assert.Equal(1, hits.hitsToAllocate);
		Act("tap " + attacker.name);
		Assert.Equal(1, attacker.hits);
		Act("tap Hits Done");
		Assert.Equal(Type.Complete, Asm.currentType);
		Assert.Same(Board.deadCards, defender.GetGridPos());
		Assert.NotNull(GameObject.Find(attacker.name));

		Act("tap " + attacker.name);
		Act("tap Event Commit");
		Assert.Same(Area("E3"), attacker.GetNutsGrid());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Up to four units attack; a fifth only when all come from two divisions (a non-divisional unit counts as one).
	[Theory]
	[InlineData(new[] { 11, 12, 13, 0 }, 11, false)]
	[InlineData(new[] { 11, 11, 11, 11 }, 12, true)]
	[InlineData(new[] { 11, 11, 11, 11 }, 0, true)]
	[InlineData(new[] { 11, 12, 13 }, 12, true)]
	public void AttackerSelectionLimits(int[] chosen, int next, bool allowed)
	{
		ToAlliedCombat();
		List<Card> germans = Units(false).Where(c => !c.data.isArtilleryUnit).ToList();
		Asm.combatAnalysis.ShowPanel(false, false, new List<object>(Units("F3", true)), new List<object>(germans), Area("F3"), null, null, null, false);
		Asm.SetupPanel();
		foreach (int division in chosen)
		{
			Card card = germans.First(c => c.data.division == division && !Asm.currentAttackers.Contains(c));
			Assert.True(Asm.CanPlay(card));
			Asm.AddAttacker(card);
		}
		Assert.Equal(allowed, Asm.CanPlay(germans.First(c => c.data.division == next && !Asm.currentAttackers.Contains(c))));
	}

	// F3's infantry (3 infantry, 1 armour, no Allied artillery on day 1) against F2's panzers (1 infantry, 4 armour, +1 in
	// F2's forest): an assault fights with all three, armour kept back counts 0 and halves the defender's, a bombardment
	// fights with artillery only. A river halves the attacker's total infantry, armour committed or not. Cancel ends it.
	[Theory]
	[InlineData(true, true, false, 3, 1, 1, 5)]
	[InlineData(true, false, false, 3, 0, 1, 2)]
	[InlineData(false, false, false, 0, 0, 0, 0)]
	[InlineData(true, true, true, 1, 1, 1, 4)]
	[InlineData(true, false, true, 1, 0, 1, 2)]
	public void AssaultAgainstBombardmentNumbers(bool assault, bool armour, bool river, int infantry, int armor, int defenderInfantry, int defenderArmor)
	{
		ToAlliedCombat();
		if (river)
		{
			Units("F2", false).Single().SetTerrainType(TerrainModifier.TerritoryType.RIVER);
		}
		OpenAttack("F3", "F2", Units("F3", true).ToArray());
		int artillery, inf, arm;
		Asm.CalculateTotalAttackerNumbers(Asm.currentAttackers, assault, armour, false, out artillery, out inf, out arm);
		Assert.Equal(new[] { 0, infantry, armor }, new[] { artillery, inf, arm });
		Asm.CalculateTotalDefenderNumbers(Asm.defendingCardsList, assault, armour, false, out artillery, out inf, out arm);
		Assert.Equal(new[] { 0, defenderInfantry, defenderArmor }, new[] { artillery, inf, arm });
		Act("tap Cancel Combat");
		Assert.Equal(Type.Complete, Asm.currentType);
	}

	[Fact]
	public void BombardmentEndsAfterTheArtilleryRound()
	{
		ToAlliedCombat();
		OpenAttack("F3", "F2", Units("F3", true).ToArray());
		Act("tap Bombard");
		Act("tap Commit");
		Assert.Equal("Continue", Asm.commitButtonLabel.text);
		Assert.Equal(Type.Complete, Asm.nextType);
	}

	// Hits: every unit takes one before any takes a second, battalions attached to a unit absorb what is left, and Undo
	// takes back the last hit with the battalions' hits, without listing a unit twice; Close spends the battalions.
	[Theory]
	[InlineData(0, 3, 1)]
	[InlineData(1, 3, 0)]
	[InlineData(2, 4, 0)]
	public void HitAssignmentWithUndo(int battalions, int hitCount, int leftToPlace)
	{
		ToAlliedCombat();
		Card first = Units("F3", true).Single(), second = Units("E4", true).Single();
		for (int i = 0; i < battalions; i++)
		{
			Event("737th Tank Battalion", "T" + i).EventCardSelection(second);
		}
		HitManager hits = Asm.hitAssignScreen;
		hits.Setup(hitCount, new List<object> { first, second }, hits.previousGrid, "");
		hits.isEnabled = true;
		Assert.Equal(new[] { 1, 1, leftToPlace }, new[] { first.hits, second.hits, hits.hitsToAllocate });
		Act("tap Undo Hits");
		Assert.Equal(new[] { 1, 0, hitCount - 1, 2 }, new[] { first.hits, second.hits, hits.hitsToAllocate, hits.validCards.Count });
		hits.AddHit(second);
		Assert.Equal(leftToPlace, hits.hitsToAllocate);
		hits.Close();
		Assert.Empty(second.GetAttachedEventsThatAbsorbHits());
	}

	// A town absorbs the defender's 1st hit, a village its 1st and 3rd, a city its 1st, 3rd and 5th, however many hits
	// the attacker took in between: E4's armour attacks E3, all dice hit; E3 fires 2 artillery first, then the
	// attacker scores 3 armour and 2 infantry hits.
	[Theory]
	[InlineData(TerrainModifier.TerritoryType.TOWN, 1)]
	[InlineData(TerrainModifier.TerritoryType.VILLAGE, 2)]
	[InlineData(TerrainModifier.TerritoryType.CITY, 3)]
	public void TerrainAbsorbsTheDefendersFirstThirdAndFifthHit(TerrainModifier.TerritoryType terrain, int absorbed)
	{
		ToAlliedCombat();
		Card attacker = Units("E4", true).Single(), defender = Units("E3", false).Single();
		Area("E3").AddTerrainToArea(new TerrainCardData { name = "Place", terrainType = terrain });
		defender.SetTerrainType(terrain);
		defender.data.cohesion = attacker.data.cohesion = 9;
		defender.data.artillery = attacker.data.infantry = 2;
		OpenAttack("E4", "E3", attacker);
		Act("tap Full Assault");
		CommitArmour(true);
		UnityEngine.Random.Generator = new Dice(6);
		Fight();
		List<UISprite> marks = Asm.defenderHitAbsorbManager.absorbIndicators;
		Assert.Equal(absorbed, marks.Count(m => m.enabled));
		Assert.Equal(absorbed, marks.Count(m => m.enabled && m.color.Equals(Color.grey)));
		Assert.Equal(5 - absorbed, defender.hits);
	}

	// Blitz is possible for mech attackers in a full assault with armour committed, into a populated area with a free
	// neighbour (or, for the German side, the sixth).
	[Theory]
	[InlineData("E4", TerrainModifier.TerritoryType.VILLAGE, true, true, true)]
	[InlineData("E4", TerrainModifier.TerritoryType.VILLAGE, true, false, false)]
	[InlineData("E4", TerrainModifier.TerritoryType.VILLAGE, false, true, false)]
	[InlineData("E4", TerrainModifier.TerritoryType.NONE, true, true, false)]
	[InlineData("F3", TerrainModifier.TerritoryType.VILLAGE, true, true, false)]
	public void BlitzEligibility(string from, TerrainModifier.TerritoryType terrain, bool assault, bool armour, bool possible)
	{
		ToAlliedCombat();
		Area("E3").AddTerrainToArea(new TerrainCardData { name = "Place", terrainType = terrain });
		OpenAttack(from, "E3", Units(from, true).ToArray());
		Act(assault ? "tap Full Assault" : "tap Bombard");
		if (assault)
		{
			CommitArmour(armour);
		}
		Assert.Equal(possible ? "Blitz move possible" : "", Asm.blitzPossibleLabel.text);
	}

	// The attacker's sixes in the armour round give blitz moves: the mech unit blitzes past E3 into D3, and its card
	// shows in D3's list after the combat.
	[Fact]
	public void AttackersArmourSixesGiveABlitz()
	{
		ToAlliedCombat();
		Card mech = Units("E4", true).Single();
		Units("E3", false).Single().data.cohesion = 9;
		Area("E3").AddTerrainToArea(new TerrainCardData { name = "Place", terrainType = TerrainModifier.TerritoryType.VILLAGE });
		OpenAttack("E4", "E3", mech);
		Act("tap Full Assault");
		CommitArmour(true);
		UnityEngine.Random.Generator = new Dice(6);
		Act("tap Commit");
		Act("tap Commit");
		Assert.True(Asm.blitzButton.activeSelf);
		Act("tap Blitz");
		Act("tap " + mech.name);
		Act("tap Commit Blitz");
		Act("tap D3");
		Act("tap Yes");
		Assert.Same(Area("D3"), mech.GetNutsGrid());
		Fight();
		Act("tap D3");
		Assert.NotNull(GameObject.Find(mech.name));
	}

	// A unit dragged from the hand onto its entry, held by the enemy, attacks it alone and, winning, advances into it.
	[Fact]
	public void HandUnitAttacksIntoItsOccupiedEntryAndAdvances()
	{
		ToAlliedCombat(Phase.AMERICAN_DRAW_AND_REINFORCEMENT);
		Act("tap Units");
		Card card = Decks.alliedHandGrid.cards.OfType<Card>().First(c => c.isUnit && c.data.mechanized);
		Nuts_GridPosition entry = Board.getNutsGrid((int)card.data.entryPoint.x, (int)card.data.entryPoint.y);
		Units(entry.name, true).ForEach(c => Board.PlaceCard(c, Area("D4")));
		Board.PlaceCard(Units("E3", false).Single(), entry);
		entry.reinforcedToThisTurn = false;
		card.EvaluateIsPlaceable(true);
		Act("drag " + card.name + " to " + entry.name);
		Act("tap Yes");
		Assert.Equal(new object[] { card }, Asm.currentAttackers);
		Act("tap Full Assault");
		CommitArmour(true);
		UnityEngine.Random.Generator = new Dice(6);
		Fight();
		Act("tap " + card.name);
		Act("tap Event Commit");
		Assert.Same(entry, card.GetNutsGrid());
		Assert.False(card.inEventPanel);
	}

	// A coordinated attack from two areas (a famous general's division in F3 brings in E4): units of both areas are
	// picked, the first Commit opens the attack type, and the combat runs.
	[Fact]
	public void CoordinatedAttackFromTwoAreas()
	{
		ToAlliedCombat();
		Card a = Units("F3", true).Single(), b = Units("E4", true).Single();
		Card general = Event("Famous General: Gavin");
		general.eventData.playOn = EventCardData.PlayOn.Division;
		Board.PlayFamousGeneralCard(general, a.data.division);
		OpenAttack("F3", "E3", a, b);
		Assert.True(Asm.coordinatedCombatSetupUnits.activeSelf);
		Assert.Equal(new object[] { a, b }, Asm.currentAttackers);
		Act("tap Commit");
		Assert.True(Asm.coordinatedCombatSetupType.activeSelf);
		Act("tap Coordinated Full Assault");
		CommitArmour(true, "Coordinated Commit Armor");
		Assert.Equal((a.GetArmor() + b.GetArmor()).ToString(), Asm.attackerArmorLabel.text);
		UnityEngine.Random.Generator = new Dice(6);
		Fight();
		Assert.Empty(Units("E3", false));
	}

	// Attacks as the German AI sets them up: E3 and F2 (3 infantry) against F3, then against E4.
	static string GermanInfantryAgainst(string area)
	{
		List<object> germans = new List<object>(Units("E3", false).Concat(Units("F2", false)));
		Asm.combatAnalysis.ShowPanel(false, false, new List<object>(Units(area, true)), germans, Area(area), null, null, null, false);
		Asm.SetupPanel();
		Asm.AddAttackers(germans);
		return Asm.attackerInfantryLabel.text;
	}

	// Fortified Position halves the German infantry attacking its area, and only there.
	[Fact]
	public void FortifiedPositionHalvesGermanInfantryOnlyWhereItStands()
	{
		ToAlliedCombat();
		Area("F3").gridPosition.AddCardToArea(Event("Fortified Position"));
		Assert.Equal("2", GermanInfantryAgainst("F3"));
		Assert.Equal("3", GermanInfantryAgainst("E4"));
	}

	// Seed 18, human Allied: on day 13 the German AI's Panzer Scare sends D5's lone defender out of the defence, and the
	// artillery hits open the hit panel with no card; Hits Done shows, closes it and the AI's next attack opens.
	[Fact]
	public void HitPanelWithNoUnitToHitCloses()
	{
		NewGame(18);
		for (int i = 0; i < 15; i++)
		{
			Next();
		}
		Assert.Equal("Defending grid D5", Asm.combatTitleLabel.text);
		Act("tap Commit");
		Act("tap Commit");
		HitManager hits = Asm.hitAssignScreen;
		Assert.True(hits.isEnabled);
		Assert.Empty(hits.validCards);
		Act("tap Hits Done");
		Assert.False(hits.isEnabled);
		Assert.Equal("Defending grid F3", Asm.combatTitleLabel.text);
	}

	// A sole unit that Propaganda Leaflets have brought to zero cohesion takes none of the hits, and Hits Done shows.
	[Fact]
	public void HitPanelWithASoleUnitAtZeroCohesionCanClose()
	{
		ToAlliedCombat();
		Card unit = Units("F3", true).Single();
		for (int i = 0; CohesionCheck.ValueForCard(unit) > 0; i++)
		{
			Card leaflets = Event("Propaganda Leaflets", "L" + i);
			leaflets.eventData.statModifierToPlay.cohesionChange = -1;
			leaflets.EventCardSelection(unit);
		}
		HitManager hits = Asm.hitAssignScreen;
		hits.Setup(2, new List<object> { unit }, hits.previousGrid, "");
		Assert.True(System.Threading.Tasks.Task.Run(() => hits.isEnabled = true).Wait(10000));
		Assert.Equal(new[] { 0, 2 }, new[] { unit.hits, hits.hitsToAllocate });
		Assert.True(hits.hitContinueButton.gameObject.activeSelf);
	}

	// The human's Friendly Fire, played in the event interrupt of a German attack, leaves the hand.
	[Fact]
	public void FriendlyFireLeavesTheHand()
	{
		ToAlliedCombat(Phase.GERMAN_COMBAT);
		Card friendlyFire = Event("Friendly Fire");
		Decks.alliedHandGrid.AddCardToArea(friendlyFire);
		GermanInfantryAgainst("F3");
		Asm.EventInterrupt();
		friendlyFire.EventCardSelection(Units("E3", false).Single());
		Assert.DoesNotContain(friendlyFire, Decks.alliedHandGrid.cards);
	}
}
