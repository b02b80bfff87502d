/*
 * Runs a timed panel that rolls a die for each card in a reform attempt. Setup moves the cards
 * into the panel's table, shows the panel and calls DoChecks. Each DoChecks call handles one card
 * and starts a coroutine that waits and then calls DoChecks again, so the cards resolve one at a
 * time. The index and the reformed and failed lists carry the progress between calls. After the
 * last card, failed cards go to the dead pile, the reformed list is emptied, and the panel closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AttackIntoOccupied : MonoBehaviour
{

    public void Setup(List<Card> possibleReformCards)
    {
        // Only the index is reset here; the reformed and failed lists are emptied by the
        // end-of-run coroutines of the previous run.
        this.index = 0;
        this.backgroundSprite.enabled = true;
        this.cardsToReform = possibleReformCards;
        foreach (Card card in possibleReformCards)
        {
            card.SetReformInProgress(true);
            card.gameObject.SetActive(true);
            card.gameObject.transform.parent = this.table.gameObject.transform;
            NGUITools.MarkParentAsChanged(card.gameObject);
            card.Refresh();
            // The overlay is hidden so the cards display normally while their roll is pending.
            card.unavaliableOverlay.enabled = false;
        }
        this.table.repositionNow = true;
        this.panel.SetActive(true);
        this.DoChecks();
    }

    private void DoChecks()
    {
        // The 3-second base becomes 3 × 0.5 = 1.5 seconds at the default multiplier.
        float delay = 3f;
        if (!this.temporarilyIgnoreAnimationSpeed)
        {
            delay *= AnimationSpeed.animMultiplier;
        }
        if (this.index < this.cardsToReform.Count)
        {
            Card card = this.cardsToReform[this.index];
            // Range(1, 7) gives 1 to 6 and only a 1 succeeds, so each card reforms with a
            // one-in-six chance.
            int roll = UnityEngine.Random.Range(1, 7);
            if (roll == 1)
            {
                this.reformed.Add(card);
                base.StartCoroutine(this.ShowSuccessAfterWait(delay, card));
            }
            else
            {
                this.failed.Add(card);
                base.StartCoroutine(this.ShowFailedAfterWait(delay, card));
            }
            // The index advances now, so the coroutine's later DoChecks call moves on to the next
            // card.
            this.index++;
            return;
        }
        // Failed cards are handled before reformed ones. Each branch empties its list before
        // calling DoChecks again, so the calls step through to ClosePanel.
        if (this.failed.Count > 0)
        {
            base.StartCoroutine(this.DestroyFailedAfterWait(delay));
            return;
        }
        if (this.reformed.Count > 0)
        {
            base.StartCoroutine(this.PlaceCardsAfterWait(delay));
            return;
        }
        this.ClosePanel();
    }

    private void ClosePanel()
    {
        this.panel.SetActive(false);
    }

    private IEnumerator DestroyFailedAfterWait(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        foreach (Card card in failed)
        {
            // Dead-pile moves are staggered by a fifth of the delay, 0.3 seconds at 1.5 seconds.
            yield return new WaitForSeconds(seconds / 5);
            this.gameGridManager.deadCards.AddCardToArea(card);

        }
        failed.Clear();
        this.DoChecks();

        yield break;
    }

    private IEnumerator PlaceCardsAfterWait(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // The cards were already set alive as they succeeded, so only the list is emptied here.
        this.reformed.Clear();
        this.DoChecks();
        yield break;
    }

    private IEnumerator ShowFailedAfterWait(float seconds, Card card)
    {
        yield return new WaitForSeconds(seconds);
        // The card is marked dead now but only moves to dead cards in DestroyFailedAfterWait.
        card.SetAsDead();
        card.SetReformInProgress(false);
        this.DoChecks();
        yield break;
    }

    private IEnumerator ShowSuccessAfterWait(float seconds, Card card)
    {
        yield return new WaitForSeconds(seconds);

        card.SetAsAlive();
        card.SetReformInProgress(false);
        this.DoChecks();
        yield break;
    }

    public UISprite backgroundSprite;

    public UITable previousTable;

    public UITable table;

    public GameObject panel;

    private List<Card> cardsToReform;

    private int index;

    private List<Card> reformed = new List<Card>();

    private List<Card> failed = new List<Card>();

    public GameGridManager gameGridManager;

    /// <summary>
    /// When true, delays stay at the full 3 seconds regardless of AnimationSpeed.
    /// </summary>
    public bool temporarilyIgnoreAnimationSpeed;
}
