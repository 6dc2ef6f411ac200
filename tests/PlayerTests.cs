/*
 * Tests how the player's save reacts to a new launch, finished levels, store purchases and the
 * review bonus. Each test boots the game through the GameTest helpers, drives UserData and the
 * managers it reaches, and then checks the save, the game-service pools or the sound log. Restart
 * followed by a second Boot is how a test reaches a later launch that reads the data saved before
 * it.
 */
using System.Linq;
using Lanroro;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    /// <summary>
    /// 'popstaradv.removeads' has type 1 and no count, while 'coins' has type 0 and a count of 100,
    /// so one purchase is expected to set noAds and the other to add 100 coins.
    /// </summary>
    const string DefaultStore = "{'plugin': 'Lanroro.StorePluginDefault', 'products': {" +
        "'popstaradv.removeads': {'id': 'ads', 'price': '$1', 'type': 1}, 'coins': {'id': 'c', 'price': '$2', 'type': 0, 'name': 'coins', 'count': 100}}}";

    /// <summary>
    /// The played list on this AudioSource is how the tests see which clips were started.
    /// </summary>
    static AudioSource Sound { get { return SoundManager.Instance.GetComponent<AudioSource>(); } }

    [Fact] // job 21
    public void TheSaveIsFixedAtStartAndAPendingReviewBonusIsPaidOnce()
    {
        var data = Boot(3).data;
        Assert.Equal(new[] { true, false, false }, data.levels.Select(l => l.unlocked));
        Assert.True(UserData.firstRun);
        // A score on level one and a pending review are saved so that the next launch has a save
        // to bring up to date and a bonus to pay.
        data.levels[0].score = 10;
        data.reviewing = true;
        user.Save();

        Restart();
        data = Boot(5).data;
        // The save now has five levels: the level after the scored one is unlocked, and the two
        // added levels start locked.
        Assert.Equal(new[] { true, true, false, false, false }, data.levels.Select(l => l.unlocked));
        Assert.False(UserData.firstRun);
        // The pending review pays 3000 coins at startup, the same amount BonusReview adds, but no
        // sound is expected.
        Assert.Equal(3000, data.coins);
        Assert.Empty(Sound.played);

        Restart();
        // A third launch still shows 3000 coins, so the pending flag must be cleared once it has
        // paid.
        Assert.Equal(3000, Boot(5).data.coins);
    }

    [Fact] // job 22
    public void SaveLevelKeepsTheBestUnlocksTheNextAndReportsStars()
    {
        Boot(2);
        user.SaveLevel(1, 500, 2, 1, true);
        // The weaker second run of level 1 must not lower the best score or stars, but plays still
        // counts both runs.
        user.SaveLevel(1, 300, 1, 1, true);
        user.SaveLevel(2, 200, 3, 1, true);
        var first = user.GetLevelState(1);
        Assert.Equal(new[] { 500, 2, 2 }, new[] { first.score, first.stars, first.plays });
        Assert.True(user.GetLevelState(2).unlocked);
        Assert.Equal(2, user.data.nextLevel);
        // Total stars are 2 + 3 = 5. Achievement progress is a percentage: 5 of 15 gives about
        // 33.333 and 5 of 200 gives 2.5, both compared to three decimals.
        Assert.Equal(5, user.stars);
        Assert.Equal(5, GameCenter.Instance.GetPoolScore("stars").score);
        Assert.Equal(100f * 5 / 15, GameCenter.Instance.GetPoolAchievement("popstaradv.achievement1").progress, 3);
        Assert.Equal(100f * 5 / 200, GameCenter.Instance.GetPoolAchievement("popstaradv.achievement5").progress, 3);
    }

    [Fact] // job 23
    public void PurchasesReachTheSave()
    {
        Config("store_1.0", DefaultStore);
        Boot();
        int raised = 0;
        // onPurchased is static, so the counter catches every grant made after boot.
        UserData.onPurchased += () => raised++;
        StorePurchaseTransaction.NewTransaction("popstaradv.removeads", null, null);
        StorePurchaseTransaction.NewTransaction("coins", null, null);
        // Half a second of frames lets both default-plugin transactions finish. Each grant raises
        // the event once.
        Frames(0.5f);
        Assert.True(user.data.noAds);
        Assert.Equal(100, user.data.coins);
        Assert.Equal(2, raised);
    }

    [Fact] // job 23
    public void AReceiptSeenBeforeGrantsNothing()
    {
        Boot();
        // The same purchase token t1 arrives twice. Only the first delivery grants the 1000 coins
        // of the default coins product.
        for (int i = 0; i < 2; i++)
            Send("StoreManager", "GooglePlay_OnPurchased", "{'data': {'productId': 'PRODUCT_ID_COINS', 'orderId': 'o', 'packageName': 'p', " +
                "'purchaseToken': 't1', 'purchaseState': 0, 'purchaseTime': 1}, 'sign': 's'}");
        Assert.Equal(1000, user.data.coins);
        Assert.Equal(1000, StoreManager.Instance.GetProductCount("coins"));
    }

    [Fact] // job 24
    public void TheReviewBonusPaysAndPlaysTheSoundUnlessItIsOff()
    {
        Boot();
        user.BonusReview();
        Assert.True(user.data.reviewed);
        Assert.Equal(3000, user.data.coins);
        Assert.Equal("Purchase", Assert.Single(Sound.played).name);
        user.data.soundOff = true;
        // With soundOff set, the bonus still pays, reaching 6000 coins, but the sound log keeps
        // its one entry.
        user.BonusReview();
        Assert.Equal(6000, user.data.coins);
        Assert.Single(Sound.played);
    }
}
