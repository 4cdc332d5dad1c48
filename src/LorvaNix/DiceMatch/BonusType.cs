/*
 * Three bonus kinds: EMPTY, the change bonus and the remove bonus.
 */
namespace LorvaNix.DiceMatch
{
    public enum BonusType
    {
        EMPTY,
        ChangeBonus,
        RemoveBonus
    }
}
