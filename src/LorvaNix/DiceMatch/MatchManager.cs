using System.Collections.Generic;
using LorvaNix.Utils;
using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// Carries out the groups that FindChains and ActivateSpecialCells hand over.
    /// </summary>
    public class MatchManager : MonoBehaviour
    {
        public static MatchManager Instance;

        public float matchTime = 0.5f;
        /// <summary>
        /// Points for every removed cell, times the combo multiplier.
        /// </summary>
        public int pointsPerCell = 10;

        List<CellBGGroup> matchGroups = new List<CellBGGroup>();

        void Awake()
        {
            Instance = this;
        }

        public void Reset()
        {
            matchGroups = new List<CellBGGroup>();
        }

        public void AddMatchGroup(CellBGGroup group)
        {
            matchGroups.Add(group);
        }

        /// <summary>
        /// The other tiles' cells slide into the anchor and are gone within matchTime. A simple
        /// anchor becomes a die of the next value (S6 becomes RD), marked justPlaced; an RD anchor
        /// is removed with its row.
        /// </summary>
        public void Match()
        {
            foreach (CellBGGroup group in matchGroups)
            {
                CellBG anchor = group.anchorTile;
                // Two RD cells in one row: the first one's group has already cleared the other.
                if (anchor.cellObject == null)
                    continue;

                CellSubType anchorType = anchor.GetSubType();
                foreach (CellBG tile in group.tiles)
                {
                    if (tile != anchor && tile.cellObject != null)
                        RemoveCell(tile, anchor.transform.position);
                }

                if (anchorType == CellSubType.RD)
                {
                    RemoveCell(anchor, anchor.transform.position);
                }
                else
                {
                    Cell oldCell = anchor.cellObject;
                    anchor.ResetCellBG();
                    oldCell.DestroyCell(0f);
                    GamePlayManager.Instance.CreateCell(CellContentHolder.Instance.GenerateParamsSetForNewCell(CellComplexType.SIMPLE, anchorType + 1), anchor);
                    anchor.cellObject.justPlaced = true;
                }
            }
        }

        void RemoveCell(CellBG tile, Vector3 target)
        {
            Cell cell = tile.cellObject;
            tile.ResetCellBG();
            CurveTweenManager.Instance.AddObject(cell.transform, target, matchTime, 0f, "Linear", false, false);
            cell.DestroyCell(matchTime);
            ScoreManager.Instance.AddScore(pointsPerCell);
        }
    }
}
