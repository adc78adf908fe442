/*
 * Shows one toggle per priority definition and keeps them in step with a bound PCLogisticPriority.
 * Initialize builds the toggles once, sorted by priority number, so a toggle's position in Toggles
 * is the value sent through PriorityChanged and accepted by Refresh. BindPriority connects the
 * copy button, PriorityChanged and the priority's change event to the bound object and shows its
 * current value. UnbindPriority removes those handlers, and BindPriority calls it first so a
 * previously bound priority is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace PC.UI
{
    public class PCUIPriorityView : PCUIView
    {
        [SerializeField] private ToggleGroup ToggleGroup;
        [SerializeField] private PCUIBasicButton CopyButton;
        [SerializeField] private PCUIBasicToggle PriorityToggle;

        [Inject] private PCUIPriorityVisualDefinition VisualDefinition;

        /// <summary>
        /// Filled by SetupToggles in ascending priority number order; the list index is the
        /// priority value used by Refresh and PriorityChanged.
        /// </summary>
        private List<PCUIBasicToggle> Toggles = new List<PCUIBasicToggle>();

        public event Action<int> PriorityChanged;
        public event Action CopyButtonClicked;

        private int Priority;
        private PCLogisticPriority LogisticPriority;

        private bool Opened;
        
        public void Initialize()
        {
            CopyButton.Initialize(false);

            SetupToggles();
        }

        public void Refresh(int currentPriority)
        {
            Priority = currentPriority;
            // SetIsOnWithoutNotify checks the toggle without running PriorityToggleClick, so
            // showing the bound value is not sent back through PriorityChanged. The index must lie
            // within 0..Toggles.Count-1.
            Toggles[Priority].Toggle.SetIsOnWithoutNotify(true);
        }

        private void SetupToggles()
        {
            // The serialized toggle serves only as the template for Factory.Create; it stays
            // hidden while each clone is activated below.
            PriorityToggle.gameObject.SetActive(false);
            
            foreach (PCUIPriorityVisualDefinition.PriorityDefinition priorityDefinition in VisualDefinition.PriorityDefinitions.Values
                         .OrderBy(p => p.GetPriorityNumber()))
            {
                var toggle = Factory.Create<PCUIBasicToggle>(PriorityToggle, ToggleGroup.transform);
                toggle.name = "PCUIBasicToggle " + priorityDefinition.GetName();
                toggle.gameObject.SetActive(true);
                toggle.Text = priorityDefinition.GetPriorityNumber().ToString();
                toggle.GetComponent<VM.VMFixedTooltip>().SetText(priorityDefinition.GetName());
                
                // Removing before adding keeps one subscription per toggle.
                toggle.OnValueChangedAction -= PriorityToggleClick;
                toggle.OnValueChangedAction += PriorityToggleClick;
                toggle.Initialize();
                toggle.Toggle.group = ToggleGroup;
                Toggles.Add(toggle);
            }
        }

        private void PriorityToggleClick(PCUIBasicToggle toggle, bool value)
        {
            // Only a toggle turning on is reported; a turn-off, such as the group switching off
            // the previously selected toggle, is ignored.
            if (value == false)
            {
                return;
            }

            // Listeners receive the toggle's position in Toggles, not the number shown on it.
            int index = Toggles.IndexOf(toggle);
            PriorityChanged?.Invoke(index);
        }

        public void BindPriority(PCLogisticPriority priority, bool locked = false)
        {
            foreach (var toggle in Toggles)
            {
                // With locked true the toggles stay visible but cannot be changed.
                toggle.SetInteractable(!locked);
            }
            
            UnbindPriority();
            LogisticPriority = priority;
            // The copy button runs PropagatePriority, a user selection goes to SetPriority, and
            // changes made on the priority come back through Refresh.
            CopyButton.SimpleClickAction += LogisticPriority.PropagatePriority;
            PriorityChanged += LogisticPriority.SetPriority;
            LogisticPriority.EventPriorityChanged += Refresh;
            // Shows the bound value immediately instead of waiting for the next change event.
            Refresh(LogisticPriority.GetPriority(false));
        }

        public void UnbindPriority()
        {
            if (LogisticPriority == null)
            {
                return;
            }

            CopyButton.SimpleClickAction -= LogisticPriority.PropagatePriority;
            PriorityChanged -= LogisticPriority.SetPriority;
            LogisticPriority.EventPriorityChanged -= Refresh;
            // Cleared so that a second call returns early.
            LogisticPriority = null;
        }

        /// <summary>
        /// Overload that takes the priority object and reads its current value.
        /// </summary>
        public void Refresh(PCLogisticPriority priority)
        {
            Refresh(priority.GetPriority(false));
        }
    }
}
