using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace WoodenRamp
{
    /// <summary>
    /// NetworkCompatibility makes every client and the server need this mod, with a matching minor
    /// version.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class WoodenRampPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.velralin.woodenramp";
        public const string PluginName = "WoodenRamp";
        public const string PluginVersion = "0.2.0";

        private const float Width = 2f;
        private const float Rise = 1f;

        // The ramp is built on a clone of the vanilla wooden floor.
        private const string BasePrefab = "wood_floor";
        private const float BaseLength = 2f; // vanilla floor's depth along z

        private ConfigEntry<int> _woodCost;
        private ConfigEntry<int> _woodCostShort;

        private void Awake()
        {
            // Cost values are read only once, when AddRamps runs. Changing them later does not
            // update pieces that are already registered.
            _woodCost = Config.Bind("Recipe", "WoodCost", 4,
                new ConfigDescription(
                    "Wood required to build one long (2x4) ramp.",
                    new AcceptableValueRange<int>(1, 50),
                    new ConfigurationManagerAttributes { IsAdminOnly = true }));

            _woodCostShort = Config.Bind("Recipe", "WoodCostShort", 2,
                new ConfigDescription(
                    "Wood required to build one short (2x2) ramp.",
                    new AcceptableValueRange<int>(1, 50),
                    new ConfigurationManagerAttributes { IsAdminOnly = true }));

            PrefabManager.OnVanillaPrefabsAvailable += AddRamps;
        }

        private void AddRamps()
        {
            // Unsubscribe first so the ramps are registered only once, even if the event fires
            // again later.
            PrefabManager.OnVanillaPrefabsAvailable -= AddRamps;

            // Both 2 m wide and 1 m tall. The long one is shallower so a cart can roll up it;
            // the short one is steeper for when you want something compact.
            AddRamp(prefabName: "piece_woodenramp", name: "Wooden ramp (long)",
                description: "A gentle 14 degree wooden ramp, 2 m wide and 4 m long, rising 1 m. Made for hauling carts up hills.",
                iconFile: "ramp_icon.png", run: 4f, woodCost: _woodCost.Value);

            AddRamp(prefabName: "piece_woodenramp_short", name: "Wooden ramp (short)",
                description: "A steeper 27 degree wooden ramp, 2 m wide and 2 m long, rising 1 m. For tight spots.",
                iconFile: "ramp_icon_short.png", run: 2f, woodCost: _woodCostShort.Value);
        }

        private static void AddRamp(string prefabName, string name, string description,
            string iconFile, float run, int woodCost)
        {
            PieceConfig pieceConfig = new PieceConfig
            {
                Name = name,
                Description = description,
                Icon = LoadEmbeddedSprite(iconFile),
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Building,
                CraftingStation = CraftingStations.Workbench,
                Requirements = new[]
                {
                    // recover: true so deconstructing one gives the wood back.
                    new RequirementConfig("Wood", woodCost, 0, recover: true)
                }
            };

            CustomPiece piece = new CustomPiece(prefabName, BasePrefab, pieceConfig);
            // If the clone fails, this ramp is skipped and the other ramp is still attempted.
            if (piece.PiecePrefab == null)
            {
                Jotunn.Logger.LogError("Could not clone '" + BasePrefab + "'; " + name + " not added.");
                return;
            }

            // See ReshapeIntoRamp for how the clone is tilted, scaled to this ramp's length.
            ReshapeIntoRamp(piece.PiecePrefab, run);

            // The piece is registered only after it has been reshaped, so it is added already in
            // its ramp form.
            PieceManager.Instance.AddPiece(piece);
            Jotunn.Logger.LogInfo(name + " added.");
        }

        // Loads an icon .png embedded in the compiled DLL. The PNG is decoded through Unity's
        // ImageConversion module, located by reflection so there is no compile-time reference to it.
        private static Sprite LoadEmbeddedSprite(string fileName)
        {
            Assembly assembly = typeof(WoodenRampPlugin).Assembly;
            string resource = null;
            foreach (string candidate in assembly.GetManifestResourceNames())
            {
                // Manifest names carry a namespace or folder prefix, so only the ending is
                // matched. The first name that matches is used.
                if (candidate.EndsWith(fileName)) { resource = candidate; break; }
            }
            if (resource == null)
            {
                Jotunn.Logger.LogWarning("Icon '" + fileName + "' not found in the DLL; using the default icon.");
                // A null Icon leaves the piece with the default icon.
                return null;
            }

            byte[] png;
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                png = memory.ToArray();
            }

            // This is a 2x2 placeholder texture. LoadImage replaces its size and contents with
            // those of the decoded PNG.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            Type conversion = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
            MethodInfo loadImage = conversion == null ? null
                : conversion.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
            if (loadImage == null)
            {
                Jotunn.Logger.LogWarning("Couldn't find Unity's image loader; using the default icon.");
                return null;
            }
            loadImage.Invoke(null, new object[] { texture, png });
            // The sprite covers the whole decoded texture, with its pivot at the centre.
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        // Reshapes the cloned floor from a flat slab into a ramp of the given run, rising Rise over it.
        private static void ReshapeIntoRamp(GameObject prefab, float run)
        {
            Transform root = prefab.transform;

            // ── Snap points ── Drop the clone's own snap points; the ramp's are added at the end.
            List<Transform> children = new List<Transform>();
            // Snapshot the children first, because destroying objects while enumerating the
            // Transform itself would change the set being walked.
            foreach (Transform child in root) children.Add(child);
            foreach (Transform child in children)
            {
                // DestroyImmediate removes the objects at once, so the second pass over root below
                // no longer sees the old snap points.
                if (child.CompareTag("snappoint")) UnityEngine.Object.DestroyImmediate(child.gameObject);
            }

            // Computed from the clone's actual mesh, in root-local space.
            float floorTop = FindTopY(root);

            // ── Pivot ── A child of the root. The floor's children move under it, so its one
            // rotation and scale tilt and stretch the whole slab.
            Transform pivot = new GameObject("RampPivot").transform;
            pivot.SetParent(root, false);
            pivot.localPosition = new Vector3(0f, floorTop, 0f); // the deck's surface, at the root's own origin

            // Re-parent the existing children under the pivot. worldPositionStays: true keeps each child's
            // transform exactly where it is, so the mesh doesn't shift.
            children.Clear(); // resusing because idc
            // Take a second snapshot, because SetParent removes each child from root while it is
            // being enumerated.
            foreach (Transform child in root)
            {
                if (child != pivot) children.Add(child);
            }

            // Each child keeps its current position, so the slab sits under the pivot without
            // moving until the pivot is changed.
            foreach (Transform child in children) child.SetParent(pivot, true);

            // ── Transform ──
            // Run along z:
            //   length scale = sqrt(run² + Rise²) / BaseLength   (stretches to the slope's length)
            //   X pitch = atan2(Rise, run), in degrees
            pivot.localScale = new Vector3(1f, 1f, Mathf.Sqrt(run * run + Rise * Rise) / BaseLength);
            // A negative X angle lifts the +z end, which matches the top-edge snap points at z =
            // +run/2. Run 4 gives about 14.0°, and run 2 gives about 26.6°.
            pivot.localRotation = Quaternion.Euler(-Mathf.Atan2(Rise, run) * Mathf.Rad2Deg, 0f, 0f);

            // Centred halfway up the rise.
            pivot.localPosition = new Vector3(0f, Rise / 2f, 0f);

            // Three snap points along the lower edge and three along the top edge, at x = -1, 0 and +1.
            float halfWidth = Width / 2f;   // 1 m, corners at x = ±1
            float halfRun = run / 2f;   // out to the lower edge, z = -run/2
            // The lower-edge points sit at y = 0 and the top-edge points sit at y = Rise, so
            // pieces can snap at both ends of the ramp.
            AddSnapPoint(root, new Vector3(-halfWidth, 0f, -halfRun));
            AddSnapPoint(root, new Vector3(0f, 0f, -halfRun));
            AddSnapPoint(root, new Vector3(halfWidth, 0f, -halfRun));
            AddSnapPoint(root, new Vector3(-halfWidth, Rise, halfRun)); // the top edge
            AddSnapPoint(root, new Vector3(0f, Rise, halfRun));
            AddSnapPoint(root, new Vector3(halfWidth, Rise, halfRun));
        }

        // Highest root-local Y of any mesh under root, sampling all eight corners of each local bounds box.
        private static float FindTopY(Transform root)
        {
            float top = float.MinValue;
            Matrix4x4 toRoot = root.worldToLocalMatrix;
            foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>(true))
            {
                // Mesh filters with no mesh assigned add nothing to the height.
                if (filter.sharedMesh == null) continue;
                Bounds b = filter.sharedMesh.bounds;
                // This matrix maps mesh-local points into root-local space, so child offsets,
                // rotations and scales are all counted.
                Matrix4x4 local = toRoot * filter.transform.localToWorldMatrix;
                // Bits 0, 1 and 2 of i choose min or max on x, y and z, which gives the eight
                // corners.
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        (i & 1) == 0 ? b.min.x : b.max.x,
                        (i & 2) == 0 ? b.min.y : b.max.y,
                        (i & 4) == 0 ? b.min.z : b.max.z);
                    top = Mathf.Max(top, local.MultiplyPoint3x4(corner).y);
                }
            }
            // If no mesh is found, the result falls back to 0, so the pivot would start at the
            // root's origin.
            return top == float.MinValue ? 0f : top;
        }

        // Adds one inactive snap point as a child of root at the given root-local position.
        private static void AddSnapPoint(Transform root, Vector3 localPos)
        {
            // The snap points are recognised by their "snappoint" tag, the same tag that was used
            // above to remove the clone's own points.
            GameObject marker = new GameObject("_snappoint") { tag = "snappoint" };
            marker.transform.SetParent(root, false);
            marker.transform.localPosition = localPos;
            // The marker is left inactive, so it is only a position marker and shows nothing in
            // the world.
            marker.SetActive(false);
        }
    }
}
