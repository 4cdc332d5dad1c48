/*
 * Drives a started game through the scene's text commands and checks the outcome on the grid, the
 * hand, the move count, the score and the game state. The commands are rotate, drag with a slot
 * and grid cell, pause and resume. Rows are read top first, so row 0 is y = 5, and "." marks an
 * empty cell.
 */
using System.Collections.Generic;
using LorvaNix;
using LorvaNix.DiceMatch;
using UnityEngine.SocialPlatforms;
using Xunit;

public class PlayTests : SceneFixture
{
    [Fact]
    public void PlayDealsPiecesOfLowValuesWhileTheGridHoldsNoHigherDie()
    {
        // The grid is still empty here, so every dealt die is drawn from the low values.
        DiceScene scene = StartedGame();
        for (int slot = 0; slot < 3; slot++)
        {
            Domino domino = scene.PieceInSlot(slot);
            Assert.InRange((int)domino.cell_1.subType, 1, 3);
            Assert.InRange((int)domino.cell_2.subType, 1, 3);
        }
    }

    [Fact]
    public void PiecesTurnSettleTowardTheTopAndANewHandComesWhenAllAreUsed()
    {
        DiceScene scene = StartedGame();
        // The piece values are overwritten, so the later grid strings don't depend on the random
        // deal.
        SetPiece(scene, 0, CellSubType.S1, CellSubType.S2);
        SetPiece(scene, 1, CellSubType.S3, CellSubType.S1);
        SetPiece(scene, 2, CellSubType.S2, CellSubType.S3);
        Domino first = scene.PieceInSlot(0);
        int rotation = first.currentRotation;

        // Each tap adds one turn modulo 4, so four taps bring the piece back to where it started.
        scene.Execute("rotate 0");
        Assert.Equal((rotation + 1) % 4, first.currentRotation);
        scene.Execute("rotate 0");
        scene.Execute("rotate 0");
        scene.Execute("rotate 0");
        Assert.Equal(rotation, first.currentRotation);

        // Slot 1 is turned upright and slot 0 is laid flat.
        TurnTo(scene, 1, 1);
        TurnTo(scene, 0, 0);

        // Flat at the bottom row, it rises to the top row; upright, its first die lies below.
        scene.Execute("drag 0 0 0");
        Assert.Equal("12....", scene.GridRows()[0]);
        // A placed piece leaves its slot reading "empty" until a new hand is dealt.
        Assert.Equal("empty", scene.SlotText(0));
        scene.Execute("drag 1 0 0");
        Assert.Equal("12....", scene.GridRows()[0]);
        Assert.Equal("1.....", scene.GridRows()[1]);
        Assert.Equal("3.....", scene.GridRows()[2]);
        // Starting the game counts as one move and each placement adds one, so 1 + 2 = 3.
        Assert.Equal(3, GameManager.Instance.GetMovesCount());

        TurnTo(scene, 2, 0);
        // Dropped flat at (4,2), the piece rises to (4,5) and (5,5). This uses the last piece of
        // the hand, so all three slots are refilled.
        scene.Execute("drag 2 4 2");
        Assert.Equal("12..23", scene.GridRows()[0]);
        for (int slot = 0; slot < 3; slot++)
            Assert.NotNull(scene.PieceInSlot(slot));
    }

    [Fact]
    public void APieceDroppedOnAnOccupiedCellOrOffTheGridGoesBack()
    {
        DiceScene scene = StartedGame();
        Put(scene, 0, 5, CellSubType.S1);
        TurnTo(scene, 0, 0);

        // (0,5) is already taken by the die put there above.
        scene.Execute("drag 0 0 5");
        Assert.NotNull(scene.PieceInSlot(0));
        // Lying flat at x = 5, the second die would need x = 6, which is off the six-wide grid.
        scene.Execute("drag 0 5 3");
        Assert.NotNull(scene.PieceInSlot(0));
        scene.Execute("drag 0 -1 3");
        Assert.NotNull(scene.PieceInSlot(0));
        Assert.Equal("1.....", scene.GridRows()[0]);
        // None of the three drops was accepted, so only the move counted at the start remains.
        Assert.Equal(1, GameManager.Instance.GetMovesCount());
    }

