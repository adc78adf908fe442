/*
 * Dims a UI element through its CanvasGroup when a linked multi-graphic toggle or button reports a
 * change in interactability. Awake subscribes Set to whichever of the two is assigned, and Set
 * writes either full alpha or AlphaWhenDisabled.
 */
using UnityEngine;
using VM.UI;

namespace PC.UI
{
    /// <summary>
    /// Fade MVVM-based Unity UI Toggle Objects based on the Toggle's Interactable Field.
    /// </summary>
    public class PCUIFadeSelectableWhenUninteractable : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup CanvasGroup;
        
        [SerializeField]
        private VMMultiGraphicToggle MultiGraphicToggle;
        
        [SerializeField]
        private VMMultiGraphicButton MultiGraphicButton;
        
        [SerializeField]
        private float AlphaWhenDisabled = 0.5f;

        private bool Initialized;
        
        private void Awake()
        {
            // With neither source assigned nothing subscribes, so alpha changes only when Set is
            // called directly.
            if (!MultiGraphicToggle && !MultiGraphicButton) return;
            Initialize();
        }

        private void Initialize()
        {
            // Guards against subscribing Set twice if Initialize runs again.
            if (Initialized) return;
            Initialized = true;
            
            if(MultiGraphicToggle)
                MultiGraphicToggle.EventChangeInteractibility += Set;
            
            if(MultiGraphicButton)
                MultiGraphicButton.EventChangeInteractibility += Set;
        }

        public void Set(bool interactable) => CanvasGroup.alpha = interactable ? 1 : AlphaWhenDisabled;
    }
}
