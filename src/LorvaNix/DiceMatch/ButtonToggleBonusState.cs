/*
 * The four looks a ButtonToggleBonus can show; it starts at OFF.
 */
namespace LorvaNix.DiceMatch
{
    public enum ButtonToggleBonusState
    {
        NORMAL,
        GIFT,
        AD,
        OFF
    }
}
