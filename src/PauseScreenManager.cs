/*
 * Handles the pause menu buttons. Each one either swaps which panel is visible or leaves the
 * scene, first clearing the load flag or saving.
 */
using UnityEngine;

public class PauseScreenManager : MonoBehaviour {
	public ObjectivesPanelManager objectivesPanelManager;
	public UILabel objectivesLabel;
	public GameObject settingsPanel;
	public SavePanel savePanel;
	public TutorialPanel helpPanel;
	public GameObject helpTextPanel;
	
	GameSaveLoad gameSaveLoad;
	
	public void OnSurrender()
	{
	    Resources.UnloadUnusedAssets();	
		
		// The scene is reloaded by its current build index after loadFromSave is cleared.
		GameSetupData.loadFromSave = false;
		
		Application.LoadLevel(Application.loadedLevel);
	}

	public void OnResume()
	{
		gameObject.SetActive(false);
	}
	
	public void OnSave()
	{
		gameObject.SetActive(false);
		savePanel.OnDisplaySave();
	}
	
	/// <summary>
	/// Hides the help text and the pause screen, then shows the tutorial. OnHelpText switches back
	/// from the tutorial to the text panel.
	/// </summary>
	public void OnHelp()
	{
				Debug.Log ("on help");
				
		helpTextPanel.SetActive(false);
		gameObject.SetActive(false);
		helpPanel.gameObject.SetActive(true);
	}
	
	public void OnHelpText()
	{

				Debug.Log ("on help text");

		
		helpPanel.OnHide();
		helpTextPanel.SetActive(true);
	}
	public void OnSettings()
	{
		gameObject.SetActive(false);
		settingsPanel.SetActive(true);
	}

	
	/// <summary>
	/// Finds GameSaveLoad on first use, saves with argument 0, then loads the Menus scene.
	/// </summary>
	public void OnHome()
	{
		if (gameSaveLoad == null)
		{
			gameSaveLoad = FindObjectOfType<GameSaveLoad>() as GameSaveLoad;
		}
			
		gameSaveLoad.OnSave(0);
		Application.LoadLevel("Menus");
	}
	
	/// <summary>
	/// The description comes from the objectives panel, which may be inactive here, so the
	/// placement hint is usually absent.
	/// </summary>
	public void OnDisplay()
	{
		gameObject.SetActive(true);
		objectivesLabel.text = "Objectives\n" + objectivesPanelManager.GetDescriptionString();
	}
}
