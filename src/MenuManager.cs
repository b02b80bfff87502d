/*
 * Switches the front-end menu between panels kept in one list, showing only the selected one. It
 * starts games or loads saves by setting GameSetupData flags, then loads the game scene behind a
 * loading panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuManager : MonoBehaviour
{
		public  int                   currentPanel;
		public  GameObject   currentSelectedPanel;
		public GameSetupData gameSetupData;
		/// <summary>
		/// Order matters: the Open methods use fixed indices 0 to 8, so the list needs nine panels
		/// in that order.
		/// </summary>
		public List<GameObject> panels;

		public string SKU;

		public TutorialPanel tutorialPanel;

		private string url = "http://www.gamestudio.example/more-games/";
	
		void Start ()
		{
			currentSelectedPanel = panels[currentPanel];
			OpenCurrentPanel();
						
		}

	  public void OpenCurrentPanel()
	  {
		// Deactivates every panel but the selected one, so at most one is visible.
		foreach(GameObject gameObj in panels)
		{
			gameObj.SetActive(gameObj == currentSelectedPanel);
		}
	  }

		public void OpenMainMenu()
		{
			currentPanel = 0;
			currentSelectedPanel = panels[currentPanel];
			OpenCurrentPanel();
		}

		public void OpenMapChoice()
		{
			currentPanel = 1;
			currentSelectedPanel = panels[currentPanel];
			OpenCurrentPanel ();
		}

		public void OpenSideChoice()
		{
				// The side choice opens only once the saved tutorialPlayed flag is true; otherwise
				// the full tutorial plays instead.
				if (ES2.Exists ("tutorialPlayed") && ES2.Load<bool>("tutorialPlayed"))
				{
						currentPanel = 2;
						currentSelectedPanel = panels [currentPanel];
						OpenCurrentPanel ();
				}
				else
				{
				
						tutorialPanel.PlayAll ();
				}
		}

   

		public void OpenCreditsPanel()
		{
			currentPanel = 3;
			currentSelectedPanel = panels[currentPanel];
			OpenCurrentPanel();
		}		

		public void OpenSettingsPanel(int panelNumber)
		{
			currentPanel = 4;
			currentSelectedPanel = panels[currentPanel];
			OpenCurrentPanel();
		}

		public void OpenLoadPanel()
		{
			currentPanel = 5;
			currentSelectedPanel = panels[currentPanel];
			OpenCurrentPanel();
		}

		public void OpenHelpPanel()
		{
				currentPanel = 6;
				currentSelectedPanel = panels[currentPanel];
				OpenCurrentPanel ();
		}

		private void OpenLoadingScreenPanel()
		{
				currentPanel = 7;
				currentSelectedPanel = panels [currentPanel];
				OpenCurrentPanel ();

				StartCoroutine (LoadGame ());
		}

		public void OpenHelpRulesPanel()
		{
				currentPanel = 8;
				currentSelectedPanel = panels [currentPanel];
				OpenCurrentPanel ();
		}

		/// <summary>
		/// Unloads unused assets before the asynchronous load of the Game scene, and the coroutine
		/// waits until the load finishes.
		/// </summary>
		private IEnumerator LoadGame()
		{
				Resources.UnloadUnusedAssets();
				
				AsyncOperation async = Application.LoadLevelAsync ("Game");     
			yield return async;
		}


		public void StartGame()
		{
				gameSetupData.SetRandomiseSetup (false);
				// loadFromSave is static, so it keeps its value across the scene load.
				GameSetupData.loadFromSave = false;
				OpenLoadingScreenPanel ();
		}

		public void StartGameRandomised()
		{
				gameSetupData.SetRandomiseSetup (true);
				GameSetupData.loadFromSave = false;
				OpenLoadingScreenPanel ();
		}
		
	public void LoadGame(int fileNumber)
	{
				GameSaveLoad saveLoader = FindObjectOfType<GameSaveLoad> ();
				// A missing save slot returns quietly and leaves the menu unchanged.
				if (!saveLoader.FileExists(fileNumber))
				{
						return;
				}
				saveLoader.OnLoad(fileNumber);

				GameSetupData.loadFromSave = true;
				OpenLoadingScreenPanel ();
	}

		public void LoadResume()
		{
				GameSaveLoad saveLoader = FindObjectOfType<GameSaveLoad> ();
				// Resume always reads slot 0.
				if (!saveLoader.FileExists(0))
				{
						return;
				}
				saveLoader.OnLoad(0);
				
				GameSetupData.loadFromSave = true;
				OpenLoadingScreenPanel ();
		}

	public void OpenMoreGames()
	{
		Resources.UnloadUnusedAssets();

		// Unlike LoadGame, this loads the MoreGames scene synchronously.
		Application.LoadLevel ("MoreGames");
	}

	public void QuitGame()
	{
		Application.Quit();
	}
}
