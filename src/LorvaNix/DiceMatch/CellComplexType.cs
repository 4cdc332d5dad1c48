/*
 * Cell kinds; an empty background reports EMPTY, which is zero.
 */
namespace LorvaNix.DiceMatch
{
    public enum CellComplexType
    {
        EMPTY = 0,
        SIMPLE,
        BONUS
    }
}
