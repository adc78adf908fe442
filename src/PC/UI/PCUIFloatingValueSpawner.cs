/*
 * Batches value changes into one floating label. Each queue call adds to a running total and
 * starts a wait, and Update spawns a single label once more than SpawnDelay of unscaled time has
 * passed. New queue calls do not reset QueueTicker, so values that arrive during the wait join the
 * pending label.
 */
using System.Collections.Generic;
using PC.ViewModels;
using UnityEngine;
using VM;
using Zenject;

namespace PC.UI
{
	public class PCUIFloatingValueSpawner : MonoBehaviour
	{
		[Inject]
		protected GenericMonoFactory Factory;

		[SerializeField]
		private PCUIFloatingValue FloatingValuePrefab;

		[SerializeField]
		private float SpawnDelay;

		[SerializeField]
		private RectTransform SpawnPoint;

		private PCFloatingValueModel FloatingValueModel;

		private bool WaitingToSpawn;

		private int QueuedValue;

		private float QueueTicker;

		/// <summary>
		/// Rebuilds the model on every call with the summed total and the latest resource's icon:
		/// +3 then +2 shows 5.
		/// </summary>
		public void QueueFloatingValue(KeyValuePair<PCResource, int> data)
		{
			QueuedValue += data.Value;
			WaitingToSpawn = true;
			FloatingValueModel = new PCFloatingValueModel
			{
				Icon = data.Key.Icon,
				Value = QueuedValue
			};
		}

		/// <summary>
		/// Keeps the caller's model as given, so the label shows that model's own Value rather than
		/// the accumulated total.
		/// </summary>
		public void QueueFloatingValueWithIcon(PCFloatingValueModel floatingValueModel)
		{
			FloatingValueModel = floatingValueModel;
			QueuedValue += FloatingValueModel.Value;
			WaitingToSpawn = true;
		}

		private void SpawnQueuedValue()
		{
			WaitingToSpawn = false;
			QueueTicker = 0f;
			// A net total of zero spawns nothing, for example +4 followed by -4.
			if (QueuedValue != 0)
			{
				PCUIFloatingValue floatingValue = Factory.Create<PCUIFloatingValue>(FloatingValuePrefab, SpawnPoint);
				floatingValue.OnSpawn(FloatingValueModel);
				QueuedValue = 0;
			}
		}

		private void Update()
		{
			if (WaitingToSpawn)
			{
				QueueTicker += Time.unscaledDeltaTime;
				if (QueueTicker > SpawnDelay)
				{
					SpawnQueuedValue();
				}
			}
		}
	}
}
