/*
 * These tests check the two bonus buttons, Change and Remove. They cover what pressing each one
 * costs, how its price changes and which state RefreshBonusButtons gives each button. Each test
 * starts a game from the fixture, drives it with scene.Execute commands, and reads the outcome
 * from the ScoreManager and GameManager singletons and from the button states.
 */
using System.Collections.Generic;
using LorvaNix;
using LorvaNix.DiceMatch;
using Xunit;

public class BonusTests : SceneFixture
{
    static ButtonToggleBonusState ChangeButton(DiceScene scene)
    {
        return scene.gamePlay.buttonBonusChange.GetComponent<ButtonToggleBonus>().GetButtonState();
    }

    static ButtonToggleBonusState RemoveButton(DiceScene scene)
    {
        return scene.gamePlay.buttonBonusRemove.GetComponent<ButtonToggleBonus>().GetButtonState();
    }

    /// <summary>
    /// Used pieces are destroyed, so the callers test them with == null, which a destroyed Object
    /// satisfies even though the reference is still set.
    /// </summary>
    static List<Domino> Hand(DiceScene scene)
    {
        return new List<Domino> { scene.PieceInSlot(0), scene.PieceInSlot(1), scene.PieceInSlot(2) };
    }

    [Fact]
    public void ChangeBonusDealsANewHandAndRaisesItsPrice()
    {
        DiceScene scene = StartedGame();
        ScoreManager.Instance.SetScore(60);
        scene.gamePlay.RefreshBonusButtons();
        // With 60 points after a refresh, the Change button offers buying.
        Assert.Equal(ButtonToggleBonusState.NORMAL, ChangeButton(scene));
        List<Domino> oldHand = Hand(scene);

        scene.Execute("change");

        Assert.Equal(GameplayState.Playing, GameManager.Instance.GetCurrentGameState());
        Assert.All(Hand(scene), domino => Assert.NotNull(domino));
        // Every piece of the old hand must now be destroyed.
        Assert.All(oldHand, domino => Assert.True(domino == null));
        // 60 - 50 = 10: the first Change costs 50, and its price then rises to 100.
        Assert.Equal(10, ScoreManager.Instance.score);
        Assert.Equal(100, ScoreManager.Instance.GetBonusPrice(BonusType.ChangeBonus));
        Assert.Equal("Gameplay_Bonus_Change", scene.analytics.events[scene.analytics.events.Count - 1]);
    }

    [Fact]
    public void RemoveBonusTakesTheTappedDieAndChargesOnlyThen()
    {
        DiceScene scene = StartedGame();
        // At the start, with no points, pressing Remove leaves the game Playing, so no targeting
        // begins.
        scene.Execute("remove");
        Assert.Equal(GameplayState.Playing, GameManager.Instance.GetCurrentGameState());

        // These two dice show as 2 and 4 at the front of the first row of GridRows.
        Put(scene, 0, 5, CellSubType.S2);
        Put(scene, 1, 5, CellSubType.S4);
        ScoreManager.Instance.SetScore(120);
        scene.gamePlay.RefreshBonusButtons();
        int moves = GameManager.Instance.GetMovesCount();

        scene.Execute("remove");
        Assert.Equal(GameplayState.WaitingForBonusUsed, GameManager.Instance.GetCurrentGameState());
        // A second press cancels the targeting: the grid keeps "24...." and the score stays 120,
        // so nothing is charged.
        scene.Execute("remove");
        Assert.Equal(GameplayState.Playing, GameManager.Instance.GetCurrentGameState());
        Assert.Equal("24....", scene.GridRows()[0]);
        Assert.Equal(120, ScoreManager.Instance.score);
        // Cancelling, or pausing while targeting, takes no turn.
        scene.Execute("remove");
        scene.Execute("pause");
        Assert.Equal(GameplayState.Paused, GameManager.Instance.GetCurrentGameState());
        scene.Execute("resume");
        // The move count is compared with the one read before any targeting began.
        Assert.Equal(moves, GameManager.Instance.GetMovesCount());

        scene.Execute("remove");
        // The tapped cell holds the 2, which leaves the row as ".4....".
        scene.Execute("tap 0 5");

        Assert.Equal(GameplayState.Playing, GameManager.Instance.GetCurrentGameState());
        Assert.Equal(".4....", scene.GridRows()[0]);
        // 120 - 100 = 20: Remove cost 100 and its price rises to 200.
        Assert.Equal(20, ScoreManager.Instance.score);
        Assert.Equal(200, ScoreManager.Instance.GetBonusPrice(BonusType.RemoveBonus));
    }

