/*
 * Shows one indicator sprite per airstrike, using the allied or German icon, and hides the unused
 * indicators.
 */
using System.Collections.Generic;
using UnityEngine;

public class AirstrikeIndicatorManager : MonoBehaviour
{

    public void ShowAirstrike(bool airstrikeAllied, int strikeCount)
    {
        for (int i = 0; i < airstrikeIndicators.Count; i++)
        {
            // Indicators are filled in list order: with 5 indicators and strikeCount 2, indices 0
            // and 1 show and 2 to 4 hide. A count of zero or less hides all of them, and a count
            // above the list size shows all of them.
            if (i < strikeCount)
            {
                airstrikeIndicators[i].enabled = true;
                if (airstrikeAllied)
                {
                    airstrikeIndicators[i].spriteName = "icon_event_usairstrikes";
                }
                else
                {
                    airstrikeIndicators[i].spriteName = "icon_event_luftwaffeairstrike";
                }
            }
            else
            {

                airstrikeIndicators[i].enabled = false;
            }
        }

    }

    public List<UISprite> airstrikeIndicators;

}
