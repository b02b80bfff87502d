// Stand-in for Unity's uGUI Text and InputField (UnityEngine.UI), used only by the licence-key screen: components that hold their (serialised) text.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		[field: SerializeField] public string text { get; set; } = "";
	}

	public class InputField : MonoBehaviour
	{
		[field: SerializeField] public string text { get; set; } = "";
	}
}
