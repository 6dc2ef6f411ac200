/*
 * Tests StoreManager and its fetch, purchase and restore transactions against the default, Google
 * Play and Amazon store plugins. A store_1.0 config picks the plugin and products. Without one,
 * 'popstaradv.removeads' and 'coins' carry the native ids PRODUCT_ID_REMOVE_ADS and
 * PRODUCT_ID_COINS, and a coins purchase grants 1000. Transactions run over simulated time, so
 * Engine.Step and Frames decide whether a native answer sent through Send arrives before a
 * timeout. Checks read the store's counts and flags, the user save, and the native calls recorded
 * under the Utils and Activity prefixes.
 */
using Lanroro;
using UnityEngine;
using Xunit;

public class StoreTests : GameTest
{
    /// <summary>
    /// IsStoreDisabled reports the 'disabled' flag. The 'gift' product is marked free and is
    /// expected to count as purchased from boot onward.
    /// </summary>
    const string DefaultStore = "{'plugin': 'Lanroro.StorePluginDefault', 'disabled': true, 'products': {" +
        "'popstaradv.removeads': {'id': 'ads', 'price': '$1', 'type': 1}, 'gift': {'id': 'g', 'type': 1, 'free': true}, " +
        "'coins': {'id': 'c', 'price': '$2', 'type': 0, 'name': 'coins', 'count': 100}}}";
    /// <summary>
    /// Keys, native ids and names all differ here. Both coin packs share the name 'coins', so their
    /// counts add up under that one name: 250 + 1200 = 1450 in the restore test.
    /// </summary>
    const string Packs = "{'plugin': 'Lanroro.StorePluginGooglePlay', 'products': {" +
        "'coins.small': {'id': 'com.mygame.coins250', 'price': '$0.99', 'type': 0, 'name': 'coins', 'count': 250}, " +
        "'coins.big': {'id': 'com.mygame.coins1200', 'price': '$3.99', 'type': 0, 'name': 'coins', 'count': 1200}, " +
        "'world.two': {'id': 'com.mygame.world2', 'price': '$1.99', 'type': 1}}}";
    const string Disabled = "In-App Purchasing disabled";
    static StoreManager Store { get { return StoreManager.Instance; } }
    /// <summary>
    /// Holds whatever the last success or failure callback wrote, so each test can check a single
    /// string.
    /// </summary>
    string result;

    /// <summary>A purchase as Google Play's Java side sends it.</summary>
    static string Bought(string id, string token)
    {
        // Every purchase has the same order, package, state and time fields. Only the id and the
        // token vary, and a repeated token is treated as a receipt already seen.
        return "{'productId': '" + id + "', 'orderId': 'o', 'packageName': 'p', 'purchaseToken': '" + token + "', 'purchaseState': 0, 'purchaseTime': 1}";
    }

    void BootGooglePlay()
    {
        // canMakePayments must answer true before Boot. Otherwise payments count as off, as in
        // WithPaymentsOffTheFetchFailsInThePlayersLanguage.
        Answer(Activity + "canMakePayments", args => true);
        Boot();
    }

    [Fact] // job 15
    public void FetchedPricesReplaceTheConfigs()
    {
        BootGooglePlay();
        StoreFetchProductsTransaction.NewTransaction(() => result = "fetched", error => result = error);
        // One 0.1 s step starts the fetch. A progress HUD appears and the native ids go out as a
        // JSON array.
        Engine.Step(0.1f);
        Assert.Single(Calls(Utils + "ShowProgressHUD"));
        Assert.Equal("[\"PRODUCT_ID_REMOVE_ADS\",\"PRODUCT_ID_COINS\"]", Calls(Activity + "fetchProducts")[0][0]);
        // Only the coins price comes back, so coins takes the fetched local price and remove-ads
        // keeps its configured price.
        Send("StoreManager", "GooglePlay_OnProductsFetched", "{'PRODUCT_ID_COINS': '2,99 €'}");
        Frames(0.4f);
        Assert.Equal("fetched", result);
        Assert.Equal("2,99 €", Store.GetProductRealPrice("coins"));
        Assert.Equal("$0.99", Store.GetProductRealPrice("popstaradv.removeads"));
        Assert.Single(Calls(Utils + "HideProgressHUD"));
    }

