// The start: does the host's part that BepInEx and the game do, then prints each ramp registered.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace WoodenRamp.Example
{
    public static class Host
    {
        public static readonly string[] RampNames = { "piece_woodenramp", "piece_woodenramp_short" };

        // The game's vanilla floor: a 2 x 2 m slab mesh with its top at y = 0, and its own snap
        // point at each corner.
        public static GameObject BuildWoodFloor()
        {
            GameObject floor = new GameObject("wood_floor");
            GameObject slab = new GameObject("New");
            slab.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                bounds = new Bounds(new Vector3(0f, -0.1f, 0f), new Vector3(2f, 0.2f, 2f))
            };
            slab.transform.SetParent(floor.transform, false);
            foreach (Vector3 corner in new[] { new Vector3(-1f, 0f, -1f), new Vector3(1f, 0f, -1f),
                new Vector3(-1f, 0f, 1f), new Vector3(1f, 0f, 1f) })
            {
                GameObject snapPoint = new GameObject("_snappoint") { tag = "snappoint" };
                snapPoint.transform.SetParent(floor.transform, false);
                snapPoint.transform.localPosition = corner;
            }
            return floor;
        }

        // As BepInEx does, each [BepInPlugin] class of the WoodenRamp assembly is added to a
        // GameObject, which runs its Awake; then the game hands in its prefabs.
        public static void Start(params GameObject[] vanillaPrefabs)
        {
            foreach (Type type in Assembly.Load("WoodenRamp").GetTypes()
                .Where(type => type.GetCustomAttribute<BepInPlugin>() != null))
            {
                new GameObject(type.Name).AddComponent(type);
            }
            PrefabManager.Instance.VanillaPrefabsLoaded(vanillaPrefabs);
        }

        // Where a point of descendant lies in the space of root.
        public static Vector3 InRoot(Transform root, Transform descendant, Vector3 point) =>
            (root.worldToLocalMatrix * descendant.localToWorldMatrix).MultiplyPoint3x4(point);

        public static Vector3[] SnapPoints(GameObject piece) => piece.transform
            .GetComponentsInChildren<Transform>(true).Where(point => point.CompareTag("snappoint"))
            .Select(point => InRoot(piece.transform, point, new Vector3(0f, 0f, 0f))).ToArray();

        // The low and high ends of the deck's top, along its middle.
        public static Vector3[] DeckTop(GameObject piece)
        {
            MeshFilter deck = piece.transform.GetComponentsInChildren<MeshFilter>(true).Single();
            Bounds bounds = deck.sharedMesh.bounds;
            return new[] { bounds.min.z, bounds.max.z }
                .Select(z => InRoot(piece.transform, deck.transform, new Vector3(0f, bounds.max.y, z))).ToArray();
        }

        public static void Main()
        {
            Start(BuildWoodFloor());
            foreach (CustomPiece piece in RampNames.Select(PieceManager.Instance.GetPiece).Where(piece => piece != null))
            {
                PieceConfig config = piece.PieceConfig;
                Console.WriteLine(piece.PiecePrefab.name + ": " + config.Name);
                Console.WriteLine("  cost: " + config.Requirements[0].Amount + " " + config.Requirements[0].Item);
                Console.WriteLine("  icon: " + config.Icon.texture.width + "x" + config.Icon.texture.height);
                Console.WriteLine("  snap points: " + string.Join(" ", SnapPoints(piece.PiecePrefab)));
                Console.WriteLine("  deck top: " + string.Join(" to ", DeckTop(piece.PiecePrefab)));
            }
        }
    }
}
