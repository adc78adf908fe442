using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// Gathers, for each UI object showing a cost, the resources the stock doesn't cover, and asks
    /// the highlight controller to flash the labels of those costs; once no object reports a
    /// shortfall any more the flashing is cleared.
    /// </summary>
    public class PCPriceCheckEvent
    {
        private readonly Dictionary<GameObject, HashSet<PCResource>> ShortfallsBySource = new Dictionary<GameObject, HashSet<PCResource>>();

        public event Action<TextMeshProUGUI> RegisterText;
        public event Action<TextMeshProUGUI> UnregisterText;
        public event Action ClearPriceCheck;

        public void BindText(TextMeshProUGUI text) => RegisterText?.Invoke(text);

        public void UnbindText(TextMeshProUGUI text) => UnregisterText?.Invoke(text);

        /// <summary>
        /// Records whether the source's cost in the resource exceeds the stock.
        /// </summary>
        public void NotifyPriceCheck(GameObject source, PCResource resource, bool insufficient)
        {
            if (insufficient)
            {
                if (!ShortfallsBySource.TryGetValue(source, out var resources))
                {
                    ShortfallsBySource[source] = resources = new HashSet<PCResource>();
                }
                resources.Add(resource);
            }
            else if (ShortfallsBySource.TryGetValue(source, out var resources) && resources.Remove(resource) && resources.Count == 0)
            {
                ShortfallsBySource.Remove(source);
            }
        }

        /// <summary>
        /// Forgets the source's shortfalls; the flashing is cleared when no source has any left.
        /// </summary>
        public void NotifyTryClearPriceCheck(GameObject source)
        {
            ShortfallsBySource.Remove(source);
            if (ShortfallsBySource.Count == 0)
            {
                ClearPriceCheck?.Invoke();
            }
        }

        public void NotifyClear(List<TextMeshProUGUI> texts)
        {
            foreach (var text in texts)
            {
                UnbindText(text);
            }
        }
    }
}
