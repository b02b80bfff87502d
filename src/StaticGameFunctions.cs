/*
 * Maps a row and column to a flat index with six rows per column; for example, row 2, column 3
 * gives 20.
 */
using UnityEngine;

public static class StaticGameFunctions
{
	public static int GetPosOnGrid(int row, int column)
	{
		return column * 6 + row;
	}
}
