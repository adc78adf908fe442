/*
 * Shows a pooled list of citizen status notifications and raises issue events when new statuses
 * appear. Status changes only schedule a rebuild for LateUpdate, so many changes in one frame cost
 * one rebuild. The rebuild filters the per-status counts, sorts them, groups the statuses by
 * problem tier and category into StatusSets, and binds one element per group, reusing earlier
 * elements before creating new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.Citizens.Needs;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
	public class PCUIDemandsView : PCUIView
	{
		[SerializeField] private PCUINotificationElement NotificationPrefab;
		[SerializeField] private RectTransform NotificationRoot;

		[Inject] private PCCitizenManager CitizenManager;
		[Inject] private IGameManager GameManager;
		[Inject] private PCDefaults Defaults;
		[Inject] private PCCitizenNeedsDataManager NeedsManager;

		private List<PCUINotificationElement> Notifications = new();
		
		private Dictionary<PCCitizenStatusInstance, List<PCCitizenStatusInstance>> StatusSets = new();
		
		[Inject(Id = "CoreEventNewIssueAppeared")] private VMEventVoid CoreEventNewIssueAppeared;
		[Inject(Id = "CoreEventNewSevereIssueAppeared")] private VMEventVoid CoreEventNewSevereIssueAppeared;
		
		/// <summary>
		/// Holds at most one pending rebuild, which LateUpdate runs and then clears.
		/// </summary>
		private System.Action ActionAtEndOfFrame;

		/// <summary>
		/// Rebuilds the elements at the end of each frame in which a citizen's status changed, and
		/// once the game is ready.
		/// </summary>
		[Inject]
		public void Initialize()
		{
			CitizenManager.GetState().EventCitizenStatusChanged += CitizenStatusChanged;
			if (GameManager.IsGameReadyToPlay())
			{
				OnGameReadyToPlay();
			}
			else
			{
				GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
			}
		}

		protected override void OnDestroy()
		{
			if ( GameManager != null )
			{
				GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
			}

			base.OnDestroy();
		}
		
		private void OnGameReadyToPlay()
		{
			GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);
			// A null tribe is enough, since CitizenStatusChanged ignores its argument.
			CitizenStatusChanged(null);
		}
		
		private void LateUpdate()
		{
			ActionAtEndOfFrame?.Invoke();
			ActionAtEndOfFrame = null;
		}

		private void InitializeNotification(PCUINotificationElement notification)
		{
			notification.Initialize();
			notification.Hide();
		}
		
		private void CitizenStatusChanged(PCCitizenTribe tribe)
		{
			// Removing before adding keeps a single subscription, so any number of changes in one
			// frame leads to one rebuild.
			ActionAtEndOfFrame -= TryPopulateNotifications;
			ActionAtEndOfFrame += TryPopulateNotifications;
		}

		private void TryPopulateNotifications()
		{
			var statusToCount = CitizenManager.GetCitizenStatusCountsInActiveTribesByStatus();
			var statusInstances = statusToCount.Keys.ToList();
			// Filtering runs before the pool is updated, so the mortality check in
			// CanAddNotificationForStatus sees the elements as the previous rebuild left them.
			statusInstances.RemoveAll(( statusInstance ) => !CanAddNotificationForStatus( statusInstance, statusToCount[statusInstance] ) );

			statusInstances = CitizenManager.ConvertCitizenStatusInstancesToSortedList( statusInstances );

			PopulateNotifications(statusInstances, statusToCount);
		}

		private void PopulateNotifications(List<PCCitizenStatusInstance> statusInstances, Dictionary<PCCitizenStatusInstance, int> statusToCount)
		{
			LayoutRebuilder.MarkLayoutForRebuild(NotificationRoot);
			var currentNotificationsCount = 0;
			PCUINotificationElement notification = null;
			// The dictionary copy matters. Select is deferred, so without the copy it would read
			// StatusSets after Clear, yield nothing, and every status would count as new.
			var previousStatusesIds = new Dictionary<PCCitizenStatusInstance, List<PCCitizenStatusInstance>>(StatusSets).Select( ( pair ) => pair.Key.GetId() );
			StatusSets.Clear();
			foreach ( var statusInstance in statusInstances )
			{
				// A status joins the first existing group with the same problem tier and category;
				// otherwise it starts a group keyed by itself. For example, two severe statuses of
				// one category form one group, keyed by whichever comes first in sorted order.
				var statusMatch = GetStatusMatch( statusInstance );
				if ( statusMatch != null )
				{
					StatusSets[statusMatch].Add( statusInstance );
				}
				else
				{
					StatusSets.Add(statusInstance, new List<PCCitizenStatusInstance>() );
					StatusSets[statusInstance].Add( statusInstance );
				}
			}
			
			foreach ( var statusSet in StatusSets )
			{
				// Elements are reused by index. Only when the pool runs out is a new one created,
				// initialized hidden and added.
				if(currentNotificationsCount < Notifications.Count)
				{
					notification = Notifications[currentNotificationsCount];
				}
				else
				{
					notification = Factory.Create(NotificationPrefab, NotificationRoot);
					InitializeNotification(notification);
					Notifications.Add(notification);
				}
				notification.Show();
				SetNotificationElement(notification, statusSet, statusToCount);
				currentNotificationsCount++;
			}

			// Deactivate receives the pool and the number of elements used in this rebuild.
			Deactivate(Notifications, currentNotificationsCount);

			// A group is new when its key's ID was not among the previous keys. New non-severe
			// groups and new severe groups raise separate events, and both can fire in one
			// rebuild.
			var issues = StatusSets.Select(( pair ) => pair.Key ).Where(( status ) => !previousStatusesIds.Contains( status.GetId() ) );
			if ( issues.Any( (status) => status.ProblemTier != PCDataCitizenStatusesTuple.EProblemTier.severe ) )
			{
				CoreEventNewIssueAppeared.Invoke();
			}
			if ( issues.Any( (status) => status.ProblemTier == PCDataCitizenStatusesTuple.EProblemTier.severe ) )
			{
				CoreEventNewSevereIssueAppeared.Invoke();
			}
		}
		
		private PCCitizenStatusInstance GetStatusMatch( PCCitizenStatusInstance statusInstance )
		{
			return StatusSets.Keys.FirstOrDefault( ( set ) => set.ProblemTier == statusInstance.ProblemTier && set.Data.StatusCategory == statusInstance.CategoryAsset.Data.ID );
		}

		private void SetNotificationElement( PCUINotificationElement element, KeyValuePair<PCCitizenStatusInstance, List<PCCitizenStatusInstance>> statusInstanceSet, Dictionary<PCCitizenStatusInstance, int> statusToCount )
		{
			// Groups whose category type is Current or Other still use an element and count toward
			// the pool, but that element is hidden.
			if ( statusInstanceSet.Key.CategoryAsset.Data.Type == PCDataCitizenStatusesCategoriesTuple.EType.Current || statusInstanceSet.Key.CategoryAsset.Data.Type == PCDataCitizenStatusesCategoriesTuple.EType.Other )
			{
				element.Hide();
				return;
			}

			// A mortality group that gets this far sets CanAutoRemoveDeathStatusInBuildings to
			// false on the citizen state.
			if ( statusInstanceSet.Key.CategoryAsset == NeedsManager.StatusCategoriesAssetSet.MortalityCategory )
			{
				CitizenManager.GetState().CanAutoRemoveDeathStatusInBuildings = false;
			}

			element.Set(statusInstanceSet, statusToCount);
		}

		
		private bool CanAddNotificationForStatus( PCCitizenStatusInstance statusInstance, int count )
		{
			// Non-mortality statuses, and a null status, always pass. Mortality needs a positive
			// count: with MortalityNotificationThreshold of 5, a count of 5 or more passes, while
			// a count of 3 passes only if some element is shown and its GameObject is active.
			if ( statusInstance && statusInstance.CategoryAsset == NeedsManager.StatusCategoriesAssetSet.MortalityCategory )
			{
				if ( count > 0 )
				{
					if ( count < Defaults.MortalityNotificationThreshold )
					{
						return Notifications.Exists( ( element ) => element.IsShown && element.gameObject.activeSelf ) ;
					}
					return true;
				}
				
				return false;
			}
			return true;
		}
	}
}
