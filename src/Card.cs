/*
 * Drives one card object that is either a unit (isUnit true, stats in data) or an event (stats in
 * eventData), for both the display and the rules. GamePhaseManager calls NewPhase at each phase
 * start. NewPhase then runs EvaluateIsPlaceable, EvaluateIsMovable, EvaluateHasEnemies or
 * EvaluateConditions, which set the shared allowed flag plus the overlay and drag state. NGUI
 * input arrives as OnPress and the drag callbacks, which are routed by the current phase. A drop
 * stores its target in newNutsGrid, eventGridSelection and theParent, then opens confirmDialog;
 * the confirm callbacks place the card through GameGridManager and the ReparentCard coroutine
 * returns it to its list. Init must run before any other member, because the stat getters and
 * evaluators use the managers and the modifier component it looks up.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

public class Card : MonoBehaviour
{

  public UISprite backgroundSprite;
  public UISprite highlightSprite;
  public UISprite tickSprite;
  public UISprite alliedMechSprite;
  public UISprite axisMechSprite;
  public UISprite legSprite;
  public UISprite dataSprite;
  /// <summary>
  /// Unit definition: stats, division, mechanized flag and up to three entry points. It is read
  /// when isUnit is true; the id and isAllied properties choose between this and eventData by
  /// isUnit.
  /// </summary>
  public CardData data;
  /// <summary>
  /// Event definition, used when isUnit is false. Most event behaviour branches on its name string.
  /// EventChoiceSelection also writes to its effectSummary and disposalPhase.
  /// </summary>
  public EventCardData eventData;
  public HitManager hitManager;
  /// <summary>
  /// Toggle state for selection. Only SelectCard sets it, and only on a release with no drag.
  /// Unselect, NewPhase and Reset clear it. CombatOnPress, DrawAndReinforcementOnPress and OnPress
  /// read it to decide whether a click adds or removes.
  /// </summary>
  public bool selected;
  /// <summary>
  /// Records whether the card may act right now. EvaluateIsPlaceable, EvaluateIsMovable,
  /// EvaluateHasEnemies and EvaluateEventConditions rewrite it. Unselect, the Temp* methods,
  /// HighlightAllowedEventTargets and GridAttacked read it. NewPhase clears it before
  /// re-evaluating.
  /// </summary>
  public bool allowed;
  public UILabel infantry;
  public UILabel armor;
  public UILabel artillery;
  public UILabel division;
  public UILabel cohesion;
  public UILabel hitsLabel;
  public UILabel mod;
  public UILabel roll;
  public UILabel entry;
  public UILabel nameLabel;
  public AttackSetupManager attackSetupManager;
  public DragDropCard dragScript;

  /// <summary>
  /// Only GetLocationString sets these two flags, and only Refresh clears them (just before it
  /// calls GetLocationString again). So hasMultiplePlacementLocations reflects the last Refresh.
  /// </summary>
  private Boolean hasSecondEntry;
  private Boolean hasThirdEntry;

  /// <summary>
  /// Holds 2 for a unit that counts as mechanized and is in supply, and 1 otherwise (see
  /// ResetMovement). ClampToFuelShortage can lower it. EvaluateIsMovable and EvaluateHasEnemies
  /// both require it to be above zero.
  /// </summary>
  public int movesThisTurn;
  public Boolean movedThisTurn;
  public Boolean attackedThisTurn;
  public Boolean cohesionFailed;
  public GamePhaseManager gamePhase;
  GameObject attackArrow;
  UISprite arrowSprite;
  /// <summary>
  /// Filled in one of two ways. EvaluateIsPlaceable adds entry grids that hold only enemies.
  /// EvaluateHasEnemies adds the unit's own grid or its neighbours.
  /// DrawAndReinforcementOnDragDropRelease and OnDragStart read it. EvaluateHasEnemies creates it
  /// if it is null.
  /// </summary>
  public List<Nuts_GridPosition> gridsCanAttack;
  public Boolean canMoveToSixth;
  public Boolean hasEnemy;
  /// <summary>
  /// NewPhase clears both flags for allied units when GERMAN_COMBAT starts with reset. AddHit sets
  /// hitFromArtilleryAttack for allied combat artillery hits.
  /// </summary>
  public Boolean attackedBySSUnitLastTurn = false;
  public Boolean hitFromArtilleryAttack = false;
  EntityListManager entityListManager;
  public List<Card> validTargets;
  /// <summary>
  /// Several notifier types share one GridAttacked subscription. This flag stops AddNotifier from
  /// subscribing it a second time.
  /// </summary>
  public Boolean containsAttackCondition = false;
  public Boolean containsBlitzCondition = false;
  /// <summary>
  /// Set by every AddNotifier type except WEATHER. While it is true, EvaluateEventConditions
  /// evaluates conditions only on calls with actionTriggered, which come from the move, attack and
  /// blitz handlers. Other calls leave allowed false.
  /// </summary>
  private Boolean actionCondition = false;
  /// <summary>
  /// These two flags choose which cards GridAttacked passes on. With conditionAttackedByUnits only
  /// the attackers are passed; otherwise the attackers and the defenders are passed together.
  /// </summary>
  private Boolean conditionAttackedByUnits = false;
  private Boolean conditionUnitsInAttack = false;
  /// <summary>
  /// Expressions handed to entityListManager.EvaluateConditions. AddCondition appends to the list.
  /// Nothing in this class removes entries.
  /// </summary>
  public List<LogicExpr> conditions = new List<LogicExpr>();
  /// <summary>
  /// Entry grids that are currently free to place on. A drop during reinforcement is accepted on a
  /// grid in this list or in alternateGridsCanPlace, which EvaluateIsPlaceable fills only when
  /// every entry grid is blocked.
  /// </summary>
  public List<Nuts_GridPosition> gridsCanPlace = new List<Nuts_GridPosition>();
  public List<Nuts_GridPosition> alternateGridsCanPlace = new List<Nuts_GridPosition>();
  public List<Nuts_GridPosition> gridsCanMove = new List<Nuts_GridPosition>();
  /// <summary>
  /// Set when a drop opens a confirm dialog. The release handlers send the card back to its list
  /// when it is still false.
  /// </summary>
  private Boolean placedOnGrid;

  //Card States
  public Boolean isUnit = true;
  private GameGridManager gameGridManager;
  /// <summary>
  /// The Modifier_Attached component on the same GameObject, fetched in Init. GetArmor,
  /// GetInfantry, GetArtillery, GetCohesion, GetIgnoreFailOnSix and the famous-general lookups read
  /// its statModifiers directly.
  /// </summary>
  public Modifier_Attached cardModifier;

  /// <summary>
  /// Grids resolved in Init from data.entryPoint, entryPoint2 and entryPoint3. Every use passes
  /// them through Nuts_GridPosition.GridIsValid first.
  /// </summary>
  private Nuts_GridPosition firstGrid;
  private Nuts_GridPosition secondGrid;
  private Nuts_GridPosition thirdGrid;
  public Nuts_GridPosition moveViaGrid;
  /// <summary>
  /// Makes Init run its body only once. OnDestroy clears it, and Refresh calls Init when it is
  /// false.
  /// </summary>
  private Boolean initialised = false;

  //Events
  public GameObject confirmDialog;
  public UIWidget thingToParentTo;
  public TweenScale ts;
  public UIPanel hitsContainer;
  public UISprite hitSprite;
  public UILabel hitLabel;
  public UIDragScrollView dragScrollView;
  public UISprite unavaliableOverlay;
  public UISprite cohesionFailedSprite;
  public MovementManager movementManager;
  /// <summary>
  /// Found by scene name in Init. CohesionOnPress shows this panel and anchors its first child
  /// widget to the card while a failed unit is pressed.
  /// </summary>
  UIPanel unitFailedCohesionPanel;
  UIWidget unitFailedCohesionWidget;
  /// <summary>
  /// External code sets these panel flags. They route OnPress and CombatOnPress, and they stop
  /// EvaluateHasEnemies and Unselect from changing the overlay while the card sits in a panel.
  /// </summary>
  public Boolean inHitPanel;
  public Boolean inBlitzPanel;
  public Boolean inEventPanel;
  public UISprite outOfSupplySprite;
  /// <summary>
  /// Written by SetOutOfSupplyState. While it is true, ResetMovement gives one move and
  /// EvaluateHasEnemies offers no attacks.
  /// </summary>
  public Boolean outOfSupply;
  public DivisionDisplay divisionDisplay;
  public UISprite reformCheckSprite;

  //Event Card States
  public UISprite eventBackgroundSprite;
  public UISprite eventIconSprite;
  public UISprite eventBottomBackground;
  public UISprite eventPhaseSideSprite;
  public UISprite eventPlayOnSprite;
  public UISprite eventTopBackground;
  public UISprite eventPhotoBackground;
  public UI2DSprite eventPhoto;
  public UILabel eventPlayOnLabel;
  public UILabel eventPhaseLabel;
  public UILabel eventSummaryLabel;
  public UITable eventListTable;
  public GameObject eventListPrefab;
  public GameObject eventListBackground;
  /// <summary>
  /// The grid an event card was dropped on. The drop handler sets it, the confirm callbacks and
  /// PlayReconstitution read it, and NewPhase uses it for a persistent Captured Fuel Depot card.
  /// </summary>
  public Nuts_GridPosition eventGridSelection;
  public Nuts_GridPosition eventAdjacentGridSelection;
  public UILabel locationLabel;
  /// <summary>
  /// MovementOnDragDropRelease compares this, on the famous-general card attached to a unit, with
  /// FuelShortageVisuals.selectedDivision.
  /// </summary>
  public int eventSelectedDivision;
  public GameObject gridEventIndicator; // used for the grid event indicator
  public GameObject gridAdjacentEventIndicator; // used for the adjacent grid event indicator
  /// <summary>
  /// The indicator rows added by AddEventIndicator. RemoveEventIndicator finds rows in it by id.
  /// ReparentCard shows the table again when the list is non-empty.
  /// </summary>
  private List<CardEventListEntry> cardEventListEntry = new List<CardEventListEntry>();
  WeatherManager weatherManager;

  //Data
  private List<Card> attackableList = new List<Card>();
  /// <summary>
  /// When true, nearly every evaluator, handler, hit change, modifier and indicator call returns
  /// early, so the card takes no further part in play.
  /// </summary>
  public Boolean inSixth;
  public int bonusCohesion;
  /// <summary>
  /// Hit count. ShowCohesionRoll measures it against cohesion, SetOutOfSupplyState caps supply hits
  /// at cohesion, and Refresh shows it in the hit label.
  /// </summary>
  public int hits;
  /// <summary>
  /// The terrain of its grid that the unit counts as being in. Drops on the terrain colliders set
  /// it. isEncircled and DraggedOverCard treat CITY, TOWN and VILLAGE as populated.
  /// </summary>
  public TerrainModifier.TerritoryType terrainType;

  private Card eventPlayedOnSingleTargetCard = null;
  private Card skorzenyTeamsTargetCard = null;

  public void SetTerrainType(TerrainModifier.TerritoryType terrainTypeToSet)
  {
    terrainType = terrainTypeToSet;
  }

  /// <summary>
  /// The getter returns the backing card or null. The setter stores the value only when its runtime
  /// type is exactly Card; any other type stores null. cardMoved compares moved cards against it.
  /// </summary>
  public Card eventPlayedOnSingleTarget
  {
    get
    {

      if (eventPlayedOnSingleTargetCard != null)
      {
        return (Card)eventPlayedOnSingleTargetCard;
      }

      return null;
    }
    set
    {
      if (value.GetType() == typeof(Card))
      {
        Card valueCard = (Card)value;
        eventPlayedOnSingleTargetCard = valueCard;

      }
      else
      {
        eventPlayedOnSingleTargetCard = null;
      }

    }
  }

  /// <summary>
  /// Same exact-type storage as eventPlayedOnSingleTarget. EventCardSelection or AIdoSkorzenyTeam
  /// sets it, and EventChoiceSelection and SkorzenyMoveChosen act on it.
  /// </summary>
  public Card skorzenyTeamsTarget
  {
    get
    {

      if (skorzenyTeamsTargetCard != null)
      {
        return (Card)skorzenyTeamsTargetCard;
      }

      return null;
    }
    set
    {
      if (value.GetType() == typeof(Card))
      {
        Card valueCard = (Card)value;
        skorzenyTeamsTargetCard = valueCard;

      }
      else
      {
        skorzenyTeamsTargetCard = null;
      }

    }
  }
  /// <summary>
  /// Out results of entityListManager.EvaluateConditions. EvaluateEventConditions clears them on
  /// each evaluation in hand. They drive target highlighting, the unit and division choice lists,
  /// and the area effects.
  /// </summary>
  public List<Nuts_GridPosition> validGridPos = new List<Nuts_GridPosition>();
  public List<System.Object> validCards = new List<System.Object>();
  /// <summary>
  /// Name of the GameObject last passed to SetNutsGrid or SetGridPos, whichever ran last.
  /// cardInHand compares it with the two hand area names.
  /// </summary>
  private string currentGridID;
  /// <summary>
  /// The board grid under the unit. GetLocationString treats a non-null value as meaning the card
  /// is in play.
  /// </summary>
  private Nuts_GridPosition currentNutsGridStore;
  private GridPosition currentGridPosStore;
  /// <summary>
  /// Set whenever SetNutsGrid receives a grid while the stored grid is null, so it records the
  /// first grid after each spell off the board.
  /// </summary>
  public Nuts_GridPosition initialEntryPoint; // the starting grid

  //Drag and Drop

  private Boolean dragHappenedDuringTouchEvent;
  /// <summary>
  /// Pending target between a drop and its confirm callback. OpenMoveTrulyFamousGeneralPanel shares
  /// it, so only one dialog flow can hold it at a time.
  /// </summary>
  private Nuts_GridPosition newNutsGrid;
  private Nuts_GridSixthPosition newNutsSixth;
  /// <summary>
  /// Transform the card returns to after a dialog. ReparentCard receives it once the dialog is
  /// confirmed or denied.
  /// </summary>
  private Transform theParent;


  //Properties
  public string id
  {
    get
    {

      if (isUnit)
      {
        return data.id;
      }
      else
      {
        return eventData.id;
      }
    }
  }

  public bool isAllied
  {
    get
    {

      if (isUnit)
      {
        return data.isAllied;
      }
      else
      {
        return eventData.isAllied;
      }
    }
  }

  /// <summary>
  /// Returns an empty string when the entry grid was not resolved. SecondGridName and ThirdGridName
  /// follow the same rule.
  /// </summary>
  public string FirstGridName
  {
    get
    {
      string name = "";
      if (firstGrid != null)
      {
        name = firstGrid.name;
      }
      return name;
    }
  }

  public string SecondGridName
  {
    get
    {
      string name = "";
      if (secondGrid != null)
      {
        name = secondGrid.name;
      }
      return name;
    }
  }

  public string ThirdGridName
  {
    get
    {
      string name = "";
      if (thirdGrid != null)
      {
        name = thirdGrid.name;
      }
      return name;
    }
  }

  /// <summary>
  /// True when GetLocationString found a second or third entry during the last Refresh.
  /// </summary>
  public Boolean hasMultiplePlacementLocations
  {
    get
    {
      return hasSecondEntry || hasThirdEntry;
    }
  }

  public void ApplyHitsToSSFanaticalEffortCards()
  {
    if (cardModifier != null)
    {
      cardModifier.ApplyHitsToSSFanaticalEffortCards();
    }
  }

  /// <summary>
  /// Each mod* wrapper returns false when the card has no Modifier_Attached component, and
  /// otherwise defers to that component.
  /// </summary>
  public Boolean modCantMove()
  {

    if (cardModifier != null)
    {
      return cardModifier.modCantMove();
    }

    return false;
  }

  public Boolean modCantAttack()
  {

    if (cardModifier != null)
    {
      return cardModifier.modCantAttack();
    }

    return false;
  }

  public Boolean modChangeMechToLeg()
  {
    if (cardModifier != null)
    {
      return cardModifier.modChangeMechToLeg();
    }

    return false;
  }

  /// <summary>
  /// Only mechanized units consult the modifier, so a leg unit always gets false.
  /// </summary>
  public Boolean modMoveToTownsAndCitiesOnly()
  {

    if (cardModifier != null && data.mechanized)
    {
      return cardModifier.modMoveToTownsAndCitiesOnly();
    }

    return false;
  }

  // Use this for initialization
  void Start()
  {

    Init();
  }

  /// <summary>
  /// Removes every handler this class may have subscribed. In C#, removing a delegate that was
  /// never added leaves the event unchanged, so this is correct however many of them AddNotifier
  /// actually subscribed.
  /// </summary>
  public void UnRegisterDelegates()
  {
    if (gamePhase != null)
    {
      gamePhase.nextPhaseStartNotifier -= NewPhase;
      gamePhase.cardMoved -= cardMoved;
      gamePhase.gridAttacked -= GridAttacked;
      gamePhase.movingIntoGrid -= MovingIntoGrid;
      gamePhase.movingFromGrid -= MovingFromGrid;
      gamePhase.cardUnselected -= Unselect;
      gamePhase.gridBlitzed -= GridBlitzed;
    }

    WeatherManager localWeatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;

    if (localWeatherManager != null)
    {
      localWeatherManager.weatherChanged -= WeatherChanged;
    }
  }

  void OnDestroy()
  {
    initialised = false;

    UnRegisterDelegates();
  }

  /// <summary>
  /// Runs once per object (see initialised). It resets movement, fetches the modifier component,
  /// looks up the shared managers, subscribes NewPhase and cardMoved, and resolves the three entry
  /// grids. Start calls it, and so does Refresh if Refresh runs first.
  /// </summary>
  public void Init()
  {

    // Unity's overloaded equality makes a destroyed object compare equal to null. This guard
    // therefore skips calls that arrive after the card has been destroyed.
    if (this == null || gameObject == null)
    {
      return;
    }

    if (!initialised)
    {
      initialised = true;
      // Runs before cardModifier is fetched. When the field is still empty,
      // isMechanizedForMovement does not consult the mech-to-leg modifier here.
      ResetMovement();
      cardModifier = gameObject.GetComponent<Modifier_Attached>();
      if (unitFailedCohesionPanel == null)
      {
        GameObject unitFailedCohesionPanelGO = GameObject.Find("Unit Failed Cohesion Panel");
        unitFailedCohesionPanel = unitFailedCohesionPanelGO.GetComponent<UIPanel>();
        if (unitFailedCohesionWidget == null)
        {
          unitFailedCohesionWidget = unitFailedCohesionPanel.GetComponentInChildren<UIWidget>();
        }
      }

      if (gameGridManager == null)
      {
        gameGridManager = FindObjectOfType(typeof(GameGridManager)) as GameGridManager;
      }

      if (entityListManager == null)
      {
        entityListManager = FindObjectOfType(typeof(EntityListManager)) as EntityListManager;
      }

      if (gamePhase == null)
      {
        gamePhase = FindObjectOfType(typeof(GamePhaseManager)) as GamePhaseManager;
      }

      if (attackSetupManager == null)
      {
        attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
      }

      // Only these two events are subscribed here. AddNotifier adds the condition-driven handlers,
      // and SelectCard adds cardUnselected.
      gamePhase.nextPhaseStartNotifier += NewPhase;
      gamePhase.cardMoved += cardMoved;

      firstGrid = gameGridManager.getNutsGrid((int)data.entryPoint.x, (int)data.entryPoint.y);
      secondGrid = gameGridManager.getNutsGrid((int)data.entryPoint2.x, (int)data.entryPoint2.y);
      thirdGrid = gameGridManager.getNutsGrid((int)data.entryPoint3.x, (int)data.entryPoint3.y);
      movementManager = FindObjectOfType(typeof(MovementManager)) as MovementManager;

      if (weatherManager == null)
      {

        weatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;

      }
    }
  }

  /// <summary>
  /// Starts from data.armor and applies each modifier in list order: floor((value + armorChange) *
  /// armorMultiplier). Example: armor 3 with change -1 and multiplier 0.5 gives floor(2 * 0.5) = 1.
  /// If a modifier has reduceToZero false and the base armor is positive, a result below 1 is
  /// raised to 1. Unlike the infantry and artillery getters, no final clamp to zero follows.
  /// </summary>
  public int GetArmor()
  {
    int returnValue = data.armor;

    if (cardModifier.statModifiers != null)
    {
      foreach (Stat_Modifier modifer in cardModifier.statModifiers)
      {
        // Modifiers flagged negateFamousGeneral are skipped entirely in all the stat getters.
        if (modifer.negateFamousGeneral)
        {
          continue;
        }
        returnValue = Mathf.FloorToInt((returnValue + modifer.armorChange) * modifer.armorMultiplier);

        if (modifer.reduceToZero == false && returnValue < 1)
        {
          if (data.armor > 0)
          {
            returnValue = 1;
          }
        }

      }
    }

    return returnValue;
  }

  /// <summary>
  /// Same fold as GetArmor, then the result is clamped to at least 0. Example: infantry 2 with
  /// change -3, multiplier 1 and reduceToZero true gives -1, which is clamped to 0. With
  /// reduceToZero false the same inputs give 1.
  /// </summary>
  public int GetInfantry()
  {

    int returnValue = data.infantry;

    if (cardModifier.statModifiers != null)
    {
      foreach (Stat_Modifier modifer in cardModifier.statModifiers)
      {
        if (modifer.negateFamousGeneral)
        {
          continue;
        }
        returnValue = Mathf.FloorToInt((returnValue + modifer.infantryChange) * modifer.infantryMultiplier);

        if (modifer.reduceToZero == false && returnValue < 1)
        {
          if (data.infantry > 0)
          {
            returnValue = 1;
          }
        }
      }
    }
    if (returnValue < 0)
    {
      returnValue = 0;
    }
    return returnValue;
  }

  /// <summary>
  /// Same fold and final zero clamp as GetInfantry, applied to the artillery fields.
  /// </summary>
  public int GetArtillery()
  {
    int returnValue = data.artillery;

    if (cardModifier.statModifiers != null)
    {
      foreach (Stat_Modifier modifer in cardModifier.statModifiers)
      {
        if (modifer.negateFamousGeneral)
        {
          continue;
        }
        returnValue = Mathf.FloorToInt((returnValue + modifer.artilleryChange) * modifer.artilleryMultiplier);
        if (modifer.reduceToZero == false && returnValue < 1)
        {
          if (data.artillery > 0)
          {
            returnValue = 1;
          }
        }
      }
    }
    if (returnValue < 0)
    {
      returnValue = 0;
    }
    return returnValue;
  }

  /// <summary>
  /// A base cohesion of 0 returns 0 at once, whatever the modifiers. Otherwise the same fold runs.
  /// Any modifier with reduceToZero false lifts a result below 1 to 1 with no base check; for
  /// example, base 4 with change -2 and multiplier 0.5 gives floor(1) = 1.
  /// </summary>
  public int GetCohesion()
  {

    if (data.cohesion == 0)
    {
      return 0;
    }

    int returnValue = data.cohesion;



    if (cardModifier.statModifiers != null)
    {
      foreach (Stat_Modifier modifer in cardModifier.statModifiers)
      {
        if (modifer.negateFamousGeneral)
        {
          continue;
        }
        returnValue = Mathf.FloorToInt((returnValue + modifer.cohesionChange) * modifer.cohesionMultiplier);
        if (modifer.reduceToZero == false && returnValue < 1)
        {
          returnValue = 1;
        }
      }
    }
    if (returnValue < 0)
    {
      returnValue = 0;
    }
    return returnValue;
  }

  /// <summary>
  /// True as soon as any attached modifier carries ignoreCohesionFailOnSix. Negated modifiers are
  /// not skipped here.
  /// </summary>
  public Boolean GetIgnoreFailOnSix()
  {

    if (cardModifier.statModifiers != null)
    {
      foreach (Stat_Modifier modifer in cardModifier.statModifiers)
      {
        if (modifer.ignoreCohesionFailOnSix)
        {
          return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Subscribed to gamePhase.cardMoved in Init. When the moved card is this event's single target,
  /// "Rearguard Forces" and "Scratch Forces" remove their modifier from it. Any other event card is
  /// placed onto the target's grid, so it follows the target. The conditions are re-evaluated on
  /// every move.
  /// </summary>
  public void cardMoved(Card card)
  {

    if (inSixth)
    {
      return;
    }

    if (this.eventPlayedOnSingleTarget != null && card == this.eventPlayedOnSingleTarget)
    {
      switch (eventData.name)
      {
        case "Rearguard Forces":
        case "Scratch Forces":
          card.DestroyAttachedEvent(eventData.statModifierToPlay);
          break;
        default:
          gameGridManager.PlaceCard(this, card.GetNutsGrid(), false);
          break;
      }
    }

    EvaluateConditions(false, null, null);
  }

  public void gridAttacked(Nuts_GridPosition attackedGrid)
  {

  }
  //Ammended to take weather effects into account

  public Boolean isMechanizedForMovement()
  {

    if (weatherManager == null)
    {

      weatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;

    }

    if (isUnit)
    {

      if (data.mechanized && !weatherManager.mud)
      {
        if (modChangeMechToLeg() == false || GetNutsGrid().capturedDepot)
        {
          return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Requires an area store to be set and the last recorded grid name to be one of the two hand
  /// names. SetNutsGrid also writes currentGridID, so a later board placement stops this returning
  /// true.
  /// </summary>
  public Boolean cardInHand()
  {

    if (currentGridPosStore != null)
    {

      if ((currentGridID == "AxisHand") || (currentGridID == "AlliedHand"))
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Returns false at once for a card in the sixth, out of hand, or that has already attacked. It
  /// then rebuilds gridsCanPlace, alternateGridsCanPlace and gridsCanAttack from the entry grids.
  /// With highlightAndLoadContext true it also highlights them. The return value covers placement
  /// only, while allowed also becomes true when there is an attack option.
  /// </summary>
  public Boolean EvaluateIsPlaceable(Boolean highlightAndLoadContext)
  {

    if (inSixth)
    {
      return false;
    }

    if (cardInHand() == false)
    {
      return false;
    }

    if (attackedThisTurn)
    {
      return false;
    }



    gridsCanPlace.Clear();
    alternateGridsCanPlace.Clear();
    gridsCanAttack.Clear();


    Nuts_GridPosition.BlockType blocker;
    Boolean firstGridGettingBlocked = false;
    if (Nuts_GridPosition.GridIsValid(firstGrid))
    {
      // IsBlocked reports the kind of block through its out parameter. A grid blocked by enemies
      // only, with no attack into it tried this turn, becomes an attack target, except for "Von
      // der Heydte Drop".
      firstGridGettingBlocked = firstGrid.IsBlocked(this, false, out blocker, true);
      if (blocker == Nuts_GridPosition.BlockType.ENEMIES_ONLY && !firstGrid.attemptedAttackIntoOccupiedThisTurn)
      {
        if (data.name != "Von der Heydte Drop")
        {
          gridsCanAttack.Add(firstGrid);
          if (highlightAndLoadContext)
          {
            firstGrid.CombatHighlightGrid();
          }
        }
      }
    }
    Boolean secondGridGettingBlocked = false;
    if (Nuts_GridPosition.GridIsValid(secondGrid))
    {
      secondGridGettingBlocked = secondGrid.IsBlocked(this, false, out blocker, true);
      if (blocker == Nuts_GridPosition.BlockType.ENEMIES_ONLY && !secondGrid.attemptedAttackIntoOccupiedThisTurn)
      {
        if (data.name != "Von der Heydte Drop")
        {
          gridsCanAttack.Add(secondGrid);
          if (highlightAndLoadContext)
          {
            secondGrid.CombatHighlightGrid();
          }
        }
      }
    }
    Boolean thirdGridGettingBlocked = false;
    if (Nuts_GridPosition.GridIsValid(thirdGrid))
    {
      thirdGridGettingBlocked = thirdGrid.IsBlocked(this, false, out blocker, true);
      if (blocker == Nuts_GridPosition.BlockType.ENEMIES_ONLY && !thirdGrid.attemptedAttackIntoOccupiedThisTurn)
      {
        if (data.name != "Von der Heydte Drop")
        {

          gridsCanAttack.Add(thirdGrid);
          if (highlightAndLoadContext)
          {
            thirdGrid.CombatHighlightGrid();
          }
        }
      }
    }

    Boolean returnValue = false;
    // An event card still reaches this point, so its lists are cleared and its attack list is
    // built before it returns false.
    if (isUnit == false)
    {
      return false;
    }

    // The fallback runs only when firstGrid is valid and blocked and each other entry is either
    // invalid or blocked. If firstGrid itself is invalid, the fallback never runs, even when the
    // other entries are blocked.
    if ((Nuts_GridPosition.GridIsValid(firstGrid) && firstGridGettingBlocked))
    {

      if (Nuts_GridPosition.GridIsValid(secondGrid) == false || secondGridGettingBlocked)
      {

        if (Nuts_GridPosition.GridIsValid(thirdGrid) == false || thirdGridGettingBlocked)
        {

          // Allied cards fall back to the grids above and below each valid entry grid. Axis cards
          // use the grids left and right, and they skip any grid where
          // AxisAlternateReinforcementUsed is true. "Von der Heydte Drop" gets no axis fallback.
          if (isAllied)
          {
            if (Nuts_GridPosition.GridIsValid(firstGrid.gridAbove) && !firstGrid.gridAbove.IsBlocked(this, false, true))
            {
              returnValue = true;
              if (highlightAndLoadContext)
              {
                firstGrid.gridAbove.HighlightGrid();
              }
              alternateGridsCanPlace.Add(firstGrid.gridAbove);
            }

            if (Nuts_GridPosition.GridIsValid(firstGrid.gridBelow) && !firstGrid.gridBelow.IsBlocked(this, false, true))
            {
              returnValue = true;
              if (highlightAndLoadContext)
              {
                firstGrid.gridBelow.HighlightGrid();
              }
              alternateGridsCanPlace.Add(firstGrid.gridBelow);
            }

            if (Nuts_GridPosition.GridIsValid(secondGrid) && Nuts_GridPosition.GridIsValid(secondGrid.gridAbove) && !secondGrid.gridAbove.IsBlocked(this, false, true))
            {
              returnValue = true;
              if (highlightAndLoadContext)
              {
                secondGrid.gridAbove.HighlightGrid();
              }
              alternateGridsCanPlace.Add(secondGrid.gridAbove);
            }

            if (Nuts_GridPosition.GridIsValid(secondGrid) && Nuts_GridPosition.GridIsValid(secondGrid.gridBelow) && !secondGrid.gridBelow.IsBlocked(this, false, true))
            {
              returnValue = true;
              if (highlightAndLoadContext)
              {
                secondGrid.gridBelow.HighlightGrid();
              }
              alternateGridsCanPlace.Add(secondGrid.gridBelow);
            }

            if (Nuts_GridPosition.GridIsValid(thirdGrid) && Nuts_GridPosition.GridIsValid(thirdGrid.gridAbove) && !thirdGrid.gridAbove.IsBlocked(this, false, true))
            {
              returnValue = true;
              if (highlightAndLoadContext)
              {
                thirdGrid.gridAbove.HighlightGrid();
              }
              alternateGridsCanPlace.Add(thirdGrid.gridAbove);
            }

            if (Nuts_GridPosition.GridIsValid(thirdGrid) && Nuts_GridPosition.GridIsValid(thirdGrid.gridBelow) && !thirdGrid.gridBelow.IsBlocked(this, false, true))
            {
              returnValue = true;
              if (highlightAndLoadContext)
              {
                thirdGrid.gridBelow.HighlightGrid();
              }
              alternateGridsCanPlace.Add(thirdGrid.gridBelow);
            }
          }
          else
          {
            if (data.name != "Von der Heydte Drop")
            {
              if (Nuts_GridPosition.GridIsValid(firstGrid.gridLeft) && gameGridManager.AxisAlternateReinforcementUsed(firstGrid.gridLeft) == false && !firstGrid.gridLeft.IsBlocked(this, false, true))
              {
                returnValue = true;
                if (highlightAndLoadContext)
                {
                  firstGrid.gridLeft.HighlightGrid();
                }
                alternateGridsCanPlace.Add(firstGrid.gridLeft);
              }

              if (Nuts_GridPosition.GridIsValid(firstGrid.gridRight) && gameGridManager.AxisAlternateReinforcementUsed(firstGrid.gridRight) == false && !firstGrid.gridRight.IsBlocked(this, false, true))
              {
                returnValue = true;
                if (highlightAndLoadContext)
                {
                  firstGrid.gridRight.HighlightGrid();
                }
                alternateGridsCanPlace.Add(firstGrid.gridRight);
              }

              if (Nuts_GridPosition.GridIsValid(secondGrid) && Nuts_GridPosition.GridIsValid(secondGrid.gridLeft) && gameGridManager.AxisAlternateReinforcementUsed(secondGrid.gridLeft) == false && !secondGrid.gridLeft.IsBlocked(this, false, true))
              {
                returnValue = true;
                if (highlightAndLoadContext)
                {
                  secondGrid.gridLeft.HighlightGrid();
                }
                alternateGridsCanPlace.Add(secondGrid.gridLeft);
              }

              if (Nuts_GridPosition.GridIsValid(secondGrid) && Nuts_GridPosition.GridIsValid(secondGrid.gridRight) && gameGridManager.AxisAlternateReinforcementUsed(secondGrid.gridRight) == false && !secondGrid.gridRight.IsBlocked(this, false, true))
              {
                returnValue = true;
                if (highlightAndLoadContext)
                {
                  secondGrid.gridRight.HighlightGrid();
                }
                alternateGridsCanPlace.Add(secondGrid.gridRight);
              }

              if (Nuts_GridPosition.GridIsValid(thirdGrid) && Nuts_GridPosition.GridIsValid(thirdGrid.gridLeft) && gameGridManager.AxisAlternateReinforcementUsed(thirdGrid.gridLeft) == false && !thirdGrid.gridLeft.IsBlocked(this, false, true))
              {
                returnValue = true;
                if (highlightAndLoadContext)
                {
                  thirdGrid.gridLeft.HighlightGrid();
                }
                alternateGridsCanPlace.Add(thirdGrid.gridLeft);
              }

              if (Nuts_GridPosition.GridIsValid(thirdGrid) && Nuts_GridPosition.GridIsValid(thirdGrid.gridRight) && gameGridManager.AxisAlternateReinforcementUsed(thirdGrid.gridRight) == false && !thirdGrid.gridRight.IsBlocked(this, false, true))
              {
                returnValue = true;
                if (highlightAndLoadContext)
                {
                  thirdGrid.gridRight.HighlightGrid();
                }
                alternateGridsCanPlace.Add(thirdGrid.gridRight);
              }
            }
          }


          // Jumps past the direct-entry block, so blocked entry grids never enter gridsCanPlace.
          // Example: if both valid entries are held by enemies only, both go to gridsCanAttack and
          // any free neighbours go to alternateGridsCanPlace.
          goto Stuff;
        }
      }
    }

    // Reached when at least one entry is free or firstGrid is invalid. Each valid, unblocked entry
    // grid becomes a direct placement option.
    if (Nuts_GridPosition.GridIsValid(firstGrid) && !firstGridGettingBlocked)
    {
      returnValue = true;
      if (highlightAndLoadContext)
      {
        firstGrid.HighlightGrid();
      }
      gridsCanPlace.Add(firstGrid);
    }

    if (Nuts_GridPosition.GridIsValid(secondGrid) && !secondGridGettingBlocked)
    {
      returnValue = true;
      gridsCanPlace.Add(secondGrid);
      if (highlightAndLoadContext)
      {
        secondGrid.HighlightGrid();
      }

    }

    if (Nuts_GridPosition.GridIsValid(thirdGrid) && !thirdGridGettingBlocked)
    {
      returnValue = true;
      gridsCanPlace.Add(thirdGrid);
      if (highlightAndLoadContext)
      {
        thirdGrid.HighlightGrid();
      }
    }

  Stuff:

    allowed = returnValue || gridsCanAttack.Count > 0;
    return returnValue;

  }

  /// <summary>
  /// The unit named "Engineer Combat Group" always counts as encircled. Otherwise a unit counts as
  /// encircled only when it sits in city, town or village terrain and its grid holds any card of
  /// the other side. When the unit has no grid, the result is false.
  /// </summary>
  Boolean isEncircled()
  {

    if (data.name == "Engineer Combat Group")
    {
      return true;
    }

    if (terrainType == TerrainModifier.TerritoryType.CITY || terrainType == TerrainModifier.TerritoryType.TOWN || terrainType == TerrainModifier.TerritoryType.VILLAGE)
    {
      List<System.Object> cardsList = null;

      Nuts_GridPosition currentGrid = GetNutsGrid();

      if (currentGrid == null)
      {
        return false;
      }

      if (isAllied)
      {
        cardsList = currentGrid.FindAll(Nuts_GridPosition.FindAxis);
      }
      else
      {
        cardsList = currentGrid.FindAll(Nuts_GridPosition.FindAllied);
      }

      return (cardsList.Count > 0);
    }

    return false;
  }

  public Boolean CardCantMove()
  {
    return modCantMove();
  }

  public Boolean CardCantAttack()
  {
    return modCantAttack();
  }

  /// <summary>
  /// Units only; an event card gets back its existing allowed value. A unit may move only if it is
  /// on the board, has not moved, has moves left, is not encircled, has no can't-move modifier, and
  /// it is its side's movement phase. Its grid must also pass the traffic-jam rule, and
  /// MovementManager.EvaluateMovement must return true. Success enables dragging, clears the
  /// overlay and sets allowed.
  /// </summary>
  public Boolean EvaluateIsMovable()
  {

    if (isUnit)
    {

      Nuts_GridPosition cardGrid = this.GetNutsGrid();

      if (!cardInHand() && !movedThisTurn && movesThisTurn > 0 && isEncircled() == false && !modCantMove())
      {

        if ((gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT && isAllied) || (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT && !isAllied))
        {

          if (cardGrid != null)
          {

            // Movement out of a grid is refused only when a card has already moved out of it and
            // it has traffic-jam indicators. Example: oneCardMovedOut true with one indicator
            // blocks the move; with zero indicators the move is still allowed.
            if (!cardGrid.oneCardMovedOut || cardGrid.trafficJamIndicators.Count == 0)
            {

              if (movementManager.EvaluateMovement(this, false, false))
              {
                dragScript.enabled = true;
                unavaliableOverlay.enabled = false;
                unavaliableOverlay.color = Color.white;
                allowed = true;
                goto End;
              }
            }
          }
        }
      }
      // Failure path. In its own movement phase, a card whose side differs from AI.isAllied keeps
      // dragging enabled even when it cannot move, so MovementOnDragDropRelease still receives its
      // terrain-collider drops.
      gridsCanMove.Clear();
      if (gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT && isAllied && !AI.isAllied || gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT && !isAllied && AI.isAllied)
      {

        dragScript.enabled = true;
      }
      else
      {
        dragScript.enabled = false;
      }
      unavaliableOverlay.enabled = true;
      unavaliableOverlay.color = Color.white;
      allowed = false;

    // Both paths meet here to refresh the next-turn status and the grid's allowed highlight.
    End:

      gamePhase.UpdateNextTurnStatus();

      if (cardGrid != null)
      {
        cardGrid.UpdateAllowedHighlight();
      }

    }

    return allowed;
  }

  /// <summary>
  /// Rebuilds gridsCanAttack and hasEnemy. Attacks are only offered during the side's own combat or
  /// movement phase, to a unit on the board and in supply that has moves left, has not attacked,
  /// and has no can't-attack modifier. An encircled unit may attack only its own grid. Any other
  /// unit may attack its own grid if that grid holds an encircled unit, and each neighbour that
  /// passes CheckHasEnemy.
  /// </summary>
  public Boolean EvaluateHasEnemies()
  {

    if (gridsCanAttack == null)
    {
      gridsCanAttack = new List<Nuts_GridPosition>();
    }

    gridsCanAttack.Clear();
    hasEnemy = false;


    Nuts_GridPosition cardGrid = GetNutsGrid();

    if (!inSixth)
    {
      if ((gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT && isAllied) || (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT && !isAllied) ||
          (gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT && isAllied) || (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT && !isAllied))
      {


        if (!modCantAttack() && isUnit && movesThisTurn > 0 && !attackedThisTurn && !cardInHand() && !outOfSupply && cardGrid != null)
        {

          if (isEncircled())
          {
            gridsCanAttack.Add(cardGrid);
            hasEnemy = true;
          }
          else
          {

            if (cardGrid.encircledUnit == true)
            {
              gridsCanAttack.Add(cardGrid);
              hasEnemy = true;
            }

            if (CheckHasEnemy(cardGrid.gridLeft, cardGrid, isAllied))
            {
              gridsCanAttack.Add(cardGrid.gridLeft);
              hasEnemy = true;
            }

            if (CheckHasEnemy(cardGrid.gridRight, cardGrid, isAllied))
            {
              gridsCanAttack.Add(cardGrid.gridRight);
              hasEnemy = true;
            }

            if (CheckHasEnemy(cardGrid.gridAbove, cardGrid, isAllied))
            {
              gridsCanAttack.Add(cardGrid.gridAbove);
              hasEnemy = true;
            }

            if (CheckHasEnemy(cardGrid.gridBelow, cardGrid, isAllied))
            {
              gridsCanAttack.Add(cardGrid.gridBelow);
              hasEnemy = true;
            }
          }

        }
      }
    }

    allowed = hasEnemy;

    // The overlay is left alone while the card sits in the hit or blitz panel, because those
    // panels manage its appearance.
    if (inHitPanel == false && inBlitzPanel == false)
    {
      unavaliableOverlay.enabled = !allowed;
    }

    gamePhase.UpdateNextTurnStatus();

    if (cardGrid != null)
    {
      // The grid's allowed highlight is refreshed only in the combat phases, even though attacks
      // are also computed during movement.
      if (gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT)
      {
        cardGrid.UpdateAllowedHighlight();
      }
    }

    return hasEnemy;
  }

  /// <summary>
  /// A neighbour counts as an enemy when it is non-null, was not bugged out this turn, and holds
  /// enemies of attackerAllied. If it holds an encircled unit, it counts only when that unit's side
  /// equals attackerAllied.
  /// </summary>
  Boolean CheckHasEnemy(Nuts_GridPosition enemyGrid, Nuts_GridPosition attackingGrid, Boolean attackerAllied)
  {
    if (enemyGrid != null && !enemyGrid.bugoutAppliedThisTurn && enemyGrid.HasEnemies(attackerAllied, attackingGrid))
    {
      if (!enemyGrid.encircledUnit || (enemyGrid.encircledUnit && enemyGrid.encircledUnitAllied == attackerAllied))
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Subscribes the handler that matches each notifier type and sets actionCondition for every type
  /// except WEATHER. UNIT_ATTACKED, UNIT_ATTACKED_BY_UNITS and UNITS_IN_ATTACK share one
  /// GridAttacked subscription. The move, blitz and weather types add a further subscription each
  /// time they are called.
  /// </summary>
  public void AddNotifier(ArithExpr.NotifierType notifierType)
  {

    switch (notifierType)
    {

      case ArithExpr.NotifierType.UNIT_MOVED:
        actionCondition = true;
        gamePhase.movingIntoGrid += MovingIntoGrid;
        break;
      case ArithExpr.NotifierType.UNIT_MOVED_FROM:
        actionCondition = true;
        gamePhase.movingFromGrid += MovingFromGrid;
        break;
      case ArithExpr.NotifierType.UNIT_ATTACKED:
        actionCondition = true;
        if (!containsAttackCondition)
        {
          gamePhase.gridAttacked += GridAttacked;
        }
        containsAttackCondition = true;
        break;
      case ArithExpr.NotifierType.UNIT_ATTACKED_BY_UNITS:
        actionCondition = true;
        conditionAttackedByUnits = true;
        if (!containsAttackCondition)
        {
          gamePhase.gridAttacked += GridAttacked;
        }
        containsAttackCondition = true;
        break;
      case ArithExpr.NotifierType.UNITS_IN_ATTACK:
        actionCondition = true;
        conditionUnitsInAttack = true;
        if (!containsAttackCondition)
        {
          gamePhase.gridAttacked += GridAttacked;
        }
        containsAttackCondition = true;
        break;
      case ArithExpr.NotifierType.UNIT_BLITZED:
        actionCondition = true;
        containsBlitzCondition = true;
        gamePhase.gridBlitzed += GridBlitzed;
        break;
      case ArithExpr.NotifierType.WEATHER:
        WeatherManager localWeatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;
        if (localWeatherManager != null)
        {
          localWeatherManager.weatherChanged += WeatherChanged;
        }
        break;
      default:
        break;
    }

  }

  /// <summary>
  /// Null expressions are ignored, and so are all expressions once the card is in the sixth.
  /// </summary>
  public void AddCondition(LogicExpr logicExpression)
  {
    if (logicExpression != null && !inSixth)
    {
      conditions.Add(logicExpression);
    }
  }

  /// <summary>
  /// Runs as an action-triggered evaluation with the vacated grid as the only triggered grid. If
  /// that evaluation returns true, this is a "Bugout Confusion" event card, and AI.isAllied is
  /// false, the card and grid are handed to EvaluateAndPossiblyPlayBugoutConfusion.
  /// </summary>
  public void MovingFromGrid(Nuts_GridPosition grid)
  {
    if (grid != null && !inSixth)
    {
      Boolean actionTriggered = true;
      List<Nuts_GridPosition> triggeredGrids = new List<Nuts_GridPosition>();
      triggeredGrids.Add(grid);
      Boolean refreshRequired = EvaluateConditions(actionTriggered, triggeredGrids, null);

      if (refreshRequired && AI.isAllied == false && isUnit == false && eventData.name == "Bugout Confusion")
      {
        AI localAI = FindObjectOfType(typeof(AI)) as AI;
        localAI.EvaluateAndPossiblyPlayBugoutConfusion(this, grid);
      }
    }
  }

  public void MovingIntoGrid(Nuts_GridPosition grid)
  {
    if (grid != null && !inSixth)
    {
      Boolean actionTriggered = true;
      List<Nuts_GridPosition> triggeredGrids = new List<Nuts_GridPosition>();
      triggeredGrids.Add(grid);
      EvaluateConditions(actionTriggered, triggeredGrids, null);
    }
  }

  /// <summary>
  /// A plain re-evaluation that is not action-triggered, so conditions guarded by actionCondition
  /// leave the card disallowed.
  /// </summary>
  public void MovingHappened(Nuts_GridPosition grid)
  {
    if (!inSixth)
    {
      EvaluateConditions(false, null, null);
    }
  }

  public void WeatherChanged()
  {
    if (!inSixth)
    {
      EvaluateConditions(false, null, null);
    }
  }

  /// <summary>
  /// Unlike the moving handlers, this does not check grid for null before wrapping it in the list.
  /// </summary>
  public void GridBlitzed(Nuts_GridPosition grid)
  {
    if (!inSixth)
    {
      Boolean actionTriggered = true;
      List<Nuts_GridPosition> triggeredGrids = new List<Nuts_GridPosition>();
      triggeredGrids.Add(grid);
      EvaluateConditions(actionTriggered, triggeredGrids, null);
    }
  }

  /// <summary>
  /// Collects the cards for the attack conditions. With conditionAttackedByUnits only the attackers
  /// go in; in every other case the attackers and attackSetupManager.defendingCardsList go in
  /// together. After evaluating, an allowed "Fog Lifts Suddenly!" card whose side equals
  /// AI.isAllied lifts fog at the defending grid, if fog is there, and then disposes of itself.
  /// </summary>
  public void GridAttacked(Nuts_GridPosition attackedGrid, List<System.Object> attackers)
  {

    if (!inSixth)
    {

      if (conditionAttackedByUnits)
      {
        List<Card> attackingCardsList = new List<Card>();
        foreach (Card card in attackers)
        {
          attackingCardsList.Add(card);
        }
        EvaluateConditions(true, null, attackingCardsList);
      }
      else
      {
        if (conditionUnitsInAttack)
        {
          List<Card> attackingCardsList = new List<Card>();
          foreach (Card card in attackers)
          {
            attackingCardsList.Add(card);
          }
          foreach (Card card in attackSetupManager.defendingCardsList)
          {
            attackingCardsList.Add(card);
          }
          EvaluateConditions(true, null, attackingCardsList);
        }
        else
        {
          List<Card> attackingCardsList = new List<Card>();
          foreach (Card card in attackers)
          {
            attackingCardsList.Add(card);
          }
          foreach (Card card in attackSetupManager.defendingCardsList)
          {
            attackingCardsList.Add(card);
          }
          EvaluateConditions(true, null, attackingCardsList);
        }
      }

      if (allowed && isAllied == AI.isAllied && isUnit == false && eventData.name == "Fog Lifts Suddenly!")
      {
        if (attackSetupManager == null)
        {
          attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
        }
        WeatherManager localWeatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;
        if (localWeatherManager.FogAtLocation(attackSetupManager.defendingNutsGrid))
        {
          localWeatherManager.LiftFog(attackSetupManager.defendingNutsGrid);
          attackSetupManager.UpdateStats();
          GridPosition fogCardGrid = GetGridPos();
          if (fogCardGrid != null)
          {
            fogCardGrid.RemoveCardFromArea(this);
          }
          // Destroy takes effect at the end of the frame. Deactivating first hides the card and
          // stops its components at once.
          gameObject.SetActive(false);
          Destroy(gameObject);
        }
      }
    }
  }

  /// <summary>
  /// Example: a mechanized unit in supply with no mud and no mech-to-leg modifier gets 2 moves. The
  /// same unit out of supply or in mud gets 1. The moved and attacked flags are cleared in every
  /// case.
  /// </summary>
  public void ResetMovement()
  {
    if (isMechanizedForMovement() && !outOfSupply)
    {
      movesThisTurn = 2;
    }
    else
    {
      movesThisTurn = 1;
    }
    movedThisTurn = false;
    attackedThisTurn = false;
  }

  /// <summary>
  /// Cuts a mechanized unit from 2 moves to 1 when it no longer counts as mechanized for movement.
  /// Any other value is left as it is.
  /// </summary>
  public void ClampToFuelShortage()
  {
    if (data.mechanized)
    {
      if (!isMechanizedForMovement())
      {
        if (movesThisTurn == 2)
        {
          movesThisTurn = 1;
        }
      }
    }
  }

  /// <summary>
  /// Subscribed to nextPhaseStartNotifier. Refresh calls it with reset false, so availability is
  /// re-evaluated without the once-per-turn resets. It does nothing while the event interrupt panel
  /// is open. Otherwise it clears selection and overlays, then re-evaluates for the current phase.
  /// </summary>
  void NewPhase(Boolean reset = true)
  {

    if (this == null || gameObject == null)
    {
      return;
    }

    if (attackSetupManager == null)
    {
      attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
    }

    if (attackSetupManager.inEventInterruptPanel)
    {
      return;
    }

    hasEnemy = false;
    dragScript.enabled = false;

    if (highlightSprite != null)
    {
      highlightSprite.enabled = false;
    }
    if (unavaliableOverlay != null)
    {
      unavaliableOverlay.enabled = false;
      unavaliableOverlay.color = Color.white;
    }
    selected = false;
    allowed = false;

    // A card in the sixth keeps the cleared visuals and skips all phase logic.
    if (inSixth)
    {
      return;
    }

    if (gamePhase != null)
    {
      if (isUnit)
      {
        switch (gamePhase.phase)
        {
          case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
            if (isAllied && reset)
            {
              Stat_Modifier modif = cardModifier.GetAdvanceIntoOccupiedModifier();
              // GetAdvanceIntoOccupiedModifier is called again after each detach. The loop ends
              // only when it returns null, which relies on DetachFromAllCards removing that
              // modifier from this card.
              while (modif != null)
              {
                modif.DetachFromAllCards(true);
                modif = cardModifier.GetAdvanceIntoOccupiedModifier();
              }

              ResetMovement();
            }
            if (isAllied && cardInHand())
            {
              dragScript.enabled = true;
              unavaliableOverlay.enabled = false;
              unavaliableOverlay.color = Color.white;
              if (isUnit)
              {
                EvaluateIsPlaceable(false);
              }
            }
            break;
          case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
            // No side check here: EvaluateIsMovable and EvaluateHasEnemies check the phase and
            // side themselves.
            EvaluateIsMovable();
            break;
          case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
            EvaluateHasEnemies();
            break;
          case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
            if (!isAllied && reset)
            {
              Stat_Modifier modif = cardModifier.GetAdvanceIntoOccupiedModifier();
              while (modif != null)
              {
                modif.DetachFromAllCards(true);
                modif = cardModifier.GetAdvanceIntoOccupiedModifier();
              }
              ResetMovement();
            }
            if (!isAllied && cardInHand())
            {
              dragScript.enabled = true;
              unavaliableOverlay.enabled = false;
              unavaliableOverlay.color = Color.white;
              if (isUnit)
              {
                EvaluateIsPlaceable(false);
              }
            }
            break;
          case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
            EvaluateIsMovable();
            break;
          case GamePhaseManager.GamePhase.GERMAN_COMBAT:
            EvaluateHasEnemies();
            break;
        }

        if (isAllied && gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT && reset)
        {
          attackedBySSUnitLastTurn = false;
          hitFromArtilleryAttack = false;
        }
      }
      else
      {

        //might need to destroy the army card
        if (!cardInHand() && gamePhase.phase == eventData.disposalPhase && reset)
        {

          GridPosition currentGrid = GetGridPos();

          if (currentGrid != null)
          {
            currentGrid.RemoveCardFromArea(this);
          }
          if (eventData.statModifierToPlay != null)
          {
            eventData.statModifierToPlay.DetachFromAllCards(false);
          }
          gameObject.SetActive(false);
          Destroy(gameObject);
          return;
        }
        //Special catch for truly famous general patton
        else if (isAllied && gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT && eventData.name == "Truly Famous General: Patton")
        {
          if (reset)
          {
            ResetMovement();
          }
        }


        else if (!isAllied && !cardInHand() && eventData.name == "Captured Fuel Depot")
        {
          // A placed axis "Captured Fuel Depot" card stays while an axis mechanized unit is on its
          // chosen grid. While it stays, it marks that grid and the adjacent one with
          // capturedDepot. Otherwise it removes its grid indicators and destroys itself.
          Boolean doDisposal = true;
          if (eventGridSelection != null)
          {
            List<System.Object> targetCards = eventGridSelection.FindAll(Nuts_GridPosition.FindAxis);
            if (targetCards != null && targetCards.Count > 0)
            {

              targetCards = targetCards.FindAll(Nuts_GridPosition.FindMechanized);

              if (targetCards != null && targetCards.Count > 0)
              {
                eventGridSelection.capturedDepot = true;
                doDisposal = false;
                if (eventAdjacentGridSelection != null)
                {
                  eventAdjacentGridSelection.capturedDepot = true;
                }
              }

            }
          }

          if (doDisposal)
          {
            if (eventGridSelection != null)
            {
              eventGridSelection.gridPosition.RemoveCardFromArea(this);
            }

            if (gridEventIndicator != null)
            {
              CardListManager cardListMan = (FindObjectOfType(typeof(CardListManager)) as CardListManager);
              cardListMan.RemoveGridEventIndicator(gridEventIndicator, eventGridSelection);
              if (gridAdjacentEventIndicator != null)
              {
                cardListMan.RemoveGridEventIndicator(gridAdjacentEventIndicator, eventAdjacentGridSelection);
              }
            }

            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
          }
        }

        // Only event cards that survive the disposal checks reach this condition evaluation.
        EvaluateConditions(false, null, null);

      }
    }




  }

  /// <summary>
  /// Runs each time the GameObject becomes active, including when ReparentCard reactivates it, so
  /// the card can scroll its list again.
  /// </summary>
  void OnEnable()
  {
    dragScrollView.enabled = true;
  }

  /// <summary>
  /// The roll is shown red when it exceeds GetCohesion() - (hits - 1). Example: cohesion 4 with 1
  /// hit gives a threshold of 4, so a 5 is red. With 2 hits the threshold is 3, so a 4 is red. A
  /// timer started by name then clears the text.
  /// </summary>
  public void ShowCohesionRoll(int rollValue)
  {

    if (rollValue > (GetCohesion() - (hits - 1)))
    {
      roll.color = Color.red;
    }
    else
    {
      roll.color = Color.white;
    }

    roll.text = rollValue.ToString();
    StartCoroutine("ResetRollAfterDelay");
  }

  IEnumerator ResetRollAfterDelay()
  {

    // The delay is 10 seconds scaled by AnimationSpeed.animMultiplier.
    yield return new WaitForSeconds(10.0f * AnimationSpeed.animMultiplier);

    roll.text = "";
  }

  /// <summary>
  /// Builds the entry-point label while the card is off the board, and returns "" once it is in
  /// play. An entry counts as present when its coordinates are not -1. Letters come from
  /// GetLetter(x) and the y value is appended as it is. Example: entryPoint (2,3) alone gives "C3";
  /// with entryPoint2 (2,5) it gives "C3-5"; with entryPoint2 (4,3) it gives "C-E3". Entries that
  /// share neither x nor y give "".
  /// </summary>
  public string GetLocationString()
  {

    if (data.entryPoint.x != -1)
    {

      if (data.entryPoint2.x != -1 && data.entryPoint2.y != -1)
      {
        hasSecondEntry = true;
      }

      if (data.entryPoint3.x != -1 && data.entryPoint3.y != -1)
      {
        hasThirdEntry = true;
      }

      Boolean inPlay = (currentNutsGridStore != null);

      if (!hasSecondEntry && !hasThirdEntry)
      {
        if (!inPlay)
          return Card.GetLetter((int)data.entryPoint.x) + data.entryPoint.y;
      }
      else if (hasThirdEntry)
      {

        // When there are three entries, the label spans from the first entry to the third, so the
        // second is assumed to lie between them.
        if (data.entryPoint.x == data.entryPoint2.x && data.entryPoint.x == data.entryPoint3.x)
        {
          if (!inPlay)
            return Card.GetLetter((int)data.entryPoint.x) + data.entryPoint.y + "-" + data.entryPoint3.y;
        }
        else
        {
          if (data.entryPoint.y == data.entryPoint2.y && data.entryPoint.y == data.entryPoint3.y)
          {
            if (!inPlay)
              return Card.GetLetter((int)data.entryPoint.x) + "-" + Card.GetLetter((int)data.entryPoint3.x) + data.entryPoint.y;
          }
        }

      }
      else
      {

        if (data.entryPoint.x == data.entryPoint2.x)
        {
          if (!inPlay)
            return Card.GetLetter((int)data.entryPoint.x) + data.entryPoint.y + "-" + data.entryPoint2.y;
        }
        else
        {
          if (data.entryPoint.y == data.entryPoint2.y)
          {
            if (!inPlay)
              return Card.GetLetter((int)data.entryPoint.x) + "-" + Card.GetLetter((int)data.entryPoint2.x) + data.entryPoint.y;
          }
        }

      }
    }

    return "";
  }

  /// <summary>
  /// Units only. Writes the modified stats from the Get* methods into the labels.
  /// </summary>
  public void RefreshStats()
  {

    if (isUnit)
    {
      infantry.text = GetInfantry().ToString();
      artillery.text = GetArtillery().ToString();
      armor.text = GetArmor().ToString();
      cohesion.text = GetCohesion().ToString();
    }
  }

  /// <summary>
  /// Adds one indicator row under eventListTable, sized to 60% of the card's widget width. For
  /// example, a card 200 wide gets a row 120 wide. The row is kept in cardEventListEntry so
  /// RemoveEventIndicator can find it by id.
  /// </summary>
  public void AddEventIndicator(String name, String effectSummary, String iconName, String id)
  {
    if (!inSixth)
    {
      GameObject listEntryObject = NGUITools.AddChild(eventListTable.gameObject, eventListPrefab);
      CardEventListEntry listEntry = listEntryObject.GetComponent<CardEventListEntry>();
      UIWidget listEntryWidget = listEntryObject.GetComponent<UIWidget>();
      UIWidget cardWidget = gameObject.GetComponent<UIWidget>();
      listEntryWidget.width = Mathf.FloorToInt(cardWidget.width * 0.6f);
      listEntry.Setup(name, effectSummary, iconName, id);
      eventListTable.gameObject.SetActive(true);
      eventListTable.repositionNow = true;
      cardEventListEntry.Add(listEntry);
      eventListBackground.SetActive(true);
    }
  }

  /// <summary>
  /// Removes only the first row whose id matches. The background is hidden when the last row goes.
  /// The table repositions whether or not a row was found.
  /// </summary>
  public void RemoveEventIndicator(string eventCardDataID)
  {
    CardEventListEntry entryToRemove = null;

    foreach (CardEventListEntry listEntry in cardEventListEntry)
    {
      if (listEntry.eventCardDataID == eventCardDataID)
      {
        entryToRemove = listEntry;
        break;
      }
    }

    if (entryToRemove != null)
    {
      cardEventListEntry.Remove(entryToRemove);
      Destroy(entryToRemove.gameObject);

      if (cardEventListEntry.Count == 0)
      {
        eventListBackground.SetActive(false);
      }
    }

    eventListTable.repositionNow = true;
  }

  public void AddCardModifier(Stat_Modifier statModifier)
  {
    if (cardModifier != null && !inSixth)
    {
      cardModifier.AddStatModifier(statModifier, this);
    }
  }

  public void DestroyAttachedEvent(Stat_Modifier statModifier, Boolean destroyIfZero = true)
  {
    if (cardModifier != null)
    {
      cardModifier.RemoveEventModifier(statModifier, this, destroyIfZero);
    }
  }

  public void DestroyAttachedEvents()
  {
    if (cardModifier != null)
    {
      cardModifier.RemoveAttachedModifiers(this);
    }
  }

  /// <summary>
  /// Returns null when the card has no modifier component.
  /// </summary>
  public List<Card> GetAttachedEventsThatAbsorbHits()
  {
    if (cardModifier != null)
    {
      return cardModifier.GetModifierAttachedEventsThatAbsorbHits();
    }

    return null;
  }

  /// <summary>
  /// Redraws the card from its data. It runs Init first if needed. A unit then updates its cohesion
  /// and hit visuals, side sprites, stats and entry label, and ends with NewPhase(false) to
  /// re-apply availability. An event card shows its full face and is re-evaluated while in hand; on
  /// the board it shows only its name and hits.
  /// </summary>
  public void Refresh()
  {

    if (this == null || gameObject == null)
    {
      return;
    }

    if (!initialised)
    {
      Init();
    }

    if (isUnit)
    {
      if (gamePhase.phase != GamePhaseManager.GamePhase.AMERICAN_COMBAT && gamePhase.phase != GamePhaseManager.GamePhase.GERMAN_COMBAT)
      {
        tickSprite.enabled = false;
      }

      // During cohesion phases the red overlay follows cohesionFailed. In other phases the failed
      // sprite shows whenever CohesionCheck.ValueForCard returns 0 or less.
      if (gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COHESION || gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COHESION)
      {
        if (cohesionFailed)
        {
          unavaliableOverlay.enabled = true;
          unavaliableOverlay.color = Color.red;
          cohesionFailedSprite.enabled = true;
        }
        else
        {
          unavaliableOverlay.enabled = false;
          unavaliableOverlay.color = Color.white;
          cohesionFailedSprite.enabled = false;
        }
      }
      else
      {
        cohesionFailedSprite.enabled = CohesionCheck.ValueForCard(this) <= 0;
      }

      divisionDisplay.ShowDivision(isAllied, data.division);
      gameObject.name = "Card:" + data.name;
      nameLabel.text = data.name;
      // Cleared so that GetLocationString recomputes them from data just below.
      hasSecondEntry = false;
      hasThirdEntry = false;

      if (backgroundSprite != null)
      {
        if (isAllied)
        {
          backgroundSprite.spriteName = "HUD_icon_unit_USA";
          dataSprite.spriteName = "HUD_component_unitinfo_USA";
        }
        else
        {
          backgroundSprite.spriteName = "HUD_icon_unit_Germany";
          dataSprite.spriteName = "HUD_component_unitinfo_German";
        }

        if (data.isNorth)
        {
          dataSprite.color = Color.white;
        }
        else
        {
          dataSprite.color = Color.gray;
        }
      }

      RefreshStats();

      if (data.mechanized)
      {
        alliedMechSprite.enabled = isAllied;
        axisMechSprite.enabled = !isAllied;
        legSprite.enabled = false;
      }
      else
      {
        legSprite.enabled = true;
        alliedMechSprite.enabled = false;
        axisMechSprite.enabled = false;
      }

      if (attackSetupManager == null)
      {
        attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
      }

      // Hits are shown while the card is in the hit panel or while the combat summary panel is
      // visible.
      if (inHitPanel || attackSetupManager.combatSummaryPanel.isVisible)
      {
        hitsContainer.enabled = true;
        if (hits > 0)
        {
          hitSprite.enabled = true;
          hitLabel.text = hits.ToString();
        }
        else
        {
          hitSprite.enabled = false;
          hitLabel.text = "";
        }
      }
      else
      {
        hitsContainer.enabled = false;
      }

      if (entry != null)
      {
        entry.text = GetLocationString();
      }

      NewPhase(false);
    }
    else
    {
      gameObject.name = "Card Event:" + eventData.name;
      nameLabel.text = eventData.name;

      if (cardInHand())
      {
        hitsContainer.enabled = false;

        if (isAllied)
        {
          eventBackgroundSprite.spriteName = "HUD_icon_unit_USA";
          if (eventData.isNorth)
          {
            eventTopBackground.spriteName = "HUD_component_smallcard_usa_event";
          }
          else
          {
            eventTopBackground.spriteName = "HUD_component_smallcard_usa_unit";
          }
          eventPhotoBackground.spriteName = "HUD_component_smallcard_usa";
        }
        else
        {
          eventBackgroundSprite.spriteName = "HUD_icon_unit_Germany";
          if (eventData.isNorth)
          {
            eventTopBackground.spriteName = "HUD_component_smallcard_germany_event";
          }
          else
          {
            eventTopBackground.spriteName = "HUD_component_smallcard_germany_unit";
          }
          eventPhotoBackground.spriteName = "HUD_component_smallcard_germany";
        }

        eventIconSprite.spriteName = eventData.icon;

        // Resources.Load returns null when no asset exists at that path, and in that case the
        // previous photo is kept.
        Sprite photo = Resources.Load<Sprite>("Cards/" + eventData.photoID);
        if (photo != null)
        {
          eventPhoto.sprite2D = photo;
        }

        eventSummaryLabel.text = eventData.summary;
        eventPlayOnSprite.enabled = true;

        if (eventData.playOn == EventCardData.PlayOn.Full_Map)
        {
          eventPlayOnLabel.text = "Full Map";
        }
        else if (eventData.playOn == EventCardData.PlayOn.All_Units)
        {
          eventPlayOnLabel.text = "All Units";
        }
        else
        {
          // Any other play-on value is shown by its enum name.
          eventPlayOnLabel.text = eventData.playOn.ToString();
        }

        ShowEventPhase(eventData.allowedPhase);
        EvaluateConditions(false, null, null);
      }
      else
      {
        eventPlayOnSprite.enabled = false;
        eventPlayOnLabel.text = "";
        eventPhaseSideSprite.enabled = false;
        eventPhaseLabel.text = "";

        if (gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT)
        {
          hitsContainer.enabled = true;
          if (hits > 0)
          {
            hitSprite.enabled = true;
            hitLabel.text = hits.ToString();
          }
          else
          {
            hitSprite.enabled = false;
            hitLabel.text = "";
          }
        }
        else
        {
          hitsContainer.enabled = false;
        }
      }
    }
  }

  /// <summary>
  /// Cards in the sixth always return false. Units go to EvaluateUnitConditions, which always
  /// returns false, so only event cards can be enabled this way.
  /// </summary>
  public Boolean EvaluateConditions(Boolean actionTriggered, List<Nuts_GridPosition> triggeredGrids, List<Card> triggeredCards)
  {
    if (inSixth)
    {
      return false;
    }

    if (isUnit)
    {
      return EvaluateUnitConditions(actionTriggered);
    }

    return EvaluateEventConditions(actionTriggered, triggeredGrids, triggeredCards);
  }

  Boolean EvaluateUnitConditions(Boolean actionTriggered)
  {
    return false;
  }

  /// <summary>
  /// Evaluates an event card in hand. While the interrupt panel is open, or when the card is out of
  /// hand, it returns the existing allowed value unchanged. Otherwise allowed is reset to false and
  /// becomes true only when the phase rule passes and entityListManager.EvaluateConditions
  /// succeeds, which also refills validGridPos and validCards. The overlay and dragging then follow
  /// allowed.
  /// </summary>
  public Boolean EvaluateEventConditions(Boolean actionTriggered, List<Nuts_GridPosition> triggeredGrids, List<Card> triggeredCards)
  {

    if (attackSetupManager == null)
    {
      attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
    }

    if (attackSetupManager.inEventInterruptPanel)
    {
      return allowed;
    }

    if (cardInHand() && !inSixth)
    {
      allowed = false;

      if (validGridPos != null)
      {
        validGridPos.Clear();
      }

      if (validCards != null)
      {
        validCards.Clear();
      }

      Boolean inCombatPhase = gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT;

      // Four ways the phase can pass: ANYTIME, an exact phase match, EITHER_COMBAT during either
      // combat phase, or one of the two supply-drop events in one specific combat phase while
      // aboutToMoveToCohesion is set.
      Boolean phaseAllowed = eventData.allowedPhase == GamePhaseManager.GamePhase.ANYTIME ||
                             eventData.allowedPhase == gamePhase.phase ||
                             (eventData.allowedPhase == GamePhaseManager.GamePhase.EITHER_COMBAT && inCombatPhase) ||
                             (eventData.name == "U.S. Supply Drop" && gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT && gamePhase.aboutToMoveToCohesion) ||
                             (eventData.name == "Supply Drop!" && gamePhase.aboutToMoveToCohesion && gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT);

      if (phaseAllowed)
      {
        // When actionCondition is set, a call without an action leaves allowed false.
        if (!actionCondition || actionTriggered)
        {
          allowed = entityListManager.EvaluateConditions(conditions, triggeredGrids, triggeredCards, out validGridPos, out validCards);
        }
      }

      unavaliableOverlay.enabled = !allowed;
      dragScript.enabled = allowed;

      // Weather events play themselves once allowed. aboutToChangeWeather blocks a second weather
      // card until the ChangeTo* callback clears it. The card animates to the weather indicator
      // through playerEventPlay or TestFan, depending on whether its side differs from
      // AI.isAllied. It leaves its area immediately, before the animation finishes.
      if (!gameGridManager.aboutToChangeWeather && allowed)
      {
        if (eventData.name == "Foul Weather" || eventData.name == "Weather Clears")
        {
          gameGridManager.aboutToChangeWeather = true;

          if (isAllied != AI.isAllied)
          {
            if (eventData.name == "Foul Weather")
            {
              gameGridManager.playerEventPlay.AnimateCardToPoint(this, gameGridManager.weatherIndicatorLocation, gameGridManager.eventCardBack, ChangeToFoulWeather);
            }
            else
            {
              gameGridManager.playerEventPlay.AnimateCardToPoint(this, gameGridManager.weatherIndicatorLocation, gameGridManager.eventCardBack, ChangeToClearWeather);
            }
          }
          else
          {
            TestFan fan = FindObjectOfType(typeof(TestFan)) as TestFan;
            if (eventData.name == "Foul Weather")
            {
              fan.AnimateEventCardToPoint(this, gameGridManager.weatherIndicatorLocation, ChangeToFoulWeather);
            }
            else
            {
              fan.AnimateEventCardToPoint(this, gameGridManager.weatherIndicatorLocation, ChangeToClearWeather);
            }
          }

          GridPosition currentGrid = GetGridPos();

          if (currentGrid != null)
          {
            currentGrid.RemoveCardFromArea(this);
          }
        }
      }
    }

    return allowed;
  }

  /// <summary>
  /// The four Temp* methods only toggle the overlay, or dragging, on cards already allowed; allowed
  /// itself is not changed. TempAllowEvent with showRegardless skips the check.
  /// </summary>
  public void TempAllowUnit()
  {
    if (allowed && isUnit)
    {
      unavaliableOverlay.enabled = false;
    }
  }

  public void TempDissalowUnit()
  {
    if (allowed && isUnit)
    {
      unavaliableOverlay.enabled = true;
    }
  }

  public void TempDisallowEvent()
  {
    if (allowed && !isUnit)
    {
      unavaliableOverlay.enabled = true;
      dragScript.enabled = false;
    }
  }

  public void TempAllowEvent(Boolean showRegardless = false)
  {
    if ((allowed && !isUnit) || showRegardless)
    {
      unavaliableOverlay.enabled = false;
      dragScript.enabled = true;
    }
  }

  /// <summary>
  /// Animation callback: clears the pending-weather flag, sets the weather to not clear and
  /// destroys the card. ChangeToClearWeather does the same but sets the weather to clear.
  /// </summary>
  void ChangeToFoulWeather(Card card)
  {
    gameGridManager.aboutToChangeWeather = false;
    WeatherManager localWeatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;
    localWeatherManager.SetWeatherClear(false);
    gameObject.SetActive(false);
    Destroy(gameObject);
  }

  void ChangeToClearWeather(Card card)
  {
    gameGridManager.aboutToChangeWeather = false;
    WeatherManager localWeatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;
    localWeatherManager.SetWeatherClear(true);
    gameObject.SetActive(false);
    Destroy(gameObject);
  }

  /// <summary>
  /// Maps 0..5 to "A".."F". Any other number gives "", so GetLetter(3) is "D" and GetLetter(6) is
  /// "".
  /// </summary>
  public static string GetLetter(int num)
  {
    switch (num)
    {
      case 0:
        return "A";
      case 1:
        return "B";
      case 2:
        return "C";
      case 3:
        return "D";
      case 4:
        return "E";
      case 5:
        return "F";
      default:
        return "";
    }
  }

  /// <summary>
  /// The parameter hides the gamePhase field. Side-specific phases show the matching side icon;
  /// ANYTIME and EITHER_COMBAT hide it. Phases not listed leave the sprite and label unchanged.
  /// </summary>
  void ShowEventPhase(GamePhaseManager.GamePhase gamePhase)
  {
    switch (gamePhase)
    {
      case GamePhaseManager.GamePhase.AMERICAN_COHESION:
        eventPhaseSideSprite.enabled = true;
        eventPhaseSideSprite.spriteName = "HUD_icon_turn_USA";
        eventPhaseLabel.text = "COHESION";
        break;
      case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
        eventPhaseSideSprite.enabled = true;
        eventPhaseSideSprite.spriteName = "HUD_icon_turn_USA";
        eventPhaseLabel.text = "COMBAT";
        break;
      case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
        eventPhaseSideSprite.enabled = true;
        eventPhaseSideSprite.spriteName = "HUD_icon_turn_USA";
        eventPhaseLabel.text = "REINFORCEMENT";
        break;
      case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
        eventPhaseSideSprite.enabled = true;
        eventPhaseSideSprite.spriteName = "HUD_icon_turn_USA";
        eventPhaseLabel.text = "MOVEMENT";
        break;
      case GamePhaseManager.GamePhase.GERMAN_COHESION:
        eventPhaseSideSprite.enabled = true;
        eventPhaseSideSprite.spriteName = "HUD_icon_turn_germany";
        eventPhaseLabel.text = "COHESION";
        break;
      case GamePhaseManager.GamePhase.GERMAN_COMBAT:
        eventPhaseSideSprite.enabled = true;
        eventPhaseSideSprite.spriteName = "HUD_icon_turn_germany";
        eventPhaseLabel.text = "COMBAT";
        break;
      case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
        eventPhaseSideSprite.enabled = true;
        eventPhaseSideSprite.spriteName = "HUD_icon_turn_germany";
        eventPhaseLabel.text = "REINFORCEMENT";
        break;
      case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
        eventPhaseSideSprite.enabled = true;
        eventPhaseSideSprite.spriteName = "HUD_icon_turn_germany";
        eventPhaseLabel.text = "MOVEMENT";
        break;
      case GamePhaseManager.GamePhase.ANYTIME:
        eventPhaseSideSprite.enabled = false;
        eventPhaseLabel.text = "ANYTIME";
        break;
      case GamePhaseManager.GamePhase.EITHER_COMBAT:
        eventPhaseSideSprite.enabled = false;
        eventPhaseLabel.text = "COMBAT";
        break;
    }
  }

  public void Reset()
  {
    bonusCohesion = 0;
    // Uses NGUI bold markup, so 2 hits display as "[b]2[/b]h".
    hitsLabel.text = "[b]" + hits + "[/b]h";
    selected = false;
    allowed = false;
  }

  public void UpdateHitLabel()
  {
    Refresh();
  }

  /// <summary>
  /// Reached through SendMessage from OnDragOver on the card being hovered. It finds the colliders
  /// named PopulationCollider and TerrainCollider under the UI root, inactive ones included, and a
  /// later match of the same name replaces an earlier one. For a same-side hovered card, it
  /// forwards drag-over to the population collider when that card is in city, town or village
  /// terrain, and to the terrain collider otherwise.
  /// </summary>
  public void DraggedOverCard(Card card)
  {

    UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
    PopulationDraggable[] dragTextures = root.GetComponentsInChildren<PopulationDraggable>(true);

    PopulationDraggable populationCollider = null;
    PopulationDraggable terrainCollider = null;

    foreach (PopulationDraggable drag in dragTextures)
    {
      if (drag.name == "PopulationCollider")
      {
        populationCollider = drag;
      }
      else
      {
        if (drag.name == "TerrainCollider")
        {
          terrainCollider = drag;
        }
      }
    }

    if (populationCollider != null && terrainCollider != null && card.isAllied == this.isAllied)
    {
      if (card.terrainType == TerrainModifier.TerritoryType.CITY ||
          card.terrainType == TerrainModifier.TerritoryType.TOWN ||
          card.terrainType == TerrainModifier.TerritoryType.VILLAGE)
      {
        populationCollider.OnDragOver(this.gameObject);
      }
      else
      {
        terrainCollider.OnDragOver(this.gameObject);
      }
    }

  }

  /// <summary>
  /// Mirror of DraggedOverCard: sends drag-out to whichever collider that card's terrain selects.
  /// </summary>
  public void DraggedOverCardEnd(Card card)
  {

    UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
    PopulationDraggable[] dragTextures = root.GetComponentsInChildren<PopulationDraggable>(true);

    PopulationDraggable populationCollider = null;
    PopulationDraggable terrainCollider = null;

    foreach (PopulationDraggable drag in dragTextures)
    {
      if (drag.name == "PopulationCollider")
      {
        populationCollider = drag;
      }
      else
      {
        if (drag.name == "TerrainCollider")
        {
          terrainCollider = drag;
        }
      }
    }

    if (populationCollider != null && terrainCollider != null && card.isAllied == this.isAllied)
    {
      if (card.terrainType == TerrainModifier.TerritoryType.CITY ||
          card.terrainType == TerrainModifier.TerritoryType.TOWN ||
          card.terrainType == TerrainModifier.TerritoryType.VILLAGE)
      {
        populationCollider.OnDragOut(this.gameObject);
      }
      else
      {
        terrainCollider.OnDragOut(this.gameObject);
      }
    }

  }

  /// <summary>
  /// Hides the indicator list while the card is dragged. ReparentCard shows it again.
  /// </summary>
  public void OnDragDropStart()
  {

    if (eventListTable != null)
    {
      eventListTable.gameObject.SetActive(false);
      eventListBackground.SetActive(false);
    }


  }

  public void OnDragDropMove(Vector2 delta)
  {
    // Moves the card to the touch point converted into world space by the active UI camera.
    transform.position = UICamera.currentCamera.ScreenToWorldPoint(UICamera.currentTouch.pos);
  }

  /// <summary>
  /// Passing null clears the board grid but leaves currentGridID as it was, so cardInHand keeps
  /// reporting the last named area.
  /// </summary>
  public void SetNutsGrid(Nuts_GridPosition nutsGrid)
  {
    if (currentNutsGridStore == null && nutsGrid != null)
    {
      initialEntryPoint = nutsGrid;
    }
    currentNutsGridStore = nutsGrid;

    if (nutsGrid != null)
    {
      currentGridID = nutsGrid.gameObject.name;
    }
  }

  public Nuts_GridPosition GetNutsGrid()
  {
    return currentNutsGridStore;
  }

  public void SetGridPos(GridPosition gridPos)
  {
    currentGridPosStore = gridPos;

    if (gridPos != null)
    {
      currentGridID = gridPos.gameObject.name;
    }
  }

  public GridPosition GetGridPos()
  {
    return currentGridPosStore;
  }

  public void SetAsDead()
  {
    cohesionFailedSprite.enabled = true;
  }

  public void SetReformInProgress(Boolean inProgress)
  {
    reformCheckSprite.gameObject.SetActive(inProgress);
  }

  public void SetAsAlive()
  {
    cohesionFailedSprite.enabled = false;
  }

  /// <summary>
  /// Only allied combat hits from artillery set hitFromArtilleryAttack. Every hit refreshes the
  /// whole card through UpdateHitLabel.
  /// </summary>
  public void AddHit(Boolean hitFromCombat, Boolean isArtilleryHit)
  {

    if (!inSixth)
    {
      if (hitFromCombat && isAllied && isArtilleryHit)
      {
        hitFromArtilleryAttack = true;
      }
      hits++;

      UpdateHitLabel();
    }
  }

  public void RemoveHit()
  {
    if (!inSixth)
    {
      hits--;

      UpdateHitLabel();
    }
  }


  /// <summary>
  /// The parameter means in supply. Each out-of-supply call adds one non-combat hit while hits are
  /// below cohesion. Example: with cohesion 3, a card with 2 hits goes to 3, and a card with 3 hits
  /// gains nothing. It also sets outOfSupply and its sprite.
  /// </summary>
  public void SetOutOfSupplyState(Boolean inSupply)
  {

    if (!inSixth)
    {
      if (isUnit)
      {

        if (!inSupply && hits < GetCohesion())
        {
          AddHit(false, false);
        }

        outOfSupply = !inSupply;
        outOfSupplySprite.enabled = !inSupply;
      }
    }
  }

  /// <summary>
  /// Units use the reinforcement handler in draw phases and the movement handler in movement phases
  /// and START. Drops in cohesion and combat phases are ignored here. Event cards always go to
  /// EventOnDragDropRelease.
  /// </summary>
  public void OnDragDropRelease(GameObject surface, Transform mParent)
  {

    if (isUnit)
    {

      switch (gamePhase.phase)
      {
        case GamePhaseManager.GamePhase.START:
          MovementOnDragDropRelease(surface, mParent);
          break;
        case GamePhaseManager.GamePhase.GERMAN_COHESION:
          break;
        case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
          DrawAndReinforcementOnDragDropRelease(surface, mParent);
          break;
        case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
          MovementOnDragDropRelease(surface, mParent);
          break;
        case GamePhaseManager.GamePhase.GERMAN_COMBAT:
          break;
        case GamePhaseManager.GamePhase.AMERICAN_COHESION:
          break;
        case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
          DrawAndReinforcementOnDragDropRelease(surface, mParent);
          break;
        case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
          MovementOnDragDropRelease(surface, mParent);
          break;
        case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
          break;
        default:
          break;
      }

    }
    else
    {
      EventOnDragDropRelease(surface, mParent);
    }
  }

  /// <summary>
  /// The two named prompts read eventGridSelection.name, so the grid must be set before the dialog
  /// is built.
  /// </summary>
  string GetEventPromptString()
  {

    switch (eventData.name)
    {
      case "Team Cherry":
        return "Restore Dead Mech unit to " + eventGridSelection.name + "?";
      case "Bridge Demolition":
        return "Attempt demolition of bridge at " + eventGridSelection.name + "?\nThis will have a 1/6 chance of failing";
      default:
        return "Play event card " + eventData.name + "?";
    }
  }

  /// <summary>
  /// Chooses how a dropped event card is played from its playOn value. Area, Bridge and River need
  /// a highlighted board grid and a confirm. Whole-map and side-wide events confirm straight away.
  /// Division and famous-general events offer a division choice. Single-unit events offer a unit
  /// choice. A drop with no surface, or one that is not accepted, returns the card to its list
  /// visible.
  /// </summary>
  void EventOnDragDropRelease(GameObject surface, Transform mParent)
  {

    if (attackSetupManager == null)
    {
      attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
    }

    Boolean inEventHandlingPanel = attackSetupManager.inEventInterruptPanel;

    eventGridSelection = null;

    if (surface != null)
    {

      // "Mass Surrender" always picks from the current defenders, wherever it is dropped.
      if (eventData.name == "Mass Surrender")
      {
        if (attackSetupManager == null)
        {
          attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
        }

        List<object> cardsOnDefenceList = attackSetupManager.defendingCardsList;
        EventSelection es = gamePhase.eventSelection;
        es.Setup(cardsOnDefenceList, eventData.name, "Choose unit", 0, false, false);
        es.cardSelected = EventCardSelection;
        // Returned to its list but left inactive while the selection panel is open;
        // EventCardSelection finishes the play.
        StartCoroutine(ReparentCard(mParent, false));
      }
      else
      {


        if (eventData.playOn == EventCardData.PlayOn.Area || eventData.playOn == EventCardData.PlayOn.Bridge || eventData.playOn == EventCardData.PlayOn.River)
        {
          Nuts_GridPosition nutsGrid = surface.GetComponent<Nuts_GridPosition>();

          if (nutsGrid != null && nutsGrid.highlighted)
          {

            eventGridSelection = nutsGrid;
            confirmDialog.SetActive(true);
            theParent = mParent;
            gameObject.transform.position = surface.transform.position;
            Nuts_ConfirmDialog localConfirmDialog = confirmDialog.GetComponent<Nuts_ConfirmDialog>();
            localConfirmDialog.Setup(Vector3.zero, GetEventPromptString(), true);
            localConfirmDialog.confirmPressed = EventPlaceConfirm;
            localConfirmDialog.denyPressed = EventPlaceDeny;


          }
          else
          {


            // Inside the interrupt panel, the airstrike events accept a drop anywhere and confirm
            // with no grid selected.
            if (inEventHandlingPanel)
            {
              if (eventData.name == "U.S. Airstrikes" || eventData.name == "Luftwaffe Airstrike!")
              {
                eventGridSelection = null;
                confirmDialog.SetActive(true);
                theParent = mParent;
                Nuts_ConfirmDialog localConfirmDialog = confirmDialog.GetComponent<Nuts_ConfirmDialog>();
                localConfirmDialog.Setup(Vector3.zero, GetEventPromptString(), true);
                localConfirmDialog.confirmPressed = EventPlaceConfirm;
                localConfirmDialog.denyPressed = EventPlaceDeny;
              }
              else
              {
                StartCoroutine(ReparentCard(mParent, true));
              }
            }
            else
            {
              StartCoroutine(ReparentCard(mParent, true));
            }

          }
        }
        else
        {
          if (eventData.playOn == EventCardData.PlayOn.All_Units ||
              eventData.playOn == EventCardData.PlayOn.Full_Map ||
              eventData.playOn == EventCardData.PlayOn.Attackers ||
              eventData.playOn == EventCardData.PlayOn.Defenders)
          {
            confirmDialog.SetActive(true);
            theParent = mParent;
            gameObject.transform.position = surface.transform.position;
            Nuts_ConfirmDialog localConfirmDialog = confirmDialog.GetComponent<Nuts_ConfirmDialog>();
            localConfirmDialog.Setup(Vector3.zero, GetEventPromptString(), true);
            localConfirmDialog.confirmPressed = EventPlaceConfirm;
            localConfirmDialog.denyPressed = EventPlaceDeny;
          }
          else
          {

            if (eventData.playOn == EventCardData.PlayOn.Division || eventData.playOn == EventCardData.PlayOn.FamousGeneral)
            {
              if (eventData.name == "Reconstitution")
              {

                // Counts dead same-side units per non-zero division. Example: dead units in
                // divisions 7, 7 and 9 give {7:2, 9:1}. Only divisions with at least 2 dead and at
                // least one card on an active grid qualify, so here only 7 could be offered.
                Dictionary<int, int> divisionsInDead = new Dictionary<int, int>();
                List<System.Object> cardsDead = null;
                if (isAllied)
                {
                  cardsDead = gameGridManager.deadCards.FindAll(Nuts_GridPosition.FindAllied);
                }
                else
                {
                  cardsDead = gameGridManager.deadCards.FindAll(Nuts_GridPosition.FindAxis);
                }
                cardsDead = cardsDead.FindAll(Nuts_GridPosition.FindUnits);
                int numberOfDivisionEntries = 0;

                foreach (Card card in cardsDead)
                {
                  if (card.data.division != 0)
                  {
                    if (divisionsInDead.TryGetValue(card.data.division, out numberOfDivisionEntries))
                    {
                      divisionsInDead[card.data.division] = numberOfDivisionEntries + 1;
                    }
                    else
                    {
                      divisionsInDead.Add(card.data.division, 1);
                    }
                  }
                }

                List<int> divisionsInDeadAndOnGrid = new List<int>();
                foreach (KeyValuePair<int, int> kvp in divisionsInDead)
                {
                  if (kvp.Value >= 2)
                  {

                    foreach (Nuts_GridPosition location in gameGridManager.activeGrids)
                    {
                      if (location.CardsOfDivisionAtGrid(kvp.Key) > 0)
                      {
                        divisionsInDeadAndOnGrid.Add(kvp.Key);
                        break;
                      }
                    }
                  }
                }

                List<int> divisionsToShow = new List<int>();
                Nuts_GridPosition nutsGrid;
                nutsGrid = surface.GetComponent<Nuts_GridPosition>();
                if (nutsGrid != null && nutsGrid.highlighted)
                {
                  Dictionary<int, int> divisionsAtSelectedLocation = nutsGrid.GetDivisionsAtGrid();
                  foreach (KeyValuePair<int, int> kvp in divisionsAtSelectedLocation)
                  {
                    if (divisionsInDeadAndOnGrid.Contains(kvp.Key) && kvp.Value > 0)
                    {
                      divisionsToShow.Add(kvp.Key);
                    }
                  }
                }

                // Dropping on a highlighted grid narrows the choice to the qualifying divisions
                // present there, and records that grid for PlayReconstitution. Otherwise every
                // qualifying division is offered.
                if (divisionsToShow == null || divisionsToShow.Count == 0)
                {
                  divisionsToShow.AddRange(divisionsInDeadAndOnGrid);
                }
                else
                {
                  eventGridSelection = nutsGrid;
                }

                if (divisionsToShow != null)
                {
                  gamePhase.eventSelection.SetupDivisions(divisionsToShow, eventData.name, "Choose division");
                  gamePhase.eventSelection.divisionSelected = EventDivisionSelection;
                }
              }
              else
              {

                if (eventData.playOn == EventCardData.PlayOn.FamousGeneral)
                {



                  // Negating a famous general needs a drop on an object whose name starts with
                  // "Famous General" and whose card is allied. On success this card is consumed at
                  // once, with no confirm.
                  if (surface.name.StartsWith("Famous General"))
                  {

                    FamousGeneralVisuals famVis = surface.GetComponent<FamousGeneralVisuals>();

                    Card cardFromVisuals = famVis.famousGeneralCard;
                    if (cardFromVisuals != null && cardFromVisuals.isAllied)
                    {

                      gameGridManager.NegateFamousGeneralCard(cardFromVisuals);

                      GridPosition currentGrid = GetGridPos();
                      if (currentGrid != null)
                      {
                        currentGrid.RemoveCardFromArea(this);
                      }
                      gameObject.SetActive(false);
                      Destroy(gameObject);
                      return;
                    }
                  }


                }
                else
                {
                  if (validCards != null)
                  {
                    List<int> divisionsOptions = new List<int>();
                    Nuts_GridPosition nutsGrid;
                    nutsGrid = surface.GetComponent<Nuts_GridPosition>();
                    if (nutsGrid != null && nutsGrid.highlighted)
                    {
                      foreach (Card card in validCards)
                      {
                        if (card.GetNutsGrid() == nutsGrid && card.isUnit && card.data.division != 0)
                        {
                          if (!divisionsOptions.Contains(card.data.division))
                          {
                            divisionsOptions.Add(card.data.division);
                          }
                        }
                      }
                    }

                    // If the dropped grid gives no division, every division among validCards is
                    // offered instead.
                    if (divisionsOptions == null || divisionsOptions.Count == 0)
                    {
                      foreach (Card card in validCards)
                      {
                        if (card.isUnit && card.data.division != 0)
                        {
                          if (!divisionsOptions.Contains(card.data.division))
                          {
                            divisionsOptions.Add(card.data.division);
                          }
                        }
                      }
                    }

                    if (divisionsOptions != null)
                    {
                      gamePhase.eventSelection.SetupDivisions(divisionsOptions, eventData.name, "Choose division");
                      gamePhase.eventSelection.divisionSelected = EventDivisionSelection;
                    }
                  }
                }
              }

              StartCoroutine(ReparentCard(mParent, false));
            }
            else
            {
              // Starts with all validCards. A drop on a highlighted grid keeps only the cards on
              // that grid; the loop runs backwards so removals do not skip entries.
              if (validCards != null)
              {
                List<System.Object> cardSelectionOptions = new List<System.Object>(validCards);

                Nuts_GridPosition nutsGrid;
                nutsGrid = surface.GetComponent<Nuts_GridPosition>();
                if (nutsGrid != null && nutsGrid.highlighted)
                {
                  for (int i = cardSelectionOptions.Count - 1; i >= 0; i--)
                  {
                    Card card = (Card)cardSelectionOptions[i];
                    if (card.GetNutsGrid() != nutsGrid)
                    {
                      cardSelectionOptions.Remove(card);
                    }
                  }
                }

                EventSelection es = gamePhase.eventSelection;
                es.Setup(cardSelectionOptions, eventData.name, "Choose unit", 0, false, false);
                es.cardSelected = EventCardSelection;
              }
              StartCoroutine(ReparentCard(mParent, false));

            }
          }
        }
      }
    }
    else
    {
      StartCoroutine(ReparentCard(mParent, true));
    }
  }

  /// <summary>
  /// Callback from the unit selection panel, handled by event name. The single-target stat events
  /// attach to the chosen unit and move onto its grid. "Mass Surrender" runs a cohesion check under
  /// its modifier, removes the modifier, and sends the unit to the dead cards on failure. "Friendly
  /// Fire" and "Boundary Confusion" act only in the combat interrupt panel. "Skorzeny Teams" either
  /// captures the bridge or asks how to act on the unit.
  /// </summary>
  public void EventCardSelection(Card selectedCard)
  {
    if (isUnit == false)
    {

      switch (eventData.name)
      {
        case "759th Tank Battalion":
        case "803rd TD Battalion":
        case "737th Tank Battalion":
        case "761st Tank Battalion":
        case "818th TD Battalion":
        case "Propaganda Leaflets":
        case "SS Scare":
        case "Rearguard Forces":
        case "Scratch Forces":
        case "Screamin' Meemies":
          eventPlayedOnSingleTarget = selectedCard;
          gameGridManager.PlaceCard(this, selectedCard.GetNutsGrid(), true);
          if (eventData.statModifierToPlay != null)
          {
            selectedCard.cardModifier.AddStatModifier(eventData.statModifierToPlay, selectedCard);
            selectedCard.RefreshStats();

            // Attack and defence totals are recomputed only while the combat interrupt panel is
            // open.
            if (gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT)
            {
              if (attackSetupManager == null)
              {
                attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
              }
              if (attackSetupManager.inEventInterruptPanel)
              {
                attackSetupManager.UpdateAttackNumbers();
                attackSetupManager.UpdateDefenderNumbers();
              }
            }
          }
          break;
        case "Mass Surrender":
          eventPlayedOnSingleTarget = selectedCard;
          if (eventData.statModifierToPlay != null)
          {
            selectedCard.cardModifier.AddStatModifier(eventData.statModifierToPlay, selectedCard);
            selectedCard.RefreshStats();

            if (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT)
            {
              if (attackSetupManager == null)
              {
                attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
              }
              // The modifier is removed whichever way the check goes, so it affects only this
              // check. The unit is removed from battle only on failure.
              if (CohesionCheck.DoCheck(selectedCard, selectedCard.GetIgnoreFailOnSix()))
              {
                selectedCard.cardModifier.RemoveEventModifier(eventData.statModifierToPlay, selectedCard);
              }
              else
              {
                selectedCard.cardModifier.RemoveEventModifier(eventData.statModifierToPlay, selectedCard);
                gameGridManager.deadCards.AddCardToArea(selectedCard);
                attackSetupManager.RemoveCardFromBattle(selectedCard);
              }

              if (attackSetupManager.inBlitzEventInterruptPanel)
              {
                attackSetupManager.UpdateAttackNumbers();
                attackSetupManager.UpdateDefenderNumbers();
              }

            }

            // The Mass Surrender card moves to the dead cards only if it was still in an area. The
            // early return skips the break below.
            GridPosition currentGrid = GetGridPos();

            if (currentGrid != null)
            {
              currentGrid.RemoveCardFromArea(this);
              gameGridManager.deadCards.AddCardToArea(this);
            }

            return;
          }
          break;
        case "Friendly Fire":
          if (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT)
          {
            if (attackSetupManager == null)
            {
              attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
            }
            if (attackSetupManager.inEventInterruptPanel)
            {
              GridPosition handGrid = GetGridPos();
              if (handGrid != null)
              {
                handGrid.RemoveCardFromArea(this);
              }
              attackSetupManager.SetCardToFriendlyFire(selectedCard, this, true);
              attackSetupManager.UpdateAttackNumbers();
              attackSetupManager.UpdateDefenderNumbers();
            }
          }
          break;
        case "Boundary Confusion":

          if (gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT)
          {
            if (attackSetupManager == null)
            {
              attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
            }
            if (attackSetupManager.inEventInterruptPanel)
            {
              gameGridManager.deadCards.AddCardToArea(this);
              attackSetupManager.SetCardToBoundaryConfusion(selectedCard, this);
              attackSetupManager.UpdateAttackNumbers();
              attackSetupManager.UpdateDefenderNumbers();
            }
          }

          break;
        case "Skorzeny Teams":

          // A null selection means the bridge option was chosen. The grid is marked as temporarily
          // owned and the card is disposed of.
          if (selectedCard == null)
          {
            eventGridSelection.MOD_BRIDGE_TEMP_OWNED = true;

            GridPosition currentGrid = GetGridPos();

            if (currentGrid != null)
            {
              currentGrid.RemoveCardFromArea(this);
            }

            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
          }

          skorzenyTeamsTarget = selectedCard;

          // The prompt text depends on whether the target has any legal move. Both prompts pass
          // option type 2 to the selection panel.
          if (movementManager.EvaluateMovement(skorzenyTeamsTarget, false, true))
          {
            gamePhase.eventSelection.Setup(null, eventData.name, "Select to reduce infantry value by 1, or move the unit", 2, true, false);
          }
          else
          {
            gamePhase.eventSelection.Setup(null, eventData.name, "Select to reduce infantry value by 1, (unit has no valid locations to move)", 2, true, false);
          }

          gamePhase.eventSelection.choiceMade = EventChoiceSelection;
          break;
        default:

          break;
      }
    }
  }

  /// <summary>
  /// Selects the move option for chosenCard and then presses chosenPosition as a user would, which
  /// reaches SkorzenyMoveChosen through the move mode set by EventChoiceSelection.
  /// </summary>
  public void AIdoSkorzenyTeam(Card chosenCard, Nuts_GridPosition chosenPosition)
  {
    skorzenyTeamsTarget = chosenCard;
    EventChoiceSelection(1);
    chosenPosition.OnPress(true);
  }

  /// <summary>
  /// Choice 1 puts the game into move mode for the target and highlights its moves. Choice 2
  /// applies the stat modifier and sets a disposal phase relative to the current one; for example,
  /// a choice made in AMERICAN_COMBAT is disposed of at AMERICAN_MOVEMENT. Either way the card then
  /// leaves its area.
  /// </summary>
  void EventChoiceSelection(int selection)
  {

    if (selection == 1)
    {
      gamePhase.SetSkorzenyMove(this);
      movementManager.EvaluateMovement(skorzenyTeamsTarget, true, true);
    }
    else if (selection == 2 && eventData.statModifierToPlay != null)
    {

      eventData.effectSummary = "-1 Infantry";
      skorzenyTeamsTarget.cardModifier.AddStatModifier(eventData.statModifierToPlay, skorzenyTeamsTarget);
      skorzenyTeamsTarget.RefreshStats();


      switch (gamePhase.phase)
      {
        case GamePhaseManager.GamePhase.AMERICAN_COHESION:
          eventData.disposalPhase = GamePhaseManager.GamePhase.GERMAN_COMBAT;
          break;
        case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
          eventData.disposalPhase = GamePhaseManager.GamePhase.GERMAN_COMBAT;
          break;
        case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
          eventData.disposalPhase = GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT;
          break;
        case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
          eventData.disposalPhase = GamePhaseManager.GamePhase.AMERICAN_MOVEMENT;
          break;
        case GamePhaseManager.GamePhase.GERMAN_COHESION:
          eventData.disposalPhase = GamePhaseManager.GamePhase.AMERICAN_COMBAT;
          break;
        case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
          eventData.disposalPhase = GamePhaseManager.GamePhase.AMERICAN_COMBAT;
          break;
        case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
          eventData.disposalPhase = GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT;
          break;
        case GamePhaseManager.GamePhase.GERMAN_COMBAT:
          eventData.disposalPhase = GamePhaseManager.GamePhase.GERMAN_MOVEMENT;
          break;
      }
    }

    GridPosition currentGrid = GetGridPos();

    if (currentGrid != null)
    {
      currentGrid.RemoveCardFromArea(this);
    }
  }

  /// <summary>
  /// Ignored unless the pressed grid is highlighted. A valid grid moves the target, ends move mode,
  /// clears all highlights, refreshes movability and destroys this card.
  /// </summary>
  public void SkorzenyMoveChosen(Nuts_GridPosition chosenGrid)
  {

    if (chosenGrid.highlighted)
    {
      gameGridManager.PlaceCard(skorzenyTeamsTarget, chosenGrid, true);
      gamePhase.SetSkorzenyMove(null);

      GridPosition currentGrid = GetGridPos();

      if (currentGrid != null)
      {
        currentGrid.RemoveCardFromArea(this);
      }

      gameGridManager.ResetHighlights();
      gameGridManager.ResetMovementHighlights();
      gameGridManager.UpdateIsMovable();
      gameObject.SetActive(false);
      Destroy(gameObject);
      return;
    }
  }

  /// <summary>
  /// Callback from the division selection panel. It removes the card from the hand if it is still
  /// there, then hands the division to the manager call for this event. Only "Reconstitution"
  /// destroys the card here. "SS Fanatical Effort" goes to the dead cards before it is played.
  /// </summary>
  void EventDivisionSelection(int selectedDivision)
  {

    if (cardInHand())
    {
      GridPosition currentGrid = GetGridPos();

      if (currentGrid != null)
      {
        currentGrid.RemoveCardFromArea(this);
      }
    }

    switch (eventData.name)
    {
      case "Famous General: Gavin":
      case "Famous General: Clarke":
      case "Famous General: Middleton":
      case "Famous General: Bayerlein":
      case "Famous General: FM Model":
      case "Famous SS General: Peiper":
        gameGridManager.PlayFamousGeneralCard(this, selectedDivision);
        break;
      case "Fuel Shortage":
        gameGridManager.PlayFuelShortageCard(this, selectedDivision);
        break;
      case "Looting":
        gameGridManager.PlayLootingCard(this, selectedDivision);
        break;
      case "SS Fanatical Effort":
        gameGridManager.deadCards.AddCardToArea(this);
        gameGridManager.PlayFanaticalEffort(this, selectedDivision);
        break;
      case "Reconstitution":
        PlayReconstitution(selectedDivision, eventGridSelection);
        gameObject.SetActive(false);
        Destroy(gameObject);
        break;
      default:
        break;
    }

  }

  /// <summary>
  /// Picks a random dead same-side unit of the chosen division and brings it back with 0 hits. It
  /// goes to selectedGrid when that grid still holds the division; otherwise to a random active
  /// grid whose division map contains it. It returns quietly when no such dead unit exists.
  /// </summary>
  public void PlayReconstitution(int selectedDivision, Nuts_GridPosition selectedGrid)
  {
    List<System.Object> deadUnits = null;

    if (isAllied)
    {
      deadUnits = gameGridManager.deadCards.FindAll(Nuts_GridPosition.FindAllied);
    }
    else
    {
      deadUnits = gameGridManager.deadCards.FindAll(Nuts_GridPosition.FindAxis);
    }

    if (deadUnits == null || deadUnits.Count == 0)
    {
      return;
    }

    deadUnits = deadUnits.FindAll(Nuts_GridPosition.FindUnits);

    if (deadUnits == null || deadUnits.Count == 0)
    {
      return;
    }

    for (int i = deadUnits.Count - 1; i >= 0; i--)
    {
      Card deadCard = deadUnits[i] as Card;
      if (!deadCard.isUnit || deadCard.data.division != selectedDivision)
      {
        deadUnits.Remove(deadCard);
      }
    }

    if (deadUnits.Count == 0)
    {
      return;
    }

    // Random.Range with int bounds excludes the upper bound, so every index from 0 to Count-1 can
    // be picked.
    Card restoredCard = deadUnits[UnityEngine.Random.Range(0, deadUnits.Count)] as Card;
    Boolean restored = false;

    if (selectedGrid != null && selectedGrid.CardsOfDivisionAtGrid(selectedDivision) > 0)
    {
      gameGridManager.deadCards.RemoveCardFromArea(restoredCard);
      restoredCard.hits = 0;
      gameGridManager.PlaceCard(restoredCard, selectedGrid, true);
      restored = true;
    }

    if (!restored)
    {
      List<Nuts_GridPosition> gridsWithDivision = new List<Nuts_GridPosition>();

      foreach (Nuts_GridPosition location in gameGridManager.activeGrids)
      {
        Dictionary<int, int> divisionsAtLocation = location.GetDivisionsAtGrid();
        if (divisionsAtLocation.ContainsKey(selectedDivision))
        {
          gridsWithDivision.Add(location);
        }
      }

      Nuts_GridPosition chosenGrid = gridsWithDivision[UnityEngine.Random.Range(0, gridsWithDivision.Count)];
      gameGridManager.deadCards.RemoveCardFromArea(restoredCard);
      restoredCard.hits = 0;
      gameGridManager.PlaceCard(restoredCard, chosenGrid, true);
    }
  }

  /// <summary>
  /// Keeps only the candidates standing on chosenGrid, places the event card on that grid, and
  /// applies the event modifier to each kept card.
  /// </summary>
  public void PlayEventOnAreaBridgeRiver(List<System.Object> validCardOptions, Nuts_GridPosition chosenGrid)
  {
    List<System.Object> cardsOnGrid = new List<System.Object>(validCardOptions);

    for (int i = cardsOnGrid.Count - 1; i >= 0; i--)
    {
      Card card = cardsOnGrid[i] as Card;
      if (card.GetNutsGrid() != chosenGrid)
      {
        cardsOnGrid.RemoveAt(i);
      }
    }

    gameGridManager.PlaceCard(this, chosenGrid, true);

    if (eventData.statModifierToPlay != null)
    {
      foreach (Card card in cardsOnGrid)
      {
        card.cardModifier.AddStatModifier(eventData.statModifierToPlay, card);
        card.RefreshStats();
      }
    }
  }

  public void StartPanzerScare()
  {
    DoPanzerScare();
  }

  /// <summary>
  /// Confirm callback for event drops; it acts only while the card is still in the hand, and
  /// removes it from the hand first. Cases that finish the card destroy it and return. Cases that
  /// clear playOnSelectedArea skip the generic area effect below. Any card still active at the end
  /// is returned to theParent inactive.
  /// </summary>
  void EventPlaceConfirm()
  {
    Boolean playOnSelectedArea = true;

    if (cardInHand())
    {
      GridPosition currentGrid = GetGridPos();

      if (currentGrid != null)
      {
        currentGrid.RemoveCardFromArea(this);
      }

      switch (eventData.name)
      {
        case "Screamin' Meemies":
          playOnSelectedArea = false;
          gamePhase.eventSelection.Setup(validCards, eventData.name, "Choose unit", 0, false, false);
          gamePhase.eventSelection.cardSelected = EventCardSelection;
          break;
        case "Traffic Jams!":
          CardListManager trafficCardListMan = FindObjectOfType(typeof(CardListManager)) as CardListManager;
          // The indicator goes into the grid's trafficJamIndicators, which EvaluateIsMovable
          // checks before allowing a move out.
          eventGridSelection.trafficJamIndicators.Add(trafficCardListMan.AddGridEventIndicator(eventData.name, eventData.icon, eventGridSelection));
          trafficCardListMan.ShowEventHand();
          gameObject.SetActive(false);
          Destroy(gameObject);
          return;
        case "Patton's Prayer":
          WeatherManager prayerWeatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;
          prayerWeatherManager.SetWeatherClear(true);
          gameObject.SetActive(false);
          Destroy(gameObject);
          return;
        case "Malmédy Massacre":
          PlayMalmedyMassacre();
          break;
        case "Team Cherry":
          PlayTeamCherry();
          return;
        case "Bug Out Fever!":
          eventGridSelection.DoBugOutFever(eventData.icon);
          gameObject.SetActive(false);
          Destroy(gameObject);
          return;
        case "Infiltration Tactics":
          playOnSelectedArea = false;
          PlayInfiltrationTactics();
          break;
        case "Panzer Scare!":
          playOnSelectedArea = false;
          DoPanzerScare();
          break;
        case "Supply Drop!":
        case "U.S. Supply Drop":
          playOnSelectedArea = false;
          DoSupplyDrop(eventGridSelection);
          break;
        case "Captured Fuel Depot":
          playOnSelectedArea = false;
          DoCaptureFuelDepot(eventGridSelection);
          break;
        case "U.S. Airstrikes":
        case "Luftwaffe Airstrike!":
          if (attackSetupManager == null)
          {
            attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
          }
          // Inside the combat interrupt panel the airstrike joins the current attack. Outside it,
          // a separate airstrike is set up on the selected grid.
          if (attackSetupManager.inEventInterruptPanel)
          {
            attackSetupManager.AddAirstrike();
          }
          else
          {
            DoIndependentAirstrike();
          }
          gameObject.SetActive(false);
          Destroy(gameObject);
          return;
        case "Coordinated Attacks":
          gamePhase.coordinatedAttackMode = true;
          gamePhase.coordinatedAttackManager.Setup(eventGridSelection, 2, isAllied);
          gameObject.SetActive(false);
          Destroy(gameObject);
          return;
        case "Bridge Demolition":
          playOnSelectedArea = false;
          eventGridSelection.StartBridgeDemolition(this);
          break;
        case "Truly Famous General: Patton":
          playOnSelectedArea = false;
          gameGridManager.PlayTrulyFamousGeneralCard(this, eventGridSelection);
          break;
        // Sets canBypass and refreshes movability on each valid neighbour.
        // MovementOnDragDropRelease refuses drops onto grids with canBypass set.
        case "Bypass Route":
          eventGridSelection.canBypass = true;
          if (Nuts_GridPosition.GridIsValid(eventGridSelection.gridLeft))
          {
            eventGridSelection.gridLeft.UpdateIsMovable();
          }
          if (Nuts_GridPosition.GridIsValid(eventGridSelection.gridRight))
          {
            eventGridSelection.gridRight.UpdateIsMovable();
          }
          if (Nuts_GridPosition.GridIsValid(eventGridSelection.gridAbove))
          {
            eventGridSelection.gridAbove.UpdateIsMovable();
          }
          if (Nuts_GridPosition.GridIsValid(eventGridSelection.gridBelow))
          {
            eventGridSelection.gridBelow.UpdateIsMovable();
          }
          gameObject.SetActive(false);
          Destroy(gameObject);
          return;
        case "Heavy Fog":
          GameObject fogIndicator = null;
          CardListManager fogCardListMan = FindObjectOfType(typeof(CardListManager)) as CardListManager;
          if (fogCardListMan != null)
          {
            fogIndicator = fogCardListMan.AddGridEventIndicator(eventData.name, eventData.icon, eventGridSelection);
            fogCardListMan.ShowEventHand();
          }
          WeatherManager fogWeatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;
          fogWeatherManager.PlaceHeavyFog(eventGridSelection, fogIndicator);
          gameObject.SetActive(false);
          Destroy(gameObject);
          return;
        case "Fog Lifts Suddenly!":
          playOnSelectedArea = false;
          if (attackSetupManager == null)
          {
            attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
          }
          if (attackSetupManager.inEventInterruptPanel)
          {
            WeatherManager liftWeatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;
            liftWeatherManager.LiftFog(attackSetupManager.defendingNutsGrid);
            attackSetupManager.UpdateStats();
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
          }
          break;
        case "Mud":
          WeatherManager mudWeatherManager = FindObjectOfType(typeof(WeatherManager)) as WeatherManager;
          mudWeatherManager.PlayMud(null);
          gameObject.SetActive(false);
          Destroy(gameObject);
          return;
        case "Skorzeny Teams":
          List<System.Object> alliedCards = eventGridSelection.FindAll(Nuts_GridPosition.FindAllied);
          // Offers the grid's allied units. The bridge option is included only when the grid is
          // bridged and not already temporarily owned. Cancel is hidden, so a choice must be made.
          gamePhase.eventSelection.Setup(alliedCards, eventData.name, "Choose unit to move or sabotage, or bridge to capture for one turn", 4, true, eventGridSelection.isBridged && !eventGridSelection.MOD_BRIDGE_TEMP_OWNED);
          gamePhase.eventSelection.eventCancelButton.SetActive(false);
          gamePhase.eventSelection.cardSelected = EventCardSelection;
          playOnSelectedArea = false;
          break;
        default:
          break;
      }

      // Generic effect for events with no case above: every valid card on the selected Area,
      // Bridge or River grid receives the modifier.
      if (playOnSelectedArea && eventGridSelection != null)
      {
        if (eventData.playOn == EventCardData.PlayOn.Area || eventData.playOn == EventCardData.PlayOn.Bridge || eventData.playOn == EventCardData.PlayOn.River)
        {
          PlayEventOnAreaBridgeRiver(validCards, eventGridSelection);
        }
      }

      if (gameObject.activeSelf)
      {
        StartCoroutine(ReparentCard(theParent, false));
      }
    }
  }

  /// <summary>
  /// Opens the combat panel against the opposing defenders of the selected grid, with the side flag
  /// set from isAllied, then calls SetupPanel with 1.
  /// </summary>
  void DoIndependentAirstrike()
  {
    CombatAnalysisPanel combatPanel = FindObjectOfType(typeof(CombatAnalysisPanel)) as CombatAnalysisPanel;

    if (isAllied)
    {
      combatPanel.ShowPanel(false, true, eventGridSelection.FindAll(Nuts_GridPosition.FindAxisDefenders), null, eventGridSelection, null, eventGridSelection.gameObject.transform, null, true);
    }
    else
    {
      combatPanel.ShowPanel(false, true, eventGridSelection.FindAll(Nuts_GridPosition.FindAlliedDefenders), null, eventGridSelection, null, eventGridSelection.gameObject.transform, null, false);
    }

    AttackSetupManager localAttackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
    localAttackSetupManager.SetupPanel(1, false, false);
  }

  /// <summary>
  /// Restores a random validCards entry to the selected grid with 0 hits. It returns without
  /// changes when there are no candidates, no dead cards or no selected grid.
  /// </summary>
  public void PlayTeamCherry()
  {
    if (validCards == null || validCards.Count == 0)
    {
      return;
    }

    Card restoredCard = validCards[UnityEngine.Random.Range(0, validCards.Count)] as Card;

    if (restoredCard == null)
    {
      return;
    }

    if (gameGridManager.deadCards.cards == null || gameGridManager.deadCards.cards.Count == 0)
    {
      return;
    }

    if (eventGridSelection == null)
    {
      return;
    }

    gameGridManager.deadCards.RemoveCardFromArea(restoredCard);
    restoredCard.hits = 0;
    gameGridManager.PlaceCard(restoredCard, eventGridSelection, true);
    gameObject.SetActive(false);
    Destroy(gameObject);
  }

  /// <summary>
  /// The massacre flag on AttackSetupManager is set even when there is no card to modify.
  /// </summary>
  public void PlayMalmedyMassacre()
  {
    attackSetupManager.malmedyMassacreInPlay = true;

    if (eventData.statModifierToPlay != null && validCards != null && validCards.Count > 0)
    {
      foreach (Card card in validCards)
      {
        card.cardModifier.AddStatModifier(eventData.statModifierToPlay, card);
        card.RefreshStats();
      }
    }
  }

  public void PlayInfiltrationTactics()
  {
    if (attackSetupManager == null)
    {
      attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
    }

    foreach (Card card in attackSetupManager.currentAttackers)
    {
      card.cardModifier.AddStatModifier(eventData.statModifierToPlay, card);
      card.RefreshStats();
    }

    if (attackSetupManager.inEventInterruptPanel)
    {
      attackSetupManager.UpdateAttackNumbers();
      attackSetupManager.UpdateDefenderNumbers();
    }
  }

  public void DoSupplyDrop(Nuts_GridPosition selectedGrid)
  {
    if (selectedGrid == null)
    {
      return;
    }

    GridPosition currentGrid = GetGridPos();

    if (currentGrid != null)
    {
      currentGrid.RemoveCardFromArea(this);
    }

    selectedGrid.StartAttemptSupplyDrop(this);
  }

  void DoCaptureFuelDepot(Nuts_GridPosition selectedGrid)
  {
    if (selectedGrid == null)
    {
      return;
    }

    selectedGrid.StartFuelDepotCapture(this, true);
  }

  /// <summary>
  /// Each leg defender makes a cohesion check, and failures drop out of the defending list. Failed
  /// units retreat one row to y+1 on the first failure's grid, if y is below 5 and that grid is
  /// valid. Example: defenders at y 4 retreat to y 5; at y 5 nobody moves. A failed unit whose
  /// retreat grid is blocked stays where it is. The card is then destroyed.
  /// </summary>
  void DoPanzerScare()
  {
    if (attackSetupManager == null)
    {
      attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
    }

    if (gameGridManager == null)
    {
      gameGridManager = FindObjectOfType(typeof(GameGridManager)) as GameGridManager;
    }

    List<System.Object> defendingCards = attackSetupManager.defendingCardsList;
    List<System.Object> legCards = defendingCards.FindAll(Nuts_GridPosition.FindLeg);

    if (legCards != null && legCards.Count > 0)
    {
      List<Card> failedCards = new List<Card>();

      foreach (Card card in legCards)
      {
        if (!CohesionCheck.DoCheck(card, card.GetIgnoreFailOnSix()))
        {
          failedCards.Add(card);
          defendingCards.Remove(card);
        }
      }

      if (failedCards.Count > 0)
      {
        Nuts_GridPosition defendingGrid = failedCards[0].GetNutsGrid();

        if (defendingGrid.y < 5)
        {
          Nuts_GridPosition retreatGrid = gameGridManager.getNutsGrid(defendingGrid.x, defendingGrid.y + 1);

          if (Nuts_GridPosition.GridIsValid(retreatGrid))
          {
            foreach (Card failedCard in failedCards)
            {
              if (!retreatGrid.IsBlocked(failedCard, false, false, false))
              {
                gameGridManager.PlaceCard(failedCard, retreatGrid, true);
              }
            }

            attackSetupManager.defendingCardsList = defendingCards;
            attackSetupManager.UpdateDefenderNumbers();
            attackSetupManager.UpdateAttackNumbers();
          }
        }
      }
    }

    GridPosition currentGrid = GetGridPos();

    if (currentGrid != null)
    {
      currentGrid.RemoveCardFromArea(this);
    }

    gameObject.SetActive(false);
    Destroy(gameObject);
  }

  void EventPlaceDeny()
  {
    StartCoroutine(ReparentCard(theParent, true));
  }

  /// <summary>
  /// Accepts a drop only during the side's own reinforcement phase, and only on a grid from the
  /// lists built by the last EvaluateIsPlaceable. A placement grid opens the place dialog and an
  /// attack grid opens the attack dialog. Any other drop returns the card visible and clears
  /// highlights.
  /// </summary>
  void DrawAndReinforcementOnDragDropRelease(GameObject surface, Transform originalParent)
  {
    placedOnGrid = false;

    if (surface != null)
    {
      newNutsGrid = surface.GetComponent<Nuts_GridPosition>();

      if (newNutsGrid != null && isUnit)
      {
        if ((isAllied && gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT) || (!isAllied && gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT))
        {
          if (gridsCanPlace.Contains(newNutsGrid) || alternateGridsCanPlace.Contains(newNutsGrid))
          {
            gameObject.transform.position = surface.transform.position;
            confirmDialog.SetActive(true);
            theParent = originalParent;
            Nuts_ConfirmDialog localConfirmDialog = confirmDialog.GetComponent<Nuts_ConfirmDialog>();
            localConfirmDialog.Setup(Vector3.zero, "Place unit?", true);
            localConfirmDialog.confirmPressed = DrawAndReinforcementConfirm;
            localConfirmDialog.denyPressed = DrawAndReinforcementDeny;
            placedOnGrid = true;
          }
          else if (gridsCanAttack.Contains(newNutsGrid))
          {
            gameObject.transform.position = surface.transform.position;
            confirmDialog.SetActive(true);
            theParent = originalParent;
            Nuts_ConfirmDialog localConfirmDialog = confirmDialog.GetComponent<Nuts_ConfirmDialog>();
            localConfirmDialog.Setup(Vector3.zero, "Attack into occupied space?", true);
            localConfirmDialog.confirmPressed = DrawAndReinforcementAttackIntoOccupiedConfirm;
            localConfirmDialog.denyPressed = DrawAndReinforcementDeny;
            placedOnGrid = true;
          }
        }
      }
    }

    if (!placedOnGrid)
    {
      StartCoroutine(ReparentCard(originalParent, true));
      gameGridManager.ResetHighlights();
    }
  }

  /// <summary>
  /// "Von der Heydte Drop" goes through the grid's drop attempt instead of direct placement. The
  /// card then returns to its list inactive.
  /// </summary>
  void DrawAndReinforcementConfirm()
  {
    if (newNutsGrid != null)
    {
      if (data.name == "Von der Heydte Drop")
      {
        newNutsGrid.StartAttemptVonDerHeydteDrop(this);
      }
      else
      {
        gameGridManager.PlaceCard(this, newNutsGrid, true);
      }

      placedOnGrid = true;
      newNutsGrid = null;
      StartCoroutine(ReparentCard(theParent, false));
    }

    gameGridManager.ResetHighlights();
    Unselect();
  }

  void DrawAndReinforcementDeny()
  {
    StartCoroutine(ReparentCard(theParent, true));
    gameGridManager.ResetHighlights();
    Unselect();
  }

  /// <summary>
  /// Starts a one-card attack into an occupied grid. The defenders are the opposing side's
  /// defenders found there, and the combat panel is located by the scene name "CombatAnalysis".
  /// SetupPanel receives 0, then this card is added as the only attacker.
  /// </summary>
  void DrawAndReinforcementAttackIntoOccupiedConfirm()
  {
    if (newNutsGrid != null)
    {
      List<System.Object> defenders = null;

      if (isAllied)
      {
        defenders = newNutsGrid.FindAll(Nuts_GridPosition.FindAxisDefenders);
      }
      else
      {
        defenders = newNutsGrid.FindAll(Nuts_GridPosition.FindAlliedDefenders);
      }

      List<System.Object> attackers = new List<System.Object>();
      attackers.Add(this);

      GameObject combatAnalysisObject = GameObject.Find("CombatAnalysis");
      CombatAnalysisPanel combatPanel = combatAnalysisObject.GetComponent<CombatAnalysisPanel>();
      combatPanel.ShowPanel(false, true, defenders, null, newNutsGrid, null, newNutsGrid.transform, null, isAllied);

      AttackSetupManager localAttackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
      localAttackSetupManager.SetupPanel(0, false, false);
      localAttackSetupManager.AddAttackers(attackers);

      StartCoroutine(ReparentCard(theParent, false));
    }

    gameGridManager.ResetHighlights();
    Unselect();
  }

  private void attackIntoOccupiedComplete(Boolean attackHappened, Boolean cardWon, Boolean cardSurvived)
  {

  }

  /// <summary>
  /// Waiting for the end of the frame lets the current release and dialog handling finish before
  /// the card is moved. It then reparents the card, marks the parent changed so NGUI recalculates,
  /// and asks the nearest UIGrid and UITable to reposition. With enableGameObject false the card
  /// ends up hidden.
  /// </summary>
  IEnumerator ReparentCard(Transform originalParent, Boolean enableGameObject)
  {

    yield return new WaitForEndOfFrame();

    // Stops if the card was destroyed during the wait.
    if (this == null || gameObject == null)
    {
      yield break;
    }

    if (cardEventListEntry != null && cardEventListEntry.Count > 0 && eventListTable != null)
    {
      eventListTable.gameObject.SetActive(true);
      eventListBackground.SetActive(true);
    }

    gameObject.transform.parent = originalParent;

    NGUITools.MarkParentAsChanged(gameObject);

    UIGrid mGrid = NGUITools.FindInParents<UIGrid>(originalParent);
    if (mGrid != null)
    {
      mGrid.repositionNow = true;
    }

    UITable mTable = NGUITools.FindInParents<UITable>(originalParent);
    if (mTable != null)
    {
      mTable.repositionNow = true;
    }

    dragScrollView.SendMessage("OnEnable");

    gameObject.SetActive(enableGameObject);
  }

  /// <summary>
  /// Confirm callback for movement. A board move notifies MovingFromGrid, places the card, then
  /// notifies MovingIntoGrid and CardMoved. A move into the sixth has no MovingIntoGrid step. When
  /// AI.isAllied is true, the first "Engineer Combat Group" event in the allied hand is passed to
  /// EvaluateApplyEngineerCombat first, and a true result cancels the normal move.
  /// </summary>
  void MovementConfirmPressed()
  {

    gameGridManager.ResetHighlights();
    gameGridManager.ResetMovementHighlights();
    if (newNutsGrid != null)
    {
      Boolean madeSabotageIntoDeadZone = false;

      if (AI.isAllied)
      {
        DeckManagers deckManagers = FindObjectOfType(typeof(DeckManagers)) as DeckManagers;
        List<System.Object> alliedHand = deckManagers.alliedHandGrid.FindAll(Nuts_GridPosition.FindEvents);
        if (alliedHand != null && alliedHand.Count > 0)
        {
          foreach (Card card in alliedHand)
          {
            if (card.eventData.name == "Engineer Combat Group")
            {
              AI ai = FindObjectOfType(typeof(AI)) as AI;
              madeSabotageIntoDeadZone = ai.EvaluateApplyEngineerCombat(card, this, moveViaGrid, newNutsGrid);
              break;
            }
          }
        }
      }

      if (!madeSabotageIntoDeadZone)
      {
        // GetNutsGrid is read before PlaceCard so that the origin grid is the one reported.
        gamePhase.MovingFromGrid(GetNutsGrid());
        gameGridManager.PlaceCard(this, newNutsGrid, true);
        gamePhase.MovingIntoGrid(newNutsGrid);
        gamePhase.CardMoved(this);
      }

      placedOnGrid = true;
      newNutsGrid = null;
      newNutsSixth = null;

      StartCoroutine(ReparentCard(theParent, false));
    }
    else
    {
      if (newNutsSixth != null)
      {
        gamePhase.MovingFromGrid(GetNutsGrid());
        gameGridManager.PlaceCardInSixth(this);
        gamePhase.CardMoved(this);
        placedOnGrid = true;
        newNutsSixth = null;

        StartCoroutine(ReparentCard(theParent, false));
      }
    }
  }

  void MovementDenyPressed()
  {

    gameGridManager.ResetHighlights();
    gameGridManager.ResetMovementHighlights();
    StartCoroutine(ReparentCard(theParent, true));

  }

  /// <summary>
  /// Records the drop target, then opens a confirm dialog for a movement-highlighted board grid
  /// that does not have canBypass set, or for a movement-highlighted sixth position. Drops on the
  /// terrain colliders, a Fuel Shortage visual or a same-side card change state without a dialog.
  /// Every drop that opens no dialog, these included, sends the card back visible through
  /// MovementDenyPressed.
  /// </summary>
  void MovementOnDragDropRelease(GameObject surface, Transform mParent)
  {

    newNutsGrid = null;
    newNutsSixth = null;
    placedOnGrid = false;

    theParent = mParent;

    if (surface != null)
    {

      Nuts_GridPosition nutsGrid = surface.GetComponent<Nuts_GridPosition>();

      newNutsGrid = nutsGrid;

      Nuts_GridSixthPosition nutsSixth = surface.GetComponent<Nuts_GridSixthPosition>();

      newNutsSixth = nutsSixth;

      if (nutsGrid != null && nutsGrid.movementHighlighted && !nutsGrid.canBypass)
      {
        if ((gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT && isAllied) || (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT && !isAllied))
        {
          gameObject.transform.position = surface.transform.position;
          System.Object moveObjectStore = null;
          // MovementDistance is stored as a boxed int in attachedData; when it is absent the
          // distance stays -1.
          nutsGrid.attachedData.TryGetValue("MovementDistance", out moveObjectStore);
          int moveDistance = -1;
          if (moveObjectStore != null)
          {
            moveDistance = (int)moveObjectStore;
          }
          confirmDialog.SetActive(true);
          Nuts_ConfirmDialog localConfirmDialog = confirmDialog.GetComponent<Nuts_ConfirmDialog>();
          foreach (UISprite sprite in nutsGrid.gridSelectedSprites)
          {
            sprite.spriteName = "hud_tile_moveable_selected";
            sprite.enabled = true;
          }
          // Prompt rules: a 2-space move forbids an attack. A mechanized unit that does not count
          // as mechanized is treated as leg. A mechanized 1-space move allows an attack. A leg
          // unit moving 1 space does not.
          if (moveDistance == 2)
          {
            localConfirmDialog.Setup(Vector3.zero, "Place unit " + data.name + " on " + nutsGrid.name + "?\n\nAs this unit is moving 2 spaces, it will not be able to attack this turn.", true);
          }
          else
          {
            if (data.mechanized && isMechanizedForMovement() == false)
            {
              localConfirmDialog.Setup(Vector3.zero, "Place unit " + data.name + " on " + nutsGrid.name + "?\n\nAs this is treated as a leg unit and moving one space (due to Fuel Shortage), it will not be able to attack this turn.", true);
            }
            else
            {
              if (data.mechanized)
              {
                localConfirmDialog.Setup(Vector3.zero, "Place unit " + data.name + " on " + nutsGrid.name + "?\n\nAs this unit is mechanized and only moving one space, it will be able to attack this turn.", true);
              }
              else
              {
                localConfirmDialog.Setup(Vector3.zero, "Place unit " + data.name + " on " + nutsGrid.name + "?\n\nAs this is a leg unit and moving one space, it will not be able to attack this turn.", true);
              }
            }
          }
          localConfirmDialog.confirmPressed = MovementConfirmPressed;
          localConfirmDialog.denyPressed = MovementDenyPressed;
          placedOnGrid = true;
        }
      }
      else
      {
        if (nutsSixth != null && nutsSixth.movementHighlighted)
        {
          if ((gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT && isAllied) || (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT && !isAllied))
          {
            gameObject.transform.position = surface.transform.position;
            confirmDialog.SetActive(true);
            Nuts_ConfirmDialog localConfirmDialog = confirmDialog.GetComponent<Nuts_ConfirmDialog>();
            foreach (UISprite sprite in nutsSixth.gridSelectedSprites)
            {
              sprite.spriteName = "hud_tile_moveable_selected";
              sprite.enabled = true;
            }
            localConfirmDialog.Setup(Vector3.zero, "Place unit " + data.name + " on " + nutsSixth.name + "?", true);
            localConfirmDialog.confirmPressed = MovementConfirmPressed;
            localConfirmDialog.denyPressed = MovementDenyPressed;
            placedOnGrid = true;
          }
        }
        else
        {

          if (surface.name == "PopulationCollider")
          {
            Nuts_GridPosition card_Location = GetNutsGrid();
            // The terrain choice is left unchanged while the grid holds an encircled unit.
            if (!card_Location.encircledUnit)
            {
              SetTerrainType(card_Location.populationType);
              card_Location.UpdateOccupiedGraphics();
            }
          }
          else
          {
            if (surface.name == "TerrainCollider")
            {
              Nuts_GridPosition card_Location = GetNutsGrid();
              if (!card_Location.encircledUnit)
              {
                SetTerrainType(card_Location.terrainType);
                card_Location.UpdateOccupiedGraphics();
              }
            }
            else
            {
              // An axis unit with a non-negated famous general attached can cancel a Fuel Shortage
              // when the general's eventSelectedDivision matches the visual's selectedDivision.
              // Both the shortage and the general card are removed.
              if (surface.name.StartsWith("Fuel Shortage") && isAllied == false && isUnit == true && FamousGeneralAttached(true, false))
              {
                FuelShortageVisuals eventVisuals = surface.GetComponent<FuelShortageVisuals>();
                GameGridManager localGameGridManager = FindObjectOfType(typeof(GameGridManager)) as GameGridManager;
                Card card = GetFamousGeneralAttached();
                if (eventVisuals.selectedDivision == card.eventSelectedDivision)
                {
                  localGameGridManager.NegateFuelShortage(eventVisuals.fuelShortage);
                  localGameGridManager.RemoveFamousGeneralCard(card);
                }
              }
              else
              {
                Card card = surface.GetComponent<Card>();
                if (card != null && card.isAllied == isAllied)
                {
                  SetTerrainType(card.terrainType);
                  GetNutsGrid().UpdateOccupiedGraphics();
                }
              }
            }
          }
        }
      }
    }

    if (placedOnGrid == false)
    {
      MovementDenyPressed();
    }
  }

  /// <summary>
  /// Asks whether the general moves with this unit. The target grid is held in newNutsGrid until
  /// the answer comes.
  /// </summary>
  public void OpenMoveTrulyFamousGeneralPanel(Nuts_GridPosition gridToMoveTo)
  {
    newNutsGrid = gridToMoveTo;
    confirmDialog.SetActive(true);
    Nuts_ConfirmDialog localConfirmDialog = confirmDialog.GetComponent<Nuts_ConfirmDialog>();
    localConfirmDialog.Setup(Vector3.zero, "Move Truly Famous General: Patton with this unit?", true);
    localConfirmDialog.confirmPressed = MoveTrulyFamousConfirm;
    localConfirmDialog.denyPressed = MoveTrulyFamousDeny;
  }

  void MoveTrulyFamousConfirm()
  {
    if (gameGridManager == null)
    {
      gameGridManager = FindObjectOfType(typeof(GameGridManager)) as GameGridManager;
    }
    // Places this card with the last flag false; the ordinary move path passes true.
    gameGridManager.PlaceCard(this, newNutsGrid, false);
    newNutsGrid = null;
  }

  void MoveTrulyFamousDeny()
  {

    newNutsGrid = null;
  }

  public void OnDragDropFinished()
  {

    CardListManager cardListMan = FindObjectOfType(typeof(CardListManager)) as CardListManager;
    if (cardListMan != null)
    {
      cardListMan.populationCollider.SetActive(false);
    }
  }

  /// <summary>
  /// NGUI sends this to the card under a drag. It forwards the message to the dragged object with
  /// this card as the argument, and DontRequireReceiver lets non-card drags ignore it.
  /// </summary>
  void OnDragOver(GameObject draggedObject)
  {

    draggedObject.SendMessage("DraggedOverCard", this, SendMessageOptions.DontRequireReceiver);

  }

  void OnDragOut(GameObject draggedObject)
  {

    draggedObject.SendMessage("DraggedOverCardEnd", this, SendMessageOptions.DontRequireReceiver);

  }

  /// <summary>
  /// During the Complete attack step, a drag in American combat, or in German combat when attacks
  /// exist, shows the attack arrow at the card. Every opposing card on the attackable grids is
  /// collected into attackableList and has its BoxCollider enabled.
  /// </summary>
  void OnDragStart()
  {

    BigCardDisplay cardDisplay = FindObjectOfType(typeof(BigCardDisplay)) as BigCardDisplay;

    if (cardDisplay != null)
    {
      cardDisplay.HideCard();
    }

    if (isUnit && attackSetupManager.currentType == AttackSetupManager.Type.Complete)
    {
      if (gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT && gridsCanAttack.Count > 0))
      {
        attackArrow = GameObject.Find("Attack Arrow");
        if (attackArrow != null)
        {
          attackArrow.transform.position = transform.position;
          arrowSprite = attackArrow.GetComponent<UISprite>();
          arrowSprite.enabled = true;
          attackableList.Clear();
          foreach (Nuts_GridPosition grid in gridsCanAttack)
          {
            List<System.Object> cardsList = grid.GetCardsOfSide(!isAllied);

            foreach (Card card in cardsList)
            {
              attackableList.Add(card);
              BoxCollider localCollider = card.gameObject.GetComponent<BoxCollider>();
              localCollider.enabled = true;
            }
          }
        }
      }
    }
  }

  void OnDrag(Vector2 delta)
  {
    dragHappenedDuringTouchEvent = true;
  }
  void OnDragEnd()
  {
  }
  /// <summary>
  /// Event cards only highlight their targets. Units do nothing while the interrupt panel is open.
  /// In the Setup step a click toggles the unit as an attacker, provided CanPlay allows adding. In
  /// the blitz panel a click toggles it in the blitz selection, provided CanSelect allows adding.
  /// </summary>
  void CombatOnPress(Boolean isDown)
  {

    if (isUnit)
    {
      if (attackSetupManager.inEventInterruptPanel)
      {
        return;
      }
      else
      {

        if (attackSetupManager.currentType == AttackSetupManager.Type.Setup)
        {
          if (!isDown && dragHappenedDuringTouchEvent == false)
          {

            if (selected)
            {
              attackSetupManager.RemoveSetupAttacker(this);
              Unselect();
            }
            else
            {
              if (attackSetupManager.CanPlay(this))
              {
                attackSetupManager.AddAttacker(this);
                SelectCard(isDown, false);
              }
            }
          }
        }
        else
        {
          if (inBlitzPanel)
          {
            if (!isDown && dragHappenedDuringTouchEvent == false)
            {
              if (selected)
              {

                Unselect();
                attackSetupManager.blitzSelection.RemoveSelection(this);
              }
              else
              {

                if (attackSetupManager.blitzSelection.CanSelect())
                {
                  SelectCard(isDown, false);
                  attackSetupManager.blitzSelection.AddSelection(this);
                }
              }
            }
          }
        }
      }
    }
    else
    {
      HighlightAllowedEventTargets(isDown);
    }
  }

  /// <summary>
  /// On press during its own movement phase, a unit clears old highlights and has MovementManager
  /// highlight its moves. A unit still in hand also gets the terrain-drag instructions in the
  /// prompt panel.
  /// </summary>
  void MovementOnPress(Boolean isDown)
  {

    if (isUnit)
    {
      if (isDown)
      {
        if ((gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT && isAllied) || (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT && !isAllied))
        {
          gameGridManager.ResetHighlights();
          gameGridManager.ResetMovementHighlights();

          movementManager.EvaluateMovement(this, true);

          if (cardInHand())
          {
            GameObject promptPanel = GameObject.Find("Event Prompt Panel");
            if (promptPanel != null)
            {
              UIPanel promptPanelBehaviour = promptPanel.GetComponent<UIPanel>();
              if (promptPanelBehaviour != null)
              {
                promptPanelBehaviour.enabled = true;

                UILabel label = promptPanelBehaviour.GetComponentInChildren<UILabel>();
                label.text = "To change which terrain the unit is in, drag it to the right, then to inside the white bars for the populated area, or outside for the other terrain.";
              }
            }
          }
        }
      }
    }
    else
    {
      HighlightAllowedEventTargets(isDown);
    }
  }

  void SetupOnPress(Boolean isDown)
  {

    // Acts on a click release only, not on a drag.
    if (!isDown && dragHappenedDuringTouchEvent == false)
    {
      GameSetupManager setupManager = FindObjectOfType(typeof(GameSetupManager)) as GameSetupManager;
      setupManager.SelectUnit(this);
    }
  }

  /// <summary>
  /// Pressing a failed unit shows the failed-cohesion panel with its widget anchored to the card's
  /// full height: top at relative 1 and bottom at 0. Any other press, or the release, hides it.
  /// </summary>
  void CohesionOnPress(Boolean isDown)
  {

    if (isUnit)
    {
      if (isDown && cohesionFailed)
      {
        unitFailedCohesionPanel.enabled = true;

        unitFailedCohesionWidget.topAnchor.target = gameObject.transform;
        unitFailedCohesionWidget.topAnchor.relative = 1.0f;
        unitFailedCohesionWidget.topAnchor.absolute = 0;
        unitFailedCohesionWidget.bottomAnchor.target = gameObject.transform;
        unitFailedCohesionWidget.bottomAnchor.relative = 0.0f;
        unitFailedCohesionWidget.bottomAnchor.absolute = 0;
        unitFailedCohesionWidget.ResetAnchors();
      }
      else
      {
        unitFailedCohesionPanel.enabled = false;
      }
    }
    else
    {
      HighlightAllowedEventTargets(isDown);
    }
  }

  /// <summary>
  /// Does nothing unless allowed. On press, Area, Bridge and River events highlight validGridPos.
  /// Unit and Division events do the same, except "Reconstitution", which uses the same
  /// dead-division rule as its drop handler. Other play-on types highlight nothing. The prompt
  /// panel's collider is enabled only for Full_Map events. On release, all grids are unhighlighted
  /// and the prompt is hidden.
  /// </summary>
  void HighlightAllowedEventTargets(Boolean isDown)
  {
    if (allowed)
    {
      if (isDown)
      {
        if (eventData.playOn == EventCardData.PlayOn.Area ||
            eventData.playOn == EventCardData.PlayOn.Bridge ||
            eventData.playOn == EventCardData.PlayOn.River)
        {

          if (validGridPos != null && validGridPos.Count > 0)
          {
            foreach (Nuts_GridPosition grid in validGridPos)
            {
              grid.HighlightGrid();
            }
          }
        }
        else
        {
          if ((eventData.playOn == EventCardData.PlayOn.Unit) || eventData.playOn == EventCardData.PlayOn.Division)
          {
            if (eventData.name == "Reconstitution")
            {
              Dictionary<int, int> divisionsInDead = new Dictionary<int, int>();
              List<System.Object> cardsDead = null;
              if (isAllied)
              {
                cardsDead = gameGridManager.deadCards.FindAll(Nuts_GridPosition.FindAllied);
              }
              else
              {
                cardsDead = gameGridManager.deadCards.FindAll(Nuts_GridPosition.FindAxis);
              }
              cardsDead = cardsDead.FindAll(Nuts_GridPosition.FindUnits);
              int numberOfDivisionEntries = 0;

              foreach (Card card in cardsDead)
              {
                if (card.data.division != 0)
                {
                  if (divisionsInDead.TryGetValue(card.data.division, out numberOfDivisionEntries))
                  {
                    divisionsInDead[card.data.division] = numberOfDivisionEntries + 1;
                  }
                  else
                  {
                    divisionsInDead.Add(card.data.division, 1);
                  }
                }
              }

              foreach (KeyValuePair<int, int> kvp in divisionsInDead)
              {
                if (kvp.Value >= 2)
                {

                  foreach (Nuts_GridPosition location in gameGridManager.activeGrids)
                  {
                    if (location.CardsOfDivisionAtGrid(kvp.Key) > 0)
                    {
                      location.HighlightGrid();
                    }
                  }
                }
              }
            }
            else
            {
              if (validGridPos != null && validGridPos.Count > 0)
              {
                foreach (Nuts_GridPosition grid in validGridPos)
                {
                  grid.HighlightGrid();
                }
              }
            }
          }
        }
        GameObject promptPanel = GameObject.Find("Event Prompt Panel");
        if (promptPanel != null)
        {
          UIPanel promptPanelBehaviour = promptPanel.GetComponent<UIPanel>();
          if (promptPanelBehaviour != null)
          {
            promptPanelBehaviour.enabled = true;

            UILabel label = promptPanelBehaviour.GetComponentInChildren<UILabel>();

            if (eventData.name == "U.S. Airstrikes" || eventData.name == "Luftwaffe Airstrike!")
            {
              if (attackSetupManager == null)
              {
                attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
              }
              // Inside the interrupt panel the airstrike text replaces eventData.placementPrompt,
              // because there the card can be dropped anywhere.
              if (attackSetupManager.inEventInterruptPanel)
              {
                label.text = "Drag the card onto anywhere on the board to play";
              }
              else
              {
                label.text = eventData.placementPrompt;
              }
            }
            else
            {
              label.text = eventData.placementPrompt;
            }

            BoxCollider localCollider = promptPanelBehaviour.GetComponentInChildren<BoxCollider>();

            if (localCollider != null)
            {
              localCollider.enabled = eventData.playOn == EventCardData.PlayOn.Full_Map;
            }
          }
        }
      }
      else
      {
        foreach (Nuts_GridPosition grid in gameGridManager.activeGrids)
        {
          grid.UnHighlightGrid(true);
        }
        GameObject promptPanel = GameObject.Find("Event Prompt Panel");
        if (promptPanel != null)
        {
          UIPanel promptPanelBehaviour = promptPanel.GetComponent<UIPanel>();
          if (promptPanelBehaviour != null)
          {
            promptPanelBehaviour.enabled = false;

            BoxCollider localCollider = promptPanelBehaviour.GetComponentInChildren<BoxCollider>();

            if (localCollider != null)
            {

              localCollider.enabled = false;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// On press in its own reinforcement phase, a unit toggles its SelectionGrid selection and hides
  /// its tick. It then resets highlights and movement contexts and runs EvaluateIsPlaceable(true)
  /// to highlight its options. Because SelectCard acts only on release, selected still holds its
  /// value from before the press.
  /// </summary>
  void DrawAndReinforcementOnPress(Boolean isDown)
  {
    if (isUnit)
    {
      if (isDown)
      {
        if ((gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT && isAllied) || (gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT && !isAllied))
        {
          if (!selected)
          {
            if (tickSprite != null)
            {
              tickSprite.enabled = false;
            }
            SelectionGrid cardListGridRelo = FindObjectOfType(typeof(SelectionGrid)) as SelectionGrid;
            if (cardListGridRelo != null)
            {
              cardListGridRelo.CardSelected(this);
            }
          }
          else
          {
            if (tickSprite != null)
            {
              tickSprite.enabled = false;
            }
            SelectionGrid cardListGridRelo = FindObjectOfType(typeof(SelectionGrid)) as SelectionGrid;
            if (cardListGridRelo != null)
            {
              cardListGridRelo.CardDeSelected(this);
            }
          }
          gameGridManager.ResetHighlights();
          gameGridManager.SetDefaultMovementContexts();

          EvaluateIsPlaceable(true);
        }
      }
    }
    else
    {
      HighlightAllowedEventTargets(isDown);
    }
  }

  /// <summary>
  /// Restores the overlay to match allowed, unless a panel owns the card's look. Tick and highlight
  /// are hidden either way. The handler is also removed from cardUnselected, which does nothing if
  /// it was never added.
  /// </summary>
  public void Unselect()
  {

    selected = false;
    if (allowed)
    {
      unavaliableOverlay.enabled = false;
      unavaliableOverlay.color = Color.white;
      if (tickSprite != null)
      {
        tickSprite.enabled = false;
      }
      if (highlightSprite != null)
      {
        highlightSprite.enabled = false;
      }
    }
    else
    {
      if (inHitPanel == false && inBlitzPanel == false && inEventPanel == false)
      {
        unavaliableOverlay.enabled = true;
        unavaliableOverlay.color = Color.white;
      }
      if (tickSprite != null)
      {
        tickSprite.enabled = false;
      }
      if (highlightSprite != null)
      {
        highlightSprite.enabled = false;
      }
    }

    gamePhase.cardUnselected -= Unselect;
  }

  /// <summary>
  /// Acts only on an unselected card and a release with no drag. A singleOnly selection subscribes
  /// Unselect to cardUnselected so the phase manager can clear it, and shows the tick only when
  /// asked. A multi selection shows the tick in combat phases or for event selection types 1 and 6.
  /// </summary>
  public void SelectCard(Boolean isDown, Boolean singleOnly, Boolean tick = false)
  {
    if (!isDown && !selected && dragHappenedDuringTouchEvent == false)
    {
      selected = true;
      gamePhase.CardSelected(this, singleOnly);

      if (singleOnly)
      {
        gamePhase.cardUnselected += Unselect;
        if (tick)
        {
          tickSprite.enabled = true;
          highlightSprite.enabled = true;
        }
      }
      else
      {
        if (gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT || gamePhase.eventSelection.unitSelectionType == 1 || gamePhase.eventSelection.unitSelectionType == 6)
        {
          tickSprite.enabled = true;
          highlightSprite.enabled = true;
        }
      }
    }
  }

  /// <summary>
  /// Looks for a modifier whose source event name starts with "Famous General" or contains "Famous
  /// SS General". With includeTrulyFamous, the exact name "Truly Famous General: Patton" also
  /// counts. Negated modifiers count only with includeNegated.
  /// </summary>
  public Boolean FamousGeneralAttached(Boolean includeTrulyFamous = true, Boolean includeNegated = false)
  {
    if (cardModifier.statModifiers != null)
    {
      foreach (Stat_Modifier modifer in cardModifier.statModifiers)
      {
        if (modifer.sourceEventData != null)
        {
          if (modifer.negateFamousGeneral == false || includeNegated)
          {
            if ((modifer.sourceEventData.name.StartsWith("Famous General")) || (includeTrulyFamous && modifer.sourceEventData.name == "Truly Famous General: Patton") || modifer.sourceEventData.name.Contains("Famous SS General"))
            {
              return true;
            }
          }
        }

      }
    }

    return false;
  }
  /// <summary>
  /// Returns the source card of the first non-negated modifier that has a source card and a name
  /// containing "Famous General" or "Famous SS General". The Contains test also matches "Truly
  /// Famous General: Patton". Returns null when none matches.
  /// </summary>
  public Card GetFamousGeneralAttached()
  {
    if (cardModifier.statModifiers != null)
    {
      foreach (Stat_Modifier modifer in cardModifier.statModifiers)
      {
        if (modifer.sourceCard != null)
        {
          if (modifer.negateFamousGeneral == false)
          {
            if ((modifer.sourceEventData.name.Contains("Famous General")) || modifer.sourceEventData.name.Contains("Famous SS General"))
            {
              return (modifer.sourceCard);
            }
          }
        }

      }
    }

    return null;
  }

  public void DisplayFuelShortageSupressed(string idToSupress)
  {
    RemoveEventIndicator(idToSupress);
  }

  public void DisplayFuelShortageAsNormal(String name, String effectSummary, String iconName, String id)
  {
    AddEventIndicator(name, effectSummary, iconName, id);
  }

  /// <summary>
  /// NGUI press handler. Press-down clears the drag flag, shows the large card preview outside
  /// combat or when the next attack step is Artillery, detaches the left and right anchors, and
  /// restarts the scale tween. Release hides the preview. The event panel, then the hit panel, then
  /// the phase handlers take the press.
  /// </summary>
  void OnPress(Boolean isDown)
  {

    if (isDown)
    {
      dragHappenedDuringTouchEvent = false;
    }

    if (isDown)
    {

      if (gamePhase == null)
      {
        gamePhase = FindObjectOfType(typeof(GamePhaseManager)) as GamePhaseManager;
      }

      if (attackSetupManager == null)
      {
        attackSetupManager = FindObjectOfType(typeof(AttackSetupManager)) as AttackSetupManager;
      }

      if ((gamePhase.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT
           || gamePhase.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT) && attackSetupManager.nextType == AttackSetupManager.Type.Artillery ||
          (gamePhase.phase != GamePhaseManager.GamePhase.AMERICAN_COMBAT && gamePhase.phase != GamePhaseManager.GamePhase.GERMAN_COMBAT))
      {
        BigCardDisplay cardDisplay = FindObjectOfType(typeof(BigCardDisplay)) as BigCardDisplay;
        if (cardDisplay != null)
        {
          cardDisplay.ShowCard(this, true);
        }
      }

      UIWidget widget = gameObject.GetComponent<UIWidget>();
      if (widget != null)
      {
        widget.leftAnchor.target = null;
        widget.rightAnchor.target = null;
        widget.ResetAnchors();
      }

      ts.ResetToBeginning();
      ts.enabled = true;
    }
    else
    {
      BigCardDisplay cardDisplay = FindObjectOfType(typeof(BigCardDisplay)) as BigCardDisplay;
      if (cardDisplay != null)
      {
        cardDisplay.HideCard();
      }
    }




    if (inEventPanel)
    {
      if (!isDown && dragHappenedDuringTouchEvent == false)
      {
        if (selected)
        {
          Unselect();
          gamePhase.eventSelection.RemoveSelection(this);

        }
        else
        {
          // Event selection types 0 and 4 allow a single choice; all other types allow several.
          // Each click adds this card to the selection.
          if (gamePhase.eventSelection.unitSelectionType == 0 || gamePhase.eventSelection.unitSelectionType == 4)
          {
            SelectCard(isDown, true, true);
          }
          else
          {
            SelectCard(isDown, false, true);
          }
          gamePhase.eventSelection.AddSelection(this);
        }
      }
    }
    else
    {


      if (inHitPanel)
      {
        // A click adds a hit to this card only while a hit-assignment step (armour, artillery or
        // infantry) is active.
        if (attackSetupManager.currentType == AttackSetupManager.Type.ArmorHit ||
            attackSetupManager.currentType == AttackSetupManager.Type.ArtilleryHit ||
            attackSetupManager.currentType == AttackSetupManager.Type.InfantryHit)
        {
          if (!isDown && dragHappenedDuringTouchEvent == false)
          {
            if (hitManager == null)
            {
              hitManager = FindObjectOfType(typeof(HitManager)) as HitManager;
            }

            hitManager.AddHit(this);
          }
        }
      }
      else
      {
        // Own-side allowed units are selected before the phase handler runs. During START only
        // axis cards respond.
        switch (gamePhase.phase)
        {
          case GamePhaseManager.GamePhase.START:
            if (!isAllied)
            {
              SetupOnPress(isDown);
            }
            break;
          case GamePhaseManager.GamePhase.GERMAN_COHESION:
            CohesionOnPress(isDown);
            break;
          case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
            if (!isAllied && allowed)
            {
              SelectCard(isDown, true);
            }
            DrawAndReinforcementOnPress(isDown);
            break;
          case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
            if (!isAllied && allowed)
            {
              SelectCard(isDown, true);
            }
            MovementOnPress(isDown);
            break;
          case GamePhaseManager.GamePhase.GERMAN_COMBAT:
            CombatOnPress(isDown);
            break;
          case GamePhaseManager.GamePhase.AMERICAN_COHESION:
            CohesionOnPress(isDown);
            break;
          case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
            if (isAllied && allowed)
            {
              SelectCard(isDown, true);
            }
            DrawAndReinforcementOnPress(isDown);
            break;
          case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
            if (isAllied && allowed)
            {
              SelectCard(isDown, true);
            }
            MovementOnPress(isDown);
            break;
          case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
            CombatOnPress(isDown);
            break;
          default:
            break;
        }

      }
    }
  }

}
