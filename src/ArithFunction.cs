/*
 * Turns a parsed call token of the form name(parameter) into a leaf of the arithmetic expression
 * tree and evaluates it to a float, using 1.0 for true and 0.0 for false. The constructor reads
 * the token once. It keeps a trimmed text parameter for names that take one, and it sets the
 * notifier type and whether the function needs a unit or a location. findValueWithContext then
 * picks one of two switches by whether that text parameter is empty, and dispatches on the name to
 * helpers. The helpers read the "card" or "nutsGridLocation" entry from the context dictionary, or
 * look up a manager object in the scene. Unknown names and most missing context entries give 0.0.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/**
 * Last class in chain of arithmetic (see comments at the top of ArithExpr)
 * Only holds one variable, but is what gives the arithmetic in the form "function(variable)" (e.g. not(xOrY)).
 */
public class ArithFunction : ArithExpr {

    /// <summary>
    /// Function name from the token. Both the constructor checks and the two dispatch switches in
    /// findValueWithContext match on it exactly, so letter case matters.
    /// </summary>
    private string name;

    /// <summary>
    /// Trimmed text parameter, such as "ALLIED" or "RIVER". An empty value means the function has
    /// no string parameter, and findValueWithContext then uses its second switch.
    /// </summary>
    private string stringParam;
    /// <summary>
    /// Sub-expression built from the parameter. It is set only when a parameter was given to a name
    /// outside every string-parameter list; stringParam is then cleared.
    /// </summary>
    private Evaluator param;
    /// <summary>
    /// Reported by needsUnit. It is set either for the string-parameter unit functions, or for the
    /// listed no-parameter unit functions when no usable parameter was given.
    /// </summary>
    private bool functionNeedsUnit;
    /// <summary>
    /// Reported by needsLocation. Set on the same terms as functionNeedsUnit, for location-based
    /// functions, and for currentWeather only with CLEAR or FOGGY.
    /// </summary>
    private bool functionNeedsLocation;

	// ----------------------------------------------------------------------------------

	public ArithFunction (CallToken definition) {
		this.name = definition.tokenName;
		// Becomes true as soon as a non-empty parameter is found. While it stays false, the
		// no-parameter lists at the end of the constructor decide the needs flags.
		bool parseParam = false;
		// Only a token with exactly one non-null parameter is read here. Zero or several
		// parameters leave parseParam false, so the name is handled as a no-parameter function.
		if (definition.tokenParams.Count == 1 && definition.tokenParams[0] != null)
		{
			// Trimming lets " MOVING " match the case labels below. A parameter that is only
			// whitespace becomes empty and is treated as absent.
			this.stringParam = definition.tokenParams [0].ToString ().Trim ();
			if (this.stringParam != null && this.stringParam != string.Empty) {
				// It is simpler to check all the string_param based function cases first
				parseParam = true;
				// For unitPerformingAction the parameter only selects the notifier type, and
				// evaluation always returns 1.0. An unlisted action word leaves notifierType as it
				// was.
				if (this.name.Equals ("unitPerformingAction")) {
					switch (this.stringParam) {
					case "MOVING":
						this.notifierType = ArithExpr.NotifierType.UNIT_MOVED;
						break;
					case "ATTACKING":
						this.notifierType = ArithExpr.NotifierType.UNIT_ATTACKED;
						break;
					case "BLITZED":
						this.notifierType = ArithExpr.NotifierType.UNIT_BLITZED;
						break;
					case "ATTACKED_BY_UNITS":
						this.notifierType = ArithExpr.NotifierType.UNIT_ATTACKED_BY_UNITS;
						break;
					case "UNITS_IN_ATTACK":
						this.notifierType = ArithExpr.NotifierType.UNITS_IN_ATTACK;
						break;
					default:
						break;
					}
				} else if (this.name.Equals ("unitSide") || this.name.Equals ("unitGetState") || this.name.Equals ("unitCurrentAreaHasTerrain"))
					this.functionNeedsUnit = true;
				else if (this.name.Equals ("currentWeather")) {
					// Weather functions always use the WEATHER notifier. Only CLEAR and FOGGY ask
					// for a location, because getCurrentWeather can answer FOUL without one.
					this.notifierType = ArithExpr.NotifierType.WEATHER;
					if (this.stringParam == "CLEAR" || this.stringParam == "FOGGY") {
						this.functionNeedsLocation = true;
					}
				} else if (this.name.Equals ("locationContainsTerrain") || this.name.Equals ("supplyForSide") ||
						this.name.Equals ("gridSuitiableForByPass") || this.name.Equals ("locationGetState"))
					this.functionNeedsLocation = true;
				else if (this.name.Equals ("globalCardPlayed") || this.name.Equals ("divisionTwoDeadAtLeastOneInPlay") ||
						this.name.Equals ("attackingSector") || this.name.Equals ("attackDivisionCount")) {
					
				} else {
					// reset this as we have something, but not suitable for STRING_PARAM functions
					this.stringParam = string.Empty;
					// A name that matches none of the lists treats its parameter as an expression.
					// stringParam is cleared, so evaluation goes through the second switch.
					// Because parseParam is already true, the no-parameter branch below does not
					// run, so, for example, unitIsMech(x) gets no needs-unit flag.
					string inputString = definition.tokenParams [0].ToString ();
					if (inputString.Length == 0) {
						this.param = null;
					} else {
						this.param = new Evaluator (inputString);
					}
				}
			}
		}
		// Reached when the token had no usable parameter. The needs flags are set here only for
		// the listed names; every other name keeps both flags false.
		if (!parseParam) {
			this.stringParam = string.Empty;
			if (this.name.Equals("unitIsMech") || this.name.Equals("unitMovementPoints") ||
					this.name.Equals("unitIsNotZeroDivision") || this.name.Equals("unitInRowThreeToFive")) {
				this.functionNeedsUnit = true;
			} else if (this.name.Equals("locationOrAdjacentContainsSS") || this.name.Equals("locationRow") ||
					this.name.Equals("locationUnitCount") || this.name.Equals("hasAxisAdjacent") ||
					this.name.Equals("axisMechUnitsAdjacentInTwoAreasAndCanAttack") ||
					this.name.Equals("terrainLocationOccupiedByAlliedUnits")) {
				this.functionNeedsLocation = true;
			}
		}
	}

