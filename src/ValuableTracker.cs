/*
 * Tracks valuables in two ways: a status ledger that totals sold, carted, boxed and destroyed
 * items, and per-room "discovered / total" counters drawn on the in-game map.
 * RoomMapTracker.Refresh places each valuable location in a room and widens that room's height
 * range. It then builds one counter per room, with a floor layer and a flag saying whether that
 * room's total can be trusted. RoomMapOverlay.Refresh turns those counters into TextMeshPro labels
 * under the map's overlay parent, showing only labels on the player's layer. Both classes reset
 * all their state when handed a different Map instance.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvreVan.REPO.ValuableTracker;

/// <summary>
/// Immutable counts from one ledger pass. Total covers every registered valuable, Collected leaves
/// out destroyed ones, and AccountedFor adds them back. For example, Total 10, Sold 3, InCart 2,
/// InBox 1, Destroyed 1 gives Collected 6 and AccountedFor 7, so 3 are still available.
/// </summary>
internal readonly struct TrackerSnapshot
{
    internal TrackerSnapshot(int total, int sold, int inCart, int destroyed, int inBox = 0)
    {
        Total = total;
        Sold = sold;
        InCart = inCart;
        Destroyed = destroyed;
        InBox = inBox;
    }

    internal int Total { get; }
    internal int Sold { get; }
    internal int InCart { get; }
    internal int Destroyed { get; }
    internal int InBox { get; }
    internal int Collected => Sold + InCart + InBox;
    internal int AccountedFor => Sold + InCart + InBox + Destroyed;
}

/// <summary>
/// Holds exactly one status per valuable id. Sold and Destroyed are final for cart and box changes.
/// MarkSold still overwrites Destroyed, but MarkDestroyed never overwrites Sold.
/// </summary>
internal sealed class ValuableLedger
{
    private readonly Dictionary<int, ValuableStatus> _valuables = new();

    /// <summary>
    /// Registering the same id again is ignored, so a valuable already in a cart or sold keeps its
    /// status.
    /// </summary>
    internal void Register(int id)
    {
        if (!_valuables.ContainsKey(id))
        {
            _valuables.Add(id, ValuableStatus.Available);
        }
    }

    internal bool Contains(int id) => _valuables.ContainsKey(id);

    /// <summary>
    /// Unknown ids are reported as inactive, just like sold or destroyed ones.
    /// </summary>
    internal bool IsActive(int id) =>
        _valuables.TryGetValue(id, out ValuableStatus status) && status != ValuableStatus.Sold && status != ValuableStatus.Destroyed;

    /// <summary>
    /// Setting the flag moves any live valuable, even a boxed one, to InCart. Clearing it only
    /// reverts InCart to Available, so clearing the cart flag on a boxed valuable leaves it InBox.
    /// Unknown, sold and destroyed ids are ignored.
    /// </summary>
    internal void SetInCart(int id, bool inCart)
    {
        if (!_valuables.TryGetValue(id, out ValuableStatus status) || status == ValuableStatus.Sold || status == ValuableStatus.Destroyed)
        {
            return;
        }

        if (inCart)
        {
            _valuables[id] = ValuableStatus.InCart;
        }
        else if (status == ValuableStatus.InCart)
        {
            _valuables[id] = ValuableStatus.Available;
        }
    }

    /// <summary>
    /// Mirrors SetInCart for the box state: setting the flag overrides InCart, and clearing it only
    /// undoes InBox.
    /// </summary>
    internal void SetInBox(int id, bool inBox)
    {
        if (!_valuables.TryGetValue(id, out ValuableStatus status) || status == ValuableStatus.Sold || status == ValuableStatus.Destroyed)
        {
            return;
        }

        if (inBox)
        {
            _valuables[id] = ValuableStatus.InBox;
        }
        else if (status == ValuableStatus.InBox)
        {
            _valuables[id] = ValuableStatus.Available;
        }
    }

    /// <summary>
    /// Unknown ids are ignored; any registered id becomes Sold, including one already marked
    /// destroyed.
    /// </summary>
    internal void MarkSold(int id)
    {
        if (_valuables.ContainsKey(id))
        {
            _valuables[id] = ValuableStatus.Sold;
        }
    }

    /// <summary>
    /// Ignores unknown ids and leaves sold valuables sold.
    /// </summary>
    internal void MarkDestroyed(int id)
    {
        if (_valuables.TryGetValue(id, out ValuableStatus status) && status != ValuableStatus.Sold)
        {
            _valuables[id] = ValuableStatus.Destroyed;
        }
    }

    internal void Clear() => _valuables.Clear();

    /// <summary>
    /// Walks every status once. Available valuables add nothing to the category counts, so they
    /// only show up in Total.
    /// </summary>
    internal TrackerSnapshot CreateSnapshot()
    {
        int sold = 0;
        int inCart = 0;
        int inBox = 0;
        int destroyed = 0;
        foreach (ValuableStatus status in _valuables.Values)
        {
            switch (status)
            {
                case ValuableStatus.Sold:
                    sold++;
                    break;
                case ValuableStatus.InCart:
                    inCart++;
                    break;
                case ValuableStatus.InBox:
                    inBox++;
                    break;
                case ValuableStatus.Destroyed:
                    destroyed++;
                    break;
            }
        }

        return new TrackerSnapshot(_valuables.Count, sold, inCart, destroyed, inBox);
    }
}

/// <summary>
/// One valuable's position source passed to RoomMapTracker.Refresh; entries whose Source is null
/// are skipped there.
/// </summary>
internal readonly struct RoomValuableLocation
{
    internal RoomValuableLocation(int valuableId, Component source, bool discovered)
    {
        ValuableId = valuableId;
        Source = source;
        Discovered = discovered;
    }

    internal int ValuableId { get; }
    internal Component Source { get; }
    internal bool Discovered { get; }
}

internal sealed partial class RoomMapTracker
{
    /// <summary>
    /// Per-room state. Bounds and LabelPosition can be updated after construction, and
    /// InventoryBottom and InventoryTop are rebuilt on every Refresh from the bounds and the
    /// valuables found inside.
    /// </summary>
    private sealed class RoomDefinition
    {
        internal readonly int Id;
        internal readonly RoomVolume Volume;
        internal Bounds Bounds;
        internal Vector3 LabelPosition;
        internal float InventoryBottom;
        internal float InventoryTop;

        internal RoomDefinition(int id, RoomVolume volume, Bounds bounds)
        {
            Id = id;
            Volume = volume;
            Bounds = bounds;
            LabelPosition = bounds.center;
        }
    }

    /// <summary>
    /// Links one room volume collider and its world bounds to the room it belongs to.
    /// </summary>
    private readonly struct RoomRegion
    {
        internal readonly RoomVolume Volume;
        internal readonly Collider Collider;
        internal readonly Bounds Bounds;
        internal readonly RoomDefinition Room;

        internal RoomRegion(RoomVolume volume, Collider collider, Bounds bounds, RoomDefinition room)
        {
            Volume = volume;
            Collider = collider;
            Bounds = bounds;
            Room = room;
        }
    }

    /// <summary>
    /// Reads Map's non-public "LayerHeight" through reflection, once per new map. _layerHeight
    /// keeps its previous value, initially 4, when that field does not hold a positive float.
    /// </summary>
    private static readonly System.Reflection.FieldInfo LayerHeightField = AccessTools.Field(typeof(Map), "LayerHeight");
    private readonly Dictionary<int, RoomDefinition> _rooms = new();
    private readonly List<RoomRegion> _regions = new();
    private readonly List<RoomValuableObservation> _observations = new();
    private readonly List<int> _activeRoomIds = new();
    /// <summary>
    /// Rooms that may hold a valuable which could not be placed exactly, so their totals are
    /// flagged as not known.
    /// </summary>
    private readonly HashSet<int> _uncertainRooms = new();
    private Map _map;
    /// <summary>
    /// Time in unscaled seconds after which room geometry is read again; 0 after Clear forces a
    /// read on the next Refresh.
    /// </summary>
    private float _nextGeometryRefresh;
    private float _layerHeight = 4f;

    internal void Clear()
    {
        _rooms.Clear();
        _regions.Clear();
        _observations.Clear();
        _activeRoomIds.Clear();
        _uncertainRooms.Clear();
        _nextGeometryRefresh = 0f;
        _map = null;
    }

    /// <summary>
    /// Fills counters with one entry per room. inventoryComplete false marks every total as
    /// unknown. A valuable that resolves to no room makes its module's rooms uncertain, or, if no
    /// room of that module contains it horizontally, makes all totals unknown.
    /// </summary>
    internal void Refresh(Map map, IReadOnlyList<RoomValuableLocation> valuables, List<RoomMapCounter> counters, bool inventoryComplete = true)
    {
        if (_map != map)
        {
            Clear();
            _map = map;
            if (LayerHeightField.GetValue(map) is float configuredLayerHeight && configuredLayerHeight > 0f)
            {
                _layerHeight = configuredLayerHeight;
            }
        }

        // Geometry is re-read at most once per second of unscaled time, while valuable placement
        // runs on every call.
        if (Time.unscaledTime >= _nextGeometryRefresh)
        {
            RefreshGeometry();
            _nextGeometryRefresh = Time.unscaledTime + 1f;
        }

        _observations.Clear();
        _uncertainRooms.Clear();
        foreach (RoomDefinition room in _rooms.Values)
        {
            // The height range starts just inside the room volume and is then widened by each
            // valuable's Y position. That way a valuable resting below the floor or above the
            // ceiling still pulls the room's layer range toward it.
            room.InventoryBottom = room.Bounds.min.y + 0.01f;
            room.InventoryTop = room.Bounds.max.y - 0.11f;
        }

        bool membershipIncomplete = !inventoryComplete;
        foreach (RoomValuableLocation valuable in valuables)
        {
            if (valuable.Source == null)
            {
                continue;
            }

            RoomDefinition room = ResolveRoom(valuable.Source);
            if (room != null)
            {
                room.InventoryBottom = Math.Min(room.InventoryBottom, valuable.Source.transform.position.y);
                room.InventoryTop = Math.Max(room.InventoryTop, valuable.Source.transform.position.y);
                _observations.Add(new RoomValuableObservation(valuable.ValuableId, room.Id, valuable.Discovered));
                continue;
            }

            // Fallback for an unplaced valuable: every room of its parent Module whose horizontal
            // footprint covers the position becomes uncertain, and height is ignored for this
            // test.
            Module module = valuable.Source.GetComponentInParent<Module>();
            bool matchedModule = false;
            if (module != null)
            {
                foreach (RoomDefinition candidate in _rooms.Values)
                {
                    if (candidate.Volume.Module == module && FootprintContains(candidate, valuable.Source.transform.position, true))
                    {
                        _uncertainRooms.Add(candidate.Id);
                        matchedModule = true;
                    }
                }
            }

            if (!matchedModule)
            {
                membershipIncomplete = true;
            }
        }

        // Counts are looked up by every room id below, so the result must hold an entry for each
        // room in _rooms.
        Dictionary<int, RoomCounterSnapshot> counts = RoomCounterModel.Count(_activeRoomIds, _observations);
        counters.Clear();
        foreach (RoomDefinition room in _rooms.Values)
        {
            RoomCounterSnapshot count = counts[room.Id];
            // Example with a layer height of 4: a bottom of 0.01 gives Floor(0.11 / 4) = 0 and a
            // top of 7.89 gives Floor(7.99 / 4) = 1. A player on layer 1 sees the label on layer
            // 1, while a player on layer 2 sees it placed on layer 0.
            int bottom = Floor(room.InventoryBottom);
            int top = Math.Max(bottom, Floor(room.InventoryTop));
            int layer = map.PlayerLayer >= bottom && map.PlayerLayer <= top ? map.PlayerLayer : bottom;
            counters.Add(new RoomMapCounter(
                room.Id,
                layer,
                room.LabelPosition,
                count.Discovered,
                count.Total,
                !membershipIncomplete && !_uncertainRooms.Contains(room.Id)));
        }
    }

    /// <summary>
    /// The 0.1 bias moves points just under a boundary up a layer. For example, y = 3.95 with a
    /// height of 4 gives Floor(4.05 / 4) = 1.
    /// </summary>
    private int Floor(float worldY)
    {
        return Mathf.FloorToInt((worldY + 0.1f) / _layerHeight);
    }

    /// <summary>
    /// Builds a world-aligned box around a box or mesh collider by transforming all eight local
    /// corners. It starts from the transformed local min, which is itself one corner. Other
    /// colliders, and mesh colliders with no shared mesh, fall back to collider.bounds.
    /// </summary>
    private static Bounds GeometryBounds(Collider collider)
    {
        Bounds localBounds;
        if (collider is BoxCollider box)
        {
            localBounds = new Bounds(box.center, box.size);
        }
        else if (collider is MeshCollider mesh && mesh.sharedMesh != null)
        {
            localBounds = mesh.sharedMesh.bounds;
        }
        else
        {
            return collider.bounds;
        }

        Bounds worldBounds = new(collider.transform.TransformPoint(localBounds.min), Vector3.zero);
        for (int x = -1; x <= 1; x += 2)
        {
            for (int y = -1; y <= 1; y += 2)
            {
                for (int z = -1; z <= 1; z += 2)
                {
                    Vector3 localCorner = localBounds.center + new Vector3(
                        x * localBounds.size.x * 0.5f,
                        y * localBounds.size.y * 0.5f,
                        z * localBounds.size.z * 0.5f);
                    worldBounds.Encapsulate(new Bounds(collider.transform.TransformPoint(localCorner), Vector3.zero));
                }
            }
        }
        return worldBounds;
    }

    /// <summary>
    /// Tests the point in the box's local space, scale included, against half its size with a 0.01
    /// tolerance. ignoreHeight turns this into a test of the X/Z footprint only.
    /// </summary>
    private static bool InsideBox(BoxCollider box, Vector3 position, bool ignoreHeight)
    {
        Vector3 local = box.transform.InverseTransformPoint(position) - box.center;
        Vector3 half = box.size * 0.5f;
        return Mathf.Abs(local.x) <= half.x + 0.01f && Mathf.Abs(local.z) <= half.z + 0.01f &&
            (ignoreHeight || Mathf.Abs(local.y) <= half.y + 0.01f);
    }

    /// <summary>
    /// Ranks candidates by priority first, treating non-priority volumes as int.MinValue. Ties go
    /// to the smaller squared distance, then the lower id. Distance adds the squared vertical gap
    /// outside the bounds to the squared horizontal distance from the label. For example, y = 5
    /// over bounds 0..4 with a horizontal offset of (3, 4) gives 1 + 25 = 26.
    /// </summary>
    private static void Select(
        RoomDefinition room,
        Vector3 position,
        ref RoomDefinition best,
        ref float bestDistance)
    {
        float verticalGap = position.y < room.Bounds.min.y ? room.Bounds.min.y - position.y :
            position.y > room.Bounds.max.y ? position.y - room.Bounds.max.y : 0f;
        float distance = verticalGap * verticalGap + SquaredHorizontalDistance(position, room.LabelPosition);
        int priority = room.Volume.priorityVolume ? room.Volume.priority : int.MinValue;
        int bestPriority = best != null && best.Volume.priorityVolume ? best.Volume.priority : int.MinValue;
        if (best == null || priority > bestPriority || (priority == bestPriority && (distance < bestDistance ||
            Mathf.Approximately(distance, bestDistance) && room.Id < best.Id)))
        {
            best = room;
            bestDistance = distance;
        }
    }

    /// <summary>
    /// Ranks by vertical gap first, then priority, then horizontal distance, then id. bestDistance
    /// here holds only the horizontal part, so one best/bestDistance pair must not be shared with
    /// Select.
    /// </summary>
    private static void SelectShelf(
        RoomDefinition room,
        Vector3 position,
        ref RoomDefinition best,
        ref float bestDistance)
    {
        float verticalGap = VerticalGap(position.y, room.Bounds);
        float bestVerticalGap = best != null ? VerticalGap(position.y, best.Bounds) : float.PositiveInfinity;
        float distance = SquaredHorizontalDistance(position, room.LabelPosition);
        int priority = room.Volume.priorityVolume ? room.Volume.priority : int.MinValue;
        int bestPriority = best != null && best.Volume.priorityVolume ? best.Volume.priority : int.MinValue;
        if (best == null || verticalGap < bestVerticalGap || Mathf.Approximately(verticalGap, bestVerticalGap) &&
            (priority > bestPriority || priority == bestPriority && (distance < bestDistance ||
            Mathf.Approximately(distance, bestDistance) && room.Id < best.Id)))
        {
            best = room;
            bestDistance = distance;
        }
    }

    /// <summary>
    /// Zero when y lies within the bounds' vertical span; otherwise the distance to the nearer
    /// face.
    /// </summary>
    private static float VerticalGap(float y, Bounds bounds)
    {
        return y < bounds.min.y ? bounds.min.y - y : y > bounds.max.y ? y - bounds.max.y : 0f;
    }

    private static float SquaredHorizontalDistance(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return dx * dx + dz * dz;
    }
}

/// <summary>
/// Owns one root GameObject under the map overlay, one label per room, and a cloned material. Clear
/// and Dispose destroy both objects.
/// </summary>
internal sealed class RoomMapOverlay : IDisposable
{
    /// <summary>
    /// Local Y of each label above the overlay parent, applied after its world position is set.
    /// </summary>
    private const float LabelHeight = 0.18f;
    private readonly Dictionary<int, Label> _labels = new();
    private readonly HashSet<int> _seenRooms = new();
    private readonly List<int> _removedRooms = new();
    /// <summary>
    /// EmptyColor is used when a known total is zero, CompleteColor when RoomCounterText reports
    /// the room complete, and IncompleteColor otherwise.
    /// </summary>
    private static readonly Color IncompleteColor = new(1f, 0.87f, 0.28f, 1f);
    private static readonly Color CompleteColor = new(0.45f, 1f, 0.58f, 1f);
    private static readonly Color EmptyColor = new(0.76f, 0.82f, 0.8f, 1f);
    private Map _map;
    private GameObject _root;
    private TMP_FontAsset _font;
    private Material _material;
    private int _renderLayer;
    private int _sortingLayer;
    private int _sortingOrder;
    private bool _fontWarningLogged;

    internal void Refresh(Map map, IReadOnlyList<RoomMapCounter> counters, bool enabled, float fontSize)
    {
        // Without a map or overlay parent, everything is torn down rather than hidden.
        if (map == null || map.OverLayerParent == null)
        {
            Clear();
            return;
        }

        if (_map != map)
        {
            Clear();
            _map = map;
        }

        // Disabling only hides the root, so labels and material survive until the map is shown
        // again.
        if (!enabled || !map.Active)
        {
            if (_root != null && _root.activeSelf)
            {
                _root.SetActive(false);
            }

            return;
        }

        // CreateRoot fails only when no font can be found; it is retried on every later call.
        if (_root == null && !CreateRoot(map))
        {
            return;
        }

        if (!_root.activeSelf)
        {
            _root.SetActive(true);
        }

        // Labels lie flat (90° pitch) and turn with the player's yaw so they read upright on the
        // map.
        Transform player = DirtFinderMapPlayer.Instance != null
            ? DirtFinderMapPlayer.Instance.transform
            : map.playerTransformSource;
        float yaw = player != null ? player.eulerAngles.y : 0f;
        Quaternion rotation = Quaternion.Euler(90f, yaw, 0f);
        float clampedFontSize = Mathf.Clamp(fontSize, 0.5f, 8f);
        _seenRooms.Clear();

        for (int i = 0; i < counters.Count; i++)
        {
            RoomMapCounter counter = counters[i];
            // Duplicate room ids in counters are ignored after the first.
            if (!_seenRooms.Add(counter.RoomId))
            {
                continue;
            }

            // Also rebuilds a label whose TextMeshPro was destroyed elsewhere, which Unity reports
            // as null.
            if (!_labels.TryGetValue(counter.RoomId, out Label label) || label.Text == null)
            {
                label = CreateLabel(counter.RoomId);
                _labels[counter.RoomId] = label;
            }

            TextMeshPro text = label.Text;
            // Labels on other layers are hidden but still count as seen, so they are kept rather
            // than destroyed.
            bool activeLayer = counter.Layer == map.PlayerLayer;
            if (text.gameObject.activeSelf != activeLayer)
            {
                text.gameObject.SetActive(activeLayer);
            }

            if (!activeLayer)
            {
                continue;
            }

            Transform transform = text.transform;
            // Maps the world position into map space using map.Scale and the overlay parent's
            // position, then pins the local height.
            transform.position = counter.WorldPosition * map.Scale + map.OverLayerParent.position;
            Vector3 localPosition = transform.localPosition;
            localPosition.y = LabelHeight;
            transform.localPosition = localPosition;
            transform.rotation = rotation;

            if (label.FontSize != clampedFontSize)
            {
                text.fontSize = clampedFontSize;
                label.FontSize = clampedFontSize;
            }

            // Text and color are rebuilt only when a shown value changes; the -1 initial values in
            // Label force the first write.
            if (label.Discovered != counter.Discovered || label.Total != counter.Total || label.TotalKnown != counter.TotalKnown)
            {
                text.text = RoomCounterText.Format(counter.Discovered, counter.Total, counter.TotalKnown);
                text.color = counter.TotalKnown && counter.Total == 0 ? EmptyColor :
                    RoomCounterText.IsComplete(counter.Discovered, counter.Total, counter.TotalKnown) ? CompleteColor : IncompleteColor;
                label.Discovered = counter.Discovered;
                label.Total = counter.Total;
                label.TotalKnown = counter.TotalKnown;
            }
        }

        // Labels for rooms missing from this pass are destroyed. Their ids are collected first
        // because the dictionary cannot change while it is being enumerated.
        _removedRooms.Clear();
        foreach (KeyValuePair<int, Label> pair in _labels)
        {
            if (!_seenRooms.Contains(pair.Key))
            {
                if (pair.Value.Text != null)
                {
                    Object.Destroy(pair.Value.Text.gameObject);
                }

                _removedRooms.Add(pair.Key);
            }
        }

        foreach (int roomId in _removedRooms)
        {
            _labels.Remove(roomId);
        }
    }

    /// <summary>
    /// Chooses a font from the map template, then the TMP default, then any loaded font asset. The
    /// "no font" warning is logged at most once.
    /// </summary>
    private bool CreateRoot(Map map)
    {
        if (_material != null)
        {
            Object.Destroy(_material);
        }

        _material = null;
        _labels.Clear();
        TextMeshPro template = FindTemplate(map);
        _font = template != null ? template.font : TMP_Settings.defaultFontAsset;
        if (_font == null)
        {
            foreach (TMP_FontAsset candidate in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (candidate != null)
                {
                    _font = candidate;
                    break;
                }
            }
        }

        if (_font == null)
        {
            if (!_fontWarningLogged)
            {
                Debug.LogWarning("ValuableTracker: no loaded font is available for room map counters.");
                _fontWarningLogged = true;
            }

            return false;
        }

        // Clones the template's or the font's material and sets face, outline and outline width
        // only where the shader has those properties.
        Material sourceMaterial = template != null && template.fontSharedMaterial != null
            ? template.fontSharedMaterial
            : _font.material;
        if (sourceMaterial != null)
        {
            _material = new Material(sourceMaterial) { name = "ValuableTracker Room Counter Material" };
            if (_material.HasProperty("_FaceColor"))
            {
                _material.SetColor("_FaceColor", Color.white);
            }

            if (_material.HasProperty("_OutlineColor"))
            {
                _material.SetColor("_OutlineColor", Color.black);
            }

            if (_material.HasProperty("_OutlineWidth"))
            {
                _material.SetFloat("_OutlineWidth", 0.16f);
            }
        }

        // Layer and sorting come from the map valuable sprite when present, otherwise from the
        // template. An order of +20 draws the labels above that source.
        Renderer sourceRenderer = template != null ? template.GetComponent<Renderer>() : null;
        MapValuable valuable = map.ValuableObject != null ? map.ValuableObject.GetComponent<MapValuable>() : null;
        if (valuable != null && valuable.spriteRenderer != null)
        {
            sourceRenderer = valuable.spriteRenderer;
        }

        _renderLayer = sourceRenderer != null ? sourceRenderer.gameObject.layer : map.OverLayerParent.gameObject.layer;
        _sortingLayer = sourceRenderer != null ? sourceRenderer.sortingLayerID : 0;
        _sortingOrder = sourceRenderer != null ? sourceRenderer.sortingOrder + 20 : 20;
        _root = new GameObject("ValuableTracker Room Counters") { layer = _renderLayer };
        _root.transform.SetParent(map.OverLayerParent, false);
        return true;
    }

    /// <summary>
    /// Searches inactive children too, and accepts a candidate only if it has a font: the shop
    /// screen text first, then DirtFinderMapComplete.TextTop.
    /// </summary>
    private static TextMeshPro FindTemplate(Map map)
    {
        MapShopScreen shop = map.GetComponentInChildren<MapShopScreen>(true);
        if (shop != null && shop.text != null && shop.text.font != null)
        {
            return shop.text;
        }

        DirtFinderMapComplete gameMode = map.GetComponentInChildren<DirtFinderMapComplete>(true);
        return gameMode != null && gameMode.TextTop != null && gameMode.TextTop.font != null ? gameMode.TextTop : null;
    }

    /// <summary>
    /// Created inactive so that Refresh alone decides visibility by layer. Rich text and wrapping
    /// are off, with a fixed 5 × 1 rect.
    /// </summary>
    private Label CreateLabel(int roomId)
    {
        GameObject go = new("Room " + roomId.ToString(CultureInfo.InvariantCulture) + " Valuable Counter") { layer = _renderLayer };
        go.SetActive(false);
        TextMeshPro text = go.AddComponent<TextMeshPro>();
        text.transform.SetParent(_root.transform, false);
        text.transform.localScale = Vector3.one;
        text.font = _font;
        if (_material != null)
        {
            text.fontSharedMaterial = _material;
        }

        text.alignment = TextAlignmentOptions.Center;
        text.enableAutoSizing = false;
        text.textWrappingMode = TextWrappingModes.NoWrap;
        text.overflowMode = TextOverflowModes.Overflow;
        text.richText = false;
        text.raycastTarget = false;
        text.rectTransform.sizeDelta = new Vector2(5f, 1f);

        // The MeshRenderer is the one TextMeshPro adds; shadows are turned off so the overlay is
        // lit flat.
        MeshRenderer renderer = go.GetComponent<MeshRenderer>();
        renderer.sortingLayerID = _sortingLayer;
        renderer.sortingOrder = _sortingOrder;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        return new Label(text);
    }

    /// <summary>
    /// Destroying the root also removes every label, since labels are its children.
    /// _fontWarningLogged survives, so the warning stays one-time per overlay.
    /// </summary>
    internal void Clear()
    {
        if (_root != null)
        {
            Object.Destroy(_root);
        }

        if (_material != null)
        {
            Object.Destroy(_material);
        }

        _root = null;
        _material = null;
        _font = null;
        _map = null;
        _labels.Clear();
        _seenRooms.Clear();
        _removedRooms.Clear();
    }

    public void Dispose() => Clear();

    /// <summary>
    /// Caches the last values written to the text, so unchanged counters cost no TextMeshPro
    /// rebuild.
    /// </summary>
    private sealed class Label
    {
        internal Label(TextMeshPro text) => Text = text;
        internal TextMeshPro Text { get; }
        internal int Discovered { get; set; } = -1;
        internal int Total { get; set; } = -1;
        internal bool TotalKnown { get; set; }
        internal float FontSize { get; set; } = -1f;
    }
}
