/*
 * Tracks the fuel shortage cards in play and mirrors them onto a fixed pool of visual slots, one
 * card per slot in list order. Adding or removing a card refreshes every slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class FuelShortageManager : MonoBehaviour
{
    public List<FuelShortageVisuals> fuelShortageVisuals = new List<FuelShortageVisuals>();
    public List<Card> fuelShortageList = new List<Card>();

    public void AddFuelShortage(Card fuelShortage)
    {
        fuelShortageList.Add(fuelShortage);
        UpdateVisuals();
    }

    public void RemoveFuelShortage(Card fuelShortage)
    {
        fuelShortageList.Remove(fuelShortage);
        UpdateVisuals();
    }

    public void UpdateVisuals()
    {
        // Slot i shows card i. With 4 slots and 2 cards, slots 0–1 are shown and 2–3 hidden; cards
        // beyond the slot count stay in the list but are not drawn.
        for (int i = 0; i < fuelShortageVisuals.Count; i++)
        {
            if (i < fuelShortageList.Count)
            {
                Card card = fuelShortageList[i];
                fuelShortageVisuals[i].gameObject.SetActive(true);
                fuelShortageVisuals[i].ShowFuelShortage(card.eventSelectedDivision, card.eventData.statModifierToPlay);
            }
            else
            {
                fuelShortageVisuals[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Checks every card, including ones without a visible slot.
    /// </summary>
    public bool DivisionHasFuelShortage(int division)
    {
        foreach (Card card in fuelShortageList)
        {
            if (card.eventSelectedDivision == division)
            {
                return true;
            }
        }
        return false;
    }
}
