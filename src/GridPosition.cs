/*
 * Holds the ordered contents of one card area, which may be Card components or raw card data
 * objects. For Cards it keeps each card's back-reference to its area in step and fires optional
 * added and removed callbacks. AddCardToArea first takes a Card out of its previous area, so
 * moving a card is a single call. GetCardIDList turns the contents into the id strings that
 * GameSaveLoad stores per grid.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridPosition : MonoBehaviour
{
    public delegate void CardAddedToGrid(GridPosition gridPosition, object card);

    public delegate void CardRemovedFromGrid(GridPosition gridPosition, object card);

    public CardAddedToGrid cardAddedToGrid;
    public CardRemovedFromGrid cardRemovedFromGrid;

    public UITable grid;
    public List<object> cards = new List<object>();

    public void RemoveCardFromArea(object card)
    {
        // Removing an absent card changes nothing in the list. The card's area is still cleared
        // and the callback still fires.
        cards.Remove(card);
        if (grid != null)
        {
            grid.repositionNow = true;

        }

        //Notify the card that it is no longer positioned in this grid
        if (card.GetType() == typeof(Card))
        {
            Card c = card as Card;
            c.SetGridPos(null);
        }

        if (cardRemovedFromGrid != null)
        {
            cardRemovedFromGrid(this, card);
        }
    }

    public void AddCardToArea(object card)
    {
        //Remove card from previous grid (if exists) 
        if (card.GetType() == typeof(Card))
        {
            Card c = card as Card;

            GridPosition prevGridPos = c.GetGridPos();
            if (prevGridPos != null)
            {
                prevGridPos.RemoveCardFromArea(c);
            }
            // A non-unit card sent to the area named "DeadGrid" has its delegates unregistered and
            // is hidden. The check uses this GameObject's name.
            if (!c.isUnit && this.name == "DeadGrid")
            {
                c.UnRegisterDelegates();
                c.gameObject.SetActive(false);
            }
        }

        //In any case, add card to this grid, update table, notify card of grid position
        cards.Add(card);
        if (grid != null)
        {
            grid.repositionNow = true;
        }

        //Notify the card that this object is positioned in current grid
        if (card.GetType() == typeof(Card))
        {
            Card c = card as Card;
            c.SetGridPos(this);
        }


        // Callbacks fire after the list and the card's back-reference are updated, so handlers see
        // the new state.
        if (cardAddedToGrid != null)
        {
            cardAddedToGrid(this, card);
        }
    }

    public List<object> FindAll(System.Predicate<object> match)
    {
        return cards.FindAll(match);
    }

    public int FindAllCount(System.Predicate<object> match)
    {
        return cards.FindAll(match).Count;
    }

    public int Count()
    {
        return cards.Count;
    }

    /*Retrieves positiones cards list as a list of unique ids as strings.
     * */
    public List<string> GetCardIDList()
    {
        // Unit Cards report data.id and other Cards report eventData.id. CardData, EventCardData
        // and TerrainCardData entries report their own id. Entries of any other type are skipped,
        // so the list can be shorter than Count().
        List<string> result = new List<string>();
        foreach (object obj in cards)
        {
            System.Type objType = obj.GetType();
            if (objType == typeof(Card))
            {
                var component = obj as Card;

                if (component.isUnit)
                    result.Add(component.data.id);
                else
                    result.Add(component.eventData.id);

            }
            else if (objType == typeof(CardData))
            {
                var component = obj as CardData;

                result.Add(component.id);
            }
            else if (objType == typeof(EventCardData))
            {
                var component = obj as EventCardData;

                result.Add(component.id);
            }
            else if (objType == typeof(TerrainCardData))
            {
                var component = obj as TerrainCardData;

                result.Add(component.id);
            }

        }

        return result;
    }

    public bool ContainsCardOfName(string cardName)
    {
        foreach (object obj in cards)
        {
            if (obj.GetType() == typeof(Card))
            {
                var card = obj as Card;

                // && binds tighter than ||. A unit matches on its data name and a non-unit on its
                // event name.
                if (card.isUnit && card.data.name == cardName || !card.isUnit && card.eventData.name == cardName)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
