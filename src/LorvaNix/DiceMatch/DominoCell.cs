using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// One die of a piece in the hand or the stacks.
    /// </summary>
    public class DominoCell : MonoBehaviour
    {
        public CellComplexType complexType;
        public CellSubType subType;
    }
}
