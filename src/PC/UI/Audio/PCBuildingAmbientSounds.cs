/*
 * Plays a building's ambient loops according to the state of its parent PCWorldViewStructure. The
 * primary AudioSource carries the phase, construction, deconstruction and scavenge loops, and an
 * optional second AudioSource carries an emergency-shift loop. Initialization waits for the game
 * to start (or is forced), finds the parent structure, picks the opening ambient and binds the
 * structure, selection and phase-change events. Those handlers route through the Set* methods into
 * PlayAmbientClip. Each phase steps through its own pool from a remembered index, and selecting
 * the structure fades both sources toward 2D audio while deselecting fades them back to 3D.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using ModsToolkit;
using PC.Audio;
using PC.TerrainGrid;
using PC.WorldView;
using UnityEngine;
using Junkhive.Audio;

namespace PC.UI.Audio
{
	[RequireComponent(typeof(AudioSource))]
	public class PCBuildingAmbientSounds: MonoBehaviour
	{
		#region Ambients fields

		/// <summary>
		/// Pools picked by GetPhaseAudioClip for the "Phase_Work", "Phase_Leisure" and "Phase_Rest"
		/// names; an empty pool yields no clip, which stops the primary source.
		/// </summary>
		[SerializeField, Tooltip("Day"), UsedImplicitly]
		private List<AudioClip> WorkPhaseAmbients;

		[SerializeField, Tooltip("Evening"), UsedImplicitly]
		private List<AudioClip> LeisurePhaseAmbients;

		[SerializeField, Tooltip("Night"), UsedImplicitly]
		private List<AudioClip> RestPhaseAmbients;

		/// <summary>
		/// Construction and deconstruction pools are chosen by the PreConstruction and
		/// PreDeconstruction structure types; the scavenge pool is used only while a derelict is
		/// being scavenged.
		/// </summary>
		[SerializeField, UsedImplicitly]
		private List<AudioClip> ConstructionAmbients;

		[SerializeField, UsedImplicitly]
		private List<AudioClip> DeconstructionAmbients;

		[SerializeField, UsedImplicitly]
		private List<AudioClip> ScavengeAmbients;

		/// <summary>
		/// Clips loaded from mod data take priority over the EmergencyShiftAmbient cue, and whether
		/// either holds clips decides in Awake whether a second AudioSource is looked up.
		/// </summary>
		[SerializeField, UsedImplicitly]
		private List<AudioClip> BundleEmergencyShiftClips = new List<AudioClip>();

		[SerializeField, UsedImplicitly]
		private JHSoundCue EmergencyShiftAmbient;

		#endregion

		#region Component fields

		private Coroutine InitializationCoroutine;
		/// <summary>
		/// Last picked clip index per phase name, so each phase steps through its own pool
		/// independently; an entry is created on the first request for that phase.
		/// </summary>
		private Dictionary<string, int> AmbientIndexByPhase = new Dictionary<string, int>();
		/// <summary>
		/// When set, HaveUsers reports true, so a building without users does not pause the phase
		/// ambient, and SetAmbientBreak does nothing unless a construction or deconstruction
		/// command is active.
		/// </summary>
		[SerializeField]
		private bool IgnoreBaseAmbientPause;

		#endregion

		#region Component dependencies

		private PCStructureAmbientAudibilityHandler AudibilityHandler;
		private PCCoreEventStringParameter CoreEventNewPhase;

		#endregion

		#region Style fields

		/// <summary>
		/// Handle of the running fade, kept so the next selection change can stop it before
		/// starting another.
		/// </summary>
		private Coroutine SpatialBlendFadeCoroutine;

		#endregion

		#region Component properties

		public AudioSource PrimaryAudioSource { get; private set; }
		public AudioSource SecondaryAudioSource { get; private set; }
		public PCWorldViewStructure WorldViewStructure { get; private set; }
		PCAudioManager AudioManager => PCAudioManager.Instance;
		PCGameController GameController => PCGameController.Instance;
		/// <summary>
		/// True while this structure is the selected one; it sets the fade target and lets debug
		/// reporting include the sources at any distance.
		/// </summary>
		public bool IsSelected { get; private set; }

		#endregion

		#region Style properties

		PCAudioDefaults AudioDefaults => AudioManager.GetAudioDefaults();

		/// <summary>
		/// Null until Reinitialize has found the parent structure, so binding and unbinding skip
		/// selection events before then.
		/// </summary>
		private PCTerrainGridSelectionController SelectionController
		{
			get
			{
				if (!WorldViewStructure)
				{
					return null;
				}

				return WorldViewStructure.GetGridSelectionController();
			}
		}

		/// <summary>
		/// With no audibility handler the ambient counts as audible; otherwise the handler decides,
		/// and PlayAmbientClip pauses instead of playing when it says no.
		/// </summary>
		private bool CanAmbientBePlayed => !AudibilityHandler || AudibilityHandler.CanAmbientBePlayed;

		#endregion

		#region Component methods

		/// <summary>
		/// Replaces every clip pool and the pause flag with new lists built from the mod data, so
		/// later changes to the mod data's collections do not reach this component.
		/// </summary>
		public void InitializeFromModData(ModBuildingData modBuildingData)
		{
			WorkPhaseAmbients = new List<AudioClip>(modBuildingData.WorkPhaseAmbients);
			LeisurePhaseAmbients = new List<AudioClip>(modBuildingData.LeisurePhaseAmbients);
			RestPhaseAmbients = new List<AudioClip>(modBuildingData.RestPhaseAmbients);
			ConstructionAmbients = new List<AudioClip>(modBuildingData.ConstructionAmbients);
			DeconstructionAmbients = new List<AudioClip>(modBuildingData.DeconstructionAmbients);
			ScavengeAmbients = new List<AudioClip>(modBuildingData.ScavengeAmbients);
			BundleEmergencyShiftClips = new List<AudioClip>(modBuildingData.EmergencyShiftAmbients);
			IgnoreBaseAmbientPause = modBuildingData.IgnorePhaseAmbientPause;
		}

		#endregion

		#region Unity methods

		/// <summary>
		/// With no emergency-shift clips only the first AudioSource is used; otherwise the first
		/// becomes primary and the second, if present, secondary. A missing second source only logs
		/// a warning and leaves SecondaryAudioSource null, which later calls check for.
		/// </summary>
		private void Awake()
		{
			CoreEventNewPhase = AudioDefaults.CoreEventNewPhase;
			if (GetEmergencyShiftClips().IsNullOrEmpty())
			{
				PrimaryAudioSource = GetComponent<AudioSource>();
				return;
			}

			AudioSource[] audioSources = GetComponents<AudioSource>();
			PrimaryAudioSource = audioSources[0];

			if (audioSources.Length > 1)
			{
				SecondaryAudioSource = audioSources[1];
			}
			else
			{
				if (AudioManager.ShowAdditionalDebugLogs)
				{
					Debug.LogWarning(this + " - Awake() - No secondary AudioSource!");
				}
			}
		}

		/// <summary>
		/// A set WorldViewStructure means initialization already ran, so Start does nothing;
		/// otherwise it initializes now if the game has started, or on the game-starting event.
		/// </summary>
		public void Start()
		{
			if (WorldViewStructure)
			{
				return;
			}

			if (GameController.GetGameManager().IsGameStarted())
			{
				Reinitialize();
			}
			else
			{
				GameController.GetGameManager().EventGameStarting += OnGameStarting;
			}

			// needs to be in Start, because in PCWorldViewStructure Awake our event subscription happens later
			AudioManager.EventProvideAdditionalDebugData -= OnEventProvideAdditionalDebugData;
			AudioManager.EventProvideAdditionalDebugData += OnEventProvideAdditionalDebugData;
		}

		/// <summary>
		/// Unsubscribes itself first so the game-starting event triggers initialization only once.
		/// </summary>
		private void OnGameStarting()
		{
			GameController.GetGameManager().EventGameStarting -= OnGameStarting;
			Reinitialize();
		}

		private void Reinitialize()
		{
			// Without a parent structure the component stays silent and binds nothing.
			WorldViewStructure = GetComponentInParent<PCWorldViewStructure>();

			if (WorldViewStructure == null)
			{
				if (AudioManager.ShowAdditionalDebugLogs)
				{
					Debug.Log($"{name} object doesn't have PCWorldViewStructure component. His ambient sounds will be turned off.");
				}
				return;
			}

			// Derelict, under-construction, shack and shelter structures get an audibility handler
			// over both sources, centered on the structure; the null check keeps a repeated
			// Reinitialize from initializing it twice.
			if ((WorldViewStructure.IsDerelict || WorldViewStructure.IsBuildingTypeConstruction(false) || WorldViewStructure.Structure.BuildingInstance.Building.IsShackOrShelter()) && !AudibilityHandler)
			{
				AudibilityHandler = gameObject.GetOrAddComponent<PCStructureAmbientAudibilityHandler>();
				AudibilityHandler.Initialize(
					AudioManager,
					WorldViewStructure.CenterPosition,
					new List<AudioSource>
						{
							PrimaryAudioSource,
							SecondaryAudioSource
						},
					this);
			}

			// Unbind before bind so that repeated reinitialization never stacks duplicate
			// handlers; before playing, so the phase subscription that playing makes stays.
			UnbindEvents();
			PlayAmbientOnInitialize();
			BindEvents();
		}

		/// <summary>
		/// Same guard as Start, but initializes at once without waiting for game start, and re-adds
		/// the debug-data handler that OnDisable removed, removing it first so it is not added
		/// twice.
		/// </summary>
		public void ForceReInitialization()
		{
			if (WorldViewStructure)
			{
				return;
			}

			Reinitialize();

			AudioManager.EventProvideAdditionalDebugData -= OnEventProvideAdditionalDebugData;
			AudioManager.EventProvideAdditionalDebugData += OnEventProvideAdditionalDebugData;
		}

		/// <summary>
		/// A derelict plays the scavenge loop while being scavenged and otherwise the phase loop
		/// without a user check. A building or road with no construction command plays the phase
		/// loop with a user check. Under construction it plays the construction loop only if the
		/// last production tick was productive; otherwise nothing starts here.
		/// </summary>
		private void PlayAmbientOnInitialize()
		{
			PCStructureInstance structure = WorldViewStructure.Structure;

			if (WorldViewStructure.IsDerelict)
			{
				if (WorldViewStructure.IsDerelictDuringScavenging)
				{
					SetScavengeAmbientPlay(true);
				}
				else
				{
					SetPhaseAmbientPlay();
				}
			}
			else if (structure.IsOrWillBeBuilding() || structure.IsOrWillBeRoad())
			{
				if (!WorldViewStructure.IsAnyConstructionOrDeconstructionCommand())
				{
					SetPhaseAmbientPlay(true);
				}
				else if (WorldViewStructure.ProductionCycle.LastTickWasProductive())
				{
					SetUnderConstructionAmbientPlay();
				}
			}

			// If this structure is already selected when initialization runs, the selected state
			// and fade are applied here; OnStructureSelected ignores any other structure.
			PCTerrainGridSelectionController selectionController = SelectionController;
			if (selectionController)
			{
				PCWorldViewStructure worldViewStructure = selectionController.SelectedViewBase as PCWorldViewStructure;
				if (worldViewStructure != null)
				{
					OnStructureSelected(worldViewStructure.Structure);
				}
			}
		}

		/// <summary>
		/// Some handlers are bound only in certain states: the emergency-shift handler for
		/// non-derelict structures, the construction-finished one-shot only while a constructable
		/// structure has a construction or deconstruction command, and scavenge only for derelicts.
		/// </summary>
		private void BindEvents()
		{
			if (WorldViewStructure)
			{
				if (!WorldViewStructure.IsDerelict)
				{
					WorldViewStructure.EventEmergencyShiftStateChanged += OnEmergencyShiftStateChanged;
					if (WorldViewStructure.Structure.ProvideBuilding.IsConstructable() && WorldViewStructure.IsAnyConstructionOrDeconstructionCommand())
					{
						WorldViewStructure.EventConstructionAmbientFinished += PlayConstructionFinishedOneShot;
					}
				}
				else
				{
					WorldViewStructure.EventScavengeAmbientPlay += OnScavengeAmbientPlay;
				}

				WorldViewStructure.EventConstructionAmbientPlay += OnConstructionAmbientPlay;
				WorldViewStructure.EventBaseAmbientPlay += OnPhaseAmbientPlay;
				WorldViewStructure.EventAmbientBreak += OnAmbientBreak;

				PCTerrainGridSelectionController selectionController = SelectionController;
				if (selectionController)
				{
					selectionController.StructureSelectedEvent += OnStructureSelected;
					selectionController.StructureDeselectedEvent += OnStructureDeselected;
				}
			}
		}

		/// <summary>
		/// Mirrors BindEvents, but removes the construction-finished handler regardless of state
		/// and also drops the phase-change subscription that the Set* methods add.
		/// </summary>
		private void UnbindEvents()
		{
			if (WorldViewStructure)
			{
				if (!WorldViewStructure.IsDerelict)
				{
					WorldViewStructure.EventEmergencyShiftStateChanged -= OnEmergencyShiftStateChanged;
				}
				else
				{
					WorldViewStructure.EventScavengeAmbientPlay -= OnScavengeAmbientPlay;
				}

				WorldViewStructure.EventConstructionAmbientFinished -= PlayConstructionFinishedOneShot;
				WorldViewStructure.EventConstructionAmbientPlay -= OnConstructionAmbientPlay;
				WorldViewStructure.EventBaseAmbientPlay -= OnPhaseAmbientPlay;
				WorldViewStructure.EventAmbientBreak -= OnAmbientBreak;
			}

			PCTerrainGridSelectionController selectionController = SelectionController;
			if (selectionController)
			{
				selectionController.StructureSelectedEvent -= OnStructureSelected;
				selectionController.StructureDeselectedEvent -= OnStructureDeselected;
			}

			CoreEventNewPhase.Event -= PlayNewPhaseAmbient;
		}

		/// <summary>
		/// Reports each source that has a clip and a volume above zero and is within its
		/// maxDistance of the active listener, at any distance when selected; while selected, the
		/// secondary is reported even at zero volume.
		/// </summary>
		private void OnEventProvideAdditionalDebugData()
		{
			float distanceFromListener = Vector3.Distance(transform.position, AudioManager.GetActiveAudioListener().transform.position);

			if (PrimaryAudioSource != null && PrimaryAudioSource.clip != null && PrimaryAudioSource.volume > 0f)
			{
				if (distanceFromListener <= PrimaryAudioSource.maxDistance || IsSelected)
				{
					AudioManager.AddBuildingAmbientInRange($"{name} - primary audio source - {PrimaryAudioSource.clip.name}");
				}
			}

			if (SecondaryAudioSource != null && SecondaryAudioSource.clip != null && (SecondaryAudioSource.volume > 0f || IsSelected))
			{
				if (distanceFromListener <= SecondaryAudioSource.maxDistance || IsSelected)
				{
					AudioManager.AddBuildingAmbientInRange($"{name} - secondary audio source - {SecondaryAudioSource.clip.name}");
				}
			}
		}

		/// <summary>
		/// The IsSelected check keeps repeated selection events from restarting the fade.
		/// </summary>
		private void OnStructureSelected(PCStructureInstance structure)
		{
			if (!IsSelected && WorldViewStructure && WorldViewStructure.Structure.Equals(structure))
			{
				IsSelected = true;
				HandleSpatialBlendFadeCoroutine();
			}
		}

		private void OnStructureDeselected(PCStructureInstance structure)
		{
			if (!WorldViewStructure || !WorldViewStructure.Structure.Equals(structure))
			{
				return;
			}

			RemoveAmbientFocus();
		}

		/// <summary>
		/// OnDisable passes false because isActiveAndEnabled is already false there, so starting
		/// the fade would only log an error.
		/// </summary>
		private void RemoveAmbientFocus(bool shouldStartSpatialBlendFadeCoroutine = true)
		{
			if (!IsSelected)
			{
				return;
			}

			IsSelected = false;
			if (shouldStartSpatialBlendFadeCoroutine)
			{
				HandleSpatialBlendFadeCoroutine();
			}
		}

		/// <summary>
		/// Stopping the running fade first leaves only one coroutine changing spatialBlend, and the
		/// new fade starts from the current blend, so reversing mid-fade continues from there.
		/// </summary>
		private void HandleSpatialBlendFadeCoroutine()
		{
			if (SpatialBlendFadeCoroutine != null)
			{
				StopCoroutine(SpatialBlendFadeCoroutine);
			}

			if (!isActiveAndEnabled)
			{
				Debug.LogError($"PCBuildingAmbientSounds component of {name} GameObject should be active and enabled! Make sure building prefabs are set up correctly.");
				return;
			}

			SpatialBlendFadeCoroutine = StartCoroutine(FadeSpatialBlend(IsSelected));
		}

		/// <summary>
		/// The rate is applied per unscaled second, so the fade keeps its speed when the time scale
		/// changes or is zero. Example: selecting at blend 1 with a fade-in of 0.5 s gives -2 per
		/// second, about -0.033 per frame at 60 fps. The secondary receives the same steps and end
		/// value.
		/// </summary>
		private IEnumerator FadeSpatialBlend(bool isBuildingSelected)
		{
			float targetSpatialBlend = isBuildingSelected ? 0.0f : 1.0f;
			float fadeTime = (isBuildingSelected ? AudioDefaults.FocusedAmbientFadeIn : AudioDefaults.FocusedAmbientFadeOut);

			float spatialBlendChange = targetSpatialBlend - PrimaryAudioSource.spatialBlend;
			float changePerSecond = spatialBlendChange / fadeTime;

			while (!Mathf.Approximately(PrimaryAudioSource.spatialBlend, targetSpatialBlend))
			{
				float changeThisFrame = changePerSecond * Time.unscaledDeltaTime;

				PrimaryAudioSource.spatialBlend += changeThisFrame;
				if (SecondaryAudioSource != null)
				{
					SecondaryAudioSource.spatialBlend += changeThisFrame;
				}

				yield return null;
			}

			// Snaps to the exact target, since the loop ends once the values are only
			// approximately equal.
			PrimaryAudioSource.spatialBlend = targetSpatialBlend;
			if (SecondaryAudioSource != null)
			{
				SecondaryAudioSource.spatialBlend = targetSpatialBlend;
			}
		}

		#endregion

		#region Private Voids

		private List<AudioClip> GetCurrentlyPlayedClips()
		{
			return new List<AudioClip>
				{
					PrimaryAudioSource ? PrimaryAudioSource.clip : null,
					SecondaryAudioSource ? SecondaryAudioSource.clip : null
				};
		}

		private void OnScavengeAmbientPlay(bool inProgress)
		{
			SetScavengeAmbientPlay(inProgress);
		}


		private void OnPhaseAmbientPlay(bool checkUsers)
		{
			SetPhaseAmbientPlay(checkUsers);
		}

		private void OnConstructionAmbientPlay(PCProductionCycle cycle)
		{
			SetUnderConstructionAmbientPlay();
		}

		private void OnAmbientBreak()
		{
			SetAmbientBreak();
		}

		private void OnEmergencyShiftStateChanged(bool ambientEnabled)
		{
			SetSecondaryAmbient(ambientEnabled);
		}

		/// <summary>
		/// Removes itself before playing, so the one-shot sounds once per binding; after a 0.01 s
		/// delayed call it plays on the primary source at volume scale 0.75.
		/// </summary>
		private void PlayConstructionFinishedOneShot()
		{
			WorldViewStructure.EventConstructionAmbientFinished -= PlayConstructionFinishedOneShot;

			AudioManager.CoroutineManager.DelayedCall(0.01f, () =>
				{
					PrimaryAudioSource.PlayOneShot(AudioManager.AudioModuleBuildingSounds.BuildingConstructionFinishedAmbClip, 0.75f);
				}, false);
		}

		/// <summary>
		/// A scavenged derelict drops its scavenge and phase handlers and silences the primary
		/// source. Otherwise, with checkUsers set and the pause not ignored, a building without
		/// users goes to SetAmbientBreak; else phase following is removed and re-added so repeated
		/// calls do not stack it, the current schedule phase plays at once, and the secondary is
		/// re-evaluated.
		/// </summary>
		private void SetPhaseAmbientPlay(bool checkUsers = false)
		{
			if (WorldViewStructure.IsScavengedDerelict)
			{
				// in case the phase was active before scavenging, make sure the event is unsubscribed
				WorldViewStructure.EventScavengeAmbientPlay -= OnScavengeAmbientPlay;
				WorldViewStructure.EventBaseAmbientPlay -= OnPhaseAmbientPlay;
				PlayNewPrimaryAmbient(null);
				return;
			}

			if (!IgnoreBaseAmbientPause & checkUsers && !HaveUsers())
			{
				SetAmbientBreak();
				return;
			}

			CoreEventNewPhase.Event -= PlayNewPhaseAmbient;
			CoreEventNewPhase.Event += PlayNewPhaseAmbient;
			PlayNewPhaseAmbient(AudioManager.CitizenManager.ScheduleManager.Phase);

			TryPlaySecondaryAmbient();
		}

		/// <summary>
		/// Stops following phase changes so a new phase cannot replace the construction loop, then
		/// plays a random clip for the structure type and stops the emergency-shift source.
		/// </summary>
		private void SetUnderConstructionAmbientPlay()
		{
			CoreEventNewPhase.Event -= PlayNewPhaseAmbient;
			PlayNewPrimaryAmbient(GetUnderConstructionAudioClip(WorldViewStructure.Structure.StructureType));
			SetSecondaryAmbient(false);
		}

		/// <summary>
		/// Like the construction case, but plays a random scavenge clip while in progress and
		/// silences the primary when it ends.
		/// </summary>
		private void SetScavengeAmbientPlay(bool inProgress)
		{
			CoreEventNewPhase.Event -= PlayNewPhaseAmbient;
			PlayNewPrimaryAmbient(inProgress ? GetScavengeAudioClip() : null);
			SetSecondaryAmbient(false);
		}

		/// <summary>
		/// With the pause ignored and no construction command the current ambient keeps playing;
		/// otherwise phase following stops and both sources stop.
		/// </summary>
		private void SetAmbientBreak()
		{
			if (IgnoreBaseAmbientPause && !WorldViewStructure.IsAnyConstructionOrDeconstructionCommand())
			{
				return;
			}

			CoreEventNewPhase.Event -= PlayNewPhaseAmbient;
			PlayNewPrimaryAmbient(null);
			SetSecondaryAmbient(false);
		}

		private void PlayNewPhaseAmbient(string phaseName)
		{
			PlayNewPrimaryAmbient(GetPhaseAudioClip(phaseName));
		}

		private void PlayNewPrimaryAmbient([CanBeNull] AudioClip audioClip)
		{
			PlayAmbientClip(
				PrimaryAudioSource,
				audioClip);
		}

		/// <summary>
		/// By operator precedence the guard returns when there is no secondary source, or when
		/// enabling while it is already playing and audible. Otherwise it plays a random
		/// emergency-shift clip when enabling with users present, and stops the source in every
		/// other case.
		/// </summary>
		private void SetSecondaryAmbient(bool enable)
		{
			if (!SecondaryAudioSource || (CanAmbientBePlayed && SecondaryAudioSource.isPlaying) && enable)
			{
				return;
			}

			PlayAmbientClip(
				SecondaryAudioSource,
				enable && HaveUsers() ? GetEmergencyShiftClips().GetRandomElement() : null);
		}

		/// <summary>
		/// The building instance comes from the structure or, failing that, from its content. The
		/// emergency loop is requested for buildings that do not allow extended shifts, or whose
		/// primary workforce has emergency shift enabled.
		/// </summary>
		private void TryPlaySecondaryAmbient()
		{
			if (!SecondaryAudioSource)
			{
				return;
			}

			if (WorldViewStructure == null)
			{
				Debug.LogError("WorldViewStructure is null");
				return;
			}

			if (WorldViewStructure.Structure == null)
			{
				Debug.LogError(" WorldViewStructure.Structure is null");
				return;
			}

			PCBuildingInstance buildingInstance = WorldViewStructure.Structure.BuildingInstance;

			if (!buildingInstance)
			{
				buildingInstance = WorldViewStructure.Structure.GetStructureContent() as PCBuildingInstance;
			}

			if (!buildingInstance)
			{
				return;
			}

			SetSecondaryAmbient(!buildingInstance.Building.Asset.Data.AllowsExtendedShifts || buildingInstance.GetPrimaryWorkforce().IsEmergencyShiftEnabled);
		}

		/// <summary>
		/// A null clip stops the source and clears its clip. Otherwise it acts only when the source
		/// is idle and audible or the clip differs, so a clip already playing is not restarted. An
		/// inactive source is just stopped; an active one takes the clip and plays it, or pauses if
		/// inaudible. Example: an idle, inaudible source given a new clip ends paused on that clip.
		/// </summary>
		private void PlayAmbientClip(AudioSource audioSource, AudioClip audioClip)
		{
			if (!audioSource)
			{
				if (AudioManager.ShowAdditionalDebugLogs)
				{
					Debug.LogWarning(this + " - PlayAmbientClip() - No AudioSource!");
				}
				return;
			}

			bool playAllowed = CanAmbientBePlayed && !audioSource.isPlaying;
			if (audioClip == null)
			{
				// no pause - audio source should be completely stopped for it's not a pause
				audioSource.Stop();
				audioSource.clip = audioClip;
				return;
			}

			if (playAllowed || audioClip != audioSource.clip)
			{
				// Since UnityEngine 5.0 calling Play on AudioSource that is not activeAndEnabled really just Stop the audio.
				// We cannot stop it when we Play next clip that needs to be enabled, so we need to do it here before assigning a new clip.
				if (!audioSource.isActiveAndEnabled)
				{
					audioSource.Stop();
					return;
				}

				audioSource.clip = audioClip;
				if (CanAmbientBePlayed)
				{
					audioSource.Play();
				}
				else
				{
					audioSource.Pause();
				}
			}
		}


		/// <summary>
		/// Returns the mod-supplied clips when there are any, otherwise the cue's clips, or null
		/// when no cue is assigned.
		/// </summary>
		private List<AudioClip> GetEmergencyShiftClips()
		{
			if (!BundleEmergencyShiftClips.IsNullOrEmpty())
			{
				return BundleEmergencyShiftClips;
			}

			if (!EmergencyShiftAmbient)
			{
				return null;
			}

			return EmergencyShiftAmbient.Clips;
		}

		/// <summary>
		/// Any type other than the two pre-construction states logs an error and returns null,
		/// which stops the primary source.
		/// </summary>
		private AudioClip GetUnderConstructionAudioClip(EStructureType constructionType)
		{
			switch (constructionType)
			{
				case EStructureType.PreConstruction: return ConstructionAmbients.GetRandomElement();
				case EStructureType.PreDeconstruction: return DeconstructionAmbients.GetRandomElement();
				default:
				{
					Debug.LogError($"Unknown construction Type: {constructionType}");
					return null;
				}
			}
		}

		private AudioClip GetScavengeAudioClip()
		{
			return ScavengeAmbients.GetRandomElement();
		}

		/// <summary>
		/// Phase names must match exactly; an unknown or null name logs an error and returns null,
		/// which stops the primary source.
		/// </summary>
		private AudioClip GetPhaseAudioClip(string phaseName)
		{
			switch (phaseName)
			{
				case "Phase_Work":
				{
					return GetRandomPhaseAmbientClip(phaseName, WorkPhaseAmbients);
				}
				case "Phase_Leisure":
				{
					return GetRandomPhaseAmbientClip(phaseName, LeisurePhaseAmbients);
				}
				case "Phase_Rest":
				{
					return GetRandomPhaseAmbientClip(phaseName, RestPhaseAmbients);
				}
			}

			Debug.LogError("Unknown phase name: " + phaseName);
			return null;
		}

		/// <summary>
		/// An empty pool, or a destroyed component (Unity's overloaded == null), gives null. The
		/// first request for a phase picks a random start index, later ones step forward and wrap,
		/// and a one-clip pool stays at index 0.
		/// </summary>
		private AudioClip GetRandomPhaseAmbientClip(string phaseName, List<AudioClip> clipsPool)
		{
			int poolCount = clipsPool.Count;

			if (poolCount == 0 || this == null)
			{
				return null;
			}

			if (!AmbientIndexByPhase.ContainsKey(phaseName))
			{
				float x = transform.position.x;
				float z = transform.position.z;
				float posNumber = (x - z) * 7;
				// Seeding from the current millisecond plus a position term spreads the first
				// picks. For x=10 and z=3 the position term is 49. The call reseeds Unity's global
				// Random.
				Random.InitState(Mathf.RoundToInt(System.DateTime.Now.Millisecond + posNumber));

				// Random.value can be 1, so the clamp keeps the floored index in range: with three
				// clips, 1 × 3 floors to 3 and is clamped to 2.
				int randomIndex = Mathf.Clamp(Mathf.FloorToInt(Random.value * poolCount), 0, poolCount - 1);
				AmbientIndexByPhase.Add(phaseName, randomIndex);
			}
			else
			{
				// cycle through the pool so the same ambient is not repeated back to back
				if (poolCount > 1)
				{
					// Wraps at the last index: with three clips the index goes 1, 2, then 0.
					if (AmbientIndexByPhase[phaseName] >= poolCount - 1)
					{
						AmbientIndexByPhase[phaseName] = 0;
					}
					else
					{
						AmbientIndexByPhase[phaseName]++;
					}
				}
			}

			return clipsPool[AmbientIndexByPhase[phaseName]];
		}

		/// <summary>
		/// Counts as having users when the pause is ignored, when the content is not a building, or
		/// when no usage slots are found; otherwise at least one active user is needed. Slots come
		/// from the primary workforce first, then from the building.
		/// </summary>
		private bool HaveUsers()
		{
			if (IgnoreBaseAmbientPause)
			{
				return true;
			}

			PCStructureContentUsageSlots usageSlots = null;

			PCBuildingInstance building = WorldViewStructure.Structure.GetStructureContent() as PCBuildingInstance;

			if (building != null)
			{
				usageSlots = building.GetPrimaryWorkforce()?.GetUsageSlots();
				if (!usageSlots)
				{
					usageSlots = building.GetUsageSlots();
				}
			}

			return !usageSlots || usageSlots.ActiveUsers.Count > 0;
		}

		#region GameObject callbacks

		/// <summary>
		/// Unbinding must run before WorldViewStructure is cleared, because it needs the structure
		/// to reach its events. The flag is cleared without a fade, and clearing the structure lets
		/// ForceReInitialization pass its guard again.
		/// </summary>
		private void OnDisable()
		{
			ClearInitializationCoroutine();
			UnbindEvents();

			if (!WorldViewStructure)
			{
				return;
			}

			RemoveAmbientFocus(false);
			WorldViewStructure = null;
			AudioManager.EventProvideAdditionalDebugData -= OnEventProvideAdditionalDebugData;
		}

		/// <summary>
		/// Removes the game-starting handler in case the game did not start while this component
		/// existed.
		/// </summary>
		private void OnDestroy()
		{
			GameController.GetGameManager().EventGameStarting -= OnGameStarting;
			ClearInitializationCoroutine();

			AudioManager.EventProvideAdditionalDebugData -= OnEventProvideAdditionalDebugData;
		}

		#endregion

		/// <summary>
		/// Cancels through the audio manager's coroutine manager and nulls the handle, so repeated
		/// calls from OnDisable and OnDestroy do nothing.
		/// </summary>
		private void ClearInitializationCoroutine()
		{
			if (InitializationCoroutine == null)
			{
				return;
			}

			AudioManager.CoroutineManager.CancelCoroutine(InitializationCoroutine);
			InitializationCoroutine = null;
		}

		#endregion
	}
}
