/*
 * Assigns this object's AudioSource a random clip from its list once the game has started, under
 * an audibility handler placed at the object's position. With an injected game manager it waits
 * for the game-starting event; without one it uses a 2 second delayed call. While enabled it
 * reports its clip for debug data, and on disable it disposes the handler.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using PC.Audio;
using UnityEngine;
using Zenject;

namespace PC.UI.Audio
{
	public class PCDepositAmbientSounds: MonoBehaviour
	{
		[Inject]
		private IGameManager GameManager;

		[SerializeField, UsedImplicitly]
		private List<AudioClip> Ambients;

		private AudioSource AudioSource { get; set; }
		private PCAudioManager AudioManager;
		private Coroutine InitializationCoroutine;
		private PCStructureAmbientAudibilityHandler AudibilityHandler;

		private void Awake()
		{
			AudioManager = PCAudioManager.Instance;
			AudioSource = GetComponent<AudioSource>();

			// initialize in case of GameStarting/GameLoading coming first and second will not happen
			if (GameManager != null)
			{
				GameManager.EventGameStarting -= OnGameStarting;
				GameManager.EventGameStarting += OnGameStarting;
			}
			else
			{
				// Without a game manager, OnDelayedCall finds no manager to wait on and picks the
				// clip at once.
				InitializationCoroutine = AudioManager.CoroutineManager.DelayedCall(2.0f, OnDelayedCall, false);
			}
		}

		private void OnDelayedCall()
		{
			if (GameManager != null && !GameManager.IsGameStarted())
			{
				GameManager.EventGameStarting -= OnGameStarting;
				GameManager.EventGameStarting += OnGameStarting;
				return;
			}

			PlayRandomClip();
		}

		private void OnGameStarting()
		{
			GameManager.EventGameStarting -= OnGameStarting;
			PlayRandomClip();
		}

		/// <summary>
		/// The audibility handler is created once, for this single source with no owner, and the
		/// clip is only assigned here, without calling Play.
		/// </summary>
		private void PlayRandomClip()
		{
			if (!AudioSource)
			{
				if (AudioManager && AudioManager.ShowAdditionalDebugLogs)
				{
					Debug.LogWarning(this + " - PlayAmbientClip() - No AudioSource!");
				}
				return;
			}

			if (!AudibilityHandler)
			{
				AudibilityHandler = gameObject.GetOrAddComponent<PCStructureAmbientAudibilityHandler>();
				AudibilityHandler.Initialize(
					AudioManager,
					transform.position,
					new List<AudioSource>
						{
							AudioSource
						},
					null);
			}

			if (AudibilityHandler)
			{
				AudioSource.clip = Ambients.GetRandomElement();
			}
		}

		private void ClearCoroutine()
		{
			if (InitializationCoroutine == null)
			{
				return;
			}

			AudioManager.CoroutineManager.CancelCoroutine(InitializationCoroutine);
			InitializationCoroutine = null;
		}

		/// <summary>
		/// OnEnable runs after Awake, so AudioManager is already set when subscribing.
		/// </summary>
		private void OnEnable()
		{
			AudioManager.EventProvideAdditionalDebugData += OnEventProvideAdditionalDebugData;
		}

		private void OnDisable()
		{
			AudioManager.EventProvideAdditionalDebugData -= OnEventProvideAdditionalDebugData;
			if (AudibilityHandler)
			{
				AudibilityHandler.Dispose();
			}
		}

		private void OnEventProvideAdditionalDebugData()
		{
			float distanceFromListener = Vector3.Distance(transform.position, AudioManager.GetActiveAudioListener().transform.position);

			if (AudioSource != null && AudioSource.clip != null && AudioSource.volume > 0f && distanceFromListener <= AudioSource.maxDistance)
			{
				AudioManager.AddBuildingAmbientInRange($"{name} - {AudioSource.clip.name}");
			}
		}

		private void OnDestroy()
		{
			ClearCoroutine();

			// in case game was closed in main menu
			if (GameManager != null)
			{
				GameManager.EventGameStarting -= OnGameStarting;
			}
		}
	}
}
