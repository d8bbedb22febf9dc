// Plays the Unity player's part for the BillingDemo screen: runs its frames, prints what OnGUI
// drew, and clicks the button whose number (or text) is typed.
using System;
using System.Linq;
using UnityEngine;
using Umbrella.Billing;

Application.platform = args.Contains("editor") ? RuntimePlatform.LinuxEditor : RuntimePlatform.Android;
new GameObject("BillingDemo").AddComponent<BillingDemo>();
Host.Frame();
Host.Frame();

while (true)
{
    Console.WriteLine("----");
    var buttons = Host.Drawn.Where(d => d.button).Select(d => d.text).ToList();
    foreach (var d in Host.Drawn)
        Console.WriteLine(d.button ? "[" + (buttons.IndexOf(d.text) + 1) + "] " + d.text : d.text);
    Console.WriteLine("Type a button's number, pause, resume or quit:");

    string line = Host.QuitRequested ? null : Console.ReadLine();
    if (line == null || line.Trim() == "quit")
        break;
    line = line.Trim();
    if (line == "pause" || line == "resume")
    {
        Host.Pause(line == "pause");
        continue;
    }
    int number;
    if (int.TryParse(line, out number) && number >= 1 && number <= buttons.Count)
        line = buttons[number - 1];
    Host.Frame(line);
    Host.Frame();
}

Host.Quit();
