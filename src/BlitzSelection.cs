/*
 * Runs the blitz step of an attack: choosing mech cards, then a destination, then moving them.
 * Setup reparents the candidate cards into this panel's table and stores the limit and the valid
 * destinations; AddSelection and RemoveSelection track the chosen cards while CanSelect enforces
 * the limit. CommitBlitz highlights destinations, SelectGrid or SelectSixthGrid records one, and
 * DoBlitz places the cards, returns every candidate to originalTable and reports the count to
 * AttackSetupManager. CancelBlitz returns the cards without moving any.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlitzSelection : MonoBehaviour
{
    /// <summary>
    /// Candidate cards stored as objects; each loop casts every element to Card. Replaced only when
    /// Setup receives a non-empty list.
    /// </summary>
    private List<object> cardsCanBlitz;
    public UITable table;
    public UITable originalTable;
    private List<Card> selectedCards = new List<Card>();
    private int blitzAllowed;
    public UILabel blitzCountLabel;
    public GameObject blitzCommitButton;
    public AttackSetupManager attackSetupManager;
    public GameObject blitzSetupPanel;

    public List<Nuts_GridPosition> validBlitzToLocations;
    private Nuts_GridPosition selectedGrid;
    private Nuts_GridSixthPosition selectedSixth;
    private bool canSelectSixth;

    public void Setup(List<object> possibleReformCards, int blitz, List<Nuts_GridPosition> blitzToLocations, bool blitzToSixth)
    {
        blitzSetupPanel.SetActive(true);
        selectedCards.Clear();
        selectedGrid = null;
        selectedSixth = null;
        canSelectSixth = blitzToSixth;
        validBlitzToLocations = blitzToLocations;
        blitzAllowed = blitz;
        // A null or empty list returns after the setup panel is shown and the selection state
        // reset, without activating this object or replacing cardsCanBlitz.
        if (possibleReformCards == null || possibleReformCards.Count == 0)
        {
            return;
        }
        cardsCanBlitz = possibleReformCards;
        foreach (Card card in possibleReformCards)
        {
            card.inBlitzPanel = true;
            card.gameObject.SetActive(true);
            // Reparenting moves the card into this panel's table; MarkParentAsChanged and
            // repositionNow make NGUI lay it out again.
            card.gameObject.transform.parent = table.gameObject.transform;
            NGUITools.MarkParentAsChanged(card.gameObject);
            card.Refresh();
            card.unavaliableOverlay.enabled = false;
        }

        table.repositionNow = true;
        gameObject.SetActive(true);
        UpdateBlitzCountLabel();
    }
    private void UpdateBlitzCountLabel()
    {
        blitzCountLabel.text = "Select upto " + blitzAllowed + " mech units for Blitz movement\n" + selectedCards.Count + " selected";
        blitzCommitButton.SetActive(selectedCards.Count > 0);
    }
    public void AddSelection(Card cardToAdd)
    {
        selectedCards.Add(cardToAdd);
        UpdateBlitzCountLabel();
    }
    public void RemoveSelection(Card cardToRemove)
    {
        selectedCards.Remove(cardToRemove);
        UpdateBlitzCountLabel();
    }
    /// <summary>
    /// The only limit check, since AddSelection appends without testing it. With blitzAllowed 2,
    /// zero or one selected allows another pick and two does not.
    /// </summary>
    public bool CanSelect()
    {
        return selectedCards.Count < blitzAllowed;
    }
    public void CancelBlitz()
    {
        foreach (Card card in cardsCanBlitz)
        {
            card.inBlitzPanel = false;
            card.Unselect();
            card.gameObject.SetActive(true);
            card.gameObject.transform.parent = originalTable.gameObject.transform;
            NGUITools.MarkParentAsChanged(card.gameObject);
            card.Refresh();
            card.unavaliableOverlay.enabled = false;
        }

        originalTable.repositionNow = true;
        gameObject.SetActive(false);
        attackSetupManager.CancelBlitz();
    }

    public void CommitBlitz()
    {
        blitzSetupPanel.SetActive(false);
        blitzCountLabel.text = "Select a location to blitz to\n ";
        GameGridManager gridManager = FindObjectOfType<GameGridManager>();

        gridManager.ResetHighlights();
        gridManager.ResetMovementHighlights();

        foreach (Nuts_GridPosition gridPos in validBlitzToLocations)
        {
            gridPos.HighlightGrid();
        }
        if (canSelectSixth)
        {
            gridManager.sixthGrid.HighlightGrid();
        }
    }

    /// <summary>
    /// Only locations from Setup's list are accepted; a rejected grid leaves the previous selection
    /// in place.
    /// </summary>
    public bool SelectGrid(Nuts_GridPosition gridToSelect)
    {
        if (validBlitzToLocations.Contains(gridToSelect))
        {
            selectedGrid = gridToSelect;
            return true;
        }
        return false;
    }

    public bool SelectSixthGrid(Nuts_GridSixthPosition sixthGrid)
    {
        if (canSelectSixth)
        {
            selectedSixth = sixthGrid;
            return true;
        }
        return false;
    }

    public void UnselectGrid()
    {
        if (selectedGrid != null)
        {
            selectedGrid.MovementUnhighlightGrid();
            selectedGrid = null;
        }
        if (selectedSixth != null)
        {
            selectedSixth.MovementUnhighlightGrid();
            selectedSixth = null;
        }
    }
    
    public void DoBlitz()
    {
        GameGridManager gridManager = FindObjectOfType<GameGridManager>();
        // A regular grid wins over the sixth if both were selected. When PlaceCardInSixth returns
        // true the method returns at once, skipping the remaining cards and all cleanup below.
        foreach (Card card in selectedCards)
        {
            card.attackedThisTurn = true;
            card.Unselect();

            if (selectedGrid != null)
                gridManager.PlaceCard(card, selectedGrid, false);
            else if (selectedSixth != null)
            {
                if (gridManager.PlaceCardInSixth(card))
                    return;
            }
            FindObjectOfType<GamePhaseManager>().CardMoved(card);

            attackSetupManager.RemoveCardFromBattle(card);
        }

        foreach (Card card in cardsCanBlitz)
        {
            card.inBlitzPanel = false;
            card.Unselect();
            // Unlike CancelBlitz, the returned cards are left inactive.
            card.gameObject.SetActive(false);
            card.gameObject.transform.parent = originalTable.gameObject.transform;
            NGUITools.MarkParentAsChanged(card.gameObject);
            card.Refresh();
            card.unavaliableOverlay.enabled = false;
        }

        originalTable.repositionNow = true;
        gameObject.SetActive(false);
        // Reports how many cards moved, then has the manager close the blitz step.
        attackSetupManager.BlitzUsed(selectedCards.Count);
        attackSetupManager.CancelBlitz();
    }
}
