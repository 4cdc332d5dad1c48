/*
 * Checks the match and board rules. The group comparator picks among overlapping tile groups, and
 * chains of three or more equal dice merge into the placed die. A row-clearing die empties its
 * row, and the game ends only when no two neighbouring cells are free. Deck draws stay at 1 to 3
 * unless a higher die is on the grid and the higher-value probability allows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorvaNix;
using LorvaNix.DiceMatch;
using UnityEngine;
using Xunit;

public class RulesTests : SceneFixture
{
    static CellBG Tile()
    {
        // Each tile is a CellBG on a fresh GameObject, so no two groups share a tile unless a test
        // passes the same one.
        return new GameObject("tile").AddComponent<CellBG>();
    }

    static CellBGGroup Group(params CellBG[] tiles)
    {
        CellBGGroup group = new CellBGGroup();
        foreach (CellBG tile in tiles)
            group.AddTile(tile);
        // The comparator is a single shared instance, so every group built here is added to it.
        // Tests therefore call Reset first.
        CellBGGroupComparator.GetInstance().AddGroup(group);
        return group;
    }

    [Fact]
    public void ComparatorMatchesCleanGroupsAndOnlyTheLargestOfOverlappingOnes()
    {
        CellBGGroupComparator comparator = CellBGGroupComparator.GetInstance();
        comparator.Reset();
        CellBG shared = Tile();
        CellBG small = Tile();
        CellBG large1 = Tile();
        CellBG large2 = Tile();
        CellBGGroup clean = Group(Tile(), Tile(), Tile());
        CellBGGroup smaller = Group(shared, small);
        CellBGGroup larger = Group(shared, large1, large2);

        // The shared tile belongs to a group of two and a group of three. Only the larger group is
        // matchable, and the tile left only in the smaller one is not flagged for merging.
        Assert.True(comparator.FindConcurentGroups());
        Assert.True(clean.matchable);
        Assert.True(larger.matchable);
        Assert.False(smaller.matchable);
        Assert.True(shared.flagMerge && large2.flagMerge);
        Assert.False(small.flagMerge);

        // With only one clean group registered, the search reports false, while the overlapping
        // set above reported true.
        comparator.Reset();
        Group(Tile(), Tile(), Tile());
        Assert.False(comparator.FindConcurentGroups());
    }

    [Fact]
    public void ChainsNeedThreeConnectedDiceAndMergeIntoThePlacedOne()
    {
        DiceScene scene = StartedGame();
        // Two 3s side by side stay; an L of 4s with the placed 4 merges into it.
        Put(scene, 0, 5, CellSubType.S3);
        Put(scene, 1, 5, CellSubType.S3);
        Put(scene, 3, 5, CellSubType.S4);
        Put(scene, 3, 4, CellSubType.S4);
        Put(scene, 4, 4, CellSubType.S4);
        SetPiece(scene, 0, CellSubType.S4, CellSubType.S1);
        TurnTo(scene, 0, 2);

        // Turned twice, the first die lies right of the second. The 4 rises to (5,5) and the 1
        // below the 4 of (4,5), so four 4s meet.
        scene.Execute("drag 0 5 0");

        // The two side-by-side 3s stay, and the four 4s become a 5 at (5,5). The three absorbed 4s
        // score 3 × 10 at combo 1.
        Assert.Equal("33..15", scene.GridRows()[0]);
        Assert.Equal("......", scene.GridRows()[1]);
        Assert.Equal(30, ScoreManager.Instance.score);
    }

    [Fact]
    public void EachRowClearingDieClearsItsRowOnce()
    {
        DiceScene scene = StartedGame();
        Put(scene, 0, 5, CellSubType.RD);
        Put(scene, 1, 5, CellSubType.S1);
        Put(scene, 3, 5, CellSubType.RD);
        Put(scene, 3, 4, CellSubType.S2);
        SetPiece(scene, 0, CellSubType.S5, CellSubType.S6);
        TurnTo(scene, 0, 0);

        // Lying flat, the piece rises to (4,5) and (5,5), filling the top row around the two
        // row-clearing dice.
        scene.Execute("drag 0 4 0");

        // The row is cleared once, and the 2 from (3,4) rises into it. The five dice removed (two
        // RDs, the 1, the 5 and the 6) score 5 × 10 at combo 1.
        Assert.Equal("...2..", scene.GridRows()[0]);
        Assert.Equal("......", scene.GridRows()[1]);
        Assert.Equal(50, ScoreManager.Instance.score);
    }

    [Fact]
    public void TheGameGoesOnWhileTwoNeighbouringCellsAreFree()
    {
        DiceScene open = StartedGame();
        // The fitting piece fills (0,0) and (1,0). The vertical pair at (5,0) and (5,1) stays
        // free, so play goes on.
        FillWithoutMatches(open, (0, 0), (1, 0), (5, 0), (5, 1));
        PlaceFittingPiece(open);
        Assert.Equal(GameplayState.Playing, GameManager.Instance.GetCurrentGameState());

        string apartPrefs = prefsFile + ".apart";
        // The second game needs its own prefs file, or it would resume the first one's saved grid.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", apartPrefs);
        DiceScene apart = StartedGame();
        // (3,0) and (5,0) are free but not neighbours, so once the piece is placed the game is
        // over.
        FillWithoutMatches(apart, (0, 0), (1, 0), (3, 0), (5, 0));
        PlaceFittingPiece(apart);
        Assert.Equal(GameplayState.GameOver, GameManager.Instance.GetCurrentGameState());
        // Dispose deletes only the fixture's own prefs file, so this extra one is removed here.
        File.Delete(apartPrefs);
    }

    [Fact]
    public void DrawnValuesStayLowUnlessAHigherDieIsOnTheGridAndTheOddsAllowIt()
    {
        DiceScene scene = StartedGame();
        CellContentHolder holder = CellContentHolder.Instance;
        HashSet<int> drawn = new HashSet<int>();
        // On an empty grid, a 50-move deck only ever draws the values 1, 2 and 3.
        foreach (DominoContent content in holder.BuildNewOneMoveDeck(50).dominoesContent)
        {
            drawn.Add((int)content.cellParams_1.cellSubType);
            drawn.Add((int)content.cellParams_2.cellSubType);
        }
        Assert.Equal(new HashSet<int> { 1, 2, 3 }, drawn);

        Put(scene, 0, 5, CellSubType.S5);
        // A 5 is now on the grid, but with a higher-value probability of 0, draws stay at 1 to 3.
        scene.gamePlay.higherCellsProbability = 0;
        Assert.All(holder.BuildNewOneMoveDeck(50).dominoesContent, content => Assert.InRange((int)content.cellParams_1.cellSubType, 1, 3));

        scene.gamePlay.higherCellsProbability = 100;
        drawn.Clear();
        Deck deck = holder.BuildNewOneMoveDeck(50);
        // Each move gets three pieces, so 50 moves give 150.
        Assert.Equal(150, deck.dominoesContent.Count);
        foreach (DominoContent content in deck.dominoesContent)
            drawn.Add((int)content.cellParams_1.cellSubType);
        // At probability 100, draws reach up to 5, the highest die on the grid, and low values
        // still appear.
        Assert.Equal(new HashSet<int> { 1, 2, 3, 4, 5 }, drawn);
    }
}
