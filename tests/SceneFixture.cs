using System;
using System.IO;
using LorvaNix.DiceMatch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets its own PlayerPrefs file, so that it starts as a first run of the program.
/// </summary>
public abstract class SceneFixture : IDisposable
{
    protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "dicematch-" + Guid.NewGuid() + ".txt");

    protected SceneFixture()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
        UnityEngine.Random.InitState(7);
    }

    public void Dispose()
    {
        File.Delete(prefsFile);
    }

    protected static DiceScene StartedGame()
    {
        DiceScene scene = DiceScene.Build();
        Assert.True(scene.Execute("play"));
        return scene;
    }

    /// <summary>
    /// Puts a die straight onto the grid, as a fixture.
    /// </summary>
    protected static void Put(DiceScene scene, int x, int y, CellSubType subType)
    {
        scene.gamePlay.CreateCell(CellContentHolder.Instance.GenerateParamsSetForNewCell(CellComplexType.SIMPLE, subType), scene.gamePlay.GetCellBGFromPosition(x, y));
    }

    /// <summary>
    /// Gives the piece in a slot the two values, as a fixture.
    /// </summary>
    protected static void SetPiece(DiceScene scene, int slot, CellSubType first, CellSubType second)
    {
        Domino domino = scene.PieceInSlot(slot);
        domino.cell_1.subType = first;
        domino.cell_2.subType = second;
    }

    /// <summary>
    /// Fills the grid, but for the cells given, with a pattern where no two neighbours match:
    /// the value at (x, y) is (x + 2y) mod 4 + 1.
    /// </summary>
    protected static void FillWithoutMatches(DiceScene scene, params (int x, int y)[] except)
    {
        for (int y = 0; y < 6; y++)
        {
            for (int x = 0; x < 6; x++)
            {
                if (Array.IndexOf(except, (x, y)) < 0)
                    Put(scene, x, y, (CellSubType)((x + 2 * y) % 4 + 1));
            }
        }
    }

    /// <summary>
    /// Taps the piece in a slot until it lies at the rotation.
    /// </summary>
    protected static void TurnTo(DiceScene scene, int slot, int rotation)
    {
        while (scene.PieceInSlot(slot).currentRotation != rotation)
            scene.Execute("rotate " + slot);
    }

    /// <summary>
    /// Places a 1-2 piece flat on (0,0) and (1,0), where the pattern fits it without a match.
    /// </summary>
    protected static void PlaceFittingPiece(DiceScene scene)
    {
        SetPiece(scene, 0, CellSubType.S1, CellSubType.S2);
        TurnTo(scene, 0, 0);
        scene.Execute("drag 0 0 0");
    }
}
