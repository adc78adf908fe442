/*
 * A Button nested inside another selectable that keeps its parent looking highlighted and passes
 * submit input up to it. While this button is selected it shows the FakeSelection image, and it
 * hides the image on deselect. Both happen only when a parent, the image and RetainParentHighlight
 * are all set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUINestedButton : Button
    {
        [SerializeField]
        private bool RetainParentHighlight = true;
        
        [SerializeField]
        public Selectable ParentSelectable;
        
        [SerializeField]
        public Image FakeSelection;

        public override void OnSelect(BaseEventData eventData)
        {
            if (ParentSelectable != null && FakeSelection != null && RetainParentHighlight)
            {
                FakeSelection.gameObject.SetActive(true);
            }
            
            base.OnSelect(eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            if (ParentSelectable != null && FakeSelection != null && RetainParentHighlight)
            {
                FakeSelection.gameObject.SetActive(false);
            }
            
            base.OnDeselect(eventData);
        }

        /// <summary>
        /// Base submit handling is skipped, so submitting this button raises no onClick of its own.
        /// Only a parent that is a Toggle receives the event.
        /// </summary>
        public override void OnSubmit(BaseEventData eventData)
        {
            if (ParentSelectable is Toggle asToggle)
            {
                asToggle.OnSubmit(eventData);
            }
        }
    }
}
