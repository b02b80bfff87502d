/*
 * Keeps game-wide options and the state read from a save slot in static fields, so they outlive
 * scene loads, and stores the animation speed, sound, music and end-turn confirmation choices in a
 * separate settings file through ES2. Awake keeps its GameObject alive across scenes and restores
 * whichever settings tags exist. Each static setter changes the value and writes it back at once.
 * The save-state fields are filled by GameSaveLoad.OnLoad.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

//For Loading from Save, Cards will be instantiated and be updated to these 'Visual' states which we store in static GameCardState within each Card.
//Gameboard is loaded from Cards dictionary, but card states will occur at game phase awake or start 

public class GameSetupData : MonoBehaviour
{
    public static bool setupAlliedAI;
    public static bool setupPlayAsSouth;
    /// <summary>
    /// The map choice is two flags: north alone, south alone, or both true for the full map, as
    /// SetMapFull and GameSaveLoad's description read them. The defaults give the north map.
    /// </summary>
    public static bool setupPlayAsNorth = true;
    public static bool soundOn = true;
    public static bool musicOn = true;
    public static bool endTurnOn = true;
    public static bool randomiseAxisSetup;
    /// <summary>
    /// 0 is slow, 1 normal and 2 fast, matching the three speed setters. It defaults to normal.
    /// </summary>
    public static int animChoice = 1;

    public static bool loadFromSave;
    public static GamePhaseManager.GamePhase loadPhase;
    public static int loadDays;

    public static bool firstDay;
    public static List<string> alliedInfantryFirstTurnIDS;
    public static bool weatherClear;
    public static bool weatherMud;
    public static List<string> weatherGridsWithFog;
    public static bool malmedyMassacreInPlay;
    public static string boundaryConfusionSourceID;
    public static string boundaryConfusionSelectedID;

    public static List<string> playerDeckIDS;
    public static List<string> opponentDeckIDS;
    public static List<string> axisHandIDS;
    public static List<string> alliedHandIDS;
    /// <summary>
    /// Keyed by the grid GameObject's name, each value being the ordered card ids saved for that
    /// grid.
    /// </summary>
    public static Dictionary<string, List<string>> gridsIDS; //active games grids
    public static Dictionary<string, GridState> gridStates;
    public static List<string> sixthIDS;
    public static List<string> deadIDS;
    public static List<string> globalIDS;
    /// <summary>
    /// Keyed by card id. OnLoad replaces it with a new dictionary before filling it.
    /// </summary>
    public static Dictionary<string, CardState> cardStates;
    /// <summary>
    /// The settings file is kept apart from the numbered save slots. Each value sits under its own
    /// "?tag=" key.
    /// </summary>
    static string filename = "Settings.txt";

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        if (ES2.Exists(filename))
        {
            // Each tag is checked on its own, so a settings file that lacks one key leaves that
            // field at its default.
            if (ES2.Exists(filename + "?tag=animChoice"))
            {
                int temp = ES2.Load<int>(filename + "?tag=animChoice");
                // Routing through the setters applies the multiplier and rewrites the stored
                // value. An unknown number falls to normal, so a stored 7 is rewritten as 1.
                switch (temp)
                {
                    case 0:
                        SetAnimSpeedSlow();
                        break;
                    case 1:
                        SetAnimSpeedNormal();
                        break;
                    case 2:
                        SetAnimSpeedFast();
                        break;
                    default:
                        SetAnimSpeedNormal();
                        break;
                }
            }

            if (ES2.Exists(filename + "?tag=soundOn"))
            {
                soundOn = ES2.Load<bool>(filename + "?tag=soundOn");
            }

            if (ES2.Exists(filename + "?tag=musicOn"))
            {
                musicOn = ES2.Load<bool>(filename + "?tag=musicOn");
            }

            if (ES2.Exists(filename + "?tag=endTurnOn"))
            {
                endTurnOn = ES2.Load<bool>(filename + "?tag=endTurnOn");
            }
        }
    }

    public void SetPlayerAllied()
    {
        setupAlliedAI = false;
    }

    public void SetPlayerAxis()
    {
        setupAlliedAI = true;
    }

    public void SetMapNorth()
    {
        setupPlayAsNorth = true;
        setupPlayAsSouth = false;
    }

    public void SetMapSouth()
    {
        setupPlayAsSouth = true;
        setupPlayAsNorth = false;
    }

    public void SetMapFull()
    {
        setupPlayAsNorth = true;
        setupPlayAsSouth = true;
    }

    public void SetRandomiseSetup(bool shouldRandomise)
    {
        randomiseAxisSetup = shouldRandomise;
    }

    public static void SetAnimSpeedSlow()
    {
        animChoice = 0;
        // The multiplier falls as the chosen speed rises: 2.0 slow, 1.5 normal, 0.7 fast.
        AnimationSpeed.animMultiplier = 2.0f;
        ES2.Save(0, filename + "?tag=animChoice");
    }

    public static void SetAnimSpeedNormal()
    {
        animChoice = 1;
        AnimationSpeed.animMultiplier = 1.5f;
        ES2.Save(1, filename + "?tag=animChoice");
    }

    public static void SetAnimSpeedFast()
    {
        animChoice = 2;
        AnimationSpeed.animMultiplier = 0.7f;
        ES2.Save(2, filename + "?tag=animChoice");
    }

    public static void SetSound(bool value)
    {
        // Saved immediately, so the choice persists without any separate save step.
        soundOn = value;
        ES2.Save(soundOn, filename + "?tag=soundOn");
    }

    public static void SetMusic(bool value)
    {
        musicOn = value;
        ES2.Save(musicOn, filename + "?tag=musicOn");
    }

    public static void SetEndConfirm(bool value)
    {
        endTurnOn = value;
        ES2.Save(endTurnOn, filename + "?tag=endTurnOn");
    }
}
