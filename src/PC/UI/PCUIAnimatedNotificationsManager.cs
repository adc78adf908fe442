/*
 * Keeps one view per active notification log and stacks the views vertically with animated moves.
 * Assigning ActiveNotificationLogs triggers a rebuild. First, views whose log is no longer in the
 * list are hidden, reset and moved into a pool. Then each log, in list order, keeps its existing
 * view or takes a pooled or newly created one, and is placed below the views before it. The
 * log-to-view dictionary and the pool are the state shared between passes, and a view moves from
 * the pool into the dictionary when it is given a new log.
 */
using PC.ViewModels;
using UnityEngine;
using VM;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
	public class PCUIAnimatedNotificationsManager : MonoBehaviour
	{
		[SerializeField]
		private NotificationsLogViewModel NotificationObject;

		[SerializeField]
		private float Spacing = 10f;

		[SerializeField]
		private RectTransform InstantiateTransform;

		[Inject]
		private GenericMonoFactory Factory;

		/// <summary>
		/// Maps each shown log to the view displaying it; entries for logs missing from
		/// ActiveNotificationLogs are removed on every rebuild.
		/// </summary>
		private Dictionary<NotificationsLogModel, NotificationsLogViewModel> NotificationLogToGameObjectDictionary = new Dictionary<NotificationsLogModel, NotificationsLogViewModel>();

		/// <summary>
		/// Hidden views free for the next new log, whichever log they showed before.
		/// </summary>
		private List<NotificationsLogViewModel> UnusedNotificationsPool = new List<NotificationsLogViewModel>();

		private List<NotificationsLogModel> _ActiveNotificationLogs;

		public List<NotificationsLogModel> ActiveNotificationLogs
		{
			get
			{
				return _ActiveNotificationLogs;
			}
			set
			{
				_ActiveNotificationLogs = value;
				// Every assignment rebuilds the layout, even when the same list instance is
				// assigned again; changing the list in place does not.
				RecreateNotificationList();
			}
		}

		private void RecreateNotificationList()
		{
			// With no prefab assigned, the stored list is kept but no view is hidden, created or
			// moved.
			if (!NotificationObject)
			{
				return;
			}
			// Hiding runs first so the views it frees can be reused by new logs in this same pass.
			HideObjectsOfNotificationsThatNoLongerExist();
			InstantiateNotificationLogs();
		}

		private void InstantiateNotificationLogs()
		{
			// siblingIndex starts at -1 so the first log gets index 0; heightSoFar is the total
			// height plus Spacing of the views placed so far.
			int siblingIndex = -1;
			float heightSoFar = 0f;
			using (List<NotificationsLogModel>.Enumerator enumerator = ActiveNotificationLogs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					NotificationsLogModel current = enumerator.Current;
					siblingIndex++;
					if (NotificationLogToGameObjectDictionary.ContainsKey(current))
					{
						SetSiblingIndexAndRefreshViewModel(NotificationLogToGameObjectDictionary[current], siblingIndex);
						heightSoFar = SetPositionInHierarchy(NotificationLogToGameObjectDictionary[current], heightSoFar);
						continue;
					}
					NotificationsLogViewModel notificationsLogViewModel;
					// Takes the head of the pool before creating a view; new views go under
					// InstantiateTransform, or under this object when it is unset.
					if (UnusedNotificationsPool.IsNullOrEmpty())
					{
						notificationsLogViewModel = Factory.Create(NotificationObject, InstantiateTransform ? InstantiateTransform : base.transform);
					}
					else
					{
						notificationsLogViewModel = UnusedNotificationsPool[0];
						UnusedNotificationsPool.RemoveAt(0);
					}
					SetSiblingIndexAndSetViewModel(notificationsLogViewModel, current, siblingIndex);
					// isFirstAppear snaps a new view to y 0, so its smooth transition starts from
					// the top of the stack.
					heightSoFar = SetPositionInHierarchy(notificationsLogViewModel, heightSoFar, isFirstAppear: true);
					notificationsLogViewModel.InvokeEventBeginAppearAnimation();
					NotificationLogToGameObjectDictionary.Add(current, notificationsLogViewModel);
				}
			}
		}

		private float SetPositionInHierarchy(NotificationsLogViewModel notificationInstance, float heightSoFar, bool isFirstAppear = false)
		{
			RectTransform component = notificationInstance.GetComponent<RectTransform>();
			if (isFirstAppear)
			{
				component.localPosition = new Vector3(component.localPosition.x, 0f);
			}
			// Rebuilds the layout now so that rect.height reflects the content just set.
			LayoutRebuilder.ForceRebuildLayoutImmediate(component);
			// Targets are negative offsets: with Spacing 10 and views 40 and 30 high, the first
			// goes to 0, the second to -50, and 90 is returned.
			notificationInstance.InvokeEventSmoothPositionTransition(0f - heightSoFar);
			float height = notificationInstance.GetComponent<RectTransform>().rect.height;
			return heightSoFar + (height + Spacing);
		}

		private static void SetSiblingIndexAndSetViewModel(NotificationsLogViewModel notificationViewModelObject, NotificationsLogModel model, int siblingIndex)
		{
			notificationViewModelObject.Set(model);
			notificationViewModelObject.gameObject.TrySetActive(true);
			notificationViewModelObject.gameObject.transform.SetSiblingIndex(siblingIndex);
		}

		private static void SetSiblingIndexAndRefreshViewModel(NotificationsLogViewModel notificationViewModelObject, int siblingIndex)
		{
			notificationViewModelObject.RefreshViewModel();
			notificationViewModelObject.gameObject.transform.SetSiblingIndex(siblingIndex);
		}

		private void HideObjectsOfNotificationsThatNoLongerExist()
		{
			foreach (KeyValuePair<NotificationsLogModel, NotificationsLogViewModel> item in NotificationLogToGameObjectDictionary)
			{
				NotificationsLogModel key = item.Key;
				if (!ActiveNotificationLogs.Contains(key))
				{
					UnusedNotificationsPool.Add(item.Value);
					item.Value.gameObject.TrySetActive(false);
					// The animation is stopped and y reset to 0, so a reused view starts from the
					// same state as a freshly created one.
					item.Value.InvokeEventKillCurrentAnimation();
					RectTransform component = item.Value.GetComponent<RectTransform>();
					component.localPosition = new Vector3(component.localPosition.x, 0f);
				}
			}
			ClearDictionaryFromNotActiveElements();
		}

		private void ClearDictionaryFromNotActiveElements()
		{
			// Keys are first copied with ToList, since removing entries while enumerating the
			// dictionary would throw.
			foreach (NotificationsLogModel log in NotificationLogToGameObjectDictionary.Keys.Except(ActiveNotificationLogs).ToList())
			{
				NotificationLogToGameObjectDictionary.Remove(log);
			}
		}
	}
}
