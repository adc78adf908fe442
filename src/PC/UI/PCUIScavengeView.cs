/*
 * Hides the scavenge panel on a long-press cancel, with the handler added by Initialize and
 * removed by Uninstall, which OnDestroy also calls.
 */
using PC.PCInput;
using Zenject;

namespace PC.UI
{
    public class PCUIScavengeView : PCUIAnimatedPanelView
    {
        [Inject]
        private IInputManager InputManager;

        public void Initialize()
        {
            InputManager.EventUICancelLongPress += Hide;

            gameObject.SetActive(false);
        }

        public override void Uninstall()
        {
            // Skips the unsubscribe when no InputManager was injected.
            if(InputManager != null) {
                InputManager.EventUICancelLongPress -= Hide;
            }
            base.Uninstall();
        }

        protected override void OnDestroy()
        {
            Uninstall();
            base.OnDestroy();
        }
    }
}
