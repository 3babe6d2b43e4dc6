// The start: does the host's part, as BepInEx and the game would, then prints each ramp registered.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace WoodenRamp.Example;

public static class Host
{
    private static readonly string[] RampNames = { "piece_woodenramp", "piece_woodenramp_short" };

    // Null where a ramp is not registered.
    public static CustomPiece[] Ramps() => RampNames.Select(PieceManager.Instance.GetPiece).ToArray();

    // The game's floor: a 2 x 2 m slab with its top at y = 0 and a snap point at each corner.
    public static GameObject BuildWoodFloor()
    {
        GameObject floor = new GameObject("wood_floor");
        GameObject slab = new GameObject("slab");
        slab.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0f, -0.1f, 0f), new Vector3(2f, 0.2f, 2f)) };
        slab.transform.SetParent(floor.transform, false);
        for (int corner = 0; corner < 4; corner++)
        {
            GameObject snapPoint = new GameObject("_snappoint") { tag = "snappoint" };
            snapPoint.transform.SetParent(floor.transform, false);
            snapPoint.transform.localPosition = new Vector3(corner % 2 * 2 - 1, 0f, corner / 2 * 2 - 1);
        }
        return floor;
    }

    // Each [BepInPlugin] class is added to a GameObject, as BepInEx does; then the game hands in its prefabs.
    public static void Start(params GameObject[] vanillaPrefabs)
    {
        foreach (Type type in Assembly.Load("WoodenRamp").GetTypes().Where(type => type.IsDefined(typeof(BepInPlugin))))
        {
            new GameObject(type.Name).AddComponent(type);
        }
        PrefabManager.Instance.VanillaPrefabsLoaded(vanillaPrefabs);
    }

    private static Vector3 InRoot(GameObject piece, Transform part, Vector3 point) =>
        (piece.transform.worldToLocalMatrix * part.localToWorldMatrix).MultiplyPoint3x4(point);

    public static string SnapPoints(GameObject piece) => string.Join(" ", piece.transform.GetComponentsInChildren<Transform>(true)
        .Where(point => point.CompareTag("snappoint")).Select(point => InRoot(piece, point, new Vector3(0f, 0f, 0f))));

    // The low and high ends of the deck's top, along its middle.
    public static string DeckTop(GameObject piece)
    {
        MeshFilter deck = piece.transform.GetComponentsInChildren<MeshFilter>(true).Single();
        Bounds bounds = deck.sharedMesh.bounds;
        return InRoot(piece, deck.transform, new Vector3(0f, bounds.max.y, bounds.min.z)) + " to "
            + InRoot(piece, deck.transform, new Vector3(0f, bounds.max.y, bounds.max.z));
    }

    public static void Main()
    {
        Start(BuildWoodFloor());
        foreach (CustomPiece piece in Ramps().Where(piece => piece != null))
        {
            PieceConfig config = piece.PieceConfig;
            Console.WriteLine($"{piece.PiecePrefab.name}: {config.Name}; {config.Requirements[0].Amount} {config.Requirements[0].Item}; icon "
                + $"{config.Icon.texture.width}x{config.Icon.texture.height}\n  snap points: {SnapPoints(piece.PiecePrefab)}\n  deck top: {DeckTop(piece.PiecePrefab)}");
        }
    }
}
