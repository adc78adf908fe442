/*
 * Drives the mods selection window's UnityEvents from its enable state and PCModsManager.Instance.
 * On enable it fires either the no-mods event or the flag-image event, depending on
 * IsAnyModAvailable, and then the opened event. On disable it fires the closed event. The
 * pause-menu input closes the window only while it is active. Returning from a follow-up window
 * reopens it, or closes it when no mods are available.
 */
using UnityEngine;
using PC.Mods;
using PC.PCInput;
using UnityEngine.Events;
using Zenject;

namespace PC.UI
{
	public  class PCModsSelectionView : MonoBehaviour
	{
		[Zenject.Inject]
		private IInputManager InputManager;
		
		/// <summary>
		/// Refetched from the singleton on every enable. ReturnFromNextWindow reads it, so it
		/// relies on OnEnable having run at least once.
		/// </summary>
		PCModsManager ModsManager;
		
		[SerializeField]
		public UnityEvent EventOnWindowClosed;
		[SerializeField]
		public UnityEvent EventOnWindowOpened;
		[SerializeField]
		public UnityEvent EventNoModsAvailable;
		[SerializeField]
		public UnityEvent EventCloseWindow;
		[SerializeField]
		public UnityEvent EventSetModsFlagImage;
		
		private void Awake()
		{
			InputManager.EventPauseMenu -= OnEventUICancelButtonDown;
			InputManager.EventPauseMenu += OnEventUICancelButtonDown;
		}
		
		private void OnDestroy()
		{
			InputManager.EventPauseMenu -= OnEventUICancelButtonDown;
		}

		private void OnEnable()
		{
			ModsManager = PC.Mods.PCModsManager.Instance;

			if (!ModsManager.IsAnyModAvailable)
			{
				EventNoModsAvailable?.Invoke();
			}
			else
			{
				EventSetModsFlagImage?.Invoke();
			}

			EventOnWindowOpened?.Invoke();
		}

		private void OnDisable()
		{
			EventOnWindowClosed?.Invoke();
			
		}

		private void OnEventUICancelButtonDown()
		{
			// The pause subscription lasts from Awake to OnDestroy, including while disabled, so
			// this check keeps a hidden window from firing the close event.
			if (isActiveAndEnabled)
			{
				EventCloseWindow?.Invoke();
			}
		}

		public void ReturnFromNextWindow()
		{
			if (!ModsManager.IsAnyModAvailable)
			{
				EventCloseWindow?.Invoke();
				return;
			}
			// Reactivating runs OnEnable again, which rechecks mod availability and fires the
			// opened event once more.
			gameObject.SetActive(true);
		}
	}

}
