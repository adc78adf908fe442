using System.IO;
using PC.Citizens;
using PC.Host;
using PC.TechTree;
using PC.UI;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// Group F: the tribes' windows, the citizens' panels and the tech and law trees, opened and
    /// worked from the HUD as a player does.
    /// </summary>
    public class TribesAndTreesTests
    {
        private const string Toolbar = "click UIRoot/BottomToolbarController/GameFunctionsToolbar/";
        private const string TechTree = "UIRoot/PCUITechTreeManager/ToggleGroup/";
        private const string LawTree = "UIRoot/PCUILawTreeManager/ToggleGroup/";

        private static bool Shown(string path) => GameHost.Find(path).activeInHierarchy;

        private static string Text(string path) => GameHost.Find(path).GetComponent<TMPro.TMP_Text>().text;

        /// <summary>
        /// CLAN: the tribes toggle opens the window on the first tribe with citizens, with its
        /// leader, traits and needs; its view button switches to the relations and back, its
        /// leader toggle to the leader change and back; a declined leader change keeps the
        /// leader, a candidate accepted shows as the new leader; the toggle closes it.
        /// </summary>
        [Fact]
        public void TribeWindowShowsTheFirstTribesLeaderTraitsAndNeeds()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var window = host.Context.Container.Resolve<PCUITribesInfoAndRelationsView>();
            host.Execute(Toolbar + "TribeInfoWindowToggle/MyToggle");
            Assert.True(window.IsShown);
            Assert.Equal("Builders", window.TribeSelected.Asset.Data.ID);
            const string summary = "UIRoot/PCUITribesInfoAndRelationsView/TribeInfoViewModel/";
            Assert.Equal("Mara", Text(summary + "BasicInfo/Title"));
            Assert.Equal("Diligent", Text(summary + "TraitsView/TraitIcons/0/Label"));
            Assert.Equal("Hungry", Text(summary + "IssuesView/NeedElementPrefab/StatusPrefab/Title"));
            Assert.Equal("2", Text(summary + "IssuesView/NeedElementPrefab/StatusPrefab/Value"));
            const string header = "UIRoot/PCUITribesInfoAndRelationsView/WindowHeader";
            host.Execute("click UIRoot/PCUITribesInfoAndRelationsView/ChangeWindowViewButton");
            Assert.Equal("Community", Text(header));
            host.Execute("click UIRoot/PCUITribesInfoAndRelationsView/ChangeWindowViewButton");
            Assert.Equal("Clan summary", Text(header));
            host.Execute("click UIRoot/PCUITribesInfoAndRelationsView/ChangeLeaderToggle");
            Assert.Equal("Change leader", Text(header));
            host.Execute("click UIRoot/PCUITribesInfoAndRelationsView/ChangeLeaderToggle");
            Assert.Equal("Clan summary", Text(header));
            host.Execute($"click {summary}ChangeLeaderButton/MyButton");
            Assert.Equal("Oskar", Text(summary + "LeaderSelect/LeaderSelectToggles/ElementPrefab(Clone)[1]"));
            host.Execute($"click {summary}LeaderSelect/LeaderSelectToggles/ElementPrefab(Clone)[1]");
            host.Execute($"click {summary}LeaderSelect/DeclineChangeButton");
            Assert.False(Shown(summary + "LeaderSelect"));
            Assert.Equal("Mara", Text(summary + "BasicInfo/Title"));
            host.Execute($"click {summary}ChangeLeaderButton/MyButton");
            host.Execute($"click {summary}LeaderSelect/LeaderSelectToggles/ElementPrefab(Clone)[1]");
            host.Execute($"click {summary}LeaderSelect/AcceptChangeButton");
            Assert.Equal("Oskar", Text(summary + "BasicInfo/Title"));
            host.Execute("click UIRoot/PCUITribesInfoAndRelationsView/NextClanButton");
            Assert.Equal("Ilse", Text(summary + "BasicInfo/Title"));
            host.Execute("click UIRoot/PCUITribesInfoAndRelationsView/PreviousClanButton");
            Assert.Equal("Oskar", Text(summary + "BasicInfo/Title"));
            host.Execute(Toolbar + "TribeInfoWindowToggle/MyToggle");
            Assert.False(window.IsShown);
        }

        /// <summary>
        /// TECH: a locked perk whose parent is unlocked is available; unlocking it spends its cost
        /// and its branch turns active; a perk of a locked parent, or one that costs more than the
        /// points left, stays locked.
        /// </summary>
        [Fact]
        public void TechTreeUnlocksAvailablePerksForTheirResearchCost()
        {
            var host = GameHost.Build(TextWriter.Null);
            ((PCTechTreePerkAsset)host.Assets.Find("Perk_ExperienceAcademy")).Data.ParentPerks.Add("ScavengerSwimming_Node");
            host.GameManager.StartNewGame();
            var techTree = host.Context.Container.Resolve<PCTechTreeManager>();
            host.Execute(Toolbar + "TechTreeViewToggle/MyToggle");
            host.Execute($"click {TechTree}Rubbish_Node/AvailableToUnlock");
            host.RunFrames(10);
            Assert.True(Shown(TechTree + "Sonar_Node/AvailableToUnlock"));
            Assert.True(Shown(TechTree + "ScavengerCampWater_Node/Locked"));
            Assert.True(Shown(TechTree + "Rubbish_Node->ExperienceAcademy_Node/Unavailable/Line"));
            int points = techTree.GetState().ResearchPoints;
            host.Execute($"click {TechTree}Sonar_Node/AvailableToUnlock");
            host.RunFrames(10);
            Assert.Equal(points - 20, techTree.GetState().ResearchPoints);
            Assert.True(Shown(TechTree + "Sonar_Node/Unlocked"));
            Assert.True(Shown(TechTree + "Rubbish_Node->Sonar_Node/Active/Line"));
            var window = host.Context.Container.Resolve<PCUITechTreeManager>();
            window.UnlockPerk(techTree.GetPerkById("ScavengerCampWater_Node"));
            window.UnlockPerk(techTree.GetPerkById("ScavengerSwimming_Node"));
            Assert.True(techTree.GetPerkById("ScavengerCampWater_Node").IsLocked());
            Assert.True(techTree.GetPerkById("ScavengerSwimming_Node").IsLocked());
            Assert.Equal(points - 20, techTree.GetState().ResearchPoints);
        }

        /// <summary>
        /// LAW: establishing a law spends its influence, shows it owned and raises its event once;
        /// suspending it shows it owned but out of force.
        /// </summary>
        [Fact]
        public void LawTreeEstablishesAndSuspendsALaw()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute(Toolbar + "LawTreeViewToggle/MyToggle");
            var node = GameHost.Find(LawTree + "Law_DistrictAdministration").GetComponent<PCUILawTreeNode>();
            int established = 0;
            node.EventLawEstablished.AddListener(() => established++);
            var label = GameHost.Find("UIRoot/PCUILawTreeManager/InfluenceLabel").GetComponent<TMPro.TMP_Text>();
            Assert.Equal("Influence: 10", label.text);
            Assert.True(Shown("UIRoot/PCUILawTreeManager/LawTreeProperties"));
            host.Execute($"click {LawTree}Law_DistrictAdministration/Available");
            host.RunFrames(10);
            Assert.Equal("Influence: 5", label.text);
            Assert.InRange(GameHost.Find(LawTree + "Law_DistrictAdministration/ImageToAnimateFillAmount").GetComponent<UnityEngine.UI.Image>().fillAmount, 0.01f, 0.99f);
            Assert.True(Shown(LawTree + "Law_DistrictAdministration/Owned"));
            Assert.Equal(1, established);
            host.Execute($"click {LawTree}Law_DistrictAdministration/Owned");
            host.RunFrames(10);
            Assert.True(Shown(LawTree + "Law_DistrictAdministration/OwnedInactive"));
            Assert.False(node.Law.IsLawInForce);
            // A law with no parent laws is locked while a law that excludes it is established.
            host.Execute("set Law_RestDays.Data.ParentLaws []");
            host.Execute("set Law_RestDays.Data.ExcludingLaws [\"Law_DistrictAdministration\"]");
            host.Execute($"click {LawTree}Law_DistrictAdministration/OwnedInactive");
            host.RunFrames(10);
            Assert.True(Shown(LawTree + "Law_RestDays/Locked"));
        }

        /// <summary>
        /// DEBUGTABLE: the population table has a row per tribe; the relations grid shows "x" where
        /// a tribe meets itself, and a value typed into a cell becomes that relation.
        /// </summary>
        [Fact]
        public void DebugTribeTableShowsPopulationAndEditsRelations()
        {
            var host = GameHost.Boot(TextWriter.Null);
            const string rows = "UIRoot/DebugTribeDynamicTableView/RowsRoot/RowPrefab(Clone)";
            host.Execute("click UIRoot/DebugTribeDynamicTableView/HeaderLabel");
            Assert.Equal("2", Text(rows + "[0]/RowElementPrefab(Clone)/PlaceholderText"));
            Assert.Equal("3", Text(rows + "[1]/RowElementPrefab(Clone)/PlaceholderText"));
            host.Execute("click UIRoot/DebugTribeDynamicTableView");
            Assert.Equal("x", Text(rows + "[1]/RowElementPrefab(Clone)[0]/PlaceholderText"));
            Assert.Equal("x", Text(rows + "[2]/RowElementPrefab(Clone)[1]/PlaceholderText"));
            Assert.Equal("50.00", Text(rows + "[1]/RowElementPrefab(Clone)[1]/PlaceholderText"));
            host.Execute($"type {rows}[1]/RowElementPrefab(Clone)[1]/InputFieldText 62");
            var tribes = host.Context.Container.Resolve<PCCitizenManager>().GetTribes();
            Assert.Equal(62f, tribes[0].GetRelations()[tribes[1]].GetValue());
        }

        /// <summary>
        /// RELATIONS: a recalculation of the relations opens the graph: a circle per populated
        /// tribe sized by its share of the citizens, and the relation with its change.
        /// </summary>
        [Fact]
        public void RelationsGraphShowsPopulationsAndTheRelationsChange()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("click UIRoot/DebugTribeDynamicTableView");
            host.Execute("click UIRoot/DebugTribeDynamicTableView/UpdateRelationsChanges");
            const string graph = "UIRoot/PCUITribesRelationsView/";
            Assert.Equal("53(+3)", Text(graph + "RelationsLinesRoot/RelationLine(Clone)/_Label/Value"));
            Assert.Equal("2", Text(graph + "TribesVisualizations/0/CitizensCount/Value"));
            float Size(int slot) => ((UnityEngine.RectTransform)GameHost.Find($"{graph}TribesVisualizations/{slot}/CircleRoot").transform).sizeDelta.x;
            Assert.Equal(134f, Size(0), 2);
            Assert.Equal(166f, Size(1), 2);
            Assert.Equal(70f, Size(2), 2);
            host.Execute("set Need_Food.Data.Lethal true");
            host.Execute("set Need_Food.Data.DecayPerTick 1");
            host.RunFrames(30);
            host.Execute("click UIRoot/ViewsView/TribesRealtionsViewToggle/MyToggle");
            host.Execute("click UIRoot/ViewsView/TribesRealtionsViewToggle/MyToggle");
            Assert.Equal(70f, Size(0), 2);
        }

        /// <summary>
        /// LINK: a link runs the executor of its destination: the tech tree opens on the perk and
        /// stays open, the law tree, the tribe window and the needs filter open on theirs, the
        /// toolbar link switches the buildings toolbar on, and a link with no id takes its asset's.
        /// </summary>
        [Fact]
        public void HyperlinksOpenTheWindowsOfTheirDestinations()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("click UIRoot/BottomToolbarController/HUDTribeButtons/InstantiateTransform/Builders");
            const string link = "UIRoot/BottomToolbarController/HyperlinkContainer/Hyperlink";
            var hyperlink = GameHost.Find(link).GetComponent<PCUIHyperlink>();
            void Follow(string asset, string id)
            {
                hyperlink.SetupHyperlink((PC.Hyperlinks.PCHyperlinkAsset)host.Assets.Find(asset), id);
                host.Execute("click " + link);
                host.RunFrames(5);
                host.EventSystem.SetSelectedGameObject(null);
            }
            Follow("Hyperlink_TechTreePerk", "Sonar_Node");
            var techTree = host.Context.Container.Resolve<PCUITechTreeManager>();
            Assert.True(techTree.IsShown);
            Assert.True(GameHost.Find(TechTree + "Sonar_Node").GetComponent<UnityEngine.UI.Toggle>().isOn);
            host.RunFrames(60);
            Assert.True(techTree.IsShown);
            Follow("Hyperlink_Law", "Law_RestDays");
            Assert.Contains("text \"Go to Laws\"", host.Dump(link));
            Assert.True(host.Context.Container.Resolve<PCUILawTreeManager>().IsShown);
            Assert.False(techTree.IsShown);
            Assert.True(GameHost.Find(LawTree + "Law_RestDays").GetComponent<UnityEngine.UI.Toggle>().isOn);
            Follow("Hyperlink_Tribe", "Fishers");
            var tribeWindow = host.Context.Container.Resolve<PCUITribesInfoAndRelationsView>();
            Assert.True(tribeWindow.IsShown);
            Assert.Equal("Fishers", tribeWindow.TribeSelected.Asset.Data.ID);
            Follow("Hyperlink_NeedFilter", "Hunger");
            Assert.True(Shown("UIRoot/NeedFilterView"));
            Follow("Hyperlink_Toolbar", "Storage");
            Assert.True(GameHost.Find("UIRoot/BottomToolbarController/BuildingsToolbarView/BuildingCategoryToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
            // A link with no id of its own goes to its asset's target.
            Follow("Hyperlink_TechTreePerk", null);
            Assert.True(techTree.IsShown);
        }

        /// <summary>
        /// LEADERS: a portrait for each active tribe, whose comment indicator shows while hovered;
        /// a click on one shows its leader's comment on the bottom toolbar, with the link the
        /// comment carries, until its time is up or a second click; in the law tree the leader
        /// comments on the chosen law, unasked on the law a link opens; a tribe gone from a
        /// loaded game takes its portrait away.
        /// </summary>
        [Fact]
        public void LeaderPortraitsShowTheirLeadersCommentsForTheirTime()
        {
            var host = GameHost.Boot(TextWriter.Null);
            const string portraits = "UIRoot/BottomToolbarController/HUDTribeButtons/InstantiateTransform/";
            const string comment = "UIRoot/BottomToolbarController/LeaderCommentViewModel";
            Assert.True(Shown(portraits + "Fishers"));
            host.Execute("hover " + portraits + "Builders");
            Assert.True(Shown(portraits + "Builders/CommentButtonIndicator"));
            host.Execute("hover " + portraits + "Fishers");
            Assert.False(Shown(portraits + "Builders/CommentButtonIndicator"));
            Assert.False(Shown("UIRoot/BottomToolbarController/HyperlinkContainer"));
            host.Execute("click " + portraits + "Builders");
            Assert.True(Shown(portraits + "Builders/TribeLeaderCommentView"));
            Assert.False(Shown(portraits + "Fishers/TribeLeaderCommentView"));
            Assert.Equal("We will build this place up, stone by stone.", Text(comment));
            host.Execute("click UIRoot/BottomToolbarController/HyperlinkContainer/Hyperlink");
            Assert.True(GameHost.Find("UIRoot/BottomToolbarController/BuildingsToolbarView/BuildingCategoryToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
            host.RunFrames(400);
            Assert.False(Shown(portraits + "Builders/TribeLeaderCommentView"));
            host.Execute("click " + portraits + "Builders");
            host.Execute("click " + portraits + "Builders");
            Assert.False(Shown(portraits + "Builders/TribeLeaderCommentView"));
            host.Execute(Toolbar + "LawTreeViewToggle/MyToggle");
            host.Execute($"click {LawTree}Law_ExtendedShift");
            host.Execute("click " + portraits + "Builders");
            Assert.Equal("Longer shifts will raise the walls faster.", Text(comment));
            host.Execute(Toolbar + "LawTreeViewToggle/MyToggle");
            Assert.False(Shown(portraits + "Builders/TribeLeaderCommentView"));
            host.Execute("click " + portraits + "Builders");
            GameHost.Find("UIRoot/BottomToolbarController/HyperlinkContainer/Hyperlink").GetComponent<PCUIHyperlink>()
                .SetupHyperlink((PC.Hyperlinks.PCHyperlinkAsset)host.Assets.Find("Hyperlink_Law"), "Law_ExtendedShift");
            host.Execute("click UIRoot/BottomToolbarController/HyperlinkContainer/Hyperlink");
            Assert.Equal("Longer shifts will raise the walls faster.", Text(comment));
            host.Execute(Toolbar + "LawTreeViewToggle/MyToggle");
            host.Execute("set Need_Food.Data.Lethal true");
            host.Execute("set Need_Food.Data.DecayPerTick 1");
            host.RunFrames(30);
            host.Execute("key PauseMenu");
            host.Execute("click UIRoot/PasueMenuController/Buttons/QuickSave");
            host.RunFrames(2);
            host.Execute("click UIRoot/PasueMenuController/Buttons/MainMenu");
            host.Execute("click MainMenu/PCUILoadGameWindowControllerForMainMenu/SlotsContainer/QuickSave/MyButton");
            Assert.True(Shown(portraits + "Builders"));
            host.RunFrames(200);
            Assert.Null(GameHost.Find(portraits + "Builders"));
        }

        /// <summary>
        /// NEEDS: the districts' statuses mode opens the needs filter, whose hunger toggle counts
        /// the hungry citizens of every tribe, or of the tribe chosen in its tribe filter.
        /// </summary>
        [Fact]
        public void NeedsFilterCountsHungryCitizensOfTheChosenTribes()
        {
            var host = GameHost.Boot(TextWriter.Null);
            const string filter = "UIRoot/NeedFilterView/";
            host.Execute(Toolbar + "DistrictsViewToggle/MyToggle");
            host.Execute("click UIRoot/ClusterInfoView/StatusesToggle");
            Assert.Equal("Hunger", Text(filter + "StatusCategoryTogglePrefab(Clone)[0]/Value"));
            Assert.Equal("5", Text(filter + "StatusCategoryTogglePrefab(Clone)[0]/NeedValueText"));
            host.Execute($"click {filter}TribeTogglePrefab(Clone)[1]/MyToggle");
            Assert.Equal("3", Text(filter + "StatusCategoryTogglePrefab(Clone)[0]/NeedValueText"));
        }
    }
}
