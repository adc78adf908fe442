/*
 * Collects stat changes for unrest, citizen count and influence, summing the values per kind.
 * Update plays them one kind at a time through serialized UnityEvents that carry the summed
 * amount. After each spawn it waits SpawnDelay seconds of unscaled time before the next. When
 * several kinds are pending, it prefers one that differs from the last kind shown, so the kinds
 * alternate. A kind's total is cleared as soon as its event fires, and amounts queued during the
 * wait add to the fresh total.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PC.UI
{
    /// <summary>
    /// Queues floating stat values and displays them one type at a time, with a delay between spawns.
    /// </summary>
    public class PCUITribeLeaderFloatingValues : MonoBehaviour
    {
        public enum EFloatingValueType
        {
            Unrest,
            CitizenCount,
            Influence
        }

        [SerializeField]
        private float SpawnDelay;

        /// <summary>
        /// Running total per kind, where 0 means nothing is pending; positive and negative changes
        /// cancel, so +3 followed by -3 queues nothing.
        /// </summary>
        private Dictionary<EFloatingValueType, int> QueuedValueDictionary = new Dictionary<EFloatingValueType, int>()
        {
            {EFloatingValueType.Unrest, 0 },
            {EFloatingValueType.CitizenCount, 0 },
            {EFloatingValueType.Influence, 0 }
        };

        [SerializeField]
        private UnityEvent<int> SpawnUnrestAnimation;

        [SerializeField]
        private UnityEvent<int> SpawnCitizenAnimation;

        [SerializeField]
        private UnityEvent<int> SpawnInfluenceAnimation;

        private EFloatingValueType LastAnimationTypePlayed;

        /// <summary>
        /// True while some total may be non-zero; Update uses it to decide whether to try a spawn.
        /// </summary>
        private bool RequestDisplayFloatingValue;

        /// <summary>
        /// True from a spawn until more than SpawnDelay has passed, and it blocks new spawns during
        /// that wait.
        /// </summary>
        private bool AlreadyDisplayingFloatingValue;

        /// <summary>
        /// Unscaled seconds since the last spawn, so the wait also advances while Time.timeScale is
        /// zero.
        /// </summary>
        private float QueueTicker;

        public void QueueFloatingUnrestValue(int value)
        {
            QueueFloatingValue(EFloatingValueType.Unrest, value);
        }

        public void QueueFloatingCitizenCountValue(int value)
        {
            QueueFloatingValue(EFloatingValueType.CitizenCount, value);
        }

        public void QueueFloatingInfluenceValue(int value)
        {
            QueueFloatingValue(EFloatingValueType.Influence, value);
        }

        #region Delayed Value Spawning

        /// <summary>
        /// Adds a value to the queue to show floating-values stats in a future frame, only once per frame.
        /// </summary>
        /// <param name="valueType">Which stat. UNREST, CITIZENS, INFLUENCE. Display each stat one by one.</param>
        /// <param name="value">The value to display.</param>
        private void QueueFloatingValue(EFloatingValueType valueType, int value)
        {
            QueuedValueDictionary[valueType] += value;
            RequestDisplayFloatingValue = true;
        }

        private void SpawnQueuedValue()
        {
            List<EFloatingValueType> valueTypesToDisplay = QueuedValueDictionary
                                                            .Where(kv => kv.Value != 0)
                                                            .Select(x => x.Key)
                                                            .ToList();

            // Happens when queued values summed to zero, for example +2 then -2: the request is
            // dropped without spawning anything.
            if (valueTypesToDisplay.Count <= 0)
            {
                RequestDisplayFloatingValue = false;
                QueueTicker = 0;
                return;
            }

            if (valueTypesToDisplay.Count == 1)
            {
                SpawnQueuedValue(valueTypesToDisplay.First());
            }
            else
            {
                // find type that was not played last
                if (valueTypesToDisplay.FindIndex(type => type == LastAnimationTypePlayed) < 0)
                {
                    // The last kind shown is no longer pending, so the first pending kind in the
                    // dictionary's enumeration plays.
                    SpawnQueuedValue(valueTypesToDisplay.First());
                }
                else
                {
                    // Example: Unrest played last and Unrest and Influence are pending, so
                    // Influence plays now and Unrest plays after the next wait.
                    SpawnQueuedValue(valueTypesToDisplay.First(type => type != LastAnimationTypePlayed));
                }
            }
        }

        private void SpawnQueuedValue(EFloatingValueType valueType)
        {
            LastAnimationTypePlayed = valueType;

            // The wait starts here, and Update clears the flag once QueueTicker exceeds
            // SpawnDelay.
            AlreadyDisplayingFloatingValue = true;
            QueueTicker = 0;

            if (QueuedValueDictionary[valueType] == 0)
            {
                return;
            }

            switch (valueType)
            {
                case EFloatingValueType.Unrest:
                    SpawnUnrestAnimation?.Invoke(QueuedValueDictionary[valueType]);
                    break;
                case EFloatingValueType.CitizenCount:
                    SpawnCitizenAnimation?.Invoke(QueuedValueDictionary[valueType]);
                    break;
                case EFloatingValueType.Influence:
                    SpawnInfluenceAnimation?.Invoke(QueuedValueDictionary[valueType]);
                    break;
                default:
                    break;
            }

            // Cleared after the event fires, so the listener gets the whole summed amount and
            // later queues start again from zero.
            QueuedValueDictionary[valueType] = 0;

            // keep requesting while other values are still pending
            IEnumerable<EFloatingValueType> valuesThatArePending = QueuedValueDictionary
                                                                        .Where(kv => kv.Value != 0)
                                                                        .Select(x => x.Key);
            RequestDisplayFloatingValue = !valuesThatArePending.IsNullOrEmpty();
        }

        /// <summary>
        /// Each frame does one of three things: nothing when idle, one spawn when not waiting, or
        /// advancing the wait.
        /// </summary>
        private void Update()
        {
            if (!RequestDisplayFloatingValue && !AlreadyDisplayingFloatingValue)
            {
                return;
            }

            if (!AlreadyDisplayingFloatingValue)
            {
                SpawnQueuedValue();
            }
            else
            {
                QueueTicker += Time.unscaledDeltaTime;
                // The test is strict: with SpawnDelay 0.5 and 0.2 s frames, the flag clears on the
                // third frame after a spawn (0.6 s), and the next spawn happens on the frame after
                // that.
                if (QueueTicker > SpawnDelay)
                {
                    ResetFlags();
                }
            }
        }

        private void ResetFlags()
        {
            AlreadyDisplayingFloatingValue = false;
        }

        #endregion
    }
}
