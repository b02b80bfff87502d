/*
 * Runs a reform sequence for dead cards. Setup pulls each card out of the dead-card area into this
 * panel's table and starts DoChecks. After an initial pause, DoChecks rolls a die for each card
 * and sorts it into reformed (a roll of 1) or failed. Failed cards then return to the dead area
 * one by one, reformed cards are tweened onto the grid and placed, and the panel closes. The
 * reformed and failed lists are shared by these coroutines and emptied as each stage ends.
 * temporarilyIgnoreAnimationSpeed drops the speed multiplier from most waits and tweens, but the
 * wait after each roll always uses it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FirstTurnReform : MonoBehaviour {
	List<Card> reformed = new List<Card>();
	List<Card> failed = new List<Card>();

	public UISprite backgroundSprite;
	
	public UITable previousTable;
	public UITable table;
	
	public GameObject root;
	public GameObject panel;
	
	List<Card> cardsToReform;
	public GameGridManager gameGridManager;
	
	public bool temporarilyIgnoreAnimationSpeed;
	
	public void Setup(List<Card> possibleReformCards) {
		// Clears results from any earlier run. cardsToReform keeps a reference to the caller's
		// list, not a copy.
		reformed.Clear();
		failed.Clear();
		
		backgroundSprite.enabled = true;
		
		cardsToReform = possibleReformCards;		
		foreach(Card reformable in cardsToReform) {
			// Each card leaves the dead area while it is shown here. Failed cards are added back
			// later.
			gameGridManager.deadCards.RemoveCardFromArea(reformable);
			reformable.SetAsDead();
			reformable.SetReformInProgress(true);
			reformable.gameObject.SetActive(true);
			
			reformable.gameObject.transform.parent = table.gameObject.transform;
			NGUITools.MarkParentAsChanged(reformable.gameObject);
			
			reformable.Refresh();
			
			reformable.unavaliableOverlay.enabled = false;
		}
		
		table.repositionNow = true;
		panel.SetActive(true);
		// Passing true makes DoChecks pause before the first roll.
		StartCoroutine(DoChecks(true));
	}	
	
	private IEnumerator DoChecks(bool firstTime) {
	
		float secondsToWait = 3f;
		if(!temporarilyIgnoreAnimationSpeed) {
			secondsToWait *= AnimationSpeed.animMultiplier;
		}
		
		if(firstTime) {
			yield return new WaitForSeconds(secondsToWait);
		}
			
		for(int i = 0;i<cardsToReform.Count;i++) {
			Card cardToReform = cardsToReform[i];
			// A result from 1 to 6 where only 1 succeeds gives each card a one-in-six chance to
			// reform.
			int roll = Random.Range(1,7);
			
			if(roll == 1) {
				reformed.Add(cardToReform);
				ShowSuccessAfterWait(cardToReform);
			} else {
				failed.Add(cardToReform);
				ShowFailedAfterWait(cardToReform);
			}
			yield return new WaitForSeconds(1f * AnimationSpeed.animMultiplier);
		}
		
		if(failed.Count > 0) {
			// Yielding on StartCoroutine finishes returning the failed cards before the reformed
			// cards are placed.
			yield return StartCoroutine(DestroyFailedAfterWait());
		}
		
		if(reformed.Count > 0) {
			yield return StartCoroutine(PlaceCardsAfterWait());
		} 
		
		ClosePanel();
	}
	
	private void ClosePanel() {
		
		panel.SetActive(false);
	}
	
	private IEnumerator DestroyFailedAfterWait() {
		
		float duration = 1f;
		if(!temporarilyIgnoreAnimationSpeed) {
			duration *= AnimationSpeed.animMultiplier;
		}
	
		foreach(Card card in failed) {
			gameGridManager.deadCards.AddCardToArea(card);	
			yield return new WaitForSeconds(duration);
		}
		failed.Clear();
		yield return 0;
		
	}
	
	private IEnumerator PlaceCardsAfterWait() {
	
		// The background hides before the cards move out.
		backgroundSprite.enabled = false;
	
		foreach(Card card in reformed) {
			// Reformed cards start with zero hits.
			card.hits = 0;
			
			float duration = 0.7f;
			if(!temporarilyIgnoreAnimationSpeed) {
				duration *= AnimationSpeed.animMultiplier;
			}
			float scaleAmount = 0.25f;
			float delayBeforeNext = 0.3f;
			
			if(!temporarilyIgnoreAnimationSpeed) {
				delayBeforeNext *= AnimationSpeed.animMultiplier;
			}
	
			card.gameObject.transform.parent = root.gameObject.transform;
			NGUITools.MarkParentAsChanged(card.gameObject);
			
			// The target is one row past the card's initial entry point. If that square exists but
			// is blocked, the square two rows past is tried; for example, entry (3, 0) tries (3,
			// 1) and then (3, 2). If the first lookup finds no square, it is not retried, and the
			// card stays under root unplaced.
			int newY = card.initialEntryPoint.y + 1;
			Nuts_GridPosition newGridPos = gameGridManager.getNutsGrid(card.initialEntryPoint.x, newY);
			
			if(newGridPos != null && newGridPos.IsBlocked(card, false, true, false)) {
				
				newY = card.initialEntryPoint.y + 2;
				newGridPos = gameGridManager.getNutsGrid(card.initialEntryPoint.x, newY);
			}
			
			if(newGridPos != null) {
							
				// Animate the card to move to its grid position
				TweenPosition tweenPos = TweenPosition.Begin(card.gameObject, duration, newGridPos.gameObject.transform.localPosition);
				tweenPos.method = UITweener.Method.EaseOut;
				tweenPos.delay = delayBeforeNext;
				
				// Waits for the delay plus the tween, so the card is placed only after its move
				// finishes.
				yield return new WaitForSeconds(duration+delayBeforeNext);
			
				gameGridManager.PlaceCard(card, newGridPos, true);
				card.gameObject.SetActive(false);
				
				// After placement the card is hidden and returned to previousTable.
				card.gameObject.transform.parent = previousTable.gameObject.transform;
				NGUITools.MarkParentAsChanged(card.gameObject);
			}
			
		}
		
		reformed.Clear();
		
		yield return 0;
	}

	private void ShowFailedAfterWait(Card card) {
		card.SetAsDead();
		card.SetReformInProgress(false);
	}
	
	private void ShowSuccessAfterWait(Card card) {
		card.SetAsAlive();
		card.SetReformInProgress(false);
	}
	
}