	// -------------------------------------------------------------------------------------------------------------

	public override NotifierType findNotifierType() {
		// notifierType is not assigned in this class outside the constructor's
		// unitPerformingAction and currentWeather cases; for other names it holds whatever value
		// ArithExpr gives it.
		return notifierType;
	}

	// -------------------------------------------------------------------------------------------------------------

	public override float findValueWithContext (Dictionary<string, object> context)
	{
		// Default result. Any name that matches no case in the selected switch returns 0.0. So
		// does a string-parameter name evaluated with an empty parameter, such as unitSide().
		float returnValue = 0.0f;
		// A non-empty stringParam means the constructor recognised a string-parameter function, so
		// only those names are dispatched here.
		if (this.stringParam != string.Empty) {
			// It is simpler to check all the string_param based function cases first
			switch (this.name) {
			case "unitSide":
				return getUnitSideRet (context);
			case "unitGetState":
				return getUnitGetState (context);
			case "locationContainsTerrain":
				return getLocationContainsTerrain(context);
			case "unitCurrentAreaHasTerrain":
				return getUnitCurrentAreaHasTerrain(context);
			case "currentWeather":
				return getCurrentWeather(context);
			case "supplyForSide":
				return getSupplyForSide(context);
			case "locationGetState":
				return getLocationGetState(context);
			// The action itself was already encoded in notifierType, so evaluating the node only
			// confirms the event with 1.0.
			case "unitPerformingAction":
				return 1.0f;
			case "attackDivisionCount":
				return getAttackDivisionCount (context);
			case "gridSuitiableForByPass":
				return getGridSuitiableForByPass (context);
			case "globalCardPlayed":
				return getGlobalCardPlayed (context);
			case "divisionTwoDeadAtLeastOneInPlay":
				return getDivisionTwoDeadAtLeastOneInPlay (context);
			case "attackingSector":
				return getAttackingSector (context);
			}
		} else {
			// No-parameter functions. Their answers come from the context's "card" or
			// "nutsGridLocation" entry, or from scene managers.
			switch (this.name) {
			case "unitIsMech":
				object cardObj = null;
				Card card = null;
				// A missing "card" entry breaks out of the switch and falls back to returnValue,
				// which is 0.0.
				if (context.TryGetValue ("card", out cardObj)) {
					card = cardObj as Card;
					return card.data.mechanized ? 1.0f : 0.0f;
				}
				break;
			case "unitMovementPoints":
				object unitMovesCardObj = null;
				Card movesCard = null;
				if (context.TryGetValue ("card", out unitMovesCardObj)) {
					movesCard = unitMovesCardObj as Card;
					// Returns the card's movesThisTurn count as a float, so it can be compared
					// numerically in a larger expression rather than only used as true or false.
					return movesCard.movesThisTurn;
				}
				break;
			case "famousUSGeneralInPlay":
				// Found in the scene on every evaluation. The result is 1.0 when at least one
				// famous general in the manager's list passes the FindAllied filter.
				FamousGeneralManager mgr = GameObject.FindObjectOfType<FamousGeneralManager> ();
				List<Card> availGenerals = mgr.famousGeneralList.FindAll(Nuts_GridPosition.FindAllied);
				return (availGenerals != null && availGenerals.Count > 0) ? 1.0f : 0.0f;
			case "locationOrAdjacentContainsSS":
				object gridLoc1 = null;
				// The location entry is cast directly to Nuts_GridPosition, so the context must
				// store that type under "nutsGridLocation".
				if (context.TryGetValue ("nutsGridLocation", out gridLoc1)) {
					Nuts_GridPosition location = (Nuts_GridPosition)gridLoc1;
					return getLocationOrAdjacentContainsSS (location);
				}
				break;
			case "locationRow":
				return getLocationRow (context);
			case "getDeadCards":
				GameGridManager ggmCards = GameObject.FindObjectOfType<GameGridManager> ();
				// Gives 1.0 when the dead pile holds at least one card that passes FindUnits, and
				// ignores side.
				return (ggmCards.deadCards.FindAllCount(Nuts_GridPosition.FindUnits) > 0) ? 1.0f : 0.0f;
			case "locationUnitCount":
				return getLocationUnitCount (context);
			case "armorFiveOrFiveOSixthTigerBattalionInAttack":
				return getArmorFiveor506thTigerBattalionInAttack (context);
			case "hasAxisAdjacent":
				return getAxisAdjacent (context);
			case "axisMechUnitsAdjacentInTwoAreasAndCanAttack":
				return getAxisMechUnitsAdjacentInTwoAreasAndCanAttack (context);
			case "alliedMechInDeadPile":
				return getAlliedMechInDeadPile (context);
			case "terrainLocationOccupiedByAlliedUnits":
				return getTerrainLocationOccupiedByAlliedUnits (context);
			case "unitIsNotZeroDivision":
				return getUnitIsNotZeroDivision (context);
			case "unitInRowThreeToFive":
				return getUnitInRowThreeToFive (context);
			case "fogInPlay":
				return getFogInPlay (context);
			}
		}
		return returnValue;
	}

