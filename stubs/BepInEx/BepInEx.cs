// Stand-in for the BepInEx mod loader: the plugin attributes and the plugin's base class.
using System;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

// The name and version are only shown by the loader, which is not rebuilt.
public class BepInPlugin : Attribute
{
    public BepInPlugin(string guid, string name, string version) => GUID = guid;

    public string GUID { get; }
}

// Only this plugin is loaded here, so there is no load order to keep.
public class BepInDependency : Attribute
{
    public BepInDependency(string dependencyGuid)
    {
    }
}

public static class Paths
{
    public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        string guid = ((BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))).GUID;
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"));
    }

    public ConfigFile Config { get; }
}