    [Fact] // job 15, with the dialogs' texts in the player's language
    public void WithPaymentsOffTheFetchFailsInThePlayersLanguage()
    {
        Boot();
        StoreFetchProductsTransaction.NewTransaction(null, error => result = error);
        // With payments off, the failure arrives at once, with no frames needed, and is also shown
        // in a message.
        Assert.Equal(Disabled, result);
        Assert.Equal(Disabled, Calls(Utils + "ShowMessage")[0][1]);
        // Switching to Chinese changes both the error text and the cancel button, which is
        // argument 3 of the message call.
        Application.systemLanguage = SystemLanguage.Chinese;
        StoreRestoreTransaction.NewTransaction(null, error => result = error);
        Assert.Equal("应用内购买已停用", result);
        Assert.Equal("取消", Calls(Utils + "ShowMessage")[1][3]);
    }

    [Fact] // job 15
    public void NoAnswerForTenSecondsIsATimeout()
    {
        BootGooglePlay();
        StoreFetchProductsTransaction.NewTransaction(null, error => result = error);
        // At 9.5 s the ten-second limit has not passed yet. One more second passes it, so the
        // error callback gets the timeout text and a failure message is shown.
        Frames(9.5f);
        Assert.Null(result);
        Frames(1f);
        Assert.Equal("Connection timeout.", result);
        Assert.Equal("Products Request Failed", Calls(Utils + "ShowMessage")[0][1]);
    }

    [Fact] // job 15: an answer just in time is not overtaken by the timeout
    public void AnAnswerJustBeforeTheTimeoutSucceeds()
    {
        BootGooglePlay();
        StoreFetchProductsTransaction.NewTransaction(() => result = "fetched", error => result = error);
        Frames(9.8f);
        // An answer at 9.8 s must settle the transaction, so the remaining second does not fire
        // the timeout as well, and no message of any kind appears.
        Send("StoreManager", "GooglePlay_OnProductsFetched", "{}");
        Frames(1f);
        Assert.Equal("fetched", result);
        Assert.Empty(Calls(Utils + "ShowMessage"));
    }

    [Fact] // job 16
    public void APurchaseFetchesFirstThenGrantsAndThanks()
    {
        Config("store_1.0", DefaultStore);
        Boot();
        StorePurchaseTransaction.NewTransaction("coins", key => result = key, null);
        StorePurchaseTransaction.NewTransaction("popstaradv.removeads", null, null);
        // Both transactions finish within half a second. The default plugin fetches first, so
        // coins reads its configured $2, and the grant ends with a thank-you message.
        Frames(0.5f);
        Assert.Equal("coins", result);
        Assert.Equal("$2", Store.GetProductRealPrice("coins"));
        Assert.Equal(100, Store.GetProductCount("coins"));
        Assert.True(Store.IsPurchased("popstaradv.removeads"));
        Assert.Equal("Thank you!", Calls(Utils + "ShowMessage")[0][1]);
    }

    [Fact] // job 16
    public void APurchaseErrorReachesTheFailCallbackAndABusyStoreRefuses()
    {
        BootGooglePlay();
        StorePurchaseTransaction.NewTransaction("popstaradv.removeads", null, (key, error) => result = key + ": " + error);
        Engine.Step(0.1f);
        // The purchase sends its native id only after the fetched prices arrive. While it waits, a
        // direct Purchase is refused.
        Send("StoreManager", "GooglePlay_OnProductsFetched", "{'PRODUCT_ID_REMOVE_ADS': '$1', 'PRODUCT_ID_COINS': '$2'}");
        Assert.Equal("PRODUCT_ID_REMOVE_ADS", Calls(Activity + "purchase")[0][0]);
        Assert.False(Store.Purchase("coins"));
        Send("StoreManager", "GooglePlay_OnPurchasedError", "Declined");
        Frames(0.4f);
        // The fail callback receives the product key, not the native id. The message shows the
        // failure title and the reason, and afterwards the store is no longer busy.
        Assert.Equal("popstaradv.removeads: Declined", result);
        Assert.Equal(new object[] { "Payment Transaction Failed", "Declined" }, Calls(Utils + "ShowMessage")[0][1..3]);
        Assert.False(Store.IsBusying());
    }