	// -------------------------------------------------------------------------------------------------------------

	public override string toString() {
		// Builds a readable form of the call, for example "unitSide(ALLIED)", "name(expr)" or
		// "unitIsMech()". The branches are checked in order from most parts to fewest.
		if (this.stringParam != string.Empty && this.param != null) {
			return this.name + "(" + this.stringParam + "," + this.param + ")";
		} else if (this.stringParam != string.Empty) {
			return this.name + "(" + this.stringParam + ")";
		} else if (this.param != null) {
			return this.name + "(" + this.param.toString () + ")";
		} else {
			return this.name + "()";
		}
	}

	// -------------------------------------------------------------------------------------------------------------

	public override bool needsUnit() {
		// Set once in the constructor and never changed afterwards.
		return this.functionNeedsUnit;
	}

	// -------------------------------------------------------------------------------------------------------------

	public override bool needsLocation() {
		// Set once in the constructor, as for needsUnit.
		return this.functionNeedsLocation;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getUnitSideRet (Dictionary<string, object> context) {
		// Only "ALLIED" and "AXIS" are recognised; any other parameter gives 0.0. A card that is
		// not a unit gives 0.0 for both sides, so the two answers are not simply opposites.
		object cardObj = null;
		switch (this.stringParam) {
		case "ALLIED":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				if (!currentCard.isUnit)
					return 0.0f;
				return currentCard.isAllied ? 1.0f : 0.0f;
			}
			break;
		case "AXIS":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				if (!currentCard.isUnit)
					return 0.0f;
				return currentCard.isAllied ? 0.0f : 1.0f;
			}
			break;
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getUnitIsNotZeroDivision (Dictionary<string, object> context) {
		object cardObj = null;
		if (context.TryGetValue ("card", out cardObj)) {
			Card currentCard = cardObj as Card;
			// A card counts only if it is a unit and its division number is not 0. A unit of
			// division 0 gives 0.0, while division 3 gives 1.0.
			return (currentCard.isUnit && currentCard.data.division != 0) ? 1.0f : 0.0f;
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getUnitInRowThreeToFive (Dictionary<string, object> context) {
		object cardObj = null;
		Card currentCard = null;
		if (context.TryGetValue ("card", out cardObj)) {
			currentCard = cardObj as Card;
			Nuts_GridPosition gridPos = currentCard.GetNutsGrid ();
			// The row range is inclusive. y values of 3, 4 and 5 give 1.0, while 2 or 6 give 0.0.
			// A card whose GetNutsGrid returns null also gives 0.0.
			return (gridPos != null && (gridPos.y == 3 || gridPos.y == 4 || gridPos.y == 5)) ? 1.0f : 0.0f;
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getLocationGetState (Dictionary<string, object> context) {
		object gridLocObj = null;
		// Unlike the unit form IN_NORTH, this reads the location from the context. An invalid grid
		// gives 0.0 for both IN_NORTH and IN_SOUTH, so IN_SOUTH is not just the negation of
		// IN_NORTH.
		switch (this.stringParam) {
		case "IN_NORTH":
			if (context.TryGetValue ("nutsGridLocation", out gridLocObj)) {
				Nuts_GridPosition gridPos = (Nuts_GridPosition)gridLocObj;
				if (Nuts_GridPosition.GridIsValid(gridPos))
					return gridPos.IsNorth () ? 1.0f : 0.0f;
				return 0.0f;
			}
			break;
		case "IN_SOUTH":
			if (context.TryGetValue ("nutsGridLocation", out gridLocObj)) {
				Nuts_GridPosition gridPos = (Nuts_GridPosition)gridLocObj;
				if (Nuts_GridPosition.GridIsValid(gridPos))
					return !gridPos.IsNorth () ? 1.0f : 0.0f;
				return 0.0f;
			}
			break;
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getUnitGetState (Dictionary<string, object> context) {
		object cardObj = null;
		switch (this.stringParam) {
		// A cohesion check is required once the card has at least one hit: hits of 1 give 1.0, and
		// hits of 0 give 0.0.
		case "REQUIRE_COHESION_CHECK":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				return (currentCard.hits > 0) ? 1.0f : 0.0f;
			}
			break;
		case "ATTACKED_BY_SS_LAST_TURN":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				return currentCard.attackedBySSUnitLastTurn ? 1.0f : 0.0f;
			}
			break;
		case "HIT_FROM_ARTILLERY_ATTACK":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				return currentCard.hitFromArtilleryAttack ? 1.0f : 0.0f;
			}
			break;
		case "IS_SS":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				return currentCard.data.isSS ? 1.0f : 0.0f;
			}
			break;
		case "IS_ARTILLERY":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				return currentCard.data.isArtilleryUnit ? 1.0f : 0.0f;
			}
			break;
		// These cases take the grid from the card's own position rather than from the context.
		// They use the same validity guard as getLocationGetState.
		case "IN_NORTH":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				Nuts_GridPosition gridPos = currentCard.GetNutsGrid ();
				if (Nuts_GridPosition.GridIsValid(gridPos))
					return gridPos.IsNorth () ? 1.0f : 0.0f;
				return 0.0f;
			}
			break;
		case "IN_SOUTH":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				Nuts_GridPosition gridPos = currentCard.GetNutsGrid ();
				if (Nuts_GridPosition.GridIsValid(gridPos))
					return !gridPos.IsNorth () ? 1.0f : 0.0f;
				return 0.0f;
			}
			break;
		case "FAMOUS_GENERAL_ATTACHED":
			if (context.TryGetValue ("card", out cardObj)) {
				Card currentCard = cardObj as Card;
				// Only unit cards can report an attached general. Any other card, or a missing
				// card entry, gives 0.0.
				if (currentCard.isUnit && currentCard.FamousGeneralAttached (false, true))
					return 1.0f;
			}
			return 0.0f;
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getLocationContainsTerrain (Dictionary<string, object> context) {
		object gridLocObj = null;
		if (context.TryGetValue ("nutsGridLocation", out gridLocObj)) {
			Nuts_GridPosition gridPos = (Nuts_GridPosition)gridLocObj;
			// The foreach loops below cast each element to TerrainCardData, so the list returned
			// for FindTerrain must hold only that type. Each case returns 1.0 at the first
			// matching terrain card.
			List<object> terrainCards = gridPos.FindAll (Nuts_GridPosition.FindTerrain);
			switch (this.stringParam) {
			case "RIVER":
				// River matching skips the terrain card named "Our River". A location whose only
				// river card has that name gives 0.0.
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.RIVER &&
					    terrainCardData.name != "Our River")
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "FOREST":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.FOREST)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "RIDGE":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.RIDGE)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "CITY":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.CITY)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "TOWN":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.TOWN)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "VILLAGE":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.VILLAGE)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "BRIDGE":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					// A bridge counts only while the grid's bridge is not destroyed. The four
					// named terrain cards are excluded even when bridged.
					if (terrainCardData.isBridged && !gridPos.bridgeIsDestroyed) {
						if (terrainCardData.name != "Our River" && terrainCardData.name != "St. Vith" &&
						    terrainCardData.name != "Diekirch" && terrainCardData.name != "Clervaux")
							return 1.0f; // read down as we always return, true or false from here
					}
				}
				break;
			case "BUILT_BRIDGE":
				// Checks the grid's bridgeCard rather than the terrain cards, so it reports a
				// bridge placed on the grid and not printed terrain.
				if (gridPos.bridgeCard != null)
					return 1.0f;
				break;
			}
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getUnitCurrentAreaHasTerrain (Dictionary<string, object> context) {
		object cardObj = null;
		// The result is 0.0 whenever no GameGridManager is found in the scene. Beyond that check
		// the manager is not otherwise read here.
		GameGridManager ggm = GameObject.FindObjectOfType<GameGridManager> ();
		if (ggm != null && context.TryGetValue ("card", out cardObj)) {
			Card currentCard = cardObj as Card;
			List<object> terrainCards = null;
			if (currentCard != null && currentCard.GetNutsGrid () != null) {
				Nuts_GridPosition gridPos = currentCard.GetNutsGrid ();
				terrainCards = gridPos.FindAll (Nuts_GridPosition.FindTerrain);
			}
			// A missing card, or a card with no grid, leaves terrainCards null and gives 0.0
			// before any terrain case is tried.
			if (terrainCards == null)
				return 0.0f;
			switch (this.stringParam) {
			// Unlike getLocationContainsTerrain, river matching here does not exclude "Our River",
			// and there is no bridge-destroyed check.
			case "RIVER":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.RIVER)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "FOREST":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.FOREST)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "RIDGE":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.RIDGE)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "CITY":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.CITY)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "TOWN":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.TOWN)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "VILLAGE":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.terrainType == TerrainModifier.TerritoryType.VILLAGE)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			// BRIDGED_ANY and BRIDGED_TERRAIN give the same result: 1.0 if any terrain card in the
			// card's area has isBridged set.
			case "BRIDGED_ANY":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.isBridged)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			case "BRIDGED_TERRAIN":
				foreach (TerrainCardData terrainCardData in terrainCards) {
					if (terrainCardData.isBridged)
						return 1.0f; // read down as we always return, true or false from here
				}
				break;
			}
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getCurrentWeather (Dictionary<string, object> context) {
		WeatherManager wMgr = GameObject.FindObjectOfType<WeatherManager> ();
		object obj = null;
		if (context.TryGetValue ("nutsGridLocation", out obj)) {
			Nuts_GridPosition location = (Nuts_GridPosition)obj;
			switch (this.stringParam) {
			case "CLEAR":
				// CLEAR needs clear global weather and also no fog at this location. A clear day
				// with local fog therefore gives CLEAR 0.0 and FOGGY 1.0.
				return (wMgr.WeatherClear && !wMgr.FogAtLocation(location)) ? 1.0f : 0.0f;
			case "FOGGY":
				return wMgr.FogAtLocation(location) ? 1.0f : 0.0f;
			case "FOUL":
				return (!wMgr.WeatherClear) ? 1.0f : 0.0f;
			}
		} else if (this.stringParam == "FOUL") {
			return (!wMgr.WeatherClear) ? 1.0f : 0.0f;
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getSupplyForSide (Dictionary<string, object> context) {
		object gridLocObj = null;
		if (context.TryGetValue ("nutsGridLocation", out gridLocObj)) {
			Nuts_GridPosition gridPos = (Nuts_GridPosition)gridLocObj;
			// Reads the grid's supply flag for the named side. Any other parameter gives 0.0.
			switch (this.stringParam) {
			case "AXIS":
				return gridPos.axisSupply ? 1.0f : 0.0f;
			case "ALLIED":
				return gridPos.alliedSupply ? 1.0f : 0.0f;
			}
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getFogInPlay (Dictionary<string, object> context) {
		AttackSetupManager mgr = GameObject.FindObjectOfType<AttackSetupManager> ();
		WeatherManager wMgr = GameObject.FindObjectOfType<WeatherManager> ();
		// Ignores the context and checks fog at the grid the attack setup marks as defending.
		return wMgr.FogAtLocation(mgr.defendingNutsGrid) ? 1.0f : 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getAttackDivisionCount (Dictionary<string, object> context) {
		AttackSetupManager mgr = GameObject.FindObjectOfType<AttackSetupManager> ();
		// Only "ALLIED" is handled. It counts the divisions of the attackers when the attack is
		// Allied, and of the defenders otherwise. So it always counts the Allied side of the
		// current attack, and any other parameter gives 0.0.
		switch (this.stringParam) {
		case "ALLIED":
			if (mgr.isAttackAllied) {
				return getDivisionCount (mgr.currentAttackers);
			} else {
				return getDivisionCount (mgr.defendingCardsList);
			}
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private int getDivisionCount (List<object> cards) {
		// Counts distinct division numbers among unit cards, and non-units are skipped. For
		// example, unit cards of divisions 1, 1 and 2 give 2. Division 0 is counted like any other
		// number.
		int retValue = 0;
		List<int> foundDivisions = new List<int> ();
		foreach (Card card in cards) {
			if (card.isUnit && !foundDivisions.Contains(card.data.division)) {
				foundDivisions.Add (card.data.division);
				retValue++;
			}
		}
		return retValue;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getLocationOrAdjacentContainsSS (Nuts_GridPosition location) {
		// Checks the location itself and then its four neighbours. The || chain stops at the first
		// hit, and each GridIsValid guard runs before ContainsSS_Unit is called on that grid.
		if ((Nuts_GridPosition.GridIsValid(location) && location.ContainsSS_Unit ()) ||
				(Nuts_GridPosition.GridIsValid(location.gridAbove) && location.gridAbove.ContainsSS_Unit ()) ||
				(Nuts_GridPosition.GridIsValid(location.gridBelow) && location.gridBelow.ContainsSS_Unit ()) ||
				(Nuts_GridPosition.GridIsValid(location.gridLeft) && location.gridLeft.ContainsSS_Unit ()) ||
				(Nuts_GridPosition.GridIsValid(location.gridRight) && location.gridRight.ContainsSS_Unit ()))
			return 1.0f;
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getGridSuitiableForByPass (Dictionary<string, object> context) {
		object gridLocObj = null;
		if (context.TryGetValue ("nutsGridLocation", out gridLocObj)) {
			Nuts_GridPosition gridPos = (Nuts_GridPosition)gridLocObj;
			bool isAllied = false;
			// Only "AXIS" and "ALLIED" choose a side; any other parameter falls back to Axis
			// (isAllied false).
			if (this.stringParam == "AXIS") {
				isAllied = false;
			} else if (this.stringParam == "ALLIED") {
				isAllied = true;
			}
			// A bypass is possible only when the opposing side has at least one unit in this grid.
			// Cards of that side that are not units are filtered out next.
			List<object> enemyCardsInGrid = gridPos.GetCardsOfSide (!isAllied);
			if (enemyCardsInGrid != null && enemyCardsInGrid.Count > 0) {
				enemyCardsInGrid = enemyCardsInGrid.FindAll (Nuts_GridPosition.FindUnits);
				if (enemyCardsInGrid != null && enemyCardsInGrid.Count > 0) {
					// Neighbours are tried in the order left, right, above, below. The first valid
					// neighbour whose GetMechSuitiableForBypass list is non-empty gives 1.0.
					if (Nuts_GridPosition.GridIsValid (gridPos.gridLeft)) {
						List<object> suitableLeft = gridPos.gridLeft.GetMechSuitiableForBypass (isAllied, true);
						if (suitableLeft != null && suitableLeft.Count > 0)
							return 1.0f;
					}
					if (Nuts_GridPosition.GridIsValid (gridPos.gridRight)) {
						List<object> suitableRight = gridPos.gridRight.GetMechSuitiableForBypass (isAllied, true);
						if (suitableRight != null && suitableRight.Count > 0)
							return 1.0f;
					}
					if (Nuts_GridPosition.GridIsValid (gridPos.gridAbove)) {
						List<object> suitableAbove = gridPos.gridAbove.GetMechSuitiableForBypass (isAllied, true);
						if (suitableAbove != null && suitableAbove.Count > 0)
							return 1.0f;
					}
					if (Nuts_GridPosition.GridIsValid (gridPos.gridBelow)) {
						List<object> suitableBelow = gridPos.gridBelow.GetMechSuitiableForBypass (isAllied, true);
						if (suitableBelow != null && suitableBelow.Count > 0)
							return 1.0f;
					}
				}
			}
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getGlobalCardPlayed (Dictionary<string, object> context) {
		GameGridManager ggm = GameObject.FindObjectOfType<GameGridManager> ();
		// stringParam is used as the card name to look for on the global grid.
		if (ggm.globalGrid.ContainsCardOfName (this.stringParam))
			return 1.0f;
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getHasNeighboursOfSide (Nuts_GridPosition location, bool isAllied) {
		// Gives 1.0 when any valid neighbour reports HasEnemies for the given side relative to
		// this location, and 0.0 when no neighbour does.
		if ((Nuts_GridPosition.GridIsValid(location.gridAbove) && location.gridAbove.HasEnemies(isAllied, location)) ||
				(Nuts_GridPosition.GridIsValid(location.gridBelow) && location.gridBelow.HasEnemies(isAllied, location)) ||
				(Nuts_GridPosition.GridIsValid(location.gridLeft) && location.gridLeft.HasEnemies(isAllied, location)) ||
				(Nuts_GridPosition.GridIsValid(location.gridRight) && location.gridRight.HasEnemies(isAllied, location)))
			return 1.0f;
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getLocationRow (Dictionary<string, object> context) {
		object obj = null;
		if (context.TryGetValue ("nutsGridLocation", out obj)) {
			Nuts_GridPosition location = (Nuts_GridPosition)obj;
			// Returns the row number itself, so a location in row 4 gives 4.0. A missing location
			// gives -1.0, which differs from the usual 0.0 fallback and keeps it apart from any
			// real row 0.
			return location.y;
		}
		return -1.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getLocationUnitCount (Dictionary<string, object> context) {
		object obj = null;
		if (context.TryGetValue ("nutsGridLocation", out obj)) {
			Nuts_GridPosition location = (Nuts_GridPosition)obj;
			// Sums GetFriendlyUnitCount for both flag values. A location holding 2 units counted
			// under true and 3 under false gives 5.0.
			return location.GetFriendlyUnitCount(true) + location.GetFriendlyUnitCount(false);
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getAxisAdjacent (Dictionary<string, object> context) {
		object obj = null;
		if (context.TryGetValue ("nutsGridLocation", out obj)) {
			Nuts_GridPosition location = (Nuts_GridPosition)obj;
			// Counts only with GetFriendlyUnitCount(false) on the four valid neighbours. The
			// location itself is not checked.
			return (((Nuts_GridPosition.GridIsValid(location.gridAbove) && location.gridAbove.GetFriendlyUnitCount (false) > 0))  ||
				(Nuts_GridPosition.GridIsValid(location.gridBelow) && location.gridBelow.GetFriendlyUnitCount (false) > 0)  ||
				(Nuts_GridPosition.GridIsValid(location.gridLeft) && location.gridLeft.GetFriendlyUnitCount (false) > 0)  ||
				(Nuts_GridPosition.GridIsValid(location.gridRight) && location.gridRight.GetFriendlyUnitCount (false) > 0)) ? 1.0f : 0.0f;
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getDivisionTwoDeadAtLeastOneInPlay (Dictionary<string, object> context) {
		bool isAllied = false;
		// Any parameter other than "ALLIED" leaves isAllied false and checks the Axis dead pile.
		switch (this.stringParam) {
		case "AXIS":
			isAllied = false;
			break;
		case "ALLIED":
			isAllied = true;
			break;
		}

		GameGridManager ggm = GameObject.FindObjectOfType<GameGridManager> ();
		Dictionary<int,int> divisionsDead = new Dictionary<int, int> ();
		List<object> deadCards = null;
		if (isAllied) {
			deadCards = ggm.deadCards.FindAll (Nuts_GridPosition.FindAllied);
		} else {
			deadCards = ggm.deadCards.FindAll (Nuts_GridPosition.FindAxis);
		}
		deadCards = deadCards.FindAll (Nuts_GridPosition.FindUnits);
		int divisionCount = 0;
		// Tallies dead unit cards by division and skips division 0. For example, two dead cards of
		// division 7 give divisionsDead[7] = 2.
		foreach (Card card in deadCards) {
			if (card.data.division != 0) {
				if (divisionsDead.TryGetValue (card.data.division, out divisionCount)) {
					divisionsDead [card.data.division] = divisionCount + 1;
				} else {
					divisionsDead.Add (card.data.division, 1);
				}
			}
		}
		foreach (KeyValuePair<int, int> deadDivision in divisionsDead) {
			// A division qualifies once it has at least two dead cards. It then gives 1.0 if any
			// active grid still holds a card of that division; otherwise the search moves on to
			// the next division.
			if (deadDivision.Value >= 2) {
				foreach (Nuts_GridPosition gridPos in ggm.activeGrids) {
					if (gridPos.CardsOfDivisionAtGrid (deadDivision.Key) > 0) {
						return 1.0f;
					}
				}
			}
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getAttackingSector (Dictionary<string, object> context) {
		AttackSetupManager aMgr = GameObject.FindObjectOfType<AttackSetupManager> ();
		// With no attacking grids the result is 0.0 for any parameter. Only "NORTH" and "SOUTH"
		// are recognised.
		if (aMgr.attackingNutsGrids != null && aMgr.attackingNutsGrids.Count > 0) {
			if (this.stringParam == "NORTH") {
				foreach (Nuts_GridPosition grid in aMgr.attackingNutsGrids) {
					if (grid.IsNorth ()) {
						// With one attacking grid, being on the requested side is enough. With
						// several grids, a grid on that side counts only if one of the current
						// attackers stands on it, compared with ==.
						if (aMgr.attackingNutsGrids.Count == 1)
							return 1.0f;
						else {
							foreach (Card card in aMgr.currentAttackers) {
								Nuts_GridPosition cardGrid = card.GetNutsGrid ();
								if (grid == cardGrid) {
									return 1.0f;
								}
							}
						}
					}
				}
			} else if (this.stringParam == "SOUTH") {
				foreach (Nuts_GridPosition grid in aMgr.attackingNutsGrids) {
					if (!grid.IsNorth ()) {
						if (aMgr.attackingNutsGrids.Count == 1)
							return 1.0f;
						else {
							foreach (Card card in aMgr.currentAttackers) {
								Nuts_GridPosition cardGrid = card.GetNutsGrid ();
								if (grid == cardGrid) {
									return 1.0f;
								}
							}
						}
					}
				}
			}
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getArmorFiveor506thTigerBattalionInAttack (Dictionary<string, object> context) {
		AttackSetupManager mgr = GameObject.FindObjectOfType<AttackSetupManager> ();
		// Both a full assault and committed armour are required. Then an attack armour value of 5
		// or more gives 1.0, for example 5 gives 1.0 but 4 does not, unless an attacker's name
		// contains "506th Heavy Panzer".
		if (mgr.isFullAssault && mgr.isCommitArmor) {
			if (mgr.GetAttackArmorValue () >= 5) {
				return 1.0f;
			} else {
				foreach (Card card in mgr.currentAttackers) {
					if (card.data.name.Contains ("506th Heavy Panzer")) {
						return 1.0f;
					}
				}
			}
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getAxisMechUnitsAdjacentInTwoAreasAndCanAttack (Dictionary<string, object> context) {
		object gridLocObj = null;
		if (context.TryGetValue ("nutsGridLocation", out gridLocObj)) {
			// The north condition holds if the target grid is north, or if any counted neighbour
			// is north.
			bool northInAttack = false;
			Nuts_GridPosition gridPos = (Nuts_GridPosition)gridLocObj;
			if (gridPos.IsNorth ())
				northInAttack = true;
			// Checked only when GetEnemiesCount(false) on the target grid is above 0.
			if (gridPos.GetEnemiesCount (false) > 0) {
				int unitAttackingCount = 0;
				// Each valid neighbour, taken in the order above, left, below, right, adds one if
				// it holds at least one mechanised Axis card that can attack. For example, a south
				// target with mechanised attackers above (north) and to the left gives a count of
				// 2 with north set after the left grid, so the result is 1.0.
				if (Nuts_GridPosition.GridIsValid (gridPos.gridAbove)) {
					List<object> attackingAxis = gridPos.gridAbove.FindAll (Nuts_GridPosition.AxisThatCanAttack);
					List<object> mechCards = attackingAxis.FindAll (Nuts_GridPosition.FindMechanized);
					if (mechCards != null && mechCards.Count > 0) {
						unitAttackingCount++;
						if (gridPos.gridAbove.IsNorth ())
							northInAttack = true;
						if (unitAttackingCount >= 2 && northInAttack)
							return 1.0f;
					}
				}
				if (Nuts_GridPosition.GridIsValid (gridPos.gridLeft)) {
					List<object> attackingAxis = gridPos.gridLeft.FindAll (Nuts_GridPosition.AxisThatCanAttack);
					List<object> mechCards = attackingAxis.FindAll (Nuts_GridPosition.FindMechanized);
					if (mechCards != null && mechCards.Count > 0) {
						unitAttackingCount++;
						if (gridPos.gridLeft.IsNorth ())
							northInAttack = true;
						if (unitAttackingCount >= 2 && northInAttack)
							return 1.0f;
					}
				}
				if (Nuts_GridPosition.GridIsValid (gridPos.gridBelow)) {
					List<object> attackingAxis = gridPos.gridBelow.FindAll (Nuts_GridPosition.AxisThatCanAttack);
					List<object> mechCards = attackingAxis.FindAll (Nuts_GridPosition.FindMechanized);
					if (mechCards != null && mechCards.Count > 0) {
						unitAttackingCount++;
						if (gridPos.gridBelow.IsNorth ())
							northInAttack = true;
						if (unitAttackingCount >= 2 && northInAttack)
							return 1.0f;
					}
				}
				if (Nuts_GridPosition.GridIsValid (gridPos.gridRight)) {
					List<object> attackingAxis = gridPos.gridRight.FindAll (Nuts_GridPosition.AxisThatCanAttack);
					List<object> mechCards = attackingAxis.FindAll (Nuts_GridPosition.FindMechanized);
					if (mechCards != null && mechCards.Count > 0) {
						unitAttackingCount++;
						if (gridPos.gridRight.IsNorth ())
							northInAttack = true;
						if (unitAttackingCount >= 2 && northInAttack)
							return 1.0f;
					}
				}
			}
		}
		return 0.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getAlliedMechInDeadPile (Dictionary<string, object> context) {
		GameGridManager ggm = GameObject.FindObjectOfType<GameGridManager> ();
		// Returns early on an empty dead pile. After that it needs at least one card passing
		// FindAllied, and among those at least one passing FindMechanized.
		if (ggm.deadCards.Count () == 0)
			return 0.0f;
		List<object> deadCards = ggm.deadCards.FindAll (Nuts_GridPosition.FindAllied);
		if (deadCards == null || deadCards.Count == 0)
			return 0.0f;
		List<object> alliedMechs = deadCards.FindAll (Nuts_GridPosition.FindMechanized);
		if (alliedMechs == null || alliedMechs.Count == 0)
			return 0.0f;
		return 1.0f;
	}

	// -------------------------------------------------------------------------------------------------------------

	private float getTerrainLocationOccupiedByAlliedUnits (Dictionary<string, object> context) {
		object gridLocObj = null;
		if (context.TryGetValue ("nutsGridLocation", out gridLocObj)) {
			// Cards are taken through FindAllied before the loop, so only Allied cards reach the
			// unit and terrain test.
			Nuts_GridPosition gridPos = (Nuts_GridPosition)gridLocObj;
			List<object> cardsAtLocation = gridPos.FindAll (Nuts_GridPosition.FindAllied);
			if (cardsAtLocation == null || cardsAtLocation.Count == 0)
				return 0.0f;
			foreach(Card card in cardsAtLocation) {
				// Allied cards only count when they are units on terrain other than NONE.
				if (card.isUnit && card.terrainType != TerrainModifier.TerritoryType.NONE)
					return 1.0f;
			}
			return 0.0f;
		}
		return 0.0f;
	}
}
