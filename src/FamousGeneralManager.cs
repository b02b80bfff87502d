/*
 * Keeps an ordered list of famous general cards in play and mirrors it onto a fixed row of visual
 * slots. Each add or remove rebuilds every slot: slot i shows card i, and slots past the card
 * count are hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
	
public class FamousGeneralManager : MonoBehaviour
{
	public List<FamousGeneralVisuals> famousGeneralVisuals = new List<FamousGeneralVisuals>();
	public List<Card> famousGeneralList = new List<Card>();

	public void AddFamousGeneral(Card famousGeneral) 
	{
		famousGeneralList.Add(famousGeneral);
		UpdateVisuals();
	}
	public void RemoveFamousGeneral(Card famousGeneral) 
	{
		famousGeneralList.Remove(famousGeneral);
		UpdateVisuals();
	}

	public void UpdateVisuals()
	{
		// Cards beyond the number of slots stay in the list but are not shown.
		for (int i = 0; i < famousGeneralVisuals.Count; i++)
		{
			
			if (i<famousGeneralList.Count)
			{
				Card tempCard = famousGeneralList[i];

				famousGeneralVisuals[i].gameObject.SetActive(true);
				// Only allied cards whose event name starts with "Truly" get the fixed special
				// display; an enemy card with such a name still goes through ShowGeneral.
				if (tempCard.isAllied)
				{
					if (tempCard.eventData.name.StartsWith("Truly"))
					{
						famousGeneralVisuals[i].ShowTrulyFamousGeneral();
					}
					else
					{
						famousGeneralVisuals[i].ShowGeneral(tempCard.isAllied, tempCard.eventSelectedDivision, tempCard);
					}
				}
				else
				{
					famousGeneralVisuals[i].ShowGeneral(tempCard.isAllied, tempCard.eventSelectedDivision, tempCard);
				}
			}
			else 
			{
				famousGeneralVisuals[i].gameObject.SetActive(false);
			}
		}
	}
}
