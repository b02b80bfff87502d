using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The defender's terrain hit-absorb indicator in the attack panel.
/// </summary>
public class HitAbsorbManager : MonoBehaviour
{

    /// <summary>
    /// Shows the first total indicators and hides the rest; of those shown, the first absorbed are
    /// greyed out as used. A city, town or village (populated) shows the town icon, other terrain
    /// the terrain icon.
    /// </summary>
    public void UpdateAbsorbedHits(int absorbed, int total, bool populated)
    {
        for (int i = 0; i < absorbIndicators.Count; i++)
        {
            if (i < total)
            {
                absorbIndicators[i].enabled = true;
                if (populated)
                {
                    absorbIndicators[i].spriteName = "map_icon_town";
                }
                else
                {
                    absorbIndicators[i].spriteName = "map_icon_terrain";
                }
                absorbIndicators[i].color = i < absorbed ? Color.grey : Color.white;
            }
            else
            {
                absorbIndicators[i].enabled = false;
            }
        }

    }

    public List<UISprite> absorbIndicators;

}
