using System.Collections.Generic;
using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// A stack of pieces waiting to be dealt; the last one put on top is dealt first.
    /// </summary>
    public class StackController : MonoBehaviour
    {
        List<GameObject> dominoes = new List<GameObject>();

        public void PutTopDomino(GameObject domino)
        {
            dominoes.Add(domino);
        }

        /// <summary>
        /// Takes the top piece off the stack.
        /// </summary>
        public GameObject GetTopDomino()
        {
            GameObject top = dominoes[dominoes.Count - 1];
            dominoes.RemoveAt(dominoes.Count - 1);
            return top;
        }

        public int GetDominoesCount()
        {
            return dominoes.Count;
        }
    }
}
