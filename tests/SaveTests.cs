/*
 * Checks that game state survives a restart. A second scene built in the same test reads the first
 * one's prefs file, since the fixture gives the file per test. The grid, score, move count and
 * hand come back, empty hand slots are skipped, bonus cells are restored, and a finished game
 * leads to a fresh start.
 */
using System.Collections.Generic;
using LorvaNix;
using LorvaNix.DiceMatch;
using Xunit;

public class SaveTests : SceneFixture
{
    static List<string> HandValues(DiceScene scene)
    {
        List<string> values = new List<string>();
        for (int slot = 0; slot < 3; slot++)
        {
            string text = scene.SlotText(slot);
            // Only the first three characters of an occupied slot's text are kept, so hands can be
            // compared across scenes.
            values.Add(text == "empty" ? text : text.Substring(0, 3));
        }
        return values;
    }

    [Fact]
    public void AnUnfinishedGameComesBackAfterARestart()
    {
        DiceScene first = StartedGame();
        // Both pieces are dropped on (2,2) and rise to fill the top of that column.
        first.Execute("drag 0 2 2");
        first.Execute("drag 1 2 2");
        List<string> grid = first.GridRows();
        int score = ScoreManager.Instance.score;
        int moves = GameManager.Instance.GetMovesCount();
        List<string> hand = HandValues(first);
        Assert.Equal(new List<string> { "empty", "empty" }, hand.GetRange(0, 2));

        DiceScene second = StartedGame();

        Assert.Equal(grid, second.GridRows());
        Assert.Equal(score, ScoreManager.Instance.score);
        // Resuming runs one turn to settle the cells, and every turn counts a move.
        Assert.Equal(moves + 1, GameManager.Instance.GetMovesCount());
        // Loading skips the two empty slots, so the one piece left moves into slot 0.
        Assert.Equal(new List<string> { hand[2], "empty", "empty" }, HandValues(second));

        // Play goes on: the last piece of the hand is placed and a new hand is dealt.
        second.Execute("drag 0 4 2");
        // Placing the last piece counts a move and deals a new hand, so no slot is empty.
        Assert.Equal(moves + 2, GameManager.Instance.GetMovesCount());
        Assert.DoesNotContain("empty", HandValues(second));
    }

    [Fact]
    public void AnEmptyHandSlotIsSavedAsEmptyAndSkippedOnLoad()
    {
        DiceScene first = StartedGame();
        List<string> hand = HandValues(first);
        first.Execute("drag 0 2 2");

        // The used slot is saved as the empty marker. The two dice of the placed piece are the
        // only saved cells.
        Assert.Equal("0000000", PrefsCenter.SaveGameHand[0]);
        Assert.Equal(2, PrefsCenter.SaveGameCells.Length);

        DiceScene second = StartedGame();
        // The two unused pieces come back in order, moved up one slot.
        Assert.Equal(new List<string> { hand[1], hand[2], "empty" }, HandValues(second));
    }

    [Fact]
    public void ABonusCellIsSavedAndComesBack()
    {
        DiceScene first = StartedGame();
        // A bonus 3 is created directly at (0,5) and saved, which gives exactly one saved cell.
        first.gamePlay.CreateCell(CellContentHolder.Instance.GenerateParamsSetForNewCell(CellComplexType.BONUS, CellSubType.S3), first.gamePlay.GetCellBGFromPosition(0, 5));
        GameManager.Instance.SaveGame();
        Assert.Equal(new string[] { "BS30005" }, PrefsCenter.SaveGameCells);

        DiceScene second = StartedGame();
        // After reloading, the bonus die shows as a 3 in the top-left cell.
        Assert.Equal("3.....", second.GridRows()[0]);
    }

    [Fact]
    public void AfterAGameOverTheNextStartIsAFreshGame()
    {
        DiceScene first = StartedGame();
        FillWithoutMatches(first, (0, 0), (1, 0));
        PlaceFittingPiece(first);
        Assert.Equal(GameplayState.GameOver, GameManager.Instance.GetCurrentGameState());

        DiceScene second = StartedGame();
        Assert.All(second.GridRows(), row => Assert.Equal("......", row));
        // The fresh start counts as its own single move.
        Assert.Equal(1, GameManager.Instance.GetMovesCount());
    }
}
