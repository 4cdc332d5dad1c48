using System.Collections.Generic;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// Settles which of the groups found in one round of FindChains are matched.
    /// </summary>
    public class CellBGGroupComparator
    {
        public static CellBGGroupComparator Instance;

        public List<CellBGGroup> CellBGGroups = new List<CellBGGroup>();

        public static CellBGGroupComparator GetInstance()
        {
            if (Instance == null)
                Instance = new CellBGGroupComparator();
            return Instance;
        }

        public void AddGroup(CellBGGroup group)
        {
            CellBGGroups.Add(group);
        }

        public void Reset()
        {
            CellBGGroups = new List<CellBGGroup>();
        }

        /// <summary>
        /// Groups that share a tile are dirty. Every clean group becomes matchable, and of the
        /// dirty ones the largest does; the tiles of matchable groups get flagMerge. Returns
        /// whether any group was dirty, so that FindChains searches again.
        /// </summary>
        public bool FindConcurentGroups()
        {
            CellBGGroup largestDirty = null;
            foreach (CellBGGroup group in CellBGGroups)
            {
                group.dirtyFlag = CellBGGroups.Exists(other => other != group && other.tiles.Exists(tile => group.tiles.Contains(tile)));
                group.matchable = !group.dirtyFlag;
                if (group.dirtyFlag && (largestDirty == null || group.tiles.Count > largestDirty.tiles.Count))
                    largestDirty = group;
            }

            if (largestDirty != null)
                largestDirty.matchable = true;

            foreach (CellBGGroup group in CellBGGroups)
            {
                if (group.matchable)
                {
                    foreach (CellBG tile in group.tiles)
                        tile.flagMerge = true;
                }
            }

            return largestDirty != null;
        }
    }
}
