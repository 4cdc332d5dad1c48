using System;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// The two dice of one piece.
    /// </summary>
    [Serializable]
    public class DominoContent
    {
        public CellParamsSet cellParams_1;
        public CellParamsSet cellParams_2;
    }
}