    [Fact] // job 17
    public void TheDefaultRestoreSucceedsAndFreesTheStore()
    {
        Config("store_1.0", DefaultStore);
        Boot();
        StoreRestoreTransaction.NewTransaction(() => result = "restored", null);
        Frames(0.5f);
        Assert.Equal("restored", result);
        Assert.False(Store.IsPurchasing());
        Assert.Equal("Restore Transactions Succeeded", Calls(Utils + "ShowMessage")[0][1]);
    }

    [Fact] // job 17, with packs whose keys aren't their names
    public void GooglePlayRestoresEveryPageOfPurchases()
    {
        Config("store_1.0", Packs);
        BootGooglePlay();
        StoreRestoreTransaction.NewTransaction(() => result = "restored", null);
        Engine.Step(0.1f);
        // The first query has a null continuation token. A page that returns a token makes the
        // store ask again with that token, and a page without one ends the restore.
        Assert.Null(Calls(Activity + "queryPurchases")[0][0]);
        Send("StoreManager", "GooglePlay_OnPurchasesQueried", "{'ids': ['com.mygame.coins250', 'com.mygame.world2'], 'datas': [" +
            Bought("com.mygame.coins250", "t1") + ", " + Bought("com.mygame.world2", "t2") + "], 'signs': ['s', 's'], 'token': 'page2'}");
        Assert.Equal("page2", Calls(Activity + "queryPurchases")[1][0]);
        Send("StoreManager", "GooglePlay_OnPurchasesQueried", "{'ids': ['com.mygame.coins1200'], 'datas': [" + Bought("com.mygame.coins1200", "t3") + "], 'signs': ['s']}");
        Frames(0.4f);
        Assert.Equal("restored", result);
        // world.two is matched by its native id even though its key differs. Both coin packs add
        // to the single 'coins' count and to the saved coins.
        Assert.True(Store.IsPurchased("world.two"));
        Assert.Equal(1450, Store.GetProductCount("coins"));
        Assert.Equal(1450, user.data.coins);
    }

    [Fact] // job 18
    public void TheInventoryIsConsumedWithinItsCountAndKeptAcrossStarts()
    {
        Config("store_1.0", DefaultStore);
        Boot();
        Assert.True(Store.IsStoreDisabled());
        Assert.True(Store.IsPurchased("gift"));
        Assert.False(Store.IsPurchased("popstaradv.removeads"));
        Store.Purchase("coins");
        // Counts are bounded. After one purchase of 100, consuming 101 is refused and changes
        // nothing, while consuming 40 leaves 60.
        Assert.False(Store.CanConsumeProduct("coins", 101));
        Assert.False(Store.ConsumeProduct("coins", 101));
        Assert.True(Store.ConsumeProduct("coins", 40));

        Restart();
        Boot();
        // The remaining count survives a new launch, and ClearPurchases brings it back to 0.
        Assert.Equal(60, Store.GetProductCount("coins"));
        Store.ClearPurchases();
        Assert.Equal(0, Store.GetProductCount("coins"));
    }

    [Fact] // job 19
    public void GooglePlayPurchasesAreGrantedAndConsumablesConsumed()
    {
        Boot();
        Send("StoreManager", "GooglePlay_OnPurchased", "{'data': " + Bought("PRODUCT_ID_COINS", "t1") + ", 'sign': 's'}");
        Send("StoreManager", "GooglePlay_OnPurchased", "{'data': " + Bought("PRODUCT_ID_REMOVE_ADS", "t2") + ", 'sign': 's'}");
        Assert.Equal(1000, Store.GetProductCount("coins"));
        Assert.True(Store.IsPurchased("popstaradv.removeads"));
        // Only the consumable coins purchase is sent back to be consumed, with its id and token.
        // Remove-ads is kept.
        Assert.Equal(new object[] { "PRODUCT_ID_COINS", "t1" }, Assert.Single(Calls(Activity + "consume")));
    }

