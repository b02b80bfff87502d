// The scene "Game", as its scene file would hold it: the board, hands, decks, panels, managers and prefabs. No game logic.
using UnityEngine;

public static partial class Scenes
{
	public static void Game()
	{
	}
}
