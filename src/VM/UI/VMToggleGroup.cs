using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VM.UI
{
    /// <summary>
    /// A toggle group that keeps the tints of its multi-graphic toggles right: when one of the
    /// registered toggles changes, the group switches the others without their callbacks, so each
    /// registered toggle is refreshed.
    /// </summary>
    public class VMToggleGroup : ToggleGroup
    {
        private readonly Dictionary<VMMultiGraphicToggle, UnityAction<bool>> RegisteredToggles = new Dictionary<VMMultiGraphicToggle, UnityAction<bool>>();

        public void RegisterToggleForCustomEvents(VMMultiGraphicToggle toggle)
        {
            if (!toggle || RegisteredToggles.ContainsKey(toggle))
            {
                return;
            }
            UnityAction<bool> handler = _ => RefreshRegisteredToggles();
            RegisteredToggles.Add(toggle, handler);
            toggle.onValueChanged.AddListener(handler);
        }

        public void UnregisterToggleFromCustomEvents(VMMultiGraphicToggle toggle)
        {
            if (toggle && RegisteredToggles.TryGetValue(toggle, out var handler))
            {
                toggle.onValueChanged.RemoveListener(handler);
            }
            RegisteredToggles.Remove(toggle);
        }

        private void RefreshRegisteredToggles()
        {
            foreach (var toggle in RegisteredToggles.Keys)
            {
                if (toggle)
                {
                    toggle.Refresh(false);
                }
            }
        }
    }
}
