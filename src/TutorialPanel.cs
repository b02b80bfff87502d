/*
 * Plays the game's tutorial videos on a handheld video player and sizes the panel's option widgets
 * to match a template widget. On Start every option widget copies the template's width and height,
 * and then the table is told to lay itself out again. Each public Play method turns a
 * TutorialVideos value into an index into handheldVideoString and gives the player a playlist with
 * just that entry, while PlayAll gives it a copy of the whole list. OnHide deactivates the panel
 * and unloads unused assets.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TutorialPanel : MonoBehaviour {

	/// <summary>
	/// These values are used as indexes into handheldVideoString, so that array must follow this
	/// order; for example CHANGE_TERRAIN is 6, so PlayChangeTerrain plays handheldVideoString[6].
	/// </summary>
	public enum TutorialVideos {
		BIG_CARD = 0,                     //0
		SIDE_CARD_DETAILS,
		PHASE_INDICATOR,
		UNIT_PLACEMENT,
		MECH_MOVEMENT,
		TERRAIN_EXPLANATION,
		CHANGE_TERRAIN,
		COMBAT_INITIATING,
		COMBAT_COMITTING_UNCOMMITTING,
		COMBAT_BOMBARDMENT,
		COMBAT_ARMOR,
		COMBAT_HIT_ASSIGN,
		SUPPLY,
		COHESION_CHECK,
		ENCIRCLEMENT,
		ALL                               //15
	}
	
	public DesktopVideoPlayer desktopVideoPlayer;
	public HandheldVideoPlayer handheldVideoPlayer;
	public string[] handheldVideoString;
	
	public UIWidget thingToCopy;

   	public List<UIWidget> optionsWidgets;
   	
   	public UITable table;
   
	// Use this for initialization
	void Start () {
	    
	    foreach (UIWidget widget in optionsWidgets )
        {
	         widget.height = thingToCopy.height;
	         widget.width = thingToCopy.width;
	    }
	   
	   // The widget sizes have just changed, so the table is flagged to reposition its rows using
	   // the new sizes.
	   table.repositionNow = true;
	
	}
	
	void PlaySingleVideo(int videoNum) {
		
		handheldVideoPlayer.gameObject.SetActive(true);
		// The player's playlist is replaced by a new one-element array; an index beyond the end of
		// handheldVideoString throws here.
		handheldVideoPlayer.handheldVideoString = new string[]{handheldVideoString[videoNum]};
		handheldVideoPlayer.StartVideo();
	}
	
	public void PlayAll(){
		
		handheldVideoPlayer.gameObject.SetActive(true);
		// The player gets its own copy of the array rather than a shared reference, so later
		// changes to either list do not affect the other.
		handheldVideoPlayer.handheldVideoString = new string[handheldVideoString.Length];
		Array.Copy(handheldVideoString, handheldVideoPlayer.handheldVideoString, handheldVideoString.Length);
		handheldVideoPlayer.StartVideo();
	}
	
	public void PlayBigCard(){
		PlaySingleVideo((int)TutorialVideos.BIG_CARD);
	}
	
	public void PlayChangeTerrain(){
		PlaySingleVideo((int)TutorialVideos.CHANGE_TERRAIN);
	}
	public void PlayCohesionCheck(){
		PlaySingleVideo((int)TutorialVideos.COHESION_CHECK);
	}
	public void PlayCombatArmor(){
	    	PlaySingleVideo((int)TutorialVideos.COMBAT_ARMOR);
	}
	public void PlayCombatBombardment(){
	    	PlaySingleVideo((int)TutorialVideos.COMBAT_BOMBARDMENT);
	}
	public void PlayCombatCommittingUncommitting(){
	    	PlaySingleVideo((int)TutorialVideos.COMBAT_COMITTING_UNCOMMITTING);
	}
	public void PlayHitAssign(){
	    	PlaySingleVideo((int)TutorialVideos.COMBAT_HIT_ASSIGN);
	}
	
	public void PlayInitiating(){
	    	PlaySingleVideo((int)TutorialVideos.COMBAT_INITIATING);
	}
	public void PlayEncirclement(){
	    	PlaySingleVideo((int)TutorialVideos.ENCIRCLEMENT);
	}
	public void PlayMechMovement(){
	   	PlaySingleVideo((int)TutorialVideos.MECH_MOVEMENT);
	}
	public void PlayPhaseIndicator(){
	    	PlaySingleVideo((int)TutorialVideos.PHASE_INDICATOR);
	}
	public void PlaySideCard(){
		PlaySingleVideo((int)TutorialVideos.SIDE_CARD_DETAILS);
	}
	public void PlaySupply(){
		PlaySingleVideo((int)TutorialVideos.SUPPLY);
	}
	public void PlayTerrainExplanation(){
		PlaySingleVideo((int)TutorialVideos.TERRAIN_EXPLANATION);
	}
	public void PlayUnitPlacement(){
		PlaySingleVideo((int)TutorialVideos.UNIT_PLACEMENT);
	}
	
	public void OnHide(){
	    	gameObject.SetActive( false );
	    	// Runs after the panel is hidden, letting Unity free assets that nothing references
	    	// any more.
	    	Resources.UnloadUnusedAssets();
	}
}
