// Stand-in for the Jotunn modding library. The game's server, which would enforce network
// compatibility and admin-only settings, is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "jotunn";
    }

    public static class Logger
    {
        /// <summary>
        /// This stub writes straight to the console with a bare level prefix; Jotunn's Logger
        /// passes messages to a BepInEx log source.
        /// </summary>
        public static void LogInfo(object data) => Console.WriteLine("[Info] " + data);
        public static void LogWarning(object data) => Console.WriteLine("[Warning] " + data);
        public static void LogError(object data) => Console.WriteLine("[Error] " + data);
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }

    public enum VersionStrictness { Minor }

    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness)
        {
        }
    }
}

namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly;
    }

    public static class PieceTables
    {
        public const string Hammer = "Hammer";
    }

    public static class PieceCategories
    {
        public const string Building = "Building";
    }

    public static class CraftingStations
    {
        public const string Workbench = "Workbench";
    }

    public class PieceConfig
    {
        public string Name;
        public string Description;
        public Sprite Icon;
        public string PieceTable;
        public string Category;
        public string CraftingStation;
        public RequirementConfig[] Requirements;
    }

    // Upgrading pieces is not rebuilt, so the amount per level is not kept.
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            Recover = recover;
        }

        public string Item { get; }
        public int Amount { get; }
        public bool Recover { get; }
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public CustomPiece(string name, string baseName, PieceConfig pieceConfig)
        {
            PieceConfig = pieceConfig;
            GameObject vanilla = PrefabManager.Instance.GetPrefab(baseName);
            if (vanilla == null)
            {
                Logger.LogError("No vanilla prefab '" + baseName + "' to clone for '" + name + "'.");
                return;
            }
            PiecePrefab = UnityEngine.Object.Instantiate(vanilla);
            PiecePrefab.name = name;
        }

        public GameObject PiecePrefab { get; }
        public PieceConfig PieceConfig { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private Dictionary<string, GameObject> _vanillaPrefabs = new Dictionary<string, GameObject>();

        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        public GameObject GetPrefab(string name) => _vanillaPrefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;

        // The game hands in the prefabs it has loaded, each time it loads them; then mods are told.
        public void VanillaPrefabsLoaded(params GameObject[] prefabs)
        {
            _vanillaPrefabs = prefabs.ToDictionary(prefab => prefab.name);
            OnVanillaPrefabsAvailable?.Invoke();
        }
    }

    public class PieceManager
    {
        // By prefab name: a piece added again under a name replaces the one before it.
        private readonly Dictionary<string, CustomPiece> _pieces = new Dictionary<string, CustomPiece>();

        public static PieceManager Instance { get; } = new PieceManager();

        /// <summary>
        /// Here a piece with a name already used replaces the earlier one, and a piece without a
        /// prefab throws; Jotunn's AddPiece returns a bool and, with a warning, refuses an invalid
        /// piece or a name already added.
        /// </summary>
        public void AddPiece(CustomPiece customPiece) => _pieces[customPiece.PiecePrefab.name] = customPiece;

        public CustomPiece GetPiece(string pieceName) => _pieces.TryGetValue(pieceName, out CustomPiece piece) ? piece : null;
    }
}
