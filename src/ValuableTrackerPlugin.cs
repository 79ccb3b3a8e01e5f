/*
 * A BepInEx plugin that, on every frame, finds the level's valuables and carts. It records in a
 * ledger whether each valuable is in a cart, in the haul box, sold or destroyed. It hands the
 * valuables the ledger still reports as active to the room tracker, and the overlay draws the
 * tracker's per-room counters on the map. Per-level state is cleared whenever Map.Instance is
 * missing or differs from the last map seen, so the ledger only ever covers one level. A summary
 * of the ledger is logged only when its snapshot differs from the last one logged.
 */
using BepInEx;
using BepInEx.Configuration;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvreVan.REPO.ValuableTracker;

[BepInPlugin("EvreVan.REPO.ValuableTracker", "ValuableTracker", "1.0.0")]
public sealed class ValuableTrackerPlugin : BaseUnityPlugin
{
    private readonly ValuableLedger _ledger = new();
    private readonly RoomMapTracker _tracker = new();
    private readonly RoomMapOverlay _overlay = new();
    /// <summary>
    /// Holds the valuables seen this level, keyed by instance id. Entries are kept after their
    /// object is destroyed. That is how a vanished valuable is noticed: its entry then compares
    /// equal to null.
    /// </summary>
    private readonly Dictionary<int, ValuableObject> _valuables = new();
    /// <summary>
    /// Holds the ids that were in the haul box when last seen alive. Once an object is gone, this
    /// set decides whether it was sold or destroyed.
    /// </summary>
    private readonly HashSet<int> _inBox = new();
    /// <summary>
    /// Rebuilt on every frame from the items of every cart.
    /// </summary>
    private readonly HashSet<PhysGrabObject> _inCart = new();
    private readonly List<RoomValuableLocation> _locations = new();
    private readonly List<RoomMapCounter> _counters = new();
    private ConfigEntry<bool> _showRoomCounters;
    private ConfigEntry<float> _roomCounterFontSize;
    private Map _map;
    private TrackerSnapshot _lastSnapshot;

    private void Awake()
    {
        _showRoomCounters = Config.Bind("Map", "ShowRoomCounters", true, "Shows a found/total valuable counter over each room on the map.");
        _roomCounterFontSize = Config.Bind("Map", "RoomCounterFontSize", 2f, "Font size of the room counters, held to 0.5..8.");
    }

    private void Update()
    {
        Map map = Map.Instance;
        // A new map, or none, is a new level: nothing followed in the last one counts any more.
        if (map == null || map != _map)
        {
            _map = map;
            _ledger.Clear();
            _valuables.Clear();
            _inBox.Clear();
        }

        // Cleared on every frame, even without a map, so the tracker only ever sees this frame's
        // valuables.
        _locations.Clear();
        if (map != null)
        {
            FollowValuables();
            // The level generator's Generated flag is passed as the tracker's inventory-complete
            // argument. Until it is set, the tracker tests show, every room's total is marked
            // unknown.
            _tracker.Refresh(map, _locations, _counters, LevelGenerator.Instance.Generated);
        }

        // Without a map the overlay clears its labels.
        _overlay.Refresh(map, _counters, _showRoomCounters.Value, _roomCounterFontSize.Value);
        TrackerSnapshot snapshot = _ledger.CreateSnapshot();
        // Logging only on change means a level where nothing moves writes one line rather than one
        // per frame.
        if (!snapshot.Equals(_lastSnapshot))
        {
            _lastSnapshot = snapshot;
            // "Still available" is Total minus AccountedFor. In the ledger test, 6 registered
            // valuables with 4 accounted for leave 2.
            Logger.LogInfo($"Valuables: {snapshot.Total} total, {snapshot.Collected} collected ({snapshot.Sold} sold, " +
                $"{snapshot.InCart} in cart, {snapshot.InBox} in box), {snapshot.Destroyed} destroyed, " +
                $"{snapshot.Total - snapshot.AccountedFor} still available");
        }
    }

    private void OnDestroy() => _overlay.Dispose();

    private void FollowValuables()
    {
        // Register is called again on every frame for every valuable. The ledger tests show that
        // registering again keeps a valuable's state.
        foreach (ValuableObject valuable in Object.FindObjectsOfType<ValuableObject>())
        {
            _ledger.Register(valuable.GetInstanceID());
            _valuables[valuable.GetInstanceID()] = valuable;
        }

        // The set is emptied before it is rebuilt, so a valuable taken out of every cart stops
        // counting as in a cart.
        _inCart.Clear();
        foreach (PhysGrabCart cart in Object.FindObjectsOfType<PhysGrabCart>())
        {
            _inCart.UnionWith(cart.itemsInCart);
        }

        List<GameObject> haul = RoundDirector.instance.dollarHaulList;
        // Destroyed entries are never removed, so MarkSold or MarkDestroyed runs again on every
        // later frame. The ledger tests show both states are final: a sold valuable stays sold
        // when marked destroyed, and destruction only overrides an earlier mark as destroyed.
        foreach (KeyValuePair<int, ValuableObject> pair in _valuables)
        {
            int id = pair.Key;
            ValuableObject valuable = pair.Value;
            if (valuable == null)
            {
                // Selling takes a valuable from the haul box; whatever else ends one destroys it.
                if (_inBox.Contains(id))
                {
                    _ledger.MarkSold(id);
                }
                else
                {
                    _ledger.MarkDestroyed(id);
                }

                continue;
            }

            // Uses the haul list for this frame. _inBox is only updated below, while the object
            // still exists, so it always holds the box state from the last frame the object was
            // alive.
            bool inBox = haul.Contains(valuable.gameObject);
            _ledger.SetInCart(id, _inCart.Contains(valuable.GetComponent<PhysGrabObject>()));
            _ledger.SetInBox(id, inBox);
            if (inBox)
            {
                _inBox.Add(id);
            }
            else
            {
                _inBox.Remove(id);
            }

            // Only valuables the ledger reports as active get a room and so enter the counts. A
            // sold valuable is not active.
            if (_ledger.IsActive(id))
            {
                _locations.Add(new RoomValuableLocation(id, valuable, valuable.discovered));
            }
        }
    }
}
