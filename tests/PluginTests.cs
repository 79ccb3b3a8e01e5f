using EvreVan.REPO.ValuableTracker.Host;
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The stand-in scene is one per process, so tests that build a level run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvreVan.REPO.ValuableTracker.Tests;

public sealed class PluginTests
{
    [Fact]
    public void Host_LoadsThePlugin_LabelsEachRoomAndLogsTheLedgerAsTheLevelChanges()
    {
        string output = Capture(Program.Main);

        string[] expected =
        {
            "4 total, 0 collected (0 sold, 0 in cart, 0 in box), 0 destroyed, 4 still available",
            ": 2/3 (shown)", ": 0/1 (shown)",
            "-- the clock is discovered", ": 3/3 (shown)",
            "1 collected (0 sold, 1 in cart, 0 in box)",
            "2 collected (0 sold, 1 in cart, 1 in box)",
            "2 collected (1 sold, 1 in cart, 0 in box), 0 destroyed", ": 2/2 (shown)",
            "1 destroyed, 1 still available", ": 0/0 (shown)",
            ": 2/2 (hidden)",
        };
        // Each search starts where the previous match began, so the lines must appear in this
        // order as well as be present.
        int at = 0;
        foreach (string line in expected)
        {
            at = output.IndexOf(line, at, StringComparison.Ordinal);
            Assert.True(at >= 0, $"missing, in order: {line}\n{output}");
        }
    }

    [Fact]
    public void Plugin_SellsWhatLeavesTheHaulBox_DestroysWhatElseIsGone_StartsAgainOnANewMap()
    {
        GameObject plugins = Program.LoadPlugins();
        string output;
        using (Level level = new())
        {
            ValuableObject sold = level.Valuable(new Vector3(0f, 1f, 0f));
            ValuableObject lost = level.Valuable(new Vector3(1f, 1f, 0f));
            level.Valuable(new Vector3(2f, 1f, 0f));
            // Both valuables are in the haul box at the first Update. Only "lost" leaves before
            // the second.
            RoundDirector.instance.dollarHaulList.Add(sold.gameObject);
            RoundDirector.instance.dollarHaulList.Add(lost.gameObject);
            plugins.SendMessage("Update");
            RoundDirector.instance.dollarHaulList.Remove(lost.gameObject);
            plugins.SendMessage("Update");
            // When both vanish, "sold" was in the box at its last look and counts as sold. "Lost"
            // was not, so it counts as destroyed. The third valuable keeps the total at 3 with 1
            // still available.
            Object.Destroy(sold.gameObject);
            Object.Destroy(lost.gameObject);
            output = Capture(() => plugins.SendMessage("Update"));
        }

        Assert.Contains("3 total, 1 collected (1 sold, 0 in cart, 0 in box), 1 destroyed, 1 still available", output);
        // The new level comes with its own map, so the plugin starts over and counts only this
        // level's one valuable.
        using (Level next = new())
        {
            next.Valuable(new Vector3(0f, 1f, 0f));
            output = Capture(() => plugins.SendMessage("Update"));
        }

        // Destroying the object runs the plugin's OnDestroy, which disposes the overlay.
        Object.Destroy(plugins);
        Assert.Contains("1 total, 0 collected (0 sold, 0 in cart, 0 in box), 0 destroyed, 1 still available", output);
    }

    internal static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so an action that throws does not leave later output
            // redirected.
            Console.SetOut(console);
        }

        return output.ToString();
    }
}
