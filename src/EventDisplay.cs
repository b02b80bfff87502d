/*
 * Shows an event's name and sprite on a label and sprite pair assigned in the Inspector.
 */
using UnityEngine;

public class EventDisplay : MonoBehaviour
{
    public UILabel eventLabel;
    public UISprite eventSprite;

    public void DisplayEvent(string eventName, string eventSpriteName)
    {
        eventLabel.text = eventName;
        eventSprite.spriteName = eventSpriteName;
    }
}
