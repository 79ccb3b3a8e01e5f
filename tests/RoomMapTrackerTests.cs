/*
 * Checks RoomMapTracker on a built level. It covers found and total counts per room, rooms with a
 * turned volume, the layer each counter is placed on, and the cases where totals are marked
 * unknown. xUnit creates a new class instance for each test, so every test starts with a fresh
 * tracker. The Refresh helper builds locations from every active ValuableObject, as the plugin
 * does, and returns the counters keyed by room id.
 */
using EvreVan.REPO.ValuableTracker.Host;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace EvreVan.REPO.ValuableTracker.Tests;

public sealed class RoomMapTrackerTests
{
    private readonly RoomMapTracker _tracker = new();

    [Fact]
    public void Refresh_CountsFoundOfTotalPerRoom()
    {
        using Level level = new();
        RoomVolume hall = level.Room(new Vector3(0f, 2f, 0f), new Vector3(10f, 4f, 10f));
        RoomVolume vault = level.Room(new Vector3(20f, 2f, 0f), new Vector3(4f, 4f, 12f), 45f);
        RoomVolume empty = level.Room(new Vector3(0f, 2f, 20f), new Vector3(4f, 4f, 4f));
        // The hall spans x and z from -5 to 5, so it holds this found valuable and the unfound one
        // at (-2, 1, 3), which gives 1/2.
        level.Valuable(new Vector3(1f, 1f, 1f), discovered: true);
        level.Valuable(new Vector3(-2f, 1f, 3f));
        // This point is outside the box the vault would have unturned (x from 18 to 22). Counting
        // it in the vault shows that the 45° turn is applied.
        level.Valuable(new Vector3(24f, 1f, 4f), discovered: true);

        Dictionary<int, RoomMapCounter> counters = Refresh(level);

        Assert.Equal((1, 2, true), Counts(counters[hall.GetInstanceID()]));
        Assert.Equal((1, 1, true), Counts(counters[vault.GetInstanceID()]));
        Assert.Equal((0, 0, true), Counts(counters[empty.GetInstanceID()]));

        // A room whose volume is gone is dropped when the geometry is next read, a second later.
        Object.Destroy(empty.gameObject);
        Thread.Sleep(1100);
        Assert.Equal(2, Refresh(level).Count);
    }

    [Fact]
    public void Refresh_PutsCounterOnPlayersLayerWithinRoomRangeElseLowest()
    {
        using Level level = new();
        int hall = level.Room(new Vector3(0f, 2f, 0f), new Vector3(10f, 4f, 10f)).GetInstanceID();
        int loft = level.Room(new Vector3(0f, 6f, 0f), new Vector3(10f, 4f, 10f)).GetInstanceID();
        // On a shelf one unit above the loft: the loft's, whose range then reaches layer 2.
        level.Valuable(new Vector3(0f, 9f, 0f));

        // With the player on layer 2 or 1, within the loft's range, the loft's counter follows the
        // player. With the player on layer 0, outside that range, it drops to the loft's lowest
        // layer, 1. The hall stays on layer 0 in every case.
        foreach ((int player, int hallLayer, int loftLayer) in new[] { (2, 0, 2), (1, 0, 1), (0, 0, 1) })
        {
            level.Map.PlayerLayer = player;
            Dictionary<int, RoomMapCounter> counters = Refresh(level);
            Assert.Equal((hallLayer, loftLayer), (counters[hall].Layer, counters[loft].Layer));
            Assert.Equal((0, 1, true), Counts(counters[loft]));
        }
    }

    [Fact]
    public void Refresh_TurnsKnownTotalsOffForIncompleteInventoryUncertainRoomsAndUnclaimedValuables()
    {
        using Level level = new();
        int hall = level.Room(new Vector3(0f, 2f, 0f), new Vector3(10f, 4f, 10f)).GetInstanceID();
        int loft = level.Room(new Vector3(0f, 6f, 0f), new Vector3(10f, 4f, 10f)).GetInstanceID();
        int vault = level.Room(new Vector3(20f, 2f, 0f), new Vector3(4f, 4f, 12f), 45f).GetInstanceID();
        level.Valuable(new Vector3(20f, 1f, 0f));
        // Until the inventory is complete, every room's total is unknown, even when one valuable
        // sits plainly in the vault.
        Assert.All(Refresh(level, inventoryComplete: false).Values, counter => Assert.False(counter.TotalKnown));

        // Above the loft beyond shelf reach: the module's rooms under it are uncertain.
        ValuableObject high = level.Valuable(new Vector3(0f, 14f, 0f));
        Dictionary<int, RoomMapCounter> counters = Refresh(level);
        // Only the rooms under the high valuable lose their known total. The vault, elsewhere,
        // keeps its total.
        Assert.Equal((false, false, true), (counters[hall].TotalKnown, counters[loft].TotalKnown, counters[vault].TotalKnown));

        // Inside the turned vault's world box but outside the vault itself: nothing claims it.
        Object.Destroy(high.gameObject);
        level.Valuable(new Vector3(24f, 1f, -4f));
        // A valuable that no room claims makes every total unknown, the vault's included.
        Assert.All(Refresh(level).Values, counter => Assert.False(counter.TotalKnown));
    }

    private Dictionary<int, RoomMapCounter> Refresh(Level level, bool inventoryComplete = true)
    {
        // Builds locations from active valuables only, because FindObjectsOfType skips inactive
        // ones.
        List<RoomValuableLocation> locations = Object.FindObjectsOfType<ValuableObject>()
            .Select(valuable => new RoomValuableLocation(valuable.GetInstanceID(), valuable, valuable.discovered))
            .ToList();
        List<RoomMapCounter> counters = new();
        _tracker.Refresh(level.Map, locations, counters, inventoryComplete);
        return counters.ToDictionary(counter => counter.RoomId);
    }

    private static (int, int, bool) Counts(RoomMapCounter counter) => (counter.Discovered, counter.Total, counter.TotalKnown);
}
