/*
 * Keeps a help tooltip's text in step with the current game phase and shows the tooltip only while
 * the control is pressed. Start subscribes to the phase manager's phase-start notifier, then calls
 * the handler once so the text matches the phase already running; OnDestroy removes the
 * subscription.
 */
using UnityEngine;

public class ToggleTooltip : MonoBehaviour
{
    public GameObject tooltip;

    public GamePhaseManager gpm;

    public UILabel tooltipLabel;

    public void Start()
    {
        gpm.nextPhaseStartNotifier += NewPhase;
        tooltipLabel.text = "American side draws 7 cards total on the first turn for each sector ( North and South ), excluding any terrain cards drawn which are played automatically\nGerman side draws 13 cards on the first turn for each sector ( North and South ).";
        // Calling the handler here sets the text for the current phase, because no notification
        // arrives for the phase already running.
        NewPhase(true);
    }

    private void OnDestroy()
    {
        // Checked for null so the handler can be removed safely when the phase manager is already
        // gone.
        if (gpm != null)
        {
            gpm.nextPhaseStartNotifier -= NewPhase;
        }
    }

    /// <summary>
    /// The reset argument is not used. Phases without a case leave the previous text in place.
    /// </summary>
    private void NewPhase(bool reset)
    {
        switch (gpm.phase)
        {
            case GamePhaseManager.GamePhase.START:
                tooltipLabel.text = "American side draws 7 cards total on the first turn for each sector ( North and South ), excluding any terrain cards drawn which are played automatically\nGerman side draws 13 cards on the first turn for each sector( North and South ).";
                break;
            case GamePhaseManager.GamePhase.GERMAN_COHESION:
            case GamePhaseManager.GamePhase.AMERICAN_COHESION:
                tooltipLabel.text = "All units that have taken hits in the last round of combat must take a cohesion check at the start of their next turn, to see if their morale will hold. The higher the unit's cohesion value (after hits and any event or terrain modifiers have been applied), the higher the chance it will pass.\nUnits that pass their cohesion check have all hits removed and return to full strength. Units that fail are destroyed at the end of the turn.";
                break;
            case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
            case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
                tooltipLabel.text = "If American hand has less than 7 cards for that deck, it is filled to 7, otherwise it's dealt 2 cards.\n.German side is dealt 3 cards for each sector ( North and South ) for every turn but the last when it is delt 1 per deck. Select your Unit deck to view all cards in your hand. Units that can be deployed this turn are highlighted. Select a unit to see available tiles turn green, then drag the unit onto any green tile to deploy. Press & hold any unit to view more details.\n\nAmericans can deploy one unit to each grid per reinforcement turn\nGermans do not have this limit, but may only reinforce once per turn, per sector (North and South) to an alternate location.  This happens when the units listed grid is occupied.";
                break;
            case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
            case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
                tooltipLabel.text = "Select any square to view all units present. Units that can move are highlighted in yellow. Select a unit and its movement range will be displayed on the board in green. The range depends on the type of unit, and movement will affect their ability to attack in the next phase.\n\nLeg Units may move 1 square. Any leg units that move this phase may not attack until next turn.\nMech Units may move 2 squares, or 1 square and attack next phase.\nAirborne units move as mechs on their first turn, but thereafter are treated as leg units.\n\nWhen defending, any terrain cards in use will modify the combat values. To change which terrain the unit is in, drag it to the right, then to inside the white bars for the populated area, or outside for the other terrain.\n\nGerman Mech units may only enter locations with a river if an city/town card with a bridge is in the grid that is not occupied by American units, or if an armor engineer card has been played on that river location.\n\nAny unit(s) may move into and through any grid that has all of its occupants placed under a town or city. Encircled units may only attack and be attacked by enemy units occupying the same grid, and may not move.";
                break;
            case GamePhaseManager.GamePhase.GERMAN_COMBAT:
            case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
                tooltipLabel.text = "Declare an attack by selecting a formation, then selecting an enemy formation (possible targets highlighted in red). This shows defender strength. Confirm your attack by pressing the Combat button to advance to combat setup.";
                break;
        }
    }

    /// <summary>
    /// Shows the tooltip while pressed and hides it when released.
    /// </summary>
    public void OnPress(bool isDown)
    {
        tooltip.SetActive(isDown);
    }
}
