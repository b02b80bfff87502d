/*
 * Copies the armor-commit toggle into the attack setup and refreshes its totals.
 */
using UnityEngine;

public class UpdateArmorCommitedToggle : MonoBehaviour
{
    public UIToggle toggle;

    public AttackSetupManager attackSetupManager;

    public void UpdateToggle()
    {
        // The flag is set before the defender, attack and blitz values are recomputed, so they all
        // use the new choice.
        attackSetupManager.isCommitArmor = toggle.value;
        attackSetupManager.UpdateDefenderNumbers();
        attackSetupManager.UpdateAttackNumbers();
        attackSetupManager.UpdateBlitzPossible();
    }
}
