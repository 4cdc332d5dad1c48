using System;
using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// What a new cell is made of. A set without a prefab stands for an empty cell.
    /// </summary>
    [Serializable]
    public class CellParamsSet
    {
        public GameObject cellPrefab;
        public CellComplexType cellComplexType;
        public CellSubType cellSubType;
    }
}
