/*
 * On every show, re-collects the toggles under Root and switches on the first one that is active
 * in the hierarchy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIOtherResourcesPanel : PCUIViewExpanded
    {
        public List<Toggle> Toggles = new List<Toggle>();
        [SerializeField] private RectTransform Root;

        public override void Show()
        {
            base.Show();
            Toggles.Clear();
            Toggles.AddRange(Root.GetComponentsInChildren<Toggle>());
            var first = Toggles.FirstOrDefault(tog => tog.gameObject.activeInHierarchy);
            if (first)
            {
                // Switching it off first turns the next assignment into a real change, so its
                // onValueChanged fires even if it was already on.
                if (first.isOn)
                    first.isOn = false;

                first.isOn = true;
            }
        }
    }
}
