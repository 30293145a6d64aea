using Rotorz.Tile;

public static class TileSystemExtensions
{
	/// <summary>
	/// Keeps row within 0..RowCount and column within 0..ColumnCount, both ends inclusive.
	/// </summary>
	public static void ClampIndex(this TileSystem ts, ref TileIndex index)
	{
		index.row = UnityEngine.Mathf.Clamp(index.row, 0, ts.RowCount);
		index.column = UnityEngine.Mathf.Clamp(index.column, 0, ts.ColumnCount);
	}
}
