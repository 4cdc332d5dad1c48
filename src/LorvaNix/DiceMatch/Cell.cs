using System;
using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// A die on the grid, held by a CellBG with the same lineX and lineY.
    /// </summary>
    public class Cell : MonoBehaviour
    {
        public CellComplexType complexType;
        public CellSubType subType;
        public int lineX;
        public int lineY;
        public CellBG holder;

        public int movesToMake;
        public bool justMoved;
        public bool justPlaced;

        bool bonusTargetingComplete = true;

        public event Action<Cell> BeforeDestroy;

        public void DestroyCell(float delay)
        {
            if (BeforeDestroy != null)
                BeforeDestroy(this);
            Destroy(gameObject, delay);
        }

        public void ChangeBonusTargetingCompleteState(bool newState)
        {
            bonusTargetingComplete = newState;
        }

        /// <summary>
        /// While remove-bonus targeting is pending, a tap marks this die for removal and
        /// completes the targeting.
        /// </summary>
        void OnMouseDown()
        {
            if (!bonusTargetingComplete)
            {
                holder.flagDestroy = true;
                GamePlayManager.Instance.ChangeBonusTargetingCompleteState(true);
            }
        }
    }
}
