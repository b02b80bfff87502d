using UnityEngine;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Saves a game into the slot file "Data" plus the slot number and reads it back into the static
/// fields of GameSetupData. Each value is stored under its own tag, addressed as file + "?tag=" +
/// tag.
/// </summary>
public class GameSaveLoad : MonoBehaviour
{
    /*Describes the file & structure versions for storage.
     * File Version = The version needs to be the same as the Tag suffix, e.g. Data1 for fileVersion 1.
     * Storage Version = A number to describe different versioning of 'Structure' Versions on the same file version. Useful for adding to existing savge game filess without updating the game version number (e.g. Beta Testing).
     * Storage versions are not currently used, but can be added as fields to specify which additional fields are available to be loaded if they differ between versions.
     * Nb: An Additional field might be "bool cardsSaved" which can be used to check if entire lists of visual cards are saved, if that changes in future versions.
     * By including the Storage Version in the possible fields of the same File Verison it allows for us to use the same general file pattern of saving but only store fields we need.
     */
    int fileVersion = 1;


    /// <summary>
    /// Slot 3 gives the file name "Data3". FileExists, GetDescriptionString, OnLoad and OnSave all
    /// build the name this way.
    /// </summary>
    static string filename = "Data"; //By Default, saving will use this filename; filename + number in here, will result in the saveSlot selected.

    //-------------------------------------- FIELDS -------------------------//



    /* Each Tag Used is an identifier to its underlying type. Defining it allows for us to use one to describe the 'section' of data we're saving, using loadAll to load into an STL type container
     * e.g. if the Tag is "northString", next to it its value will be defined automatically:
     * For an STL type this will first load the type returned with <bool> and then we save that type into a loaded dictionary or another type of object.
     * The underlying types need accessors once loaded, since we have defined a 'loadAll' for the file path, we can Load<TypeToLoad> on the object our storage is within, using the Tag to get the value out of the Object.
     * Essentially for any value loaded that is not primitive,  we define a copy a type from what was serialized before reference to each type has been preserved.
     * Functions below, such as SaveCardData, will assist where looping through lists is required.
     */


    //---------------GAME SETUP FIELD TAGS

    static string northString = "north";
    static string southString = "south";
    static string aiString = "ai";
    static string phaseString = "phase";
    static string daysString = "days";
    static string playerDeckString = "playerDeck";
    static string opponentDeckString = "opponentDeck";
    static string alliedHandString = "alliedHand";
    static string axisHandString = "axisHand";
    static string gameGridString = "gameGrid";
    static string activeGridsString = "activeGrids";
    static string sixthString = "sixthGrid";
    static string deadString = "deadGrid";
    /// <summary>
    /// This holds the same text as gameGridString. The global list is stored under the bare prefix,
    /// while each active grid's list appends the grid's object name to it.
    /// </summary>
    static string globalString = "gameGrid";
    static string weatherClearString = "weatherClear";
    static string weatherMudString = "weatherMud";
    static string weatherFogString = "weatherFog";
    /// <summary>
    /// The stored tag text is "fileVersion". Saves already written keep this text, so changing it
    /// stops OnLoad from finding their version.
    /// </summary>
    static string storageVersionString = "fileVersion";
    static string saveDescriptionString = "saveDescription";
    /// <summary>
    /// The card id is appended, giving one CardState tag per card.
    /// </summary>
    static string cardStateString = "cardState_";
    static string firstDayString = "firstDay";
    static string alliedInfantryEliminatedFirstTurnString = "alliedEliminated";
    static string gridStateString = "gridState_";
    static string malmedyMassacreInPlayString = "malmedyMassacreInPlay";
    static string boundaryConfusionSourceIDString = "boundaryConfusionSourceID";
    static string boundaryConfusionString = "boundaryConfusion";

    //----------------Helpers for 'TagExists' checks

    static string tagString = "?tag=";


    //--------------------------- METHODS ----------------------//


    /* Checks for a Save Game File in Slot */
    public bool FileExists(int fileNumber)
    {

        if (ES2.Exists(filename + fileNumber.ToString()))
        {
            return true;
        }

        return false;
    }

