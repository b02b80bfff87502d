/*
 * Fills in the end-of-game screen. It counts destroyed units among the grid manager's dead cards,
 * picks one of four victory or defeat panels from the player's side and the final phase, and
 * writes the duration and loss counts into that panel's label. Victory or defeat music plays only
 * when a MusicManager exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResultScreenManager : MonoBehaviour 
{
	public GameObject americanVictory;
	public UILabel americanVictoryLabel;
	
	public GameObject americanDefeat;
	public UILabel americanDefeatLabel;
	
	public GameObject germanVictory;
	public UILabel germanVictoryLabel;
	
	public GameObject germanDefeat;
	public UILabel germanDefeatLabel;
	
	public GameGridManager gameGridManager;
	public DeckManagers deckManagers;
	
	public AudioClip defeatMusic;
	public AudioClip victoryMusic; 
	
	public void Setup(bool playerAllied, int phaseDays, GamePhaseManager.GamePhase phase)
	{ 
		gameObject.SetActive(true); 
		
		// Dead cards are first filtered to units, then split by side with FindAllied and FindAxis.
		List<System.Object> destroyedUnits = gameGridManager.deadCards.FindAll(Nuts_GridPosition.FindUnits);
		
		List<System.Object> alliedUnitsDestroyed = destroyedUnits.FindAll(Nuts_GridPosition.FindAllied);
		List<System.Object> enemyUnitsDestroyed = destroyedUnits.FindAll(Nuts_GridPosition.FindAxis);
		
		// Duration is 15 minus phaseDays, so 4 gives a battle of 11 days.
		int phaseTurns = 15 - phaseDays;
		
		MusicManager mm = FindObjectOfType<MusicManager>() as MusicManager;	
		
		if (playerAllied)
		{
			// Any phase other than AMERICAN_WIN counts as an American defeat.
			if (phase == GamePhaseManager.GamePhase.AMERICAN_WIN)
			{
				americanVictory.SetActive(true);
				// For an American player, enemy losses are the Axis count and friendly losses the
				// Allied count. The German branch swaps the two, so 2 Allied and 5 Axis dead show
				// enemy 2 and friendly 5.
				DisplayLabel(americanVictoryLabel, phaseTurns, enemyUnitsDestroyed.Count, alliedUnitsDestroyed.Count);
				
				if (mm != null)
				{
					mm.PlayInterrupt(victoryMusic);
				}
			}
			else
			{
				americanDefeat.SetActive(true);
				DisplayLabel(americanDefeatLabel, phaseTurns, enemyUnitsDestroyed.Count, alliedUnitsDestroyed.Count);
				
				if (mm != null)
				{
					mm.PlayInterrupt(defeatMusic);
				}
			}
		}
		else
		{	
			if (phase == GamePhaseManager.GamePhase.GERMAN_WIN)
			{
				germanVictory.SetActive(true);
				DisplayLabel(germanVictoryLabel, phaseTurns, alliedUnitsDestroyed.Count, enemyUnitsDestroyed.Count);
				
				if (mm != null)
				{
					mm.PlayInterrupt(victoryMusic);
				}
			}
			else
			{
				germanDefeat.SetActive(true);
				DisplayLabel(germanDefeatLabel, phaseTurns, alliedUnitsDestroyed.Count, enemyUnitsDestroyed.Count);
				
				if (mm != null)
				{
					mm.PlayInterrupt(defeatMusic);
				}
			}
		}
	}
	
	/// <summary>
	/// Builds three lines: battle duration, enemy units destroyed and friendly units lost.
	/// </summary>
	private void DisplayLabel(UILabel label, int days, int enemy, int friendly)
	{
		string text = "BATTLE DURATION: "	+ days + " DAYS";
		text += "\nENEMY UNITS DESTROYED: " + enemy;	
		text += "\nFRIENDLY UNITS LOST: " + friendly;
		
		label.text = text;
	}
}
