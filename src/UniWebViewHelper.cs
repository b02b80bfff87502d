/*
 * Static shortcuts that return the current screen height and width from Unity's Screen.
 */
using UnityEngine;

public class UniWebViewHelper
{

	//----------------
	// Layout
	//----------------
	public static int screenHeight
	{
		get
		{
			return Screen.height;
		}
	}
	public static int screenWidth
	{
		get
		{
			return Screen.width;
		}
	}
	
}
