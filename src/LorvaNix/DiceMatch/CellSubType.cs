namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// A die's value; RD clears its row. Every name but EMPTY is exactly two characters, because
    /// the save records read them back by width.
    /// </summary>
    public enum CellSubType
    {
        EMPTY = 0,
        S1,
        S2,
        S3,
        S4,
        S5,
        S6,
        RD
    }
}
