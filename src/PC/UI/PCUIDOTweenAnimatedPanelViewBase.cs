/*
 * Empty show and hide hooks over the shared DOTween settings base; subclasses override them, and
 * EventHideSequenceFinished is exposed for listeners of a finished hide.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

    /// <summary>
    /// setup to run dotween animations
    /// </summary>
    public class PCUIDOTweenAnimatedPanelViewBase : PCUIDOTweenCustomBase
    {
        public UnityEvent EventHideSequenceFinished;

        public virtual void BeginPanelShowAnimation() { }

        public virtual void BeginPanelHideAnimation() { }

    }
