using System;
using System.Collections;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// Runs coroutines and delayed calls for objects that can't run their own (inactive views,
    /// plain classes), and cancels them.
    /// </summary>
    public class PCCoroutineManager : MonoBehaviour
    {
        public Coroutine CreateCoroutine(IEnumerator routine) => StartCoroutine(routine);

        /// <summary>
        /// Calls the action after the delay, in unscaled time when <paramref name="realtime"/> is set.
        /// </summary>
        public Coroutine DelayedCall(float delay, Action action, bool realtime = false) => StartCoroutine(CallAfter(delay, action, realtime));

        public void CancelCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }

        public void CancelCoroutine(IEnumerator routine)
        {
            if (routine != null)
            {
                StopCoroutine(routine);
            }
        }

        private static IEnumerator CallAfter(float delay, Action action, bool realtime)
        {
            if (realtime)
            {
                yield return new WaitForSecondsRealtime(delay);
            }
            else
            {
                yield return new WaitForSeconds(delay);
            }
            action?.Invoke();
        }
    }
}
