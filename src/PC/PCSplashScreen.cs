/*
 * Exposes the splash screen's show, hide and end steps as inspector-wired UnityEvents, plus a
 * direct restart of the transition animator.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PC
{
    public class PCSplashScreen : MonoBehaviour
    {
        [SerializeField] private UnityEvent EventShowSplashScreen;
        [SerializeField] private UnityEvent EventHideSplashScreen;
        [SerializeField] private UnityEvent EventSplashScreenEnded;
        [SerializeField] private Animator SplashScreenTransitionAnimator;
        public void StartAppearAnimation()
        {
            EventShowSplashScreen?.Invoke();
        }
        public void StartHideAnimation()
        {
            EventHideSplashScreen?.Invoke();
        }
        public void StartTransitionAnimation()
        {
            // Restarts the named state at normalized time 0; layer -1 lets the animator find the
            // layer holding that state.
            SplashScreenTransitionAnimator.Play("SplashScreenTransitionMaskAnimation", -1, 0);
        }
        public void InvokeEventSplashScreenEnded()
        {
            EventSplashScreenEnded?.Invoke();
        }
    }
}
