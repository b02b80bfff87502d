/*
 * Releasing the press cancels the attack setup manager's animations.
 */
using UnityEngine;

public class CancelCombat : MonoBehaviour
{
    public AttackSetupManager attackSetupManager;

    void OnPress(bool isDown)
    {
        if (!isDown)
        {
            attackSetupManager.CancelAnimations();
        }
    }
}