    /* Returns from file a short description, minus colour code, of the game state. Note: With the way scene change is, the colour wont show even for hidden savegames. */
    public string GetDescriptionString(int fileNumber)
    {
        // Returns the description text exactly as OnSave wrote it, NGUI colour markup included.
        if(ES2.Exists(filename + fileNumber.ToString()))
        {
            return ES2.Load<string>(filename + fileNumber.ToString() + tagString + saveDescriptionString);
        }
        else
        {
            // Shown for a slot that has no file.
            return "Empty Save Slot " + fileNumber.ToString();
        }
    }

    /*  OnLoad: loads game state information into static saved data objects, which persist throughout the GameBoard level load (where this depends on GameSetupData) 
     *  cardStates after save are cardStates currently in play only and also updated before Onsave is called so if cards are destory when they die isntances dont exist to have their state saved
     * AttackModifier history probably isnt necesarry to acess that way, since slightly different triggers that would be hard to check for on savefile load. EG general with battle rageano wont fire on reload since its their turn
     * similar problem would occur on save, Eg battle rageano modifier added at end of allied turn (when SS Karl was declared to be attacking, */
    public void OnLoad(int fileNumber)
    {

        string filenameString = filename + fileNumber.ToString();
        if (ES2.Exists(filenameString))
        {

            // The version is read on its own before LoadAll so that it can decide which tags to
            // expect. Any version other than 1 leaves every GameSetupData field as it was.
            int fileVersionNumber = ES2.Load<int>(filenameString + tagString + storageVersionString);

            /*Depending on the defined versions they could have different fields defined, this allows us to use the same file
             *The checks for differing versions of load can follow this if and the data types used should correspond to the filename_version_type only 
             *This allows us to move quickly between different formats of save files within one game version if needed
             **/
            if (fileVersionNumber == 1)
            {
                ES2Data es2data = ES2.LoadAll(filenameString);

                // Replaced first because LoadCardStates only adds to it. A dictionary left over
                // from an earlier load would make Add throw on repeated ids.
                GameSetupData.cardStates = new Dictionary<string, CardState>();

                GameSetupData.setupPlayAsNorth = es2data.Load<bool>(northString);
                GameSetupData.setupPlayAsSouth = es2data.Load<bool>(southString);
                GameSetupData.setupAlliedAI = es2data.Load<bool>(aiString);
                GameSetupData.loadPhase = es2data.Load<GamePhaseManager.GamePhase>(phaseString);
                GameSetupData.loadDays = es2data.Load<int>(daysString);
                GameSetupData.firstDay = es2data.Load<bool>(firstDayString);
                // The eliminated-infantry list is only written when the game was saved on the
                // first turn, so it is read under the same condition. When the flag is false,
                // alliedInfantryFirstTurnIDS keeps any earlier value.
                if (GameSetupData.firstDay)
                {
                    GameSetupData.alliedInfantryFirstTurnIDS = es2data.LoadList<string>(alliedInfantryEliminatedFirstTurnString);
                }
                GameSetupData.weatherClear = es2data.Load<bool>(weatherClearString);
                GameSetupData.weatherMud = es2data.Load<bool>(weatherMudString);
                GameSetupData.weatherGridsWithFog = es2data.LoadList<string>(weatherFogString);

                GameSetupData.playerDeckIDS = es2data.LoadList<string>(playerDeckString);
                GameSetupData.opponentDeckIDS = es2data.LoadList<string>(opponentDeckString);
                GameSetupData.alliedHandIDS = es2data.LoadList<string>(alliedHandString);
                GameSetupData.axisHandIDS = es2data.LoadList<string>(axisHandString);

                // Rebuilt on each load. A grid whose card list tag is missing, because it was
                // saved with no cards, gets no entry here.
                GameSetupData.gridsIDS = new Dictionary<string, List<string>>();
                GameSetupData.gridStates = es2data.LoadDictionary<string, GridState>(gridStateString);
                List<string> activeGridIds = es2data.LoadList<string>(activeGridsString);
                foreach (var gridid in activeGridIds)
                {
                    // OnSave writes card lists only for grids that hold cards, so this check skips
                    // the empty ones. Grid states still cover every active grid.
                    if (es2data.TagExists(gameGridString + gridid))
                    {
                        List<string> cardList = es2data.LoadList<string>(gameGridString + gridid);

                        GameSetupData.gridsIDS.Add(gridid, cardList);
                        LoadCardStates(cardList, es2data);
                    }
                }
                GameSetupData.malmedyMassacreInPlay = es2data.Load<bool>(malmedyMassacreInPlayString);
                // Both tags are written together, and only when a boundary confusion card was set.
                // When they are absent, the previous IDs stay in GameSetupData.
                if (es2data.TagExists(boundaryConfusionString) && es2data.TagExists(boundaryConfusionSourceIDString)) //If user doesnt set boundary confusion we dont need to save something like *undefined, since wouldnt persist
                {
                    GameSetupData.boundaryConfusionSourceID = es2data.Load<string>(boundaryConfusionSourceIDString);
                    GameSetupData.boundaryConfusionSelectedID = es2data.Load<string>(boundaryConfusionString);
                }

                // The sixth, dead and global lists are only written when they hold cards. A
                // missing tag means an empty list, and it is set explicitly so that a list from an
                // earlier load is not kept.
                if (es2data.TagExists(sixthString))
                {
                    GameSetupData.sixthIDS = es2data.LoadList<string>(sixthString);
                    LoadCardStates(GameSetupData.sixthIDS, es2data);
                }
                else
                {
                    //Id lists need to be instantiated incase a previous savegame held information in them since on the load the card patterns, on next test 
                    GameSetupData.sixthIDS = new List<string>();
                }
                if (es2data.TagExists(deadString))
                {
                    GameSetupData.deadIDS = es2data.LoadList<string>(deadString);
                    LoadCardStates(GameSetupData.deadIDS, es2data);
                }
                else
                {
                    GameSetupData.deadIDS = new List<string>();
                }

                // Reset before the check for the same reason as the sixth and dead lists.
                GameSetupData.globalIDS = new List<string>();
                if(es2data.TagExists(globalString))
                {
                    GameSetupData.globalIDS = es2data.LoadList<string>(globalString);
                    LoadCardStates(GameSetupData.globalIDS, es2data);
                }
                
            }
        }


    }

