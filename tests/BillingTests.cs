using System.Collections.Generic;
using System.Linq;
using com.umbrella.plugin.storebridge;
using Umbrella.Billing;
using UnityEngine;
using Xunit;

public class BillingTests
{
    static string[] Screen()
    {
        return Host.Drawn.Select(d => d.text).ToArray();
    }

    static void StartDemo(RuntimePlatform platform)
    {
        Scene.Load(platform);
        new GameObject("BillingDemo").AddComponent<BillingDemo>();
        Host.Frame();
    }

    [Fact]
    public void PaidConsumableAddsCoinsAndReachesTheHandler()
    {
        StartDemo(RuntimePlatform.Android);
        Assert.Equal(new[] { "Coins : 0", "Clear PlayerPrefs", "Remove Button 1 - 0.99 ¥", "Remove Button 2 - 0.99 ¥",
            "Purchase 1 Coin - 0.99 ¥", "Purchase 5 Coins - 0.99 ¥" }, Screen());

        Bridge.AnswerPaid = true;
        string printed = Scene.Printed(() => { Host.Frame("Purchase 5 Coins - 0.99 ¥"); Host.Frame(); });
        Assert.Contains("This one has a handler! Result : True", printed);
        Assert.Equal("Coins : 5", Screen()[0]);
    }

    [Fact]
    public void PaidNonConsumableIsRemovedAndRemembered()
    {
        StartDemo(RuntimePlatform.Android);
        Bridge.AnswerPaid = true;
        Host.Frame("Remove Button 1 - 0.99 ¥");
        Host.Frame();
        Assert.Contains("Button 1 removed", Screen());
        Assert.Contains("Remove Button 2 - 0.99 ¥", Screen());

        var restarted = new Dictionary<string, BillingProduct>
        {
            { "remove_button_1", new BillingProduct("com.umbrella.billingtest.remove_button_1", "Remove Button 1", false, null) },
        };
        BillingManager.Initialize("key", restarted, null);
        Assert.True(restarted["remove_button_1"].purchased);
    }

    [Fact]
    public void UnpaidAnswerDeliversNothing()
    {
        StartDemo(RuntimePlatform.Android);
        int shown = 0, hidden = 0;
        bool? paid = null;
        BillingManager.ShowSpinner = () => shown++;
        BillingManager.HideSpinner = () => hidden++;

        string printed = Scene.Printed(() => BillingManager.Purchase("remove_button_2", (success) => paid = success));
        Assert.Contains("com.umbrella.billingtest.remove_button_2 'Remove Button 2' 'Remove Button 2'", printed);
        Assert.Equal((1, 0), (shown, hidden));
        Assert.Null(paid);

        Host.Frame();
        Assert.Equal((1, 1), (shown, hidden));
        Assert.False(paid);
        Assert.False(BillingManager.products["remove_button_2"].purchased);
        BillingManager.Purchase("1coin", null);
        Host.Frame();
        Assert.Equal(0, BillingDemo.coins);
    }

    [Fact]
    public void EditorCannotInitialize()
    {
        StartDemo(RuntimePlatform.LinuxEditor);
        Assert.Equal(new[] { "Initialize failed", "Try again" }, Screen());
        Host.Frame("Try again");
        Host.Frame();
        Assert.Equal(new[] { "Initialize failed", "Try again" }, Screen());
    }

    [Fact]
    public void ClearPlayerPrefs()
    {
        StartDemo(RuntimePlatform.Android);
        BillingDemo.coins = 3;
        Host.Frame("Clear PlayerPrefs");
        Host.Frame();
        Assert.Equal(new[] { "PlayerPrefs cleared - Please restart demo" }, Screen());
        Assert.Equal(0, BillingDemo.coins);
    }
}
