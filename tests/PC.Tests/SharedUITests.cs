using System.IO;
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
        private const string Choices = "UIRoot/EventView/WindowAnimator/ChoicesConatiner3/EventChoiceViewModel(Clone)";

        /// <summary>
        /// A new game at top speed until the event of data/ is due (tick 300).
        /// </summary>
        private static GameHost BootUntilEvent()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("click UIRoot/PCUIResourceTimeView/PlayFastForwardLevel2");
            host.RunFrames(600);
            return host;
        }

        private static T Resolve<T>(GameHost host) => host.Context.Container.Resolve<T>();

        [Theory]
        [InlineData("click " + Choices + "[1]")]
        [InlineData("key SecondEventChoice ConfirmEventChoice")]
        public void EventShowsItsChoicesWhenDueAndTheSecondIsApplied(string command)
        {
            var host = BootUntilEvent();
            var window = Object.FindObjectOfType<PCUIEventView>();
            Assert.True(window.IsShown);
            Assert.Equal("Newcomers Refuse", GameHost.Find(Choices + "[1]").GetComponent<TMP_Text>().text);
            host.Execute(command);
            host.RunFrames(30);
            Assert.Equal(new[] { "Choice_Newcomers_Refuse" }, Resolve<PCGameEventsManager>(host).GetState().SelectedChoiceIds);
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
            Assert.InRange(fade.alpha, 0.01f, 0.99f);
            host.RunFrames(60);
            Assert.Equal(1f, fade.alpha);
            host.RunFrames(240);
            Assert.Equal(0f, fade.alpha);
            host.Execute("click UIRoot/NotifiactionToolbar/TaskListViewToggle/MyToggle");
            Assert.Equal("First Steps", GameHost.Find("UIRoot/TasksAndIssuesView/ElementPrefab(Clone)").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void ObjectiveDoneShowsInTheQuestsViewAndTheChapterAfterTheQuestPausesUntilItsButton()
        {
            var host = BootUntilEvent();
            host.Execute("click " + Choices + "[0]");
            host.RunFrames(30);
            var objective = GameHost.Find("UIRoot/ActiveQuestsView/ElementPrefab(Clone)/ObjectToCreatePrefab(Clone)");
            Assert.Equal("First Steps Newcomers", objective.GetComponent<TMP_Text>().text);
            Assert.True(objective.GetComponent<UnityEngine.UI.Toggle>().isOn);

            Resolve<PCTechTreeManager>(host).GetPerkById("Sonar_Node").Unlock();
            host.RunFrames(5);
            var chapter = Object.FindObjectOfType<PCUIChapterView>();
            var quests = Resolve<PCQuestManager>(host).GetState();
            Assert.True(chapter.IsShown);
            Assert.True(quests.QuestsBlocked);
            int tick = host.TimeManager.GameCurrentTick;
            host.RunFrames(200);
            Assert.Equal(tick, host.TimeManager.GameCurrentTick);
            host.Execute("click UIRoot/ChapterView/ChapterTransitionHandler/MainButtonComponent");
            host.RunFrames(120);
            Assert.False(chapter.IsShown);
            Assert.False(quests.QuestsBlocked);
            Assert.True(host.TimeManager.GameCurrentTick > tick);
        }

        [Fact]
        public void OnboardingWindowShowsTheStepOfTheSequenceThatStartsAndEndsIt()
        {
            VM.VMUserPrefsManager.SetValue(PC.PCUserPrefsKeys.OnboardingSkippedKey, false);
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("key ToggleTechTree");
            Assert.Equal("Research perks in the tech tree.", GameHost.Find("UIRoot/OnboardingWindow").GetComponent<TMP_Text>().text);
            host.Execute("click UIRoot/OnboardingWindow");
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
                point.Initialize(new Vector2Int(1 + i, 1));
                selection.SelectExplorationPoint(point);
            }
            host.RunFrames(1);
            Assert.Equal("3/5", GameHost.Find("UIRoot/ViewsView/ScavengeOrExploreHandler/LogisticActionsLeftLabel").GetComponent<TMP_Text>().text);
            Assert.True(Object.FindObjectOfType<PCUIExploreView>().IsShown);

            host.Execute("click UIRoot/ViewsView/ClustersViewToggle/MyToggle");
            Assert.True(ViewMode(EViewType.Clusters).IsActiveView());
            host.Execute("click UIRoot/ViewsView/DepositViewToggle/MyToggle");
            Assert.True(ViewMode(EViewType.DepositGroup).IsActiveView());
            Assert.False(ViewMode(EViewType.Clusters).IsActiveView());
            Assert.False(GameHost.Find("UIRoot/ViewsView/ClustersViewToggle/MyToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
        }

        private static PCUIViewMode ViewMode(EViewType type) => GameHost.Find($"View {type}").GetComponent<PCUIViewMode>();

        [Fact]
        public void HoveringAResourceShowsItsStockInItsTooltip()
        {
            var host = GameHost.Boot(TextWriter.Null);
            Resolve<PCResourceManager>(host).GetResource("Scrap").SetAmount(12);
            const string resource = "UIRoot/PCUIResourceTimeView/ResourceManagerViewModel/ElementPrefab(Clone)[1]";
            Assert.Equal("12", GameHost.Find(resource).GetComponent<TMP_Text>().text);
            host.Execute("hover " + resource);
            Assert.Equal("In Stock: 12", GameHost.Find(resource + "/View/ContentPrefab(Clone)/InStock").GetComponent<TMP_Text>().text);
        }
    }
}
