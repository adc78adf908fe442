using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace VM
{
    /// <summary>
    /// Keeps track of the shown tooltips and places them: the hover tooltips (one, plus those
    /// opened from inside a nestable tooltip's panel) and the one special tooltip that code shows
    /// (a world object's tooltip, the default tooltip, the chosen building's), which can be blocked.
    /// Tooltips open at the cursor, moved by <see cref="TooltipOffset"/>.
    /// </summary>
    public class VMFixedTooltipController : MonoBehaviour
    {
        private static VMFixedTooltipController Instance;

        [SerializeField] private VMFixedTooltipPositionGetter PositionGetter;

        [Inject] private GenericMonoFactory Factory;

        /// <summary>
        /// Distance in pixels from the cursor to a tooltip's corner.
        /// </summary>
        public int TooltipOffset = 10;

        /// <summary>
        /// Raised each time a tooltip closes.
        /// </summary>
        public event Action TooltipHidden;

        private readonly List<VMFixedTooltip> HoverTooltips = new List<VMFixedTooltip>();
        private VMFixedTooltip SpecialTooltip;
        private bool SpecialTooltipsBlocked;
        private bool SpecialTooltipFollowsCursor;

        /// <summary>
        /// The scene's controller; one is made if the scene has none.
        /// </summary>
        public static VMFixedTooltipController Get()
        {
            if (!Instance)
            {
                Instance = FindObjectOfType<VMFixedTooltipController>();
            }
            if (!Instance)
            {
                Instance = new GameObject(nameof(VMFixedTooltipController)).AddComponent<VMFixedTooltipController>();
            }
            return Instance;
        }

        /// <summary>
        /// A copy of a tooltip's content prefab in its panel, injected as the scene's objects are.
        /// </summary>
        internal VMFixedTooltipContent CreateContent(VMFixedTooltipContent prefab, Transform panel) => Factory.Create(prefab, panel);

        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void LateUpdate()
        {
            if (SpecialTooltipFollowsCursor && SpecialTooltip && SpecialTooltip.IsShown)
            {
                SpecialTooltip.ViewTransform.position = GetTooltipPosition();
            }
        }

        /// <summary>
        /// Where a tooltip opening now goes: the cursor position moved right and down by the offset.
        /// </summary>
        public Vector3 GetTooltipPosition()
        {
            var cursor = PositionGetter ? PositionGetter.GetDefaultTooltipPosition() : Input.mousePosition;
            return cursor + new Vector3(TooltipOffset, -TooltipOffset, 0f);
        }

        #region Hover tooltips

        /// <summary>
        /// Opens a tooltip under the pointer; hover tooltips open before it close, except those in
        /// whose nestable panel it lies.
        /// </summary>
        internal void ShowHoverTooltip(VMFixedTooltip tooltip)
        {
            if (HoverTooltips.Contains(tooltip) && tooltip.IsShown)
            {
                return;
            }
            for (int i = HoverTooltips.Count - 1; i >= 0; i--)
            {
                var shown = HoverTooltips[i];
                if (shown && shown.TooltipIsNestable && shown.ViewTransform && tooltip.transform.IsChildOf(shown.ViewTransform))
                {
                    break;
                }
                Close(shown);
            }
            if (tooltip.Open(GetTooltipPosition()))
            {
                HoverTooltips.Add(tooltip);
            }
        }

        internal void HideHoverTooltip(VMFixedTooltip tooltip)
        {
            if (HoverTooltips.Contains(tooltip))
            {
                Close(tooltip);
            }
        }

        #endregion

        #region Special tooltips

        public bool ShowingSpecialTooltip() => SpecialTooltip && SpecialTooltip.IsShown;

        /// <summary>
        /// Opens a tooltip from code in place of the former special tooltip, unless they are
        /// blocked; at the given screen position, or at the cursor.
        /// </summary>
        internal void ShowSpecialTooltip(VMFixedTooltip tooltip, Vector2? position = null)
        {
            if (SpecialTooltipsBlocked)
            {
                return;
            }
            if (SpecialTooltip && SpecialTooltip != tooltip)
            {
                Close(SpecialTooltip);
            }
            SpecialTooltipFollowsCursor = false;
            SpecialTooltip = tooltip.Open(position.HasValue ? (Vector3)position.Value : GetTooltipPosition()) ? tooltip : null;
        }

        /// <summary>
        /// Makes the shown special tooltip follow the cursor until it closes.
        /// </summary>
        public void ShowCursorTooltip()
        {
            SpecialTooltipFollowsCursor = ShowingSpecialTooltip();
        }

        public void HideSpecialTooltip()
        {
            if (SpecialTooltip)
            {
                Close(SpecialTooltip);
            }
        }

        /// <summary>
        /// Closes the special tooltip if it is of the given kind.
        /// </summary>
        public void HideSpecialTooltip(ETooltipType type)
        {
            if (SpecialTooltip && SpecialTooltip.Type == type)
            {
                Close(SpecialTooltip);
            }
        }

        /// <summary>
        /// While blocked, code can't show special tooltips, and the one shown closes.
        /// </summary>
        public void ToggleBlockSpecialTooltips(bool block)
        {
            SpecialTooltipsBlocked = block;
            if (block)
            {
                HideSpecialTooltip();
            }
        }

        #endregion

        internal void HideTooltip(VMFixedTooltip tooltip)
        {
            Close(tooltip);
        }

        private void Close(VMFixedTooltip tooltip)
        {
            HoverTooltips.Remove(tooltip);
            if (SpecialTooltip == tooltip)
            {
                SpecialTooltip = null;
                SpecialTooltipFollowsCursor = false;
            }
            if (tooltip && tooltip.IsShown)
            {
                tooltip.Close();
                TooltipHidden?.Invoke();
            }
        }
    }
}