    [Fact]
    public void AnAdGrantsAGiftThatCostsNothingAndLeavesTheButtonOff()
    {
        DiceScene scene = StartedGame();
        Assert.Equal(ButtonToggleBonusState.AD, ChangeButton(scene));

        // Pressing while the button shows AD turns it to GIFT.
        scene.Execute("change");
        Assert.Equal(ButtonToggleBonusState.GIFT, ChangeButton(scene));
        List<Domino> oldHand = Hand(scene);

        scene.Execute("change");
        Assert.All(oldHand, domino => Assert.True(domino == null));
        Assert.All(Hand(scene), domino => Assert.NotNull(domino));
        // The gift takes no points and leaves the Change price at 50.
        Assert.Equal(0, ScoreManager.Instance.score);
        Assert.Equal(50, ScoreManager.Instance.GetBonusPrice(BonusType.ChangeBonus));
        Assert.Equal(ButtonToggleBonusState.OFF, ChangeButton(scene));

        // Pressing an OFF button changes nothing.
        scene.Execute("change");
        Assert.Equal(ButtonToggleBonusState.OFF, ChangeButton(scene));
        ScoreManager.Instance.SetScore(50);
        scene.gamePlay.RefreshBonusButtons();
        // 50 points exactly meet the price of 50, so buying is offered again.
        Assert.Equal(ButtonToggleBonusState.NORMAL, ChangeButton(scene));
    }

    [Fact]
    public void RefreshBonusButtonsOffersAdsOnlyWithoutNoAds()
    {
        DiceScene scene = StartedGame();
        ScoreManager scores = ScoreManager.Instance;
        scores.SetScore(60);
        scores.SetBonusGiftAvalible(BonusType.ChangeBonus, true);
        scores.SetBonusGiftUsed(BonusType.RemoveBonus, true);
        scene.gamePlay.RefreshBonusButtons();
        // Without noads, buying comes before an available gift.
        Assert.Equal(ButtonToggleBonusState.NORMAL, ChangeButton(scene));
        // The Remove gift is used and 60 points fall short of its price of 100, so the button is
        // OFF.
        Assert.Equal(ButtonToggleBonusState.OFF, RemoveButton(scene));

        scores.SetScore(0);
        scores.SetBonusGiftUsed(BonusType.RemoveBonus, false);
        scene.gamePlay.RefreshBonusButtons();
        Assert.Equal(ButtonToggleBonusState.GIFT, ChangeButton(scene));
        // With no points and the Remove gift unused, the button offers an ad, since noads is not
        // yet owned.
        Assert.Equal(ButtonToggleBonusState.AD, RemoveButton(scene));

        scene.iapManager.MarkPurchasedForTest("noads");
        scene.gamePlay.RefreshBonusButtons();
        Assert.Equal(ButtonToggleBonusState.GIFT, ChangeButton(scene));
        // With noads owned, no ad is offered, so Remove, with neither points nor a gift, shows
        // OFF.
        Assert.Equal(ButtonToggleBonusState.OFF, RemoveButton(scene));

        scores.SetScore(60);
        scene.gamePlay.RefreshBonusButtons();
        // With noads, an unused gift comes before buying.
        Assert.Equal(ButtonToggleBonusState.GIFT, ChangeButton(scene));
        scores.SetBonusGiftUsed(BonusType.ChangeBonus, true);
        scene.gamePlay.RefreshBonusButtons();
        // Once the gift is used, 60 points cover the price of 50, so the button offers buying.
        Assert.Equal(ButtonToggleBonusState.NORMAL, ChangeButton(scene));
    }
}
