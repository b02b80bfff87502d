/// <summary>
/// Two web view orientations: portrait as 0, landscape as 1.
/// </summary>
public enum UniWebViewOrientation
{
	Portrait = 0,
	LandScape = 1
}
