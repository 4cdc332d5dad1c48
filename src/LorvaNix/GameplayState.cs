/*
 * The phases GameManager stores and sets through its ChangeState.
 */
namespace LorvaNix
{
    public enum GameplayState
    {
        Menu,
        Playing,
        Paused,
        WaitingForMoveEnd,
        WaitingForBonusUsed,
        GameOver
    }
}
