// The scenes "Intro" (level 1), "Menus" (level 2) and "MoreGames", as their scene files would hold them. No game logic.
using UnityEngine;

public static partial class Scenes
{
	public static void Intro()
	{
	}

	public static void Menus()
	{
	}

	public static void MoreGames()
	{
	}
}
