// Stand-in for Rotorz Tile System: a grid's size and a tile's index, nothing painted.
namespace Rotorz.Tile
{
    public class TileSystem : UnityEngine.MonoBehaviour
    {
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
    }

    public struct TileIndex
    {
        public int row;
        public int column;
        public TileIndex(int row, int column) { this.row = row; this.column = column; }
    }
}