    [Fact] // jobs 16, 19, 23: a pack whose key isn't its name
    public void APackIsGrantedUnderItsNameAndConsumedOnceUnderItsOwnId()
    {
        Config("store_1.0", Packs);
        BootGooglePlay();
        StorePurchaseTransaction.NewTransaction("coins.small", key => result = key, null);
        Engine.Step(0.1f);
        Send("StoreManager", "GooglePlay_OnProductsFetched", "{'com.mygame.coins250': '$0.99'}");
        Assert.Equal("com.mygame.coins250", Calls(Activity + "purchase")[0][0]);
        for (int i = 0; i < 2; i++)
            Send("StoreManager", "GooglePlay_OnPurchased", "{'data': " + Bought("com.mygame.coins250", "t1") + ", 'sign': 's'}");
        Frames(0.4f);
        Assert.Equal("coins.small", result);
        Assert.Equal(250, user.data.coins);
        Assert.Equal(250, Store.GetProductCount("coins"));
        // It is consumed once, under its own native id.
        Assert.Equal(new object[] { "com.mygame.coins250", "t1" }, Assert.Single(Calls(Activity + "consume")));
        Assert.Equal("Thank you!", Calls(Utils + "ShowMessage")[0][1]);
        Assert.False(Store.IsBusying());
    }

    [Fact] // job 20
    public void AmazonGrantsPagedUpdatesAndTakesBackCancelledReceipts()
    {
        const string Amazon = "com.amazon.device.iap.PurchasingService.";
        // The Amazon config reuses Packs with the plugin and the id prefix swapped.
        Config("store_1.0", Packs.Replace("StorePluginGooglePlay", "StorePluginAmazon").Replace("com.mygame.", "amzn."));
        Boot();
        Assert.Equal("StoreManager", Calls("com.lanroro.libs.AmazonIAP.setup")[0][1]);
        Assert.Single(Calls(Amazon + "getUserData"));
        // Payments stay unavailable until Amazon_OnUserDataFetched arrives.
        Assert.False(Store.CanMakePayments());
        Send("StoreManager", "Amazon_OnUserDataFetched");
        Assert.True(Store.CanMakePayments());
        Store.FetchProducts();
        // The fetch sends all three native ids in config order. A price returned under a native id
        // is then read by its key.
        Assert.Equal("[\"amzn.coins250\",\"amzn.coins1200\",\"amzn.world2\"]", Calls("com.lanroro.libs.AmazonIAP.fetchProducts")[0][0]);
        Send("StoreManager", "Amazon_OnProductsFetched", "{'amzn.coins250': '0,89 €'}");
        Assert.Equal("0,89 €", Store.GetProductRealPrice("coins.small"));

        // A page with hasMore grants 250 coins and marks its receipt fulfilled. It also leads to a
        // second getPurchaseUpdates call.
        Send("StoreManager", "Amazon_OnPurchaseUpdate", "{'hasMore': true, 'receipts': [{'identifier': 'amzn.coins250', 'receiptId': 'r1', 'isCanceled': false}]}");
        Assert.Equal(250, Store.GetProductCount("coins"));
        Assert.Equal(new object[] { "r1", "FULFILLED" }, Assert.Single(Calls("com.lanroro.libs.AmazonIAP.notifyFulfillment")));
        Assert.Equal(2, Calls(Amazon + "getPurchaseUpdates").Count);
        // The same receipt id arriving as canceled takes the 250 coins back.
        Send("StoreManager", "Amazon_OnPurchased", "{'identifier': 'amzn.coins250', 'receiptId': 'r1', 'isCanceled': true}");
        Assert.Equal(0, Store.GetProductCount("coins"));
    }
}