    /*Updates the saveState Object (static) objects from GameSetupData with values from card State saved gameObjects instances into the static Dictionary CardState of the object 
     * */
    void LoadCardStates(List<string> cardIDList, ES2Data es2data)
    {
        // Copies the saved CardState of each listed id into GameSetupData.cardStates, and skips
        // ids that have no saved state. Dictionary.Add throws if an id is already present, so one
        // id must not appear in two loaded lists.
        if (cardIDList == null || cardIDList.Count == 0)
            return;
        if (es2data == null)
            return;
        foreach (var id in cardIDList)
        {
            if (es2data.TagExists(cardStateString + id))
                GameSetupData.cardStates.Add(id, es2data.Load<CardState>(cardStateString + id));
        }
    }

    /* SaveCardData - creates a card state object for the card object passed to the function. Defines values using the card to match up since we do not want to serialize monobehavior field data as bulk.
     * Where Identifiers ID's for things are needed, we will use a 'Name'property of the gameObject.
     *  @filenameString param is expected to include file tags (e.g. .txt)&tag string 
     * Nb: we can have this return the file name, if where we save into would expect a change from a retrieval of card or another source
     * Currently having huntings state is deemed not required since any game in play (component card state part of the serialized object)
     * At end of turn for Axis/allies, hunting state is removed.
     * In normal setup, Card state will only pertain to its finished state, such as whether its defending, moved out, attacked (mostly).
     * AttackedWithNoMovementLeft is not saved, since the isAttacked field is saved 
     * */
    private void SaveCardData(string filenameString, object theObject)
    {
        // Only exact Card instances are saved. Any other object in a grid, such as a data object
        // or a subclass, writes no state.
        System.Type theObjectType = theObject.GetType();

        if (theObjectType == typeof(Card))
        {
            Card c_theObject = (theObject as Card);

            CardState theState = new CardState();

            //Save the different states
            theState.movesThisTurn = c_theObject.movesThisTurn;
            theState.movedThisTurn = c_theObject.movedThisTurn;
            theState.attackedThisTurn = c_theObject.attackedThisTurn;
            theState.cohesionFailed = c_theObject.cohesionFailed; //Does  a division automatically fail to attack after failing Cohesion?
                                                                  /*Reset at End Of Turn within card*/
            theState.attackedBySSUnitLastTurn = c_theObject.attackedBySSUnitLastTurn;
            /*If a Artillery unit has been attacked with a hit. Check for when divisional cohesion is lost.*/
            theState.hitFromArtilleryAttack = c_theObject.hitFromArtilleryAttack;
            theState.outOfSupply = c_theObject.outOfSupply;
            theState.eventSelectedDivision = c_theObject.eventSelectedDivision;
            /*Check if the card is in the 6th grid*/
            theState.inSixth = c_theObject.inSixth;
            theState.bonusCohesion = c_theObject.bonusCohesion;
            theState.hits = c_theObject.hits;

            theState.terrainType = c_theObject.terrainType;

            //Save Pointers as Ids
            if (c_theObject.eventGridSelection != null)
            {
                // Scene references are stored as GameObject names, so the load side has to find
                // them again by name. A null reference leaves the ID at its default.
                theState.eventGridSelectionID = c_theObject.eventGridSelection.gameObject.name;
            }
            if (c_theObject.eventAdjacentGridSelection != null)
            {
                theState.eventAdjacentGridSelectionID = c_theObject.eventAdjacentGridSelection.gameObject.name;
            }


            if (c_theObject.initialEntryPoint != null)
            {
                theState.initialEntryPointID = c_theObject.initialEntryPoint.gameObject.name;
            }

            if (c_theObject.cardModifier != null)
            {
                // Only the count of advance-into-occupied modifiers is kept.
                theState.occupiedModifiers = c_theObject.cardModifier.GetAdvanceIntoOccupiedModifierCount();
            }

            // statSourceIDS stays unset when the card has no stat modifiers. Modifiers without a
            // source card id are dropped rather than saved as empty entries.
            if (c_theObject.cardModifier != null && c_theObject.cardModifier.statModifiers != null && c_theObject.cardModifier.statModifiers.Count > 0)
            {
                theState.statSourceIDS = new List<string>();
                foreach(var mod in c_theObject.cardModifier.statModifiers)
                {
                    if(!string.IsNullOrEmpty(mod.sourceCardID))
                    {
                        theState.statSourceIDS.Add(mod.sourceCardID);
                    }
                }
            }

            
            if(c_theObject.eventData != null)
            {
                if (c_theObject.eventData.statModifierToPlay != null)
                {
                    // These flags are only ever set to true here; a fresh CardState supplies the
                    // false case.
                    if (c_theObject.eventData.statModifierToPlay.negateFamousGeneral == true)
                    {
                        theState.statNegateFamousGeneral = true;
                    }
                    if (c_theObject.eventData.statModifierToPlay.ignoreFuelShortage == true)
                    {
                        theState.statIgnoreFuelShortage = true;
                    }
                }

                theState.disposalPhase = c_theObject.eventData.disposalPhase;
            }
            
            // LoadCardStates looks states up by the ids in the saved grid lists, so c_theObject.id
            // must match the id that GetCardIDList gives for this card.
            ES2.Save<CardState>(theState, filenameString + tagString + cardStateString + c_theObject.id);



        }
    }

