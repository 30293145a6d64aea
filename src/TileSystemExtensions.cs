using Rotorz.Tile;

public static class TileSystemExtensions
{
	/// <summary>
	/// Keeps row within 0..RowCount - 1 and column within 0..ColumnCount - 1, inside the grid.
	/// </summary>
	public static void ClampIndex(this TileSystem ts, ref TileIndex index)
	{
		index.row = UnityEngine.Mathf.Clamp(index.row, 0, ts.RowCount - 1);
		index.column = UnityEngine.Mathf.Clamp(index.column, 0, ts.ColumnCount - 1);
	}
}
