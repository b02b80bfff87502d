/*
 * Shows the opposing hand as a fan of face-down card sprites and animates a card leaving that
 * hand. A card is taken from the end of the list, grown toward a display point, swapped for a
 * large face-up card display, then shrunk onto its target before the coroutine places it on the
 * grid or calls a callback. Both animations decrement numberOfCards and remove the sprite from the
 * list, so the fan stays in step with the cards left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestFan : MonoBehaviour
{
    /// <summary>
    /// Callback invoked with the played card once the event animation has finished.
    /// </summary>
    public delegate void PlayAnimationCompleted(Card card);

    public int numberOfCards;

    public GameObject prefab;

    public GameObject parent;

    public GameObject fanPosition;

    public UISprite spriteToCopy;

    public GameObject bigCardDisplayPosition;

    public GameObject bigCardPrefab;

    public AudioClip cardSound;

    private List<UISprite> cards = new List<UISprite>();

    /// <summary>
    /// The fan spans 80 degrees starting just below the 70 degree top angle; startDepth sets the
    /// draw order of the first card.
    /// </summary>
    private float totalFanAngleDegrees = 80f;

    private float highestAngle = 70f;

    private int startDepth = -100;

    private GameGridManager ggm;

    private void Start()
    {
        // The hand is laid out before the GameGridManager is looked up; the lookup is only needed
        // later when a card is placed.
        UpdateHandDisplay();
        ggm = UnityEngine.Object.FindObjectOfType<GameGridManager>();
    }

    /// <summary>
    /// Spreads numberOfCards sprites evenly, reusing existing sprites and creating new ones as
    /// needed. With 3 cards the step is 80 / 4 = 20, so the angles are 50, 30 and 10 degrees.
    /// Depths fall by one per card, -100, -101, -102.
    /// </summary>
    public void UpdateHandDisplay()
    {
        float angleStep = totalFanAngleDegrees / (numberOfCards + 1);
        float angle = highestAngle - angleStep;
        for (int i = 0; i < numberOfCards; i++)
        {
            if (i < cards.Count)
            {
                UISprite sprite = cards[i];
                sprite.gameObject.SetActive(true);
                sprite.gameObject.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                sprite.depth = startDepth - i;
            }
            else
            {
                GameObject spriteObject = NGUITools.AddChild(parent, prefab);
                UISprite newSprite = spriteObject.GetComponent<UISprite>();
                if (newSprite != null)
                {
                    // The card back is chosen from AI.isAllied.
                    if (AI.isAllied)
                    {
                        newSprite.spriteName = "card_back_usa";
                    }
                    else
                    {
                        newSprite.spriteName = "card_back_germany";
                    }
                    spriteObject.SetActive(true);
                    newSprite.width = spriteToCopy.width;
                    newSprite.height = spriteToCopy.height;
                    spriteObject.transform.localPosition = fanPosition.transform.localPosition;
                    spriteObject.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                    newSprite.depth = startDepth - i;
                    cards.Add(newSprite);
                }
            }
            angle -= angleStep;
        }
    }

    public void AnimateCardToPoint(Card actualCard, Nuts_GridPosition nutsGridPosition)
    {
        // With no sprites left nothing is animated and the card is not placed.
        if (cards.Count == 0)
        {
            return;
        }
        // The last sprite is taken so the remaining ones keep their fan order.
        UISprite sprite = cards[cards.Count - 1];
        cards.RemoveAt(cards.Count - 1);
        numberOfCards--;
        sprite.pivot = UIWidget.Pivot.Center;
        // Durations scale with AnimationSpeed.animMultiplier, and the coroutine waits exactly this
        // long before swapping sprites.
        float duration = 1f * AnimationSpeed.animMultiplier;
        float scale = 3f;
        TweenPosition tweenPosition = TweenPosition.Begin(sprite.gameObject, duration, bigCardDisplayPosition.transform.localPosition);
        tweenPosition.method = UITweener.Method.EaseOut;
        TweenScale tweenScale = TweenScale.Begin(sprite.gameObject, duration, new Vector3(scale, scale, 1f));
        tweenScale.method = UITweener.Method.EaseIn;
        StartCoroutine(DisplayCardAfterDelay(sprite, actualCard, nutsGridPosition, duration));
    }

    /// <summary>
    /// The sound plays at the start of the wait, while the sprite is still moving.
    /// </summary>
    private IEnumerator DisplayCardAfterDelay(UISprite cardSprite, Card actualCard, Nuts_GridPosition gridPos, float seconds)
    {
        if (GameSetupData.soundOn)
        {
            NGUITools.PlaySound(cardSound);
        }
        yield return new WaitForSeconds(seconds);
        GameObject newCardObject = NGUITools.AddChild(parent, bigCardPrefab);
        UIWidget cardWidget = newCardObject.GetComponentInChildren<UIWidget>();
        // Scales the large card from the small sprite's height; a height of 100 gives 300 / 340,
        // about 0.88.
        float scale = cardSprite.height * 3f / 340f;
        cardWidget.gameObject.transform.localScale = new Vector3(scale, scale, 1f);
        newCardObject.transform.localPosition = cardSprite.gameObject.transform.localPosition;
        BigCardDisplay bigCardDisplay = newCardObject.GetComponent<BigCardDisplay>();
        bigCardDisplay.ShowCard(actualCard, true);
        // The small sprite is destroyed only after the large card is placed at its position, so
        // the swap is seamless.
        UnityEngine.Object.Destroy(cardSprite.gameObject);
        float duration = 1f * AnimationSpeed.animMultiplier;
        float scaleAmount = 0.25f;
        float delayBeforeNext = 1f * AnimationSpeed.animMultiplier;
        TweenPosition tweenPosition = TweenPosition.Begin(newCardObject, duration, gridPos.gameObject.transform.localPosition);
        tweenPosition.method = UITweener.Method.EaseOut;
        tweenPosition.delay = delayBeforeNext;
        TweenScale tweenScale = TweenScale.Begin(newCardObject, duration, new Vector3(scaleAmount, scaleAmount, 1f));
        tweenScale.method = UITweener.Method.EaseIn;
        tweenScale.delay = delayBeforeNext;
        // Waits for the delayed move and shrink to finish before placing the card, so placement
        // happens once the card has reached the grid position.
        yield return new WaitForSeconds(duration + delayBeforeNext);
        // A unit card with this exact name starts the drop attempt on the grid position instead of
        // being placed directly.
        if (actualCard.isUnit && actualCard.data.name == "Von der Heydte Drop")
        {
            gridPos.StartAttemptVonDerHeydteDrop(actualCard);
        }
        else
        {
            ggm.PlaceCard(actualCard, gridPos, true);
        }
        UnityEngine.Object.Destroy(newCardObject);
    }

    /// <summary>
    /// Same flow as AnimateCardToPoint but the target is any GameObject and completion is reported
    /// through the optional callback, with no sound.
    /// </summary>
    public void AnimateEventCardToPoint(Card actualCard, GameObject placeToPlayTo, PlayAnimationCompleted playActionCompleted = null)
    {
        if (cards.Count == 0)
        {
            return;
        }
        UISprite sprite = cards[cards.Count - 1];
        cards.RemoveAt(cards.Count - 1);
        numberOfCards--;
        sprite.pivot = UIWidget.Pivot.Center;
        float duration = 1f * AnimationSpeed.animMultiplier;
        float scale = 3f;
        TweenPosition tweenPosition = TweenPosition.Begin(sprite.gameObject, duration, bigCardDisplayPosition.transform.localPosition);
        tweenPosition.method = UITweener.Method.EaseOut;
        TweenScale tweenScale = TweenScale.Begin(sprite.gameObject, duration, new Vector3(scale, scale, 1f));
        tweenScale.method = UITweener.Method.EaseIn;
        StartCoroutine(DisplayEventCardAfterDelay(sprite, actualCard, placeToPlayTo, duration, playActionCompleted));
    }

    private IEnumerator DisplayEventCardAfterDelay(UISprite cardSprite, Card actualCard, GameObject placeToPlayTo, float seconds, PlayAnimationCompleted playActionCompleted)
    {
        yield return new WaitForSeconds(seconds);
        GameObject newCardObject = NGUITools.AddChild(parent, bigCardPrefab);
        UIWidget cardWidget = newCardObject.GetComponentInChildren<UIWidget>();
        float scale = cardSprite.height * 3f / 340f;
        cardWidget.gameObject.transform.localScale = new Vector3(scale, scale, 1f);
        newCardObject.transform.localPosition = cardSprite.gameObject.transform.localPosition;
        BigCardDisplay bigCardDisplay = newCardObject.GetComponent<BigCardDisplay>();
        bigCardDisplay.ShowCard(actualCard, true);
        UnityEngine.Object.Destroy(cardSprite.gameObject);
        float duration = 1f * AnimationSpeed.animMultiplier;
        float scaleAmount = 0.25f;
        float delayBeforeNext = 1f * AnimationSpeed.animMultiplier;
        TweenPosition tweenPosition = TweenPosition.Begin(newCardObject, duration, placeToPlayTo.transform.localPosition);
        tweenPosition.method = UITweener.Method.EaseOut;
        tweenPosition.delay = delayBeforeNext;
        TweenScale tweenScale = TweenScale.Begin(newCardObject, duration, new Vector3(scaleAmount, scaleAmount, 1f));
        tweenScale.method = UITweener.Method.EaseIn;
        tweenScale.delay = delayBeforeNext;
        yield return new WaitForSeconds(duration + delayBeforeNext);
        // The callback runs before the display object is destroyed, so it can still use the card.
        if (playActionCompleted != null)
        {
            playActionCompleted(actualCard);
        }
        UnityEngine.Object.Destroy(newCardObject);
    }
}
