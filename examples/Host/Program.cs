using BepInEx;
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvreVan.REPO.ValuableTracker.Host;

/// <summary>
/// The start: does BepInEx's part (each [BepInPlugin] class of the plug-in's assembly goes onto a
/// GameObject) and the game's (a small level that changes while frames run), and prints each frame's
/// room labels beside the plug-in's log lines.
/// </summary>
internal static class Program
{
    internal static void Main()
    {
        using Level level = new();
        level.Room(new Vector3(0f, 2f, 0f), new Vector3(10f, 4f, 10f));
        level.Room(new Vector3(20f, 2f, 0f), new Vector3(4f, 4f, 12f), 45f);
        ValuableObject vase = level.Valuable(new Vector3(1f, 1f, 1f), discovered: true);
        ValuableObject clock = level.Valuable(new Vector3(-2f, 1f, 3f));
        ValuableObject lamp = level.Valuable(new Vector3(2f, 1f, -3f), discovered: true);
        ValuableObject gem = level.Valuable(new Vector3(24f, 1f, 4f));
        GameObject plugins = LoadPlugins();

        Frame(plugins, level, "the level starts");
        clock.discovered = true;
        Frame(plugins, level, "the clock is discovered");
        level.Cart.itemsInCart.Add(lamp.GetComponent<PhysGrabObject>());
        Frame(plugins, level, "the lamp goes into the cart");
        RoundDirector.instance.dollarHaulList.Add(vase.gameObject);
        Frame(plugins, level, "the vase goes into the haul box");
        Object.Destroy(vase.gameObject);
        Frame(plugins, level, "the vase is sold");
        Object.Destroy(gem.gameObject);
        Frame(plugins, level, "the gem is destroyed");
        plugins.GetComponent<BaseUnityPlugin>().Config.Bind("Map", "ShowRoomCounters", true, "").Value = false;
        Frame(plugins, level, "room counters are turned off");
        Object.Destroy(plugins);
    }

    /// <summary>Loads each plug-in class of the plug-in's assembly as BepInEx does.</summary>
    internal static GameObject LoadPlugins()
    {
        GameObject manager = new("BepInEx_Manager");
        foreach (Type type in Assembly.Load("ValuableTracker").GetTypes())
        {
            if (type.GetCustomAttribute<BepInPlugin>() != null)
            {
                manager.AddComponent(type);
            }
        }

        return manager;
    }

    private static void Frame(GameObject plugins, Level level, string change)
    {
        Console.WriteLine("-- " + change);
        plugins.SendMessage("Update");
        foreach (TextMeshPro label in level.Labels)
        {
            Console.WriteLine($"{label.gameObject.name}: {label.text} ({(label.gameObject.activeInHierarchy ? "shown" : "hidden")})");
        }
    }
}
