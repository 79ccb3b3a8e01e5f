/*
 * Checks RoomMapOverlay against a test level. It covers each label's text, place, font and colour,
 * and which labels show depending on the player's layer, the show switch and whether the map is
 * active. It also checks that a room missing from a later refresh loses its label, that a missing
 * font gives one warning and no labels, and that Dispose removes every label.
 */
using EvreVan.REPO.ValuableTracker.Host;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace EvreVan.REPO.ValuableTracker.Tests;

public sealed class RoomMapOverlayTests
{
    [Fact]
    public void Refresh_WritesALabelPerCounterUnderTheMapOverlay()
    {
        // A font loaded first, which a fallback would take instead of the template's.
        TMP_FontAsset other = new() { name = "Other Font" };
        using Level level = new();
        RoomMapOverlay overlay = new();
        // Room 1 has a known total and reads "1/2". Room 2's total is unknown, so it reads "0/?".
        overlay.Refresh(level.Map, new[] { Counter(1, 0, 1, 2, true), Counter(2, 0, 0, 3, false) }, true, 2f);

        TextMeshPro[] labels = level.Labels;
        Assert.Equal(new[] { "1/2", "0/?" }, labels.Select(label => label.text));
        Assert.Equal((1f, 0.18f, 2f), (labels[0].transform.localPosition.x, labels[0].transform.localPosition.y, labels[0].transform.localPosition.z));
        // The label takes the map's own font, not the first font that was loaded.
        Assert.All(labels, label => Assert.Equal("Map Font", label.font.name));
        overlay.Dispose();
        Object.Destroy(other);
        // After Dispose, no label is left under the map.
        Assert.Empty(level.Labels);
    }

    [Fact]
    public void Refresh_ColoursEmptyIncompleteAndCompleteRooms()
    {
        using Level level = new();
        RoomMapOverlay overlay = new();
        overlay.Refresh(level.Map, new[] { Counter(1, 0, 0, 0, true), Counter(2, 0, 1, 2, true), Counter(3, 0, 2, 2, true), Counter(4, 0, 2, 2, false) }, true, 2f);

        Color empty = new(0.76f, 0.82f, 0.8f, 1f);
        Color incomplete = new(1f, 0.87f, 0.28f, 1f);
        Color complete = new(0.45f, 1f, 0.58f, 1f);
        // 0 of 0 is empty, found below total is incomplete, and found equal to a known total is
        // complete. Room 4 has 2 of 2 but an unknown total, so it stays incomplete, as IsComplete
        // requires a known total.
        Assert.Equal(new[] { empty, incomplete, complete, incomplete }, level.Labels.Select(label => label.color));
        overlay.Dispose();
    }

    [Fact]
    public void Refresh_ShowsOnlyThePlayersLayer_HidesWhenOffOrInactive_DropsVanishedRooms()
    {
        using Level level = new();
        RoomMapOverlay overlay = new();
        RoomMapCounter[] counters = { Counter(1, 1, 0, 1, true), Counter(2, 0, 0, 1, true) };
        level.Map.PlayerLayer = 1;
        overlay.Refresh(level.Map, counters, true, 2f);
        // The player is on layer 1, so only room 1's label, which is on layer 1, is shown. Room
        // 2's label, on layer 0, is hidden.
        Assert.Equal(new[] { true, false }, level.Labels.Select(label => label.gameObject.activeInHierarchy));

        // With the switch off, every label is hidden. An inactive map does the same even with the
        // switch on.
        overlay.Refresh(level.Map, counters, false, 2f);
        Assert.All(level.Labels, label => Assert.False(label.gameObject.activeInHierarchy));
        level.Map.Active = false;
        overlay.Refresh(level.Map, counters, true, 2f);
        Assert.All(level.Labels, label => Assert.False(label.gameObject.activeInHierarchy));

        level.Map.Active = true;
        // Room 1 no longer appears, so its label is removed. Room 2's label is updated to its new
        // count and layer.
        overlay.Refresh(level.Map, new[] { Counter(2, 1, 1, 1, true) }, true, 2f);
        Assert.Equal("1/1", Assert.Single(level.Labels).text);
        overlay.Dispose();
    }

    [Fact]
    public void Refresh_WarnsOnceWhileNoFontIsLoaded()
    {
        using Level level = new(withFont: false);
        RoomMapOverlay overlay = new();
        string output = PluginTests.Capture(() =>
        {
            overlay.Refresh(level.Map, new[] { Counter(1, 0, 0, 1, true) }, true, 2f);
            overlay.Refresh(level.Map, new[] { Counter(1, 0, 0, 1, true) }, true, 2f);
        });

        // Two refreshes without a font give exactly one warning line, and no label is created.
        Assert.Single(output.Split('\n'), line => line.Contains("no loaded font"));
        Assert.Empty(level.Labels);
    }

    private static RoomMapCounter Counter(int roomId, int layer, int discovered, int total, bool totalKnown) =>
        new(roomId, layer, new Vector3(10f, 0f, 20f), discovered, total, totalKnown);
}
