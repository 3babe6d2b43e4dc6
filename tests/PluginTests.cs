using System;
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using WoodenRamp.Example;
using Xunit;

namespace WoodenRamp.Tests
{
    // One class, so the tests run one at a time: the managers and the console are shared.
    public class PluginTests
    {
        private static string Start(string savedConfig, params GameObject[] vanillaPrefabs)
        {
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            if (savedConfig != null) File.WriteAllText(ConfigFile(), "[Recipe]\n" + savedConfig);
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Host.Start(vanillaPrefabs);
            return log.ToString();
        }

        private static string ConfigFile() => Path.Combine(Paths.ConfigPath, "com.velralin.woodenramp.cfg");

        [Theory]
        [InlineData(null, 4)]
        [InlineData("WoodCost = 7", 7)]
        [InlineData("WoodCost = 0", 1)]
        [InlineData("WoodCost = 99", 50)]
        public void ConfigCostIsReadKeptInRangeAndWrittenBack(string savedConfig, int cost)
        {
            Start(savedConfig, Host.BuildWoodFloor());
            Assert.Equal(cost, PieceManager.Instance.GetPiece("piece_woodenramp").PieceConfig.Requirements[0].Amount);
            string written = File.ReadAllText(ConfigFile());
            Assert.Contains("[Recipe]", written);
            Assert.Contains("WoodCost = " + cost, written);
            Assert.Contains("WoodCostShort = 2", written);
        }

        [Fact]
        public void BothRampsAreRegisteredOnceWithRecipeAndIcon()
        {
            GameObject floor = Host.BuildWoodFloor();
            Start(null, floor);
            CustomPiece[] pieces = Host.RampNames.Select(PieceManager.Instance.GetPiece).ToArray();
            PrefabManager.Instance.VanillaPrefabsLoaded(floor);
            Assert.Equal(pieces, Host.RampNames.Select(PieceManager.Instance.GetPiece));
            foreach (CustomPiece piece in pieces)
            {
                Assert.Equal(("Hammer", "Building", "Workbench"),
                    (piece.PieceConfig.PieceTable, piece.PieceConfig.Category, piece.PieceConfig.CraftingStation));
                Assert.Equal(("Wood", true), (piece.PieceConfig.Requirements[0].Item, piece.PieceConfig.Requirements[0].Recover));
                Assert.Equal((64, 64), (piece.PieceConfig.Icon.texture.width, piece.PieceConfig.Icon.texture.height));
            }
        }

        [Theory]
        [InlineData("piece_woodenramp", "-2.00", "2.00")]
        [InlineData("piece_woodenramp_short", "-1.00", "1.00")]
        public void RampIsReshapedWithSnapPointsAtBothEdges(string name, string low, string high)
        {
            Start(null, Host.BuildWoodFloor());
            GameObject ramp = PieceManager.Instance.GetPiece(name).PiecePrefab;
            Assert.Equal($"(-1.00, 0.00, {low}) (0.00, 0.00, {low}) (1.00, 0.00, {low}) "
                + $"(-1.00, 1.00, {high}) (0.00, 1.00, {high}) (1.00, 1.00, {high})", string.Join(" ", Host.SnapPoints(ramp)));
            Assert.Equal($"(0.00, 0.00, {low}) (0.00, 1.00, {high})", string.Join(" ", Host.DeckTop(ramp)));
        }

        [Fact]
        public void WithoutTheFloorNeitherRampIsAdded()
        {
            CustomPiece[] before = Host.RampNames.Select(PieceManager.Instance.GetPiece).ToArray();
            string log = Start(null);
            Assert.Equal(before, Host.RampNames.Select(PieceManager.Instance.GetPiece));
            Assert.Contains("[Error] Could not clone 'wood_floor'; Wooden ramp (long) not added.", log);
            Assert.Contains("[Error] Could not clone 'wood_floor'; Wooden ramp (short) not added.", log);
        }
    }
}
