using System.Collections.Generic;
using System.Linq;

using Sirenix.OdinInspector;

using UnityEngine;
using UnityEngine.UI;

using VM;

namespace PC.UI
{
    // Control the tab system for entity's view. It uses the designated
    // ToggleGroup and Toggle properties on the given views views.
    //
    public class PCUITabController : SerializedMonoBehaviour
    {
        // Given a knowledge of the views that alternate between them (by populating
        // the container), control them such that only one is visible at a given
        // moment (the one tied to the active tab).
        //
        public Dictionary<Toggle, PCUIView> TabOptions = new();

        // Keep track of the active tab, which is also a toggle. Note this assumes
        // tabs are toggles. 
        //
        private Toggle CurrentTab;

        // Keep track of the toggle group between _all_ tabs.
        // 
        public ToggleGroup Group;

        /// <summary>
        /// Assumes TabOptions is not empty; ElementAt(0) throws otherwise. The first key in the
        /// dictionary becomes the default tab.
        /// </summary>
        public void Initialize()
        {
            foreach (var option in TabOptions.Keys)
                option.onValueChanged.AddListener(ToggleChanged);

            CurrentTab = TabOptions.Keys.ElementAt(0);
            // All views are hidden first so only the default tab's view ends up shown.
            ResetActiveTabs();
            SetActiveTab(CurrentTab);
            // Set without notify so ToggleChanged does not run again for the tab just activated.
            CurrentTab.SetIsOnWithoutNotify(true);
        }

        public void SetActiveTab(Toggle futureTab)
        {
            // Hides the outgoing view before showing the new one; when both tabs are the same, the
            // view ends up shown.
            TabOptions[CurrentTab].Hide();
            CurrentTab = futureTab;
            TabOptions[CurrentTab].Show();
        }

        public void ResetActiveTabs()
        {
            foreach (var option in TabOptions.Values)
                option.Hide();
        }

        /// <summary>
        /// Ignores isOn and scans every tab, activating any toggle that is on; if the group leaves
        /// several on, the last one found wins.
        /// </summary>
        public void ToggleChanged(bool isOn)
        {
            foreach (var option in TabOptions.Keys)
            {
                if (option.isOn)
                    SetActiveTab(option);
            }
        }
    }
}