    [Fact]
    public void ThreeConnectedDiceMergeIntoTheNextValueWherePlacedAndScore()
    {
        DiceScene scene = StartedGame();
        // The two 2s stack in column 0. The piece rises to (1,5) and (2,5), so its 2 joins them in
        // a chain of three.
        Put(scene, 0, 5, CellSubType.S2);
        Put(scene, 0, 4, CellSubType.S2);
        SetPiece(scene, 0, CellSubType.S2, CellSubType.S5);
        TurnTo(scene, 0, 0);

        scene.Execute("drag 0 1 0");

        // The chain becomes a 3 at (1,5), where the piece's 2 landed. The two absorbed 2s score 2
        // × 10 at combo 1.
        Assert.Equal(".35...", scene.GridRows()[0]);
        Assert.Equal("......", scene.GridRows()[1]);
        Assert.Equal(20, ScoreManager.Instance.score);
    }

    [Fact]
    public void MergesCascadeWithARisingComboAndThreeSixesMakeARowClearingDie()
    {
        DiceScene scene = StartedGame();
        Put(scene, 0, 5, CellSubType.S5);
        Put(scene, 1, 5, CellSubType.S5);
        Put(scene, 3, 5, CellSubType.S6);
        Put(scene, 4, 5, CellSubType.S6);
        Put(scene, 5, 5, CellSubType.S1);
        Put(scene, 5, 4, CellSubType.S4);
        SetPiece(scene, 0, CellSubType.S5, CellSubType.S2);
        TurnTo(scene, 0, 3);

        // The 5 lands on (2,5) beside two 5s and becomes a 6 beside two 6s, which become RD,
        // which clears the top row; the dice below rise into it.
        scene.Execute("drag 0 2 5");

        Assert.Equal("..2..4", scene.GridRows()[0]);
        Assert.Equal("......", scene.GridRows()[1]);
        // Two 5s at combo 1, two 6s at combo 2, then RD and the 1 at combo 3.
        Assert.Equal(20 + 40 + 60, ScoreManager.Instance.score);
        // The combo text shows the highest combo level the cascade reached.
        Assert.Equal("x3", ScoreManager.Instance.comboText.text);
    }

    [Fact]
    public void AFullGridEndsTheGameAndPostsTheScore()
    {
        DiceScene scene = StartedGame();
        // Every cell but (0,0) and (1,0) is filled. Once the fitting piece takes those two, no
        // free pair of neighbours is left.
        FillWithoutMatches(scene, (0, 0), (1, 0));
        ScoreManager.Instance.SetScore(70);

        PlaceFittingPiece(scene);

        Assert.Equal(GameplayState.GameOver, GameManager.Instance.GetCurrentGameState());
        Assert.Equal("ShowGameOver", scene.uiAnimator.lastTrigger);
        // With the local social platform, the posted leaderboard scores can be read back by
        // leaderboard id.
        Assert.Equal(new List<long> { 70 }, ((LocalPlatform)UnityEngine.Social.Active).scores["best_score"]);
    }

    [Fact]
    public void APausedGameTakesNoDragsUntilResumed()
    {
        DiceScene scene = StartedGame();
        scene.Execute("pause");
        Assert.Equal(GameplayState.Paused, GameManager.Instance.GetCurrentGameState());

        // The drag is ignored while paused, so the piece stays in its slot and the grid stays
        // empty.
        scene.Execute("drag 0 0 0");
        Assert.NotNull(scene.PieceInSlot(0));
        Assert.Equal("......", scene.GridRows()[0]);

        scene.Execute("resume");
        Assert.Equal(GameplayState.Playing, GameManager.Instance.GetCurrentGameState());
        // After resuming, the same kind of drag is accepted and the slot empties.
        scene.Execute("drag 0 0 2");
        Assert.Null(scene.PieceInSlot(0));
    }
}
