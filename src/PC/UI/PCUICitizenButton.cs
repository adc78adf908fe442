/*
 * Drives one citizen slot in a building's workforce UI: it shows who fills the slot, their state,
 * skill and activity progress, and raises events that let listeners lock or unlock it. Initialize
 * wires pointer and click actions once. SetCitizen binds a citizen, building, placement predicate
 * and required skill, subscribes to citizen, cluster and skill events, and registers matching
 * unsubscriptions through EventClearCallbacks so ClearCallbacks can undo them before the next
 * binding. Refresh works out State from the citizen's position and the predicate, then one
 * SetSlotTo* method restyles the background, tooltip, icons and overlay and raises
 * EventSlotStateChanged. LateUpdate separately drives the progress filler and the spinning looper
 * each frame from production cycles, warehouse transport or healthcare activities.
 */
using PC;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Positions;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
	public class PCUICitizenButton : PCUIBasicButton
	{
		// Properties --------------------
		public event Action<PCUICitizenButton> EventSlotHovered;
		public event Action<PCUICitizenButton> EventSlotHoverEnded;
		public event Action<PCUICitizenButton> EventSlotUnlocked;
		public event Action<PCUICitizenButton> EventSlotLocked;
		public event Action<PCUICitizenButton> EventSlotStateChanged;

		/// <summary>
		/// Refresh only switches a bound, not-locked citizen between Waiting and Used; Unlocked and
		/// Locked come from SetInitialLock, SetLock, or SetCitizen with a null citizen.
		/// </summary>
		public enum SlotState
		{
			Unlocked,
			Used,
			Waiting,
			Locked
		}

		[Inject] PCUICitizenIconsVisualDefinition CitizenVisualDefinition;
		[Inject] PCCitizenManager CitizenManager;
		[SerializeField] Image HoverIcon;
		[SerializeField] Image OverlayImage;
		public SlotState State;
		/// <summary>
		/// Read by SetVisuals: a locked slot shows LockedSlotIcon instead of EmptySlotIcon only
		/// when this is set and the button is not interactable.
		/// </summary>
		public bool ShowLockedSlotIconForNonInteractable = false;
		PCCitizen Citizen;
		PCCitizenPositionChangeOrder IncomingCitizenOrder;
		[SerializeField] PCUICitizenTribeIdeologyEmblem Emblem;
		[SerializeField] VMFixedTooltip Tooltip;
		bool Initialized;
		public bool TooltipActive = true;
		bool ShowIcon = false;
		[SerializeField] float DisabledCanvasAlpha = 0.2f;
		/// <summary>
		/// Placement test supplied by SetCitizen; when null, Refresh treats the citizen as not at
		/// place, so the slot shows Waiting.
		/// </summary>
		Func<PCCitizen, bool> IsOnPlace = null;
		PCCitizenSkill RequiredSkill = null;
		PCClusterCitizenManager ClusterCitizenManager;

		[SerializeField] Image ActivityFiller = default;
		[SerializeField] GameObject ActivityLooperMask = default;
		[SerializeField] Image ActivityLooperIcon = default;
		[SerializeField] GameObject SkillMarker = default;
		[SerializeField] Image SkillMarkerBackground = default;
		[SerializeField] Image SkillMarkerIcon = default;

		PCBuildingInstance BuildingInstance = default;

		/// <summary>
		/// Set only when the building's active function provides shelter citizens; it is passed to
		/// the empty-slot tooltip.
		/// </summary>
		IPCBuildingFunctionModuleShelterCitizensHolderProvider ShelterInstance = default;

		// Methods -----------------------
		public override void Initialize(bool initializeCanvasGroup = false)
		{
			// Later calls return here, and the -= before each += also keeps a handler from being
			// attached twice.
			if (Initialized) return;
			base.Initialize(initializeCanvasGroup);
			Initialized = true;
			SimpleClickAction -= SlotClick;
			SimpleClickAction += SlotClick;
			OnPointerEnterAction -= SlotHover;
			OnPointerEnterAction += SlotHover;
			OnPointerExitAction -= EndHover;
			OnPointerExitAction += EndHover;
			Tooltip.Content<PCUITooltipContentWorkforceCitizen>().Initialize();
			HoverIcon.gameObject.SetActive(false);
			SetIconActive(false);
			ShowIcon = false;
		}

		public void SetInitialLock(bool locked = false)
		{
			State = locked ? SlotState.Locked : SlotState.Unlocked;
		}

		/// <summary>
		/// Deferred lookup used when the building's cluster was not yet assigned at bind time.
		/// </summary>
		private void OnClusterSet() => ClusterCitizenManager = BuildingInstance.ClusterInfo.Cluster.ClusterCitizenManager;

		public void SetCitizen(PCCitizen citizen, PCBuildingInstance buildingInstance, Func<PCCitizen, bool> isOnPlace, PCCitizenSkill requiredSkill)
		{

			// Runs the previous binding's cleanups and nulls Citizen and RequiredSkill first;
			// OnClearCallbacks is then registered so the next clear detaches this binding's
			// citizen and manager events.
			ClearCallbacks();
			EventClearCallbacks += OnClearCallbacks;

			BuildingInstance = buildingInstance;

			if (BuildingInstance && BuildingInstance.ActiveFunction is IPCBuildingFunctionModuleShelterCitizensHolderProvider shelter)
				ShelterInstance = shelter;
			else
				ShelterInstance = null;

			if (BuildingInstance && BuildingInstance.ClusterInfo)
			{
				if (BuildingInstance.ClusterInfo.Cluster)
				{
					ClusterCitizenManager = BuildingInstance.ClusterInfo.Cluster.ClusterCitizenManager;
				}
				else
				{
					// Cluster not assigned yet: the manager is looked up and the slot refreshed
					// once it is. OnClusterSet is added before Refresh, so Refresh already sees
					// the manager. The lambda removes both handlers on the next clear.
					BuildingInstance.ClusterInfo.EventClusterSet += OnClusterSet;
					BuildingInstance.ClusterInfo.EventClusterSet += Refresh;
					EventClearCallbacks += () =>
					{
						BuildingInstance.ClusterInfo.EventClusterSet -= OnClusterSet;
						BuildingInstance.ClusterInfo.EventClusterSet -= Refresh;
					};
				}
			}

			Citizen = citizen;
			IsOnPlace = isOnPlace;
			RequiredSkill = requiredSkill;
			if (Citizen != null)
			{
				State = SlotState.Used;
				// The skill marker shows the required skill's icon only when the citizen's tribe
				// has that skill; otherwise it is hidden.
				SetSkillIcon(requiredSkill != null && Citizen.Tribe.TribeSkills.HasSkill(requiredSkill) ? requiredSkill.Asset.GetIcon : null);
				Citizen.EventNonSerializedCitizenStateChanged += Refresh;
				Citizen.EventDeath += Refresh;
			}
			else
			{
				// An empty slot starts as Locked and listens for idle-count changes so its empty
				// tooltip stays current.
				State = SlotState.Locked;
				if (ClusterCitizenManager)
				{
					ClusterCitizenManager.EventIdleCitizenCountChanged -= OnCitizenIdleCountChangedEvent;
					ClusterCitizenManager.EventIdleCitizenCountChanged += OnCitizenIdleCountChangedEvent;
				}
			}
			if (CitizenManager)
			{
				// Removing before adding keeps one subscription across repeated SetCitizen calls.
				CitizenManager.GetState().EventSkillLevelChanged -= OnSkillLevelChanged;
				CitizenManager.GetState().EventSkillLevelChanged += OnSkillLevelChanged;
			}
			Refresh();
		}

		public override void SetInteractable(bool interactable)
		{
			base.SetInteractable(interactable);
			Refresh();
		}

		public void LateUpdate()
		{
			bool pass = false;
			// Working branch: a bound citizen with no incoming order, in an unlocked slot, who is
			// not idle and is at the workplace. Otherwise, only need activities can show progress.
			if (Citizen != null && !IncomingCitizenOrder && !IsLocked() && !Citizen.IsIdle() && Citizen.IsInWorkplace())
			{
				PCCitizenWorkforce currentWorkforce = Citizen.GetCurrentWorkforce();
				bool showTransferInProgress = false;
				bool showTransfer = false;
				float transferProgress = 0;

				// The provider defaults to the workplace's provider and is replaced by the current
				// workforce's provider when there is one.
				var workplaceWorkforceProvider = Citizen.Workplace.GetWorkforceProvider();
				var workforceProvider = workplaceWorkforceProvider;
				if (currentWorkforce != null)
				{
					workforceProvider = currentWorkforce.GetWorkforceProvider();
				}

				// PRODUCTION PROGRESS
				PCProductionCycle cycleData = null;
				// The production cycle comes from the provider itself, or from the building's
				// active function as a client or as a production provider's submodule. A warehouse
				// has no cycle and uses transport progress instead.
				if (workforceProvider != null)
				{
					if (workforceProvider is IProductionClient)
					{
						cycleData = (workforceProvider as IProductionClient).GetProductionCycle();
					}
					else if (workforceProvider is PCBuildingInstance)
					{
						var workplaceInstance = workforceProvider as PCBuildingInstance;
						if (workplaceInstance.ActiveFunction is IProductionClient)
						{

							cycleData = (workplaceInstance.ActiveFunction as IProductionClient).GetProductionCycle();
						}
						else if (workplaceInstance.ActiveFunction is IPCBuildingFunctionModuleProductionProvider)
						{
							cycleData = (workplaceInstance.ActiveFunction as IPCBuildingFunctionModuleProductionProvider)
								.GetProductionSubmodule()
								.GetProductionCycle();
						}
						else if (workplaceInstance.ActiveFunction is PCBuildingFunctionResourceWarehouse)
						{

							showTransfer = true;
							if (Citizen.PositionManager.PositionChangeCommand &&
								Citizen.PositionManager.PositionChangeCommand.IsRunning &&
								Citizen.PositionManager.PositionChangeCommand.Order) //transport only if order for a reason
							{
								showTransferInProgress = true;
								var storageWorkplace = (workplaceInstance.ActiveFunction as PCBuildingFunctionResourceWarehouse);
								// Transport progress is shown only when the warehouse request
								// handler's workforce is this citizen's workplace.
								if (storageWorkplace.RequestHandler.Workforce == Citizen.Workplace)
								{
									transferProgress = Citizen.PositionManager.PositionChangeCommand.GetProgress();

									// The trip is split in halves: an order heading to the
									// provider's logistic point maps to 0.5–1, any other order to
									// 0–0.5. For example, a command progress of 0.4 gives 0.7 or
									// 0.2.
									if (Citizen.PositionManager.PositionChangeCommand.Order.LogisticPointDestination == workforceProvider.LogisticPoint)
                                    {
										transferProgress = 0.5f + 0.5f * transferProgress;
									}
									else
                                    {
										transferProgress *= 0.5f;
									}
								}
							}
						}

					}
				}

				// Priority: transfer progress above zero, then a visible production cycle, then
				// nothing for an idle warehouse worker, otherwise a spinning looper with an empty
				// filler.
				if (showTransferInProgress && transferProgress > 0f)
				{
					UpdateActivityFiller(transferProgress);
					UpdateActivityLooper(false);
					pass = true;
				}
				else if (cycleData != null && !cycleData.IsProgressHidden())
				{
					UpdateActivityFiller(cycleData.GetProgress());
					UpdateActivityLooper(false);
					pass = true;
				}
				else if (currentWorkforce == Citizen.Workplace && showTransfer && !showTransferInProgress)
                {
					//dont show default
					pass = false;
				}
				else
				{
					UpdateActivityFiller(0f);
					UpdateActivityLooper(true);
					pass = true;
				}
			}
			else if (Citizen)
			{
				// Off work, only a running need activity can drive the visuals: with no building,
				// the looper spins.
				if (Citizen.NeedManager.CurrentExecutionCommand is PCCitizenNeedActivityExecutionData executionCommand)
				{
					if (BuildingInstance == null)
					{
						UpdateActivityFiller(0f);
						UpdateActivityLooper(true);
						pass = true;
					}
					else if (BuildingInstance.IsHealthCareBuilding())
					{
						// Only these two activity IDs show elapsed/full time; for example, full 10
						// and left 4 gives 0.6. Other activities and other buildings fall through
						// to the reset below.
						if (executionCommand.ActivityInstance.Asset.Data.ID == "HospitalActivity" || executionCommand.ActivityInstance.Asset.Data.ID == "HealthActivity")
						{
							float fullTime = executionCommand.GetActivityFinalizationEvent.FullTime;
							float progress = (fullTime - executionCommand.GetActivityFinalizationEvent.TimeLeft) / fullTime;
							UpdateActivityFiller(progress);
							UpdateActivityLooper(false);
							pass = true;
						}
					}
				}
			}

			// No branch set the visuals, so the filler and looper are cleared.
			if (!pass)
			{
				UpdateActivityFiller(0f);
				UpdateActivityLooper(false);
			}
		}

		public void Refresh()
		{
			if (Citizen && !IsLocked())
			{
				bool atPlace = IsOnPlace != null && IsOnPlace.Invoke(Citizen);
				bool isChangingPositions = Citizen.PositionManager.IsChangingPosition();

				// && binds tighter than ||: the slot is Waiting when the citizen is heading to
				// work and changing position, or is not at place; otherwise it is Used.
				if (Citizen.IsGoingToWorkplace() && isChangingPositions || !atPlace)
				{
					State = SlotState.Waiting;
				}
				else if (atPlace)
				{
					State = SlotState.Used;
				}
			}

			// Visuals are applied for every state, including Unlocked and Locked, which this
			// method never recomputes.
			switch (State)
			{
				case SlotState.Unlocked:
					SetSlotToUnlocked();
					break;
				case SlotState.Used:
					SetSlotToUsed();
					break;
				case SlotState.Waiting:
					SetSlotToWaiting();
					break;
				case SlotState.Locked:
					SetSlotToLocked();
					break;
			};
		}

		/// <summary>
		/// Overload matching citizen events that pass the citizen, so they can call Refresh.
		/// </summary>
		void Refresh(PCCitizen a) => Refresh();

		#region INPUT
		public void SlotHover(PCUIView view)
		{
			EventSlotHovered?.Invoke(this);
		}

		public void EndHover(PCUIView view)
		{
			EventSlotHoverEnded?.Invoke(this);
		}

		/// <summary>
		/// State is not changed here: a Locked slot requests unlock and any other state requests
		/// lock. Listeners decide and may call SetLock.
		/// </summary>
		public void SlotClick()
		{
			if (State == SlotState.Locked)
			{
				EventSlotUnlocked?.Invoke(this);
			}
			else
			{
				EventSlotLocked?.Invoke(this);
			}
			Refresh();
		}

		public void SetLock(bool @lock)
		{
			State = @lock ? SlotState.Locked : SlotState.Unlocked;
			Refresh();
		}

		public bool IsLocked() => State == SlotState.Locked;

		/// <summary>
		/// The slot icon is hidden while the hover icon shows, and is restored on hover end only if
		/// the current state wants it (ShowIcon).
		/// </summary>
		public void ShowHoverVisual(bool active)
		{
			HoverIcon.gameObject.SetActive(active);
			if (ShowIcon && !active)
			{
				SetIconActive(true);
			}
			else
			{
				SetIconActive(false);
			}
		}

		/// <summary>
		/// With TooltipActive off, the tooltip is disabled and its content is left untouched;
		/// otherwise it is re-enabled and refilled.
		/// </summary>
		public void SetupTooltip(bool visible)
		{
			if (!TooltipActive)
			{
				Tooltip.enabled = false;
				return;
			}
			if (!Tooltip.enabled)
			{
				Tooltip.enabled = true;
			}
			SetTooltipContent();
		}

		/// <summary>
		/// A bound citizen gets citizen content plus forced callbacks; an empty slot gets cluster
		/// and shelter availability for the required skill.
		/// </summary>
		void SetTooltipContent()
		{
			var tooltipContent = Tooltip.Content<PCUITooltipContentWorkforceCitizen>();

			if (Citizen)
			{
				tooltipContent.SetupForCitizen(Citizen, RequiredSkill);
				Tooltip.SetActions(tooltipContent.ForcedCalbacksCall, null);
			}
			else
			{
				tooltipContent.SetupEmpty(ClusterCitizenManager, ShelterInstance, RequiredSkill);
			}
		}

		/// <summary>
		/// Fixed title and description per workforce type; any other type gets empty strings.
		/// </summary>
		public void SetupWorkforceProfessionTooltip(PCUIWorkforceView.WorkforceType workforceType)
		{
			switch (workforceType)
			{
				case PCUIWorkforceView.WorkforceType.Builders:
					Tooltip.Content<PCUITooltipContentWorkforceCitizen>().SetupWorkforceProfession("Builder",
						"Builder work at construction sites and supply them with required materials.");
					break;
				case PCUIWorkforceView.WorkforceType.Porters:
					Tooltip.Content<PCUITooltipContentWorkforceCitizen>().SetupWorkforceProfession("Porter",
						"Porter carry goods between your buildings, supplying production and delivering processed goods to their warehouses.");
					break;
				case PCUIWorkforceView.WorkforceType.Scavengers:
					Tooltip.Content<PCUITooltipContentWorkforceCitizen>().SetupWorkforceProfession("Scavenger",
						"Scavenger find and recover goods from ruined buildings and carry them to their warehouses.");
					break;
				default:
					Tooltip.Content<PCUITooltipContentWorkforceCitizen>().SetupWorkforceProfession("", "");
					break;
			}
		}
		#endregion

		/// <summary>
		/// Keeps the skill marker background in step with the button's background.
		/// </summary>
		public override void SetBackgroundColor(Color newColor)
		{
			base.SetBackgroundColor(newColor);
			UpdateSkillMarkerBackground();
		}

		/// <summary>
		/// The overlay object is hidden at zero alpha and shown for any positive value.
		/// </summary>
		public void SetOverlayAlpha(float alpha)
		{
			OverlayImage.gameObject.TrySetActive(alpha > 0f);
			OverlayImage.SetAlpha(alpha);
		}

		/// <summary>
		/// Always hides the emblem and refreshes the tooltip. The canvas is dimmed to
		/// DisabledCanvasAlpha (0.2 by default) when an empty slot needs a skill that no idle
		/// citizen in the cluster has.
		/// </summary>
		void SetEmblem(bool activation)
		{
			Emblem.gameObject.SetActive(false);
			SetupTooltip(activation);

			float newAlpha = 1f;
			if (!Citizen && ClusterCitizenManager && RequiredSkill)
            {
				if (!ClusterCitizenManager.IdleCitizens.Any(citizen => citizen.Tribe.TribeSkills.HasSkill(RequiredSkill)))
					newAlpha = DisabledCanvasAlpha;
            }

			MyCanvasGroup.alpha = newAlpha;
			EventSlotStateChanged?.Invoke(this);
			UpdateSkillMarkerBackground();
		}

		/// <summary>
		/// Uses the emblem's background color while the emblem is visible, else the button's own
		/// background.
		/// </summary>
		void UpdateSkillMarkerBackground()
		{
			if (SkillMarkerBackground)
			{
				// ICON MARKER
				if (Emblem && Emblem.gameObject.activeSelf)
				{
					SkillMarkerBackground.color = Emblem.GetBackgroundColor();
				}
				else
				{
					SkillMarkerBackground.color = GetBackgroundColor();
				}
			}
		}

		/// <summary>
		/// A null sprite hides the marker; the sprite is reassigned only when it changes.
		/// </summary>
		void SetSkillIcon(Sprite icon)
		{
			if (icon == null)
			{
				SkillMarker.TrySetActive(false);
				return;
			}
			if (SkillMarkerIcon.sprite != icon)
			{
				SkillMarkerIcon.sprite = icon;
			}
			SkillMarker.TrySetActive(true);
		}

		/// <summary>
		/// The filler object is hidden at zero or less; fillAmount is written only when it changes.
		/// </summary>
		void UpdateActivityFiller(float progress)
		{
			ActivityFiller.gameObject.TrySetActive(progress > 0f);
			if (ActivityFiller.fillAmount != progress)
			{
				ActivityFiller.fillAmount = progress;
			}
		}

		void UpdateActivityLooper(bool active)
		{
			ActivityLooperMask.TrySetActive(active);

			// One full clockwise turn every 4 seconds: at Time.time 5, 1.25 % 1 = 0.25 gives −90°.
			// The rotation updates even while the mask is hidden.
			ActivityLooperIcon.transform.rotation = Quaternion.Euler(0f, 0f, -(Time.time * 0.25f % 1f) * 360f);
		}

		/// <summary>
		/// A visible hover icon overrides the request and keeps the slot icon hidden.
		/// </summary>
		public void TrySetIconActive(bool active)
		{
			if (HoverIcon.gameObject.activeSelf)
			{
				active = false;
			}
			SetIconActive(active);
		}

		/// <summary>
		/// Used and Waiting run the same steps; they differ only through SetWaitingVisual reading
		/// State.
		/// </summary>
		public void SetSlotToUsed()
		{
			SetBackgroundColor(Color.white);
			SetEmblem(true);
			EventSlotStateChanged?.Invoke(this);
			SetVisuals();
			ShowIcon = true;
			TrySetIconActive(true);
		}

		Color GetBackgroundColorForCurrentCitizen()
        {
			if (Citizen != null && !IsLocked())
				return Color.blue;

			return Color.white;
		}

		/// <summary>
		/// Unlocked also clears the skill marker and activity visuals, and hides the slot icon.
		/// </summary>
		public void SetSlotToUnlocked()
		{
			SetBackgroundColor(Color.white);
			SetEmblem(false);
			EventSlotStateChanged?.Invoke(this);
			SetVisuals();
			SetSkillIcon(null);
			UpdateActivityFiller(0f);
			UpdateActivityLooper(false);
			ShowIcon = false;
			TrySetIconActive(false);
		}

		public void SetSlotToWaiting()
		{
			SetBackgroundColor(Color.white);
			SetEmblem(true);
			EventSlotStateChanged?.Invoke(this);
			SetVisuals();
			ShowIcon = true;
			TrySetIconActive(true);
		}

		/// <summary>
		/// Gray background; the icon stays visible, showing the empty or locked-slot sprite chosen
		/// in SetVisuals.
		/// </summary>
		public void SetSlotToLocked()
		{
			SetBackgroundColor(Color.gray);
			SetEmblem(false);
			EventSlotStateChanged?.Invoke(this);
			SetVisuals();
			ShowIcon = true;
			TrySetIconActive(true);
		}

		/// <summary>
		/// The hover icon shows what a click would request: the unlock icon on a locked slot, the
		/// lock icon otherwise. Afterwards, sickness may replace the icon and the overlay is set.
		/// </summary>
		void SetVisuals()
		{
			if (State == SlotState.Locked)
			{
				HoverIcon.sprite = CitizenVisualDefinition.UnlockSlotIcon;
				if (!Button.interactable && ShowLockedSlotIconForNonInteractable)
				{
					SetIcon(CitizenVisualDefinition.LockedSlotIcon);
				}
				else
				{
					SetIcon(CitizenVisualDefinition.EmptySlotIcon);
				}
				TrySetIconActive(true);
				SetSkillIcon(null);
				UpdateActivityFiller(0f);
				UpdateActivityLooper(false);
			}
			else
			{
				// unlocked icon
				if (Icon.sprite == CitizenVisualDefinition.LockedSlotIcon)
				{
					SetIcon(CitizenVisualDefinition.EmptySlotIcon);
				}
				HoverIcon.sprite = CitizenVisualDefinition.LockSlotIcon;
			}
			SetSicknessVisual();
			SetWaitingVisual();
		}

		/// <summary>
		/// Picks the sick or normal icon for the bound citizen, else for the incoming order's
		/// citizen; with neither, the icon is left as is.
		/// </summary>
		void SetSicknessVisual(bool forceSet = false)
		{
			if (Citizen != null)
			{
				if (Citizen.CitizenDiseaseManager.IsSick())
					SetIcon(CitizenVisualDefinition.SickCitizenIcon);
				else
					SetIcon(CitizenVisualDefinition.NormalSlotIcon);
			}
			else if (IncomingCitizenOrder)
			{
				if (IncomingCitizenOrder.Citizen.CitizenDiseaseManager.IsSick())
					SetIcon(CitizenVisualDefinition.SickCitizenIcon);
				else
					SetIcon(CitizenVisualDefinition.NormalSlotIcon);
			}
		}

		void SetWaitingVisual()
		{
			// Empty and locked slots without a citizen are dimmed too, not just Waiting ones.
			if (IncomingCitizenOrder || State == SlotState.Waiting || !Citizen)
			{
				SetSicknessVisual(true);
				SetOverlayAlpha(.75f);
			}
			else
			{
				SetOverlayAlpha(0f);
			}
		}

		/// <summary>
		/// Only empty slots depend on idle counts, so bound slots ignore this event.
		/// </summary>
		void OnCitizenIdleCountChangedEvent()
		{
			if (Citizen == null)
			{
				Tooltip.Content<PCUITooltipContentWorkforceCitizen>().SetupEmpty(ClusterCitizenManager, ShelterInstance, RequiredSkill);
			}
		}

		void OnSkillLevelChanged()
		{
			// Inactive slots skip tooltip rebuilding.
			if (gameObject.activeInHierarchy)
			{
				SetTooltipContent();
			}
		}

		void Clear()
		{
			// Refreshes while Citizen is still bound, before the references are dropped.
			Refresh();
			ClearCallbacks();
			Citizen = null;
			RequiredSkill = null;
			IncomingCitizenOrder = null;
		}

		public void ClearCallbacks()
		{
			// Invoked and then nulled, so each registered cleanup runs at most once.
			EventClearCallbacks?.Invoke();
			EventClearCallbacks = null;
			Citizen = null;
			RequiredSkill = null;
		}

		/// <summary>
		/// Runs from ClearCallbacks before Citizen is nulled, so the bound citizen's handlers can
		/// still be removed.
		/// </summary>
		void OnClearCallbacks()
		{
			if (Citizen)
			{
				Citizen.EventNonSerializedCitizenStateChanged -= Refresh;
				Citizen.EventDeath -= Refresh;
			}
			if (CitizenManager)
			{
				CitizenManager.GetState().EventSkillLevelChanged -= OnSkillLevelChanged;
			}
			if (IncomingCitizenOrder)
			{
				IncomingCitizenOrder.Citizen.EventNonSerializedCitizenStateChanged -= Refresh;
			}
			if (ClusterCitizenManager)
			{
				ClusterCitizenManager.EventIdleCitizenCountChanged -= OnCitizenIdleCountChangedEvent;
			}
		}
	}
}
