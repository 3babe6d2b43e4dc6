/*
 * Each test points Paths.ConfigPath at a new temporary folder, can seed a saved [Recipe] section
 * there, captures the console and then starts the plugin through Host.Start, with or without the
 * floor prefab. It then checks the ramps registered in PieceManager, the config file written back
 * to disk, or the captured log. PieceManager and PrefabManager are static singletons, so pieces
 * registered by one test are still there in the next.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using WoodenRamp.Example;
using Xunit;

namespace WoodenRamp.Tests;

// One class, so the tests run one at a time: the managers and the console are shared.
public class PluginTests
{
    private static string ConfigFile => Path.Combine(Paths.ConfigPath, "com.velralin.woodenramp.cfg");

    private static string Start(string savedConfig, bool withFloor = true)
    {
        // A new folder on each call, so the plugin's ConfigFile, opened while Host.Start runs,
        // reads only what this test wrote, and Bind rewrites a file that no other test touches.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        if (savedConfig != null) File.WriteAllText(ConfigFile, "[Recipe]\n" + savedConfig);
        StringWriter log = new StringWriter();
        // Redirected before Host.Start, so everything Logger prints during start-up ends up in the
        // returned log.
        Console.SetOut(log);
        Host.Start(withFloor ? new[] { Host.BuildWoodFloor() } : new UnityEngine.GameObject[0]);
        return log.ToString();
    }

    /// <summary>
    /// With no saved file the default of 4 is expected; 7 is kept; 0 is raised to 1 and 99 lowered
    /// to 50 by AcceptableValueRange.Clamp before the value is used and written.
    /// </summary>
    [Theory]
    [InlineData(null, 4)]
    [InlineData("WoodCost = 7", 7)]
    [InlineData("WoodCost = 0", 1)]
    [InlineData("WoodCost = 99", 50)]
    public void ConfigCostIsReadKeptInRangeAndWrittenBack(string savedConfig, int cost)
    {
        Start(savedConfig);
        Assert.Equal(cost, Host.Ramps()[0].PieceConfig.Requirements[0].Amount);
        string written = File.ReadAllText(ConfigFile);
        Assert.Contains("[Recipe]", written);
        Assert.Contains("WoodCost = " + cost + "\n", written);
        // The short ramp's entry is expected at 2 even though the seeded file held only WoodCost.
        Assert.Contains("WoodCostShort = 2\n", written);
    }

    [Fact]
    public void BothRampsAreRegisteredOnceWithRecipeAndIcon()
    {
        Start(null);
        CustomPiece[] ramps = Host.Ramps();
        // A second prefab load fires OnVanillaPrefabsAvailable again, and the same piece objects
        // must still come back, so reloading must not register fresh ramps.
        PrefabManager.Instance.VanillaPrefabsLoaded(Host.BuildWoodFloor());
        Assert.Equal(ramps, Host.Ramps());
        foreach (PieceConfig config in ramps.Select(ramp => ramp.PieceConfig))
        {
            Assert.Equal(("Hammer", "Building", "Workbench"), (config.PieceTable, config.Category, config.CraftingStation));
            Assert.Equal(("Wood", true), (config.Requirements[0].Item, config.Requirements[0].Recover));
            Assert.Equal((64, 64), (config.Icon.texture.width, config.Icon.texture.height));
        }
    }

    [Theory]
    [InlineData(0, "-2.00", "2.00")]
    [InlineData(1, "-1.00", "1.00")]
    public void RampIsReshapedWithSnapPointsAtBothEdges(int ramp, string low, string high)
    {
        Start(null);
        UnityEngine.GameObject prefab = Host.Ramps()[ramp].PiecePrefab;
        // The long ramp (index 0) is expected to run from z = -2 to 2 and the short one from -1 to
        // 1, rising from y = 0 to 1, with snap points at x = -1, 0 and 1 along each edge.
        Assert.Equal($"(-1.00, 0.00, {low}) (0.00, 0.00, {low}) (1.00, 0.00, {low}) "
            + $"(-1.00, 1.00, {high}) (0.00, 1.00, {high}) (1.00, 1.00, {high})", Host.SnapPoints(prefab));
        Assert.Equal($"(0.00, 0.00, {low}) to (0.00, 1.00, {high})", Host.DeckTop(prefab));
    }

    [Fact]
    public void WithoutTheFloorNeitherRampIsAdded()
    {
        // Taken before Start because pieces from earlier tests persist; a failed clone must leave
        // them exactly as they were.
        CustomPiece[] before = Host.Ramps();
        string log = Start(null, withFloor: false);
        Assert.Equal(before, Host.Ramps());
        Assert.Contains("[Error] Could not clone 'wood_floor'; Wooden ramp (long) not added.", log);
        Assert.Contains("[Error] Could not clone 'wood_floor'; Wooden ramp (short) not added.", log);
    }
}
