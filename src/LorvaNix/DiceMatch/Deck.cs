/*
 * A serializable list of piece contents built by CellContentHolder.
 */
using System;
using System.Collections.Generic;

namespace LorvaNix.DiceMatch
{
    [Serializable]
    public class Deck
    {
        public List<DominoContent> dominoesContent = new List<DominoContent>();
    }
}
