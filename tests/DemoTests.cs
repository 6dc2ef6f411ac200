/*
 * Drives the demo button controllers and the message dispatcher through SendMessage and frames. It
 * checks their effect on the logo's rotation, on the level loaded and on a store product count.
 */
using Lanroro;
using UnityEngine;
using Xunit;

public class DemoTests : GameTest
{
    [Fact] // job 25
    public void TheLogoSpinsFourDegreesASecondEitherWayAndStops()
    {
        var logo = new GameObject("Logo");
        logo.AddComponent<tk2dDemoButtonController>();
        logo.SendMessage("SpinLeft");
        Frames(1f);
        // One second at four degrees a second gives 4. Spinning right for another second brings it
        // back to 0, and after StopSpinning it stays there.
        Assert.Equal(4f, logo.transform.eulerAngles.y, 3);
        logo.SendMessage("SpinRight");
        Frames(1f);
        Assert.Equal(0f, logo.transform.eulerAngles.y, 3);
        logo.SendMessage("StopSpinning");
        Frames(1f);
        Assert.Equal(0f, logo.transform.eulerAngles.y, 3);
    }

    [Fact] // job 26
    public void ReloadLoadsTheCurrentLevelAgain()
    {
        Application.loadedLevel = 2;
        var button = new GameObject("Reload");
        button.AddComponent<tk2dDemoReloadController>();
        button.SendMessage("Reload");
        // Reload loads the level already loaded, so the index stays 2 and one load is counted.
        Assert.Equal(2, Application.loadedLevel);
        Assert.Equal(1, Application.levelLoads);
    }

    [Fact] // job 27
    public void DispatchCallsTheNamedObjectsMethodWithTheMessage()
    {
        Config("store_1.0", "{'plugin': 'Lanroro.StorePluginDefault', 'products': {'coins': {'id': 'c', 'type': 0, 'name': 'coins', 'count': 100}}}");
        Boot();
        UnitySendMessageDispatcher.Dispatch("StoreManager", "OnPurchased", "coins");
        Assert.Equal(100, StoreManager.Instance.GetProductCount("coins"));
        // An object that does not exist is ignored: nothing throws and the count stays 100.
        UnitySendMessageDispatcher.Dispatch("NoSuchObject", "OnPurchased", "coins");
        Assert.Equal(100, StoreManager.Instance.GetProductCount("coins"));
    }
}
