// The scenes of the build, as their scene files would hold them: objects, the project's components, the widgets that the
// code reads, the inspector values that are not references, and what the buttons are wired to. No game logic.
using UnityEngine;

public static partial class Scenes
{
	// Level 0: the licence screen, an uGUI canvas with the key field and the message text (wired by field name), and
	// three buttons.
	public static void Licence()
	{
		GameObject canvas = Host.Make("Canvas");
		Authentication authentication = Host.Make<Authentication>("Authentication", canvas);
		authentication.productID = "0";
		Host.On("type", text => { authentication.UnityInput.text = text; authentication.OnSubmit(); });
		Host.On("Submit", authentication.OnSubmit);
		Host.On("Support", authentication.ClickSupport);
		Host.On("Exit", authentication.ClickExit);
	}
}
