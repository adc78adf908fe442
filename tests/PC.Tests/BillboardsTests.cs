/*
 * Checks, through a booted game host, that structure warnings, production feedback, construction
 * progress, scavenge flags, district labels, quest tiles and workforce counts reach the billboard
 * records of the world views and the screen widgets drawn for them. Helpers find a structure's
 * view from its grid tile, and find its widget in the billboard screen's map of active handlers,
 * which is keyed by the record's target transform. Each test boots its own game, drives it with
 * host commands and frame steps, then asserts on records, widget objects and scene-dump text.
 * RadioStationWarned and ScavengeAround set up shared starting situations and must run before the
 * assertions that depend on them.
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
    /// Group H: the billboard records of the world views, their screen widgets, flags and district
    /// labels.
    /// </summary>
    public class BillboardsTests
    {
        /// <summary>
        /// Looked up anew on each use, so every test sees the screen of the game it booted itself.
        /// </summary>
        private static PCUIBillboardsView Screen => Object.FindObjectOfType<PCUIBillboardsView>();

        /// <summary>
        /// Goes from grid tile to tile content to structure, then asks the view constructor for
        /// that structure's view; it only works on tiles that hold a structure.
        /// </summary>
        private static PCWorldViewStructure ViewAt(int x, int y) =>
            Object.FindObjectOfType<PCWorldViewConstructor>().GetViewForStructure(PCTerrainGridController.Instance.GetTile(x, y).Content.GetStructure());

        /// <summary>
        /// Returns null when the screen has no active handler for the view's target transform,
        /// which is how the tests detect that a widget was removed.
        /// </summary>
        private static PCUIBillboardHandler WidgetOf(PCWorldViewBase view) =>
            Screen.ActiveBillboardHandlers.TryGetValue(view.Billboards.GetTargetTransform(), out var handler) ? handler : null;

        /// <summary>
        /// The radio station once the game notes it lacks bricks, a warning its view shows.
        /// </summary>
        private static PCWorldViewStructure RadioStationWarned(GameHost host)
        {
            // Runs thirty frames first so the booted game has its radio station view at tile (6,
            // 8) before the state is added.
            host.RunFrames(30);
            var radio = ViewAt(6, 8);
            radio.Structure.StatesManager.AddState(PCStructureStateData.StructureState.NotEnoughBricks);
            // Two frames let the state reach the view's billboard record and the screen widget
            // before the caller asserts.
            host.RunFrames(2);
            return radio;
        }

        [Fact]
        public void WarningAddsOneRecordAndWidgetUntilClearedAndFeedbackExpires()
        {
            var host = GameHost.Boot(TextWriter.Null);
            // The state data is read from the container so the expected icon is the same sprite
            // object the view should show, compared by reference below.
            host.Context.Container.Resolve<PCStructureStatesDataManager>().TryGetStateData(PCStructureStateData.StructureState.NotEnoughBricks, out var state);
            var radio = RadioStationWarned(host);
            // Exactly one visible record is expected; a second visible record would fail
            // Assert.Single.
            var record = Assert.Single(radio.Billboards.Billboards, b => b.Visible);
            Assert.Same(state.Icon, record.IconSprite);
            // Only widgets active in the hierarchy count, so pooled but hidden billboards under
            // the handler are ignored.
            var widget = Assert.Single(WidgetOf(radio).InformationBillboards, b => b.gameObject.activeInHierarchy);
            Assert.Same(state.Icon, widget.Icon.sprite);
            radio.Structure.StatesManager.RemoveState(PCStructureStateData.StructureState.NotEnoughBricks);
            host.RunFrames(2);
            Assert.DoesNotContain(radio.Billboards.Billboards, b => b.Visible);
            // Removing the only warning removes the whole handler, not just its icon, so WidgetOf
            // returns null.
            Assert.Null(WidgetOf(radio));
            // Finishing a production cycle adds a record of the Feedback type even though no
            // warning is present.
            radio.OnProductionCycleFinished();
            host.RunFrames(2);
            Assert.Contains(radio.Billboards.Billboards, b => b.BillboardType == EBillboardType.Feedback);
            // The feedback record is still present after two frames and gone after 240 more, so it
            // expires on its own.
            host.RunFrames(240);
            Assert.DoesNotContain(radio.Billboards.Billboards, b => b.BillboardType == EBillboardType.Feedback);
        }

        [Fact]
        public void MarkersSitAtTheirScreenPointTurnToMiniIconsFarAndTheComeBackMarkerPinsToTheEdgeAndCallsTheCameraBack()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var radio = RadioStationWarned(host);
            var widget = WidgetOf(radio);
            // The widget's expected pivot is two units above the top of the view, using the view's
            // own height.
            var pivot = radio.transform.position + Vector3.up * (2f + radio.GetHeight());
            Assert.Equal((Vector2)Camera.main.WorldToScreenPoint(pivot), widget.ThisTransform.anchoredPosition);
            Assert.True(widget.InformationBillboardsRoot.gameObject.activeSelf);
            // Scrolling out for 120 frames makes the widget fold its information billboards into
            // the mini warning icon.
            host.Execute("scroll -10");
            host.RunFrames(120);
            Assert.False(widget.InformationBillboardsRoot.gameObject.activeSelf);
            Assert.True(widget.MiniWarningBillboardsIcon.gameObject.activeSelf);
            host.Execute("scroll 10");
            // Moving the mouse to x 1 and waiting 720 frames leaves the island target off screen,
            // so its come-back marker must be pinned to the edge.
            host.Execute("mouse 1 540");
            host.RunFrames(720);
            var island = GameHost.Find("PCWorldViewController/CameraLastViewTargetTransform").transform;
            var comeBack = Screen.ActiveBillboardHandlers[island];
            Assert.True(comeBack.FixToEdgePointerArea.gameObject.activeSelf);
            // The pivot projects beyond x 1920 while the widget itself stays between 960 and 1920,
            // which shows it is pinned rather than placed at its own screen point.
            Assert.True(Camera.main.WorldToScreenPoint(comeBack.GetLastPivotPosFromTransform()).x > 1920f, Camera.main.WorldToScreenPoint(comeBack.GetLastPivotPosFromTransform()) + " " + comeBack.ThisTransform.anchoredPosition);
            Assert.InRange(comeBack.ThisTransform.anchoredPosition.x, 960f, 1920f);
            // The mouse is moved back to 960 540 before clicking the marker.
            host.Execute("mouse 960 540");
            host.EventSystem.Click(comeBack.RootBillboard.gameObject);
            host.RunFrames(240);
            // After 240 frames the camera target should be within half a unit of the island
            // transform, and the come-back billboard is then hidden.
            Assert.InRange(Vector3.Distance(island.position, RTS_Camera.Instance.TargetTransform.position), 0f, 0.5f);
            Assert.False(Object.FindObjectOfType<PCWorldViewController>().ComebackCameraBillboard.Visible);
        }

        [Fact]
        public void HoveredWidgetShowsItsTooltipAClickSelectsItsStructureAndASecondClickSoonAfterIsSwallowed()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var radio = RadioStationWarned(host);
            var record = radio.Billboards.Billboards.Single(b => b.Visible);
            // This is the single visible record and its single active widget, matched up as in the
            // first test.
            var widget = WidgetOf(radio).InformationBillboards.Single(b => b.gameObject.activeInHierarchy);
            host.EventSystem.Hover(widget.gameObject);
            host.RunFrames(1);
            // A hover on the widget fills the tooltip, whose dump shows the structure's title.
            Assert.Contains("Title | text \"Radio Station\"", SceneDump.Write(widget.gameObject));
            // A Mouse0 key press while hovering selects the structure the widget belongs to.
            host.Execute("key Mouse0");
            host.RunFrames(1);
            Assert.Same(radio, Object.FindObjectOfType<PCTerrainGridSelectionController>().SelectedViewBase);
            int clicks = 0;
            // The counter is subscribed only after the selecting click, so that click is not
            // counted.
            record.EventBillboardClicked += () => clicks++;
            host.EventSystem.Click(widget.gameObject);
            host.RunFrames(6);
            // A second click six frames after the first is swallowed, so the counter stays at one.
            host.EventSystem.Click(widget.gameObject);
            host.RunFrames(1);
            Assert.Equal(1, clicks);
            // Setting the blinking icon to the record's own icon sprite should show up on the
            // widget one frame later.
            record.SetBlinkingIcon(record.IconSprite);
            host.RunFrames(1);
            Assert.Same(record.IconSprite, widget.BlinkingIcon.sprite);
        }

        [Fact]
        public void ConstructionRingFillsWithItsProgress()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var site = ViewAt(9, 10);
            // The site at (9, 10) holds a construction command as its content, and its progress
            // drives the ring.
            var construction = (PCConstructionProductionCycleCommand)site.Structure.GetStructureContent();
            // Steps one frame at a time until progress reaches 0.4; there is no frame limit, so a
            // construction that never progresses would keep the test running.
            while (construction.GetProductionProgress() < 0.4f)
            {
                host.RunFrames(1);
            }
            // One more frame lets the widget copy the progress into its filler image.
            host.RunFrames(1);
            // The precision of 2 compares after rounding to two decimals, so a progress slightly
            // past 0.4 still passes.
            Assert.Equal(0.4f, WidgetOf(site).RootBillboard.HorizontalProgressFillerImage.fillAmount, 2);
        }

        /// <summary>
        /// A scavenge area clicked around the world point, then the scavenge view left.
        /// </summary>
        private static void ScavengeAround(GameHost host, string point)
        {
            host.RunFrames(30);
            // Runs the commands in order: point at the world position, enter mass gathering, click
            // to place the area, wait, then leave with Mouse1 and wait again.
            foreach (var line in new[] { "world " + point, "key MassGathering", "key Mouse0", "frames 30", "key Mouse1", "frames 30" })
            {
                host.Execute(line);
            }
        }

        [Fact]
        public void FlagShowsItsGroupsWorkersAClickSelectsTheGroupAndADragMovesIt()
        {
            var host = GameHost.Boot(TextWriter.Null);
            // World point 21 17 is the middle of tile (10, 8) under Select's rule of 2 * tile + 1.
            ScavengeAround(host, "21 17");
            // The area click must have made exactly one deposit group, which is then cast to the
            // concrete group type.
            var group = (PC.Buildings.PCDepositGroup)host.Context.Container.Resolve<PC.Buildings.PCDepositGroupManager>().Groups.Single();
            var flag = Object.FindObjectOfType<PCWorldViewController>().ActiveDepositGroupFlags[group];
            // The flag text reads 0/1 for the group's workers.
            Assert.Equal("0/1", flag.GetCurrentString);
            var deposits = Object.FindObjectOfType<PCDepositGroupSelectionController>();
            host.Execute("click PCWorldViewController/ResourcesContainer/DepositGroupFlagBillboardLabelPrefab(Clone)");
            Assert.Same(group, deposits.SelectedDepositGroup);
            host.Execute("key MassGathering");
            // Re-entering mass gathering before the drag matters; the flag is dragged to world 21
            // 9, the middle of tile (10, 4), so the old group is disposed and a new one is centred
            // there.
            host.Execute("drag PCWorldViewController/ResourcesContainer/DepositGroupFlagBillboardLabelPrefab(Clone) 21 9");
            host.RunFrames(10);
            // The container is asked again because the moved area is a new group object, not the
            // original one.
            var moved = host.Context.Container.Resolve<PC.Buildings.PCDepositGroupManager>().Groups.Single();
            Assert.True(group.WasDisposed());
            Assert.Same(PCTerrainGridController.Instance.GetTile(10, 4), moved.SelectedArea.GetCenterTile());
        }

        [Fact]
        public void DepositsCloseTogetherShowOneMarkerWithTheirCount()
        {
            var host = GameHost.Boot(TextWriter.Null);
            ScavengeAround(host, "21 23");
            var flag = Object.FindObjectOfType<PCWorldViewController>().ActiveDepositGroupFlags.Values.Single();
            void HoverFlag()
            {
                // Puts the mouse over the projected centre of the flag's collider and waits ten
                // frames, so the hover shows the deposit markers of the flag.
                Input.mousePosition = Camera.main.WorldToScreenPoint(flag.GetComponent<Collider>().bounds.center);
                host.RunFrames(10);
            }
            HoverFlag();
            var ores = new[] { ViewAt(9, 11), ViewAt(11, 11) }.Select(WidgetOf).ToList();
            // Close in, both ore deposits at (9, 11) and (11, 11) show their own canvas.
            Assert.All(ores, h => Assert.True(h.MyCanvas.enabled));
            host.Execute("scroll -10");
            host.RunFrames(120);
            HoverFlag();
            // Zoomed out, the two deposits merge into one visible marker whose label overrides the
            // single count with "2".
            var shown = Assert.Single(ores, h => h.MyCanvas.enabled);
            Assert.Equal("2", shown.RootBillboard.LabelStringToOverrideByGroup);
            // The deposit at (10, 8) keeps its own marker while the two nearby ones merge.
            Assert.True(WidgetOf(ViewAt(10, 8)).MyCanvas.enabled);
            // Lowering the scrap limit to 1 through the set command makes the flag show its
            // warning icon after one frame.
            host.Execute("set ResourceAsset_Scrap.Data.Limit 1");
            host.RunFrames(1);
            Assert.True(flag.WarningIcon.activeSelf);
        }

        [Fact]
        public void EachDistrictHasALabelWithItsNameShownWithTheRanges()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var districts = host.Context.Container.Resolve<PCClusterManager>();
            var divider = districts.GetNewClustersDivider();
            // Two dividing points on column 7, at rows 0 and 15, plus the applied wall segments
            // split the map so that the test expects two districts.
            divider.TryAddDividingPoint(PCTerrainGridController.Instance.GetTile(7, 0));
            divider.TryAddDividingPoint(PCTerrainGridController.Instance.GetTile(7, 15));
            divider.ApplyWallSegments();
            // The divider is released after its walls are applied, before any frames run.
            districts.ReleaseNewClustersDivider();
            host.RunFrames(2);
            // The label root is hidden until the ToggleDistricts key is pressed.
            Assert.False(GameHost.Find("UIRoot/ClusterInfoBillboardsViewManager/ViewsRoot").activeInHierarchy);
            host.Execute("key ToggleDistricts");
            host.RunFrames(2);
            // Only labels bound to a cluster are kept; Unity's bool conversion of the Cluster
            // field drops unset or destroyed ones.
            var labels = Object.FindObjectsOfType<PCUIClusterInfoBillboard>().Where(b => b.Cluster).ToList();
            // Names are sorted on both sides, so the order of labels in the scene does not matter.
            Assert.Equal(districts.GetClusters().Select(c => c.GetClusterName()).OrderBy(n => n), labels.Select(b => b.GetComponentInChildren<TMPro.TMP_Text>().text).OrderBy(n => n));
            Assert.Equal(2, labels.Count);
            Assert.All(labels, b => Assert.DoesNotContain("canvas off", SceneDump.Write(b.gameObject)));
        }

        [Fact]
        public void TwoQuestConditionsOnOneTileShowTwoOnScreen()
        {
            GameHost.Boot(TextWriter.Null).RunFrames(2);
            // The quest tile marker's handler is keyed by the transform of the QuestTileBillboards
            // object, not by a structure view.
            var marker = Screen.ActiveBillboardHandlers[GameHost.Find("UIRoot/BillboardsView/TilesBillboardsController/QuestTileBillboards").transform];
            Assert.True(marker.MyCanvas.enabled);
            // Both quest conditions on the tile share one marker whose label shows the count, 2.
            Assert.Equal("2", marker.RootBillboard.Label.text);
            Assert.True(marker.RootBillboard.Label.gameObject.activeInHierarchy);
        }

        [Fact]
        public void WorkersOfTwoWorkforcesShowOnTheBuildingsWidget()
        {
            var host = GameHost.Boot(TextWriter.Null);
            // The workshop is placed at the centre of tile (9, 5) as a finished building, since
            // the last argument is true.
            var workshop = (PCBuildingInstance)Object.FindObjectOfType<PCWorldObjectController>().CreateNewStructure(host.Assets.All.OfType<PCBuilding>().Single(b => b.name == "Building_Workshop"),
                PCTerrainGridController.Instance.GetTile(9, 5).CenterPosition, 0, 0, 0f, true);
            var workforces = workshop.GetWorkforces();
            // The last skill row of each of the first two workforces gets 4 and 3 open slots, 7 in
            // all, and the bottom area text must end in "3/7".
            workforces[0].WorkforceSkillsSlots.Last().OpenSlots(4);
            workforces[1].WorkforceSkillsSlots.Last().OpenSlots(3);
            host.RunFrames(2);
            var bottom = WidgetOf(ViewAt(9, 5)).RootBillboard.BottomArea;
            Assert.True(bottom.gameObject.activeInHierarchy);
            Assert.EndsWith("3/7", bottom.GetValue.text);
        }
    }
}
