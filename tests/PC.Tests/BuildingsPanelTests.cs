/*
 * Tests for the building details panel and the toolbars that drive one booted game through console
 * commands to `GameHost.Execute`. The commands are world clicks, keys, hovers and UI clicks by
 * scene path, with `RunFrames` advancing time between them. Each test then checks either
 * `GameHost.Dump` text of a UI path or the game objects themselves. Every test boots its own host,
 * so no state carries between tests. Tests that must change an asset before play use
 * `GameHost.Build`, edit the asset, then call `StartNewGame`; the others use `GameHost.Boot`.
 */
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
        /// <summary>
        /// Scene path of the details panel; the tests append child view names to it to dump or
        /// click one part.
        /// </summary>
        private const string Panel = "UIRoot/StructureDetailsView4K";

        private const string Toolbar = "UIRoot/BottomToolbarController/BuildingsToolbarView";

        /// <summary>
        /// Looked up on each use, so it finds the controller of whichever host the current test
        /// booted.
        /// </summary>
        private static PCTerrainGridSelectionController Selection => Object.FindObjectOfType<PCTerrainGridSelectionController>();

        /// <summary>
        /// Places a building asset by name on the centre of tile (x, y) with zero rotation values;
        /// with built set to false the structure starts as a construction instead of a finished
        /// building.
        /// </summary>
        private static PCStructureContent Build(GameHost host, string building, int x, int y, bool built = true) =>
            Object.FindObjectOfType<PCWorldObjectController>().CreateNewStructure((PCBuilding)host.Assets.Find(building),
                PCTerrainGridController.Instance.GetTile(new Vector2Int(x, y)).CenterPosition, 0, 0, 0f, built);

        /// <summary>
        /// The world view's transform for the structure, which is what the selection controller
        /// reports as selected.
        /// </summary>
        private static Transform ViewOf(PCStructureContent content) =>
            Object.FindObjectOfType<PCWorldViewConstructor>().GetViewForStructure(content.GetStructureInstance()).transform;

        /// <summary>
        /// Clicks the middle of tile (x, y) in the world.
        /// </summary>
        private static void Select(GameHost host, int x, int y)
        {
            // Tiles are two world units wide, so tile x spans 2x to 2x+2 and its middle is 2x+1;
            // tile (6, 6) becomes "world 13 13".
            host.Execute($"world {2 * x + 1} {2 * y + 1}");
            host.Execute("key Mouse0");
            // Two frames let the click be read and the panel react before a test asserts.
            host.RunFrames(2);
        }

        [Fact]
        public void SelectedBuildingShowsItsNameWithASoundNextGoesToTheOtherOfItsKindAndDeselectHides()
        {
            var host = GameHost.Boot(TextWriter.Null);
            Build(host, "Building_Shack", 6, 6);
            var second = Build(host, "Building_Shack", 9, 6);
            // Reaches the panel's non-public sound event field by reflection so the test can count
            // how often it fires.
            var sound = (VM.VMEventVoid)typeof(PCUISoundOnBuildingViewShow).GetField("EventSoundOnViewShow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(GameHost.Find(Panel).GetComponent<PCUISoundOnBuildingViewShow>());
            int played = 0;
            sound.Event += () => played++;
            // Lets the two new buildings settle before the first click, so the selection finds
            // them.
            host.RunFrames(2);
            Select(host, 6, 6);
            Assert.Contains("StructureDetailsView4K | text \"Shack\"", host.Dump(Panel));
            // Exactly one play: showing the panel for one selection fires the sound once.
            Assert.Equal(1, played);
            host.Execute("key NextBuilding");
            host.RunFrames(2);
            // NextBuilding jumps from the shack at (6, 6) to the one at (9, 6), the only other
            // shack.
            Assert.Equal(ViewOf(second), Selection.SelectedTransform);
            host.Execute("key UICancel");
            // Thirty frames give the panel time to close before its dump is expected to read "not
            // shown".
            host.RunFrames(30);
            Assert.Contains("StructureDetailsView4K | not shown", host.Dump(Panel));
        }

        [Fact]
        public void CancelOnAConstructionDemountsItReturningItsCostAndOnADemolitionKeepsTheBuilding()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var wood = ((PCResourceManager)host.Assets.Find("ResourceManager")).GetResource("Wood");
            host.RunFrames(10);
            // The stock is taken after ten frames so that early game activity does not move the
            // amount during the cancel check.
            int stock = wood.Amount;
            Select(host, 8, 10);
            // The new game already has a construction at (8, 10), so its panel offers "Cancel
            // construction".
            Assert.Contains("Text | text \"Cancel construction\"", host.Dump(Panel + "/ConstructionView"));
            host.Execute($"click {Panel}/ConstructionView/CancelButton/MyButton");
            host.RunFrames(2);
            Assert.False(PCTerrainGridController.Instance.GetTile(8, 10).Content.IsStructure);
            // Cancelling must refund exactly eight wood: a stock of 20 before the click must read
            // 28 after.
            Assert.Equal(stock + 8, wood.Amount);
            Assert.Contains("StructureDetailsView4K | not shown", host.Dump(Panel));
            Select(host, 6, 8);
            // Starting a demolition of the building at (6, 8) turns the construction view into
            // "Cancel deconstruction".
            host.Execute($"click {Panel}/DeconstructViewModel/DemountButton/MyButton");
            Assert.Contains("Text | text \"Cancel deconstruction\"", host.Dump(Panel + "/ConstructionView"));
            host.Execute($"click {Panel}/ConstructionView/CancelButton/MyButton");
            // After the cancel, the tile's content must still be a finished building instance
            // rather than a demolition command.
            Assert.IsType<PCBuildingInstance>(PCTerrainGridController.Instance.GetTile(6, 8).Content.GetStructure().GetStructureContent());
        }
    
        [Fact]
        public void ToolbarOpensOnACategoryWhoseBuildingStartsPlacementRoadsStartARoadAndWithoutStorageItIsLocked()
        {
            var host = GameHost.Build(TextWriter.Null);
            // Before the game starts, the house gets a locking perk, so it can only appear once
            // that tech node is unlocked below.
            host.Execute("set BuildingAsset_House.Data.LockingPerk \"Rubbish_Node\"");
            host.GameManager.StartNewGame();
            var buildings = host.Context.Container.Resolve<PCBuildingManager>();
            host.Execute("click UIRoot/BottomToolbarController/GameFunctionsToolbar/TechTreeViewToggle/MyToggle");
            // Unlocks that node through the tech tree, which is opened here and closed again two
            // lines down.
            host.Execute("click UIRoot/PCUITechTreeManager/ToggleGroup/Rubbish_Node/AvailableToUnlock");
            host.RunFrames(10);
            host.Execute("click UIRoot/BottomToolbarController/GameFunctionsToolbar/TechTreeViewToggle/MyToggle");
            host.Execute($"click {Toolbar}/BuildingCategoryToggle");
            // The toolbar opens on its first category, Storage, already toggled on.
            Assert.Contains("ElementPrefab(Clone) | toggle on | text \"Storage\"", host.Dump(Toolbar + "/CategoriesListViewModel"));
            // The house, a perk-locked upgrade of the shack, stays inside the shack's item.
            host.Execute($"click {Toolbar}/CategoriesListViewModel/ElementPrefab(Clone)[1]");
            Assert.Equal(new[] { "Shack", "Radio Station", "Watch Post" },
                GameHost.Find(Toolbar + "/ToolbarViewModel").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));
            host.Execute($"click {Toolbar}/CategoriesListViewModel/ElementPrefab(Clone)[2]");
            Assert.Equal(new[] { "Gatherers Hut", "Workshop", "Mine", "Scavenger Camp", "Sawmill" },
                GameHost.Find(Toolbar + "/ToolbarViewModel").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));
            // [2] picks the third item of the list just asserted, the Mine, and starts placement
            // mode for it.
            host.Execute($"click {Toolbar}/ToolbarViewModel/ElementPrefab(Clone)[2]");
            Assert.Equal("Building_Mine", buildings.ChosenBuildingToBuild.name);
            Assert.True(Selection.IsDuringBuilding());
            // The right mouse button leaves placement before the road toolbar is tried.
            host.Execute("key Mouse1");
            host.Execute($"click {Toolbar}/BuildingCategoryToggle");
            host.Execute("click UIRoot/BottomToolbarController/GameFunctionsToolbar/RoadBuildingToggle/MyToggle");
            // The road toolbar's first item becomes the chosen road.
            host.Execute($"click {Toolbar}/ToolbarViewModel/ElementPrefab(Clone)");
            Assert.Equal("Road_Path", host.Context.Container.Resolve<PC.Logistics.PCLogisticManager>().ChosenLogisticRoadToBuild.name);
            host.Execute("key Mouse1");
            host.Execute("click UIRoot/BottomToolbarController/GameFunctionsToolbar/RoadBuildingToggle/MyToggle");
            // Removes the structure at tile (4, 10) at once; after that the test expects the
            // building category toggle to be off and not interactable, and its list's canvas to be
            // off.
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
            host.Execute($"click {Toolbar}/CategoriesListViewModel/ElementPrefab(Clone)[2]");
            // [4] is the fifth item of that category, the Sawmill, per the list that the toolbar
            // test asserts.
            host.Execute($"hover {Toolbar}/ToolbarViewModel/ElementPrefab(Clone)[4]");
            host.RunFrames(10);
            var details = host.Dump($"{Toolbar}/ToolbarViewModel/ElementPrefab(Clone)[4]/View");
            // The tooltip gives the footprint as width x depth, here 2x3.
            Assert.Contains("Value | text \"2x3\"", details);
            Assert.Contains("Value | text \"8\"", details);
            // The sawmill's production chain: two wood for one scrap.
            Assert.Contains("Value | text \"2.0\"", details);
            var cost = GameHost.Find($"{Toolbar}/ToolbarViewModel/ElementPrefab(Clone)[4]/View/ContentPrefab(Clone)/ResourceNeedElementPrefab(Clone)/Value").GetComponent<TMPro.TMP_Text>();
            // A cost the stock cannot pay is drawn in a colour other than white; 8 wood against a
            // stock of 3 triggers it.
            Assert.NotEqual(Color.white, cost.color);
        }
    
        [Fact]
        public void AConstructionPlacedFromTheToolbarStandsOnceItsBuilderSlotIsOpened()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute($"click {Toolbar}/BuildingCategoryToggle");
            // The second category's first item is the Shack, per the list asserted in the toolbar
            // test.
            host.Execute($"click {Toolbar}/CategoriesListViewModel/ElementPrefab(Clone)[1]");
            host.Execute($"click {Toolbar}/ToolbarViewModel/ElementPrefab(Clone)");
            // The first click on (6, 6) places the construction; after Mouse1 ends placement, the
            // second click selects it.
            Select(host, 6, 6);
            host.Execute("key Mouse1");
            Select(host, 6, 6);
            // Opening the first worker slot gives the construction a builder; 600 frames are
            // allowed for it to finish.
            host.Execute($"click {Panel}/WorkforceViewModel/SkillRow(Clone)/Root/SlotButton(Clone)/MyButton");
            host.RunFrames(600);
            Assert.IsType<PCBuildingInstance>(PCTerrainGridController.Instance.GetTile(6, 6).Content.GetStructure().GetStructureContent());
        }

        [Fact]
        public void TwoNextLevelsGiveTwoUpgradeButtonsAndAClickStartsTheUpgrade()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var wood = ((PCResourceManager)host.Assets.Find("ResourceManager")).GetResource("Wood");
            host.RunFrames(10);
            int stock = wood.Amount;
            var shack = Build(host, "Building_Shack", 6, 6);
            host.RunFrames(2);
            Select(host, 6, 6);
            var buttons = GameHost.Find(Panel + "/UpgradeViewModel/ButtonsRoot").GetComponentsInChildren<PCUIBuildingUpgradeButton>();
            // A shack offers two upgrades, one button per next level, in the order House then
            // Hostel.
            Assert.Equal(new[] { "House", "Hostel" }, buttons.Select(b => b.GetComponentInChildren<TMPro.TMP_Text>().text));
            // The unindexed ButtonPrefab(Clone) is the first button, the House.
            host.Execute($"click {Panel}/UpgradeViewModel/ButtonsRoot/ButtonPrefab(Clone)/MyButton");
            var upgrade = Assert.IsType<PCConstructionProductionCycleCommand>(shack.GetStructureInstance().GetStructureContent());
            Assert.Equal("Building_House", ((Object)upgrade.GetBuildableArchetype()).name);
            host.RunFrames(10);
            // The upgrade takes six wood from the stock counted before the shack was placed.
            Assert.Equal(stock - 6, wood.Amount);
            Assert.Contains("Text | text \"Cancel upgrade\"", host.Dump(Panel + "/ConstructionView"));
        }

        [Fact]
        public void HomeShowsItsOccupiedBedsShelterItsResidentsAndAWatchPostItsVisitorsAndWatchmen()
        {
            var host = GameHost.Boot(TextWriter.Null);
            Build(host, "Building_House", 6, 6);
            Select(host, 6, 6);
            host.RunFrames(10);
            // The new game's five homeless citizens move in.
            Assert.Contains("ValueText | text \"5/5\"", host.Dump(Panel + "/ShackView"));
            Assert.Contains("ShelterView | not shown", host.Dump(Panel));
            host.Execute("key UICancel");
            host.RunFrames(30);
            Build(host, "Building_Hostel", 9, 6);
            Select(host, 9, 6);
            Assert.Contains("ShackView | not shown", host.Dump(Panel));
            // The Hostel shows the shelter view instead of the home view, with a capacity of four.
            Assert.Equal("4", GameHost.Find(Panel + "/ShelterView/MaxCitizensCount").GetComponent<TMPro.TMP_Text>().text);
            var post = (PCBuildingInstance)Build(host, "Building_WatchPost", 7, 4);
            // Two open worker slots on the watch post give it two watchmen.
            post.GetPrimaryWorkforce().WorkforceSkillsSlots.Last().OpenSlots(2);
            host.Execute("key UICancel");
            host.RunFrames(30);
            // The post's corner: its users stand in the middle.
            host.Execute("world 14.2 8.2");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            // One visible slider per watchman, so two.
            Assert.Equal(2, GameHost.Find(Panel + "/PolicePointViewModel").GetComponentsInChildren<PCUIBasicSlider>().Count(b => b.gameObject.activeSelf));
            // The watchmen take their share off the district's crime.
            Assert.Contains("PoliceLabelRect | at 0,-66 ", host.Dump(Panel + "/CrimeViewModel"));
            // No visitors yet outside the leisure phase: 0 of 5 usage slots are taken.
            Assert.Contains("Value | text \"0 / 5\"", host.Dump(Panel + "/UsageSlotsView"));
            var schedule = host.Context.Container.Resolve<PC.Citizens.PCCitizenManager>().ScheduleManager;
            // Advances ten frames at a time until the schedule names the leisure phase, then ten
            // more frames for the visitors to arrive.
            while (schedule.Phase != "Phase_Leisure")
            {
                host.RunFrames(10);
            }
            host.RunFrames(10);
            // In the free phase the district's three citizens who are not watchmen come by.
            Assert.Contains("Value | text \"3 / 5\"", host.Dump(Panel + "/UsageSlotsView"));
        }
    
        [Fact]
        public void FiveSlotsWithTwoOpenShowThreeLockedAndAClickOnOneOpensItForAThirdWorker()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var sawmill = (PCBuildingInstance)Build(host, "Building_Sawmill", 6, 5);
            var slots = sawmill.GetPrimaryWorkforce().WorkforceSkillsSlots.Last();
            // Of the sawmill's five slots, only two are opened, leaving three locked.
            slots.OpenSlots(2);
            host.RunFrames(2);
            Select(host, 6, 5);
            // Only "(Clone)" buttons count, so just the spawned slot buttons are included and not
            // the template.
            var buttons = GameHost.Find(Panel + "/WorkforceViewModel").GetComponentsInChildren<PCUICitizenButton>().Where(b => b.name.EndsWith("(Clone)")).ToList();
            Assert.Equal(5, buttons.Count);
            Assert.Equal(3, buttons.Count(b => b.IsLocked()));
            // [4] is the fifth button, a locked one; clicking it opens the slot and assigns a
            // third citizen, and the locked count drops from 3 to 2.
            host.Execute($"click {Panel}/WorkforceViewModel/SkillRow(Clone)/Root/SlotButton(Clone)[4]/MyButton");
            Assert.Equal(3, slots.AssignedCitizens.Count);
            Assert.Equal(2, buttons.Count(b => b.IsLocked()));
        }

        [Fact]
        public void ProductionCycleShowsThreeWorkersOfFourAsSeventyFivePercentItsTooltipTheirPointsAndADepositItsPile()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var workshop = (PCBuildingInstance)Build(host, "Building_Workshop", 6, 5);
            var workforce = workshop.GetPrimaryWorkforce();
            workforce.WorkforceSkillsSlots.Last().OpenSlots(4);
            Select(host, 6, 5);
            // Waits up to 600 frames for three of the four opened slots to be working; three of
            // four shows as 75%.
            for (int i = 0; i < 600 && workforce.GetWorkingWorkforceCount() < 3; i++)
            {
                host.RunFrames(1);
            }
            host.RunFrames(2);
            // Hovering the productivity tooltip makes its per-worker points part of the dump.
            host.Execute($"hover {Panel}/ProductionCycleView/BuildingProductivityTooltip");
            var cycle = host.Dump(Panel + "/ProductionCycleView");
            Assert.Contains("Header | text \"Workshop\"", cycle);
            Assert.Contains("Productivity | text \"75%\"", cycle);
            Assert.Contains("ProductionLabel\n", cycle);
            Assert.Contains("Value | text \"3 points\"", cycle);
            host.Execute("key UICancel");
            host.RunFrames(30);
            Select(host, 10, 8);
            // Tile (10, 8) holds a deposit whose pile view shows 60.
            Assert.Contains("Value | text \"60\"", host.Dump(Panel + "/ResourcePileView"));
        }
    
        [Fact]
        public void BuildingListsItsHeapsTheThirdPriorityToggleSetsPriorityTwoAndAConstructionSiteListsItsSupplies()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var sawmill = (PCBuildingInstance)Build(host, "Building_Sawmill", 7, 4);
            sawmill.GetPrimaryWorkforce().WorkforceSkillsSlots.Last().OpenSlots(1);
            host.RunFrames(2);
            Select(host, 7, 4);
            // Heaps are listed in the order wood, then scrap, judged by the icon sprites' names.
            Assert.Equal(new[] { "ResourceAsset_Wood.Icon", "ResourceAsset_Scrap.Icon" }, Labels("HeapView").Select(l => l.GetIcon.sprite.name));
            // The third toggle of the priority group, named High, sets the logistic priority to 2.
            host.Execute($"click {Panel}/PriorityView/ToggleGroup/PCUIBasicToggle High/MyToggle");
            Assert.Equal(2, sawmill.LogisticPriority.GetPriority());
            host.Execute("key UICancel");
            host.RunFrames(30);
            Select(host, 8, 10);
            // The construction site at (8, 10) has two supply labels, read as amounts whose
            // required totals are 8 and 5.
            var supplies = Labels("SupplyView").Select(l => l.GetValue.text).ToList();
            Assert.Equal(2, supplies.Count);
            Assert.EndsWith("/8", supplies[0]);
            Assert.EndsWith("/5", supplies[1]);
        }

        /// <summary>
        /// Only active labels count, so hidden pooled labels do not change the counts.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<PCUIResourceRequestStateLabel> Labels(string view) =>
            GameHost.Find(Panel + "/" + view).GetComponentsInChildren<PCUIResourceRequestStateLabel>().Where(l => l.gameObject.activeSelf);
    
        [Fact]
        public void RadioStationWithAWorkerBroadcastsAndLetsTheJoiningGroupIn()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var citizens = host.Context.Container.Resolve<PC.Citizens.PCCitizenManager>();
            int population = citizens.GetAllCitizens().Count();
            // The new game's structure at (6, 8) is read here as the radio station, with one
            // immigration module.
            var radio = PCTerrainGridController.Instance.GetTile(6, 8).Content.GetStructure().BuildingInstance;
            var immigration = radio.GetModules<PCBuildingFunctionModuleImmigrationHandler>().Single();
            Select(host, 6, 8);
            // Opening the station's first worker slot gives it its worker.
            host.Execute($"click {Panel}/WorkforceViewModel/SkillRow(Clone)/Root/SlotButton(Clone)/MyButton");
            // Runs up to 1500 frames while the module is still searching; the panel then shows the
            // broadcast and the Let In button.
            for (int i = 0; i < 1500 && immigration.CurrentStatus == PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.Searching; i++)
            {
                host.RunFrames(1);
            }
            host.RunFrames(2);
            var station = host.Dump(Panel + "/ImmigrationViewModel");
            Assert.Contains("Header | text \"Broadcasting\"", station);
            Assert.Contains("Text | text \"Let In\"", station);
            host.Execute($"click {Panel}/ImmigrationViewModel/AcceptButton/MyButton");
            // Accepting moves the status to CreationEnding at once, with no frames run in between.
            Assert.Equal(PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.CreationEnding, immigration.CurrentStatus);
            // Runs up to another 1500 frames until the population changes; the joining group adds
            // exactly two citizens.
            for (int i = 0; i < 1500 && citizens.GetAllCitizens().Count() == population; i++)
            {
                host.RunFrames(1);
            }
            Assert.Equal(population + 2, citizens.GetAllCitizens().Count());
        }
    
        [Fact]
        public void StorageTasksListTheConstructionsInTheStoragesRangeOnly()
        {
            var host = GameHost.Build(TextWriter.Null);
            ((PCDefaults)host.Assets.Find("Defaults")).Data.WarehouseRange = 7;
            host.GameManager.StartNewGame();
            // Passing false as built makes the shack at (11, 5) a construction, yet the list below
            // expects only the Gatherers Hut.
            Build(host, "Building_Shack", 11, 5, false);
            host.RunFrames(2);
            // The storage tasks view stays hidden until its toolbar toggle is clicked.
            Assert.Contains("StorageTasksView | not shown", host.Dump("UIRoot/StorageTasksView"));
            host.Execute("click UIRoot/NotifiactionToolbar/StorageTasksInfoToggle/MyToggle");
            Assert.Equal(new[] { "Gatherers Hut" }, GameHost.Find("UIRoot/StorageTasksView/StorageTasksViewModel")
                .GetComponentsInChildren<TMPro.TMP_Text>().Where(t => t.gameObject.activeSelf).Select(t => t.text));
            host.Execute("click UIRoot/StorageTasksView/NextStorageButton");
            host.RunFrames(60);
            // After 60 frames the camera target must stand within 0.5 units of the expected
            // position.
            Assert.InRange(Vector3.Distance(GameHost.Find("CameraTarget").transform.position, new Vector3(9f, 1f, 21f)), 0f, 0.5f);
            host.Execute("click UIRoot/NotifiactionToolbar/StorageTasksInfoToggle/MyToggle");
            host.RunFrames(120);
            Assert.Contains("StorageTasksView | not shown", host.Dump("UIRoot/StorageTasksView"));
        }
    
        [Fact]
        public void EachGameFunctionToggleOpensItsOwnPartAndClosesItAgainTheTechTreeKeyOpensTheTreeAndTheRadialMenuHasTenPieces()
        {
            var host = GameHost.Boot(TextWriter.Null);
            const string functions = "UIRoot/BottomToolbarController/GameFunctionsToolbar/";
            // Each toolbar toggle is paired with the scene path that it shows; both tribe toggles
            // share one view.
            var windows = new[]
            {
                ("TechTreeViewToggle", "UIRoot/PCUITechTreeManager"), ("LawTreeViewToggle", "UIRoot/PCUILawTreeManager"),
                ("TribeInfoWindowToggle", "UIRoot/PCUITribesInfoAndRelationsView"), ("TribeRelationsViewToggle", "UIRoot/PCUITribesInfoAndRelationsView"),
                ("DistrictsViewToggle", "UIRoot/ClusterInfoView"), ("RoadBuildingToggle", Toolbar + "/CategoriesListViewModel")
            };
            // Each toggle is clicked twice: the first click must show its window and the second
            // must hide it again.
            foreach (var (toggle, window) in windows)
            {
                host.Execute($"click {functions}{toggle}/MyToggle");
                host.RunFrames(20);
                // Only the dump's second line is checked, so "not shown" or "canvas off" deeper in
                // the dump does not count.
                Assert.DoesNotMatch("not shown|canvas off", host.Dump(window).Split('\n')[1]);
                host.Execute($"click {functions}{toggle}/MyToggle");
                host.RunFrames(20);
                Assert.Matches("not shown|canvas off", host.Dump(window).Split('\n')[1]);
            }
            host.Execute($"click {functions}ScavengeOrExploreToggle/MyToggle");
            // The scavenge/explore toggle counts as on if either exploration flag mode or the
            // deposit group selection is active, and as off only when neither is.
            Assert.True(Selection.ExplorationFlagMode || Object.FindObjectOfType<PCDepositGroupSelectionController>().IsActiveView);
            host.Execute($"click {functions}ScavengeOrExploreToggle/MyToggle");
            Assert.False(Selection.ExplorationFlagMode || Object.FindObjectOfType<PCDepositGroupSelectionController>().IsActiveView);
            host.Execute("key ToggleTechTree");
            host.RunFrames(60);
            Assert.DoesNotContain("not shown", host.Dump("UIRoot/PCUITechTreeManager").Split('\n')[1]);
            // Passing true also finds the menu while it is inactive; it is built directly before
            // its key opens the selection.
            var radial = Object.FindObjectOfType<PCUIRadialMenu>(true);
            radial.CreateRadialMenu();
            host.Execute("key ToolbarSelectionToggle");
            var pieces = host.Dump("UIRoot/PCUIToolbarSelectionController/SelectionCenter");
            // The built menu is expected to dump ten lines that start with "piece" and twenty
            // lines that end with "fill 0.19".
            Assert.Equal(10, pieces.Split('\n').Count(l => l.TrimStart().StartsWith("piece")));
            Assert.Equal(20, pieces.Split('\n').Count(l => l.EndsWith("fill 0.19")));
        }
    }
}
