/*
 * Runs one combat between a set of attacking unit cards and the cards in a defending grid, from
 * unit selection through the artillery, armor and infantry rounds to cleanup. SetupPanel reads the
 * attack from combatAnalysis and resets per-combat state. AddAttacker, AddAttackers and
 * RemoveSetupAttacker keep currentAttackers and the division tally in step, and each change reruns
 * the terrain checks and recomputes both sides' dice. CommitToBattle is the single step control:
 * it switches on nextType, rolls a round through DoRoll, and the Display*Complete coroutines pick
 * the next nextType once the shot animations end. Blitz moves come from sixes rolled in the armor
 * round, and event interrupts can pause the combat before the artillery and infantry rounds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Three fields are static: fullAssault, commitArmor and combatAnimationComplete. Their values are
/// shared by every instance and carry over from one combat to the next. SetupPanel resets
/// combatAnimationComplete but leaves the attack type and the armor commitment as the previous
/// combat left them.
/// </summary>
public class AttackSetupManager : MonoBehaviour {
    /// <summary>
    /// Stages of one combat. currentType is the stage on screen, and nextType is the stage
    /// CommitToBattle runs on its next press. A *Hit value means that round's hits are waiting to
    /// be assigned. Complete marks an idle manager and also selects the cleanup branch.
    /// </summary>
    public enum Type {
        Setup,
        Artillery,
        ArtilleryHit,
        Armor,
        ArmorHit,
        Infantry,
        InfantryHit,
        Complete
    }
    /// <summary>
    /// Read only by the legality checks in CanPlay and GridCanPlay. A selection of up to this many
    /// cards is accepted before the division-based exceptions are consulted.
    /// </summary>
    public int maxAttackers = 4;
    public int minAttackers = 1;
    public DeckManagers deckManager;
    public List<object> validAttackers;
    public List<object> currentAttackers = new List<object>();
    /// <summary>
    /// Maps a division number to the count of selected attackers from that division. Division 0 is
    /// special in the allowance and legality checks: every division-0 card counts as a division of
    /// its own, while cards that share any other division count once together.
    /// </summary>
    private Dictionary<int, int> divisions = new Dictionary<int, int>();
    public GameObject combatSetup;
    public CombatAnalysisPanel combatAnalysis;
    public List<object> defendingCardsList;
    public UITable listGrid;
    public UILabel attackerInfantryLabel;
    public UILabel attackerArmorLabel;
    public UILabel attackerArtilleryLabel;
    public UILabel defenderInfantryLabel;
    public UILabel defenderArmorLabel;
    public UILabel defenderArtilleryLabel;
    public UILabel attackTypeLabel;
    public UISprite[] leftInfantryHighlight;
    public UISprite[] leftArmorHighlight;
    public UISprite[] leftArtilleryHighlight;
    public UISprite[] rightInfantryHighlight;
    public UISprite[] rightArmorHighlight;
    public UISprite[] rightArtilleryHighlight;
    public UIToggle fullAssaultToggle;
    public UIToggle coordinatedFullAssaultToggle;
    public UIToggle bombardBombardToggle;
    public UIToggle coordinatedBombardToggle;
    public UIToggle armorCommitedToggle;
    public UIToggle coordinatedArmorCommittedToggle;
    public List<DivisionDisplay> divisionDisplays;
    public List<DivisionDisplay> defenderDivisionDisplays;
    public List<SmallPlacementIndicator> smallPlacementIndicators;
    public List<SmallPlacementIndicator> coordinatedSmallPlacementIndicators1;
    public List<SmallPlacementIndicator> coordinatedSmallPlacementIndicators2;
    public List<SmallPlacementIndicator> coordinatedSmallPlacementIndicators3;
    public UILabel coordinatedLabel1;
    public UILabel coordinatedLabel2;
    public UILabel coordinatedLabel3;
    public GameObject coordinatedCombatSetupUnits;
    public GameObject coordinatedCombatSetupType;
    private TerrainModifier terrainModifier;
    public GameObject setupObject;
    public GameObject midCombatObject;
    public UIButton commitButton;
    public UILabel commitButtonLabel;
    public UIButton hitContinueButton;
    public UILabel hitContinueButtonLabel;
    /// <summary>
    /// Attacker dice for the three rounds. UpdateAttackNumbers writes them, and the *Commit methods
    /// read them as the attacker's roll count.
    /// </summary>
    private int attackInfantry;
    private int attackArmor;
    private int attackArtillery;
    /// <summary>
    /// Defender dice for the three rounds. UpdateDefenderNumbers writes them, and the *Commit
    /// methods read them as the counter-roll count.
    /// </summary>
    private int defenseInfantry;
    private int defenseArmor;
    private int defenseArtillery;
    /// <summary>
    /// Net hits of the latest round on each side, after terrain absorption. They are kept so
    /// CancelAnimations can write the final results without rolling again.
    /// </summary>
    private int hitsOnDefender;
    private int hitsOnAttacker;
    /// <summary>
    /// Sixes from the attacker's armor roll that can be spent as blitz moves. DoRoll caps them at
    /// attackerMechCount, and BlitzUsed reduces them.
    /// </summary>
    private int rollsOfSix;
    private int attackerMechCount;
    private bool blitzPossible;
    /// <summary>
    /// Hits on the defender absorbed by terrain over the whole combat. defenderHitAbsorbManager
    /// displays this value.
    /// </summary>
    private int terrainAbsorbed;
    /// <summary>
    /// Running count of hits on the defender across all rounds, reset in SetupPanel. The absorb
    /// rules compare it with 1, 3 and 5, so the first hit of the armor round can be the third hit
    /// of the combat.
    /// </summary>
    private int totalHitCount;
    public UILabel attackerHitsLabel;
    public UILabel defenderHitsLabel;
    /// <summary>
    /// Invoked once, from the Complete case or from CancelCombat, and then cleared. SetupPanel also
    /// clears it, so a caller must assign it after SetupPanel returns.
    /// </summary>
    public delegate void AttackCompleted();
    public AttackCompleted attackCompleted;
    /// <summary>
    /// Reports three things to the caller: whether dice were rolled, whether the player attacked
    /// and emptied the defending grid, and whether any attackers remain. CancelCombat reports false
    /// for all three.
    /// </summary>
    public delegate void AttackIntoOccupiedSpaceResult(bool attackHappened, bool attackerWon, bool cardSurvived);
    public AttackIntoOccupiedSpaceResult attackIntoOccupiedSpaceResult;
    public UILabel blitzPossibleLabel;
    public UILabel blitzCountLabel;
    public Type nextType;
    public Type currentType = Type.Complete;
    public HitManager hitAssignScreen;
    public UISprite leftSideIndicatorBackground;
    public UISprite leftSideIndicatorIcon;
    public UILabel leftSideLabel;
    public UISprite leftSprite;
    public UISprite leftGermanMech;
    public UISprite leftAmericanMech;
    public UISprite leftGermanMixedMech;
    public UISprite leftAmericanMixedMech;
    public UISprite leftLeg;
    public UISprite leftUnitCountBackground;
    public UILabel leftUnitCountLabel;
    public UISprite rightSideIndicatorBackground;
    public UISprite rightSideIndicatorIcon;
    public UILabel rightSideLabel;
    public UISprite rightSprite;
    public UISprite rightGermanMech;
    public UISprite rightAmericanMech;
    public UISprite rightGermanMixedMech;
    public UISprite rightAmericanMixedMech;
    public UISprite rightLeg;
    public UISprite rightUnitCountBackground;
    public UILabel rightUnitCountLabel;
    public UILabel unitsLeftLabel;
    public UISprite leftCommitArmorIcon;
    public GameObject cancelLabel;
    public List<Nuts_GridPosition> attackingNutsGrids;
    public Nuts_GridPosition defendingNutsGrid;  
    public bool isAttackAllied;  
    public UIWidget leftShotArtilleryWidgetContainer;
    public UIWidget leftShotArmorWidgetContainer;
    public UIWidget leftShotInfantryWidgetContainer;
    public UIWidget rightShotArtilleryWidgetContainer;
    public UIWidget rightShotArmorWidgetContainer;
    public UIWidget rightShotInfantryWidgetContainer;
    public GameObject combatShotSmokePrefab;
    public GameObject combatShotFirePrefab;
    public GameObject combatHitPrefab;
    public GameObject combatFlashPrefab;
    public UISprite cityIcon;
    public UISprite villageIcon;
    public UISprite townIcon;
    public UISprite riverIcon;
    public UISprite ridgeIcon;
    public UISprite forestIcon;
    public HitAbsorbManager defenderHitAbsorbManager;
    /// <summary>
    /// Static flag that is false while a round's roll animations are still pending.
    /// CancelAnimations checks it to decide whether there is anything to skip.
    /// </summary>
    private static bool combatAnimationComplete = true;
    public AI ai;
    /// <summary>
    /// True when the single attacking grid held five or more units at setup. On completion, that
    /// grid is then added to the defending grid's gridsAttackedFromThisTurn.
    /// </summary>
    private bool attackingGridMoreThanFiveUnits;
    public GamePhaseManager gamePhaseManager;
    public GameObject blitzButton;
    public BlitzSelection blitzSelection;
    public bool blitzMode;
    public bool validBlitzToSixth;
    /// <summary>
    /// Neighbouring grids a blitz may move into, rebuilt on every BlitzIsPossible call.
    /// validBlitzToSixth marks the extra destination offered for a non-allied attack on a grid with
    /// y == 5.
    /// </summary>
    public List<Nuts_GridPosition> validBlitzToLocations = new List<Nuts_GridPosition>();
    public bool SS_Attacked;
    public bool inEventInterruptPanel;
    public bool inBlitzEventInterruptPanel;
    public GameObject inputBlockerPanel;
    public GameObject inputBlockerPanelMinusDeck;
    public bool ignoreFailOnSix;
    public bool malmedyMassacreInPlay;
    public AirstrikeIndicatorManager airstrikeIndicatorManager;
    /// <summary>
    /// Each airstrike adds attacker armor and infantry dice in CalculateTotalAttackerNumbers.
    /// Airstrikes also let the combat run with no attacking cards at all.
    /// </summary>
    private int airstrikeCount;
    private bool fortifiedPositionInPlay;
    private bool containsSSDefendingUnit;
    private bool friendlyFireMode;
    /// <summary>
    /// Card chosen by a friendly-fire event. It is left out of the attacker totals, and while
    /// friendlyFireMode is set it is counted in the defender totals instead. The event card is
    /// destroyed on completion.
    /// </summary>
    private Card friendlyFireSelectedCard = null;
    private  Card friendlyFireEventCard;
    /// <summary>
    /// A single modifier instance, attached to every population cohesion choice of the defending
    /// grid at setup. It is detached on completion or cancel. SetupPanel forces its cohesionChange
    /// back to 1 each combat.
    /// </summary>
    private Stat_Modifier extraCohesion = new Stat_Modifier();
    /// <summary>
    /// Attacker card named by a boundary confusion event. It is skipped in every attacker total.
    /// </summary>
    public Card boundaryConfusionCard = null;
    public string boundaryConfusionCardID;
    public bool requiresMechFromCoordinatedLocations;
    public bool requiresFamousGeneral;
    public UILabel coordinatedMechLabel;
    public UILabel famousGeneralLabel;
    private bool famousGeneralInPlay;
    public WeatherManager weatherManager;
    public UILabel noAmericanArtilleryFirstTurnLabel;
    public CombatSummaryPanelManager combatSummaryPanel;
    public AudioClip infantryShotSound;
    public AudioClip armorShotSound;
    public AudioClip artilleryShotSound;

    public UILabel combatTitleLabel;
    public UILabel tapPromptLabel;

    public GameObject leftToggle1;
    public GameObject leftToggle2;
    public GameObject rightToggle1;
    public GameObject rightToggle2;

    /// <summary>
    /// Set once a blitz is spent in this combat. At the start of the infantry round it gates the AI
    /// mass-surrender check and the blitz event interrupt.
    /// </summary>
    private bool blitzBeenUsed;

    private static bool fullAssault;
    /// <summary>
    /// A full assault fights all three rounds; otherwise the attack is a bombard that ends after
    /// artillery. The setter keeps the normal and coordinated toggles in step and shows the
    /// commit-armor toggles only for full assault. It greys the infantry and armor labels for a
    /// bombard. It then recomputes the defender first, so containsSSDefendingUnit is current when
    /// the attacker totals read it, and finally rechecks blitz eligibility.
    /// </summary>
    public bool isFullAssault {
        get{ return fullAssault; }
        set{
            fullAssault = value;
            if( fullAssault ) {
                coordinatedFullAssaultToggle.Set(true);
                fullAssaultToggle.Set(true);
                coordinatedBombardToggle.Set(false);
                bombardBombardToggle.Set(false);
                coordinatedArmorCommittedToggle.gameObject.SetActive(true);
                armorCommitedToggle.gameObject.SetActive(true);
                leftToggle1.SetActive( true );
                leftToggle2.SetActive( true );
                rightToggle1.SetActive( false );
                rightToggle2.SetActive( false );
                attackerInfantryLabel.color = Color.white;
                attackerArmorLabel.color = Color.white;
                defenderInfantryLabel.color = Color.white;
                defenderArmorLabel.color = Color.white;
            } else {
                coordinatedFullAssaultToggle.Set(false);
                fullAssaultToggle.Set(false);
                coordinatedBombardToggle.Set(true);
                bombardBombardToggle.Set(true);
                coordinatedArmorCommittedToggle.gameObject.SetActive(false);
                armorCommitedToggle.gameObject.SetActive(false);
                leftToggle1.SetActive( false );
                leftToggle2.SetActive( false );
                rightToggle1.SetActive( true );
                rightToggle2.SetActive( true );
                attackerInfantryLabel.color = Color.grey;
                attackerArmorLabel.color = Color.grey;
                defenderInfantryLabel.color = Color.grey;
                defenderArmorLabel.color = Color.grey;

            }
            UpdateDefenderNumbers();
            UpdateAttackNumbers();
            UpdateBlitzPossible();
        }
    }
    private static bool commitArmor;
    /// <summary>
    /// With armor committed, the attacker rolls armor dice. Without it, in a full assault, the
    /// attacker's armor total becomes 0 and the defender's armor is halved (see
    /// CalculateTotalDefenderNumbers). The red armor labels and the left commit-armor icon show
    /// this state.
    /// </summary>
    public bool isCommitArmor {
        get{ return commitArmor; }
        set{
            commitArmor = value;
            armorCommitedToggle.Set(value);
            coordinatedArmorCommittedToggle.Set(value);
            if( commitArmor ) {
                leftCommitArmorIcon.enabled = false;
                attackerArmorLabel.enabled = true;
                attackerArmorLabel.color = Color.white;
                defenderArmorLabel.color = Color.white;
            } else {
                leftCommitArmorIcon.enabled = true;
                attackerArmorLabel.enabled = false;
                attackerArmorLabel.color = Color.red;
                defenderArmorLabel.color = Color.red;
            }
            UpdateDefenderNumbers();
            UpdateAttackNumbers();
            UpdateBlitzPossible();
        }
    }

    /// <summary>
    /// Closes an open summary; otherwise builds a fresh one by calling UpdateCombatSummary with
    /// loadingNew true.
    /// </summary>
    public void ToggleCombatSummary() {
        if( combatSummaryPanel.isVisible ) {
            combatSummaryPanel.CloseCombatSummary();
        } else {
            UpdateCombatSummary( true );
        }
    }


    /// <summary>
    /// Rebuilds the summary from the terrain modifier's per-side squad changes. The many callers
    /// that refresh after every change pass no argument, so nothing is built unless the panel is
    /// already visible.
    /// </summary>
    public void UpdateCombatSummary( bool loadingNew = false ) {
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }

        if( combatSummaryPanel.isVisible || loadingNew ) {
            combatSummaryPanel.SetupCombatSummaryPanel( defendingCardsList, terrainModifier.defenderSquadChanges, currentAttackers, terrainModifier.attackerSquadChanges, playerIsAttacker, currentType );
        }
    }

    /// <summary>
    /// Pauses the combat so the player can play event cards. The full input blocker is swapped for
    /// the one that leaves the deck usable. The flag makes the next CommitToBattle press end the
    /// interrupt instead of reopening it or repeating the attack notifications.
    /// </summary>
    public void EventInterrupt() {
        inEventInterruptPanel = true;        
        inputBlockerPanel.SetActive( false);
        inputBlockerPanelMinusDeck.SetActive( true);        
    }

    /// <summary>
    /// Same blocker swap, for the interrupt before the infantry round after a blitz. A separate
    /// flag lets the infantry case tell that this interrupt has already been shown.
    /// </summary>
    public void BlitzEventInterrupt() {
        inBlitzEventInterruptPanel = true;        
        inputBlockerPanel.SetActive( false);
        inputBlockerPanelMinusDeck.SetActive( true);        
    }

    /// <summary>
    /// Restores the full input blocker and passes false to TempAllowEvent on every event card now
    /// in the player's hand.
    /// </summary>
    public void EndBlitzEventInterrupt() {
        inBlitzEventInterruptPanel = false;
        inputBlockerPanel.SetActive( true);
        inputBlockerPanelMinusDeck.SetActive( false);        
        List<object> foundEvents = deckManager.playerHand().FindAll(Nuts_GridPosition.FindEvents);
        if( foundEvents != null && foundEvents.Count > 0 ) {
            foreach (Card card in foundEvents) {
                card.TempAllowEvent( false );
            }
        }
    }

    /// <summary>
    /// Ends the pre-artillery interrupt: restores the full blocker, hides the side card list and
    /// passes false to TempAllowEvent on every hand event card.
    /// </summary>
    public void EndEventInterrupt() {
        inEventInterruptPanel = false;
        inputBlockerPanel.SetActive( true);
        inputBlockerPanelMinusDeck.SetActive( false);        
        HideSideCardList();
        List<object> foundEvents = deckManager.playerHand().FindAll( Nuts_GridPosition.FindEvents);
        if( foundEvents != null && foundEvents.Count > 0 ) {
            foreach (Card card in foundEvents) {
                card.TempAllowEvent( false );
            }
        }
    }

    /// <summary>
    /// Recomputes fortifiedPositionInPlay from scratch by matching event names in the defending
    /// grid. CommitToBattle reruns it before the infantry round because BlitzUsed can remove that
    /// event mid-combat. The flag halves a non-allied attacker's infantry in UpdateAttackNumbers.
    /// </summary>
    private void CheckIfFortifiedPositionInDefendingGrid() {
        fortifiedPositionInPlay = false;
        List<object> foundEvents =  defendingNutsGrid.FindAll( Nuts_GridPosition.FindEvents);
        foreach (Card card in foundEvents) {
            if( card.eventData.name == "Fortified Position" ) {
                fortifiedPositionInPlay = true;
            }
        }
    }

    /// <summary>
    /// Copied from combatAnalysis in SetupPanel. When false, the AI is attacking. The player always
    /// assigns hits to their own side's units, the AI allocates hits on its own units, and blitz
    /// and advance decisions follow whichever side attacks.
    /// </summary>
    public bool playerIsAttacker = true;
    /// <summary>
    /// Prepares the panel for a new combat. startAirstrike above 0 skips unit selection and opens
    /// the mid-combat view with COMMIT enabled. forceCancelHidden hides the cancel control.
    /// requiresMechFromMultipleLocations switches to the coordinated per-grid layout. Per-combat
    /// state is reset first and the attack is then copied from combatAnalysis; only after that are
    /// totals, images and indicators refreshed, because they read the copied lists.
    /// </summary>
    public void SetupPanel( int startAirstrike = 0, bool forceCancelHidden = false, bool requiresMechFromMultipleLocations = false ) {
        // Callbacks left from a previous combat are dropped here, so callers assign theirs after
        // this call.
        attackCompleted = null;
        attackIntoOccupiedSpaceResult = null;
        combatSummaryPanel.CloseCombatSummary();

        noAmericanArtilleryFirstTurnLabel.gameObject.SetActive( gamePhaseManager.isFirstTurn );        

        if( extraCohesion.cohesionChange != 1 ) {
            extraCohesion.cohesionChange = 1;
        }
        blitzBeenUsed = false;
        friendlyFireMode = false;
        famousGeneralInPlay = false;
        friendlyFireSelectedCard = null;
        friendlyFireEventCard = null;
        // Coordinated mode comes from the caller's flag or from combatAnalysis finding a famous
        // general among the attackers. Either one switches selection to the per-grid rows and to
        // the per-grid rules in GridCanPlay.
        requiresMechFromCoordinatedLocations = requiresMechFromMultipleLocations;
        requiresFamousGeneral = combatAnalysis.attackerContainsFamousGeneral;
        coordinatedMechLabel.gameObject.SetActive( requiresMechFromMultipleLocations );
        famousGeneralLabel.gameObject.SetActive( requiresFamousGeneral );
        containsSSDefendingUnit = false;
        blitzButton.SetActive( false );
        blitzCountLabel.text = string.Empty;
        blitzPossibleLabel.text = string.Empty;
        weatherManager.DisableEffects();
        isAttackAllied = combatAnalysis.isAttackAllied;
        playerIsAttacker = combatAnalysis.playerIsAttacker;
        // Outside the two combat phases, the title describes an attack into an occupied grid. In
        // draw and reinforcement phases, the Complete case also marks the defending grid as having
        // had such an attempt.
        if( gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT || gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT ) {
            if( playerIsAttacker ) {
                combatTitleLabel.text = "Attempting attack into grid " + combatAnalysis.defendingNutsGrid.gameObject.name;
            } else {
                combatTitleLabel.text = "Defending grid " + combatAnalysis.defendingNutsGrid.gameObject.name;
            }
        } else {
            combatTitleLabel.text = "Attempting attack into occupied grid " + combatAnalysis.defendingNutsGrid.gameObject.name;
        }
        airstrikeCount = startAirstrike;
        airstrikeIndicatorManager.ShowAirstrike( isAttackAllied, startAirstrike );
        // The terrain modifier is looked up only the first time. On that lookup its conditions are
        // checked with no attackers, so defender-side values exist before any card is added.
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
            terrainModifier.CheckForConditions( null, combatAnalysis.defendingCardsList, isAttackAllied, combatAnalysis.defendingNutsGrid );
            UpdateCombatSummary( false );
        }
        // Absorb tallies restart for each combat. The absorb display is given 0 absorbed and the
        // number of absorb rules (first, third, fifth hit) that currently apply.
        terrainAbsorbed = 0;
        totalHitCount = 0;
        defenderHitAbsorbManager.UpdateAbsorbedHits( 0, GetTotalAbsorbCount(), PopulatedTerritory() );
        // nextType Artillery makes the first COMMIT press start the artillery round, the
        // coordinated type step or an event interrupt. currentType Setup lets RemoveSetupAttacker
        // apply the coordinated commit rules.
        nextType = Type.Artillery;
        currentType = Type.Setup;
        combatAnimationComplete = true;
        combatSetup.SetActive( true );

        // With no airstrike, an attacking player picks units (in the coordinated layout when
        // required), while a defending player sees the mid-combat view at once. Any airstrike goes
        // straight to mid-combat.
        if( airstrikeCount == 0 ) {
            if( playerIsAttacker && ( requiresMechFromCoordinatedLocations || requiresFamousGeneral ) ) {
                setupObject.SetActive( false );
                coordinatedCombatSetupUnits.SetActive( true );
                midCombatObject.SetActive( false );
            } else {
                setupObject.SetActive( playerIsAttacker );
                midCombatObject.SetActive( !playerIsAttacker );
            }
        } else if( airstrikeCount > 0 ) {
            setupObject.SetActive( false );
            midCombatObject.SetActive( true );
        }

        // validAttackers and defendingCardsList start as the very list objects combatAnalysis
        // holds, not copies. Reset's Clear therefore also empties combatAnalysis's attacker list.
        defendingCardsList = combatAnalysis.defendingCardsList;
        currentAttackers.Clear();
        divisions.Clear();
        validAttackers = combatAnalysis.attackingCardsList;
        defendingNutsGrid = combatAnalysis.defendingNutsGrid;
        attackingNutsGrids = combatAnalysis.attackingNutsGrids;

        // Units are counted only when exactly one grid attacks. With several grids the five-unit
        // flag stays false.
        List<object> foundAttackerUnits = new List<object>();
        if( attackingNutsGrids != null && attackingNutsGrids.Count == 1 ) {
            foundAttackerUnits = attackingNutsGrids[0].FindAll( Nuts_GridPosition.FindUnits );
        }

        // check for Terrain modifiers
        foreach( Card card in defendingNutsGrid.populationCohesionChoices ) {
            // Each cohesion choice gets the shared extraCohesion modifier and a TCB indicator.
            // Both are removed in the Complete case and in CancelCombat.
            card.AddCardModifier( extraCohesion );
            card.AddEventIndicator( "Terrain Cohesion Bonus", "+1 Cohesion", "icon_event_cohesionplus", "TCB" );
        }
        attackingGridMoreThanFiveUnits = foundAttackerUnits.Count >= 5;
        attackTypeLabel.text = "SETUP";
        if( playerIsAttacker ) {
            ListAttackingCards(true);

            tapPromptLabel.gameObject.SetActive( true );
        } else {
            HideSideCardList();

            tapPromptLabel.gameObject.SetActive( false );
        }
        CheckIfFortifiedPositionInDefendingGrid();
        UpdateAttackNumbers();
        UpdateDefenderNumbers();
        UpdateImages();
        // Coordinated attacks show one indicator row per attacking grid; otherwise a single row
        // covers all attackers.
        if( (requiresFamousGeneral || requiresMechFromCoordinatedLocations ) ) {
            UpdateCoordinatedUnitImages();
            UpdateCoordinatedAllowanceIndicators();
        } else {
            UpdateSmallUnitImages();
            UpdateAllowanceIndicators();            
        }
        // The mechanized requirement uses only two grid rows, so the third row is hidden. For a
        // famous-general attack, all of its slots are reset to valid.
        if( requiresMechFromCoordinatedLocations ) {
            HideAllThirdCoordinated( true );
        } else {
            HideAllThirdCoordinated( false );
        }
        UpdateTurnHighlights( false, false, false );
        leftCommitArmorIcon.enabled = false;
        attackerArmorLabel.enabled = true;
        attackerHitsLabel.text = string.Empty;
        defenderHitsLabel.text = string.Empty;
        // COMMIT stays hidden until an attacker is added, unless airstrikes already let the combat
        // run without cards. The cancel control appears only for an attacking player, unless
        // forceCancelHidden is set.
        if( airstrikeCount == 0 ) {
            commitButton.gameObject.SetActive( false );
            commitButtonLabel.color = Color.gray;
            commitButtonLabel.text = "COMMIT";
            if( forceCancelHidden ) {
                cancelLabel.SetActive( false );
            } else {
                cancelLabel.SetActive( playerIsAttacker );
            }
        } else {
            commitButton.gameObject.SetActive( true );
            commitButtonLabel.color = Color.white;
            cancelLabel.SetActive( false );
            commitButtonLabel.text = "COMMIT";
        }
        UpdateTerrain();
        UpdateDivisionNumbers();
    }

    /// <summary>
    /// Lights the current round's highlight sprites on both sides. Passing all false clears every
    /// highlight.
    /// </summary>
    private void UpdateTurnHighlights( bool armor, bool artillery, bool infantry ) {
        foreach (UISprite sprite in leftInfantryHighlight) {
            sprite.enabled = infantry;
        }
        foreach (UISprite sprite in rightInfantryHighlight) {
            sprite.enabled = infantry;
        }
        foreach (UISprite sprite in leftArmorHighlight) {
            sprite.enabled = armor;
        }
        foreach (UISprite sprite in rightArmorHighlight) {
            sprite.enabled = armor;
        }
        foreach (UISprite sprite in leftArtilleryHighlight) {
            sprite.enabled = artillery;
        }
        foreach (UISprite sprite in rightArtilleryHighlight) {
            sprite.enabled = artillery;
        }
    }

    /// <summary>
    /// Shows one icon for each terrain type found among the defending cards. A river counts only
    /// when ContainsOurRiver is false for the defending grid.
    /// </summary>
    private void UpdateTerrain() {
        bool foundRiver = false;
        bool foundForest = false;
        bool foundRidge = false;
        bool foundTown = false;
        bool foundVillage = false;
        bool foundCity = false;
        foreach (Card card in defendingCardsList) {
            switch (card.terrainType) {
            case TerrainModifier.TerritoryType.CITY:
                foundCity = true;
                break;
            case TerrainModifier.TerritoryType.TOWN:
                foundTown = true;
                break;
            case TerrainModifier.TerritoryType.VILLAGE:
                foundVillage = true;
                break;
            case TerrainModifier.TerritoryType.FOREST:
                foundForest = true;
                break;
            case TerrainModifier.TerritoryType.RIDGE:
                foundRidge = true;
                break;
            case TerrainModifier.TerritoryType.RIVER:
                if( !defendingNutsGrid.ContainsOurRiver() ) {
                    foundRiver = true;
                }
                break;
            default:
                break;
            }
        }
        riverIcon.enabled = foundRiver;
        ridgeIcon.enabled = foundRidge;
        forestIcon.enabled = foundForest;
        cityIcon.enabled = foundCity;
        townIcon.enabled = foundTown;
        villageIcon.enabled = foundVillage;
    }

    /// <summary>
    /// Deactivates every card under listGrid without removing it from any list.
    /// </summary>
    private void HideSideCardList() {
        Card[] cards = listGrid.GetComponentsInChildren<Card>();
        foreach (Card card in cards){
            NGUITools.SetActive(card.gameObject, false); 
        }
    }

    /// <summary>
    /// Rebuilds the side list: every card under listGrid is hidden, then each valid attacker is
    /// shown. With a single attacking grid, cards from other grids are disallowed unless a famous
    /// general is in play. That is why the add and remove methods rebuild the list when a general
    /// joins or leaves. Pass unselect false to keep the current selections.
    /// </summary>
    private void ListAttackingCards(bool unselect = true){
        Card[] cards = listGrid.GetComponentsInChildren<Card>();
        foreach (Card card in cards){
            NGUITools.SetActive(card.gameObject, false); 
        }
        if(validAttackers != null){
            foreach(object obj in validAttackers){
                Card card = obj as Card;
                if( card != null ){ 
                    if( unselect ) {
                        card.Unselect();
                    }
                    NGUITools.SetActive(card.gameObject, true); 
                    Nuts_GridPosition cardGrid = card.GetNutsGrid();
                    if( attackingNutsGrids != null && attackingNutsGrids.Count == 1 ) {
                        if( cardGrid == attackingNutsGrids[0] ) {
                            card.TempAllowUnit();
                        } else if( famousGeneralInPlay == false ) {
                            card.TempDissalowUnit();
                        } else {
                            card.TempAllowUnit();
                        }
                    }
                    // In coordinated mode each card shows its grid's name. The Complete case and
                    // CancelCombat clear these labels again.
                    if( requiresMechFromCoordinatedLocations || requiresFamousGeneral ) {
                        card.locationLabel.text = cardGrid.gameObject.name;
                    }
                }
            }
        }
        StartCoroutine(RepositionGrid());
    }

    /// <summary>
    /// Hides the side list for the combat rounds and unselects the chosen attackers. The cards stay
    /// in currentAttackers.
    /// </summary>
    private void ListSelectedCards(){
        Card[] cards = listGrid.GetComponentsInChildren<Card>();
        foreach (Card card in cards){
            NGUITools.SetActive(card.gameObject, false); 
        }
        foreach(object obj in currentAttackers){
            Card card = obj as Card;
            if(card != null) { 
                card.Unselect();
            }
        }
        StartCoroutine(RepositionGrid());
    }

    /// <summary>
    /// Waits for the end of two frames before asking listGrid to reposition, so the SetActive
    /// changes just made are in place when the table lays itself out.
    /// </summary>
    IEnumerator RepositionGrid(){
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        listGrid.repositionNow = true;
    }

    /// <summary>
    /// Empties the per-combat lists. currentAttackers and validAttackers can be lists owned by
    /// other objects: AddAttackers stores the caller's list and SetupPanel takes combatAnalysis's
    /// list. Clearing them empties those lists too.
    /// </summary>
    public void Reset() {
        if( currentAttackers != null ) {
            currentAttackers.Clear();
        }
        if( divisions != null ) {
            divisions.Clear();
        }
        if( validAttackers != null ) {
            validAttackers.Clear();
        }
    }
    /// <summary>
    /// Groups currentAttackers by grid and fills one indicator row per grid, in dictionary
    /// enumeration order. Each row is labelled with its grid's name, and slots past a grid's card
    /// count are blanked. Cards without a grid are left out. More than three grids is only logged,
    /// and the extra grids are not drawn.
    /// </summary>
    public void UpdateCoordinatedUnitImages() {
        coordinatedLabel1.text = string.Empty;
        coordinatedLabel2.text = string.Empty;
        coordinatedLabel3.text = string.Empty;
        Dictionary<Nuts_GridPosition, List<Card> > locatedUnits = new Dictionary<Nuts_GridPosition, List<Card>>();
        foreach (Card card in currentAttackers) {
            Nuts_GridPosition cardGrid = card.GetNutsGrid();
            if( cardGrid != null ) {
                if( locatedUnits.ContainsKey( cardGrid ) ) {
                    List<Card> cardList = locatedUnits[ cardGrid ];
                    cardList.Add( card );
                    locatedUnits[ cardGrid ] = cardList;
                } else {
                    locatedUnits.Add( cardGrid, new List<Card>() { card } );
                }
            }
        }
        if( locatedUnits.Count > 3 ) {
            Debug.LogError( "Too many grids?" );
        }
        int gridIndex = 0;
        foreach (KeyValuePair<Nuts_GridPosition, List<Card>> item in locatedUnits) {
            int placementIndex = 0;
            if( gridIndex == 0 ) {
                coordinatedLabel1.text = item.Key.gameObject.name;
                foreach (SmallPlacementIndicator indicator in coordinatedSmallPlacementIndicators1) {
                    if( placementIndex < item.Value.Count ) {
                        indicator.SetCard( item.Value[placementIndex] );
                    } else {
                        indicator.SetBlank();
                    }
                    placementIndex++;
                }
            } else if( gridIndex == 1 ) {
                coordinatedLabel2.text = item.Key.gameObject.name;
                foreach (SmallPlacementIndicator indicator in coordinatedSmallPlacementIndicators2) {
                    if( placementIndex < item.Value.Count ) {
                        indicator.SetCard( item.Value[placementIndex] );
                    } else {
                        indicator.SetBlank();
                    }
                    placementIndex++;
                }
            } else if( gridIndex == 2 ) {
                coordinatedLabel3.text = item.Key.gameObject.name;
                foreach (SmallPlacementIndicator indicator in coordinatedSmallPlacementIndicators3) {
                    if( placementIndex < item.Value.Count ) {
                        indicator.SetCard( item.Value[placementIndex] );
                    } else {
                        indicator.SetBlank();
                    }
                    placementIndex++;
                }
            }
            gridIndex++;
        }
        // fill empty labels 
        if( gridIndex == 0 ) {
            foreach (SmallPlacementIndicator indicator in coordinatedSmallPlacementIndicators1) {
                indicator.SetBlank();
            }
            foreach (SmallPlacementIndicator indicator in coordinatedSmallPlacementIndicators2) {
                indicator.SetBlank();
            }
            // Rows without a grid are blanked. The third row is touched only for a famous-general
            // attack, because under the mechanized requirement HideAllThirdCoordinated keeps it
            // hidden.
            if( requiresFamousGeneral ) {
                foreach (SmallPlacementIndicator indicator in coordinatedSmallPlacementIndicators3) {
                    indicator.SetBlank();
                }
            }
        } else if( gridIndex == 1 ) {
            foreach (SmallPlacementIndicator indicator in coordinatedSmallPlacementIndicators2) {
                indicator.SetBlank();
            }
            if( requiresFamousGeneral ) {
                foreach (SmallPlacementIndicator indicator in coordinatedSmallPlacementIndicators3) {
                    indicator.SetBlank();
                }
            }
        } else if( gridIndex == 2 ) {
            if( requiresFamousGeneral ) {
                foreach (SmallPlacementIndicator indicator in coordinatedSmallPlacementIndicators3) {
                    indicator.SetBlank();
                }
            }
        }
    }

    /// <summary>
    /// Fills the single indicator row with currentAttackers in order. Slots beyond the attacker
    /// count are blank.
    /// </summary>
    public void UpdateSmallUnitImages() {
        int index=0;
        foreach (SmallPlacementIndicator indicator in smallPlacementIndicators) {
            if( index < currentAttackers.Count ) {
                indicator.SetCard( currentAttackers[index] as Card );
            } else {
                indicator.SetBlank();
            }
            index++;
        }
    }

    /// <summary>
    /// Marks which extra slots are still open. The division count treats each division-0 card as
    /// its own division: {0: 2, 7: 1} gives 2 + (2 − 1) = 3. Normally a count above 2 closes slots
    /// 4 to 6 (the fifth to seventh) and slot 7 is hidden. On the German first turn, slot 7 also
    /// counts as an extra slot for artillery, and slots 5 to 7 close only above 3.
    /// </summary>
    private void UpdateAllowanceIndicators() {
        if( gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT && gamePhaseManager.isFirstTurn ) {
            unitsLeftLabel.text = "UNITS Commit up to [00aedb]4 units[-] or [00aedb]2 divisions[-]\nPlus one additonal artillery ";
            int divisionCount = divisions.Count;
            if( divisions.ContainsKey( 0 )) {
                divisionCount += divisions[0] - 1;
            }
            if( divisionCount > 3 ) {
                smallPlacementIndicators[ 5 ].SetInvalid();
                smallPlacementIndicators[ 6 ].SetInvalid();
                smallPlacementIndicators[ 7 ].SetInvalid();
            } else {
                smallPlacementIndicators[ 5 ].SetValid();
                smallPlacementIndicators[ 6 ].SetValid();
                smallPlacementIndicators[ 7 ].SetValid();
            }
        } else {
            unitsLeftLabel.text = "UNITS Commit up to [00aedb]4 units[-] or [00aedb]2 divisions[-]";
            int divisionCount = divisions.Count;
            if( divisions.ContainsKey( 0 )) {
                divisionCount += divisions[0] - 1;
            }
            if( divisionCount > 2 ) {
                smallPlacementIndicators[ 4 ].SetInvalid();
                smallPlacementIndicators[ 5 ].SetInvalid();
                smallPlacementIndicators[ 6 ].SetInvalid();
            } else {
                smallPlacementIndicators[ 4 ].SetValid();
                smallPlacementIndicators[ 5 ].SetValid();
                smallPlacementIndicators[ 6 ].SetValid();
            }
            smallPlacementIndicators[ 7 ].SetHidden();
        }
    }

    /// <summary>
    /// Switches one indicator to its valid or invalid look.
    /// </summary>
    private void SetValidOrNot( SmallPlacementIndicator placementIndicator, bool valid ) {
        if( valid ) {
            placementIndicator.SetValid();
        } else {
            placementIndicator.SetInvalid();
        }
    }

    /// <summary>
    /// Applies validity to slots 4 to 7 of the row chosen by gridIndex (0 to 2), or hides slot 7.
    /// The third row is left alone under the mechanized requirement because it is hidden there. Any
    /// other index does nothing.
    /// </summary>
    private void UpdateGridIndexIndicators( int gridIndex, bool fourValid, bool fiveValid, bool sixValid, bool sevenValid, bool sevenHidden ) {
        switch( gridIndex ) {
        case 0:
            SetValidOrNot( coordinatedSmallPlacementIndicators1[4], fourValid );
            SetValidOrNot( coordinatedSmallPlacementIndicators1[5], fiveValid );
            SetValidOrNot( coordinatedSmallPlacementIndicators1[6], sixValid );
            if( sevenHidden ) {
                coordinatedSmallPlacementIndicators1[7].SetHidden( );
            } else {
                SetValidOrNot( coordinatedSmallPlacementIndicators1[7], sevenValid );
            }
            break;
        case 1:
            SetValidOrNot( coordinatedSmallPlacementIndicators2[4], fourValid );
            SetValidOrNot( coordinatedSmallPlacementIndicators2[5], fiveValid );
            SetValidOrNot( coordinatedSmallPlacementIndicators2[6], sixValid );
            if( sevenHidden ) {
                coordinatedSmallPlacementIndicators2[7].SetHidden( );
            } else {
                SetValidOrNot( coordinatedSmallPlacementIndicators2[7], sevenValid );
            }
            break;
        case 2:
            if( !requiresMechFromCoordinatedLocations ) {
                SetValidOrNot( coordinatedSmallPlacementIndicators3[4], fourValid );
                SetValidOrNot( coordinatedSmallPlacementIndicators3[5], fiveValid );
                SetValidOrNot( coordinatedSmallPlacementIndicators3[6], sixValid );
                if( sevenHidden ) {
                    coordinatedSmallPlacementIndicators3[7].SetHidden( );
                } else {
                    SetValidOrNot( coordinatedSmallPlacementIndicators3[7], sevenValid );
                }
            }
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Either hides every slot of the third coordinated row or resets all of them to valid.
    /// </summary>
    private void HideAllThirdCoordinated( bool shouldHide ) {
        if( shouldHide ) {
            foreach (SmallPlacementIndicator item in coordinatedSmallPlacementIndicators3) {
                item.SetHidden();
            }
        } else {
            foreach (SmallPlacementIndicator item in coordinatedSmallPlacementIndicators3) {
                item.SetValid();
            }
        }
    }

    /// <summary>
    /// Collects the distinct grids of the selected attackers in selection order and updates one row
    /// per grid, up to three. Rows left over are updated with a null grid, so they show the
    /// allowance for an empty grid. Grid counts over the limit are only logged.
    /// </summary>
    private void UpdateCoordinatedAllowanceIndicators() {
        List<Nuts_GridPosition> locatedAttackingGrids = new List<Nuts_GridPosition>();
        foreach (object potentialCard in currentAttackers) {
            Card card = potentialCard as Card;
            if( card != null ) {
                Nuts_GridPosition cardGrid = card.GetNutsGrid();
                if( cardGrid != null && !locatedAttackingGrids.Contains( cardGrid ) ) {
                    locatedAttackingGrids.Add( cardGrid );
                }
            }
        }
        if( requiresMechFromCoordinatedLocations && locatedAttackingGrids.Count > 2 ) {
            Debug.LogError( "Too many grids attacking at once for coordinated attack" );
        } else if( requiresFamousGeneral && locatedAttackingGrids.Count > 3) {
            Debug.LogError( "Too many grids attacking at once for famous general coordinated attack" );
        }
        int gridIndex = 0;
        foreach (Nuts_GridPosition grid in locatedAttackingGrids) {
            if( gridIndex < 3 ) {
                UpdateGridAllowanceIndicators( grid, gridIndex );
            }
            gridIndex++;
        }
        for(int i = gridIndex; i < 3; i++) {
            UpdateGridAllowanceIndicators( null, i );
        }
    }
    /// <summary>
    /// Counts the attackers and divisions from one grid, using the division-0 rule of
    /// UpdateAllowanceIndicators, and sets that row's slots. Normally slots 4 to 6 are valid while
    /// the count is at most 2 and slot 7 is hidden. On the German first turn slot 7 is shown, slot
    /// 4 stays valid, and slots 5 to 7 are valid only while the count is at most 3.
    /// </summary>
    private void UpdateGridAllowanceIndicators( Nuts_GridPosition grid, int gridIndex ) {
        List<object> currentGridAttackers = new List<object>();
        Dictionary<int, int> currentGridDivisions = new Dictionary<int, int>();
        // add up current attackers from this grid
        foreach (object potentialCard in currentAttackers) {
            Card card = potentialCard as Card;
            if( card != null && grid == card.GetNutsGrid() ) {
                currentGridAttackers.Add( potentialCard );
                if( currentGridDivisions.ContainsKey( card.data.division ) ) {
                    currentGridDivisions[ card.data.division ] = currentGridDivisions[ card.data.division ]  + 1;
                } else {
                    currentGridDivisions.Add( card.data.division, 1 );
                }
            }
        }
        if( gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT && gamePhaseManager.isFirstTurn ) {
            int divisionCount = currentGridDivisions.Count;
            if( currentGridDivisions.ContainsKey( 0 )) {
                divisionCount += currentGridDivisions[0] - 1;
            }
            if( divisionCount > 3) {
                UpdateGridIndexIndicators( gridIndex, true, false, false, false, false );
            } else {
                UpdateGridIndexIndicators( gridIndex, true, true, true, true, false );
            }
        } else {
            int divisionCount = currentGridDivisions.Count;
            if( currentGridDivisions.ContainsKey( 0 )) {
                divisionCount += currentGridDivisions[0] - 1;
            }
            if( divisionCount > 2) {
                UpdateGridIndexIndicators( gridIndex, false, false, false, false, true );
            } else {
                UpdateGridIndexIndicators( gridIndex, true, true, true, false, true );
            }
        }
    }

    /// <summary>
    /// Shows a division badge for each non-zero division with three or more selected cards. The
    /// slot index advances for every non-zero division, even one under three. A badge therefore
    /// sits at its division's enumeration position, and earlier slots can stay hidden. Divisions
    /// beyond the number of displays are ignored.
    /// </summary>
    public void UpdateDivisionNumbers( ) {
        foreach (DivisionDisplay display in divisionDisplays) {
            display.gameObject.SetActive( false );
        }
        int index = 0;
        foreach (KeyValuePair<int, int> item in divisions) {
            if( item.Key != 0 && index < divisionDisplays.Count ) {
                if( item.Value >= 3 ) {
                    divisionDisplays[ index ].gameObject.SetActive( true );
                    divisionDisplays[ index ].ShowDivision( item.Key );
                }
                index++;
            }
        }
    }

    /// <summary>
    /// Picks each side's unit art from whether its cards are mechanized, not mechanized, or both.
    /// It then sets flags, icons and labels from isAttackAllied, so the attacker is drawn on the
    /// left and the defender on the right.
    /// </summary>
    public void UpdateImages( ) {
        bool foundMech = false;
        bool foundLeg = false;

        foreach (Card card in currentAttackers) {
            if( card.data.mechanized ) {
                foundMech = true;
            } else {
                foundLeg = true;
            }
        }
        SetupSideGraphics( leftSprite, leftAmericanMech, leftGermanMech, leftAmericanMixedMech, leftGermanMixedMech, leftLeg, foundMech, foundLeg, isAttackAllied );

        foundMech = foundLeg = false;
        foreach (Card card in defendingCardsList) {
            if( card.data.mechanized ) {
                foundMech = true;
            } else {
                foundLeg = true;
            }
        }
        SetupSideGraphics( rightSprite, rightAmericanMech, rightGermanMech, rightAmericanMixedMech, rightGermanMixedMech, rightLeg, foundMech, foundLeg, !isAttackAllied );

        if( isAttackAllied ) {
            leftSideLabel.text = "U.S.A.";
            leftSideIndicatorIcon.spriteName = "HUD_icon_USstar";
            leftSideIndicatorBackground.spriteName = "HUD_component_sphere_usa";
            leftSprite.spriteName = "HUD_icon_unit_USA";

            rightSideLabel.text = "Germany";
            rightSideIndicatorIcon.spriteName = "HUD_icon_Germancross";
            rightSideIndicatorBackground.spriteName = "HUD_component_sphere_germany";
            rightSprite.spriteName = "HUD_icon_unit_Germany";
        } else {
            rightSideLabel.text = "U.S.A.";
            rightSideIndicatorIcon.spriteName = "HUD_icon_USstar";
            rightSideIndicatorBackground.spriteName = "HUD_component_sphere_usa";
            rightSprite.spriteName = "HUD_icon_unit_USA";

            leftSideLabel.text = "Germany";
            leftSideIndicatorIcon.spriteName = "HUD_icon_Germancross";
            leftSideIndicatorBackground.spriteName = "HUD_component_sphere_germany";
            leftSprite.spriteName = "HUD_icon_unit_Germany";
        }
    }

    /// <summary>
    /// A mixed force shows the leg sprite plus that side's mixed mech sprite. A mechanized-only
    /// force shows that side's mech sprite, and a leg-only force shows just the leg sprite. An
    /// empty side hides everything, background included. Every mech sprite is switched off before
    /// one is turned on, so at most one remains lit.
    /// </summary>
    public void SetupSideGraphics( UISprite unitBackground, UISprite alliedMechSprite, UISprite axisMechSprite, UISprite alliedMixedMechSprite, UISprite axisMixedMechSprite, UISprite legSprite, bool hasMech, bool hasLeg, bool isAllied ) {
        if( hasMech && hasLeg ) {
            unitBackground.enabled = true;
            legSprite.enabled = true;
            alliedMechSprite.enabled = false;
            alliedMixedMechSprite.enabled = false;
            axisMixedMechSprite.enabled = false;
            axisMechSprite.enabled = false;
            if( isAllied ) {
                alliedMixedMechSprite.enabled = true;
            } else {
                axisMixedMechSprite.enabled = true;
            }
        } else if( hasMech ) {
            legSprite.enabled = false;
            unitBackground.enabled = true;
            alliedMechSprite.enabled = false;
            alliedMixedMechSprite.enabled = false;
            axisMixedMechSprite.enabled = false;
            axisMechSprite.enabled = false;
            if( isAllied ) {
                alliedMechSprite.enabled = true;
            } else {
                axisMechSprite.enabled = true;
            }
        } else if( hasLeg ) {
            legSprite.enabled = true;
            alliedMechSprite.enabled = false;
            alliedMixedMechSprite.enabled = false;
            axisMixedMechSprite.enabled = false;
            axisMechSprite.enabled = false;
            unitBackground.enabled = true;
        } else {
            legSprite.enabled = false;
            alliedMechSprite.enabled = false;
            alliedMixedMechSprite.enabled = false;
            axisMixedMechSprite.enabled = false;
            axisMechSprite.enabled = false;
            unitBackground.enabled = false;
        }
    }

    /// <summary>
    /// Sums the attacker's dice: each card's value is adjusted by the terrain modifier, then the
    /// total is adjusted again. Because &amp;&amp; binds tighter than ||, the first branch runs
    /// when both assault and commit-armor are set, or whenever calculateUnusedAnwyay is set, and it
    /// computes all three types. The second branch computes artillery and infantry; the third
    /// computes artillery only.
    /// </summary>
    public void CalculateTotalAttackerNumbers( List<object> calculateAttackerList, bool calculateAssault, bool calculateCommitArmor, bool calculateUnusedAnwyay, out int totalArtillery, out int totalInfantry, out int totalArmor ) {
        totalArtillery = totalInfantry = totalArmor = 0;
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }

        if( calculateAssault && calculateCommitArmor || calculateUnusedAnwyay ) {
            foreach (Card card in calculateAttackerList) {
                // The friendly-fire card and the boundary-confusion card add nothing to the
                // attacker. The friendly-fire card is counted for the defender instead.
                if( card != friendlyFireSelectedCard && card != boundaryConfusionCard) {
                        totalArtillery += terrainModifier.attackerArtilleryModify( card.GetArtillery() );
                        totalInfantry += terrainModifier.attackerInfantryModify( card.GetInfantry() );
                        totalArmor += terrainModifier.attackerArmorModify( card.GetArmor() );
                }
            }
            // Each airstrike adds 2 infantry dice, plus 3 armor dice for an allied attack or 1
            // otherwise. For example, two allied airstrikes add 6 armor and 4 infantry before the
            // total terrain adjustment.
            if( isAttackAllied ) {
                totalArmor += airstrikeCount * 3;
                totalInfantry += airstrikeCount * 2;
            } else {
                totalArmor += airstrikeCount;
                totalInfantry += airstrikeCount * 2;
            }

            // terrain modifiers
            totalArtillery = terrainModifier.attackerTotalArtilleryModify( totalArtillery );
            totalArmor = terrainModifier.attackerTotalArmorModify( totalArmor );
            totalInfantry = terrainModifier.attackerTotalInfantryModify( totalInfantry );
        } else if( calculateAssault ) {
            // Infantry and artillery only: airstrikes add 2 infantry each on either side, and
            // armor stays 0.
            foreach (Card card in calculateAttackerList) {
                if( card != friendlyFireSelectedCard && card != boundaryConfusionCard ) {
                        totalArtillery += terrainModifier.attackerArtilleryModify( card.GetArtillery() );
                        totalInfantry += terrainModifier.attackerInfantryModify( card.GetInfantry() );
                }
            }
            if( isAttackAllied ) {
                totalInfantry += airstrikeCount * 2;
            } else {
                totalInfantry += airstrikeCount * 2;
            }
            // terrain modifiers
            totalArtillery = terrainModifier.attackerTotalArtilleryModify( totalArtillery );
            totalInfantry = terrainModifier.attackerTotalInfantryModify ( totalInfantry );
        } else {
            foreach (Card card in calculateAttackerList) {
                if( card != friendlyFireSelectedCard && card != boundaryConfusionCard ) {
                        totalArtillery += terrainModifier.attackerArtilleryModify( card.GetArtillery() );
                }
            }
            // terrain modifiers
            totalArtillery = terrainModifier.attackerTotalArtilleryModify( totalArtillery );
        }

        // A full assault without committed armor rolls no attacker armor, even when the first
        // branch computed it.
        if( calculateCommitArmor == false && calculateAssault == true ) {
            totalArmor = 0;
        }
    }

    /// <summary>
    /// Computes the attacker totals shown on the left and used by the rounds. Passing true for
    /// calculateUnusedAnwyay makes all three totals available whatever the attack type. Event
    /// effects follow: Malmedy gives an allied attack +1 armor and +1 infantry against SS
    /// defenders. Fortified Position halves a non-allied attacker's infantry, rounding up, so 5
    /// becomes 3.
    /// </summary>
    public void UpdateAttackNumbers( ) {
        int totalArtillery, totalInfantry, totalArmor;
        CalculateTotalAttackerNumbers( currentAttackers, isFullAssault, isCommitArmor, true, out totalArtillery, out totalInfantry, out totalArmor );
        if( malmedyMassacreInPlay && isAttackAllied && containsSSDefendingUnit) {
            totalArmor += 1;
            totalInfantry += 1;
        }
        if( (isAttackAllied == false) && fortifiedPositionInPlay ) {
            totalInfantry = Mathf.CeilToInt( (float)totalInfantry / 2.0f );
        }
        attackInfantry = totalInfantry;
        attackArmor = totalArmor;
        attackArtillery = totalArtillery;
        attackerInfantryLabel.text = attackInfantry.ToString();
        attackerArmorLabel.text = attackArmor.ToString();
        attackerArtilleryLabel.text = attackArtillery.ToString();
        // The unit count badge is hidden when no attacking cards are selected, as in an
        // airstrike-only attack.
        if( currentAttackers.Count == 0 ) {
            leftUnitCountBackground.enabled = false;
            leftUnitCountLabel.text = string.Empty;
        } else {
            leftUnitCountBackground.enabled = true;
            leftUnitCountLabel.text = currentAttackers.Count.ToString();
        }
    }

    /// <summary>
    /// Decides whether armor-round sixes can become blitz moves, and rebuilds the blitz
    /// destinations. It needs all of these: a defending grid with a population type, at least one
    /// mechanized attacker, a full assault with armor committed, for a non-allied attack no
    /// unbridged river in the defending terrain, and at least one destination. reason is filled for
    /// only two of these failures, and UpdateBlitzPossible does not display it.
    /// </summary>
    private bool BlitzIsPossible( out string reason ) {
        // Cleared up front so a failed check leaves no destinations from an earlier selection.
        attackerMechCount = 0;
        validBlitzToLocations.Clear();
        validBlitzToSixth = false;
        reason = string.Empty;

        if( defendingNutsGrid == null || defendingNutsGrid.populationType == TerrainModifier.TerritoryType.NONE ) {
            return false;
        }

        Card firstCard = null;
        List<object> currentMechAttackers = currentAttackers.FindAll(Nuts_GridPosition.FindMechanized);
        if( currentMechAttackers == null || currentMechAttackers.Count == 0 ) {
            reason = "No attacking Mech units";
            return false;
        } else {
            firstCard = currentMechAttackers[0] as Card;
        }
        // One blitz six per mechanized attacker: DoRoll stops counting sixes at this number.
        attackerMechCount = currentMechAttackers.Count;

        if(( isFullAssault == false || isCommitArmor == false )) {
            return false;
        }

        // check that the defender doesn't contain a river
        if( isAttackAllied == false ) {
            // For a non-allied attack, a river in the defending terrain stops a blitz unless some
            // terrain card there is bridged.
            List<object> terrainCards = defendingNutsGrid.FindAll(Nuts_GridPosition.FindTerrain);
            bool foundBridge = false;
            bool foundRiver = false;
            foreach (TerrainCardData cardTerrain in terrainCards) {
                if( cardTerrain.isBridged ) {
                    foundBridge = true;
                }
                if( cardTerrain.terrainType == TerrainModifier.TerritoryType.RIVER ) {
                    foundRiver = true;
                }
            }
            if( foundRiver && foundBridge == false ) {
                return false;
            }
        }

        // The grid the attack came from (single-grid attacks only) is never a destination. Each
        // side neighbour must be a valid grid that is not blocked for the first mechanized
        // attacker.
        Nuts_GridPosition attackingNutPos = null;
        if( attackingNutsGrids != null && attackingNutsGrids.Count == 1) {
            attackingNutPos = attackingNutsGrids[ 0 ];
        }

        if( Nuts_GridPosition.GridIsValid( defendingNutsGrid.gridAbove ) && ( defendingNutsGrid.gridAbove != attackingNutPos ) && ( defendingNutsGrid.gridAbove.IsBlocked( firstCard, true, false, false ) == false ) ) {
            validBlitzToLocations.Add( defendingNutsGrid.gridAbove );
        }
        if( Nuts_GridPosition.GridIsValid( defendingNutsGrid.gridBelow ) && ( defendingNutsGrid.gridBelow != attackingNutPos ) && ( defendingNutsGrid.gridBelow.IsBlocked( firstCard, true, false, false ) == false ) ) {
            validBlitzToLocations.Add( defendingNutsGrid.gridBelow );
        }
        if( Nuts_GridPosition.GridIsValid( defendingNutsGrid.gridLeft ) && ( defendingNutsGrid.gridLeft != attackingNutPos ) && ( defendingNutsGrid.gridLeft.IsBlocked( firstCard, true, false, false ) == false ) ) {
            validBlitzToLocations.Add( defendingNutsGrid.gridLeft );
        }
        if( Nuts_GridPosition.GridIsValid( defendingNutsGrid.gridRight ) && ( defendingNutsGrid.gridRight != attackingNutPos ) && ( defendingNutsGrid.gridRight.IsBlocked( firstCard, true, false, false ) == false ) ) {
            validBlitzToLocations.Add( defendingNutsGrid.gridRight );
        }
        // For a non-allied attack on a grid at y == 5, a blitz to the sixth is offered in addition
        // to any neighbour.
        if( defendingNutsGrid.y == 5 && isAttackAllied == false ) {
            validBlitzToSixth = true;
        }

        // Blitz needs somewhere to go: an open neighbour or the sixth.
        if( validBlitzToLocations.Count == 0 && validBlitzToSixth == false ) {
            reason = "No valid locations to Blitz to";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Caches the result in blitzPossible. DoRoll and DisplayBlitzButtonIfAllowed read it during
    /// the armor round.
    /// </summary>
    public void UpdateBlitzPossible( ) {
        string reason;
        if( BlitzIsPossible( out reason ) ) {
            blitzPossibleLabel.text = "Blitz move possible";
            blitzPossible = true;
        } else {
            blitzPossibleLabel.text = string.Empty;
            blitzPossible = false;
        }
    }

    /// <summary>
    /// Hands blitz choice to blitzSelection. The combat panel is hidden and the non-mechanized
    /// attackers are deactivated, so only eligible cards stay visible. CancelBlitz reverses both
    /// steps.
    /// </summary>
    public void BlitzButtonPressed( ) {
        blitzMode = true;
        combatSetup.SetActive( false );

        List<object> mechCards = currentAttackers.FindAll( Nuts_GridPosition.FindMechanized );
        foreach (Card card in currentAttackers) {
            if( mechCards.Contains( card ) == false ) {
                card.gameObject.SetActive( false );
            }
        }

        blitzSelection.Setup( mechCards, rollsOfSix, validBlitzToLocations, validBlitzToSixth );
    }

    public void CancelBlitz() {
        blitzMode = false;
        combatSetup.SetActive( true );
        ReActivateAttackers();
    }

    /// <summary>
    /// Spends blitz moves; zero or negative input does nothing. A non-allied blitz also strips any
    /// Fortified Position from the defending grid: its modifier is detached, the card is removed
    /// from its area and destroyed. The remaining count is then shown, and the button is rechecked
    /// without asking the AI again. Finally the grid is reported as blitzed.
    /// </summary>
    public void BlitzUsed( int blitzUsed ) {
        if( blitzUsed > 0 ) {
            if( this.isAttackAllied == false ) {
                List<object> topLevelEvents = defendingNutsGrid.FindAll( Nuts_GridPosition.FindEvents );
                if( topLevelEvents != null && topLevelEvents.Count > 0) {
                    for (int index = topLevelEvents.Count - 1; index >= 0; index--) {
                        Card foundCard = topLevelEvents[ index ] as Card;
                        if( foundCard.eventData.name == "Fortified Position" ) {
                            foundCard.eventData.statModifierToPlay.DetachFromAllCards( false );
                            GridPosition currentGrid = foundCard.GetGridPos();
                            if( currentGrid != null ) {
                                currentGrid.RemoveCardFromArea( foundCard );
                            }
                            foundCard.gameObject.SetActive( false );
                            Destroy( foundCard.gameObject );
                        }
                    }
                }
            }
            // Lowers the remaining sixes, so the button disappears once none are left.
            rollsOfSix -= blitzUsed;
            UpdateBlitzCount( rollsOfSix );
            DisplayBlitzButtonIfAllowed( false );
            blitzBeenUsed = true;
            gamePhaseManager.GridWasBlitzed( defendingNutsGrid );
        }
    }

    /// <summary>
    /// Brings back the attackers that BlitzButtonPressed deactivated.
    /// </summary>
    private void ReActivateAttackers() {
        foreach (Card card in currentAttackers) {
            card.gameObject.SetActive( true );
        }
    }

    /// <summary>
    /// Sums the defender's dice: each card's value gets the terrain adjustment, then the total
    /// does. Cards marked mayNotCounterbattery add no artillery. A full assault, or
    /// calculateUnusedAnyway, computes all three types; otherwise only artillery is computed.
    /// </summary>
    public void CalculateTotalDefenderNumbers( List<object> calculateDefenderList, bool calculateFullAssault, bool calculateCommitArmor, bool calculateUnusedAnyway, out int totalArtillery, out int totalInfantry, out int totalArmor ) {
        totalArtillery = totalInfantry = totalArmor = 0;
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }

        if( calculateFullAssault || calculateUnusedAnyway ) {
            foreach (Card card in calculateDefenderList) {
                // calculate artillery
                if( card.data.mayNotCounterbattery == false ) {
                    totalArtillery += terrainModifier.defenderArtilleryModify( card.GetArtillery() );        
                }
                
                // calculate infantry
                totalInfantry += terrainModifier.defenderInfantryModify( card.GetInfantry() );        

                // calculate armor
                totalArmor += terrainModifier.defenderArmorModify( card.GetArmor() );                    
            }
            // In friendly-fire mode, the card selected from the attackers fights for the defender
            // with the same per-card rules.
            if( friendlyFireSelectedCard != null && friendlyFireMode ) {
                // calculate artillery
                if( friendlyFireSelectedCard.data.mayNotCounterbattery == false ) {
                    totalArtillery += terrainModifier.defenderArtilleryModify( friendlyFireSelectedCard.GetArtillery() );        
                }
                
                // calculate infantry
                totalInfantry += terrainModifier.defenderInfantryModify( friendlyFireSelectedCard.GetInfantry() );        

                // calculate armor
                totalArmor += terrainModifier.defenderArmorModify( friendlyFireSelectedCard.GetArmor() );                    
            }

            // terrain modifiers
            totalArtillery = terrainModifier.defenderTotalArtilleryModify( totalArtillery );
            totalInfantry = terrainModifier.defenderTotalInfantryModify( totalInfantry );
            totalArmor = terrainModifier.defenderTotalArmorModify( totalArmor );

        } else {
            foreach (Card card in calculateDefenderList) {
                // calculate artillery
                if( card.data.mayNotCounterbattery == false ) {
                    totalArtillery += terrainModifier.defenderArtilleryModify( card.GetArtillery() );        
                }
            }
            if( friendlyFireSelectedCard != null && friendlyFireMode ) {
                // calculate artillery
                if( friendlyFireSelectedCard.data.mayNotCounterbattery == false ) {
                    totalArtillery += terrainModifier.defenderArtilleryModify( friendlyFireSelectedCard.GetArtillery() );        
                }
            }
            // terrain modifiers
            totalArtillery = terrainModifier.defenderTotalArtilleryModify( totalArtillery );
        }

        // In a full assault with armor not committed, the defender's armor is halved, rounding
        // down but never below 1 when there was any: 5 becomes 2, and 1 stays 1.
        if( calculateCommitArmor == false && calculateFullAssault && totalArmor > 0 ) {
            totalArmor = Mathf.FloorToInt( (float)totalArmor / 2.0f );
            if( totalArmor < 1 ) {
                totalArmor = 1;
            }
        }
    }

    /// <summary>
    /// Also sets containsSSDefendingUnit for the Malmedy bonus, so the attack totals reflect SS
    /// defenders only after this method has run.
    /// </summary>
    public void UpdateDefenderNumbers( ) {
        CalculateTotalDefenderNumbers( defendingCardsList, isFullAssault, isCommitArmor, true, out defenseArtillery, out defenseInfantry, out defenseArmor );
        defenderInfantryLabel.text = defenseInfantry.ToString();
        defenderArmorLabel.text = defenseArmor.ToString();
        defenderArtilleryLabel.text = defenseArtillery.ToString();
        if( defendingCardsList.Count == 0 ) {
            rightUnitCountBackground.enabled = false;
            rightUnitCountLabel.text = string.Empty;
        } else {
            rightUnitCountBackground.enabled = true;
            rightUnitCountLabel.text = defendingCardsList.Count.ToString();
        }
        List<object> foundSS = defendingCardsList.FindAll(Nuts_GridPosition.FindSS);
        containsSSDefendingUnit = foundSS != null && foundSS.Count > 0;
    }

    /// <summary>
    /// A famous-general attack is acceptable from a single grid. It is also acceptable from up to
    /// three grids once a selected card carries a famous general.
    /// </summary>
    private bool meetsCoordinatedFamousGeneralConditions() {
        if( requiresFamousGeneral ) {
            List<Nuts_GridPosition> locatedAttackingGrids = new List<Nuts_GridPosition>();
            
            foreach (Card card in currentAttackers) {
                Nuts_GridPosition cardGrid = card.GetNutsGrid();
                if( cardGrid != null && !locatedAttackingGrids.Contains( cardGrid ) ) {
                    locatedAttackingGrids.Add( cardGrid );
                }
            }
            if( locatedAttackingGrids.Count <= 1 ) {
                return true;
            } else if( famousGeneralInPlay == true && locatedAttackingGrids.Count <= 3) {
                return true;
            }
            return false;
        } else {
            return true;
        }
    }
    /// <summary>
    /// The mechanized requirement is met only by attackers from exactly two grids, with at least
    /// one mechanized card from each. One grid or three grids fail.
    /// </summary>
    private bool meetsCoordinatedMechConditions(){
        if( requiresMechFromCoordinatedLocations ) {
            Dictionary<Nuts_GridPosition, List<object> > locatedUnits = new Dictionary<Nuts_GridPosition, List<object>>();
		    foreach (Card card in currentAttackers) {
				Nuts_GridPosition cardGrid = card.GetNutsGrid();
                if( cardGrid != null ) {
                    if( locatedUnits.ContainsKey( cardGrid ) ) {
                        List<object> cardList = locatedUnits[ cardGrid ];
                        cardList.Add( card );
                        locatedUnits[ cardGrid ] = cardList;
                    } else {
                        locatedUnits.Add( cardGrid, new List<object>() { card } );
                    }
                }
		    }
            if( locatedUnits.Count == 2 ) {
                foreach (KeyValuePair<Nuts_GridPosition, List<object>> item in locatedUnits) {
                    List<object> foundMechanized = item.Value.FindAll(Nuts_GridPosition.FindMechanized);
                    if( foundMechanized == null || foundMechanized.Count == 0 ) {
                        return false;
                    }
                }
                return true;
            }
            return false;
        } else {
            return true;
        }
    }

    // WARNING! Duplicated code below! IF YOU UPDATE ONE .. UPDATE BOTH!!! (KIND OF LAME)
    public void AddAttacker( Card card ) {
	    // check for terrain influence      
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }

        // Picking a famous general unlocks cards from other grids, so the side list is rebuilt at
        // once, keeping selections. The steps after the add run in a fixed order: terrain
        // conditions come first because the absorb count, the summary and the totals read them.
        if( card.FamousGeneralAttached(true) && playerIsAttacker ) {
            famousGeneralInPlay = true;
            ListAttackingCards(false);
        }

        // The division tally follows currentAttackers. RemoveSetupAttacker decrements it.
        currentAttackers.Add( card as object );
        if( divisions.ContainsKey( card.data.division ) ) {
            int count = divisions[ card.data.division ];
            divisions[ card.data.division ] = count + 1;
        } else {
            divisions.Add( card.data.division, 1 );
        }
		terrainModifier.CheckForConditions( currentAttackers, defendingCardsList, isAttackAllied, defendingNutsGrid );
        defenderHitAbsorbManager.UpdateAbsorbedHits( 0, GetTotalAbsorbCount(), PopulatedTerritory() );
        UpdateCombatSummary();
        UpdateAttackNumbers();
        UpdateDivisionNumbers( );
        if( (requiresFamousGeneral || requiresMechFromCoordinatedLocations ) ) {
            UpdateCoordinatedUnitImages();
            UpdateCoordinatedAllowanceIndicators();
        } else {
            UpdateSmallUnitImages();
            UpdateAllowanceIndicators();            
        }
        UpdateImages();
        // COMMIT is enabled here once there is something to attack with and the coordinated rules
        // hold. This method never hides it; RemoveSetupAttacker does.
        if( currentAttackers.Count > 0 || airstrikeCount > 0 ) {
            if( meetsCoordinatedMechConditions() && meetsCoordinatedFamousGeneralConditions() ) {
                commitButton.gameObject.SetActive( true );
                commitButtonLabel.color = Color.white;
            }
        }
        UpdateBlitzPossible();
        // Recomputed after every change for non-allied attacks. On completion it marks the
        // defenders as attacked by an SS unit.
        SS_Attacked = false;
        if( isAttackAllied == false ) {
            foreach (Card card2 in currentAttackers) {
                if( card2.data.isSS ) {
                    SS_Attacked = true;
                }
            }
        }
    }
    // WARNING! Duplicated code below!
    public void AddAttackers( List<object> cards ) {
        // check for terrain influence      
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }

        // Bulk form of AddAttacker. The list passed in becomes currentAttackers itself, and
        // divisions is incremented from its current contents rather than rebuilt. It sets the
        // famous-general flag whichever side the player is on, and it also recomputes the defender
        // totals.
        currentAttackers = cards;
        foreach (Card card in cards) {
            if( divisions.ContainsKey( card.data.division ) ) {
                int count = divisions[ card.data.division ];
                divisions[ card.data.division ] = count + 1;
            } else {
                divisions.Add( card.data.division, 1 );
            }
            if( card.FamousGeneralAttached(true) ) {
                famousGeneralInPlay = true;
            }
        }
        if( famousGeneralInPlay && playerIsAttacker ) {
            ListAttackingCards(false);
        }
		terrainModifier.CheckForConditions( currentAttackers, defendingCardsList, isAttackAllied, defendingNutsGrid );
        defenderHitAbsorbManager.UpdateAbsorbedHits( 0, GetTotalAbsorbCount(), PopulatedTerritory() );
        UpdateCombatSummary();
        UpdateDefenderNumbers();
        UpdateAttackNumbers();
        UpdateDivisionNumbers( );

        if( (requiresFamousGeneral || requiresMechFromCoordinatedLocations ) ) {
            UpdateCoordinatedUnitImages();
            UpdateCoordinatedAllowanceIndicators();
        } else {
            UpdateSmallUnitImages();
            UpdateAllowanceIndicators();            
        }
        UpdateImages();

        if( meetsCoordinatedMechConditions() && meetsCoordinatedFamousGeneralConditions() ) {
            commitButton.gameObject.SetActive( true );
        }
        // The COMMIT label turns white here even when the button stays hidden because the
        // coordinated rules are not met.
        commitButtonLabel.color = Color.white;
        UpdateBlitzPossible();
        SS_Attacked = false;
        if( isAttackAllied == false ) {
            foreach (Card card2 in currentAttackers) {
                if( card2.data.isSS ) {
                    SS_Attacked = true;
                }
            }
        }
    }

    /// <summary>
    /// Reruns the terrain conditions for the current lists, then refreshes the summary and both
    /// sides' totals. UpdateAttackState calls it after hits change the lists.
    /// </summary>
    public void UpdateStats() {
        // check for terrain influence      
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }
        terrainModifier.CheckForConditions( currentAttackers, defendingCardsList, isAttackAllied, defendingNutsGrid );
        UpdateCombatSummary();
        UpdateAttackNumbers();
        UpdateDefenderNumbers();        
    }

    /// <summary>
    /// Number of absorb rules active for the defender, from 0 to 3: the first, third and fifth hit
    /// can each be absorbed.
    /// </summary>
    private int GetTotalAbsorbCount() {
         // check for terrain influence      
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }
        
        int count = 0;
        if( terrainModifier.defenderAbsorbsFifthHit ) {
            count++;
        }
        if( terrainModifier.defenderAbsorbsThirdHit ) {
            count++;
        }
        if( terrainModifier.defenderAbsorbsFirstHit ) {
            count++;
        }
        return count;
    }

    /// <summary>
    /// True for city, town or village absorb terrain. The value is passed to the absorb display.
    /// </summary>
    private bool PopulatedTerritory() {
        switch( terrainModifier.defenderAbsorbTerritory ) {
        case TerrainModifier.TerritoryType.CITY:
        case TerrainModifier.TerritoryType.TOWN:
        case TerrainModifier.TerritoryType.VILLAGE:
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reverses AddAttacker. If the removed card had a famous general, the flag stays set only
    /// while another selected card still has one. When the flag drops, the side list is rebuilt
    /// without the other grids' cards.
    /// </summary>
    public void RemoveSetupAttacker( Card card ) {
        // check for terrain influence      
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }

        currentAttackers.Remove( card as object );

        if( card.FamousGeneralAttached(true) ) {
            famousGeneralInPlay = false;
            foreach (Card item in currentAttackers) {
                if( item.FamousGeneralAttached(true) ) {
                    famousGeneralInPlay = true;
                    break;
                }
            }
            if( famousGeneralInPlay == false && playerIsAttacker ) {
                ListAttackingCards(false);
            }
        }
        // A division that drops to zero is removed, so divisions.Count keeps counting distinct
        // divisions.
        if( divisions.ContainsKey( card.data.division ) ) {
            if( divisions[ card.data.division ] > 1 ) {
                int count = divisions[ card.data.division ];
                divisions[ card.data.division ] = count - 1;
            } else {
                divisions.Remove( card.data.division );
            }
        }

	    terrainModifier.CheckForConditions( currentAttackers, defendingCardsList, isAttackAllied, defendingNutsGrid );
        defenderHitAbsorbManager.UpdateAbsorbedHits( 0, GetTotalAbsorbCount(), PopulatedTerritory() );
        UpdateCombatSummary();
        UpdateAttackNumbers();
        UpdateDivisionNumbers( );
        if( (requiresFamousGeneral || requiresMechFromCoordinatedLocations ) ) {
            UpdateCoordinatedUnitImages();
            UpdateCoordinatedAllowanceIndicators();
        } else {
            UpdateSmallUnitImages();
            UpdateAllowanceIndicators();            
        }
        UpdateImages();
        // COMMIT is hidden when nothing is left to attack with. During setup, it is also hidden
        // when the coordinated rules stop being met.
        if( (currentAttackers.Count == 0 && airstrikeCount == 0) || 
            ( (currentType == Type.Setup) && (meetsCoordinatedMechConditions() == false || meetsCoordinatedFamousGeneralConditions() == false ))) {
            commitButton.gameObject.SetActive( false ); 
            commitButtonLabel.color = Color.gray;
            commitButtonLabel.text = "COMMIT";
        }
        UpdateBlitzPossible();
        SS_Attacked = false;
        if( isAttackAllied == false ) {
            foreach( Card card2 in currentAttackers ) {
                if( card2.data.isSS ) {
                    SS_Attacked = true;
                }
            }
        }
    }

    /// <summary>
    /// Coordinated-mode legality. Only attackers from the card's own grid count towards the unit
    /// and division limits. The other grids already in use, plus the card's own grid, must not
    /// exceed allowedOtherGrids. For example, with allowedOtherGrids 2 and attackers already from
    /// two other grids, 2 + 1 &gt; 2 rejects the card.
    /// </summary>
    private bool GridCanPlay(Card card, int allowedOtherGrids) {
        List<object> tempCurrentAttackers = new List<object>();
        Dictionary<int, int> tempDivisions = new Dictionary<int, int>(); 
        tempCurrentAttackers.Add( card );
        Nuts_GridPosition currentGridPosition = card.GetNutsGrid();
        List<Nuts_GridPosition> extraGrids = new List<Nuts_GridPosition>();
        foreach (object potentialCard in currentAttackers) {
            Card cardOnGrid = potentialCard as Card;
            if( cardOnGrid != null ) {
                Nuts_GridPosition cardOnGridPosition = cardOnGrid.GetNutsGrid();
                if( currentGridPosition == cardOnGridPosition ) {
                    tempCurrentAttackers.Add( potentialCard );
                    if( tempDivisions.ContainsKey( cardOnGrid.data.division ) ) {
                        tempDivisions[ cardOnGrid.data.division ] = tempDivisions[ cardOnGrid.data.division ]  + 1;
                    } else {
                        tempDivisions.Add( cardOnGrid.data.division, 1 );
                    }                
                } else {
                    if( extraGrids.Contains( cardOnGridPosition ) == false ) {
                        extraGrids.Add( cardOnGridPosition );
                    }
                }
            }
        }
        if( extraGrids.Count + 1 > allowedOtherGrids ) {
            return false;
        }

        if( tempDivisions.ContainsKey( card.data.division ) ) {
            int temp = tempDivisions[ card.data.division ];
            tempDivisions[ card.data.division ] = temp + 1;
        } else {
            tempDivisions.Add( card.data.division, 1 );
        }
        bool hasSixHQ = tempDivisions.ContainsKey( 0 );
        // Once the card is counted, up to maxAttackers cards pass. Above that, exactly two
        // divisions pass if division 0 holds at most one card. So six cards split 3 and 3 between
        // divisions 3 and 7 pass, but six cards as {0: 2, 3: 4} do not.
        if( tempCurrentAttackers.Count <= maxAttackers ) {
            return true;
        }

        if( tempDivisions.Count == 2 ) {
            if( hasSixHQ == false || ( hasSixHQ == true && tempDivisions[ 0 ] == 1 ) ) {
                // we can place here!
                return true;
            }
        }

        // Extra room for a non-allied card on the first turn when any artillery is among them. It
        // allows up to five cards, or three divisions with one division-0 card, or two divisions
        // with at most two division-0 cards. This admits {0: 2, 3: 4}.
        if( card.isAllied == false && gamePhaseManager.isFirstTurn && ( tempCurrentAttackers.Find( Nuts_GridPosition.FindArtillery ) != null ) ) {
            if( tempCurrentAttackers.Count <= 5 ) {
                return true;
            } else if( tempDivisions.Count == 3 && hasSixHQ && tempDivisions[ 0 ] == 1 ) {
                return true;
            } else if( tempDivisions.Count == 2 && hasSixHQ && tempDivisions[ 0 ] <= 2 ) {
                return true;
            } else {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Decides whether a card may join the attack; it must be in validAttackers. A coordinated
    /// mechanized attack allows at most two grids and a famous-general attack at most three, both
    /// through GridCanPlay. Otherwise the same limits apply to the whole selection, using copies of
    /// currentAttackers and divisions, so the check changes nothing.
    /// </summary>
    public bool CanPlay(Card card) {
        if( requiresMechFromCoordinatedLocations ) {
            if( validAttackers.Contains( card ) ) {
                return GridCanPlay( card, 2 );
            } else {
                return false;
            }
        } else if( requiresFamousGeneral ) {
            if( validAttackers.Contains( card ) ) {
                return GridCanPlay( card, 3 );
            } else {
                return false;
            }
        } else {
            if( validAttackers.Contains( card ) ) {
                List<object> tempCurrentAttackers = new List<object>(currentAttackers);
                tempCurrentAttackers.Add( card );
                Dictionary<int, int> tempDivisions = new Dictionary<int, int>( divisions );
                if( tempDivisions.ContainsKey( card.data.division ) ) {
                    int temp = tempDivisions[ card.data.division ];
                    tempDivisions[ card.data.division ] = temp + 1;
                } else {
                    tempDivisions.Add( card.data.division, 1 );
                }
                bool hasSixHQ = tempDivisions.ContainsKey( 0 );
                if( tempCurrentAttackers.Count <= maxAttackers ) {
                    return true;
                }

                if( tempDivisions.Count == 2 ) {
                    if( hasSixHQ == false || ( hasSixHQ == true && tempDivisions[ 0 ] == 1 ) ) {
                        // we can place here!
                        return true;
                    }
                }

                if( card.isAllied == false && gamePhaseManager.isFirstTurn && ( tempCurrentAttackers.Find( Nuts_GridPosition.FindArtillery ) != null ) ) {
                    if( tempCurrentAttackers.Count <= 5 ) {
                        return true;
                    } else if( tempDivisions.Count == 3 && hasSixHQ && tempDivisions[ 0 ] == 1 ) {
                        return true;
                    } else if( tempDivisions.Count == 2 && hasSixHQ && tempDivisions[ 0 ] <= 2 ) {
                        return true;
                    } else {
                        return false;
                    }
                }
                return false;
            } else {
                return false;
            }
        }
    }

    /// <summary>
    /// Rolls attackRollCount six-sided dice; a die above hitThreshold hits, so a threshold of 4
    /// hits on 5 or 6. Shot and hit effects are scheduled as coroutines at growing random delays of
    /// 0.1 to 1 second, times the speed multiplier. currentTrigger returns the last delay so the
    /// caller knows when the animation ends. The returned hits exclude terrain-absorbed ones.
    /// </summary>
    private void DoRoll(int attackRollCount, int hitThreshold, bool isDefender, UIWidget shotWidgetContainer, UIWidget defenderHitContainer, UILabel hitLabel, AudioClip shotClip, out int hits, out float currentTrigger) {        
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }
        hits = 0;
        int terrainAbsorbedInRound = 0;
        // Blitz sixes are counted fresh each armor round; the attacker's roll (isDefender true is
        // the side firing at the defender) resets the tally before rolling.
        if( isDefender && currentType == Type.Armor ) {
            rollsOfSix = 0;
        }
        float animationMinDelay = 0.1f;
        float animationMaxDelay = 1.0f;

        currentTrigger = Random.Range( animationMinDelay, animationMaxDelay ) * AnimationSpeed.animMultiplier;
        for (int index = 0; index < attackRollCount; index++) {
            StartCoroutine( PlayShotEffectAfterDelay( currentTrigger, combatShotSmokePrefab, combatShotFirePrefab, shotWidgetContainer, isDefender == false, shotClip ) );

            // rand range actually includes +1 ... so 1 - 7 means 1 through 6
            int value = Random.Range(1, 7);
            // A six in the attacker's armor roll counts as a blitz move only while a blitz is
            // possible and fewer sixes than mechanized attackers have been counted. The count
            // updates when that shot plays.
            if( value == 6 && isDefender && currentType == Type.Armor && rollsOfSix < attackerMechCount ) {
                if( blitzPossible ) {
                    rollsOfSix++;
                    StartCoroutine( UpdateBlitzCountAfterDelay( currentTrigger, rollsOfSix ) );
                }
            }
            if( value > hitThreshold ) {
                hits++;
                bool shouldAbsorb = false;
                // Only hits on the defender advance totalHitCount and can be absorbed. Because the
                // count runs across rounds, absorbing the first and third hits works like this:
                // two artillery hits then two armor hits absorb hits 1 and 3, leaving 2 that
                // count.
                if( isDefender ) {
                    totalHitCount++;
		            if( terrainModifier.defenderAbsorbsFifthHit && totalHitCount == 5 ) {
		                shouldAbsorb = true;
		            } else if( terrainModifier.defenderAbsorbsThirdHit && totalHitCount == 3 ) {
		                shouldAbsorb = true;
		            } else if( terrainModifier.defenderAbsorbsFirstHit && totalHitCount == 1 ) {
		                shouldAbsorb = true;
		            }
	            }
                if( shouldAbsorb ) {
                    terrainAbsorbedInRound++;
                    terrainAbsorbed++;
                    StartCoroutine(PlayHitEffectAfterDelay(currentTrigger, combatHitPrefab, combatFlashPrefab, defenderHitContainer.gameObject, hitLabel, hits, terrainAbsorbedInRound, terrainAbsorbed, isDefender ));
		        } else {
		            StartCoroutine(PlayHitEffectAfterDelay(currentTrigger, combatHitPrefab, combatFlashPrefab, defenderHitContainer.gameObject, hitLabel, hits, terrainAbsorbedInRound, terrainAbsorbed, isDefender ));
		        }
            } 
            currentTrigger += Random.Range( animationMinDelay, animationMaxDelay ) * AnimationSpeed.animMultiplier;
        }
        // Absorbed hits still play their effect, but they are dropped from the result.
        hits = hits - terrainAbsorbedInRound;
        StartCoroutine(UpdateFinalHitsAfterDelay(currentTrigger, hitLabel, hits, terrainAbsorbed, isDefender ));
    }

    private IEnumerator UpdateBlitzCountAfterDelay( float seconds, int blitzCount ) {
        yield return new WaitForSeconds(seconds);
        UpdateBlitzCount( blitzCount );
    }

    /// <summary>
    /// Shows the remaining blitz moves only while a blitz is possible and at least one move is
    /// left.
    /// </summary>
    private void UpdateBlitzCount( int blitzCount ) {
        if( blitzPossible && blitzCount > 0 ) {
            blitzCountLabel.text = blitzCount + " blitz moves avaliable";
        } else {
            blitzCountLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// Zero or negative counts clear the label. Exactly one hit uses the singular.
    /// </summary>
    private void DisplayHits( UILabel label, int hits ) {
        if( hits <= 0 ) {
            label.text = string.Empty;
        } else if( hits == 1 ) {
            label.text = "1 HIT";
        } else if( hits > 0 ) {
            label.text = hits + " HITS";
        }
    }

    /// <summary>
    /// Advances the combat one step on each COMMIT press, and on presses of the hit panel's
    /// continue control. Totals are refreshed first, coordinated attack mode ends, cancel is
    /// withdrawn and the hit screen is disabled. Unless hits are waiting to be assigned, a combat
    /// with no attackers and no airstrikes, or with no defenders left, skips straight to Complete.
    /// </summary>
    public void CommitToBattle() {
        combatSummaryPanel.CloseCombatSummary();
        UpdateAttackState();
        gamePhaseManager.coordinatedAttackMode = false;
        cancelLabel.SetActive( false );
        hitAssignScreen.isEnabled = false;
        tapPromptLabel.gameObject.SetActive( false );

        if( playerIsAttacker ) {
            ListSelectedCards();
        }

        if( nextType != Type.ArtilleryHit && nextType != Type.InfantryHit && nextType != Type.ArmorHit ) {
            if( (currentAttackers == null || currentAttackers.Count == 0) && airstrikeCount == 0 || (defendingCardsList == null || defendingCardsList.Count == 0) ) {
                nextType = Type.Complete;
            }
        }

        switch( nextType ) {
        case Type.Artillery:
            // The first press of a coordinated attack only moves from unit selection to the attack
            // type choice, then returns. The next press finds that panel active and goes on.
            if( ( requiresFamousGeneral || requiresMechFromCoordinatedLocations ) && (coordinatedCombatSetupType.activeSelf == false )) {
                ProgressToCoordinatedAttackType();
                return;
            } else {
                // The attack is reported and the AI's attack events are checked once. They are not
                // repeated when returning from an event interrupt.
                if( inEventInterruptPanel == false ) {
                    gamePhaseManager.GridWasAttacked( defendingNutsGrid, currentAttackers );
                    AI ai = FindObjectOfType< AI >();
                    ai.CheckForAttackBasedEvents();
                }

                List<object> tempList = deckManager.playerHand().FindAll(Nuts_GridPosition.FindEvents);
                List<Card> interruptEvents = new List<Card>();
                bool showInterrupt = false;
                if( tempList != null && tempList.Count > 0 ) {
                    foreach (Card card in tempList) {
                        // An event interrupts in these cases: Fog Lifts Suddenly! for a non-allied
                        // attack into fog, any allowed event with an attack condition, or an
                        // allowed airstrike event. The other hand events are disallowed while the
                        // interrupt is open.
                        if(( card.eventData.name == "Fog Lifts Suddenly!" && isAttackAllied == false && weatherManager.FogAtLocation(defendingNutsGrid) ) || ( card.allowed && card.containsAttackCondition ) || ( card.allowed && ( card.eventData.name == "U.S. Airstrikes" || card.eventData.name == "Luftwaffe Airstrike!" ))) {
                            interruptEvents.Add( card );
                            showInterrupt = true;
                        }
                    }
                }
                // The interrupt opens once: its flag makes the next press close it and roll the
                // artillery round.
                if( inEventInterruptPanel == false && showInterrupt ) {
                    EventInterrupt();
                    CardListManager cardListManager = FindObjectOfType<CardListManager>();
                    cardListManager.ShowEventHand();
                    foreach (Card card in tempList) {
                        if( interruptEvents.Contains( card) ) {
                            card.TempAllowEvent( true );
                        } else {
                            card.TempDisallowEvent();
                        }
                    }
                    coordinatedCombatSetupUnits.SetActive( false );
                    coordinatedCombatSetupType.SetActive( false );
                    setupObject.SetActive( false );
                    midCombatObject.SetActive( true );
                    attackTypeLabel.text = "Event Interrupt";
                } else {
                    EndEventInterrupt();
                    UpdateTurnHighlights( false, true, false );
                    attackTypeLabel.text = "Artillery Round";
                    ArtilleryCommit( );
                }
            }
            break;
        // Reached only from a full assault, because both artillery completion and ShowHitPanel set
        // Armor only then.
        case Type.Armor:
            UpdateTurnHighlights( true, false, false );
            attackTypeLabel.text = "Armor Round";
            ArmorCommit( );
            break;
        case Type.Infantry:
            // Before the infantry round, the fortified flag and both totals are refreshed. A blitz
            // may have removed Fortified Position, and hits have changed both lists.
            CheckIfFortifiedPositionInDefendingGrid();
            UpdateAttackNumbers();
            UpdateDefenderNumbers();
            List<object> tempListInfantry = deckManager.playerHand().FindAll(Nuts_GridPosition.FindEvents);
            bool showBlitzInterrupt = false;
            if( tempListInfantry != null && tempListInfantry.Count > 0 ) {
                foreach (Card card in tempListInfantry) {
                    if( card.allowed && card.containsBlitzCondition ) {
                        card.TempAllowEvent( false );
                        showBlitzInterrupt = true;
                    } else {
                        card.TempDisallowEvent();
                    }
                }
            }

            // After a blitz, the AI gets its mass-surrender check. If the player holds an allowed
            // blitz event, the round pauses for it first, and the next press runs the infantry
            // round.
            if( blitzBeenUsed) {
                AI ai = FindObjectOfType< AI >();                
                ai.CheckForAndPossiblyPlayMassSurrender(defendingCardsList);
            }

            if( blitzBeenUsed && inBlitzEventInterruptPanel == false && showBlitzInterrupt ) {
                BlitzEventInterrupt();
                attackTypeLabel.text = "Blitz Event Interrupt";
                commitButtonLabel.text = "Onto Infantry Round";
                commitButtonLabel.color = Color.white;
                commitButton.gameObject.SetActive( true );
            } else {
                EndBlitzEventInterrupt();
                UpdateTurnHighlights( false, false, true );
                attackTypeLabel.text = "Infantry Round";
                InfantryCommit( );
            }
            break;
        case Type.ArtilleryHit:
            UpdateTurnHighlights( false, true, false );
            ShowHitPanel();
            break;
        case Type.ArmorHit:
            UpdateTurnHighlights( true, false, false );
            ShowHitPanel();
            break;
        case Type.InfantryHit:
            UpdateTurnHighlights( false, false, true );
            ShowHitPanel();
            break;
        // Cleanup runs in this order: close any interrupt, record grid and per-card attack state,
        // remove cohesion bonuses and list labels, and mark SS attacks. Then the friendly-fire
        // event card is destroyed, the board and weather are refreshed, and advancing into an
        // emptied grid is offered. Last come hiding the panels, firing the callbacks and clearing
        // state.
        case Type.Complete:
            if( inEventInterruptPanel ) {
                EndEventInterrupt();
            }
            if( inBlitzEventInterruptPanel ) {
                EndBlitzEventInterrupt();
            }
            // Records the attacking grid against the defender only for a single-grid attack of
            // five or more units.
            if( attackingGridMoreThanFiveUnits && attackingNutsGrids != null && attackingNutsGrids.Count == 1) {
                defendingNutsGrid.gridsAttackedFromThisTurn.Add( attackingNutsGrids[0] );
            }
            UpdateTurnHighlights( false, false, false );
            if( gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT || gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT ) {
                defendingNutsGrid.attemptedAttackIntoOccupiedThisTurn = true;
            }
            foreach (Card card in currentAttackers) {
                card.attackedThisTurn = true;
            }
            foreach (Card card in defendingNutsGrid.populationCohesionChoices) {
                card.DestroyAttachedEvent(extraCohesion, true);
                card.RemoveEventIndicator( "TCB" );
            }
            if( validAttackers != null ) {
                foreach (Card card in validAttackers) {
                    card.locationLabel.text = string.Empty;
                    card.Unselect(); 
                }
            }
            if( SS_Attacked ) {
                foreach (Card card2 in defendingCardsList) {
                    card2.attackedBySSUnitLastTurn = true;
                }
            }
            // The friendly-fire event card is destroyed only when both the chosen card and the
            // event card are set. Both references are then cleared.
            if( friendlyFireSelectedCard != null && friendlyFireEventCard != null ) {
                friendlyFireSelectedCard.RemoveEventIndicator( friendlyFireEventCard.eventData.id );
                friendlyFireEventCard.gameObject.SetActive( false );
                Destroy( friendlyFireEventCard.gameObject );
                friendlyFireSelectedCard = null;
                friendlyFireEventCard = null;
            }
            GameGridManager gameGridManager = FindObjectOfType<GameGridManager>();
            gameGridManager.ResetAttackHighlights();
            gameGridManager.UpdateHasEnemies();
            weatherManager.EnableEffects();
            if( attackingNutsGrids != null && attackingNutsGrids.Count == 1) {
                attackingNutsGrids[ 0 ].OnPress( true );
            } else {
                CardListManager cardListManager = FindObjectOfType<CardListManager>();
                cardListManager.ShowEventHand();
            }

            // Reported as attackerWon. It is true only when the defenders are gone and the player
            // attacked; the advance offer below also runs for the AI.
            bool askToAdvance = false;
            if( defendingCardsList == null || defendingCardsList.Count == 0 ) {
                if( playerIsAttacker ) {
                    askToAdvance = true;
                }
                // ask to advance units?
                if( defendingNutsGrid != null ) {
                    // Candidates are every unit of the attacking side in the attacking grids, not
                    // just the units that fought. Without a grid list, the fighters themselves are
                    // used. Units blocked from entering the defending grid are dropped, walking
                    // the list from its end.
                    List<object> unitsThatCouldAdvance = new List<object>();
                    if( attackingNutsGrids != null ) {
                        if( isAttackAllied ) {
                            foreach( Nuts_GridPosition grid in attackingNutsGrids ) {
                                unitsThatCouldAdvance.AddRange( grid.FindAll( Nuts_GridPosition.FindAllied ) );
                            }
                        } else {
                            foreach( Nuts_GridPosition grid in attackingNutsGrids ) {
                                unitsThatCouldAdvance.AddRange( grid.FindAll( Nuts_GridPosition.FindAxis ) );
                            }
                        }
                        unitsThatCouldAdvance = unitsThatCouldAdvance.FindAll( Nuts_GridPosition.FindUnits );
                    } else {
                        unitsThatCouldAdvance = new List<object>( currentAttackers );
                    }
                    if( unitsThatCouldAdvance != null && unitsThatCouldAdvance.Count > 0  ) {
                        for (int index = unitsThatCouldAdvance.Count - 1; index >= 0; index--) {
                            Card foundCard = unitsThatCouldAdvance[ index ] as Card;
                            if( defendingNutsGrid.IsBlocked( foundCard ) ) {
                                unitsThatCouldAdvance.Remove( foundCard as object );
                            }
                        }
                        if( unitsThatCouldAdvance.Count > 0 ) {
                            if( playerIsAttacker ) {
                                // The player may pick up to 5 units to advance; the AI picks its
                                // own. Both choices go through AdvanceAfterCombatCardsSelection.
                                gamePhaseManager.eventSelection.Setup( unitsThatCouldAdvance, "Advance after combat", "Choose units to advance to " + defendingNutsGrid.gameObject.name, 5, true, false );
                                gamePhaseManager.eventSelection.cardsSelected = AdvanceAfterCombatCardsSelection;
                            } else {
                                AI ai = FindObjectOfType< AI >();
                                List<Card> advanceCards = ai.SelectAdvanceCards( unitsThatCouldAdvance, defendingNutsGrid );
                                AdvanceAfterCombatCardsSelection( advanceCards );
                            }
                        }
                    }
                }
            }

            coordinatedCombatSetupUnits.SetActive( false );
            coordinatedCombatSetupType.SetActive( false );
            combatSetup.SetActive( false );

            if( attackIntoOccupiedSpaceResult != null ) {
                attackIntoOccupiedSpaceResult( true, askToAdvance, (currentAttackers != null && currentAttackers.Count > 0) );
                attackIntoOccupiedSpaceResult = null;
            }
            if( attackCompleted != null ) {
                attackCompleted();
                attackCompleted = null;
            }
            // Reset runs last because the callbacks above read currentAttackers. Afterwards, the
            // lists handed in by other objects are empty.
            currentType = Type.Complete;
            Reset();
            break;
        }
    }

    /// <summary>
    /// Moves each chosen card into the defending grid and gives them all one shared modifier that
    /// stops them moving and attacking. The modifier is named for the side whose phase it is. A
    /// null or empty selection does nothing.
    /// </summary>
    private void AdvanceAfterCombatCardsSelection( List<Card> advanceCards ) {
        if( advanceCards == null || advanceCards.Count == 0 ) {
            return;
        }
        GameGridManager gameGridManager = FindObjectOfType<GameGridManager>();
        foreach (Card advancCard in advanceCards) {
            gameGridManager.PlaceCard( advancCard, defendingNutsGrid );
        }
        bool american = ( gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT || gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_COMBAT );
        bool german = ( gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT || gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_COMBAT );
        Stat_Modifier modifierForUnit = new Stat_Modifier();
        modifierForUnit.MOD_CANT_MOVE = true;
        modifierForUnit.MOD_CANT_ATTACK = true;
        if( german ) {
            modifierForUnit.name = "GermanAdvanceIntoOccupied";
        } else if( american ) {
            modifierForUnit.name = "AmericanAdvanceIntoOccupied";
        }
        foreach (Card advancCard in advanceCards) {
            advancCard.AddCardModifier( modifierForUnit );
        }
        gameGridManager.ResetAttackHighlights();
        gameGridManager.UpdateHasEnemies();
    }

    /// <summary>
    /// Leaves setup without fighting. It removes the cohesion bonus and the list labels, hides the
    /// panels, reports no attack through the result callback, fires attackCompleted and clears the
    /// lists. Unlike completion, nothing is marked as attacked.
    /// </summary>
    public void CancelCombat() {
        tapPromptLabel.gameObject.SetActive( false );
        combatSummaryPanel.CloseCombatSummary();
        weatherManager.EnableEffects();
        foreach (Card card in defendingNutsGrid.populationCohesionChoices) {
            card.DestroyAttachedEvent(extraCohesion, true);
            card.RemoveEventIndicator( "TCB" );
        }
        UpdateTurnHighlights( false, false, false );
        if( validAttackers != null ) {
            foreach (Card card in validAttackers) {
                card.locationLabel.text = string.Empty;
                card.Unselect(); 
            }
        }
        GameGridManager gameGridManager = FindObjectOfType<GameGridManager>();
        gameGridManager.ResetAttackHighlights();
        coordinatedCombatSetupUnits.SetActive( false );
        coordinatedCombatSetupType.SetActive( false );
        combatSetup.SetActive( false );
        if( attackIntoOccupiedSpaceResult != null ) {
            attackIntoOccupiedSpaceResult( false, false, false );
            attackIntoOccupiedSpaceResult = null;
        }
        if( attackCompleted != null ) {
            attackCompleted();
            attackCompleted = null;
        }
        if( attackingNutsGrids != null && attackingNutsGrids.Count == 1) {
            attackingNutsGrids[ 0 ].OnPress( true );
        } else {
            CardListManager cardListManager = FindObjectOfType<CardListManager>();
            cardListManager.ShowEventHand();
        }
        currentType = Type.Complete;
        Reset();
    }

    /// <summary>
    /// Forces the end when one side has nothing left: both stages become Complete, so the next
    /// press cleans up. Otherwise nothing changes.
    /// </summary>
    public void SetAsComplete() {
        if( defendingCardsList == null || defendingCardsList.Count == 0 || (( currentAttackers == null || currentAttackers.Count == 0) && airstrikeCount == 0 ) ) {
            nextType = Type.Complete;
            currentType = Type.Complete;
            hitContinueButtonLabel.text = "Continue";
        }
    }

    /// <summary>
    /// Runs when COMMIT is pressed with hits pending. In a full assault with both sides present, it
    /// moves currentType to the hit stage and points nextType at the next round, or at Complete
    /// after infantry. A bombard, or a side with nothing left, ends after these hits.
    /// </summary>
    private void ShowHitPanel( ) {
        combatSummaryPanel.CloseCombatSummary();
        commitButton.gameObject.SetActive( false );
        attackerHitsLabel.text = string.Empty;
        defenderHitsLabel.text = string.Empty;
        hitAssignScreen.isEnabled = true;
        if( isFullAssault ) {
            if( (currentAttackers.Count > 0 || airstrikeCount > 0 ) && defendingCardsList.Count > 0 ) {
                switch( nextType ) {
                case Type.ArtilleryHit:
                    currentType = nextType;
                    hitContinueButtonLabel.text = "Onto Armor Round";
                    this.nextType = Type.Armor;
                    break;
                case Type.ArmorHit:
                    currentType = nextType;
                    hitContinueButtonLabel.text = "Onto Infantry Round";
                    this.nextType = Type.Infantry;
                    break;
                case Type.InfantryHit:
                    currentType = nextType;
                    hitContinueButtonLabel.text = "Continue";
                    this.nextType = Type.Complete;
                    break;
                }
            } else {
                hitContinueButtonLabel.text = "Continue";
                nextType = Type.Complete;
                currentType = Type.ArtilleryHit;
            }
        } else {
            hitContinueButtonLabel.text = "Continue";
            nextType = Type.Complete;
            currentType = Type.ArtilleryHit;
        }
    }

    /// <summary>
    /// The label shows this roll's running hits less those absorbed so far, so it counts up as
    /// shots land. The defender's absorb display updates alongside.
    /// </summary>
    private IEnumerator PlayHitEffectAfterDelay( float seconds, GameObject hitPrefab, GameObject flashPrefab, GameObject defenderHitContainer, UILabel defenderHitsLabel, int hits, int absorbed, int totalAbsorbed, bool isDefender ) {
        yield return new WaitForSeconds(seconds);
        NGUITools.AddChild(defenderHitContainer, hitPrefab);
        NGUITools.AddChild(defenderHitContainer, flashPrefab);
        DisplayHits(defenderHitsLabel, hits - absorbed);
        if( isDefender ) {
            defenderHitAbsorbManager.UpdateAbsorbedHits( totalAbsorbed, GetTotalAbsorbCount(), PopulatedTerritory() );
        }
    }

    /// <summary>
    /// Runs when a roll's last shot has played. It shows the net hits, then checks the blitz
    /// button; at this point the AI may attempt a blitz.
    /// </summary>
    private IEnumerator UpdateFinalHitsAfterDelay( float seconds, UILabel defenderHitsLabel, int hits, int totalAbsorbed, bool isDefender ) {
        yield return new WaitForSeconds(seconds);
        DisplayHits(defenderHitsLabel, hits);
        if( isDefender ) {
            defenderHitAbsorbManager.UpdateAbsorbedHits( totalAbsorbed, GetTotalAbsorbCount(), PopulatedTerritory() );
        }
        DisplayBlitzButtonIfAllowed( true );
    }

    /// <summary>
    /// A blitz is offered only in the armor round, while a blitz is possible and sixes remain. The
    /// player gets the button. An AI attacker is asked through AttemptBlitz only on first display,
    /// so BlitzUsed's refresh does not ask again.
    /// </summary>
    private void DisplayBlitzButtonIfAllowed( bool firstDisplay = false ) {
        if( currentType == Type.Armor && blitzPossible && rollsOfSix > 0 ) {
            if( playerIsAttacker ) {
                blitzButton.SetActive( true );
            } else if( firstDisplay ) {
                AI ai = FindObjectOfType< AI >();
                List<object> mechCards = currentAttackers.FindAll( Nuts_GridPosition.FindMechanized );
                ai.AttemptBlitz( this, mechCards, rollsOfSix, validBlitzToLocations, validBlitzToSixth );
            }
        } else {
            blitzButton.SetActive( false );
        }
    }

    /// <summary>
    /// Effects are scaled to the container as width / 200, so a 300-wide widget gives 1.5. flip is
    /// set for shots fired from the defender's side.
    /// </summary>
    private IEnumerator PlayShotEffectAfterDelay( float seconds, GameObject smokePrefab, GameObject firePrefab, UIWidget parentWidget, bool flip, AudioClip shotClip ) {
       yield return new WaitForSeconds(seconds);
        if( GameSetupData.soundOn ) {
            NGUITools.PlaySound( shotClip );
        }
        GameObject fire = NGUITools.AddChild(parentWidget.gameObject, firePrefab);
        GameObject smoke = NGUITools.AddChild(parentWidget.gameObject, smokePrefab);
        float newScale = parentWidget.width / 200.0f;
        LiveParticleScaler fireScaler = fire.GetComponentInChildren<LiveParticleScaler>();
        fireScaler.SetScale( newScale, flip );
        LiveParticleScaler smokeScaler = smoke.GetComponentInChildren<LiveParticleScaler>();
        smokeScaler.SetScale( newScale, flip );
    }

    /// <summary>
    /// Skips the remaining animations: all coroutines stop, both hit labels are written from the
    /// stored results, and the matching round-completion coroutine runs with no delay. While a
    /// round animates, nextType still names that round, because only its completion coroutine
    /// changes it; the switch depends on this.
    /// </summary>
    public void CancelAnimations() {
        if( !combatAnimationComplete ) {
            StopAllCoroutines();
            combatAnimationComplete = true;
            StartCoroutine(UpdateFinalHitsAfterDelay(0.0f, defenderHitsLabel, hitsOnDefender, terrainAbsorbed, true ));
            StartCoroutine(UpdateFinalHitsAfterDelay(0.0f, attackerHitsLabel, hitsOnAttacker, 0, false));
            switch (nextType) {
            case Type.Armor:
                StartCoroutine(DisplayArmorComplete( 0.0f, hitsOnAttacker, hitsOnDefender ));
                StartCoroutine(UpdateBlitzCountAfterDelay( 0.0f, rollsOfSix));
                break;
            case Type.Artillery:
                StartCoroutine(DisplayArtilleryComplete( 0.0f, hitsOnAttacker, hitsOnDefender ));
                break;
            case Type.Infantry:
                StartCoroutine(DisplayInfantryComplete( 0.0f, hitsOnAttacker, hitsOnDefender ));
                break;
            }
        }
    }

    /// <summary>
    /// Rolls artillery for both sides together. The attacker fires at the defender's threshold, and
    /// the defender fires back only when attacker cards exist. Completion waits for the longer of
    /// the two animations.
    /// </summary>
    private void ArtilleryCommit(  ) {
        // check for terrain influence      
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }
                currentType = Type.Artillery;
        coordinatedCombatSetupUnits.SetActive( false );
        coordinatedCombatSetupType.SetActive( false );
        setupObject.SetActive( false );
        midCombatObject.SetActive( true );
        commitButton.gameObject.SetActive( false );
        blitzCountLabel.text = string.Empty;
        blitzButton.SetActive( false );
        attackerHitsLabel.text = string.Empty;
        defenderHitsLabel.text = string.Empty;
        hitsOnDefender = 0;
        float animTime = 0;
        DoRoll( attackArtillery, terrainModifier.defenderArtilleryHitThreshold, true, leftShotArtilleryWidgetContainer, rightSprite, defenderHitsLabel, artilleryShotSound, out hitsOnDefender, out animTime );
        hitsOnAttacker = 0;
        float animTimeLeft = 0;
        // An airstrike-only attack has no cards to hit, so no counter-roll is made.
        if( currentAttackers.Count > 0 ) {
            DoRoll( defenseArtillery, terrainModifier.attackerArtilleryHitThreshold, false, rightShotArtilleryWidgetContainer, leftSprite, attackerHitsLabel, artilleryShotSound, out hitsOnAttacker, out animTimeLeft );
        }

        combatAnimationComplete = false;
        if( animTime > animTimeLeft ) {
            StartCoroutine(DisplayArtilleryComplete( animTime, hitsOnAttacker, hitsOnDefender ));
        } else {
            StartCoroutine(DisplayArtilleryComplete( animTimeLeft, hitsOnAttacker, hitsOnDefender ));
        }
    }

    /// <summary>
    /// Runs after the animation. Hits on the AI's side are allocated by the AI at once, with 0
    /// marking artillery, and the totals are refreshed. If the player's side took no hits, or only
    /// airstrikes attack, COMMIT moves on: to armor in a full assault with both sides present,
    /// otherwise to Complete. If the player's side was hit, the hit screen opens for the player's
    /// own units.
    /// </summary>
    private IEnumerator DisplayArtilleryComplete( float seconds, int hitsOnAttacker, int hitsOnDefender ) {
        yield return new WaitForSeconds(seconds);
        combatAnimationComplete = true;
        if( ( hitsOnAttacker > 0 && playerIsAttacker == false ) || ( hitsOnDefender > 0 && playerIsAttacker == true ) ) {
            if( playerIsAttacker ) {
                defendingCardsList = ai.HitAllocationDecision( hitsOnDefender, 0, defendingCardsList );
            } else {
                currentAttackers = ai.HitAllocationDecision( hitsOnAttacker, 0, currentAttackers );
            }
            UpdateAttackState();
        }

        if( hitsOnAttacker == 0 && playerIsAttacker == true || ( playerIsAttacker == true && currentAttackers.Count == 0 && airstrikeCount > 0 ) || hitsOnDefender == 0 && playerIsAttacker == false) {
            if( isFullAssault && defendingCardsList.Count > 0 && ((currentAttackers.Count > 0 ) || airstrikeCount > 0 ) ) {
                commitButtonLabel.text = "Onto Armor Round";
                commitButton.gameObject.SetActive( true  ); 
                commitButtonLabel.color = Color.white;
                nextType = Type.Armor;
            } else {
                commitButtonLabel.text = "Continue";
                commitButton.gameObject.SetActive( true  ); 
                commitButtonLabel.color = Color.white;
                nextType = Type.Complete;
            } 
        } else {
            commitButtonLabel.text = "Assign Hits";
            commitButtonLabel.color = Color.white;
            commitButton.gameObject.SetActive( true );
            nextType = Type.ArtilleryHit;
            if( playerIsAttacker ) {
                hitAssignScreen.Setup( hitsOnAttacker, currentAttackers, listGrid, "PLACE ARTILLERY HITS");
            } else {
                hitAssignScreen.Setup( hitsOnDefender, defendingCardsList, listGrid, "PLACE ARTILLERY HITS");
            }
        }
    }

    /// <summary>
    /// Same pattern as ArtilleryCommit, using armor dice. currentType is set to Armor before
    /// rolling, so DoRoll resets and counts blitz sixes in this round.
    /// </summary>
    private void ArmorCommit( ) {
        // check for terrain influence      
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }

        blitzCountLabel.text = string.Empty;
        blitzButton.SetActive( false );
        currentType = Type.Armor;
        commitButton.gameObject.SetActive( false );
        attackerHitsLabel.text = string.Empty;
        defenderHitsLabel.text = string.Empty;
        hitsOnDefender = 0;
        float animTime = 0;
        DoRoll( attackArmor, terrainModifier.defenderArmorHitThreshold, true, leftShotArmorWidgetContainer, rightSprite, defenderHitsLabel, armorShotSound, out hitsOnDefender, out animTime );
        hitsOnAttacker = 0;
        float animTimeLeft = 0;
        if( currentAttackers.Count > 0 ) {
            DoRoll( defenseArmor, terrainModifier.attackerArmorHitThreshold, false, rightShotArmorWidgetContainer, leftSprite, attackerHitsLabel, armorShotSound, out hitsOnAttacker, out animTimeLeft );
        }

        combatAnimationComplete = false;
        if( animTime > animTimeLeft ) {
            StartCoroutine(DisplayArmorComplete( animTime, hitsOnAttacker, hitsOnDefender ));
        } else {
            StartCoroutine(DisplayArmorComplete( animTimeLeft, hitsOnAttacker, hitsOnDefender ));
        }
    }

    /// <summary>
    /// Same as DisplayArtilleryComplete, with 1 marking armor. A clean result moves to infantry
    /// whenever both sides remain; there is no full-assault check because armor is reached only in
    /// a full assault.
    /// </summary>
    private IEnumerator DisplayArmorComplete( float seconds, int hitsOnAttacker, int hitsOnDefender ) {
        yield return new WaitForSeconds(seconds);
        combatAnimationComplete = true;
        if( ( hitsOnAttacker > 0 && playerIsAttacker == false ) || ( hitsOnDefender > 0 && playerIsAttacker == true ) ) {
            if( playerIsAttacker ) {
                defendingCardsList = ai.HitAllocationDecision( hitsOnDefender, 1, defendingCardsList );
            } else {
                currentAttackers = ai.HitAllocationDecision( hitsOnAttacker, 1, currentAttackers );
            }
            UpdateAttackState();
        }
        if( hitsOnAttacker == 0 && playerIsAttacker == true || ( playerIsAttacker == true && currentAttackers.Count == 0 && airstrikeCount > 0 )  || hitsOnDefender == 0 && playerIsAttacker == false) {
            if( defendingCardsList.Count > 0 && (( currentAttackers.Count > 0 ) || airstrikeCount > 0 )) {
                commitButtonLabel.text = "Onto Infantry Round";
                commitButtonLabel.color = Color.white;
                commitButton.gameObject.SetActive( true  ); 
                nextType = Type.Infantry;
            } else {
                commitButtonLabel.text = "Continue";
                commitButton.gameObject.SetActive( true  ); 
                commitButtonLabel.color = Color.white;
                nextType = Type.Complete;
            }
        } else {
            commitButtonLabel.text = "Assign Hits";
            commitButtonLabel.color = Color.white;
            commitButton.gameObject.SetActive( true );
            nextType = Type.ArmorHit;            
            if( playerIsAttacker ) {
                hitAssignScreen.Setup( hitsOnAttacker, currentAttackers, listGrid, "PLACE ARMOR HITS");
            } else {
                hitAssignScreen.Setup( hitsOnDefender, defendingCardsList, listGrid, "PLACE ARMOR HITS");
            }
        }
    }

    /// <summary>
    /// Same pattern for the last round, using infantry dice. A blitz cannot be offered here,
    /// because currentType is no longer Armor.
    /// </summary>
    private void InfantryCommit( ) {
        // check for terrain influence      
        if( terrainModifier == null ) {
            terrainModifier = FindObjectOfType< TerrainModifier >();
        }

        blitzCountLabel.text = string.Empty;
        blitzButton.SetActive( false );
        currentType = Type.Infantry;
        commitButton.gameObject.SetActive( false );
        attackerHitsLabel.text = string.Empty;
        defenderHitsLabel.text = string.Empty;
        hitsOnDefender = 0;
        float animTime = 0;
        DoRoll( attackInfantry, terrainModifier.defenderInfantryHitThreshold, true, leftShotInfantryWidgetContainer, rightSprite, defenderHitsLabel, infantryShotSound, out hitsOnDefender, out animTime );
        hitsOnAttacker = 0;
        float animTimeLeft = 0;
        if( currentAttackers.Count > 0 ) {
            DoRoll( defenseInfantry, terrainModifier.attackerInfantryHitThreshold, false, rightShotInfantryWidgetContainer, leftSprite, attackerHitsLabel, infantryShotSound, out hitsOnAttacker, out animTimeLeft );
        }

        combatAnimationComplete = false;
        if( animTime > animTimeLeft ) {
            StartCoroutine(DisplayInfantryComplete( animTime, hitsOnAttacker, hitsOnDefender ));
        } else {
            StartCoroutine(DisplayInfantryComplete( animTimeLeft, hitsOnAttacker, hitsOnDefender ));
        }
    }

    /// <summary>
    /// Final round. A clean result on the player's side goes straight to Complete. Otherwise hits
    /// are assigned, and ShowHitPanel then leads to Complete.
    /// </summary>
    private IEnumerator DisplayInfantryComplete( float seconds, int hitsOnAttacker, int hitsOnDefender ) {
        yield return new WaitForSeconds(seconds);
        combatAnimationComplete = true;
        if( ( hitsOnAttacker > 0 && playerIsAttacker == false ) || ( hitsOnDefender > 0 && playerIsAttacker == true ) ) {
            if( playerIsAttacker ) {
                defendingCardsList = ai.HitAllocationDecision( hitsOnDefender, 2, defendingCardsList );
            } else {
                currentAttackers = ai.HitAllocationDecision( hitsOnAttacker, 2, currentAttackers );
            }
            UpdateAttackState();
        }
        if( hitsOnAttacker == 0 && playerIsAttacker == true || hitsOnDefender == 0 && playerIsAttacker == false) {
            commitButtonLabel.text = "Continue";
            commitButtonLabel.color = Color.white;
            commitButton.gameObject.SetActive( true );
            nextType = Type.Complete;
        } else {
            commitButtonLabel.text = "Assign Hits";
            commitButtonLabel.color = Color.white;
            commitButton.gameObject.SetActive( true );
            nextType = Type.InfantryHit;
            if( playerIsAttacker ) {
                hitAssignScreen.Setup( hitsOnAttacker, currentAttackers, listGrid, "PLACE INFANTRY HITS");
            } else {
                hitAssignScreen.Setup( hitsOnDefender, defendingCardsList, listGrid, "PLACE INFANTRY HITS");
            }
        }
    }

    /// <summary>
    /// Refreshes everything derived from the two lists after units are added, removed or damaged.
    /// UpdateStats reruns the terrain conditions before the totals are recomputed.
    /// </summary>
    private void UpdateAttackState() {
        UpdateStats();
        UpdateAttackNumbers();
        UpdateDefenderNumbers();
        UpdateImages();      
        UpdateTerrain();
        UpdateDivisionNumbers( );
    }

    /// <summary>
    /// A card on the attacking side leaves currentAttackers; any other card leaves the defenders.
    /// </summary>
    public void RemoveCardFromBattle( Card card ) {
        if( card.isAllied == isAttackAllied ) {
            currentAttackers.Remove( card );
        } else {
            defendingCardsList.Remove( card );
        }
        UpdateAttackState();
    }

    public int GetAttackArmorValue() {
        return attackArmor;
    }

    /// <summary>
    /// Records the friendly-fire choice and tags the chosen card. Totals are recomputed only when a
    /// card was chosen. isFriendlyFireMode decides whether that card also counts for the defender.
    /// </summary>
    public void SetCardToFriendlyFire( Card selectedCard, Card playedCard, bool isFriendlyFireMode = false ) {
        friendlyFireMode = isFriendlyFireMode;
        friendlyFireSelectedCard = selectedCard;
        friendlyFireEventCard = playedCard;
        if( selectedCard != null ) {
            friendlyFireSelectedCard.AddEventIndicator( playedCard.eventData.name, playedCard.eventData.effectSummary, playedCard.eventData.icon, playedCard.eventData.id );
            UpdateAttackNumbers();
            UpdateDefenderNumbers();
        }
    }

    /// <summary>
    /// The chosen card stops counting for the attacker. The event id is kept in
    /// boundaryConfusionCardID.
    /// </summary>
    public void SetCardToBoundaryConfusion( Card selectedCard, Card playedCard ) {
        boundaryConfusionCard = selectedCard;
        boundaryConfusionCardID = playedCard.eventData.id;
        if( selectedCard != null ) {
            boundaryConfusionCard.AddEventIndicator( playedCard.eventData.name, playedCard.eventData.effectSummary, playedCard.eventData.icon, playedCard.eventData.id );
            UpdateAttackNumbers();
            UpdateDefenderNumbers();
        }
    }

    /// <summary>
    /// Called by the attack-type toggles. A change applies only for the toggle now on, or when
    /// setToTrue is passed. Either full-assault toggle selects full assault, and any other toggle
    /// selects a bombard.
    /// </summary>
    public void UpdateAttackTypeToggle( UIToggle toggle, bool setToTrue = false ) {
        if( setToTrue || toggle.value ) {
            if( toggle == fullAssaultToggle || toggle == coordinatedFullAssaultToggle ) {
                isFullAssault = true;
            } else {
                isFullAssault = false;
            }
        }
    }

    /// <summary>
    /// Each airstrike raises the attacker's totals at once and is shown by the indicator.
    /// </summary>
    public void AddAirstrike() {
        airstrikeCount++;
        airstrikeIndicatorManager.ShowAirstrike( isAttackAllied, airstrikeCount );
        UpdateAttackNumbers();
        UpdateDefenderNumbers();
    }

    public void ProgressToCoordinatedAttackType( ) {
        coordinatedCombatSetupUnits.SetActive( false );
        coordinatedCombatSetupType.SetActive( true );
    }

    /// <summary>
    /// Returns from the attack-type step to unit selection. The list is rebuilt without
    /// unselecting, and each current attacker is reselected.
    /// </summary>
    public void MoveBackToCoordinatedUnitSelection() {
        ListAttackingCards( false );
        tapPromptLabel.gameObject.SetActive( true );
        coordinatedCombatSetupUnits.SetActive( true );
        coordinatedCombatSetupType.SetActive( false );
        foreach (Card card in currentAttackers) {
            card.SelectCard( false, false, true );
        }
    }
}
