/*
 * A TMP dropdown that keeps its opened list so it can scroll that list toward the current item.
 * Submit and click both scroll by the selected value's index. OnDropdownOptionSelected is a public
 * handler that scrolls just enough to bring a hovered or selected item into view.
 */
namespace PC.UI
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class PCUITMPDropdown : TMP_Dropdown
    {
        private GameObject ThisDropdownObject;

        protected override GameObject CreateDropdownList(GameObject template)
        {
            // The instance is kept because AutoScrollToSelectedItemOnSelect measures the list's
            // height from it, so that method only works after a list has been opened.
            ThisDropdownObject = Instantiate(template);
            return ThisDropdownObject;
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            base.OnSubmit(eventData);
            AutoScrollToSelectedItemOnEnter();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            AutoScrollToSelectedItemOnEnter();
        }

        /// <summary>
        /// Needed delayed function for enter action.
        /// </summary>
        private void AutoScrollToSelectedItemOnEnter()
        {
            var tempScrollBar = GetComponentInChildren<ScrollRect>()?.verticalScrollbar;
            var tempTmpDropdown = this;
            if (tempScrollBar && tempTmpDropdown.IsActive() && tempTmpDropdown.IsInteractable())
            {
                if (tempTmpDropdown.options.Count > 1 && (tempScrollBar != null))
                {
                    // Turns the selected index into a 0..1 fraction. For example, with 5 options
                    // and value 1 this gives 0.25, and a bottom-to-top scrollbar then gets 0.75.
                    // Requiring more than one option avoids dividing by zero.
                    var selectedAlpha = tempTmpDropdown.value / (float)(tempTmpDropdown.options.Count - 1);
                    var scrollValue = tempScrollBar.direction == Scrollbar.Direction.TopToBottom ? selectedAlpha : 1f - selectedAlpha;
                    // The value is kept slightly above zero.
                    tempScrollBar.value = Mathf.Max(0.001f, scrollValue);
                }
            }
        }

        public void OnDropdownOptionSelected(BaseEventData item)
        {
            var tempSelectedTransform = item.selectedObject.GetComponent<RectTransform>();
            if (tempSelectedTransform)
            {
                AutoScrollToSelectedItemOnSelect(tempSelectedTransform);
            }
        }

        private void AutoScrollToSelectedItemOnSelect(RectTransform itemRectTransform)
        {
            var tempScrollBar = GetComponentInChildren<ScrollRect>()?.verticalScrollbar;
            var tempDropdownRectTransform = ThisDropdownObject.GetComponent<RectTransform>();
            var tempViewportRectTransform = itemRectTransform.parent.gameObject.transform as RectTransform;
            if (!tempScrollBar || !tempViewportRectTransform || !tempDropdownRectTransform)
            {
                return;
            }

            var viewportHeight = tempViewportRectTransform.rect.height;
            var dropdownHeight = tempDropdownRectTransform.rect.height;
            // Maps the scrollbar value to the top of the visible window in content units. With a
            // viewport height of 500 and a dropdown height of 200, value 1 gives 500 and value 0
            // gives 200. The window then spans down to lowerScrollThreashold.
            var currentYPosition = viewportHeight * tempScrollBar.value + (1f - tempScrollBar.value) * dropdownHeight;
            var lowerScrollThreashold = currentYPosition - dropdownHeight;

            var itemHeight = itemRectTransform.rect.height;
            // Adds the part of the item's height above its pivot to get the item's top edge;
            // upperItemBoundary is that top edge minus the full height.
            var itemYPosition = itemRectTransform.anchoredPosition.y + itemRectTransform.pivot.y * itemHeight;
            var upperItemBoundary = itemYPosition - itemHeight;

            //** If you select/hover items that are higher the dropdown list - than you should scroll the list up.
            if (itemYPosition > currentYPosition)
            {
                // Solves the position formula for the value that puts the window's top at the
                // item's top: (itemY − dropdownHeight) / (viewportHeight − dropdownHeight).
                var newYPosition = (itemYPosition - dropdownHeight) / (viewportHeight - dropdownHeight);
                tempScrollBar.value = newYPosition;
            }
            else if (upperItemBoundary < lowerScrollThreashold)
            {
                //** If you select/hover items that are lower the dropdown list - than you should scroll the list down.
                var newYPosition = upperItemBoundary / (viewportHeight - dropdownHeight);
                tempScrollBar.value = newYPosition;
            }
        }
    }
}
