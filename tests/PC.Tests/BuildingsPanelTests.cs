using System.IO;
using System.Linq;
using PC.Host;
using PC.TerrainGrid;
using PC.UI;
using PC.WorldView;
using UnityEngine;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// Group E: the building details panel with what it shows and does about one building, and
    /// the toolbars.
    /// </summary>
    public class BuildingsPanelTests
    {
        private const string Panel = "UIRoot/StructureDetailsView4K";

        private static PCTerrainGridSelectionController Selection => Object.FindObjectOfType<PCTerrainGridSelectionController>();

        private static PCStructureContent Build(GameHost host, string building, int x, int y) =>
            Object.FindObjectOfType<PCWorldObjectController>().CreateNewStructure((PCBuilding)host.Assets.Find(building),
                PCTerrainGridController.Instance.GetTile(new Vector2Int(x, y)).CenterPosition, 0, 0, 0f, true);

        private static Transform ViewOf(PCStructureContent content) =>
            Object.FindObjectOfType<PCWorldViewConstructor>().GetViewForStructure(content.GetStructureInstance()).transform;

        /// <summary>
        /// Clicks the middle of tile (x, y) in the world.
        /// </summary>
        private static void Select(GameHost host, int x, int y)
        {
            host.Execute($"world {2 * x + 1} {2 * y + 1}");
            host.Execute("key Mouse0");
            host.RunFrames(2);
        }

        [Fact]
        public void SelectedBuildingShowsItsNameWithASoundNextGoesToTheOtherOfItsKindAndDeselectHides()
        {
            var host = GameHost.Boot(TextWriter.Null);
            Build(host, "Building_Shack", 6, 6);
            var second = Build(host, "Building_Shack", 9, 6);
            var sound = (VM.VMEventVoid)typeof(PCUISoundOnBuildingViewShow).GetField("EventSoundOnViewShow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(GameHost.Find(Panel).GetComponent<PCUISoundOnBuildingViewShow>());
            int played = 0;
            sound.Event += () => played++;
            host.RunFrames(2);
            Select(host, 6, 6);
            Assert.Contains("StructureDetailsView4K | text \"Shack\"", host.Dump(Panel));
            Assert.Equal(1, played);
            host.Execute("key NextBuilding");
            host.RunFrames(2);
            Assert.Equal(ViewOf(second), Selection.SelectedTransform);
            host.Execute("key UICancel");
            host.RunFrames(30);
            Assert.Contains("StructureDetailsView4K | not shown", host.Dump(Panel));
        }

        [Fact]
        public void CancelOnABuildingUnderConstructionDemountsItAndReturnsItsCost()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var wood = ((PCResourceManager)host.Assets.Find("ResourceManager")).GetResource("Wood");
            int stock = wood.Amount;
            Select(host, 8, 10);
            Assert.Contains("Text | text \"Cancel construction\"", host.Dump(Panel + "/ConstructionView"));
            host.Execute($"click {Panel}/ConstructionView/CancelButton/MyButton");
            host.RunFrames(2);
            Assert.False(PCTerrainGridController.Instance.GetTile(8, 10).Content.IsStructure);
            Assert.Equal(stock + 8, wood.Amount);
            Assert.Contains("StructureDetailsView4K | not shown", host.Dump(Panel));
        }
    }
}
