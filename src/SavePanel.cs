/*
 * Lists four save slots and writes the game to the chosen one. The GameSaveLoad instance is found
 * in the scene lazily and cached, and every handler repeats the lookup so it works even if the
 * panel was never displayed first. After a save, the pause screen is shown again and this panel
 * hides itself.
 */
using UnityEngine;

public class SavePanel : MonoBehaviour
{
    GameSaveLoad gameSaveLoad;
    public PauseScreenManager pauseScreenManager;
    public UILabel save1, save2, save3, save4;

    public void OnDisplaySave()
    {
        if (gameSaveLoad == null)
        {
            gameSaveLoad = FindObjectOfType<GameSaveLoad>();
        }

        // Slot numbers 1 to 4 map directly onto the four labels and the four save handlers.
        save1.text = gameSaveLoad.GetDescriptionString(1);
        save2.text = gameSaveLoad.GetDescriptionString(2);
        save3.text = gameSaveLoad.GetDescriptionString(3);
        save4.text = gameSaveLoad.GetDescriptionString(4);

        gameObject.SetActive(true);
    }

    public void HidePanel()
    {
        gameObject.SetActive(false);
    }

    public void OnSaveOne()
    {
        if (gameSaveLoad == null)
        {
            gameSaveLoad = FindObjectOfType<GameSaveLoad>();
        }

        gameSaveLoad.OnSave(1);
        pauseScreenManager.OnDisplay();
        HidePanel();
    }
    public void OnSaveTwo()
    {
        if (gameSaveLoad == null)
        {
            gameSaveLoad = FindObjectOfType<GameSaveLoad>();
        }

        gameSaveLoad.OnSave(2);
        pauseScreenManager.OnDisplay();
        HidePanel();
    }
    public void OnSaveThree()
    {
        if (gameSaveLoad == null)
        {
            gameSaveLoad = FindObjectOfType<GameSaveLoad>();
        }

        gameSaveLoad.OnSave(3);
        pauseScreenManager.OnDisplay();
        HidePanel();
    }
    public void OnSaveFour()
    {
        if (gameSaveLoad == null)
        {
            gameSaveLoad = FindObjectOfType<GameSaveLoad>();
        }

        gameSaveLoad.OnSave(4);
        pauseScreenManager.OnDisplay();
        HidePanel();
    }
}
