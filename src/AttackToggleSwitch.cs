/*
 * On press-down, plays its click sound and passes its toggle with true to the attack setup
 * manager's UpdateAttackTypeToggle, looking up the manager and sound component the first time if
 * they are unassigned.
 */
using UnityEngine;

public class AttackToggleSwitch : MonoBehaviour
{
    public AttackSetupManager attackSetupManager;
    public UIToggle toggleToSwitchFor;
    public UIPlaySound sound;
	
	public void OnPress(bool isDown)
    {
        if (isDown)
        {
            if (attackSetupManager == null)
            {
                attackSetupManager = FindObjectOfType<AttackSetupManager>();
            }
            if (sound == null)
            {
                sound = gameObject.GetComponent<UIPlaySound>();
            }

            if (sound != null)
            {
                sound.Play();
            }
            attackSetupManager.UpdateAttackTypeToggle(toggleToSwitchFor, true);
        }
    }
}
