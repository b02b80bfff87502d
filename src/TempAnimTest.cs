/*
 * Animates drawn cards. StartAnim spawns a big-card copy for each item at a source sprite's
 * position and fans the copies out with staggered tweens. They form one centred row for up to
 * seven cards, or two rows when there are more. Each item is removed from the deck as its copy
 * starts moving. After a hold, each copy tweens to a destination: terrain goes to its entry grid
 * square and other cards to the end point, or to the event point for events in the player's own
 * animation. The item is then added back through DeckManagers and the copy is destroyed. Timings
 * scale with AnimationSpeed.animMultiplier, and GetSetDelay and SetTotalDelay predict the run
 * length so callers can hold the input blocker that long.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TempAnimTest : MonoBehaviour {
	public GameObject cardObject;
	public UISprite spriteToCopy;
	public GameObject parent;
	
	public Transform endPointTransform;
	public Transform eventPointTransform;
	
	public float scaleAmount = 1.5f;
	public float duration = 1.5f;
	public float delayBetweenCards = 0.5f;
	public float delayBeforeAnimatingBack = 2;
	public float endRotation = 25;
	
	public bool playerAnim;
				
	
	public GameObject inputBlock;
	
	/// <summary>
	/// Set by SetTotalDelay; nothing else here reads it.
	/// </summary>
	public float totalDelay;
	
	public AudioClip cardSound;
		
	DeckManagers deckManager;
	
	/// <summary>
	/// Rewrites the timing fields from the speed multiplier exactly as StartAnim does, so the
	/// estimate matches. A set of zero cards costs nothing; otherwise the cost is set*2*gap + hold
	/// + duration. At multiplier 1, three cards give 3*2*0.5 + 2 + 1.5 = 6.5 seconds.
	/// </summary>
	public float GetSetDelay(int set)
	{
		duration = 1.5f * AnimationSpeed.animMultiplier;
		delayBetweenCards = 0.5f * AnimationSpeed.animMultiplier;
		delayBeforeAnimatingBack = 2.0f * AnimationSpeed.animMultiplier;
		float delayTime = 0;
		if(set!=0)
		{
			delayTime = delayTime + set*2*delayBetweenCards + delayBeforeAnimatingBack + duration;
		}
		return delayTime;
	}
	
	/// <summary>
	/// Sums both sets plus one second of slack; for example, 3 and 0 cards at multiplier 1 give 6.5
	/// + 0 + 1 = 7.5.
	/// </summary>
	public float SetTotalDelay(int firstSet, int secondSet)
	{
		totalDelay = GetSetDelay(firstSet) + GetSetDelay(secondSet) + 1.0f;
		return totalDelay;
	}
	
	public void StartAnim(List<object> cardsToAnim, float initialDelay = 0)
	{
		if (deckManager == null) {
			deckManager = Object.FindObjectOfType<DeckManagers> ();
		}
		// Ratio of the source sprite's height to 340, used to scale copies that have no UISprite
		// of their own.
		float scaleOfCard = spriteToCopy.height / 340f;
		
		duration = 1.5f * AnimationSpeed.animMultiplier;
		delayBetweenCards = 0.5f * AnimationSpeed.animMultiplier;
		delayBeforeAnimatingBack = 2.0f * AnimationSpeed.animMultiplier;
		
		int count = cardsToAnim.Count;
		// The first card waits one gap plus initialDelay, and each later card waits one more gap.
		float delay = delayBetweenCards + initialDelay; // add a little delay before the first one
		
		//The target position of the first card
		Vector3 targetPos = new Vector3(0,0,0);
		float spacing = 0;
		
		Vector3 oneWidth = new Vector3(spriteToCopy.width * scaleAmount, 0, 0);
		// With more than seven cards there are two rows. The first row starts three scaled card
		// widths left of centre and is raised by half a scaled card height; index 6 moves on to
		// the lower row.
		if(count > 7)
		{
			spacing = -((6 * spriteToCopy.width * scaleAmount)/2);
			targetPos = new Vector3(spacing, spriteToCopy.height * (scaleAmount/2) , 0);
		}
		else
		{
			float offSetAmount = 0;
			
			
			// Up to seven cards form one row centred on zero. For example, with width 100, scale
			// 1.5 and four cards, the offset is 600/2 - 75 = 225, giving positions -225, -75, 75
			// and 225.
			if(count%2 == 0)
				offSetAmount = (count * spriteToCopy.width * scaleAmount) /2 - spriteToCopy.width * scaleAmount*0.5f;
			else
				offSetAmount = ((count-1) * spriteToCopy.width * scaleAmount) /2;
			
			spacing = -offSetAmount;
			
			targetPos = new Vector3(-offSetAmount, 0, 0);
			
		}
		
		
		List<BigCardDisplay> cardDisplays = new List<BigCardDisplay>();
		for(int i=0; i<count; i++)
		{
			object cardData = cardsToAnim[i];
		
			GameObject cardToCopy = NGUITools.AddChild(parent, cardObject);
						
			BigCardDisplay bigCardDisplay = cardToCopy.GetComponent<BigCardDisplay>();
			
			bigCardDisplay.ShowCard(cardData, playerAnim);
		
			cardDisplays.Add(bigCardDisplay);
		
			UISprite uiSprite = cardToCopy.GetComponent<UISprite>();
			GameObject tween;
			// Copies with a UISprite take the source's pixel size and are tweened themselves;
			// otherwise the first child widget is scaled by scaleOfCard and the root is tweened.
			if(uiSprite!=null){
				uiSprite.width = spriteToCopy.width;
				uiSprite.height = spriteToCopy.height;
				tween = uiSprite.gameObject;
			}else{
				UIWidget widget = cardToCopy.GetComponentInChildren<UIWidget>();
				widget.gameObject.transform.localScale = new Vector3(scaleOfCard, scaleOfCard, 1);
				tween = cardToCopy.gameObject;
			}
			
			// Each copy starts at the source sprite's world position, and the outgoing tween moves
			// it to targetPos.
			tween.transform.position = spriteToCopy.transform.position;
			
			TweenPosition tweenPos = TweenPosition.Begin(tween, duration, targetPos);
			tweenPos.to = targetPos;
			tweenPos.method = UITweener.Method.EaseInOut;
			tweenPos.delay = delay;
			
			TweenScale tweenScale = TweenScale.Begin(tween, duration, new Vector3(scaleAmount, scaleAmount, 1));
			tweenScale.to = new Vector3(scaleAmount, scaleAmount, 1) ;
			tweenScale.method = UITweener.Method.EaseOut;
			tweenScale.delay = delay;
			
			// The 0, 1, 0 curve swings the card up to 25 degrees and back to level over the move.
			TweenRotation rotationTween = TweenRotation.Begin(tween, duration, Quaternion.AngleAxis(25, Vector3.forward));
			
			AnimationCurve rotationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
			
			rotationTween.animationCurve = rotationCurve;
			
			rotationTween.delay = delay;
			
			
			// Deck removal and the card sound are timed to this card's own tween start.
			StartCoroutine(RemoveFromDeckAfterDelay(cardData, delay));
			
			delay = delay + delayBetweenCards;
			//Second set of cards for animation.
			targetPos = targetPos + oneWidth;
			// After index 6 the next position resets to the left edge of the lower row; this only
			// matters when there are more than seven cards.
			if(i == 6)
			{
				targetPos = new Vector3(spacing, -spriteToCopy.height * (scaleAmount/2) , 0);
			}
		}
		
		// The return leg starts a hold after the last card's start; delay already includes one
		// extra gap added by the final loop pass.
		StartCoroutine( StartTweenBackAfterDelay(delay + delayBeforeAnimatingBack, cardDisplays) );
	}
	
	
	IEnumerator RemoveFromDeckAfterDelay( object card , float seconds)
	{
		yield return new WaitForSeconds(seconds);
		deckManager.RemoveObjectFromDeck(card);
		if(GameSetupData.soundOn)
			NGUITools.PlaySound(cardSound, 1, 1);
	}
	
	IEnumerator PlaySoundAfterDelay( float seconds)
	{
		yield return new WaitForSeconds(seconds);
		if(GameSetupData.soundOn)
			NGUITools.PlaySound(cardSound, 1, 1);
	}
	
	IEnumerator StartTweenBackAfterDelay( float seconds, List<BigCardDisplay> bigCardDisplays )
	{
		yield return new WaitForSeconds(seconds);
		// Return tweens begin at once and are staggered by the same gap.
		float delay = 0;
		GameGridManager gameGridManager = Object.FindObjectOfType<GameGridManager>();
		
		Vector3 positionToMoveTo = endPointTransform.position;
		
		foreach ( BigCardDisplay bigCardDisplay in bigCardDisplays )
		{
			// Unit and event cards fly to endPointTransform. In the player's animation, events (an
			// event Card or an EventCardData) go to eventPointTransform instead. These cards
			// shrink back to scale 1.
			if(bigCardDisplay.cardType == typeof(CardData) || bigCardDisplay.cardType == typeof(Card) || bigCardDisplay.cardType == typeof(EventCardData) )
			{
				if(playerAnim){
					if(bigCardDisplay.cardType == typeof(Card)){ //Card can either be a unit or an event.
						Card card = bigCardDisplay.theCardObject as Card;
						if(card.isUnit){
							positionToMoveTo = endPointTransform.position;
						} else {
							positionToMoveTo = eventPointTransform.position;
						}
					}else if(bigCardDisplay.cardType == typeof(CardData)){
						positionToMoveTo = endPointTransform.position;						
					}else if(bigCardDisplay.cardType == typeof(EventCardData)){
						positionToMoveTo = eventPointTransform.position;
					}
				}
				
				TweenPosition tweenPos = TweenPosition.Begin(bigCardDisplay.gameObject, duration, positionToMoveTo);
				tweenPos.from = bigCardDisplay.gameObject.transform.position;
				tweenPos.method = UITweener.Method.EaseInOut;
				tweenPos.delay = delay;
				tweenPos.worldSpace = true;
				
				TweenScale tweenScale = TweenScale.Begin(bigCardDisplay.gameObject, duration, new Vector3(1, 1, 1));
				tweenScale.method = UITweener.Method.EaseOut;
				tweenScale.delay = delay;
			}
			else if(bigCardDisplay.cardType == typeof(TerrainCardData))
			{
				// Terrain cards fly to the grid square at their entry point and shrink to zero.
				TerrainCardData terrainCardData = bigCardDisplay.theCardObject as TerrainCardData;
				
				Nuts_GridPosition grid = gameGridManager.getNutsGrid((int)terrainCardData.entryPoint.x, (int)terrainCardData.entryPoint.y);
				
				TweenPosition tweenPos = TweenPosition.Begin(bigCardDisplay.gameObject, duration, grid.gameObject.transform.position);
				tweenPos.from = bigCardDisplay.gameObject.transform.position;
				tweenPos.method = UITweener.Method.EaseInOut;
				tweenPos.delay = delay;
				tweenPos.worldSpace = true;
				
				TweenScale tweenScale = TweenScale.Begin(bigCardDisplay.gameObject, duration, Vector3.zero);
				tweenScale.method = UITweener.Method.EaseOut;
				tweenScale.delay = delay;
			}
			// Every copy, whatever its type, gets a final rotation tween to endRotation.
			TweenRotation rotationTween = TweenRotation.Begin(bigCardDisplay.gameObject, duration, Quaternion.AngleAxis(endRotation, Vector3.forward));
			rotationTween.delay = delay;
			
			StartCoroutine(PlaySoundAfterDelay(delay));
			
			// The item goes back into play when its tween ends, and the copy is destroyed at that
			// same moment.
			StartCoroutine(AddToDeckAfterDelay(delay + duration, bigCardDisplay.theCardObject));
						
			GameObject.Destroy(bigCardDisplay.gameObject, delay + duration);
			
			delay += delayBetweenCards;
		
		}
		
	}
	/// <summary>
	/// The checks compare exact runtime types, so subclasses match neither branch; nothing is
	/// loaded if deckManager was never found.
	/// </summary>
	IEnumerator AddToDeckAfterDelay(float seconds, object theCardObject)
	{
		yield return new WaitForSeconds(seconds);
		if(theCardObject.GetType() == typeof(TerrainCardData))
		{
			TerrainCardData terrainCardData = theCardObject as TerrainCardData;
			if(deckManager != null)
				deckManager.AddTerrainToBoard(terrainCardData);
		}else if( 
			theCardObject.GetType() == typeof(Card) || 
			theCardObject.GetType() == typeof(CardData)  || 
			theCardObject.GetType() == typeof(EventCardData)  
		)
		{
			if(deckManager != null)
				deckManager.LoadNewCard(theCardObject);
		}
	}
	
	public void DisableInputBlockerAfterSeconds(float seconds)
	{
		StartCoroutine( DisableInputBlockerAfterDelay(seconds) );
	}
	
	public void EnableInputBlocker()
	{
		inputBlock.SetActive(true);
	}
	
	
	IEnumerator DisableInputBlockerAfterDelay(float seconds)
	{
		// Adds two frames at 60 fps (about 0.033 s) to the wait.
		seconds = seconds + (2.0f*(1/60.0f));
		yield return new WaitForSeconds(seconds);
		inputBlock.SetActive(false);
	}
}
