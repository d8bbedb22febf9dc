using System;
using System.IO;
using com.umbrella.plugin.storebridge;
using Umbrella;
using UnityEngine;
using Xunit;

// StoreBridge's state is static, as in the player, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts each test on a fresh scene, as a new run of the player would.</summary>
static class Scene
{
    public static void Load(RuntimePlatform platform)
    {
        Application.platform = RuntimePlatform.Android;
        StoreBridge.doLogout();
        Host.LoadScene();
        Host.Frame();
        Host.QuitRequested = false;
        StoreBridgePrivate.InitializedSDK = false;
        if (StoreBridge.instance != null)
        {
            StoreBridge.instance.DisableAllLifeCycleReports = true;
            StoreBridge.instance.Android_MoveTaskToBackOnExit = false;
        }
        Bridge.AnswerPaid = false;
        PlayerPrefs.DeleteAll();
        Application.platform = platform;
    }

    public static string Printed(Action action)
    {
        var old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return output.ToString();
    }
}
