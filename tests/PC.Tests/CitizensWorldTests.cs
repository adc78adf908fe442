/*
 * Boots the game through the headless host and checks the citizens' capsules as they move and
 * animate in the world. The tests also cover district highlighting, building previews and moves,
 * the ambient sounds and the particle quality setter. Most tests wait for state with RunUntil, a
 * bounded frame loop that gives up silently, so the following assert is what reports a timeout.
 * Some tests read non-public fields by reflection. Others use GameHost.Build instead of Boot so
 * they can change assets or settings before StartNewGame starts the world.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PC.Citizens;
using PC.Host;
using PC.TerrainGrid;
using PC.UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PC.Tests
{
    /// <summary>
    /// Group D: the citizens' capsules in the world, their looks, the district overlay,
    /// decorations, the ambient sounds and the effect setters.
    /// </summary>
    public class CitizensWorldTests
    {
        /// <summary>
        /// Runs frames until the condition holds, for the given seconds at most.
        /// </summary>
        private static void RunUntil(GameHost host, System.Func<bool> condition, int seconds = 10)
        {
            // Each second is counted as 60 frames, so the default of 10 allows at most 600 frames.
            // The condition is checked before each frame, so nothing runs if it already holds.
            for (int frame = 0; frame < seconds * 60 && !condition(); frame++)
            {
                host.RunFrames(1);
            }
        }

        private static PCCitizenAstarCapsule WaitForCarrier(GameHost host)
        {
            var spawner = Object.FindObjectOfType<CapsuleSpawner>();
            // A Unity object converts to true only when it exists and is not destroyed, so this
            // waits for the first capsule under the spawner.
            RunUntil(host, () => spawner.GetComponentInChildren<PCCitizenAstarCapsule>());
            return spawner.GetComponentInChildren<PCCitizenAstarCapsule>();
        }

        private static string Animation(Component capsule)
        {
            // Returns an empty string when the capsule or its model is missing or destroyed.
            // Callers waiting for a state name therefore just keep waiting. Otherwise it returns
            // the text of layer 0's current state info.
            var model = capsule ? capsule.GetComponentInChildren<PCCitizenVisualInventory>() : null;
            return model ? model.SkinnedMeshAnimator.GetCurrentAnimatorStateInfo(0).ToString() : "";
        }

        /// <summary>
        /// Returns null when no structure-user capsule stands for the citizen yet, which Animation
        /// turns into an empty string.
        /// </summary>
        private static PCStructureUserCapsule Figure(PCCitizen citizen) =>
            Object.FindObjectsOfType<PCStructureUserCapsule>().FirstOrDefault(c => c.GetCitizen() == citizen);

        [Fact]
        public void CarrierWalksFromTheStorageAlongThePathTilesAroundOtherStructuresAndArrivesAtTheConstruction()
        {
            var log = new StringWriter();
            var host = GameHost.Boot(log);
            var capsule = WaitForCarrier(host);
            var command = capsule.GetCommand();
            var tiles = capsule.PathGridTiles;
            // GetPathCosts()[1] is the path cost up to the second tile. Once the travelled
            // distance reaches it, and after 5 more frames, the capsule's centre must match
            // tiles[1] to 3 decimals in x and z.
            while (command.GetTraveledLogisticDistance() < command.LogisticPath.GetPathCosts()[1])
            {
                host.RunFrames(1);
            }
            host.RunFrames(5);
            Assert.Equal(tiles[1].CenterPosition.x, capsule.PositionWithoutOffset.x, 3);
            Assert.Equal(tiles[1].CenterPosition.z, capsule.PositionWithoutOffset.z, 3);
            var citizen = capsule.GetCitizen();
            var walked = new List<PCTerrainGridTile> { tiles[0], tiles[1] };
            while (command.IsRunning)
            {
                host.RunFrames(1);
                // Only changes of tile are recorded, so walked lists each tile once in the order
                // entered, starting from the two already passed.
                var tile = PCTerrainGridController.Instance.GetTileAtPos(capsule.PositionWithoutOffset);
                if (tile != walked.Last())
                {
                    walked.Add(tile);
                }
            }
            // The walked tiles must be a prefix of the path. The list may stop one short because
            // the command can end before the capsule's own position enters the last tile; the
            // citizen's position manager reports that tile instead.
            Assert.Equal(tiles.Take(walked.Count), walked);
            Assert.True(walked.Count >= tiles.Count - 1);
            // The first tile is skipped because the route starts at the storage. No later walked
            // tile may hold a structure.
            Assert.DoesNotContain(walked.Skip(1), t => t.TryGetStructure(out _));
            Assert.Equal(tiles.Last(), citizen.PositionManager.LastEnteredTile);
            Assert.True(citizen.PositionManager.IsChangingPosition());
            // The capsule is destroyed one frame after its command stops running.
            host.RunFrames(1);
            Assert.False(capsule);
            Assert.DoesNotContain("Exception", log.ToString());
        }

        [Fact]
        public void TheCarrierClimbsTheStepUpToTheHutOnTheRockButNotOnTheFlatGround()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var capsule = WaitForCarrier(host);
            var tiles = capsule.PathGridTiles;
            var climbingOnStep = new bool[tiles.Count];
            var command = capsule.GetCommand();
            while (command.IsRunning)
            {
                host.RunFrames(1);
                // The flag is OR-ed so any frame of climbing marks the tile index the capsule was
                // on at that frame.
                climbingOnStep[capsule.CurrentPathTileIndex] |= capsule.ClimbingController.IsClimbing;
            }
            // The step is the second-to-last tile. The tile after it, the hut's, must be 5 units
            // higher, and no tile before the step may show climbing.
            var step = tiles.Count - 2;
            Assert.Equal(5f, tiles[step + 1].GroundHeight - tiles[step].GroundHeight);
            Assert.True(climbingOnStep[step]);
            Assert.DoesNotContain(true, climbingOnStep.Take(step));
        }

        [Fact]
        public void CarrierRunsOnCheapTilesWalksOnDearOnesWithItsBackpackAndShowsItsLoadOverTheSelectedConstruction()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var capsule = WaitForCarrier(host);
            // The clip is read once it starts with "Free". On the default ground tiles the carrier
            // must run.
            RunUntil(host, () => Animation(capsule).StartsWith("Free"));
            Assert.Equal("FreeRun", Animation(capsule));
            var model = capsule.GetComponentInChildren<PCCitizenVisualInventory>();
            Assert.True(model.transform.Find("AllCitizenProps/backpack").gameObject.activeSelf);
            var construction = host.Context.Container.Resolve<PCBuildingManager>().GetState().CreatedStructures.Structures.First(s => s.IsConstructingCommand());
            Object.FindObjectOfType<PCTerrainGridSelectionController>().SelectStructure(construction);
            // The non-public Billboards field of AStarCapsule is read by reflection. Once the
            // construction is selected, one billboard must carry the label "3".
            var billboards = (PC.WorldView.PCBillboards)typeof(AStarCapsule).GetField("Billboards", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(capsule);
            Assert.Contains(billboards.Billboards, b => b.LabelString == "3");

            // Build creates a host without starting a game, so Tile_Ground's LogisticValue can be
            // raised to 5 before StartNewGame. With that value the same carrier must walk instead
            // of run.
            host = GameHost.Build(TextWriter.Null);
            ((PCTileDefinitionAsset)host.Assets.Find("Tile_Ground")).Data.LogisticValue = 5;
            host.GameManager.StartNewGame();
            capsule = WaitForCarrier(host);
            RunUntil(host, () => Animation(capsule).StartsWith("Free"));
            Assert.Equal("FreeWalk", Animation(capsule));
        }

        [Fact]
        public void TheBuilderHammersAtTheConstructionAndTheStorageKeeperSleepsInTheRestPhase()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var structures = host.Context.Container.Resolve<PCBuildingManager>().GetState().CreatedStructures.Structures;
            // Single requires the construction's dedicated workforce to have exactly one working
            // citizen.
            var builder = ((PCConstructionProductionCycleCommand)structures.First(s => s.IsConstructingCommand()).GetStructureContent()).DedicatedWorkforce.WorkingCitizens.Single();
            RunUntil(host, () => Animation(Figure(builder)) == "HammerUsingOnKnees");
            Assert.Equal("HammerUsingOnKnees", Animation(Figure(builder)));
            var keeper = ((PCBuildingInstance)structures.First(s => s.name == "Building_Storage").GetStructureContent()).GetPrimaryWorkforce().WorkingCitizens.Single();
            var schedule = host.Context.Container.Resolve<PCCitizenManager>().ScheduleManager;
            // The keeper is only checked after the schedule reaches its rest phase, with up to 30
            // seconds allowed for the sleep clip to start.
            RunUntil(host, () => schedule.Phase == schedule.RestPhaseName);
            RunUntil(host, () => Animation(Figure(keeper)) == "IdleSleep", 30);
            Assert.Equal("IdleSleep", Animation(Figure(keeper)));
        }

        [Fact]
        public void ANewFemaleCitizenGetsEitherFemaleModelAndAnOutfitSlotPerCategory()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var views = Object.FindObjectOfType<PCCitizensViewController>();
            var citizen = host.Context.Container.Resolve<PCCitizenManager>().GetState().Citizens.First(c => c.Gender == PCCitizen.EGender.Female);
            var picked = new HashSet<int>();
            for (int i = 0; i < 40; i++)
            {
                // Resetting VisualModelIndex to -1 before each view makes every creation record
                // its own model pick. Each view goes back to the pool straight away, so the 40
                // rounds do not pile up views. Both indices 0 and 1 must appear across the 40
                // rounds.
                citizen.VisualModelIndex = -1;
                views.PutBackToHashSet(views.CreateCitizenView(citizen, views.gameObject));
                picked.Add(citizen.VisualModelIndex);
            }
            Assert.Equal(new[] { 0, 1 }, picked.OrderBy(i => i));
            // The outfit holds 12 slots, one per category.
            Assert.Equal(12, citizen.Inventory.Length);
        }

        [Fact]
        public void WaterHitHalfwayThroughTheRaycastersRangeFadesTheWaterAmbientToHalfVolume()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.RunFrames(10);
            // After the UpArrow press, the volume must be about 0.2 at 60 frames and reach 0.5
            // within 0.011 after 180 more.
            host.Execute("key UpArrow");
            var water = Object.FindObjectOfType<PCWaterAmbientSounds>().GetComponentInChildren<AudioSource>();
            host.RunFrames(60);
            Assert.True(water.isPlaying);
            Assert.InRange(water.volume, 0.15f, 0.25f);
            host.RunFrames(180);
            Assert.Equal(0.5f, water.volume, 0.011f);
        }

        [Fact]
        public void AWorkerAtTheRadioStationInTheWorkPhasePlaysTheWorkAmbientWhichIsNonSpatialWhileTheStationIsSelected()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var radio = (PCBuildingInstance)host.Context.Container.Resolve<PCBuildingManager>().GetState().CreatedStructures.Structures.First(s => s.name == "Building_RadioStation").GetStructureContent();
            host.RunFrames(20);
            // Before any construction or worker, the world view dump lists no audio.
            Assert.DoesNotContain("audio", host.Dump("PCWorldViewConstructor"));
            // The watch post is placed at tile (6, 6) as a construction command. Opening one slot
            // in its last skill group brings a builder, and the construction ambient must sound
            // once progress passes half.
            var post = (PCConstructionProductionCycleCommand)Object.FindObjectOfType<PCWorldObjectController>().CreateNewStructure(
                host.Assets.All.OfType<PCBuilding>().Single(b => b.name == "Building_WatchPost"), PCTerrainGridController.Instance.GetTile(new Vector2Int(6, 6)).CenterPosition, 0, 0, 0f, false);
            host.RunFrames(10);
            post.DedicatedWorkforce.WorkforceSkillsSlots.Last().OpenSlots(1);
            RunUntil(host, () => post.GetProductionProgress() > 0.5f);
            Assert.Contains("audio ConstructionAmbient", host.Dump("PCWorldViewConstructor"));
            RunUntil(host, () => post.GetStructureInstance().BuildingInstance);
            // Selected before its worker comes, whose figure would stand in the way of the click.
            host.Execute("world 13 17");
            host.Execute("key Mouse0");
            host.RunFrames(1);
            // The radio gets one worker once its last slot is opened. The work ambient is
            // non-spatial (spatial 0) while the station is selected and becomes spatial 1 after
            // UICancel. Once the work phase ends, the worker leaves and no audio remains.
            radio.GetPrimaryWorkforce().WorkforceSkillsSlots.Last().OpenSlots(1);
            host.RunFrames(40);
            Assert.Single(radio.GetPrimaryWorkforce().GetUsageSlots().ActiveUsers);
            Assert.Contains("audio WorkAmbient volume 1 spatial 0", host.Dump("PCWorldViewConstructor"));
            host.Execute("key UICancel");
            host.RunFrames(40);
            Assert.Contains("audio WorkAmbient volume 1 spatial 1", host.Dump("PCWorldViewConstructor"));
            var schedule = host.Context.Container.Resolve<PCCitizenManager>().ScheduleManager;
            RunUntil(host, () => !schedule.IsWorkPhase(), 30);
            host.RunFrames(1);
            Assert.Empty(radio.GetPrimaryWorkforce().GetUsageSlots().ActiveUsers);
            Assert.DoesNotContain("audio", host.Dump("PCWorldViewConstructor"));
        }

        [Fact]
        public void ABuildingTurnedThreeTimesUnderRescalerTwoIsPreviewedAndPlacedTurned270AtScale2()
        {
            var exceptions = new List<string>();
            // Entries that are not exceptions are stored as null, so the final check fails only on
            // exception text. The handler is attached after Build and removed before the check.
            Application.LogCallback onLog = (text, stack, type) => exceptions.Add(type == LogType.Exception ? text : null);
            var host = GameHost.Build(TextWriter.Null);
            Application.logMessageReceived += onLog;
            // Both settings are applied before StartNewGame so the world and the shack's prefab
            // use the rescaler of 2.
            host.Execute("set TerrainGridManager.LegacyWorldRescaler 2");
            host.Execute("set BuildingAsset_Shack.PrefabUseLegacyWorldScale true");
            host.GameManager.StartNewGame();
            var shack = (PCBuilding)host.Assets.Find("Building_Shack");
            host.Context.Container.Resolve<PCBuildingManager>().ChooseBuildingToBuild(shack);
            Object.FindObjectOfType<PCTerrainGridSelectionController>().SetObjectToBuild(shack.GetPrefab(), 1, 1, shack.GetPrimitiveColor(), true);
            // The two world commands move the pointer to (7, 7) and then to (13, 13), where the
            // preview must stand.
            host.Execute("world 7 7");
            host.Execute("world 13 13");
            // Each RotateBuilding press gets its own frame. Three presses must leave the preview
            // turned to 270 degrees about y.
            for (int i = 0; i < 3; i++)
            {
                host.Execute("key RotateBuilding");
                host.RunFrames(1);
            }
            Assert.Contains("BuildingAsset_Shack.Prefab(Clone)(Clone) | at (13, 1, 13) | turned (0, 270, 0) | scale (2, 2, 2)", host.Dump("PCTerrainGridSelectionController"));
            host.Execute("key Mouse0");
            host.RunFrames(2);
            var view = host.Dump("PCWorldViewConstructor");
            // The placed shack sits on grid tile [6, 6] at the previewed position and turn, and
            // its prefab keeps scale 2 with progress 0.
            Assert.Contains("Building_Shack Building_Shack (PC.PCBuilding) [6, 6] | at (13, 1, 13) | turned (0, 270, 0)", view);
            Assert.Contains("InGame BuildingAsset_Shack.Prefab(Clone) | scale (2, 2, 2) | progress 0", view);
            Application.logMessageReceived -= onLog;
            Assert.DoesNotContain(exceptions, e => e != null);
        }

        [Fact]
        public void WithAModInstalledTheMainMenusModsWindowPutsTheModFlagsAtlasRectangleOnTheFlagMaterial()
        {
            // Creating the Flags folder under Mods in persistentDataPath before boot gives the
            // mods window an installed mod. The folder is not removed afterwards.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Mods", "Flags"));
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("key PauseMenu");
            host.RunFrames(2);
            // The path uses the object's name as it stands in the scene.
            host.Execute("click UIRoot/PasueMenuController/Buttons/MainMenu");
            host.RunFrames(2);
            Assert.Contains("flag atlas (0.25, 0.25, 0.25, 0)", host.Dump("MainMenu/PCModsSelectionView"));
        }

        [Fact]
        public void AScavengerCampMovedAcrossTheIslandTravelsThereShowingOneRationsWarningAndStopsOnArrival()
        {
            var host = GameHost.Boot(TextWriter.Null);
            // The scavenger camp is created at tile (6, 5) with the last argument true, then moved
            // to world (21, 9) by a click in moving mode.
            var camp = (PCBuildingInstance)Object.FindObjectOfType<PCWorldObjectController>().CreateNewStructure(host.Assets.All.OfType<PCBuilding>().Single(b => b.name == "Building_ScavengerCamp"),
                PCTerrainGridController.Instance.GetTile(6, 5).CenterPosition, 0, 0, 0f, true);
            host.RunFrames(2);
            Object.FindObjectOfType<PCTerrainGridSelectionController>().StartMovingBuildingMode(camp);
            host.Execute("world 21 9");
            host.Execute("key Mouse0");
            host.RunFrames(2);
            var moving = host.Context.Container.Resolve<PCBuildingManager>().GetState().CreatedStructures.MovingBuildings.Single();
            Assert.True(moving.IsMoving());
            // The moving camp's day rations must be below the defaults' warning amount. The
            // spawner dump must hold exactly one rations-warning billboard line.
            Assert.True(moving.DayRations < ((PCDefaults)host.Assets.Find("Defaults")).Data.RationWarningAmount);
            var capsule = Object.FindObjectOfType<PCMovingBuildingCapsule>();
            Assert.Same(moving, capsule.GetMovingBuildingInstance);
            Assert.Single(host.Dump("CapsuleSpawner").Split('\n'), line => line.Contains("billboard \"\" StructureState_NotEnoughRations.Icon"));
            RunUntil(host, () => !moving.IsMoving());
            // On arrival, the structure under the camp's position must be the one its construction
            // command points at. One frame later the moving capsule is destroyed.
            Assert.Same(moving.ConstructionCommand.GetStructureInstance(), moving.PositionManager.TryGetStructureInstanceUnder());
            host.RunFrames(1);
            Assert.False(capsule);
        }

        [Fact]
        public void TheEffectsQualityLevelSetsTheParticlesRate()
        {
            GameHost.Boot(TextWriter.Null);
            var modifier = Object.FindObjectOfType<PCParticlesQualityModifier>();
            // The private quality-changed event is read by reflection and invoked directly. Levels
            // 0, 1 and 2 must set emission rates of 2, 5 and 10 per second.
            var qualityChanged = (PCCoreEventIntParameter)typeof(PCParticlesQualityModifier).GetField("CoreEventFXQualitySettingChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(modifier);
            var particles = modifier.GetComponent<ParticleSystem>();
            qualityChanged.Invoke(0);
            Assert.Equal(2f, particles.emission.rateOverTime.constant);
            qualityChanged.Invoke(1);
            Assert.Equal(5f, particles.emission.rateOverTime.constant);
            qualityChanged.Invoke(2);
            Assert.Equal(10f, particles.emission.rateOverTime.constant);
        }
        [Fact]
        public void TwoDistrictsGetTwoViewsAndInConstructionModeTheirTilesTakeTheirOwnColours()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var clusters = host.Context.Container.Resolve<PCClusterManager>();
            var grid = PCTerrainGridController.Instance;
            // A wall through tiles (8, 1) and (8, 14) splits the grid into two districts, each
            // with its own world view after one frame.
            var divider = clusters.GetNewClustersDivider();
            divider.TryAddDividingPoint(grid.GetTile(8, 1));
            divider.TryAddDividingPoint(grid.GetTile(8, 14));
            divider.ApplyWallSegments();
            host.RunFrames(1);
            var views = Object.FindObjectOfType<PCClusterController>().CurrentClustersWorldViewList;
            Assert.Equal(2, views.Count);
            var building = host.Context.Container.Resolve<PCBuildingManager>().GetAllBuildings()["Shack"];
            // Turning construction mode on for the shack makes the tiles write their district
            // highlight colours.
            host.Context.Container.Resolve<PCBuildingManager>().GetState().NotifyConstructionModeOn(building, null);
            host.RunFrames(2);
            var west = grid.GetTile(4, 8);
            var east = grid.GetTile(12, 8);
            foreach (var tile in new[] { west, east })
            {
                var district = tile.GetClusterOnTile();
                // An inactive district uses the shared inactive index instead of its own. The red
                // channel holds the index over 256, so index 3 gives 0.01171875, and alpha stays
                // 0.
                int colour = district.Active ? district.ColorIndex : PCClusterController.InactiveClusterColorIndex;
                Assert.Equal(colour / 256f, tile.ClusterHighlightCacheData.InteractionPixelColor.r);
            }
            Assert.NotEqual(west.GetClusterOnTile(), east.GetClusterOnTile());
            Assert.NotEqual(west.ClusterHighlightCacheData.InteractionPixelColor.r, east.ClusterHighlightCacheData.InteractionPixelColor.r);
            Assert.Equal(0f, west.ClusterHighlightCacheData.InteractionPixelColor.a);
        }
    }
}
