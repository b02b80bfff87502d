/*
 * Tracks the game's weather, which is clear or foul, plus mud and heavy fog on grid positions. It
 * keeps the particle effects, the indicator sprite, its tooltip and the airstrike and airdrop
 * flags in step with that weather. When a save is being loaded, Start restores the state from
 * GameSetupData; otherwise it applies the WeatherClear value set in the inspector. Fogged grids
 * are kept in fogTile, and fogGraphicsList holds the objects for each grid that are destroyed when
 * its fog goes. Setting the weather, placing, lifting or clearing fog, and starting mud all invoke
 * weatherChanged when it is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeatherManager : MonoBehaviour {

	public delegate void WeatherChanged();
	/// <summary>
	/// Start applies this value when no save is loaded, and SetWeatherClear keeps it current.
	/// </summary>
	public bool WeatherClear = false; //FALSE Turns on the particle system for rain and snow
	public bool mud = false;
	public ParticleEmitter foulEffect = null;
	public ParticleEmitter mudEffect = null;
	public UISprite weatherIndicator;
	public WeatherChanged weatherChanged;
	/// <summary>
	/// Grids that currently have heavy fog; FogAtLocation and LiftFog check this list.
	/// </summary>
	public List<Nuts_GridPosition> fogTile = new List<Nuts_GridPosition>();
	/// <summary>
	/// For each fogged grid this holds its event indicator and fog object. LiftFog and ClearFog
	/// destroy those objects but keep the key, so fog placed on the same grid later reuses the
	/// list.
	/// </summary>
	public Dictionary< Nuts_GridPosition, List<GameObject>> fogGraphicsList = new Dictionary< Nuts_GridPosition, List<GameObject>>();
	public GameObject fogPrefab;
	public bool airstrikeAllowed = true;
	public bool airdropAllowed = true;

	// Use this for initialization
	void Start () {
		if (GameSetupData.loadFromSave) {
			SetWeatherClear(GameSetupData.weatherClear);
			//Optionally activate the mud effect if we're loading from a save game
			if (GameSetupData.weatherMud){
				// Mud is applied after SetWeatherClear, which resets mud, so the mud effect,
				// sprite and tooltip end up on top.
				ActivateMudEffect();
			}
		
			GameGridManager gridManager = FindObjectOfType<GameGridManager>() as GameGridManager;
			CardListManager cardListManager = FindObjectOfType<CardListManager>() as CardListManager;
			foreach( Nuts_GridPosition gridPosition in gridManager.activeGrids){
				if (GameSetupData.weatherGridsWithFog.Contains(gridPosition.gameObject.name) ) {
					// Fog is restored only when a CardListManager exists, since each fog needs its
					// event indicator.
					if ( cardListManager != null ) {
						GameObject eventIndicator = cardListManager.AddGridEventIndicator(
							"Heavy Fog", "icon_event_heavyfog",
							gridPosition
						);
						PlaceHeavyFog( gridPosition, eventIndicator );
					}
				}
			}
			// The saved fog names are dropped once applied.
			GameSetupData.weatherGridsWithFog = null;
		}
		else {
			SetWeatherClear(WeatherClear);
		}
	}
	
	/// <summary>
	/// Both branches set mud to false and stop mud emission, so setting the weather either way ends
	/// mud.
	/// </summary>
	public void SetWeatherClear ( bool clear ){
		WeatherClear = clear;
		if ( clear ){
			airstrikeAllowed = true;
			airdropAllowed = true;
			foulEffect.emit = false;
			mudEffect.emit = false;
			mud = false;
			weatherIndicator.spriteName = "icon_event_weatherclears";
			SideTooltip sideTooltip = weatherIndicator.gameObject.GetComponent<SideTooltip>();
			sideTooltip.SetTooltipText( "Weather Clear\n\nAirstrikes and airdrop supplies are allowed." );
		} else {
			airstrikeAllowed = false;
			airdropAllowed = false;
			mud = false;
			foulEffect.emit = true;
			mudEffect.emit = false;
			weatherIndicator.spriteName = "icon_event_foulweather";
			SideTooltip sideTooltip = weatherIndicator.gameObject.GetComponent<SideTooltip>();
			sideTooltip.SetTooltipText( "Foul Weather\n\nFreezing conditions prevent airstrikes and supply drops." );
		}
		if ( weatherChanged != null){
			weatherChanged();
		}

		// Refresh the grids for the possibly changed movement restrictions
		GamePhaseManager gamePhaseManager = FindObjectOfType<GamePhaseManager>();
		// Movability is refreshed only during a movement phase; the lookups run on every call.
		if(gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_MOVEMENT || gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_MOVEMENT) {
			GameGridManager gridManager = FindObjectOfType<GameGridManager>() as GameGridManager;
			gridManager.UpdateIsMovable();
		}
	}

	public void ClearFog(){
		fogTile.Clear();
		foreach(KeyValuePair<Nuts_GridPosition, List<GameObject>>item in fogGraphicsList){
			List<GameObject> graphicsList = item.Value;
			// The loop runs backwards so that RemoveAt does not shift items that are still to be
			// visited.
			for(var i = graphicsList.Count - 1; i > -1; i--){
				Destroy (graphicsList[i]);
				graphicsList.RemoveAt(i);
			}
		}
		if ( weatherChanged != null){
			weatherChanged();
		}
	}
	
	public void PlaceHeavyFog( Nuts_GridPosition gridPosition, GameObject eventListIndicator ){
		// A grid that already has fog is left as it is, and the indicator passed in is not stored,
		// but weatherChanged still fires.
		if ( !FogAtLocation( gridPosition ) ){
			fogTile.Add( gridPosition );
			GameObject heavyFog = NGUITools.AddChild( gridPosition.gameObject, fogPrefab );
		
			if(fogGraphicsList.ContainsKey(gridPosition)){
				List<GameObject> graphicsList = fogGraphicsList[gridPosition];
				graphicsList.Add( eventListIndicator );
				graphicsList.Add( heavyFog );
				fogGraphicsList[gridPosition] = graphicsList;
			}
			else{
				fogGraphicsList.Add (gridPosition, new List<GameObject>{eventListIndicator, heavyFog});
			}
		}
		if ( weatherChanged != null){
			weatherChanged();
		}
	}
	
	public bool FogAtLocation ( Nuts_GridPosition gridPosition ){
		return fogTile.Contains( gridPosition );
	}
	
	void ActivateMudEffect(){
		// The guard makes repeated calls do nothing, so listeners are notified only when mud
		// starts.
		if ( !mud ){
			mudEffect.emit = true;
			foulEffect.emit = false;
			mud = true;
			weatherIndicator.spriteName = "icon_event_mud";
			SideTooltip sideTooltip = weatherIndicator.gameObject.GetComponent<SideTooltip>();
			sideTooltip.SetTooltipText( "Mud\n\nAll mech units may not enter any grid that does not contain a town or city in their possession. Mech units may only move or attack, only leg units may advance after combat." );
			if ( weatherChanged != null){
				weatherChanged();
			}
		}
	}
	
	public void PlayMud( Card card = null ){
		// Mud starts only from clear weather; under foul weather this call does nothing.
		if ( WeatherClear ){
			ActivateMudEffect();
		}
	}
	

	/// <summary>
	/// Returns true only when fog was present. PlaceHeavyFog always adds a fogGraphicsList key
	/// alongside each fogTile entry, so the lookup below finds one.
	/// </summary>
	public bool LiftFog ( Nuts_GridPosition gridPosition ){
		if ( fogTile.Contains( gridPosition ) ) {
			fogTile.Remove( gridPosition );
			List<GameObject> graphicsList = fogGraphicsList[gridPosition];
			for(var i = graphicsList.Count - 1; i > -1; i--){
				Destroy( graphicsList[i] );
				graphicsList.RemoveAt( i );
			}
			if ( weatherChanged != null){
				weatherChanged();
			}
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Only the effect objects are switched off; their emit settings and the weather state stay as
	/// they are for EnableEffects.
	/// </summary>
	public void DisableEffects() {
		mudEffect.gameObject.SetActive(false);
		foulEffect.gameObject.SetActive(false);
	}
	
	public void EnableEffects() {
		mudEffect.gameObject.SetActive(true);
		foulEffect.gameObject.SetActive(true);
	}
}
