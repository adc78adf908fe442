/*
 * Boots or builds a game through GameHost and drives the island cursor the way a player would. It
 * moves the pointer with "world x z" commands, sends key and mouse presses, and advances frames so
 * that input and UI updates run before each assertion. The helpers copy what the buildings and
 * roads toolbars do: they tell the manager which archetype was chosen and hand its prefab and
 * footprint to the selection controller, and a build click only works after that. The tile
 * assertions pair world points with tile indices at two world units per tile, rounded down, so 13
 * 13 is tile (6,6) and 17 21 is tile (8,10).
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.UI;
using PC.Host;
using PC.Laws;
using PC.UI;
using PC.Logistics;
using PC.TerrainGrid;
using UnityEngine;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// Group B: the cursor over the island selects structures, places buildings and roads and
    /// takes roads down.
    /// </summary>
    public class SelectionTests
    {
        /// <summary>
        /// Looked up again on every access rather than cached, so a test that reloads the scene
        /// still reaches the controller that is live at that moment.
        /// </summary>
        private static PCTerrainGridSelectionController Selection => Object.FindObjectOfType<PCTerrainGridSelectionController>();

        /// <summary>
        /// Tiles come from the grid controller singleton, so this only works after the host has
        /// booted or started a game.
        /// </summary>
        private static PCTerrainGridTile Tile(int x, int y) => PCTerrainGridController.Instance.GetTile(x, y);

        /// <summary>
        /// What the buildings toolbar does when a building is chosen.
        /// </summary>
        private static void ChooseBuilding(GameHost host, string name)
        {
            // The asset is found by name and cast, so a misspelled name or an asset that is not a
            // PCBuilding fails here rather than at the click.
            var building = (PCBuilding)host.Assets.Find(name);
            host.Context.Container.Resolve<PCBuildingManager>().ChooseBuildingToBuild(building);
            // The manager is told first and the selection controller second, the same order the
            // toolbar uses, so the footprint and colour the cursor shows belong to the building
            // the manager will place.
            Selection.SetObjectToBuild(building.GetPrefab(), building.GetWidth(), building.GetLength(), building.GetPrimitiveColor(), true);
        }

        /// <summary>
        /// What the roads toolbar does when a road is chosen.
        /// </summary>
        private static void ChooseRoad(GameHost host, string name)
        {
            var road = (PCLogisticRoad)host.Assets.Find(name);
            host.Context.Container.Resolve<PCLogisticManager>().ChooseRoadToBuild(road);
            // A road's prefab and colour are read from its Asset, while a building exposes them
            // through getters; the rest of the call matches ChooseBuilding.
            Selection.SetObjectToBuild(road.Asset.Prefab, road.GetWidth(), road.GetLength(), road.Asset.PrimitiveColor, true);
        }

        /// <summary>
        /// Chooses the path road, presses at one end and then at the other, with two frames after
        /// each press so the controller handles the first click before the second. For example, "7
        /// 15" to "13 15" covers tiles (3,7) to (6,7).
        /// </summary>
        private static void DragRoad(GameHost host, string from, string to)
        {
            ChooseRoad(host, "Road_Path");
            host.Execute("world " + from);
            host.Execute("key Mouse0");
            host.RunFrames(2);
            host.Execute("world " + to);
            host.Execute("key Mouse0");
            host.RunFrames(2);
        }

        [Fact]
        public void HoveredBuildingShowsItsTooltipAndClickedItsDetailsPanelUntilCancel()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("world 21 17");
            host.RunFrames(20);
            // After 20 frames over the scrap pile the tooltip is still empty; only after 40 frames
            // does it carry the title, so there is a hover delay somewhere between the two.
            Assert.DoesNotContain("Scrap Pile", host.Dump("PCTerrainGridSelectionController/StructureTooltip"));
            host.RunFrames(20);
            Assert.Contains("Title | text \"Scrap Pile\"", host.Dump("PCTerrainGridSelectionController/StructureTooltip"));
            host.Execute("key Mouse0");
            host.RunFrames(2);
            // The first click opens the details panel for the hovered structure.
            Assert.Contains("StructureDetailsView4K | text \"Scrap Pile\"", host.Dump("UIRoot"));
            host.Execute("key Mouse0");
            host.RunFrames(2);
            // A second click on the same structure makes the camera follow the selected transform.
            Assert.Equal(Selection.SelectedTransform, PC.WorldView.RTS_Camera.Instance.targetFollow);
            host.Execute("key UICancel");
            host.RunFrames(30);
            // UICancel clears the selection and hides the panel again; the 30 frames give the
            // panel time to close.
            Assert.Null(Selection.SelectedTransform);
            Assert.Contains("StructureDetailsView4K | not shown", host.Dump("UIRoot"));
        }

        [Fact]
        public void ChosenBuildingTakesItsCostOnceTheStockHoldsItRightClickCancelsAndDeleteDemountsIt()
        {
            var host = GameHost.Build(TextWriter.Null);
            // Wood must be set before StartNewGame so the new game starts with 12 in stock.
            host.Execute("set ResourceAsset_Wood.Data.StartingAmount 12");
            host.GameManager.StartNewGame();
            var wood = ((PCResourceManager)host.Assets.Find("ResourceManager")).GetResource("Wood");
            ChooseBuilding(host, "Building_Shack");
            host.Execute("world 13 13");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            // Right after the click the tile holds a construction command, not the finished
            // building.
            Assert.IsType<PCConstructionProductionCycleCommand>(Tile(6, 6).Content.GetStructure().GetStructureContent());
            host.RunFrames(30);
            // 30 frames later the stock has dropped from 12 to 4, so the shack took 8 wood.
            Assert.Equal(4, wood.Amount);
            host.Execute("world 21 17");
            // World 21 17 is over the scrap pile, so the footprint still attached to the cursor
            // cannot be placed there.
            Assert.False(Selection.GetObjectToBuildList[0].CanBuild);
            int canceled = 0;
            // The counter is hooked up before the right click so it counts exactly the cancel that
            // this click raises.
            Selection.BuildingCanceled += () => canceled++;
            host.Execute("key Mouse1");
            host.RunFrames(2);
            Assert.Equal(1, canceled);
            Assert.False(Selection.IsDuringBuilding());
            host.Execute("world 17 21");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            // World 17 21 is tile (8,10), where the shack stands; selecting it and pressing
            // DeleteSelected takes it down, and the stock ends at 7, which is 3 more than the 4
            // left after building.
            host.Execute("key DeleteSelected");
            host.RunFrames(30);
            Assert.False(Tile(8, 10).Content.IsStructure);
            Assert.Equal(7, wood.Amount);
        }

        [Fact]
        public void RoadDraggedOverFourFreeTilesBuildsFourRoadTiles()
        {
            var host = GameHost.Boot(TextWriter.Null);
            DragRoad(host, "7 15", "13 15");
            // Tiles (3,7) to (6,7) are the drag from world 7 15 to 13 15, so four tiles hold
            // roads.
            for (int x = 3; x <= 6; x++)
            {
                Assert.IsType<PCLogisticRoad>(Tile(x, 7).Content.GetStructure().GetBuildableArchetype());
            }
            // The tile just past the end stays empty, which shows the drag did not overshoot.
            Assert.False(Tile(7, 7).Content.IsStructure);
        }

        [Fact]
        public void RoadDeconstructionModeFreesTheClickedRoadTile()
        {
            var host = GameHost.Boot(TextWriter.Null);
            DragRoad(host, "7 15", "13 15");
            // The right click leaves road building mode before the deconstruction toggle is
            // clicked.
            host.Execute("key Mouse1");
            host.RunFrames(2);
            host.Execute("click UIRoot/BottomToolbarController/BuildingsToolbarView/RoadDeconstructionToggle");
            // World 9 15 is tile (4,7), the second tile of the road; the first click selects it
            // and the second takes it down.
            host.Execute("world 9 15");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            host.Execute("key Mouse0");
            host.RunFrames(2);
            Assert.False(Tile(4, 7).Content.IsStructure);
            // The neighbouring road tile (3,7) is still there, so only the clicked tile was freed.
            Assert.True(Tile(3, 7).Content.IsStructure);
        }

        [Fact]
        public void RangesGoIntoTheGridMaterialFromHalfTilesAndAChosenWarehouseShowsItsRange()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var exceptions = new List<string>();
            // Each log line adds an entry, but only exception lines add their text; every other
            // line adds null, so the final check looks for non-null entries only.
            Application.LogCallback onLog = (text, stack, type) => exceptions.Add(type == LogType.Exception ? text : null);
            Application.logMessageReceived += onLog;
            var grid = (PCTerrainGridManager)host.Assets.Find("TerrainGridManager");
            Object.FindObjectOfType<PCTerrainGridVisualisation>().AddVisualRange(4, 6, 3, 10);
            host.RunFrames(1);
            // The radius given as 3 is stored as 3.5; centre and colour index pass through
            // unchanged.
            Assert.Contains(new Vector4(4, 6, 3.5f, 10), grid.GridMaterialRanges.Take(grid.GridMaterialRangesCount));
            DragRoad(host, "7 15", "13 15");
            host.Execute("key Mouse1");
            host.RunFrames(2);
            ChooseBuilding(host, "Building_Storage");
            host.Execute("world 13 13");
            // With the storage chosen and the cursor at 13 13, its service range enters the
            // material centred at (14,14), radius 9.5, using the ready-to-set colour index.
            Assert.Contains(new Vector4(14, 14, 9.5f, grid.BuildingServiceReadyToSet.ColorIndex), grid.GridMaterialRanges.Take(grid.GridMaterialRangesCount));
            ChooseBuilding(host, "Building_Shack");
            // Switching from the storage to the shack while the cursor hovers must not throw; any
            // exception logged here fails the test below.
            host.Execute("world 13 13");
            // The handler is removed before the check so later tests do not add to this list.
            Application.logMessageReceived -= onLog;
            Assert.DoesNotContain(exceptions, e => e != null);
        }

        [Fact]
        public void TwoQuestConditionsOnOneTileShowTwo()
        {
            var host = GameHost.Build(TextWriter.Null);
            // The event is pinned to tile (8,9) and set to fire at tick 2 before the game starts,
            // so its quest condition sits on the same tile as another one.
            foreach (var line in new[] { "set Event_Newcomers.Data.TileX 8", "set Event_Newcomers.Data.TileY 9", "set Event_Newcomers.Data.TriggerTick 2", "set Event_Newcomers.Data.TimeoutTicks 5" })
            {
                host.Execute(line);
            }
            host.GameManager.StartNewGame();
            var controller = Object.FindObjectOfType<PCUIQuestConditionBillboardController>();
            // The private billboard dictionary and its per-tile data are read by reflection
            // because the controller does not expose them; renaming either field breaks this test.
            var tiles = (IDictionary)typeof(PCUIQuestConditionBillboardController).GetField("TileBillboardsList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            var billboard = typeof(PCUITileBillboards).GetField("QuestConditionsBillboardsData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tiles[Tile(8, 9)]);
            // The label shows "2", one for each of the two conditions on the tile.
            Assert.Equal("2", ((PC.WorldView.PCBillboardData)billboard).LabelString);
            // After 300 frames, which runs past the event timeout, the tile still has an entry.
            host.RunFrames(300);
            Assert.True(tiles.Contains(Tile(8, 9)));
        }

        [Fact]
        public void ThirdBlueprintPastTheStockRaisesTheWarning()
        {
            var host = GameHost.Build(TextWriter.Null);
            host.Execute("set ResourceAsset_Wood.Data.StartingAmount 33");
            // Wood is 33 and a watch post costs 10, set before the game starts so both values
            // apply to the new game.
            host.Execute("set BuildingAsset_WatchPost.Data.ConstructionMaterials { \"Wood\": 10 }");
            host.GameManager.StartNewGame();
            host.RunFrames(30);
            ChooseBuilding(host, "Building_WatchPost");
            foreach (var z in new[] { 11, 15 })
            {
                host.Execute($"world 15 {z}");
                host.Execute("key Mouse0");
                host.RunFrames(2);
                // Neither of the first two blueprints, at z 11 and 15, raises the warning.
                Assert.DoesNotContain("Too many blueprints", host.Dump("UIRoot/PCUIBlueprintSpamWarningController"));
            }
            host.Execute("world 15 19");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            // The third blueprint, at z 19, raises the warning.
            Assert.Contains("Title | text \"Too many blueprints\"", host.Dump("UIRoot/PCUIBlueprintSpamWarningController"));
            host.Execute("key Mouse1");
            // Cancelling build mode with the right click hides the warning again.
            host.RunFrames(2);
            Assert.DoesNotContain("Too many blueprints", host.Dump("UIRoot/PCUIBlueprintSpamWarningController"));
        }

        [Fact]
        public void DivideAcrossTheFirstDistrictMakesTwoAndJoinMakesOneAgain()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var clusters = host.Context.Container.Resolve<PCClusterManager>().GetState().Clusters;
            // The district law is established directly, with an empty tribe list, so the divide
            // mode becomes available without playing up to it.
            host.Context.Container.Resolve<PCLawManager>().TryGetLawById("Law_DistrictAdministration", out var law);
            law.TryToEstablish(new System.Collections.Generic.List<PC.Citizens.PCCitizenTribe>(), true, true);
            host.Execute("key ToggleDistricts");
            host.Execute("key ToggleClusterDivideMode");
            host.RunFrames(2);
            // Two clicks at the top and bottom of column 16 draw the wall; 60 frames after each
            // let the divider process the point.
            foreach (var point in new[] { "16 4", "16 28" })
            {
                host.Execute("world " + point);
                host.Execute("key Mouse0");
                host.RunFrames(60);
            }
            host.Execute("key UISubmit");
            // UISubmit applies the wall, and the 96-tile district splits into two of 48 tiles
            // each.
            Assert.Equal(new[] { 48, 48 }, clusters.Select(c => c.Tiles.Count));
            host.Execute("world 16 15");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            host.Execute("key DeleteSelected");
            // Selecting the wall at 16 15 and deleting it joins the halves back into one district
            // of 96 tiles.
            Assert.Equal(96, Assert.Single(clusters).Tiles.Count);
        }

        /// <summary>
        /// A storage built at once whose keepers' slots are opened, as the workforce panel does.
        /// </summary>
        private static void BuildStorageWithKeepers(GameHost host)
        {
            // Instant construction lets the storage at tile (8,9) stand complete as soon as it is
            // placed.
            host.Context.Container.Resolve<PCBuildingManager>().GetState().InstantConstruction = true;
            ChooseBuilding(host, "Building_Storage");
            host.Execute("world 16 18");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            // The right click leaves build mode so later clicks select instead of placing.
            host.Execute("key Mouse1");
            host.RunFrames(2);
            foreach (var slots in Tile(8, 9).Content.GetStructure().BuildingInstance.GetWorkforces().SelectMany(w => w.WorkforceSkillsSlots))
            {
                // Every skill slot of every workforce is opened up to its maximum, which is what
                // lets the storage's keepers take on gathering.
                slots.OpenSlots(slots.MaxSlotsCount);
            }
        }

        [Fact]
        public void ScavengeClickOverADepositMakesAGroupOfTheLargestRangeHoldingIt()
        {
            var host = GameHost.Boot(TextWriter.Null);
            BuildStorageWithKeepers(host);
            // World 21 17 is tile (10,8), a deposit; MassGathering followed by a click there
            // starts a group.
            host.Execute("world 21 17");
            host.Execute("key MassGathering");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            var group = (PC.Buildings.PCDepositGroup)Assert.Single(host.Context.Container.Resolve<PC.Buildings.PCDepositGroupManager>().Groups);
            // The group uses range 5 and holds the clicked deposit.
            Assert.Equal(5, group.SelectedArea.CircleRange);
            Assert.Contains(Tile(10, 8).Content.GetResource(), group.DepositInstances);
            host.Execute("key UICancel");
            host.RunFrames(2);
            host.Execute("world 19 23");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            // The second group comes from the details panel of the deposit at tile (9,11) instead
            // of from the mass gathering key.
            host.Execute("click UIRoot/StructureDetailsView4K/CreateGatheringAreaButton");
            var groups = host.Context.Container.Resolve<PC.Buildings.PCDepositGroupManager>().Groups;
            Assert.Equal(2, groups.Count);
            Assert.Contains(Tile(9, 11).Content.GetResource(), ((PC.Buildings.PCDepositGroup)groups[1]).DepositInstances);
            host.Execute("key PauseMenu");
            host.Execute("click UIRoot/PasueMenuController/Buttons/QuickSave");
            // Quick save then quick load; the scavenge view must still start and cancel
            // afterwards, which is checked on the reloaded controller.
            host.Execute("frames 2");
            host.Execute("click UIRoot/PasueMenuController/Buttons/QuickLoad");
            var deposits = Object.FindObjectOfType<PCDepositGroupSelectionController>();
            deposits.StartScavenge();
            host.Execute("key UICancel");
            Assert.False(deposits.IsActiveView);
        }

        [Fact]
        public void FlagIsPlacedWhereThePlayerClicks()
        {
            var host = GameHost.Boot(TextWriter.Null);
            BuildStorageWithKeepers(host);
            host.Execute("world 9 9");
            host.Execute("key MassGathering");
            // With keepers in place, MassGathering over a free tile at 9 9 switches to flag mode
            // rather than starting a deposit group.
            Assert.True(Selection.ExplorationFlagMode);
            host.Execute("key Mouse0");
            host.RunFrames(2);
            // The flag goes to tile (4,4), the tile under world 9 9.
            Assert.Equal(new Vector2Int(4, 4), Object.FindObjectOfType<PCExplorationPointsSelectionController>().SelectedExplorationPoint.TilePosIndex);
        }

        [Fact]
        public void FlagWithNoFreeLogisticActionRaisesTheCantStartEvent()
        {
            var host = GameHost.Boot(TextWriter.Null);
            // With no logistic actions allowed, placing a flag cannot start.
            host.Context.Container.Resolve<PCLogisticManager>().GetState().MaxLogisticActions = 0;
            int failed = 0;
            // The event is resolved by its id from the container and counted, so exactly one
            // failure per click is checked.
            host.Context.Container.ResolveId<VM.VMEventVoid>("CoreEventScavengingStartFailed").Event += () => failed++;
            Selection.ExplorationFlagMode = true;
            host.Execute("world 13 13");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            Assert.Equal(1, failed);
            // The failure is also shown to the player through the screen info label.
            Assert.StartsWith("No more scavenging", GameHost.Find("UIRoot/PCUIScreenInfo/InfoLabel").GetComponent<TMPro.TMP_Text>().text);
        }
    }
}
