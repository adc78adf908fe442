/*
 * Coordinates the in-game UI. It waits for the game manager to report that the game is ready, then
 * publishes itself as Instance, hands itself and the building details view to the terrain
 * selection controller, and initializes each child view in a fixed order. After that it fades out
 * a covering canvas group, starts or disables the prologue intro, and gives the rendering volume
 * handler a blur query. Each frame it caches whether any window is open and drives the billboards.
 * Other code calls it to hide groups of panels, show tooltips or ask which windows are shown, and
 * OnDestroy unbinds the child views and drops their references.
 */
using System;
using DG.Tweening;
using FMODUnity;
using PC.Citizens;
using PC.TerrainGrid;
using PC.WorldView;
using Sirenix.OdinInspector;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
	public class PCUIController : SerializedMonoBehaviour, IUIController
	{
		[Inject] private PCUILawTreeManager LawTree;
		[Inject] private PCUITextStylesController TextStylesController;
		[SerializeField] public PCUIHighlightAnimationsController AnimationsController;
		[SerializeField] private NotificationRuntimeHandler NotificationContainer;
		[SerializeField] private PCUIBottomLeftToolbar NotifiactionToolbar;
		[SerializeField] private PCUIBottomToolbarController BottomToolbarController;
		[SerializeField] public PCUINeedFilterView NeedFilterView;
		[SerializeField] public PCUIBillboardsView BillboardsView;
		
		[SerializeField] public PCUIEventView EventView;

		[SerializeField] public PCUIClusterInfoBillboardsManager ClusterInfoBillboardsViewManager;

		[SerializeField] public PCUIClustersView ClusterInfoView;

		[SerializeField] private PCUIPauseMenuController PasueMenuController;
		[SerializeField] private PCUISaveGameController SaveMenuController;
		[SerializeField] private PCUILoadGameController LoadMenuController;
		[SerializeField] private PCUISettingsWindowController SettingsWindowController;
		[SerializeField] private PCUIActiveQuestsView ActiveQuestsView;
		[SerializeField] private VMFixedTooltip MainTooltip;
		[SerializeField] private PCUIViewExpanded ScavengerCampSetupPanel;
		[SerializeField] private PCUIExpeditionReturnView ExpeditionReturnView;

		[field: SerializeField] public PCUIBuildingDetailsView StructureDetailsView4K { get; private set; }
		/// <summary>
		/// Resolves the lazily injected selection controller on first access. OnDestroy sets that
		/// field to null, so this must not be read after destruction.
		/// </summary>
		public bool IsDuringBuilding => TerrainGridSelectionController.Value.IsInBuildingMode(); 
		/// <summary>
		/// This and the next flag are written at the start of each Update, so readers see the
		/// window state as of this component's Update, not changes made later in the frame.
		/// </summary>
		public bool WasAnyWindowActiveThisFrame { get; set; }
		public bool WasAnySettingsWindowActiveThisFrame { get; set; }
		public bool AnimationForBlockPauseMenuActive { get; set; }

		/// <summary>
		/// Raised before the main tooltip is shown or hidden through ShowDefaultTooltip or
		/// HideDefaultTooltip. OnDestroy clears it.
		/// </summary>
		public System.Action DefaultTooltipChangedEvent;
		
		public bool IsUiHidden {get; set; }

		
		public PCResourceSet GetMaterialsForNewBuilds()
		{
			return TerrainGridSelectionController.Value.GetMaterialsForNewBuilds();
		}


		[SerializeField] public PC.ViewModels.PCScavengeViewModel ScavengeViewModel;

		[SerializeField] public PCUIScavengeView ScavengeView;

		[SerializeField] public PCUIExploreView ExploreView;

		[SerializeField] public PCUIPierTransportInstanceView PierTransportInstanceView;

		[field: SerializeField] public PCUIDebugTribeDynamicTableView DebugTribeDynamicTableView { get; private set; }


		[SerializeField] public PCUIGameOverView GameOverView;

		[SerializeField] public PCUIQuestsView QuestsView;

		[SerializeField] public global::UI.PCUIOnboardingWindowController OnboardingWindow;

		[SerializeField] public PCUIChapterView ChapterView;

		[SerializeField] public PCUIStorageTasksView StorageTasksView;
		[SerializeField] private PCUITaskListView TasksAndIssuesView;
		[SerializeField] private PCUIClusterInfoSidePanelView ClusterInfoSidePanelView;
		[SerializeField] private PCUIViewsView ViewsView;
		[SerializeField] private PCUIClusterTransferView ClusterTransferView;
		
		[SerializeField] private PCUIPrologueIntroController PrologueIntroController;
		public bool AnyTransitionWindowToggleActive => BottomToolbarController.AnyTransitionWindowToggleActive;
		
		/// <summary>
		/// Optional. Awake makes it fully opaque and Initialize fades it out, so every use checks
		/// it for null first.
		/// </summary>
		[SerializeField] private CanvasGroup FadeInCanvasGroup;
		
		/// <summary>
		/// Assigned in Initialize, Unassigned in OnDestroy
		/// </summary>
		public static PCUIController Instance;
		[Inject] private PCUITechTreeManager TechTree;
		[Inject] private PCUITribesInfoAndRelationsView TribesInfoAndRelationsView;
		
		[Inject] private IGameManager GameManager;
		[Inject] private LazyInject<PCTerrainGridSelectionController> TerrainGridSelectionController;
		[Inject] private ITimeManager TimeManager;
		[Inject] private PCDefaults Defaults;

		[Inject] private PCUIEventShowQuestsView EventShowQuestsView;

		/// <summary>
		/// Raised when the start fade-in completes, so it never fires when there is no
		/// FadeInCanvasGroup.
		/// </summary>
		public event Action EventUiRevealedOnStart;

		private void Awake()
		{
			IsUiHidden = false;
			AnimationForBlockPauseMenuActive = false;
			// Instance stays null until Initialize, so the billboard calls in Update and
			// LateUpdate do nothing before the game is ready.
			Instance = null;

			if (FadeInCanvasGroup != null)
			{
				FadeInCanvasGroup.gameObject.TrySetActive(true);
				FadeInCanvasGroup.alpha = 1;
			}

			// Unsubscribing first keeps the handler from being added twice. A started game, or one
			// already ready to play, initializes right away; otherwise initialization waits for
			// EventGameReadyToPlay.
			GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
			if (GameManager.IsGameStarted())
			{
				OnGameReadyToPlay();
			}
			else if (!GameManager.IsGameReadyToPlay())
			{
				GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
			}
			else
			{
				OnGameReadyToPlay();
			}
		}

		private void Update()
		{
			WasAnyWindowActiveThisFrame = AnyWindowActive();
			WasAnySettingsWindowActiveThisFrame = AnySettingsWindowActive();
			// Only the published instance drives the billboards, so a controller that is not yet
			// initialized, or a second controller, leaves them alone.
			if (Instance == this)
			{
				BillboardsView.PCUpdate();
			}
		}

		/// <summary>
		/// The billboards follow the world after every update of the frame has moved it.
		/// </summary>
		private void LateUpdate()
		{
			if (Instance == this)
			{
				BillboardsView.PCLateUpdate();
			}
		}
		
		private void OnDestroy()
		{
			// Cleared only if this object is the published instance, so destroying another
			// controller does not unpublish the current one.
			if (Instance == this)
			{
				Instance = null;
			}
			
			// Each child view is unbound or uninstalled before its reference is set to null.
			ChapterView.UnbindFromEvent();
			GameOverView.UnbindFromEvents();
			GameOverView = null;
			PasueMenuController.UnbindFromEvents();
			PasueMenuController = null;
			ClusterInfoView.Unbind();
			ClusterInfoView = null;
			ChapterView.Unbind();
			ChapterView = null;
			TribesInfoAndRelationsView.Unbind();
			TribesInfoAndRelationsView = null;
			EventView.Uninstall();
			EventView = null;
			StructureDetailsView4K.Uninstall();
			StructureDetailsView4K = null;
			ScavengeView.Uninstall();
			ScavengeView = null;
			ExploreView.Uninstall();
			ExploreView = null;
			StorageTasksView.Uninstall();
			StorageTasksView = null;
			PierTransportInstanceView.Uninstall();
			PierTransportInstanceView = null;
			ClusterInfoSidePanelView.Uninstall();
			ClusterInfoSidePanelView = null;
			SaveMenuController.Uninstall();
			SaveMenuController = null;
			QuestsView.Uninstall();
			QuestsView = null;
			ExpeditionReturnView.Uninstall();
			ExpeditionReturnView = null;
			SettingsWindowController.Uninstall();
			SettingsWindowController = null;
			OnboardingWindow.Uninstall();
			OnboardingWindow = null;
			ScavengerCampSetupPanel.Uninstall();
			ScavengerCampSetupPanel = null;
			BottomToolbarController.Uninstall();
			BottomToolbarController = null;
			TechTree.Uninstall();
			TechTree = null;
			LawTree.Uninstall();
			MainTooltip = null;
			TerrainGridSelectionController = null;
			DefaultTooltipChangedEvent = null;
			// Also unsubscribes when Awake subscribed but the game never became ready, so the
			// handler cannot run on a destroyed object.
			GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
			EventUiRevealedOnStart = null;
		}

		private void OnGameReadyToPlay()
		{
			// Passes this handler to the game manager for removal, both when it came from the
			// ready event and when Awake called it directly, then initializes.
			GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);
			Initialize();
		}
		
		private void Initialize()
		{
			// Published first, so Update and LateUpdate start driving the billboards from the next
			// frame on.
			Instance = this;

			// Each step is handed to VMDebug.Try with this GameObject and a label. Steps written
			// as method groups, such as NeedFilterView.Initialize, bind their target when the
			// argument is built, before VMDebug.Try runs. Lambda steps read the field only when
			// they are invoked.
			VMDebug.Try(gameObject, nameof(TerrainGridSelectionController.Value), () => TerrainGridSelectionController.Value.UIController = this);
			VMDebug.Try(gameObject, nameof(TerrainGridSelectionController.Value), () => TerrainGridSelectionController.Value.BuildingDetailsView = StructureDetailsView4K);
			VMDebug.Try(gameObject, nameof(StructureDetailsView4K), () => StructureDetailsView4K.Initialize(this));
			VMDebug.Try(gameObject, nameof(ScavengeView), () => ScavengeView.Initialize());
			VMDebug.Try(gameObject, nameof(ExploreView), () => ExploreView.Initialize());
			VMDebug.Try(gameObject, nameof(PierTransportInstanceView), () => PierTransportInstanceView.Initialize());
			// NeedFilterView is initialized before ClusterInfoView, NotifiactionToolbar and
			// ViewsView, which each receive it in their own Initialize.
			VMDebug.Try(gameObject, nameof(NeedFilterView), NeedFilterView.Initialize);
			VMDebug.Try(gameObject, nameof(ClusterInfoView), () => ClusterInfoView.Initialize(NeedFilterView));
			VMDebug.Try(gameObject, nameof(BillboardsView), BillboardsView.Initialize);
			VMDebug.Try(gameObject, nameof(DebugTribeDynamicTableView), DebugTribeDynamicTableView.Initialize);
			VMDebug.Try(gameObject, nameof(AnimationsController), AnimationsController.Initialize);
			VMDebug.Try(gameObject, nameof(NotificationContainer), () => NotificationContainer.Initialize());
			VMDebug.Try(gameObject, nameof(NotifiactionToolbar), () => NotifiactionToolbar.Initialize(NeedFilterView));
			VMDebug.Try(gameObject, nameof(ViewsView), () => ViewsView.Initialize(NeedFilterView));
			VMDebug.Try(gameObject, nameof(ClusterTransferView), ClusterTransferView.Initialize);
			// BottomToolbarController receives this controller, and
			// AnyTransitionWindowToggleActive later reads its state.
			VMDebug.Try(gameObject, nameof(BottomToolbarController), () => BottomToolbarController.Initialize(this));
			VMDebug.Try(gameObject, nameof(ClusterInfoBillboardsViewManager), ClusterInfoBillboardsViewManager.Initialize);
			VMDebug.Try(gameObject, nameof(ExpeditionReturnView), ExpeditionReturnView.Initialize);
			VMDebug.Try(gameObject, nameof(PasueMenuController), PasueMenuController.Initialize);
			VMDebug.Try(gameObject, nameof(SettingsWindowController), SettingsWindowController.Initialize);
			VMDebug.Try(gameObject, nameof(GameOverView), GameOverView.Initialize);
			VMDebug.Try(gameObject, nameof(ChapterView), ChapterView.Initialize);
			VMDebug.Try(gameObject, nameof(StorageTasksView), StorageTasksView.Initialize);
			VMDebug.Try(gameObject, nameof(EventShowQuestsView), EventShowQuestsView.Invoke);
			VMDebug.Try(gameObject, nameof(ActiveQuestsView), ActiveQuestsView.Initialize);
			// Dynamic font atlases are reset before the font asset for the current language is
			// chosen.
			TextStylesController.ResetDynamicAtlases();
			TextStylesController.SetFontAssetBasedOnCurrentLanguage();
			if (FadeInCanvasGroup != null)
			{
				// The fade starts after a 0.1 second delay. Ignoring time scale lets both the
				// delay and the fade run even when the game's time scale is zero.
				LeanTween.delayedCall(0.1f, FadeInTween).setIgnoreTimeScale(true);
			}
			
			// The prologue sequence runs only while the game tick is still below the intro delay.
			// With IntroDelayTicks of 100, tick 40 starts it, while tick 100 or later disables the
			// prologue object.
			var currentTick = TimeManager.GameCurrentTick;
			var introDelayTicks = Defaults.IntroDelayTicks();
			if (currentTick < introDelayTicks)
			{
				PrologueIntroController.CheckGameStartStateAndInitiateUiSequence();
			}
			else
			{
				PrologueIntroController.gameObject.SetActive(false);
			}

			// Passes the method itself, not its current result, so the handler can query the blur
			// state whenever it needs it.
			PCRenderingVolumeHandler.Instance.AnyWindowWithBlurActive = AnyWindowWithBlurActive;
		}

		private void FadeInTween()
		{
			// Fades alpha from 1, as set in Awake, to 0 over 3 seconds regardless of time scale.
			// On completion it raises EventUiRevealedOnStart and then deactivates the canvas
			// group's object.
			LeanTween.alphaCanvas(FadeInCanvasGroup, 0, 3f).setOnComplete(()=>
			{
				InvokeEventUiRevealedOnStart();
				FadeInCanvasGroup.gameObject.TrySetActive(false);
			}).setIgnoreTimeScale(true);
		}
		
		private void InvokeEventUiRevealedOnStart()
		{
			EventUiRevealedOnStart?.Invoke();
		}
		
		/// <summary>
		/// Hides each of the three view panels only if it is currently shown.
		/// </summary>
		public void HideViewPanels()
		{
			if(NeedFilterView.IsShown)
			{
				NeedFilterView.Hide();
			}

			if(ClusterInfoView.IsShown)
			{
				ClusterInfoView.HideClustersView();
			}

			if(ScavengerCampSetupPanel.IsShown)
			{
				ScavengerCampSetupPanel.Hide();
			}
		}

		/// <summary>
		/// The panel whose GameObject equals caller stays open. With the default null caller, all
		/// three panels get HideContent. The instant flag is passed through unchanged.
		/// </summary>
		public void HideInfoPanels(GameObject caller = null, bool instant = false)
		{
			if (StorageTasksView.gameObject != caller)
			{
				StorageTasksView.HideContent(instant);
			}
			
			if (TasksAndIssuesView.gameObject != caller)
			{
				TasksAndIssuesView.HideContent(instant);
			}
			
			if (ClusterInfoSidePanelView.gameObject != caller)
			{
				ClusterInfoSidePanelView.HideContent(instant);
			}
		}
		
		/// <summary>
		/// Hides the laws, technologies and tribes windows, except the one named by
		/// windowToRemainShown; None hides all three. A window whose reference tests false is
		/// skipped.
		/// </summary>
		public void HideWindows(IUIController.EWindowTypeToNotHide windowToRemainShown = IUIController.EWindowTypeToNotHide.None)
		{
			if (LawTree && windowToRemainShown != IUIController.EWindowTypeToNotHide.Laws)
			{
				LawTree.Hide();
			}
			

			if (TechTree && windowToRemainShown != IUIController.EWindowTypeToNotHide.Technologies)
			{
				TechTree.Hide();
			}
			

			if (TribesInfoAndRelationsView && windowToRemainShown != IUIController.EWindowTypeToNotHide.TribesInfoAndRelations)
			{
				TribesInfoAndRelationsView.Hide();
			}
		}
		
		public void DeselectWorldObject()
		{
			TerrainGridSelectionController.Value.DeselectCurrent();
		}

		public void OnDefaultTooltipChangedEvent()
		{
			DefaultTooltipChangedEvent?.Invoke();
		}

		/// <summary>
		/// Raises the change event, hides the main tooltip and tells the selection controller to
		/// cancel showing a building tooltip.
		/// </summary>
		public void HideDefaultTooltip()
		{
			OnDefaultTooltipChangedEvent();
			MainTooltip.HideTooltip();
			TerrainGridSelectionController.Value.CancelShowTooltipForBuilding();
		}

		/// <summary>
		/// The event is raised before the tooltip is shown, and the content is filled after
		/// ShowTooltip through its VMDescriptiveTooltipContent. Each text defaults to empty.
		/// </summary>
		public void ShowDefaultTooltip(string title = "", string additionalInfo = "", string header = "",
			string description = "")
		{
			OnDefaultTooltipChangedEvent();
			MainTooltip.ShowTooltip();
			MainTooltip.Content<VMDescriptiveTooltipContent>().Setup(title, additionalInfo, header, description);
		}
		
		public void OpenTribeWindow(PCCitizenTribe tribe)
		{
		}
		
		/// <summary>
		/// The event view counts only when it is shown and also active and enabled; the other six
		/// windows are checked by IsShown alone. Save, load, quest, onboarding and chapter views do
		/// not count here.
		/// </summary>
		public bool AnyWindowActive()
		{
			if (EventView.IsShown && EventView.isActiveAndEnabled)
			{
				return true;
			}

			if (TechTree.IsShown)
			{
				return true;
			}

			if (LawTree.IsShown)
			{
				return true;
			}

			if (TribesInfoAndRelationsView.IsShown)
			{
				return true;
			}

			if (PasueMenuController.IsShown)
			{
				return true;
			}

			if (SettingsWindowController.IsShown)
			{
				return true;
			}
			
			if (GameOverView.IsShown)
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Only the tech tree, law tree and tribes views count as fullscreen.
		/// </summary>
		public bool AnyFullscreenWindowActive()
		{
			if (TechTree.IsShown)
			{
				return true;
			}

			if (LawTree.IsShown)
			{
				return true;
			}

			if (TribesInfoAndRelationsView.IsShown)
			{
				return true;
			}

			return false;
		}

		public bool IsChapterViewActive()
		{
			return ChapterView.IsShown;
		}

		public bool TribesAndRelationsActive()
		{
			return TribesInfoAndRelationsView.IsShown;
		}
		
		public bool AnySettingsWindowActive()
		{
			return SettingsWindowController.IsShown;
		}
		
		/// <summary>
		/// True when either the save menu or the load menu is shown.
		/// </summary>
		public bool SaveOrLoadMenuActive()
		{
			return SaveMenuController.IsShown || LoadMenuController.IsShown;
		}
		
		public bool PauseMenuActive()
		{
			return PasueMenuController.IsShown;
		}
		
		public bool EventWindowActive()
		{
			return EventView.IsShown;
		}
		
		/// <summary>
		/// Returns true when a settings window is shown while the camera is not in its graphics
		/// settings view, or when a save or load menu or the event window is shown. For example,
		/// settings open with IsGraphicSettingsView true and no other menu gives false.
		/// </summary>
		public bool AnyWindowWithBlurActive()
		{
			if (RTS_Camera.Instance.IsGraphicSettingsView || !AnySettingsWindowActive())
			{
				if (!SaveOrLoadMenuActive())
				{
					if (!EventWindowActive())
					{
						return false;
					}
				}
			}

			return true;
		}
		
		public bool QuestWindowActive()
		{
			return QuestsView.IsShown;
		}
		
		public bool OnboardingWindowActive()
		{
			return OnboardingWindow.IsShown;
		}

		public void ToggleUiWithKeyboardInputsEnabled()
		{
			// Passing true makes the search include inactive objects. When no toggle exists,
			// nothing happens.
			var visibilityToggle = FindObjectOfType<PCUIVisibilityToggle>(true);
			if(visibilityToggle)
			{
				visibilityToggle.Toggle();
				visibilityToggle.ResetInputContext();
			}
		}
		
		/// <summary>
		/// currentStructure is filled from the details view even when the panel is hidden, so
		/// callers need to check the return value before using it.
		/// </summary>
		public bool IsBuildingPanelActive(out PCStructureInstance currentStructure)
		{
			currentStructure = StructureDetailsView4K.CurrentStructureInstance;
			return StructureDetailsView4K.IsShown;
		}
	}
}
