using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventPlayAnimation : MonoBehaviour {
	
	public delegate void PlayAnimationCompleted(Card card);

	public GameObject parent;
	public GameObject bigCardDisplayPosition;
	public GameObject bigCardPrefab;
	
	public AudioClip cardSound;
		
	/// <summary>
	/// Copies the start sprite's size into a big card, grows it to the display position, then
	/// shrinks it onto placeToPlayTo and calls back.
	/// </summary>
	public void AnimateCardToPoint(Card actualCard, GameObject placeToPlayTo, UISprite startSpriteToCopy, PlayAnimationCompleted playAnimationCompleted = null) {
		
		float duration = 2f * AnimationSpeed.animMultiplier;
		float scaleAmount = 3f;
		// Scale relative to a 340-pixel-high card, so a 170-high sprite starts at 0.5.
		float scale = startSpriteToCopy.height/340f;
		
		// Create an instance of the big card prefab
		GameObject bigCardObject = NGUITools.AddChild(parent, bigCardPrefab);
		
		UIWidget bigCardWeapon = bigCardObject.GetComponentInChildren<UIWidget>();
		bigCardWeapon.gameObject.transform.localScale = new Vector3(scale, scale, 1f);
		
		bigCardObject.transform.localPosition = startSpriteToCopy.gameObject.transform.localPosition;
		
		// Load the big unit onto the card
		BigCardDisplay bigCardDisplay = bigCardObject.GetComponent<BigCardDisplay>();
		bigCardDisplay.ShowCard(actualCard, true);
		
		// Animate the big card to the display position
		TweenPosition tweenPos = TweenPosition.Begin(bigCardObject.gameObject, duration, bigCardDisplayPosition.transform.localPosition);
		tweenPos.method = UITweener.Method.EaseOut;
		
		// Animate the size of the card to be bigger
		TweenScale tweenScale = TweenScale.Begin(bigCardObject, duration, new Vector3(scaleAmount,scaleAmount,1f));
		tweenScale.method = UITweener.Method.EaseIn;
		
		if(GameSetupData.soundOn) {	
			NGUITools.PlaySound(cardSound);
		}
		
		StartCoroutine(DisplayCardAfterDelay(bigCardObject, actualCard, placeToPlayTo, duration, playAnimationCompleted)); 
	}
	
	/// <summary>
	/// Runs after the first tween; the callback fires only once the second move and its delay have
	/// ended.
	/// </summary>
	private IEnumerator DisplayCardAfterDelay(GameObject bigCardObject, Card actualCard, GameObject placeToPlayTo, float seconds, PlayAnimationCompleted playAnimationCompleted) {
		yield return new WaitForSeconds(seconds);
		
		float duration = 2f * AnimationSpeed.animMultiplier;
		float scaleAmount = 0.75f;
		float delayBeforeNext = 2f * AnimationSpeed.animMultiplier;
	
		// Animate the big card to move to the card played
		TweenPosition tweenPos = TweenPosition.Begin(bigCardObject.gameObject, duration, placeToPlayTo.transform.localPosition);
		tweenPos.method = UITweener.Method.EaseOut;
		tweenPos.delay = delayBeforeNext;
		
		
		// Animate the size of the card to be smaller
		TweenScale tweenScale = TweenScale.Begin(bigCardObject, duration, new Vector3(scaleAmount,scaleAmount,1f));
		tweenScale.method = UITweener.Method.EaseIn;
		tweenScale.delay = delayBeforeNext;
		
		// With animMultiplier 1 this waits 4 seconds: 2 of delay and 2 of tween.
		yield return new WaitForSeconds(duration+delayBeforeNext);
		
		if(playAnimationCompleted != null) {
			playAnimationCompleted(actualCard);
		}
		
		// Destroy the big card object, card sprite displays then
		Destroy(bigCardObject);		
	}
}
