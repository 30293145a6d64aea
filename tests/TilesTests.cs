/*
 * ClampIndex should pull each coordinate into the grid: on 4 rows by 5 columns, (4, 9) becomes (3,
 * 4) and (-1, -7) becomes (0, 0). The assembly runs tests one at a time, as they share static
 * state.
 */
using Rotorz.Tile;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TilesTests
{
    [Fact]
    public void ClampIndexKeepsTheIndexInsideTheGrid()
    {
        Scene.Clear();
        var tiles = new GameObject("Tiles").AddComponent<TileSystem>();
        tiles.RowCount = 4;
        tiles.ColumnCount = 5;
        var past = new TileIndex(4, 9);
        tiles.ClampIndex(ref past);
        Assert.Equal((3, 4), (past.row, past.column));
        var negative = new TileIndex(-1, -7);
        tiles.ClampIndex(ref negative);
        Assert.Equal((0, 0), (negative.row, negative.column));
    }
}
