/*
 * Covers the rate-us panel, sign-in, leaderboard posts and achievements. Checks when the panel is
 * shown, based on the game start count and the stored answer, and which answers are logged to
 * analytics. Tests drive the scene through its commands and read the platform's recorded state or
 * the console output. Each scene build counts as an app start, which is what the sign-in test
 * relies on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames;
using LorvaNix;
using LorvaNix.DiceMatch;
using UnityEngine;
using Xunit;

public class RateAndLeaderboardTests : SceneFixture
{
    /// <summary>
    /// Collects everything the action writes to the console. Console.Out is put back in the finally
    /// block even if the action throws, so later output doesn't keep going into this writer.
    /// </summary>
    static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    static PlayGamesPlatform Platform()
    {
        // The active social platform is cast to PlayGamesPlatform so the tests can read the
        // achievement values it recorded.
        return (PlayGamesPlatform)Social.Active;
    }

    [Fact]
    public void TheRatePanelShowsOnTheFifthStartAndAgainTenLaterUntilRated()
    {
        DiceScene scene = DiceScene.Build();
        // The first four starts set no animator trigger at all, so lastTrigger stays null.
        for (int start = 1; start <= 4; start++)
            scene.Execute("play");
        Assert.Null(scene.uiAnimator.lastTrigger);
        scene.Execute("play");
        Assert.Equal("ShowRate", scene.uiAnimator.lastTrigger);

        scene.Execute("rate Later");
        Assert.Equal("HideRate", scene.uiAnimator.lastTrigger);
        Assert.Equal(PrefsCenter.RateUsStatus.Later, PrefsCenter.RateUs);
        // Answering "Later" stores the start count at which it was given, here 5.
        Assert.Equal(5, PrefsCenter.LaterRateGameStartSaved);
        // Starts 6 to 14 leave the panel hidden. The 15th start, ten after the "Later", shows it
        // again.
        for (int start = 6; start <= 14; start++)
            scene.Execute("play");
        Assert.Equal("HideRate", scene.uiAnimator.lastTrigger);
        scene.Execute("play");
        Assert.Equal("ShowRate", scene.uiAnimator.lastTrigger);

        // The "Rate" answer writes the store address it opens to the console.
        string printed = Printed(() => scene.Execute("rate Rate"));
        Assert.Contains("Open URL: https://store.example/dice-match", printed);
        Assert.Equal("HideRate", scene.uiAnimator.lastTrigger);
        // Once rated, ten more starts never bring the panel back.
        for (int start = 16; start <= 25; start++)
            scene.Execute("play");
        Assert.Equal("HideRate", scene.uiAnimator.lastTrigger);
        // Each answer adds one analytics event, in the order given.
        Assert.Equal(new List<string> { "Rate_Later", "Rate_Rate" }, scene.analytics.events);
    }

    [Fact]
    public void ShowRatePanelFollowsItsScheduleForEachAnswer()
    {
        DiceScene scene = DiceScene.Build();
        Dictionary<PrefsCenter.RateUsStatus, List<int>> shown = new Dictionary<PrefsCenter.RateUsStatus, List<int>>();
        foreach (PrefsCenter.RateUsStatus status in Enum.GetValues(typeof(PrefsCenter.RateUsStatus)))
        {
            PrefsCenter.SetRateUs(status);
            shown[status] = new List<int>();
            // The start count is set directly, and the trigger is reset to HideRate before each
            // call. A ShowRate seen afterwards therefore comes from that start alone.
            for (int start = 0; start <= 26; start++)
            {
                PrefsCenter.GameStartCount = start;
                scene.uiAnimator.SetTrigger("HideRate");
                RateManager.Instance.ShowRatePanel();
                if (scene.uiAnimator.lastTrigger == "ShowRate")
                    shown[status].Add(start);
            }
        }

        // With no answer and after "Later", the panel shows at 5, 15 and 25. After "Rated" or a
        // ban, it never shows.
        Assert.Equal(new List<int> { 5, 15, 25 }, shown[PrefsCenter.RateUsStatus.None]);
        Assert.Equal(new List<int> { 5, 15, 25 }, shown[PrefsCenter.RateUsStatus.Later]);
        Assert.Empty(shown[PrefsCenter.RateUsStatus.Rated]);
        Assert.Empty(shown[PrefsCenter.RateUsStatus.BannedToShow]);

        // Answering "No" stores the banned status, so later starts never show the panel.
        scene.Execute("rate No");
        Assert.Equal(PrefsCenter.RateUsStatus.BannedToShow, PrefsCenter.RateUs);
        Assert.Equal("Rate_No", scene.analytics.events[0]);
        Assert.Equal("HideRate", scene.uiAnimator.lastTrigger);
    }

    [Fact]
    public void SignInHappensOnTheFirstStartAndLaterOnlyUntilSignedOut()
    {
        DiceScene.Build();
        // The first app start signs in.
        Assert.True(LeaderBoardManager.Instance.Authenticated);

        DiceScene second = DiceScene.Build();
        // A later start signs in again while the user has not signed out.
        Assert.True(LeaderBoardManager.Instance.Authenticated);
        second.Execute("signout");
        Assert.False(LeaderBoardManager.Instance.Authenticated);

        // After a sign-out, the next start no longer signs in, although it is still counted as the
        // third app start.
        DiceScene.Build();
        Assert.False(Social.localUser.authenticated);
        Assert.Equal(3, PrefsCenter.AppStartCount);
    }

    [Fact]
    public void OnlyAHigherScorePostsAndTheLeaderboardSignsInFirst()
    {
        DiceScene scene = StartedGame();
        // Of these scores, only 70 and then 90 beat the best so far. 50 and 0 are not posted.
        foreach (int score in new int[] { 70, 50, 90, 0 })
        {
            ScoreManager.Instance.SetScore(score);
            GameManager.Instance.ChangeState(GameplayState.GameOver);
        }
        scene.Execute("signout");
        ScoreManager.Instance.SetScore(120);
        GameManager.Instance.ChangeState(GameplayState.GameOver);

        string printed = Printed(() => scene.Execute("leaderboard"));

        // Opening the leaderboard signs in again before showing the posted scores.
        Assert.True(LeaderBoardManager.Instance.Authenticated);
        Assert.Contains("best_score: 70, 90", printed);
    }

    [Fact]
    public void AchievementsReachThePlatformOnlyWhileSignedIn()
    {
        DiceScene scene = DiceScene.Build();
        LeaderBoardManager leaderBoard = LeaderBoardManager.Instance;
        // Unlocked while signed in, the achievement reaches the platform at 100.
        leaderBoard.UnlockAchievement("first_merge");
        scene.Execute("signout");
        // Unlocked while signed out, this achievement never reaches the platform.
        leaderBoard.UnlockAchievement("row_clear");
        leaderBoard.IncrementAchievement("dice_placed", 2);
        leaderBoard.IncrementAchievement("dice_placed", 3);
        leaderBoard.PostIncrementAchievements();
        // While signed out, the two increments are held back and posting sends nothing.
        Assert.False(Platform().achievements.ContainsKey("dice_placed"));

        string printed = Printed(() => scene.Execute("achievements"));
        // Posting twice after the sign-in still leaves 2 + 3 = 5, so the held increments are not
        // sent a second time.
        leaderBoard.PostIncrementAchievements();
        leaderBoard.PostIncrementAchievements();

        Assert.Contains("first_merge: 100", printed);
        Assert.Equal(100, Platform().achievements["first_merge"]);
        Assert.False(Platform().achievements.ContainsKey("row_clear"));
        Assert.Equal(5, Platform().achievements["dice_placed"]);
    }
}
