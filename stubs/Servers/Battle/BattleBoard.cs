// Stand-in for the battle server's board geometry (no game type): the 7x5 board of tiles numbered as the client's IntVector2 numbers them
// (index = column * 5 + row, column 0 at the left side's back), and the distances between tiles (steps across and along).
using System;
using System.Collections.Generic;

public static class BattleBoard
{
	public const int COLUMNS = 7;
	public const int ROWS = 5;
	public const int TILES = COLUMNS * ROWS;

	public static int index(int column, int row)
	{
		return column * ROWS + row;
	}

	public static int column(int index)
	{
		return index / ROWS;
	}

	public static int row(int index)
	{
		return index % ROWS;
	}

	public static bool is_valid(int index)
	{
		return index >= 0 && index < TILES;
	}

	/// <summary>The steps between two tiles (across columns and along rows), as the client's IntVector2.distance counts them.</summary>
	public static int distance(int a, int b)
	{
		return Math.Abs(column(a) - column(b)) + Math.Abs(row(a) - row(b));
	}

	/// <summary>The tiles one step from a tile, in a fixed order.</summary>
	public static IEnumerable<int> neighbours(int tile)
	{
		int tile_column = column(tile);
		int tile_row = row(tile);
		if (tile_column + 1 < COLUMNS)
			yield return index(tile_column + 1, tile_row);
		if (tile_column - 1 >= 0)
			yield return index(tile_column - 1, tile_row);
		if (tile_row + 1 < ROWS)
			yield return index(tile_column, tile_row + 1);
		if (tile_row - 1 >= 0)
			yield return index(tile_column, tile_row - 1);
	}
}
