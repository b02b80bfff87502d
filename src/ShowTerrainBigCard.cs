/*
 * Shows the terrain or population big card through CardListManager while this object is pressed or
 * hovered, and hides it on release or hover exit; the terrain flag picks which card.
 */
using UnityEngine;

public class ShowTerrainBigCard : MonoBehaviour {
	public CardListManager cardListManager;
	public bool terrain = true;
	public void OnPress(bool isDown)
	{
		UpdateDisplay(isDown);
	}
	
	public void OnHover(bool isOver)
	{
		UpdateDisplay(isOver);
	}
	
	void UpdateDisplay(bool show)
	{
		if(show)
		{
			if(terrain)
			{
				cardListManager.ShowTerrainCard();
			}
			else
			{
				cardListManager.ShowPopulationCard();
			}
		}
		else
		{
			cardListManager.HideCard();
		}
	}
}
