using System.Collections.Generic;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// A connected group of backgrounds that may be matched together.
    /// </summary>
    public class CellBGGroup
    {
        public List<CellBG> tiles = new List<CellBG>();
        public bool matchable;
        public bool dirtyFlag;

        CellBG anchor;

        public void AddTile(CellBG tile)
        {
            tiles.Add(tile);
        }

        /// <summary>
        /// The tile the others merge into. Unless set, it is the tile whose cell was just placed,
        /// else the one whose cell just moved, else the first.
        /// </summary>
        public CellBG anchorTile
        {
            get
            {
                if (anchor != null)
                    return anchor;
                CellBG placed = tiles.Find(a => a.cellObject != null && a.cellObject.justPlaced);
                if (placed != null)
                    return placed;
                CellBG moved = tiles.Find(a => a.cellObject != null && a.cellObject.justMoved);
                if (moved != null)
                    return moved;
                return tiles[0];
            }
            set { anchor = value; }
        }
    }
}
