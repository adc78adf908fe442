/*
 * Boots a fresh game for each test and checks how the world view shows its structures. Structures
 * are placed through the world object controller, and each test then runs a few frames so the view
 * constructor can create or update the matching view. Each test then reads the views, billboards,
 * animators, flags and walls that result, along with the sun and the camera. Objects are found
 * through FindObjectOfType, static Instance properties and the host's dependency container.
 */
using System.IO;
using System.Linq;
using PC.Host;
using PC.WorldView;
using UnityEngine;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// The world view (group C): one view a structure, construction progress, workers billboard,
    /// highlight colour, ranges, needs heatmap, flags and walls, sun and camera, building handlers
    /// and deposit spawners.
    /// </summary>
    public class WorldViewTests
    {
        /// <summary>
        /// Places the single asset whose name matches `building` at the centre of grid tile (x, y)
        /// with zero rotation values; `instant` false returns a construction cycle command rather
        /// than a finished building.
        /// </summary>
        private static PCStructureContent Build(GameHost host, string building, int x, int y, bool instant) =>
            Object.FindObjectOfType<PCWorldObjectController>().CreateNewStructure(host.Assets.All.OfType<PCBuilding>().Single(b => b.name == building),
                PC.TerrainGrid.PCTerrainGridController.Instance.GetTile(new Vector2Int(x, y)).CenterPosition, 0, 0, 0f, instant);

        /// <summary>
        /// Finds the view the constructor created for the structure behind the given content.
        /// </summary>
        private static PCWorldViewStructure ViewOf(PCStructureContent content) =>
            Object.FindObjectOfType<PCWorldViewConstructor>().GetViewForStructure(content.GetStructureInstance());

        [Fact]
        public void EachStructureHasOneViewWhoseModelIsPooledOnDemolitionAndReused()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var views = Object.FindObjectOfType<PCWorldViewConstructor>().CreatedWorldViews;
            // A new game starts with exactly these six views, with the iron ore deposit listed
            // twice, and the asserted order is the order in which they were created.
            Assert.Equal(new[] { "Building_ScrapPile", "Building_IronOre", "Building_IronOre", "Building_RadioStation", "Building_Storage", "Building_GatherersHut" }, views.Select(v => ((Object)v.Structure.GetBuildableArchetype()).name));
            var hut = Build(host, "Building_GatherersHut", 6, 6, true);
            // Two frames give the constructor time to create the view for the new structure before
            // it is read.
            host.RunFrames(2);
            Assert.StartsWith("Building_GatherersHut", ViewOf(hut).name);
            var model = ViewOf(hut).Objects[0].VisualObject;
            Object.FindObjectOfType<PCWorldObjectController>().DemountObject(hut.GetStructureInstance(), true);
            host.RunFrames(2);
            Assert.Equal(6, views.Count);
            // A demolished structure's model stays in the pool, parked below ground level, instead
            // of being destroyed, while the view count drops back to the starting six.
            Assert.True(model.transform.position.y < 0f);
            var again = Build(host, "Building_GatherersHut", 4, 8, true);
            host.RunFrames(2);
            // A second hut on another tile must reuse the same pooled model object, now active
            // again.
            Assert.Same(model, ViewOf(again).Objects[0].VisualObject);
            Assert.True(model.activeSelf);
        }

        [Fact]
        public void ConstructionViewFollowsTheBuildersProgressToTheFinishedBuilding()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var construction = (PCConstructionProductionCycleCommand)Build(host, "Building_GatherersHut", 6, 6, false);
            // Opening two builder slots lets construction progress, and the loop below waits until
            // progress reaches 0.4.
            construction.DedicatedWorkforce.WorkforceSkillsSlots[0].OpenSlots(2);
            var building = ViewOf(construction).GetComponentInChildren<PCWorldViewBuilding>();
            while (construction.GetProductionProgress() < 0.4f)
            {
                host.RunFrames(1);
            }
            // One more frame lets the building view pick up the progress, which must then match
            // 0.4 to three decimal places.
            host.RunFrames(1);
            Assert.Equal(0.4f, building.Progress, 3);
            Assert.False(building.IsBuilt);
            host.RunFrames(600);
            Assert.True(building.IsBuilt);
            // When construction finishes, the structure's content is replaced by a building
            // instance.
            Assert.IsType<PCBuildingInstance>(construction.GetStructureInstance().GetStructureContent());
        }

        [Fact]
        public void WorkersBillboardSumsTheBuildingsWorkforces()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var workshop = (PCBuildingInstance)Build(host, "Building_Workshop", 9, 5, true);
            var workforces = workshop.GetWorkforces();
            workforces[0].WorkforceSkillsSlots.Last().OpenSlots(2);
            workforces[1].WorkforceSkillsSlots.Last().OpenSlots(1);
            workforces[0].WorkforceSkillsSlots.Last().OpenSlots(2);
            // Across both workforces the test opens 2 + 1 + 2 + 2 = 7 slots, and the root
            // billboard's bottom label must end with that total as "3/7".
            workforces[1].WorkforceSkillsSlots.Last().OpenSlots(2);
            host.RunFrames(2);
            var root = ViewOf(workshop).Billboards.Billboards.OfType<PCRootBillboardData>().Single();
            Assert.EndsWith("3/7", root.BottomLabel);
        }

        [Fact]
        public void SelectedBuildingTakesTheSelectedColourUntilDeselected()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var hut = Build(host, "Building_GatherersHut", 6, 6, true);
            host.RunFrames(2);
            var model = ViewOf(hut).Objects[0];
            var selection = Object.FindObjectOfType<PC.TerrainGrid.PCTerrainGridSelectionController>();
            selection.SelectStructure(hut.GetStructureInstance());
            host.RunFrames(1);
            // While the hut is selected, its mesh colour has a blue component strictly between
            // white and black, and deselecting it turns the colour back to plain white.
            Assert.InRange(model.MeshColor.b, 0.504f, 0.996f);
            selection.DeselectCurrent();
            host.RunFrames(1);
            Assert.Equal(Color.white, model.MeshColor);
        }
    
        [Fact]
        public void NeedsHeatmapCountsTheHungryAtAHouseOfTheChosenTribes()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var shack = (PCBuildingInstance)Build(host, "Building_Shack", 6, 6, true);
            var home = shack.GetModules<PCBuildingFunctionModuleCitizensHolder>().Single();
            foreach (var citizen in host.Context.Container.Resolve<PC.Citizens.PCCitizenManager>().GetAllCitizens().Where(c => c.Tribe.name == "Tribe_Fishers"))
            {
                home.AddCitizen(citizen);
            }
            host.Execute("key ToggleFilters");
            host.RunFrames(2);
            // Once the filters are shown, the shack's only visible billboard reads "3", one for
            // each Fishers citizen housed there.
            Assert.Equal(new[] { "3" }, ViewOf(shack).Billboards.Billboards.Where(b => b.Visible).Select(b => b.LabelString));
            // Clicking the tribe toggle leaves only Tribe_Builders selected, so the shack holds
            // nobody from a chosen tribe and shows no billboard.
            host.Execute("click UIRoot/NeedFilterView/TribeTogglePrefab(Clone)/MyToggle");
            host.RunFrames(2);
            Assert.Equal("Tribe_Builders", Object.FindObjectOfType<PCHeatmapController>().GetSelectedActiveTribesForNeeds().Single().name);
            Assert.DoesNotContain(ViewOf(shack).Billboards.Billboards, b => b.Visible);
        }
    
        [Fact]
        public void ExtractorShowsTheAmountOfTheDepositInItsRange()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var mine = Build(host, "Building_Mine", 12, 10, true);
            host.RunFrames(8);
            var selection = Object.FindObjectOfType<PC.TerrainGrid.PCTerrainGridSelectionController>();
            selection.DeselectCurrent();
            selection.SelectStructure(mine.GetStructureInstance());
            host.RunFrames(1);
            var ores = Object.FindObjectOfType<PCWorldViewConstructor>().CreatedWorldViews.Where(v => v.name.StartsWith("Building_IronOre")).ToList();
            // View names end with their grid coordinates, which identifies the two ore deposits
            // near the mine.
            Assert.Equal(new[] { "[9, 11]", "[11, 11]" }, ores.Select(v => v.name.Substring(v.name.IndexOf('['))));
            Assert.Equal(PCBuildingRange.RangeType.ActiveRange, ores[1].HighlightedByRange);
            // The deposit at [11, 11] lies in the mine's active range and shows its amount of 30,
            // while the one at [9, 11] lies only in the full range.
            Assert.Equal("30", ores[1].Billboards.Billboards.Single(b => b.Visible).LabelString);
            Assert.Equal(PCBuildingRange.RangeType.FullRange, ores[0].HighlightedByRange);
        }
    
        [Fact]
        public void RadioStationSearchingWithNoWorkerFiresTheNoWorkerEvent()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.RunFrames(30);
            var view = Object.FindObjectOfType<PCWorldViewConstructor>().CreatedWorldViews.Single(v => v.name.StartsWith("Building_RadioStation"));
            var animator = view.Objects[0].VisualObject.GetComponent<Animator>();
            // With no worker, the radio station's animator reaches the NoWorker state; opening two
            // slots moves it to Searching, and closing them again returns it to NoWorker.
            Assert.Equal("NoWorker", animator.GetCurrentAnimatorStateInfo(0).ToString());
            var slots = view.Structure.BuildingInstance.GetWorkforces()[0].WorkforceSkillsSlots.Last();
            slots.OpenSlots(2);
            host.RunFrames(30);
            Assert.Equal("Searching", animator.GetCurrentAnimatorStateInfo(0).ToString());
            slots.CloseSlots(2);
            host.RunFrames(30);
            Assert.Equal("NoWorker", animator.GetCurrentAnimatorStateInfo(0).ToString());
        }

        [Fact]
        public void DepositSpawnersPlaceTheNewGamesDeposits()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var spawners = host.Context.Container.Resolve<PCResourceDepositSpawnersManager>().Spawners;
            Assert.Equal(2, spawners.Count);
            Assert.Equal(2, Object.FindObjectsOfType<PCWorldViewResourceDepositsSpawner>().Length);
            foreach (var spawner in spawners)
            {
                Assert.True(spawner.PositionTile.TryGetStructure(out var deposit));
                // Each spawner's tile must already hold a deposit containing exactly one resource,
                // with an amount of 30.
                Assert.Equal(30, deposit.GetResourceDepositInstance().ResourceDepositsCollection.ValueByResource.Values.Single());
            }
        }
    
        [Fact]
        public void NewDepositGroupAddsOneFlagAndADividedDistrictShowsItsWall()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var grid = PC.TerrainGrid.PCTerrainGridController.Instance;
            var worldView = Object.FindObjectOfType<PCWorldViewController>();
            // A deposit group whose start and end tile are both (10, 8) must produce one active
            // flag.
            Object.FindObjectOfType<PC.TerrainGrid.PCDepositGroupSelectionController>().CreateNewDepositGroup(grid.GetTile(10, 8), grid.GetTile(10, 8), 3);
            host.RunFrames(2);
            Assert.True(worldView.ActiveDepositGroupFlags.Values.Single().gameObject.activeInHierarchy);
            var clusters = host.Context.Container.Resolve<PCClusterManager>();
            var divider = clusters.GetNewClustersDivider();
            divider.TryAddDividingPoint(grid.GetTile(7, 1));
            // Dividing points at (7, 1) and (7, 14) form a line that splits the map into two
            // clusters.
            divider.TryAddDividingPoint(grid.GetTile(7, 14));
            divider.ApplyWallSegments();
            clusters.ReleaseNewClustersDivider();
            host.RunFrames(2);
            Assert.Equal(2, clusters.GetClusters().Count);
            Assert.NotEmpty(divider.WallSegments);
            // Each applied wall segment must have exactly one visible wall object in the world
            // view.
            Assert.Equal(divider.WallSegments.Count, worldView.ClusterWallToVisualWallBetweenTilesObjects.Values.Count(w => w.VisualObject.activeInHierarchy));
        }
    
        [Fact]
        public void SunTurnsWithTheDayAndAFarCameraIsCalledBack()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var sun = Object.FindObjectOfType<PCSunLight>().transform;
            var before = sun.rotation;
            host.RunFrames(60);
            // Sixty frames must turn the sun by 3 degrees, checked to one decimal place.
            Assert.Equal(3f, Quaternion.Angle(before, sun.rotation), 1);
            var worldView = Object.FindObjectOfType<PCWorldViewController>();
            // Holding the mouse at the left screen edge scrolls the camera away until, after 360
            // frames, the come-back billboard appears.
            host.Execute("mouse 1 540");
            host.RunFrames(360);
            Assert.True(worldView.ComebackCameraBillboard.Visible);
            // Centring the mouse stops the edge scrolling before the billboard click sends the
            // camera back.
            host.Execute("mouse 960 540");
            worldView.ComebackCameraBillboard.InvokeEventBillboardClicked();
            host.RunFrames(240);
            var island = GameHost.Find("PCWorldViewController/CameraLastViewTargetTransform").transform.position;
            // After 240 frames the camera target must lie within 0.5 units of the last-view target
            // transform.
            Assert.InRange(Vector3.Distance(island, PC.WorldView.RTS_Camera.Instance.TargetTransform.position), 0f, 0.5f);
            Assert.False(worldView.ComebackCameraBillboard.Visible);
            host.GameManager.Save("Camera");
            host.RunFrames(2);
            host.GameManager.Load("Camera");
            // After saving and loading, the camera target must equal the position stored in the
            // grid manager's state.
            Assert.Equal(PC.WorldView.RTS_Camera.Instance.TargetTransform.position, host.Context.Container.Resolve<PC.TerrainGrid.PCTerrainGridManager>().GetState().CameraTargetPosition);
        }
    }
}
