/*
 * Draws one famous-general slot as a sprite, a division badge and a tooltip on the same
 * GameObject. ShowGeneral fills these from a card, while ShowTrulyFamousGeneral uses fixed content
 * and clears the stored card, so a null famousGeneralCard marks that state.
 */
using UnityEngine;

public class FamousGeneralVisuals : MonoBehaviour
{

    public UISprite famousGeneralSprite;
    public DivisionDisplay divisionDisplay;
    public Card famousGeneralCard;


    public void ShowGeneral(bool allied, int division,Card card)
    {
        if (allied)
        {
            famousGeneralSprite.spriteName = "icon_event_famousUSgeneral";
        }
        else
        {
            famousGeneralSprite.spriteName = "icon_event_famousSSgeneral";
        }

        // A card whose play modifier negates famous generals is drawn half transparent; the else
        // branch restores full opacity because slots are reused.
        if (card.eventData.statModifierToPlay.negateFamousGeneral)
        {
            famousGeneralSprite.alpha = .5f;
        }
        else
        {
            famousGeneralSprite.alpha = 1f;
        }
        divisionDisplay.ShowDivision(division);
        famousGeneralCard = card;

        // Effect summaries hold line breaks as the token NEWLINE, swapped here for the platform
        // newline.
        string description = card.eventData.effectSummary.Replace("NEWLINE",System.Environment.NewLine);

        // Needs a SideTooltip component on this same GameObject.
        SideTooltip tooltip = gameObject.GetComponent<SideTooltip>();
        tooltip.SetTooltipText(card.eventData.name + "\n\nFor each card of its division\n" + description);
    }

    public void ShowTrulyFamousGeneral()
    {
        famousGeneralSprite.alpha = 1f;
        famousGeneralSprite.spriteName = "icon_event_trulyfamousgeneral";
        divisionDisplay.ShowDivision(0);
        famousGeneralCard = null;

        SideTooltip tooltip = gameObject.GetComponent<SideTooltip>();
        tooltip.SetTooltipText("Truly Famous General: Patton\n\nFor each card in grid\n+1 Cohesion +1 Armor\nCoordinated attacks from upto 3 areas");
    }

}
