using UnityEngine;

/// <summary>
/// Script that handles the display of the tooltip that explains what 
/// all the stats mean in the combat panel UI.
/// </summary>
public class CombatToolTip : MonoBehaviour {

    public GameObject tooltip;
    public UILabel tooltipLabel;

    public void Start() {
        // This is set at Start, so it replaces any text the label was given in the Inspector.
        tooltipLabel.text = "Choose your attack force. Any units that don't participate in this attack may attack into another location this turn." +
            "\n\nAttack Strength: This is the total sum of each of your unit's values, plus any terrain bonuses, plus divisional integrity." +
            "\n\nBombardment vs Assault: Bombardment means only your artillery will engage in the attack. Assault means at least your infantry and artillery will engage, plus your armor if you choose to commit it." +
            "\n\nCommit Armor: Your armor strength may be committed to the attack, or held back. If not committed, your armor does not fire but the defender armor fire is reduced by half (to a minimum value of 1).";
    }

    public void OnPress(bool isDown) {
        // The tooltip stays open only while the press is held, and release hides it.
        tooltip.SetActive(isDown);
    }
}
