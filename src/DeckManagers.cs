/*
 * Builds and deals the card decks for a two-sided card game played on a grid board, either from
 * the loaded card catalogue for a new game or from saved ID lists when a save is resumed. Start
 * splits cardLoad's unit, terrain and event data between an allied and an axis deck, keeping only
 * the north and/or south halves being played, puts starting units and terrain on the board, and
 * then drops its references to the catalogue lists. StartGame needs the deck grids that Start
 * assigns: for a new game it passes the axis deck to the setup manager and deals the opening
 * allied hand, then applies the matching card-back skin. After that, phase notifications from
 * GamePhaseManager trigger the per-turn allied and German draws. These pick random cards from a
 * deck and send them either through deal animations or straight into the hand grids. CreateCard
 * turns raw card data into card objects and is shared by every loading path.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeckManagers : MonoBehaviour {

    /// <summary>
    /// Start overwrites both flags from GameSetupData, so the Inspector values do not last into
    /// play. Every loading and dealing routine filters cards by them, so a half whose flag is false
    /// never has its cards loaded or dealt.
    /// </summary>
    public bool playingNorth = true;
    public bool playingSouth = true;

    public CardLoad cardLoad;
    public GameGridManager gameGrid;
    public GameObject terrainPrefab;

    // Player Deck
    public GridPosition playerDeckGrid;

    // Enemy Deck
    public GridPosition opponentDeckGrid;

    /// <summary>
    /// Assigned in Start from playerDeckGrid and opponentDeckGrid according to AI.isAllied, so they
    /// stay null until Start has run. Every deal and RemoveObjectFromDeck reads them.
    /// </summary>
    private GridPosition axisDeckGrid;
    private GridPosition alliedDeckGrid;

    /// <summary>
    /// Target for axis cards that are loaded without an animation, and the grid searched by
    /// ReEvaluateBridgeCards.
    /// </summary>
    public GridPosition axisHandGrid;

    public GridPosition alliedHandGrid;

    // Card Prefab
    public GameObject cardPrefab;
    /// <summary>
    /// Instantiated by CreateCard for EventCardData, while cardPrefab is used for CardData.
    /// </summary>
    public GameObject eventCardPrefab;

    // Parent
    public GameObject parent;
    /// <summary>
    /// Parent object under which the loading routines create every new card object.
    /// </summary>
    public GameObject sceneParent;

    public WeatherManager weatherManager;

    /// <summary>
    /// Handed to each card that CreateCard builds or refreshes.
    /// </summary>
    public GameObject confirmPanel;

    private GamePhaseManager gamePhaseManager;

    /// <summary>
    /// If it is not assigned in the Inspector, Start looks it up in the scene. CreateCard uses it
    /// to parse event preconditions.
    /// </summary>
    public EntityListManager entityListManager;

    public UISprite opponentSprite;
    public UISprite unitSprite;
    public UISprite eventSprite;
    public UISprite deckSprite;
    public UILabel deckText;

    /// <summary>
    /// When set, CreateCard sizes each new card widget to 90% of this widget's width.
    /// </summary>
    public UIWidget thingToParentTo;

    /// <summary>
    /// Written only by PlayAsGerman (false) and PlayAsUS (true).
    /// </summary>
    public bool playingAsAllied = false;

    public GameSetupManager gameSetupManager;

    /// <summary>
    /// When set, a new game puts no event cards into either deck.
    /// </summary>
    public bool TEMP_DISABLE_EVENTS;
    public bool TEMP_DISABLE_UNITS;

    /// <summary>
    /// playerAnim and enemyAnim run the deal animations. Which one a deal uses depends on the side
    /// being dealt and on AI.isAllied.
    /// </summary>
    public TempAnimTest playerAnim;
    public TempAnimTest enemyAnim;

    public ObjectivesPanelManager objectivesPanelManager;

    public UISprite playerDeckBackground;
    public UISprite playerUnitCountBackground;
    public UISprite playerEventCountBackground;
    public UISprite opponentHandCountBackground;

    /// <summary>
    /// Returns the axis hand when AI.isAllied is set and the allied hand otherwise. This matches
    /// Start, which gives playerDeckGrid to the axis side in the same case.
    /// </summary>
    public GridPosition playerHand()
    {
        if (AI.isAllied)
        {
            return axisHandGrid;
        }

        return alliedHandGrid;
    }

    /// <summary>
    /// Applies the German card-back and HUD skin. StartGame calls it when AI.isAllied is set.
    /// </summary>
    public void PlayAsGerman()
    {
        // The opponent's pile shows the opposite side's card back from the player's own unit,
        // event and deck sprites.
        opponentSprite.spriteName = "card_back_usa";
        unitSprite.spriteName = "card_back_germany";

        // The NGUI button keeps its own normalSprite, so it is set to the new sprite. Otherwise
        // the button would go back to the old card back when it returns to its normal state.
        UIButton button = unitSprite.gameObject.GetComponent<UIButton>();
        if (button != null)
        {
            button.normalSprite = unitSprite.spriteName;
        }

        eventSprite.spriteName = "card_back_germany";

        button = eventSprite.gameObject.GetComponent<UIButton>();
        if (button != null)
        {
            button.normalSprite = eventSprite.spriteName;
        }

        deckSprite.spriteName = "card_back_germany";
        deckText.text = "GERMAN";
        playingAsAllied = false;

        playerDeckBackground.spriteName = "HUD_component_cardnumber_germany";
        playerUnitCountBackground.spriteName = "HUD_component_cardnumber_germany";
        playerEventCountBackground.spriteName = "HUD_component_cardnumber_germany";
        opponentHandCountBackground.spriteName = "HUD_component_cardnumber_usa";
    }

    /// <summary>
    /// Mirror of PlayAsGerman with the U.S. sprites and label, and it sets playingAsAllied to true.
    /// </summary>
    public void PlayAsUS()
    {
        opponentSprite.spriteName = "card_back_germany";
        unitSprite.spriteName = "card_back_usa";

        UIButton button = unitSprite.gameObject.GetComponent<UIButton>();
        if (button != null)
        {
            button.normalSprite = unitSprite.spriteName;
        }

        eventSprite.spriteName = "card_back_usa";

        button = eventSprite.gameObject.GetComponent<UIButton>();
        if (button != null)
        {
            button.normalSprite = eventSprite.spriteName;
        }

        deckSprite.spriteName = "card_back_usa";
        deckText.text = "U.S.A.";
        playingAsAllied = true;

        playerDeckBackground.spriteName = "HUD_component_cardnumber_usa";
        playerUnitCountBackground.spriteName = "HUD_component_cardnumber_usa";
        playerEventCountBackground.spriteName = "HUD_component_cardnumber_usa";
        opponentHandCountBackground.spriteName = "HUD_component_cardnumber_germany";
    }

    /// <summary>
    /// Finds the board grid at the terrain card's entryPoint (x and y cast to int) and hands the
    /// terrain to it.
    /// </summary>
    public void AddTerrainToBoard(TerrainCardData terrainCard)
    {
        Nuts_GridPosition grid = gameGrid.getNutsGrid((int)terrainCard.entryPoint.x, (int)terrainCard.entryPoint.y);
        grid.AddTerrainToArea(terrainCard);
    }

    /// <summary>
    /// Removes the handler that Start added, so the phase manager does not keep calling into a
    /// destroyed component.
    /// </summary>
    void OnDestroy()
    {
        if (gamePhaseManager != null)
            gamePhaseManager.nextPhaseStartNotifier -= PhaseChanged;
    }

	// Use this for initialization
    void Start()
    {
        // These copy the setup choice before anything else in Start, because every deck filter
        // below reads them.
        playingNorth = GameSetupData.setupPlayAsNorth;
        playingSouth = GameSetupData.setupPlayAsSouth;

        // Subscribing here is what later runs DealAllied and DealGerman through PhaseChanged. If
        // no GamePhaseManager is in the scene, no per-turn draws happen.
        gamePhaseManager = FindObjectOfType<GamePhaseManager>();

        if (gamePhaseManager != null)
        {
            gamePhaseManager.nextPhaseStartNotifier += PhaseChanged;
        }

        if (entityListManager == null)
        {
            entityListManager = FindObjectOfType<EntityListManager>();
        }

        // playerDeckGrid always holds the AI.isAllied-dependent side: the axis deck when
        // AI.isAllied is set, the allied deck otherwise. opponentDeckGrid holds the other side.
        if(AI.isAllied)
        {
            alliedDeckGrid = opponentDeckGrid;
            axisDeckGrid = playerDeckGrid;
        }
        else
        {
            alliedDeckGrid = playerDeckGrid;
            axisDeckGrid = opponentDeckGrid;
        }

        // A resumed game rebuilds every pile from saved IDs instead of sorting the catalogue by
        // side and start flags.
        if (GameSetupData.loadFromSave)
        {
            LoadCardsFromSave();
        }
        else
        {
            // Allied starting units are collected here to be placed on the board. All axis units
            // go to basicCards, whatever their start flag.
            List<object> cardsStartingOnBoard = new List<object>();
            List<object> basicCards = new List<object>();

            // Allied units that are not starting cards go into the allied deck as raw CardData.
            // They become Card objects only when LoadNewCards or an animation handles them later.
            foreach (CardData card in cardLoad.cardList)
            {
                if (card.isAllied)
                {
                    if (card.isNorth)
                    {
                        if (playingNorth)
                        {
                            if (card.isStart)
                            {
                                cardsStartingOnBoard.Add(card);
                            }
                            else
                            {
                                alliedDeckGrid.AddCardToArea(card);
                            }
                        }
                    }
                    else
                    {
                        if (playingSouth)
                        {
                            if (card.isStart)
                            {
                                cardsStartingOnBoard.Add(card);
                            }
                            else
                            {
                                alliedDeckGrid.AddCardToArea(card);
                            }
                        }
                    }
                }
                else
                {
                    if (card.isNorth)
                    {
                        if (playingNorth)
                        {
                            basicCards.Add(card);
                        }
                    }
                    else
                    {
                        if (playingSouth)
                        {
                            basicCards.Add(card);
                        }
                    }
                }
            }

            // Axis units are turned into Card objects now and added to the axis deck hidden, so
            // the axis deck holds Card objects while the allied deck holds data.
            LoadNewCards(basicCards, sceneParent, axisDeckGrid, false, false);

            // With no target grid and placeImmediately true, each starting unit is placed at its
            // own entryPoint. This works only because the list contains unit cards only, since
            // placement reads card.data.
            LoadNewCards(cardsStartingOnBoard, sceneParent, null, true, false);

            // Terrain follows the same half filter for both sides. A starting terrain card goes
            // straight onto the board, and any other goes into its side's deck.
            foreach (TerrainCardData terrain in cardLoad.terrainList)
            {
                if (terrain.isAllied)
                {
                    if (terrain.isNorth)
                    {
                        if (playingNorth)
                        {
                            if (terrain.isStart)
                            {
                                AddTerrainToBoard(terrain);
                            }
                            else
                            {
                                alliedDeckGrid.AddCardToArea(terrain);
                            }
                        }
                    }
                    else
                    {
                        if (playingSouth)
                        {
                            if (terrain.isStart)
                            {
                                AddTerrainToBoard(terrain);
                            }
                            else
                            {
                                alliedDeckGrid.AddCardToArea(terrain);
                            }
                        }
                    }
                }
                else
                {
                    if (terrain.isNorth)
                    {
                        if (playingNorth)
                        {
                            if (terrain.isStart)
                            {
                                AddTerrainToBoard(terrain);
                            }
                            else
                            {
                                axisDeckGrid.AddCardToArea(terrain);
                            }
                        }
                    }
                    else
                    {
                        if (playingSouth)
                        {
                            if (terrain.isStart)
                            {
                                AddTerrainToBoard(terrain);
                            }
                            else
                            {
                                axisDeckGrid.AddCardToArea(terrain);
                            }
                        }
                    }
                }
            }

            if (!TEMP_DISABLE_EVENTS)
            {

                foreach (EventCardData eventCard in cardLoad.eventList)
                {
                    // Links each event's modifier back to the event that owns it. CreateCard and
                    // LoadGridCards set the same link again when they handle the event.
                    if (eventCard.statModifierToPlay != null)
                    {
                        eventCard.statModifierToPlay.sourceEventData = eventCard;
                    }

                    if (eventCard.isAllied)
                    {
                        if (eventCard.isNorth)
                        {
                            if (playingNorth)
                            {
                                alliedDeckGrid.AddCardToArea(eventCard);
                            }
                        }
                        else
                        {
                            if (playingSouth)
                            {
                                alliedDeckGrid.AddCardToArea(eventCard);
                            }
                        }
                    }
                    else
                    {
                        if (eventCard.isNorth)
                        {
                            if (playingNorth)
                            {
                                axisDeckGrid.AddCardToArea(eventCard);
                            }
                        }
                        else
                        {
                            if (playingSouth)
                            {
                                axisDeckGrid.AddCardToArea(eventCard);
                            }
                        }
                    }
                }
            }

            // The catalogue lists are released only after all three loops above have finished with
            // them. From this point GetEventCardDataWithID finds nothing.
            cardLoad.cardList = null;

            cardLoad.terrainList = null;

            cardLoad.eventList = null;
        }

        // Runs on both paths, after the decks or the saved state are in place.
        objectivesPanelManager.Setup(!AI.isAllied);
	}

    /// <summary>
    /// Builds a fixed unit of CardData with the given id. LoadCardsFromSave adds one for each of
    /// four specific IDs found in a grid's saved list, since those units are not in the catalogue.
    /// </summary>
    private CardData CreateECGData(string id)
    {
        CardData dummyCardData = new CardData();

        dummyCardData.id = id;
        dummyCardData.photoID = "N44";
        dummyCardData.name = "Engineer Combat Group";
        dummyCardData.division = 0; // no division (HQ)
        dummyCardData.cohesion = 2;
        dummyCardData.infantry = 1;
        dummyCardData.armor = 1;
        dummyCardData.artillery = 0;
        dummyCardData.mechanized = false;
        dummyCardData.isInfantry = false;
        dummyCardData.isAllied = true;


        return dummyCardData;
    }

    /// <summary>
    /// Sorts every catalogue card into a pile by its saved ID. The first matching list wins, in
    /// this order: player deck, opponent deck, allied hand, axis hand, sixth, dead, global, then
    /// board grids. For example, an ID found in both alliedHandIDS and deadIDS goes to the allied
    /// hand only.
    /// </summary>
    private void LoadCardsFromSave()
    {
        List<object> alliedHandCards = new List<object>();
        List<object> axisHandCards = new List<object>();
        List<object> sixthFleetCards = new List<object>();
        List<object> deadCards = new List<object>();
        List<object> globalCards = new List<object>();

        // Maps a board grid ID to the cards saved on it, gathered from both the unit and the event
        // loops before any grid is loaded.
        Dictionary<string, List<object>> gridsCards = new Dictionary<string, List<object>>();

        foreach (CardData card in cardLoad.cardList)
        {
            // Deck cards are added as raw data, the same form a new game's allied deck uses.
            if (GameSetupData.playerDeckIDS.Contains(card.id))
            {
                playerDeckGrid.AddCardToArea(card);
            }
            else if (GameSetupData.opponentDeckIDS.Contains(card.id))
            {
                opponentDeckGrid.AddCardToArea(card);
            }
            else if (GameSetupData.alliedHandIDS.Contains(card.id))
            {
                alliedHandCards.Add(card);
            }
            else if (GameSetupData.axisHandIDS.Contains(card.id))
            {
                axisHandCards.Add(card);
            }
            else if (GameSetupData.sixthIDS.Contains(card.id))
            {
                sixthFleetCards.Add(card);
            }
            else if (GameSetupData.deadIDS.Contains(card.id))
            {
                deadCards.Add(card);
            }
            else if (GameSetupData.globalIDS.Contains(card.id))
            {
                // Units listed as global are skipped. Only event cards are loaded into the global
                // grid.
                continue;
            }
            else
            {
                // A card that is in no other list goes to the first grid whose saved ID list
                // contains it. A card that is in no grid list either is not loaded.
                foreach (KeyValuePair<string, List<string>> gridCards in GameSetupData.gridsIDS)
                {
                    if (gridCards.Value.Contains(card.id))
                    {
                        if (gridsCards.ContainsKey(gridCards.Key))
                        {
                            List<object> existingCards = gridsCards[gridCards.Key];
                            existingCards.Add(card);

                            gridsCards[gridCards.Key] = existingCards;
                        }
                        else
                        {
                            gridsCards.Add(gridCards.Key, new List<object>() { card });
                        }

                        break;
                    }
                }
            }
        }

        // Terrain in a deck is restored to that deck, and terrain in a hand, sixth, dead or global
        // list is skipped. Every other terrain card is put on the board if its half is being
        // played, so terrain needs no grid list to be restored.
        foreach (TerrainCardData terrain in cardLoad.terrainList)
        {
            if (GameSetupData.playerDeckIDS.Contains(terrain.id))
            {
                playerDeckGrid.AddCardToArea(terrain);
            }
            else if (GameSetupData.opponentDeckIDS.Contains(terrain.id))
            {
                opponentDeckGrid.AddCardToArea(terrain);
            }
            else if (GameSetupData.alliedHandIDS.Contains(terrain.id))
            {
                continue;
            }
            else if (GameSetupData.axisHandIDS.Contains(terrain.id))
            {
                continue;
            }
            else if (GameSetupData.sixthIDS.Contains(terrain.id))
            {
                continue;
            }
            else if (GameSetupData.deadIDS.Contains(terrain.id))
            {
                continue;
            }
            else if (GameSetupData.globalIDS.Contains(terrain.id))
            {
                continue;
            }
            else
            {
                if (terrain.isNorth)
                {
                    if (playingNorth)
                    {
                        AddTerrainToBoard(terrain);
                    }
                }
                else
                {
                    if (playingSouth)
                    {
                        AddTerrainToBoard(terrain);
                    }
                }
            }
        }

        foreach (EventCardData eventCard in cardLoad.eventList)
        {
            if (GameSetupData.playerDeckIDS.Contains(eventCard.id))
            {
                playerDeckGrid.AddCardToArea(eventCard);
            }
            else if (GameSetupData.opponentDeckIDS.Contains(eventCard.id))
            {
                opponentDeckGrid.AddCardToArea(eventCard);
            }
            else if (GameSetupData.alliedHandIDS.Contains(eventCard.id))
            {
                alliedHandCards.Add(eventCard);
            }
            else if (GameSetupData.axisHandIDS.Contains(eventCard.id))
            {
                axisHandCards.Add(eventCard);
            }
            else if (GameSetupData.sixthIDS.Contains(eventCard.id))
            {
                sixthFleetCards.Add(eventCard);
            }
            else if (GameSetupData.deadIDS.Contains(eventCard.id))
            {
                deadCards.Add(eventCard);
            }
            else if (GameSetupData.globalIDS.Contains(eventCard.id))
            {
                globalCards.Add(eventCard);
            }
            else
            {
                foreach (KeyValuePair<string, List<string>> gridCards in GameSetupData.gridsIDS)
                {
                    if (gridCards.Value.Contains(eventCard.id))
                    {
                        if (gridsCards.ContainsKey(gridCards.Key))
                        {
                            List<object> existingCards = gridsCards[gridCards.Key];
                            existingCards.Add(eventCard);

                            gridsCards[gridCards.Key] = existingCards;
                        }
                        else
                        {
                            gridsCards.Add(gridCards.Key, new List<object>() { eventCard });
                        }

                        break;
                    }
                }
            }
        }

        // Hand cards are created hidden and are not placed. The order of these loads sets the
        // order of cards inside each grid.
        LoadNewCards(alliedHandCards, sceneParent, alliedHandGrid, false, false);
        LoadNewCards(axisHandCards, sceneParent, axisHandGrid, false, false);

        LoadNewCards(sixthFleetCards, sceneParent, gameGrid.sixthGrid.gridPosition, false, false);
        LoadNewCards(deadCards, sceneParent, gameGrid.deadCards, false, false);
        // Sixth and dead cards get their saved unit state after loading, because LoadNewCards does
        // not apply it. ApplyCardState ignores event cards and cards with no saved state.
        gameGrid.sixthGrid.gridPosition.cards.ForEach(ApplyCardState);
        gameGrid.deadCards.cards.ForEach(ApplyCardState);

        // On the first day this rebuilds the list of allied infantry eliminated on the first turn.
        // It takes the dead Card objects whose IDs were saved for that list.
        if (GameSetupData.firstDay)
        {
            if (GameSetupData.alliedInfantryFirstTurnIDS.Count > 0)
            {
                foreach (object card in gameGrid.deadCards.cards)
                {
                    // Exact type comparison, so only plain Card objects in the dead pile are
                    // checked.
                    if (card.GetType() == typeof(Card))
                    {
                        var currentCard = card as Card;
                        if (GameSetupData.alliedInfantryFirstTurnIDS.Contains(currentCard.id))
                        {
                            gamePhaseManager.alliedInfantryEliminatedFirstTurn.Add(currentCard);
                        }
                    }
                }
            }
        }

        // Global events are loaded before the board grids, so famous-general and fuel-shortage
        // effects are in play when grid units get their modifiers.
        LoadGlobalGridCards(globalCards, sceneParent, gameGrid.globalGrid, false, false);

        foreach (KeyValuePair<string, List<object>> gridCard in gridsCards)
        {
            // Saved grid IDs that match no grid on the current board are skipped along with their
            // cards.
            Nuts_GridPosition grid = gameGrid.getGridWithID(gridCard.Key);

            if (grid != null)
            {
                List<string> gridIDs = null;

                if (GameSetupData.gridsIDS.TryGetValue(gridCard.Key, out gridIDs))
                {
                    // For each of these four IDs in the grid's saved list, a fixed-stat unit made
                    // by CreateECGData is added to that grid's cards.
                    if (gridIDs.Contains("S35Unit"))
                    {
                        gridCard.Value.Add(CreateECGData("S35Unit"));
                    }

                    if (gridIDs.Contains("N44Unit"))
                    {
                        gridCard.Value.Add(CreateECGData("N44Unit"));
                    }

                    if (gridIDs.Contains("N43Unit"))
                    {
                        gridCard.Value.Add(CreateECGData("N43Unit"));
                    }

                    if (gridIDs.Contains("S34Unit"))
                    {
                        gridCard.Value.Add(CreateECGData("S34Unit"));
                    }
                }

                LoadGridCards(gridCard.Value, sceneParent, grid, false, false);
            }
        }

        // Looked up once and used to recreate the traffic-jam indicators of every active grid.
        CardListManager cardListManager = FindObjectOfType<CardListManager>();

        foreach (Nuts_GridPosition activeGrid in gameGrid.activeGrids)
        {
            GridState gridState;
            // Saved grid state is keyed by the grid GameObject's name, not by the ID used for grid
            // cards.
            if (GameSetupData.gridStates.TryGetValue(activeGrid.gameObject.name, out gridState))
            {
                // One indicator is recreated for each saved traffic jam. For example, a count of 2
                // adds two "Traffic Jams!" indicators to the grid's list.
                for (int i = 0; i < gridState.trafficJamCount; ++i)
                {
                    activeGrid.trafficJamIndicators.Add(cardListManager.AddGridEventIndicator("Traffic Jams!", "icon_event_trafficjams", activeGrid));
                }

                activeGrid.oneCardMovedOut = gridState.oneCardMovedOut;

                if (gridState.bridgeBlown)
                {
                    activeGrid.bridgeIsDestroyed = true;
                    activeGrid.bridgeSprite.spriteName = "map_icon_bridge_blown";
                }

                activeGrid.canBypass = gridState.canBypass;

                activeGrid.SetSupplyState(gridState.supplyState);
            }
        }

        // The saved ID lists are cleared only after all piles and grid states have been restored.
        // globalIDS and cardStates are not cleared here.
        GameSetupData.playerDeckIDS = null;
        GameSetupData.opponentDeckIDS = null;
        GameSetupData.alliedHandIDS = null;
        GameSetupData.axisHandIDS = null;
        GameSetupData.sixthIDS = null;
        GameSetupData.deadIDS = null;
        GameSetupData.gridsIDS = null;
        GameSetupData.gridStates = null;

        // The catalogue is released last, after LoadGridCards has finished looking up event
        // modifiers in eventList.
        cardLoad.cardList = null;

        cardLoad.terrainList = null;

        cardLoad.eventList = null;
    }

    /// <summary>
    /// For a new game, the setup manager gets the axis deck's contents and the allied side receives
    /// its opening hand. A resumed game skips both, because the hands were restored from the save.
    /// </summary>
    public void StartGame()
    {
        if (!GameSetupData.loadFromSave)
        {
            gameSetupManager.Setup(axisDeckGrid.cards);
            InitialDealAllied();
        }

        // The skin depends only on AI.isAllied: set means the German skin, otherwise the U.S.
        // skin.
        if (AI.isAllied)
            PlayAsGerman();
        else
            PlayAsUS();
    }

    /// <summary>
    /// Added to the phase manager's notifier in Start. It deals only at the start of the two
    /// draw-and-reinforcement phases, and other phases do nothing.
    /// </summary>
    void PhaseChanged(bool reset)
    {
        if (gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT)
        {
            DealAllied();
        }
        else if (gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT)
        {
            DealGerman();
        }
    }

    /// <summary>
    /// Deals the German opening hand of 13 cards per half being played, chosen at random from the
    /// axis deck. Because it always draws 13, the deck must hold at least 13 cards of each half
    /// being dealt.
    /// </summary>
    public void InitialDealGerman()
    {
        if (playingNorth)
        {
            List<object> cards = new List<object>();
            List<object> northCards = axisDeckGrid.cards.FindAll(Nuts_GridPosition.FindIsNorth);

            // Removing each pick from the filtered copy makes the 13 cards distinct. Unity's
            // integer Random.Range excludes its maximum, so the index stays below the count.
            for (int i = 0; i < 13; i++)
            {
                object currentCard = northCards[Random.Range(0, northCards.Count)];
                cards.Add(currentCard);
                northCards.Remove(currentCard);
            }

            // showDeal is AI.isAllied, so the deal is animated only in that case. Otherwise the
            // cards go straight into the axis hand.
            HandleAxisCards(cards, AI.isAllied);
        }

        if (playingSouth)
        {
            List<object> cards = new List<object>();
            List<object> southCards = axisDeckGrid.cards.FindAll(Nuts_GridPosition.FindIsSouth);

            for (int i = 0; i < 13; i++)
            {
                object currentCard = southCards[Random.Range(0, southCards.Count)];
                cards.Add(currentCard);
                southCards.Remove(currentCard);
            }

            // When both halves are dealt, the south animation waits for the delay that GetSetDelay
            // returns for the 13 north cards, so the two deals run one after the other.
            if (playingNorth)
            {
                HandleAxisCards(cards, AI.isAllied, playerAnim.GetSetDelay(13));
            }
            else
            {
                HandleAxisCards(cards, AI.isAllied, 0.0f);
            }
        }

        // Input stays blocked for the whole animated deal. The total delay covers 13 cards per
        // half dealt, or 13 and 0 when only one half is played.
        if (AI.isAllied)
        {
            if (playingNorth && playingSouth)
            {
                playerAnim.EnableInputBlocker();
                playerAnim.SetTotalDelay(13, 13);
                playerAnim.DisableInputBlockerAfterSeconds(playerAnim.totalDelay);
            }
            else
            {
                playerAnim.EnableInputBlocker();
                playerAnim.SetTotalDelay(13, 0);
                playerAnim.DisableInputBlockerAfterSeconds(playerAnim.totalDelay);
            }

            AI ai = FindObjectOfType<AI>();

            if (ai != null)
            {
                // The coroutine receives the same total delay as the input blocker.
                StartCoroutine(ai.DecideTerrainPlacementAfterDelay(playerAnim.totalDelay));
            }
        }
    }

    /// <summary>
    /// Animates the axis cards on playerAnim when AI.isAllied is set and on enemyAnim otherwise,
    /// starting after initialDelay. Without showDeal the cards are created hidden in the axis hand,
    /// and any terrain among them is put on the board instead.
    /// </summary>
    private void HandleAxisCards(List<object> cards, bool showDeal, float initialDelay = 0)
    {
        if (showDeal)
        {
            if (AI.isAllied)
            {
                playerAnim.StartAnim(cards, initialDelay);
            }
            else
            {
                enemyAnim.StartAnim(cards, initialDelay);
            }
        }
        else
        {
            LoadNewCards(cards, sceneParent, axisHandGrid, false, false, true);
        }
    }

    /// <summary>
    /// Dispatches on the exact runtime type, so a subclass of any of these types falls through and
    /// gets null. CardData and EventCardData get a new object from the matching prefab under
    /// theParent, while an existing Card is reused and only refreshed.
    /// </summary>
    public Card CreateCard(object cardObject, GameObject theParent)
    {
        if (cardObject.GetType() == typeof(CardData))
        {
            GameObject carObj = NGUITools.AddChild(theParent, cardPrefab);

            Card card = carObj.GetComponentInChildren<Card>();

            // The card's data is set before Init and Refresh so that both of them see it.
            card.data = (CardData)cardObject;

            card.isUnit = true;

            card.confirmDialog = confirmPanel;
            
                card.Init();

                card.Refresh();

                card.thingToParentTo = thingToParentTo;

            if (thingToParentTo != null)
            {
                UIWidget widget = carObj.GetComponentInChildren<UIWidget>();

                if (widget != null)
                {
                    // For example, a parent width of 200 gives RoundToInt(180.0) = 180.
                    widget.width = Mathf.RoundToInt(thingToParentTo.width * 0.9f);
                }
            }

            return card;
        }
        else if (cardObject.GetType() == typeof(EventCardData))
        {
            GameObject carObj = NGUITools.AddChild(theParent, eventCardPrefab);

            Card card = carObj.GetComponentInChildren<Card>();

            card.eventData = (EventCardData)cardObject;

            if (card.eventData.statModifierToPlay != null)
            {
                // This sets the same modifier-to-event link that Start sets, for events that did
                // not go through Start's loop.
                card.eventData.statModifierToPlay.sourceEventData = card.eventData;
            }

            card.isUnit = false;

            card.confirmDialog = confirmPanel;
            
                card.Init();

                {
                    // Each precondition string is parsed for this card after Init and before
                    // Refresh, so Refresh sees the parsed conditions.
                    if (card.eventData.preconditions != null && card.eventData.preconditions.Count > 0)
                    {
                        foreach (string condition in card.eventData.preconditions)
                        {
                            entityListManager.ParseCard(condition, card);
                        }
                    }
                }

                card.Refresh();
            

            if (thingToParentTo != null)
            {
                UIWidget widget = carObj.GetComponentInChildren<UIWidget>();

                if (widget != null)
                {
                    widget.width = Mathf.RoundToInt(thingToParentTo.width * 0.9f);
                }
            }

            return card;
        }
        else if (cardObject.GetType() == typeof(Card))
        {
			// A Card that is already built is not created again. It only gets the current confirm
			// panel and parent widget.
			Card card = (Card)cardObject;

			card.confirmDialog = confirmPanel;

			card.Refresh ();

            card.thingToParentTo = thingToParentTo;

			return card;
		}

        // Any other type yields null. LoadNewCards skips null results, but the other loaders
        // expect a card.
        return null;
    }

    /// <summary>
    /// Takes each object out of its side's deck, then either places terrain on the board (only when
    /// placeTerrain is set) or creates a card. The card is set to startActive and added to
    /// listToAddTo if one is given. placeImmediately then moves every loaded card to the grid at
    /// its own entryPoint.
    /// </summary>
    public void LoadNewCards(List<object> cardObjectList, GameObject theParent, GridPosition listToAddTo, bool placeImmediately, bool startActive, bool placeTerrain = false)
    {
        List<Card> loadedCards = new List<Card>();

        DeckManagers deckManager = FindObjectOfType<DeckManagers>();

        foreach (object cardObject in cardObjectList)
        {
            // Removal comes first for every object, terrain included. A card dealt from a deck
            // therefore never stays in the deck while it is also in a hand.
            deckManager.RemoveObjectFromDeck(cardObject);

            if (cardObject.GetType() == typeof(TerrainCardData) && placeTerrain)
            {
                var terrainCard = cardObject as TerrainCardData;

                if (deckManager != null)
                {
                    deckManager.AddTerrainToBoard(terrainCard);
                }
            }
            else
            {
                Card card = CreateCard(cardObject, theParent);

                if (card != null)
                {
                    // The active flag is set before the card joins a grid, so a hidden card stays
                    // hidden unless a later step shows it.
                    card.gameObject.SetActive(startActive);

                    loadedCards.Add(card);

                    if (listToAddTo != null)
                    {
                        listToAddTo.AddCardToArea(card);
                    }

                    card.Refresh();
                }
            }
        }

        if (placeImmediately)
        {
            // Placement reads card.data.entryPoint, so only unit cards may be in the list when
            // placeImmediately is true.
            foreach (Card card in loadedCards)
            {
                gameGrid.PlaceCard(card, gameGrid.getNutsGrid((int)card.data.entryPoint.x, (int)card.data.entryPoint.y), false);
                card.Refresh();
            }
        }
    }

    /// <summary>
    /// Does a linear search by id. It returns null for an empty id, an empty or released eventList,
    /// or no match, and callers treat null as "skip".
    /// </summary>
    private EventCardData GetEventCardDataWithID(string ID)
    {
        if (string.IsNullOrEmpty(ID))
        {
            return null;
        }

        if (cardLoad.eventList == null || cardLoad.eventList.Count == 0)
        {
            return null;
        }

        foreach (EventCardData data in cardLoad.eventList)
        {
            if (data.id == ID)
            {
                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the saved contents of one board grid. Each card is created hidden, added to the
    /// grid's card area and given its saved state from GameSetupData.cardStates, with units and
    /// events restored differently.
    /// </summary>
    public void LoadGridCards(List<object> cardObjectList, GameObject theParent, Nuts_GridPosition nutsGridPosition, bool placeImmediately, bool startActive)
    {
        CardListManager cardListManager = FindObjectOfType<CardListManager>();

        foreach (object cardObject in cardObjectList)
        {
            // Every object in the list must be CardData, EventCardData or Card. CreateCard returns
            // null for anything else, and the next line needs a card.
            Card card = CreateCard(cardObject, theParent);

            card.gameObject.SetActive(startActive);

            CardState cardState = null;

            if (card.isUnit)
            {
                if (nutsGridPosition != null && nutsGridPosition.gridPosition != null)
                {
                    nutsGridPosition.gridPosition.AddCardToArea(card);
                }

                if (GameSetupData.cardStates.TryGetValue(card.data.id, out cardState))
                {
                    // The saved count of advance-into-occupied effects is restored by adding the
                    // same no-move, no-attack modifier that many times. For example, 2 adds it
                    // twice.
                    int advOccupiedCount = cardState.occupiedModifiers;

                    if (advOccupiedCount > 0)
                    {
                        Stat_Modifier testModifier = new Stat_Modifier();
                        testModifier.MOD_CANT_MOVE = true;
                        testModifier.MOD_CANT_ATTACK = true;

                        // The modifier name depends on the card's side.
                        if (card.isAllied)
                        {
                            testModifier.name = "AmericanAdvanceIntoOccupied";
                        }
                        else
                        {
                            testModifier.name = "GermanAdvanceIntoOccupied";
                        }

                        for (int i = 0; i < advOccupiedCount; ++i)
                        {
                            card.AddCardModifier(testModifier);
                        }
                    }

                    if (cardState.statSourceIDS != null)
                    {
                        foreach (string current in cardState.statSourceIDS)
                        {
                            // Event modifiers are found by event id in cardLoad.eventList. This
                            // works only because LoadCardsFromSave releases that list after the
                            // grids are loaded.
                            EventCardData foundGeneralCardData = GetEventCardDataWithID(current);

                            if (foundGeneralCardData != null && foundGeneralCardData.statModifierToPlay != null)
                            {
                                if (foundGeneralCardData.statModifierToPlay.sourceEventData != foundGeneralCardData)
                                {
                                    foundGeneralCardData.statModifierToPlay.sourceEventData = foundGeneralCardData;
                                }

                                card.AddCardModifier(foundGeneralCardData.statModifierToPlay);
                            }
                        }
                    }

                    if (cardState.terrainType != TerrainModifier.TerritoryType.NONE)
                    {
                        card.SetTerrainType(cardState.terrainType);
                    }
                }

                // Runs after the modifiers and the terrain type are restored, so the Refresh at
                // the end of ApplyCardState shows all of them together.
                ApplyCardState(card);
            }
            else
            {
                if (nutsGridPosition != null && nutsGridPosition.gridPosition != null)
                {
                    nutsGridPosition.gridPosition.AddCardToArea(card);
                }

                if (GameSetupData.cardStates.TryGetValue(card.eventData.id, out cardState))
                {
                    // Grid selections are found again by their saved grid IDs. Only the event
                    // named "Captured Fuel Depot" also gets its map indicators recreated.
                    if (!string.IsNullOrEmpty(cardState.eventGridSelectionID))
                    {
                        card.eventGridSelection = gameGrid.getGridWithID(cardState.eventGridSelectionID);

                        if (card.eventData.name == "Captured Fuel Depot")
                        {
                            card.gridEventIndicator = cardListManager.AddGridEventIndicator(card.eventData.name, card.eventData.icon, card.eventGridSelection);
                        }
                    }

                    if (!string.IsNullOrEmpty(cardState.eventAdjacentGridSelectionID))
                    {
                        card.eventAdjacentGridSelection = gameGrid.getGridWithID(cardState.eventAdjacentGridSelectionID);

                        if (card.eventData.name == "Captured Fuel Depot")
                        {
                            card.gridAdjacentEventIndicator = cardListManager.AddGridEventIndicator("Adjacent " + card.eventData.name, card.eventData.icon, card.eventAdjacentGridSelection);
                        }
                    }

                    card.eventData.disposalPhase = cardState.disposalPhase;

                    card.eventSelectedDivision = cardState.eventSelectedDivision;
                }
            }
        }
    }

    // Puts a unit's saved state back onto its card: hits, cohesion, moves, supply and the starting grid.
    private void ApplyCardState(object cardObject)
    {
        // Takes object so that it can be passed to List.ForEach over grid card lists. Anything
        // that is not a Card is ignored.
        Card card = cardObject as Card;
        CardState cardState;

        // Event cards and units without a saved entry are left unchanged.
        if (card == null || !card.isUnit || !GameSetupData.cardStates.TryGetValue(card.data.id, out cardState))
        {
            return;
        }

        card.hits = cardState.hits;
        card.cohesionFailed = cardState.cohesionFailed;
        card.movesThisTurn = cardState.movesThisTurn;
        card.movedThisTurn = cardState.movedThisTurn;
        card.attackedThisTurn = cardState.attackedThisTurn;
        card.outOfSupply = cardState.outOfSupply;
        card.inSixth = cardState.inSixth;
        card.bonusCohesion = cardState.bonusCohesion;
        card.attackedBySSUnitLastTurn = cardState.attackedBySSUnitLastTurn;
        card.hitFromArtilleryAttack = cardState.hitFromArtilleryAttack;

        // The starting grid is restored only when an ID was saved, so otherwise the card keeps its
        // current value.
        if (!string.IsNullOrEmpty(cardState.initialEntryPointID))
        {
            card.initialEntryPoint = gameGrid.getGridWithID(cardState.initialEntryPointID);
        }

        card.Refresh();
    }

    /// <summary>
    /// Creates each global card hidden and adds it to listToAddTo. Before that, it replays the
    /// saved effect of the six famous-general events and of Fuel Shortage.
    /// </summary>
    public void LoadGlobalGridCards(List<object> cardObjectList, GameObject theParent, GridPosition listToAddTo, bool placeImmediately, bool startActive)
    {
        foreach (object cardObject in cardObjectList)
        {
            Card card = CreateCard(cardObject, theParent);

            card.gameObject.SetActive(startActive);

            if (!card.isUnit)
            {
                // Events are matched by their display name. Any other event is only added to the
                // grid, with no effect replayed.
                switch (card.eventData.name)
                {
                    case "Famous General: Gavin":
                    case "Famous General: Clarke":
                    case "Famous General: Middleton":
                    case "Famous General: Bayerlein":
                    case "Famous General: FM Model":
                    case "Famous SS General: Peiper":
                    {
                        CardState eventState;
                        if (GameSetupData.cardStates.TryGetValue(card.eventData.id, out eventState))
                        {
                            // The effect is replayed for the division saved with the event, then
                            // cancelled if the save marks it as negated.
                            gameGrid.PlayFamousGeneralCard(card, eventState.eventSelectedDivision);

                            if (eventState.statNegateFamousGeneral)
                            {
                                gameGrid.NegateFamousGeneralCard(card);
                            }
                        }
                        break;
                    }
                    case "Fuel Shortage":
                    {
                        CardState eventState;
                        if (GameSetupData.cardStates.TryGetValue(card.eventData.id, out eventState))
                        {
                            gameGrid.PlayFuelShortageCard(card, eventState.eventSelectedDivision);

                            if (eventState.statIgnoreFuelShortage)
                            {
                                // Fuel Shortage is cancelled through its stat modifier, while
                                // generals are cancelled through the card.
                                gameGrid.NegateFuelShortage(card.eventData.statModifierToPlay);
                            }
                        }
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }

            if (listToAddTo != null)
            {
                listToAddTo.AddCardToArea(card);
            }
        }
    }

    /// <summary>
    /// Creates one hidden card and puts it into the allied or axis hand according to the card's own
    /// side. It does not take the card out of any deck.
    /// </summary>
    public void LoadNewCard(object cardObject)
    {
        Card card = CreateCard(cardObject, sceneParent);

        card.gameObject.SetActive(false);

        bool isAllied = card.isAllied;

        if (isAllied)
        {
            alliedHandGrid.AddCardToArea(card);
        }
        else
        {
            axisHandGrid.AddCardToArea(card);
        }
    }

    /// <summary>
    /// Removes the object from the deck of its own side, using the allied flag of whichever of the
    /// four types it is. Objects of any other type are ignored.
    /// </summary>
    public void RemoveObjectFromDeck(object card)
    {
        if (card.GetType() == typeof(CardData))
        {
            CardData data = card as CardData;
            if (data.isAllied)
            {
                alliedDeckGrid.RemoveCardFromArea(card);
            }
            else
            {
                axisDeckGrid.RemoveCardFromArea(card);
            }
        }
        else if (card.GetType() == typeof(EventCardData))
        {
            EventCardData data = card as EventCardData;
            if (data.isAllied)
            {
                alliedDeckGrid.RemoveCardFromArea(card);
            }
            else
            {
                axisDeckGrid.RemoveCardFromArea(card);
            }
        }
        else if (card.GetType() == typeof(Card))
        {
            Card data = card as Card;
            if (data.isAllied)
            {
                alliedDeckGrid.RemoveCardFromArea(card);
            }
            else
            {
                axisDeckGrid.RemoveCardFromArea(card);
            }
        }
        else if (card.GetType() == typeof(TerrainCardData))
        {
            TerrainCardData data = card as TerrainCardData;
            if (data.isAllied)
            {
                alliedDeckGrid.RemoveCardFromArea(card);
            }
            else
            {
                axisDeckGrid.RemoveCardFromArea(card);
            }
        }
    }

    /// <summary>
    /// Deals up to three random cards from each half of the axis deck that is being played. It
    /// stops early when a half runs out, for example a half with two cards left deals two. These
    /// deals are always animated.
    /// </summary>
    public void DealGerman()
    {
        int deckCountN = 0;
        int deckCountS = 0;

        if (playingNorth)
        {
            List<object> cards = new List<object>();
            List<object> northCards = axisDeckGrid.cards.FindAll(Nuts_GridPosition.FindIsNorth);

            for (int i = 0; i < 3; i++)
            {
                if (northCards.Count > 0)
                {
                    object currentCard = northCards[Random.Range(0, northCards.Count)];
                    cards.Add(currentCard);
                    northCards.Remove(currentCard);
                }
            }

            // The real number drawn is kept, so the delays below cover only the cards that were
            // actually dealt.
            deckCountN = cards.Count;

            HandleAxisCards(cards, true);
        }

        if (playingSouth)
        {
            List<object> cards = new List<object>();
            List<object> southCards = axisDeckGrid.cards.FindAll(Nuts_GridPosition.FindIsSouth);

            for (int i = 0; i < 3; i++)
            {
                if (southCards.Count > 0)
                {
                    object currentCard = southCards[Random.Range(0, southCards.Count)];
                    cards.Add(currentCard);
                    southCards.Remove(currentCard);
                }
            }

            deckCountS = cards.Count;

            // The south deal waits until the north animation is finished, using the delay for the
            // north count on whichever animator deals to the German side.
            if (playingNorth)
            {
                float northDelay = 0.0f;

                if (AI.isAllied)
                {
                    northDelay = playerAnim.GetSetDelay(deckCountN);
                }
                else
                {
                    northDelay = enemyAnim.GetSetDelay(deckCountN);                    
                }

                HandleAxisCards(cards, true, northDelay);
            }
            else
            {
                HandleAxisCards(cards, true, 0.0f);
            }
        }

        // Input is blocked until the combined delay for both counts has passed, with 0 for a half
        // that is not played.
        if (playingNorth && playingSouth)
        {
            if (AI.isAllied)
            {
                playerAnim.EnableInputBlocker();
                playerAnim.SetTotalDelay(deckCountN, deckCountS);
                playerAnim.DisableInputBlockerAfterSeconds(playerAnim.totalDelay);
            }
            else
            {
                enemyAnim.EnableInputBlocker();
                enemyAnim.SetTotalDelay(deckCountN, deckCountS);
                enemyAnim.DisableInputBlockerAfterSeconds(enemyAnim.totalDelay);
            }
        }
        else
        {
            if (AI.isAllied)
            {
                playerAnim.EnableInputBlocker();
                playerAnim.SetTotalDelay(deckCountN, deckCountS);
                playerAnim.DisableInputBlockerAfterSeconds(playerAnim.totalDelay);
            }
            else
            {
                enemyAnim.EnableInputBlocker();
                enemyAnim.SetTotalDelay(deckCountN, deckCountS);
                enemyAnim.DisableInputBlockerAfterSeconds(enemyAnim.totalDelay);
            }
        }
    }

    /// <summary>
    /// Deals the opening allied hand of seven unit or event cards per half being played. Any
    /// terrain drawn on the way does not count toward the seven but is still dealt.
    /// </summary>
    void InitialDealAllied()
    {
        int deckCountN = 0;
        int deckCountS = 0;

        if (playingNorth)
        {
            List<object> cards = new List<object>();
            List<object> northCards = alliedDeckGrid.cards.FindAll(Nuts_GridPosition.FindIsNorth);

            int i = 0;
            // For example, the draws unit, terrain, unit, event, unit, unit, event, unit give
            // seven counted cards and eight dealt cards. The loop also stops early when the half's
            // deck is empty.
            while (i < 7 && northCards.Count > 0)
            {
                object currentCard = northCards[Random.Range(0, northCards.Count)];

                if (HandleAlliedCard(currentCard))
                {
                    ++i;
                }

                cards.Add(currentCard);
                northCards.Remove(currentCard);
            }

            deckCountN = cards.Count;

            // The hand is animated on playerAnim when AI.isAllied is not set. Otherwise the cards
            // go straight into the allied hand, and any terrain is put on the board.
            if (!AI.isAllied)
            {
                playerAnim.StartAnim(cards);
            }
            else
            {
                LoadNewCards(cards, sceneParent, alliedHandGrid, false, false, true);
            }
        }

        if (playingSouth)
        {
            List<object> cards = new List<object>();
            List<object> southCards = alliedDeckGrid.cards.FindAll(Nuts_GridPosition.FindIsSouth);

            int i = 0;
            while (i < 7 && southCards.Count > 0)
            {
                object currentCard = southCards[Random.Range(0, southCards.Count)];

                if (HandleAlliedCard(currentCard))
                {
                    ++i;
                }

                cards.Add(currentCard);
                southCards.Remove(currentCard);
            }

            deckCountS = cards.Count;

            // When both halves are dealt, the south animation starts after the delay for the north
            // count.
            if (!AI.isAllied)
            {
                if (playingNorth)
                {
                    playerAnim.StartAnim(cards, playerAnim.GetSetDelay(deckCountN));
                }
                else
                {
                    playerAnim.StartAnim(cards);
                }
            }
            else
            {
                LoadNewCards(cards, sceneParent, alliedHandGrid, false, false, true);
            }
        }

        // Input blocking and the coroutine apply only when the allied deal was animated. The total
        // delay covers both halves' dealt counts.
        if (!AI.isAllied)
        {
            playerAnim.EnableInputBlocker();
            playerAnim.SetTotalDelay(deckCountN, deckCountS);
            playerAnim.DisableInputBlockerAfterSeconds(playerAnim.totalDelay);

            AI ai = FindObjectOfType<AI>();

            if (ai != null)
            {
                StartCoroutine(ai.DecideTerrainPlacementAfterDelay(playerAnim.totalDelay));
            }
        }
    }

    /// <summary>
    /// Returns true for unit and event data and false for terrain data or any other type.
    /// InitialDealAllied uses it to decide whether a drawn card counts toward the seven.
    /// </summary>
    private bool HandleAlliedCard(object card)
    {
        if (card.GetType() == typeof(CardData))
        {
            return true;
        }
        else if (card.GetType() == typeof(TerrainCardData))
        {
            return false;
        }
        else if (card.GetType() == typeof(EventCardData))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Refills each allied half from its deck at the start of the American draw phase. A half with
    /// up to 4 cards in hand is drawn up to 7, and a half with more gets 2 cards. For example, 3 in
    /// hand draws 4, 4 draws 3 and 5 draws 2, all limited by what is left in the deck.
    /// </summary>
    public void DealAllied()
    {
        int deckCountN = 0;
        int deckCountS = 0;

        if (playingNorth)
        {
            List<object> cards = new List<object>();

            // Only cards of this half already in the allied hand are counted, so each half is
            // topped up on its own.
            int alliedHandCountN = alliedHandGrid.FindAllCount(Nuts_GridPosition.FindIsNorth);

            if (alliedHandCountN <= 4)
            {
                deckCountN = 7 - alliedHandCountN;
            }
            else
            {
                deckCountN = 2;
            }

            List<object> northCards = alliedDeckGrid.cards.FindAll(Nuts_GridPosition.FindIsNorth);

            for (int i = 0; i < deckCountN; ++i)
            {
                if (northCards.Count > 0)
                {
                    object currentCard = northCards[Random.Range(0, northCards.Count)];
                    cards.Add(currentCard);
                    northCards.Remove(currentCard);
                }
            }

            deckCountN = cards.Count;

            // A half with nothing to deal starts no animation. Its count stays 0, so it adds no
            // delay.
            if (cards.Count > 0)
            {
                if (AI.isAllied)
                {
                    enemyAnim.StartAnim(cards);
                }
                else
                {
                    playerAnim.StartAnim(cards);
                }
            }
        }

        if (playingSouth)
        {
            List<object> cards = new List<object>();

            int alliedHandCountS = alliedHandGrid.FindAllCount(Nuts_GridPosition.FindIsSouth);

            if (alliedHandCountS <= 4)
            {
                deckCountS = 7 - alliedHandCountS;
            }
            else
            {
                deckCountS = 2;
            }

            List<object> southCards = alliedDeckGrid.cards.FindAll(Nuts_GridPosition.FindIsSouth);

            for (int i = 0; i < deckCountS; ++i)
            {
                if (southCards.Count > 0)
                {
                    object currentCard = southCards[Random.Range(0, southCards.Count)];
                    cards.Add(currentCard);
                    southCards.Remove(currentCard);
                }
            }

            deckCountS = cards.Count;

            // The south animation is offset by the north count's delay so that the two deals run
            // one after the other.
            if (cards.Count > 0)
            {
                if (AI.isAllied)
                {
                    if (playingNorth)
                    {
                        enemyAnim.StartAnim(cards, enemyAnim.GetSetDelay(deckCountN));
                    }
                    else
                    {
                        enemyAnim.StartAnim(cards);
                    }
                }
                else
                {
                    if (playingNorth)
                    {
                        playerAnim.StartAnim(cards, enemyAnim.GetSetDelay(deckCountN));
                    }
                    else
                    {
                        playerAnim.StartAnim(cards);
                    }
                }
            }
        }

        // Input is blocked on the same animator that dealt the cards, for the combined delay of
        // both halves.
        if (AI.isAllied)
        {
            enemyAnim.EnableInputBlocker();
            enemyAnim.SetTotalDelay(deckCountN, deckCountS);
            enemyAnim.DisableInputBlockerAfterSeconds(enemyAnim.totalDelay);
        }
        else
        {
            playerAnim.EnableInputBlocker();
            playerAnim.SetTotalDelay(deckCountN, deckCountS);
            playerAnim.DisableInputBlockerAfterSeconds(playerAnim.totalDelay);
        }
    }

    /// <summary>
    /// Checks the event conditions again for every card in the axis hand that the armored-engineer
    /// finder matches. The foreach casts each match to Card.
    /// </summary>
    public void ReEvaluateBridgeCards()
    {
        List<object> cards = axisHandGrid.FindAll(Nuts_GridPosition.FindArmoredEngineerCards);
        if (cards != null && cards.Count > 0)
        {
            foreach (Card card in cards)
            {
                card.EvaluateEventConditions(false, null, null);
            }
        }
    }

    /// <summary>
    /// Does the same for the allied hand, using the bridge-demolition finder.
    /// </summary>
    public void ReEvaluateBridgeDemolitionCards()
    {
        List<object> cards = alliedHandGrid.FindAll(Nuts_GridPosition.FindBridgeDemolitionCards);
        if (cards != null && cards.Count > 0)
        {
            foreach (Card card in cards)
            {
                card.EvaluateEventConditions(false, null, null);
            }
        }
    }
}
