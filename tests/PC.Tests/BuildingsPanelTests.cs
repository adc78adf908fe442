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

        private const string Toolbar = "UIRoot/BottomToolbarController/BuildingsToolbarView";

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
    
        [Fact]
        public void ToolbarOpensOnACategoryWhoseBuildingStartsPlacementRoadsStartARoadAndWithoutStorageItIsLocked()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var buildings = host.Context.Container.Resolve<PCBuildingManager>();
            host.Execute($"click {Toolbar}/BuildingCategoryToggle");
            Assert.Contains("ElementPrefab(Clone) | toggle on | text \"Storage\"", host.Dump(Toolbar + "/CategoriesListViewModel"));
            host.Execute($"click {Toolbar}/CategoriesListViewModel/ElementPrefab(Clone)[2]");
            Assert.Equal(new[] { "Gatherers Hut", "Workshop", "Mine", "Scavenger Camp" },
                GameHost.Find(Toolbar + "/ToolbarViewModel").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));
            host.Execute($"click {Toolbar}/ToolbarViewModel/ElementPrefab(Clone)[2]");
            Assert.Equal("Building_Mine", buildings.ChosenBuildingToBuild.name);
            Assert.True(Selection.IsDuringBuilding());
            host.Execute("key Mouse1");
            host.Execute($"click {Toolbar}/BuildingCategoryToggle");
            host.Execute("click UIRoot/BottomToolbarController/GameFunctionsToolbar/RoadBuildingToggle/MyToggle");
            host.Execute($"click {Toolbar}/ToolbarViewModel/ElementPrefab(Clone)");
            Assert.Equal("Road_Path", host.Context.Container.Resolve<PC.Logistics.PCLogisticManager>().ChosenLogisticRoadToBuild.name);
            host.Execute("key Mouse1");
            host.Execute("click UIRoot/BottomToolbarController/GameFunctionsToolbar/RoadBuildingToggle/MyToggle");
            Object.FindObjectOfType<PCWorldObjectController>().DemountObject(PCTerrainGridController.Instance.GetTile(4, 10).Content.GetStructure(), true);
            host.RunFrames(2);
            host.Execute($"click {Toolbar}/BuildingCategoryToggle");
            Assert.Contains("BuildingCategoryToggle | toggle off | not interactable", host.Dump(Toolbar));
            Assert.Contains("CategoriesListViewModel | canvas off", host.Dump(Toolbar));
        }

        [Fact]
        public void BuildingTooltipShowsItsSizeAndFlashesTheCostTheStockLacks()
        {
            var host = GameHost.Boot(TextWriter.Null);
            ((PCResourceManager)host.Assets.Find("ResourceManager")).GetResource("Wood").SetAmount(3);
            host.Execute($"click {Toolbar}/BuildingCategoryToggle");
            host.Execute($"hover {Toolbar}/ToolbarViewModel/ElementPrefab(Clone)");
            host.RunFrames(10);
            var details = host.Dump($"{Toolbar}/ToolbarViewModel/ElementPrefab(Clone)/View");
            Assert.Contains("Value | text \"2x2\"", details);
            Assert.Contains("Value | text \"10\"", details);
            var cost = GameHost.Find($"{Toolbar}/ToolbarViewModel/ElementPrefab(Clone)/View/ContentPrefab(Clone)/ResourceNeedElementPrefab(Clone)/Value").GetComponent<TMPro.TMP_Text>();
            Assert.NotEqual(Color.white, cost.color);
        }
    }
}
