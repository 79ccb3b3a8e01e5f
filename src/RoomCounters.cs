/*
 * Counts, per room, how many valuables were found out of how many are there, and turns those
 * counts into map text. RoomCounterModel.Count starts every listed room at zero and then adds each
 * observation to its room's count. RoomMapCounter carries one room's count together with its map
 * layer, its world position and whether its total can be trusted. RoomCounterText writes a count
 * as "found/total", with "?" for an untrusted total, and decides when a room is complete.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace EvreVan.REPO.ValuableTracker;

internal readonly struct RoomValuableObservation
{
    internal RoomValuableObservation(int valuableId, int roomId, bool discovered)
    {
        ValuableId = valuableId;
        RoomId = roomId;
        Discovered = discovered;
    }

    internal int ValuableId { get; }
    internal int RoomId { get; }
    internal bool Discovered { get; }
}

internal readonly struct RoomCounterSnapshot
{
    internal RoomCounterSnapshot(int discovered, int total)
    {
        Discovered = discovered;
        Total = total;
    }

    internal int Discovered { get; }
    internal int Total { get; }
}

internal static class RoomCounterModel
{
    internal static Dictionary<int, RoomCounterSnapshot> Count(IEnumerable<int> roomIds, IEnumerable<RoomValuableObservation> observations)
    {
        // Every listed room gets a count, so a room without valuables reads 0 of 0.
        Dictionary<int, RoomCounterSnapshot> counts = new();
        foreach (int roomId in roomIds)
        {
            counts[roomId] = new RoomCounterSnapshot(0, 0);
        }

        foreach (RoomValuableObservation observation in observations)
        {
            // An observation for a room that was not listed is dropped and counts toward no total.
            // For example, rooms {1, 2} with observations (room 1, found), (room 1, not found) and
            // (room 7, found) give room 1 as 1/2 and room 2 as 0/0.
            if (counts.TryGetValue(observation.RoomId, out RoomCounterSnapshot count))
            {
                // The snapshot is immutable, so each observation replaces the room's entry with a
                // new one.
                counts[observation.RoomId] = new RoomCounterSnapshot(count.Discovered + (observation.Discovered ? 1 : 0), count.Total + 1);
            }
        }

        return counts;
    }
}

internal readonly struct RoomMapCounter
{
    internal RoomMapCounter(int roomId, int layer, Vector3 worldPosition, int discovered, int total, bool totalKnown)
    {
        RoomId = roomId;
        Layer = layer;
        WorldPosition = worldPosition;
        Discovered = discovered;
        Total = total;
        TotalKnown = totalKnown;
    }

    internal int RoomId { get; }
    internal int Layer { get; }
    internal Vector3 WorldPosition { get; }
    internal int Discovered { get; }
    internal int Total { get; }
    internal bool TotalKnown { get; }
}

internal static class RoomCounterText
{
    /// <summary>
    /// The invariant culture keeps the digits plain in any locale. An unknown total prints as "?",
    /// so 3 found of an unknown total reads "3/?".
    /// </summary>
    internal static string Format(int discovered, int total, bool totalKnown) =>
        discovered.ToString(CultureInfo.InvariantCulture) + "/" + (totalKnown ? total.ToString(CultureInfo.InvariantCulture) : "?");

    // A room whose total is unknown is never complete, however many were found.
    internal static bool IsComplete(int discovered, int total, bool totalKnown) => totalKnown && discovered >= total;
}
