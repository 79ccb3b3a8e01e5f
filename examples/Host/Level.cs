using System;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvreVan.REPO.ValuableTracker.Host;

/// <summary>
/// The game's part: a level built in code under one root, as the game would load it. Disposing it
/// destroys all that it made, since the stand-in scene is one per process.
/// </summary>
internal sealed class Level : IDisposable
{
    private readonly GameObject _root = new("Level");
    private readonly TMP_FontAsset _font;

    internal Level(bool withFont = true)
    {
        Map = Add<Map>("Map", Vector3.zero, null);
        Map.Active = true;
        Map.Scale = 0.1f;
        Map.OverLayerParent = new GameObject("Map Overlay").transform;
        Map.OverLayerParent.SetParent(Map.transform, false);
        // The map's shop screen text is the template whose font the room counters take.
        if (withFont)
        {
            _font = new TMP_FontAsset { name = "Map Font" };
            TextMeshPro template = Add<TextMeshPro>("Shop Text", Vector3.zero, Map.transform);
            template.font = _font;
            template.gameObject.AddComponent<MapShopScreen>().text = template;
        }

        Module = Add<Module>("Module", Vector3.zero, null);
        Cart = Add<PhysGrabCart>("Cart", Vector3.zero, null);
        Add<RoundDirector>("Round Director", Vector3.zero, null);
        Add<LevelGenerator>("Level Generator", Vector3.zero, null).Generated = true;
    }

    internal Map Map { get; }
    internal Module Module { get; }
    internal PhysGrabCart Cart { get; }

    /// <summary>
    /// A room volume whose box collider is the unit cube, scaled to the room's size and turned by its
    /// yaw in degrees.
    /// </summary>
    internal RoomVolume Room(Vector3 center, Vector3 size, float yaw = 0f)
    {
        RoomVolume volume = Add<RoomVolume>("Room", center, Module.transform);
        volume.Module = Module;
        volume.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        volume.transform.localScale = size;
        volume.gameObject.AddComponent<BoxCollider>();
        return volume;
    }

    /// <summary>A valuable of the level's module, or of none, that a cart can hold.</summary>
    internal ValuableObject Valuable(Vector3 position, bool discovered = false, bool inModule = true)
    {
        ValuableObject valuable = Add<ValuableObject>("Valuable", position, inModule ? Module.transform : null);
        valuable.discovered = discovered;
        valuable.gameObject.AddComponent<PhysGrabObject>();
        return valuable;
    }

    internal TextMeshPro[] Labels => Map.OverLayerParent.GetComponentsInChildren<TextMeshPro>(true);

    public void Dispose()
    {
        Object.Destroy(_root);
        Object.Destroy(_font);
    }

    private T Add<T>(string name, Vector3 position, Transform parent) where T : Component
    {
        GameObject go = new(name);
        go.transform.SetParent(parent ?? _root.transform, false);
        go.transform.position = position;
        return go.AddComponent<T>();
    }
}
