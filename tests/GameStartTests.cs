/*
 * Checks that a newly built scene waits in the menu with gameplay hidden. The play command then
 * switches to playing, with all six rows of the grid empty and a piece in each of the three slots.
 */
using LorvaNix;
using Xunit;

public class GameStartTests : SceneFixture
{
    [Fact]
    public void SceneStartsInMenuAndPlayDealsThreePieces()
    {
        DiceScene scene = DiceScene.Build();
        Assert.Equal(GameplayState.Menu, GameManager.Instance.GetCurrentGameState());
        Assert.False(scene.gamePlay.gameplayObj.activeSelf);

        Assert.True(scene.Execute("play"));

        Assert.Equal(GameplayState.Playing, GameManager.Instance.GetCurrentGameState());
        Assert.All(scene.GridRows(), row => Assert.Equal("......", row));
        for (int slot = 0; slot < 3; slot++)
            Assert.NotNull(scene.PieceInSlot(slot));
    }
}
