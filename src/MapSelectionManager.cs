/*
 * Drives a three-way map radio group: each choice tells GameSetupData which map to use, stores its
 * index in selected and lights only its own sprite.
 */
using UnityEngine;

public class MapSelectionManager : MonoBehaviour {

		/// <summary>
		/// 0 is north, 1 is south and 2 is the full map.
		/// </summary>
		public int selected;

		public UISprite northSprite;
		public UISprite southSprite;
		public UISprite fullSprite;

		public GameSetupData gameSetupData;

		// Use this for initialization
		void Start () {

				// Applies the inspector-set index at startup; values other than 0, 1 and 2 leave
				// setup data and sprites untouched.
				switch (selected)
				{
				case 0:
						NorthSelected();
						break;
				case 1:
						SouthSelected();
						break;
				case 2:
						FullSelected();
						break;
				default:
						break;
				}
	}


		public void NorthSelected()
		{
				gameSetupData.SetMapNorth ();
				selected = 0;

				northSprite.spriteName = "menu_option_radiobutton_on";
				southSprite.spriteName = "menu_option_radiobutton_off";
				fullSprite.spriteName = "menu_option_radiobutton_off";
		}

		public void SouthSelected()
		{
				gameSetupData.SetMapSouth ();
				selected = 1;

				southSprite.spriteName = "menu_option_radiobutton_on";
				northSprite.spriteName = "menu_option_radiobutton_off";
				fullSprite.spriteName = "menu_option_radiobutton_off";
	}
	
		public void FullSelected()
		{
				gameSetupData.SetMapFull ();
				selected = 2;
	
				fullSprite.spriteName = "menu_option_radiobutton_on";
				northSprite.spriteName = "menu_option_radiobutton_off";
				southSprite.spriteName = "menu_option_radiobutton_off";
		}
}
