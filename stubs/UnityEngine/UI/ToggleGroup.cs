// Stand-in for UnityEngine.UI.ToggleGroup (Unity engine), written for this project's stand-in engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps at most one of its toggles on, and at least one unless switching all off is allowed.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool AllowSwitchOff;

        [NonSerialized]
        private List<Toggle> Toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get => AllowSwitchOff;
            set => AllowSwitchOff = value;
        }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        /// <summary>
        /// Switches off every other toggle of the group; the toggle must belong to it.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (toggle == null || !Toggles.Contains(toggle))
            {
                throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
            }
            foreach (var other in Toggles.ToList())
            {
                if (other == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!Toggles.Contains(toggle))
            {
                Toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle) => Toggles.Remove(toggle);

        public bool AnyTogglesOn() => Toggles.Any(t => t.isOn);

        public IEnumerable<Toggle> ActiveToggles() => Toggles.Where(t => t.isOn);

        /// <summary>
        /// Switches every toggle off, even when the group doesn't allow all off.
        /// </summary>
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool allowed = AllowSwitchOff;
            AllowSwitchOff = true;
            try
            {
                foreach (var toggle in Toggles.ToList())
                {
                    if (sendCallback)
                    {
                        toggle.isOn = false;
                    }
                    else
                    {
                        toggle.SetIsOnWithoutNotify(false);
                    }
                }
            }
            finally
            {
                AllowSwitchOff = allowed;
            }
        }

        /// <summary>
        /// Turns the first toggle on if none is and one must be, and leaves only the first of
        /// several on.
        /// </summary>
        private void EnsureValidState()
        {
            if (!AllowSwitchOff && !AnyTogglesOn() && Toggles.Count != 0)
            {
                Toggles[0].isOn = true;
                NotifyToggleOn(Toggles[0]);
            }
            var on = ActiveToggles().ToList();
            foreach (var toggle in on.Skip(1))
            {
                toggle.isOn = false;
            }
        }
    }
}
