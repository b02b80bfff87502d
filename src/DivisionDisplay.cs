/*
 * Shows a division badge: a nation background sprite plus one numbered sprite, picked from a list
 * indexed by division minus one.
 */
using UnityEngine;
using System.Collections.Generic;

public class DivisionDisplay : MonoBehaviour {
	public UISprite backgroundSprite;
	public List<UISprite> divisionSprites = new List<UISprite>();
	
	public void ShowDivision(int division) {
		// Division 0 hides the badge. Divisions 8 to 26 get the German background, and every other
		// number gets the allied one.
		if(division == 0) {
			ShowDivision(true, 0);
		} else if(division >= 8 && division <= 26) {
			ShowDivision(false, division);
		} else {
			ShowDivision(true, division);
		}
	}
	
	public void ShowDivision(bool allied, int division) {
		
		// Every numbered sprite is cleared first, so only the sprite for the current division
		// stays visible.
		foreach(UISprite divSprite in divisionSprites) {
			divSprite.enabled = false;
		}
		
		if(division == 0) {
			backgroundSprite.enabled = false;
			return;
		} else {
			if(allied) {
				backgroundSprite.spriteName = "HUD_icon_division_USA";
			} else {
				backgroundSprite.spriteName = "HUD_icon_division_Germany";			
			}
			backgroundSprite.enabled = true;
			// divisionSprites must hold at least division entries. For example, division 12
			// enables element 11.
			divisionSprites[division-1].enabled = true;
		}
	}
}
