using System.Collections.Generic;
using com.umbrella.plugin.storebridge;
using Umbrella;
using UnityEngine;
using Xunit;

public class StoreBridgeTests
{
    [Fact]
    public void LoginAnswersOnTheNextUpdateAndLogoutClearsIt()
    {
        Scene.Load(RuntimePlatform.Android);
        StoreBridge.Initialize();
        Assert.True(StoreBridge.Initialized);
        Assert.False(StoreBridge.LoggedIn);
        Host.Frame();
        Assert.True(StoreBridge.LoggedIn);
        StoreBridge.doLogout();
        Assert.False(StoreBridge.LoggedIn);
    }

    [Fact]
    public void PayAnswerReachesItsCallbackInUpdate()
    {
        Scene.Load(RuntimePlatform.Android);
        StoreBridge.Initialize();
        int answer = -9;
        StoreBridge.doPay("order1", "product1", 1.5, "name", "description", (result, msg) => answer = result);
        Assert.Equal(-9, answer);
        Host.Frame();
        Assert.Equal(0, answer);

        Bridge.AnswerPaid = true;
        StoreBridge.doPay("order2", "product1", 1.5, "name", "description", (result, msg) => answer = result);
        Host.Frame();
        Assert.Equal(1, answer);

        var answers = new List<string>();
        var wrapper = new StoreBridgePrivate.CallbackWrapper((result, msg) => answers.Add(result + " " + msg));
        wrapper.Invoke("Activate", new object[] { 1, "first" });
        wrapper.Invoke("Activate", new object[] { 0, "second" });
        Host.Frame();
        Assert.Equal(new[] { "1 first", "0 second" }, answers);
    }

    [Fact]
    public void AdsReachTheAdBridge()
    {
        Scene.Load(RuntimePlatform.Android);
        StoreBridge.Initialize();
        StoreBridge.ShowBanner();
        Assert.Contains(1, AdBridge.showing);
        StoreBridge.HideBanner();
        Assert.DoesNotContain(1, AdBridge.showing);
        StoreBridge.ShowFullScreenAd();
        StoreBridge.ShowSplashAd();
        Assert.Equal(new[] { 2, 3 }, AdBridge.showing);
        Assert.True(StoreBridge.SupportsAd_Banner() && StoreBridge.SupportsAd_FullScreen()
            && StoreBridge.SupportsAd_Splash() && StoreBridge.SupportsAd_RewardVideo());
    }

    [Fact]
    public void ExitQuitsMovesBackOrLeavesItToTheCallback()
    {
        Scene.Load(RuntimePlatform.Android);
        StoreBridge.Initialize();
        StoreBridge.onUserClickedExit();
        Host.Frame();
        Assert.True(Host.QuitRequested);

        Host.QuitRequested = false;
        StoreBridge.instance.Android_MoveTaskToBackOnExit = true;
        string printed = Scene.Printed(() => { StoreBridge.onUserClickedExit(); Host.Frame(); });
        Assert.Contains("UmbrellaActivity.moveTaskToBack True", printed);
        Assert.False(Host.QuitRequested);

        int answer = -9;
        StoreBridge.instance.Android_MoveTaskToBackOnExit = false;
        StoreBridge.onUserClickedExit((result, msg) => answer = result);
        Host.Frame();
        Assert.Equal(1, answer);
        Assert.False(Host.QuitRequested);
    }

    [Fact]
    public void LifeCycleReportsReachTheBridgeOnlyWhenEnabled()
    {
        Scene.Load(RuntimePlatform.Android);
        StoreBridge.Initialize();
        int paused = -9;
        StoreBridge.onGamePaused((result, msg) => paused = result);
        Resolution phone = UnityEngine.Screen.currentResolution;
        void LifeCycle()
        {
            Host.Pause(true);
            Host.Pause(false);
            UnityEngine.Screen.currentResolution = new Resolution { width = phone.height, height = phone.width };
            Host.Frame();
            UnityEngine.Screen.currentResolution = phone;
            Host.Frame();
            Host.Quit();
        }

        Assert.DoesNotContain("Bridge.on", Scene.Printed(LifeCycle));
        Assert.Equal(-9, paused);

        StoreBridge.instance.DisableAllLifeCycleReports = false;
        string printed = Scene.Printed(LifeCycle);
        foreach (var report in new[] { "onPause", "onResume", "onResolutionChange", "onDestroy" })
            Assert.Contains("Bridge." + report, printed);
        Assert.Equal(1, paused);
    }

    [Fact]
    public void EditorAnswersZero()
    {
        Scene.Load(RuntimePlatform.LinuxEditor);
        int calls = 0;
        StoreBridgePrivate.CallbackFunction zero = (result, msg) => { Assert.Equal(0, result); calls++; };
        StoreBridge.Initialize(zero);
        StoreBridge.doLogin(zero);
        StoreBridge.doPay("order", "product", 1, "name", "description", zero);
        StoreBridge.onUserClickedExit(zero);
        StoreBridge.onGamePaused(zero);
        Assert.Equal(5, calls);
        Assert.False(StoreBridge.SupportsAd_Banner() || StoreBridge.SupportsAd_FullScreen()
            || StoreBridge.SupportsAd_Splash() || StoreBridge.SupportsAd_RewardVideo());
    }

    [Fact]
    public void TestPluginResponseAndSetKeyReachTheBridge()
    {
        Scene.Load(RuntimePlatform.Android);
        int answer = -9;
        Assert.True(StoreBridge.TestPluginResponse((result, msg) => answer = result));
        Host.Frame();
        Assert.Equal(1, answer);
        StoreBridge.setKey("app key");
        Assert.Equal("app key", Bridge.key);
    }
}
