// Stand-in for NGUI's controls and containers (UIButton, UIToggle, UIInput, UIPlaySound, UIDragScrollView, UIPanel,
// UIRoot): each holds the state the game writes or the host sets.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	[field: SerializeField] public bool isEnabled { get; set; } = true;
	[field: SerializeField] public string normalSprite { get; set; }
}

public class UIToggle : MonoBehaviour
{
	[field: SerializeField] public bool value { get; set; }

	public void Set(bool state) { value = state; }
}

public class UIInput : MonoBehaviour
{
	[field: SerializeField] public string value { get; set; } = "";
}

public class UIPlaySound : MonoBehaviour
{
	// Silent: there is no sound device.
	public void Play() { }
}

public class UIDragScrollView : MonoBehaviour
{
	// Receiver for Card's SendMessage("OnEnable"); there is no scroll view to drag.
	void OnEnable() { }
}

public class UIPanel : MonoBehaviour
{
	[field: SerializeField] public float width { get; set; }
}

public class UIRoot : MonoBehaviour
{
	[field: SerializeField] public int activeHeight { get; set; } = 720;
}
