/*
 * A press-down dismisses the objectives panel, which starts the game.
 */
using UnityEngine;

public class ObjectivesPress : MonoBehaviour {
	public ObjectivesPanelManager objectivesPanelManager;
	public void OnPress(bool isDown)
	{
		if (isDown)
		{
			objectivesPanelManager.Done();
		}
	}
}
