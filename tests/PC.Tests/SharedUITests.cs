/*
 * Drives shared UI from a freshly booted game through GameHost commands, frames and direct manager
 * calls: event windows, notifications and the task list, quests and chapters, onboarding, view
 * modes, the district transfer window, basic widgets and expeditions. Each test asserts on UI
 * text, visibility and manager state after a fixed number of frames, so the frame counts are part
 * of what is checked. Several tests first set up state through the DI container, for example
 * splitting the island into districts with Divide, and then act only through UI clicks and keys.
 * The path constants point at objects in the UIRoot hierarchy, so renaming any of them breaks the
 * lookups.
 */
using System.IO;
using System.Linq;
using PC.GameEvents;
using PC.Host;
using PC.Quests;
using PC.TechTree;
using PC.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// Group G: shared UI, districts, events, quests, each job driven from the start.
    /// </summary>
    public class SharedUITests
    {
        /// <summary>
        /// Path of the cloned choice rows; tests append [n] to pick the nth clone.
        /// </summary>
        private const string Choices = "UIRoot/EventView/WindowAnimator/ChoicesConatiner3/EventChoiceViewModel(Clone)";

        /// <summary>
        /// A new game at top speed until the event of data/ is due (tick 300).
        /// </summary>
        private static GameHost BootUntilEvent()
        {
            var host = GameHost.Boot(TextWriter.Null);
            // Top speed is selected before the 600 frames so the game reaches the event in that
            // many frames.
            host.Execute("click UIRoot/PCUIResourceTimeView/PlayFastForwardLevel2");
            host.RunFrames(600);
            return host;
        }

        /// <summary>
        /// Shorthand for resolving a manager from the host's DI container.
        /// </summary>
        private static T Resolve<T>(GameHost host) => host.Context.Container.Resolve<T>();

        [Theory]
        [InlineData("click " + Choices + "[1]", "Choice_Newcomers_Refuse")]
        [InlineData("key SecondEventChoice ConfirmEventChoice", "Choice_Newcomers_Refuse")]
        [InlineData("click UIRoot/EventView/DefaultGenericButtons/CloseButton/MyButton")]
        public void EventShowsItsChoicesWhenDueAndTheSecondIsAppliedOrItIsClosed(string command, params string[] choices)
        {
            var host = BootUntilEvent();
            var window = Object.FindObjectOfType<PCUIEventView>();
            Assert.True(window.IsShown);
            var buildings = GameHost.Find("UIRoot/BottomToolbarController/BuildingsToolbarView/BuildingCategoryToggle").GetComponent<UnityEngine.UI.Toggle>();
            // While the event window is open, the buildings category toggle cannot be used.
            Assert.False(buildings.interactable);
            Assert.Equal("Newcomers Refuse", GameHost.Find(Choices + "[1]").GetComponent<TMP_Text>().text);
            host.Execute("key JoystickButton0");
            host.Execute("key SecondEventChoice");
            // JoystickButton0 switches to gamepad input, and SecondEventChoice then moves the UI
            // selection to choice [1].
            Assert.Equal(GameHost.Find(Choices + "[1]"), UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            host.Execute($"hover {Choices}[1]");
            host.Execute("hover UIRoot/EventView/WindowAnimator/MainTextCanvas1");
            // Hovering the choice and then the main text clears the selected object, so the mouse
            // takes over from the gamepad selection.
            Assert.Null(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            host.Execute(command);
            host.RunFrames(30);
            Assert.Equal(choices, Resolve<PCGameEventsManager>(host).GetState().SelectedChoiceIds);
            // However the window is dismissed, no event stays active, the toolbar becomes usable
            // again and the window hides.
            Assert.Empty(Resolve<PCGameEventsManager>(host).GetState().ActiveEventInstances);
            Assert.True(buildings.interactable);
            Assert.False(window.IsShown);
        }

        [Fact]
        public void NotificationShowsAnimatesAndLeavesWhileTheTaskListKeepsIt()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.RunFrames(5);
            var notification = GameHost.Find("UIRoot/NotificationContainer/NotificationObject(Clone)");
            Assert.Equal("First Steps", notification.GetComponent<TMP_Text>().text);
            var fade = notification.GetComponent<CanvasGroup>();
            // Five frames in, the notification is partway through fading in: neither fully
            // transparent nor fully opaque.
            Assert.InRange(fade.alpha, 0.01f, 0.99f);
            host.RunFrames(60);
            Assert.Equal(1f, fade.alpha);
            host.RunFrames(240);
            // It is fully shown at frame 65 and fully faded out by frame 305.
            Assert.Equal(0f, fade.alpha);
            host.Execute("click UIRoot/NotifiactionToolbar/TaskListViewToggle/MyToggle");
            // The faded notification's quest still appears in the task list.
            Assert.Equal("First Steps", GameHost.Find("UIRoot/TasksAndIssuesView/ElementPrefab(Clone)").GetComponent<TMP_Text>().text);

            host.Execute("click UIRoot/PCUIResourceTimeView/PlayFastForwardLevel2");
            host.RunFrames(600);
            host.Execute("click " + Choices + "[0]");
            host.RunFrames(30);
            Resolve<PCTechTreeManager>(host).GetPerkById("Rubbish_Node").Unlock();
            Resolve<PCTechTreeManager>(host).GetPerkById("Sonar_Node").Unlock();
            host.RunFrames(1);
            // After the event choice and two perk unlocks, the task list holds these six entries
            // in this order.
            Assert.Equal(new[] { "Newcomers", "Rubbish", "Sonar", "Experience Academy", "First Steps", "District Promise" },
                GameHost.Find("UIRoot/TasksAndIssuesView").GetComponentsInChildren<TMP_Text>().Select(t => t.text));

            host.RunFrames(180);
            var notifications = Resolve<PC.Notifications.PCNotificationManager>(host);
            // Dismissing the newest notification and unlocking another perk leads to a new
            // notification being shown.
            notifications.Dismiss(notifications.Notifications.Last());
            Resolve<PCTechTreeManager>(host).GetPerkById("ScavengerSwimming_Node").Unlock();
            host.RunFrames(90);
            var reused = GameHost.Find("UIRoot/NotificationContainer").GetComponentsInChildren<TMP_Text>().Single(t => t.text == "Scavenger Swimming");
            // After 90 frames the new notification, found by its text, is fully visible.
            Assert.Equal(1f, reused.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void ObjectiveDoneShowsInTheQuestsViewAndTheChapterAfterTheQuestPausesUntilItsButton()
        {
            var host = BootUntilEvent();
            host.Execute("click " + Choices + "[0]");
            host.RunFrames(30);
            var objective = GameHost.Find("UIRoot/ActiveQuestsView/ElementPrefab(Clone)/ObjectToCreatePrefab(Clone)");
            // Choice [0] accepts the newcomers, and the objective row in the quests view is shown
            // with its toggle on.
            Assert.Equal("First Steps Newcomers", objective.GetComponent<TMP_Text>().text);
            Assert.True(objective.GetComponent<UnityEngine.UI.Toggle>().isOn);
            var camera = GameHost.Find("CameraTarget").transform;
            var start = camera.position;
            host.Execute("click UIRoot/ActiveQuestsView/ElementPrefab(Clone)/ShowOnMapButton");
            host.RunFrames(60);
            // Show on map moves the camera target away from where it started.
            Assert.NotEqual(start, camera.position);

            Resolve<PCTechTreeManager>(host).GetPerkById("Sonar_Node").Unlock();
            host.RunFrames(5);
            var chapter = Object.FindObjectOfType<PCUIChapterView>();
            var quests = Resolve<PCQuestManager>(host).GetState();
            Assert.True(chapter.IsShown);
            // Unlocking Sonar opens the chapter view and blocks quests, and game time does not
            // advance for the next 200 frames.
            Assert.True(quests.QuestsBlocked);
            int tick = host.TimeManager.GameCurrentTick;
            host.RunFrames(200);
            Assert.Equal(tick, host.TimeManager.GameCurrentTick);
            host.Execute("click UIRoot/ChapterView/ChapterTransitionHandler/MainButtonComponent");
            host.RunFrames(120);
            Assert.False(chapter.IsShown);
            Assert.False(quests.QuestsBlocked);
            // The chapter's main button closes the view, unblocks quests and lets the tick move
            // on.
            Assert.True(host.TimeManager.GameCurrentTick > tick);
            PCWindowTransitionEffect.Instance.ToggleWindowTransition(true);
            host.RunFrames(2);
            // The window transition is turned on and off, and the law tree toggle must still open
            // its view afterwards.
            PCWindowTransitionEffect.Instance.ToggleWindowTransition(false);
            host.RunFrames(120);
            host.Execute("click UIRoot/BottomToolbarController/GameFunctionsToolbar/LawTreeViewToggle/MyToggle");
            Assert.True(Object.FindObjectOfType<PCUILawTreeManager>(true).IsShown);
        }

        [Fact]
        public void OnboardingWindowShowsTheStepOfTheSequenceThatStartsAndEndsIt()
        {
            // The user preference is set before boot so onboarding runs; it is written to user
            // prefs and is not reset by this test.
            VM.VMUserPrefsManager.SetValue(PC.PCUserPrefsKeys.OnboardingSkippedKey, false);
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("key ToggleTechTree");
            Assert.Equal("Research perks in the tech tree.", GameHost.Find("UIRoot/OnboardingWindow").GetComponent<TMP_Text>().text);
            host.Execute("click UIRoot/OnboardingWindow");
            // Clicking the window closes it and ends the sequence; FindObjectOfType with true also
            // finds the inactive window.
            Assert.False(Object.FindObjectOfType<global::UI.PCUIOnboardingWindowController>(true).IsShown);
            Assert.Null(Resolve<PC.Onboarding.PCOnboardingSequenceManager>(host).GetState().CurrentSequence);
        }
        [Fact]
        public void LogisticActionsInUseShowOnTheViewsToolbarAndItsTogglesSwitchTheViewMode()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var logistic = Resolve<PC.Logistics.PCLogisticManager>(host).GetState();
            var factory = Resolve<VM.VMSerializableScriptableObject.VMGenericFactory>(host);
            var selection = Object.FindObjectOfType<PC.TerrainGrid.PCExplorationPointsSelectionController>();
            for (int i = 0; i < 3; i++)
            {
                var point = factory.Create<PC.Logistics.PCLogisticExplorationPoint>(logistic);
                // Each point gets its own tile, (1,1), (2,1) and (3,1), before it is selected.
                point.Initialize(new Vector2Int(1 + i, 1));
                selection.SelectExplorationPoint(point);
            }
            host.RunFrames(1);
            // With three points selected the label reads "3/5".
            Assert.Equal("3/5", GameHost.Find("UIRoot/ViewsView/ScavengeOrExploreHandler/LogisticActionsLeftLabel").GetComponent<TMP_Text>().text);
            var explore = Object.FindObjectOfType<PCUIExploreView>();
            Assert.True(explore.IsShown);
            selection.SelectExplorationPoint(null);
            host.RunFrames(120);
            // After deselecting, the explore view's game object is inactive within 120 frames.
            Assert.False(explore.gameObject.activeSelf);

            host.Execute("click UIRoot/ViewsView/ClustersViewToggle/MyToggle");
            Assert.True(ViewMode(EViewType.Clusters).IsActiveView());
            host.Execute("click UIRoot/ViewsView/DepositViewToggle/MyToggle");
            Assert.True(ViewMode(EViewType.DepositGroup).IsActiveView());
            Assert.False(ViewMode(EViewType.Clusters).IsActiveView());
            // Turning on the deposit view turns off the districts view and its toggle, so only one
            // view mode is active at a time.
            Assert.False(GameHost.Find("UIRoot/ViewsView/ClustersViewToggle/MyToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
        }

        /// <summary>
        /// View mode objects are found by the name "View " followed by the enum value.
        /// </summary>
        private static PCUIViewMode ViewMode(EViewType type) => GameHost.Find($"View {type}").GetComponent<PCUIViewMode>();

        [Fact]
        public void HoveringAResourceShowsItsStockInItsTooltip()
        {
            var host = GameHost.Boot(TextWriter.Null);
            // Setting the scrap amount directly updates the second resource row to "12".
            Resolve<PCResourceManager>(host).GetResource("Scrap").SetAmount(12);
            const string resource = "UIRoot/PCUIResourceTimeView/ResourceManagerViewModel/ElementPrefab(Clone)[1]";
            Assert.Equal("12", GameHost.Find(resource).GetComponent<TMP_Text>().text);
            host.Execute("hover " + resource);
            // Hovering the row fills its tooltip with the same stock.
            Assert.Equal("In Stock: 12", GameHost.Find(resource + "/View/ContentPrefab(Clone)/InStock").GetComponent<TMP_Text>().text);
        }
        private const string Transfer = "UIRoot/ClusterTransferView";

        /// <summary>
        /// Splits the island's district with a wall along x (the game's divider calls) and returns
        /// the districts.
        /// </summary>
        private static System.Collections.Generic.List<PCCluster> Divide(GameHost host, params int[] wallsAtX)
        {
            var districts = Resolve<PCClusterManager>(host);
            var grid = PC.TerrainGrid.PCTerrainGridController.Instance;
            foreach (var x in wallsAtX)
            {
                var divider = districts.GetNewClustersDivider();
                // The two points at y 0 and y 15 make a wall down column x; each wall uses a new
                // divider that is released after its segments are applied.
                divider.TryAddDividingPoint(grid.GetTile(x, 0));
                divider.TryAddDividingPoint(grid.GetTile(x, 15));
                divider.ApplyWallSegments();
                districts.ReleaseNewClustersDivider();
            }
            // Returns the manager's district list after every wall has been applied, so
            // Divide(host, 10, 5) gives three districts.
            return districts.GetClusters();
        }

        private static void ShowTransfer(GameHost host, PCCluster from, PCCluster to)
        {
            // Opens the transfer window the way the district controller does, and runs one frame
            // so it fills its rows.
            Object.FindObjectOfType<PCClusterController>().InvokeEventShowClusterTransfer(from, to);
            host.RunFrames(1);
        }

        [Fact]
        public void MovingOneCitizenOfATribeBetweenTwoDistrictsTransfersIt()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var districts = Divide(host, 8);
            var builders = districts[0].ClusterCitizenManager.Tribes[0];
            // The first tribe of the first district and its citizen count before the move, taken
            // through the same call as the check at the end.
            int before = districts[0].ClusterCitizenManager.GetCitizenOfTribeCount(builders, false);
            host.Execute("key ToggleDistricts");
            var from = Object.FindObjectsOfType<PC.WorldView.PCWorldViewCluster>().First(view => view.Cluster == districts[0]).transform;
            // The district's root billboard is the one whose data follows that district's world
            // view transform.
            var billboard = Object.FindObjectsOfType<PCUIRootBillboard>().First(b => b.BillboardData?.TransformToFollow == from).ParentBillboardHandler.transform;
            // The billboard's index among siblings of the same name gives the [n] that the drag
            // path needs.
            int index = billboard.parent.Cast<Transform>().Where(t => t.name == billboard.name).ToList().IndexOf(billboard);
            var to = districts[1].CenterTile.CenterPosition;
            // Invariant formatting keeps the decimal point in the coordinates whatever the
            // culture, so the drag command parses them.
            host.Execute(System.FormattableString.Invariant($"drag UIRoot/BillboardsView/{billboard.name}[{index}]/RootBillboard {to.x} {to.z}"));
            // Dropping the billboard on the second district opens the transfer window between the
            // two.
            Assert.Equal(new[] { "Harbour", "Hill" }, new[] { "ClusterOneNameHeader", "ClusterTwoNameHeader" }.Select(header => GameHost.Find($"{Transfer}/{header}").GetComponent<TMP_Text>().text));
            host.Execute($"click {Transfer}/TransferElement/ToClusterAddButton/MyButton");
            host.Execute($"click {Transfer}/AcceptButton");
            Assert.Equal(before - 1, districts[0].ClusterCitizenManager.GetCitizenOfTribeCount(builders, false));
            Assert.Equal(new[] { builders }, districts[1].ClusterCitizenManager.Tribes);
            // One citizen moves over, and the target district then holds that tribe and one
            // citizen only.
            Assert.Single(districts[1].ClusterCitizenManager.Citizens);
        }

        [Fact]
        public void WindowWithBlockingOverlayPausesWhileShownAndItsPopulatedRowsAreReused()
        {
            var host = GameHost.Boot(TextWriter.Null);
            Assert.Contains("ClusterInfoSidePanelView | not shown", host.Dump("UIRoot/ClusterInfoSidePanelView"));
            // With the pointer at x 1919 for 30 frames, the camera target moves to an x above 1.
            host.Execute("mouse 1919 500");
            host.RunFrames(30);
            Assert.True(GameHost.Find("CameraTarget").transform.position.x > 1f);
            var districts = Divide(host, 10, 5);
            var window = Object.FindObjectOfType<PCUIClusterTransferView>(true);
            ShowTransfer(host, districts[0], districts[1]);
            int tick = host.TimeManager.GameCurrentTick;
            host.RunFrames(30);
            // While the transfer window is shown, the game tick does not change and a blocking
            // overlay is active.
            Assert.Equal(tick, host.TimeManager.GameCurrentTick);
            Assert.True(PCUIBlockingOverlay.IsSomeActive());
            var rows = window.GetComponentsInChildren<PCUIClusterTransferElement>();
            // Two rows are filled for the first two districts.
            Assert.Equal(2, rows.Length);

            host.Execute($"click {Transfer}/CancelButton");
            host.RunFrames(30);
            // Cancelling hides the overlay and lets time run again.
            Assert.True(host.TimeManager.GameCurrentTick > tick);
            Assert.False(PCUIBlockingOverlay.IsSomeActive());

            // One citizen is moved by code so that districts[1] has someone to transfer from.
            districts[0].ClusterCitizenManager.TransferCitizens(districts[1], new System.Collections.Generic.List<System.Tuple<PC.Citizens.PCCitizenTribe, int>>
                { System.Tuple.Create(districts[0].ClusterCitizenManager.Tribes[0], 1) });
            ShowTransfer(host, districts[1], districts[2]);
            Assert.Equal(new[] { rows[0] }, window.GetComponentsInChildren<PCUIClusterTransferElement>());
            // The new window shows only the first row object, while both rows still exist as
            // children, one of them inactive, so rows are reused rather than rebuilt.
            Assert.Equal(2, window.GetComponentsInChildren<PCUIClusterTransferElement>(true).Length);
        }

        [Fact]
        public void BasicWidgetsShowTheirValuesAndTheirClicksReachTheirHandlers()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var districts = Divide(host, 8);
            ShowTransfer(host, districts[0], districts[1]);
            var to = GameHost.Find($"{Transfer}/CitizenClusterTwoLabel").GetComponent<PCUIBasicLabel>();
            // The target district starts with 0 citizens.
            Assert.Equal("0", to.GetValue.text);
            var from = GameHost.Find($"{Transfer}/TransferElement/FromClusterAddButton").GetComponent<PCUIBasicButton>();
            Assert.False(from.Button.interactable);
            // The from-side add button is disabled and drawn at 0.3 alpha because the target
            // district has nobody to move back.
            Assert.Equal(0.3f, from.GetComponentInChildren<CanvasGroup>().alpha);
            host.Execute($"click {Transfer}/TransferElement/ToClusterAddButton/MyButton");
            // Clicking the to-side add button raises the target label to 1.
            Assert.Equal("1", to.GetValue.text);

            const string toggle = "UIRoot/NotifiactionToolbar/TaskListViewToggle";
            host.Execute($"click {toggle}/MyToggle");
            // Clicking the basic toggle turns it on and shows the task list.
            Assert.True(GameHost.Find(toggle).GetComponent<PCUIBasicToggle>().Toggle.isOn);
            Assert.True(Object.FindObjectOfType<PCUITaskListView>().IsShown);
        }

        [Fact]
        public void ValueAnimatorCountsToItsValueAfterItsTime()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var count = GameHost.Find("UIRoot/NotifiactionToolbar/BottomLeftToolbarViewModel").GetComponent<TMP_Text>();
            host.RunFrames(2);
            Assert.Equal("0", count.text);
            host.RunFrames(40);
            // The counter reads 0 after two frames and reaches 1 after another 40.
            Assert.Equal("1", count.text);
        }
        [Fact]
        public void ExpeditionSetUpSendsItsCitizensAndItsReturnShowsWhatItBrought()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.RunFrames(10);
            var buildings = Resolve<PCBuildingManager>(host);
            var camp = buildings.Buildings.Find(b => b.Asset.Data.ID == "ScavengerCamp");
            // The scavenger camp is created directly on tile (5,5) so the expedition slot exists
            // without going through build mode.
            Object.FindObjectOfType<PCWorldObjectController>().CreateNewStructure(camp, PC.TerrainGrid.PCTerrainGridController.Instance.GetTile(5, 5).CenterPosition, 0, 0, 0, true);
            var slot = buildings.GetState().CreatedStructures.ExpeditionHandlersInstances[0].ExpeditionSlots[0];
            var district = Resolve<PCClusterManager>(host).GetClusters()[0].ClusterCitizenManager;
            int scrap = Resolve<PCResourceManager>(host).GetResourceAmount("Scrap");
            slot.PrepareExpedition();
            // The slot is prepared and then raised through the expedition slot event, which opens
            // the setup panel.
            Resolve<PCEventExpeditionSlot>(host).Invoke(slot);
            Assert.True(Object.FindObjectOfType<PCUIExpeditionSetupPanel>().IsShown);

            host.Execute("click UIRoot/PCUIExpeditionSetupPanel");
            host.RunFrames(10);
            Assert.Equal(2, slot.Members.Count);
            // Confirming the panel sends two members, and the district drops to 3 citizens.
            Assert.Equal(3, district.Citizens.Count);
            host.RunFrames(130);
            Assert.Equal(5, district.Citizens.Count);
            // After 130 more frames both come back, the district is at 5 again and scrap has gone
            // up by 6.
            Assert.Equal(scrap + 6, Resolve<PCResourceManager>(host).GetResourceAmount("Scrap"));
            Assert.True(Object.FindObjectOfType<PCUIExpeditionReturnView>().IsShown);
            Assert.Equal("6 Scrap", GameHost.Find("UIRoot/ExpeditionReturnView/ExpeditionReturnViewModel").GetComponent<TMP_Text>().text);
            host.Execute("click UIRoot/ExpeditionReturnView/DistrictsButton");
            // The districts button of the return view switches to the districts view mode.
            Assert.True(Object.FindObjectsOfType<PCUIViewMode>().First(view => view.Type == EViewType.Clusters).IsActiveView());
        }
    }
}