    /* Call where we need to save game state IN file for a game to be able to be loaded from using the fileNumber 
     * Overrides the current file where it exists.
     * Returns statefulness 
     * Viewer Data currently assumed to be always reinitialised.
    */
    public bool OnSave(int fileNumber)
    {
        // Writes the whole game into the slot and always returns true.
        string save_filename = filename + fileNumber.ToString();

        // The old file is deleted first because optional tags (sixth, dead, global, boundary
        // confusion, first-turn list) are only written when they apply. Without the delete, tags
        // left by an older save in this slot would be read back by OnLoad.
        if (ES2.Exists(save_filename))
        {
            ES2.Delete(save_filename);
        }


        // These three managers are used without null checks, so saving needs a GamePhaseManager,
        // DeckManagers and GameGridManager in the scene.
        GamePhaseManager todaymanager = FindObjectOfType<GamePhaseManager>();
        DeckManagers deckManager = FindObjectOfType<DeckManagers>();
        GameGridManager gameGridManager = FindObjectOfType<GameGridManager>();

        // Written first so that OnLoad can read the version before loading the rest.
        ES2.Save<int>(fileVersion, save_filename + tagString + storageVersionString);

        System.DateTime now = System.DateTime.Now;
        // "f" gives the long date with a short time in the current culture. The NGUI colour markup
        // opened here is closed by "[-]" at the end of the description.
        string description = "Save " + fileNumber + " : " + now.ToString("f") + "\n[B4A77FFF]"; //Maybe add a colour so a highlight is made, with the timestamp (From PC).
        // Both halves set means the full map. Otherwise a false north flag is shown as South.
        if (GameSetupData.setupPlayAsNorth && GameSetupData.setupPlayAsSouth)
        {
            description += "Full Map - ";
        }
        else if (GameSetupData.setupPlayAsNorth)
        {
            description += "North - ";
        }
        else
        {
            description += "South - ";
        }
        // setupAlliedAI true means the computer plays Allied, so the player is Axis.
        if (GameSetupData.setupAlliedAI)
        {
            description += "Axis - "; //Axis would be the perspective from view from loading the game, since its from the top?
        }
        else
        {
            description += "Allied - ";
        }
        description += todaymanager.days.ToString() + " days left[-]";
        ES2.Save<string>(description, save_filename + tagString + saveDescriptionString);


        ES2.Save<bool>(GameSetupData.setupPlayAsNorth, save_filename + tagString + northString);
        ES2.Save<bool>(GameSetupData.setupPlayAsSouth, save_filename + tagString + southString);
        ES2.Save<bool>(GameSetupData.setupAlliedAI, save_filename + tagString + aiString);
        ES2.Save<GamePhaseManager.GamePhase>(todaymanager.phase, save_filename + tagString + phaseString);
        ES2.Save<int>(todaymanager.days, save_filename + tagString + daysString);
        // On load, firstDay decides whether the list below is read, so both are written from the
        // same isFirstTurn value.
        ES2.Save<bool>(todaymanager.isFirstTurn, save_filename + tagString + firstDayString);
        //Only saved on the first turn, since that is the only time they are needed
        if (todaymanager.isFirstTurn)
        {
            List<string> alliedInfantryIDS = new List<string>();
            foreach(Card c in todaymanager.alliedInfantryEliminatedFirstTurn)
            {
                alliedInfantryIDS.Add(c.id);
            }
            ES2.Save<string>(alliedInfantryIDS, save_filename + tagString + alliedInfantryEliminatedFirstTurnString);
        }
        
        ES2.Save<bool>(todaymanager.weatherManager.WeatherClear, save_filename + tagString + weatherClearString);
        ES2.Save<bool>(todaymanager.weatherManager.mud, save_filename + tagString + weatherMudString);
        List<string> weatherFogNames = new List<string>();
        // Fog tiles are stored by GameObject name.
        foreach (var pos in todaymanager.weatherManager.fogTile)
        {
            weatherFogNames.Add(pos.gameObject.name);
        }
        ES2.Save<string>(weatherFogNames, save_filename + tagString + weatherFogString);

        AttackSetupManager ass = FindObjectOfType<AttackSetupManager>();
        // Without an AttackSetupManager in the scene, neither the malmedy tag nor the boundary
        // confusion tags are written.
        if (ass != null)
        {
            ES2.Save<bool>(ass.malmedyMassacreInPlay, save_filename + tagString + malmedyMassacreInPlayString);
            if (ass.boundaryConfusionCard != null)
            {
                // The selected card's id goes under boundaryConfusionString and
                // boundaryConfusionCardID under the source tag. OnLoad reads them back into the
                // Selected and Source fields respectively.
                ES2.Save<string>(ass.boundaryConfusionCard.id, save_filename + tagString + boundaryConfusionString);
                ES2.Save<string>(ass.boundaryConfusionCardID, save_filename + tagString + boundaryConfusionSourceIDString);
            }
        }

        List<string> playerDeckList = deckManager.playerDeckGrid.GetCardIDList();
        ES2.Save<string>(playerDeckList, save_filename + tagString + playerDeckString);

        List<string> opponentDeckList = deckManager.opponentDeckGrid.GetCardIDList();
        ES2.Save<string>(opponentDeckList, save_filename + tagString + opponentDeckString);

        List<string> alliedHandList = deckManager.alliedHandGrid.GetCardIDList();
        ES2.Save<string>(alliedHandList, save_filename + tagString + alliedHandString);

        List<string> axisHandList = deckManager.axisHandGrid.GetCardIDList();
        ES2.Save<string>(axisHandList, save_filename + tagString + axisHandString);

        //We will have to save all cards, since any object could have been moved into one of the general card grids while in Game Play.
        //We are limited to within the activeGrids as a one round save/load works within the Gameboard level only   
        //Also have to save the grids into file path of the save as ById for all the lists containing card ids to store them.
        List<string> activeGridsStringList = new List<string>();
        Dictionary<string, GridState> gridStates = new Dictionary<string, GridState>();
        // Every active grid gets a GridState and a name in activeGridsStringList, but a card list
        // and card states only when it holds cards. Two active grids with the same object name
        // would make gridStates.Add throw.
        foreach (var nutsGridPos in gameGridManager.activeGrids)
        {
            var row = nutsGridPos.gridPosition;
            var cardIDList = row.GetCardIDList();

            activeGridsStringList.Add(nutsGridPos.gameObject.name);
            if (cardIDList != null && cardIDList.Count > 0)
            {
                ES2.Save<string>(cardIDList, save_filename + tagString + gameGridString + nutsGridPos.gameObject.name);
                foreach (var card in row.cards)
                {
                    SaveCardData(save_filename, card);
                }
            }

            ///Individual Grid States are saved for specific gridState's -
            GridState currentGridState = new GridState();
            // Only the number of traffic jam indicators is kept, not the indicators themselves.
            currentGridState.trafficJamCount = nutsGridPos.trafficJamIndicators.Count;
            currentGridState.oneCardMovedOut = nutsGridPos.oneCardMovedOut;
            currentGridState.bridgeBlown = nutsGridPos.bridgeIsDestroyed;
            currentGridState.canBypass = nutsGridPos.canBypass;
            currentGridState.supplyState = nutsGridPos.GetSupplyState();

            gridStates.Add(nutsGridPos.gameObject.name, currentGridState);
        }

        // Grid states are written as one dictionary keyed by grid name and read back with
        // LoadDictionary.
        ES2.Save<string, GridState>(gridStates, save_filename + tagString + gridStateString);
        ES2.Save<string>(activeGridsStringList, save_filename + tagString + activeGridsString);

        //The rarer cases - 6th, DeadGrid and Global Grid, only saved when they hold cards
        List<string> sixthList = gameGridManager.sixthGrid.gridPosition.GetCardIDList();
        if (sixthList != null && sixthList.Count > 0)
        {
            ES2.Save<string>(sixthList, save_filename + tagString + sixthString);
            foreach (var card in gameGridManager.sixthGrid.gridPosition.cards)
            {
                SaveCardData(save_filename, card);
            }
        }
        List<string> deadList = gameGridManager.deadCards.GetCardIDList();
        if (deadList != null && deadList.Count > 0)
        {
            ES2.Save<string>(deadList, save_filename + tagString + deadString);
            foreach (var card in gameGridManager.deadCards.cards)
            {
                SaveCardData(save_filename, card);
            }
        }
        List<string> globalList = gameGridManager.globalGrid.GetCardIDList();
        if (globalList != null && globalList.Count > 0)
        {
            ES2.Save<string>(globalList, save_filename + tagString + globalString);
            foreach (var card in gameGridManager.globalGrid.cards)
            {
                SaveCardData(save_filename, card);
            }
        }

        return true;
    }

}
