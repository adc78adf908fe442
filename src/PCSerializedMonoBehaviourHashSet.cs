/*
 * Pools clones of a template MonoBehaviour and keeps idle ones under a default parent. The
 * constructor creates two clones up front. PullOutFromHashSet reuses a pooled clone or makes a new
 * one, and PutBackToHashSet returns a clone with a chosen way of hiding it. Postponed
 * deactivations count down in ScheduleObjectsToDeactivate. FinalizeDeactivateWaitingObjects then
 * switches off the clones whose countdown finished, so the caller controls when each step runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;


[Serializable]
public class PCSerializedMonoBehaviourHashSet
{
	#region Nested Types

	public enum EPutBackDeactivationType
	{
		WithoutChange,
		DeactivateImmediately,
		DeactivatePostponed,
		RepositionToUnseenPlace
	}
	

	#endregion
	

	#region Constants

	private const int HashSetMinCount = 2;
	
	private const int MaxRefillsAtOnce = 1;
	

	#endregion


	#region Fields

	private MonoBehaviour Template;
	private GameObject DefaultParentObject;

	private event Action<MonoBehaviour> EventInstantiated;
	private event Predicate<MonoBehaviour> CanDeactivateNow;
	
	private List<MonoBehaviour> Pool = new ();
	/// <summary>
	/// Maps each pooled instance to the seconds left before it is queued for deactivation.
	/// </summary>
	private Dictionary<MonoBehaviour, float> ObjectsToDeactivate = new Dictionary<MonoBehaviour, float>();
	private HashSet<MonoBehaviour> ObjectsToDeactivateInNextFrame = new HashSet<MonoBehaviour>();

	#endregion


	#region Public methods
	
	/// <summary>
	/// Clones built here go under parentObject. onInstantiated is stored before the loop so that
	/// the first two clones are reported too.
	/// </summary>
	public PCSerializedMonoBehaviourHashSet([NotNull] MonoBehaviour template, [NotNull] GameObject parentObject,
		Action<MonoBehaviour> onInstantiated = null, [CanBeNull] Predicate<MonoBehaviour> checkCanDeactivateNow = null)
	{
		if (onInstantiated != null)
		{
			EventInstantiated = onInstantiated;
		}

		if (checkCanDeactivateNow != null)
		{
			CanDeactivateNow = checkCanDeactivateNow;
		}
		
		Template = template;
		DefaultParentObject = parentObject;

		for (int i = 0; i < HashSetMinCount; i++)
		{
			Pool.Add(InstantiateFromTemplate(DefaultParentObject.transform));
		}
		
	}
	
	[NotNull]
	public MonoBehaviour PullOutFromHashSet([NotNull] GameObject parentObject, Predicate<MonoBehaviour> getBestElement = default)
	{
		if (0 < Pool.Count)
		{
			int index = 0;
			if (getBestElement != null)
			{
				// If nothing matches, FindIndex returns -1 and the first pooled element is used
				// instead.
				index = Pool.FindIndex(getBestElement);
				if (index < 0)
				{
					index = 0;
				}
			}
			
			// Get from pool
			var item = Pool[index];
			Pool.RemoveAt(index);
			// Cancels any pending deactivation so that a reused instance is not switched off while
			// in use.
			ObjectsToDeactivate.Remove(item);
			ObjectsToDeactivateInNextFrame.Remove(item);

			item.transform.parent = parentObject.transform;
			
			return item;
		}
		
		// Instantiate new
		return InstantiateFromTemplate(parentObject.transform);
	}
	
	public void PutBackToHashSet(MonoBehaviour elem, EPutBackDeactivationType deactivationType)
	{
		switch (deactivationType)
		{
			case EPutBackDeactivationType.DeactivateImmediately:
				elem.gameObject.TrySetActive(false);
				break;
			case EPutBackDeactivationType.DeactivatePostponed:
				// Starts a 10-second countdown. Dictionary.Add throws ArgumentException if this
				// element already has a countdown pending.
				ObjectsToDeactivate.Add(elem, 10f);
				break;
			case EPutBackDeactivationType.RepositionToUnseenPlace:
				elem.transform.position = new Vector3(0f, -100f, 0f);
				break;
			case EPutBackDeactivationType.WithoutChange:
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(deactivationType), deactivationType, null);
		}
		
		// Reset the parent to default
		elem.transform.parent = DefaultParentObject.transform;
		
		Pool.Add(elem);
	}

	public bool TryRefill()
	{
		bool refilled = false;
		for (int i = 0; i < MaxRefillsAtOnce; i++)
		{
			if (!CheckHaveToRefill())
			{
				break;
			}
			
			MonoBehaviour newElem = InstantiateFromTemplate(DefaultParentObject.transform);
			// A zero timer lets the next ScheduleObjectsToDeactivate queue this clone, so refilled
			// clones end up inactive.
			ObjectsToDeactivate.Add(newElem, 0f);
			Pool.Add(newElem);
				
			refilled = true;
		}

		return refilled;
	}
	

	#endregion


	#region Private methods

	private MonoBehaviour InstantiateFromTemplate(Transform parent)
	{
		var newInstance = UnityEngine.Object.Instantiate(Template, parent);
		
		if (EventInstantiated != null)
		{
			EventInstantiated.Invoke(newInstance);
		}
		
		return newInstance;
	}
	
	public void ScheduleObjectsToDeactivate()
	{
		if (ObjectsToDeactivate.Count <= 0)
		{
			return;
		}

		// Iterates over a copy because the loop removes and updates entries of
		// ObjectsToDeactivate.
		var tempDictionary = ObjectsToDeactivate.ToDictionary(o => o.Key, o => o.Value);
		foreach (var objectToDeactivate in tempDictionary)
		{
			var component = objectToDeactivate.Key;
			var deactivationTimeSeconds = objectToDeactivate.Value;

			if (deactivationTimeSeconds < 0f)
			{
				continue;
			}
			
			// Delta time is capped at 1/60 s, so a 10 s countdown takes at least 600 calls. The
			// CanDeactivateNow predicate, if set, can end the wait early.
			deactivationTimeSeconds -= Mathf.Clamp(Time.deltaTime, 0f, 0.016666668f);
			
			// Should be deactivated
			if (deactivationTimeSeconds <= 0f || (CanDeactivateNow != null && CanDeactivateNow.Invoke(component)))
			{
				// Remove from deactivation list
				ObjectsToDeactivate.Remove(component);

				// Schedule deactivation in next frame
				ObjectsToDeactivateInNextFrame.Add(component);
			}
			else
			{
				// It is not ready to deactivate, update timer
				ObjectsToDeactivate[component] = deactivationTimeSeconds;
			}
		}
	}

	public void FinalizeDeactivateWaitingObjects()
	{
		if (ObjectsToDeactivateInNextFrame.Count <= 0)
		{
			return;
		}

		foreach (var objectToDeactivate in ObjectsToDeactivateInNextFrame)
		{
			// Unity's overloaded bool check skips instances destroyed while waiting.
			if (objectToDeactivate)
			{
				objectToDeactivate.gameObject.TrySetActive(false);
			}
		}
		
		ObjectsToDeactivateInNextFrame.Clear();
	}

	private bool CheckHaveToRefill()
	{
		// With a minimum of 2, a pool of 2 needs a refill and a pool of 3 does not.
		return (Pool.Count <= HashSetMinCount);
	}
	

	#endregion
}
