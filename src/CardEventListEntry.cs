/*
 * Fills one event list row with a title, a description, an icon and the id of the event's card
 * data.
 */
using UnityEngine;

public class CardEventListEntry : MonoBehaviour 
{
	public UILabel eventTitle;
	public UILabel eventDescription;
	public UISprite eventSprite;
	public string eventCardDataID;

	public void Setup (string name, string effectSummary, string iconName, string id)
	{
		eventTitle.text = name;
		// Each literal "NEWLINE" token in the summary becomes a real line break.
		eventDescription.text = effectSummary.Replace("NEWLINE", System.Environment.NewLine);
		eventSprite.spriteName = iconName;
		eventCardDataID = id;
	}

	void OnPress (bool isDown)
	{
	}
}
