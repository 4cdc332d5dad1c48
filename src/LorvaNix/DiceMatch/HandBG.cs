using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// The background of one hand slot.
    /// </summary>
    public class HandBG : MonoBehaviour
    {
        public int lineX;
        public int lineY;
    }
}
