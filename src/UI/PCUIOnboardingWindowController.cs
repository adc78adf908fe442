/*
 * An onboarding window that puts the tech tree, the law tree and the tribes view into onboarding
 * mode whenever one of them is shown while the window is enabled. OnEnable handles views that are
 * already open and subscribes to later shows. OnDisable unsubscribes and tells all three views
 * that the sequence has finished. Uninstall also unsubscribes, with null checks, and drops the
 * references.
 */
using PC;
using PC.UI;
using UnityEngine;

namespace UI
{
    public class PCUIOnboardingWindowController : PCUIViewExpanded
    {
        [SerializeField] private PCUITechTreeManager TechTreeManager;
        [SerializeField] private PCUILawTreeManager LawTreeManager;
        [SerializeField] private PCUITribesInfoAndRelationsView TribesInfoAndRelationsView;

        public override void OnEnable()
        {
            // A view that is already open has raised its shown event, so it is handled here
            // directly or it would not enter onboarding mode.
            if (TechTreeManager.IsShown)
            {
                HandleTechTreeWindowInput();
            }
            // Each subscription made here is removed in OnDisable, so repeated enable cycles do
            // not stack handlers.
            TechTreeManager.EventViewShown += HandleTechTreeWindowInput;
            
            
            if (LawTreeManager.IsShown)
            {
                HandleLawTreeWindowInput();
            }
            LawTreeManager.EventViewShown += HandleLawTreeWindowInput;
            
            if (TribesInfoAndRelationsView.IsShown)
            {
                HandleTribeWindowInput();
            }
            TribesInfoAndRelationsView.EventViewShown += HandleTribeWindowInput;
            
            // The base enable runs only after all three views are handled and subscribed.
            base.OnEnable();
        }

        public override void Uninstall()
        {
            // Null-checked because the serialized references may be missing at teardown.
            if (TechTreeManager != null)
            {
                TechTreeManager.EventViewShown -= HandleTechTreeWindowInput;
            }

            if (LawTreeManager != null)
            {
                LawTreeManager.EventViewShown -= HandleLawTreeWindowInput;
            }
            
            if (TribesInfoAndRelationsView != null)
            {
                TribesInfoAndRelationsView.EventViewShown -= HandleTribeWindowInput;
            }

            TechTreeManager = null;
            LawTreeManager = null;
            TribesInfoAndRelationsView = null;
            
            base.Uninstall();
        }

        protected override void OnDisable()
        {
            TechTreeManager.EventViewShown -= HandleTechTreeWindowInput;
            LawTreeManager.EventViewShown -= HandleLawTreeWindowInput;
            TribesInfoAndRelationsView.EventViewShown -= HandleTribeWindowInput;
            // The finish call goes to all three views, whether or not they were shown.
            TechTreeManager.HandleOnboardingSequenceFinished();
            LawTreeManager.HandleOnboardingSequenceFinished();
            TribesInfoAndRelationsView.HandleOnboardingSequenceFinished();
            
            base.OnDisable();
        }

        /// <summary>
        /// These handlers only relay the shown event to the matching view's onboarding entry point.
        /// </summary>
        private void HandleTechTreeWindowInput()
        {
            TechTreeManager.HandleOnboardingSequenceShown();
        }

        private void HandleLawTreeWindowInput()
        {
            LawTreeManager.HandleOnboardingSequenceShown();
        }

        private void HandleTribeWindowInput()
        {
            TribesInfoAndRelationsView.HandleOnboardingSequenceShown();
        }
    }
}
