/*
 * Displays one fuel shortage card in a slot: it sets the tooltip text, records the affected
 * division and modifier, and shows the division. The sprite is dimmed when the modifier ignores
 * the shortage.
 */
using UnityEngine;

public class FuelShortageVisuals : MonoBehaviour
{
    public UISprite fuelShortageSprite;
    public DivisionDisplay divisionDisplay;
    public int selectedDivision;
    public Stat_Modifier fuelShortage;

    public void ShowFuelShortage(int division, Stat_Modifier statModifier)
    {
        // Requires a SideTooltip on the same object.
        SideTooltip tooltip = gameObject.GetComponent<SideTooltip>();
        tooltip.SetTooltipText("Fuel Shortage\n\nAll mech units of one German division are treated as foot units.  Card remains in play for duration of the game unless cancelled or supressed by another card.");

        fuelShortage = statModifier;
        selectedDivision = division;
        divisionDisplay.ShowDivision(division);

        if (statModifier.ignoreFuelShortage)
        {
            // Half transparency marks a shortage that is currently ignored.
            fuelShortageSprite.alpha = 0.5f;
        }
        else
        {
            fuelShortageSprite.alpha = 1.0f;
        }
    }
}
