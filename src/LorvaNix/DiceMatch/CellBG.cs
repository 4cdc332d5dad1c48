using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// One background square of the grid, linked to its neighbours and to the cell it holds.
    /// </summary>
    public class CellBG : MonoBehaviour
    {
        public int lineX;
        public int lineY;

        public CellBG cellBGTop;
        public CellBG cellBGBottom;
        public CellBG cellBGLeft;
        public CellBG cellBGRight;

        public bool isOccupied;
        public Cell cellObject;

        public bool flagChecked;
        public bool flagMerge;
        public bool flagDestroy;

        /// <summary>
        /// Shown while a dragged piece is over this background.
        /// </summary>
        [SerializeField] GameObject attractionHighlight;

        public CellComplexType GetComplexType()
        {
            if (cellObject == null)
                return CellComplexType.EMPTY;
            return cellObject.complexType;
        }

        public CellSubType GetSubType()
        {
            if (cellObject == null)
                return CellSubType.EMPTY;
            return cellObject.subType;
        }

        /// <summary>
        /// Frees the background and clears its flags.
        /// </summary>
        public void ResetCellBG()
        {
            isOccupied = false;
            cellObject = null;
            flagChecked = false;
            flagMerge = false;
            flagDestroy = false;
        }

        public void ChangeAttractingState(bool attracting)
        {
            attractionHighlight.SetActive(attracting);
        }
    }
}
