// Stand-in for UnityEngine.UI.Toggle (Unity engine), written for this project's stand-in engine.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// An on/off switch, alone or one of a toggle group. A click or submit flips it if it is active
    /// and usable; onValueChanged reports each change.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private Graphic Graphic;

        [SerializeField]
        private ToggleGroup Group;

        [SerializeField]
        private ToggleEvent OnValueChanged = new ToggleEvent();

        [SerializeField]
        private bool IsOn;

        /// <summary>
        /// The checkmark graphic.
        /// </summary>
        public Graphic graphic
        {
            get => Graphic;
            set => Graphic = value;
        }

        public ToggleEvent onValueChanged
        {
            get => OnValueChanged;
            set => OnValueChanged = value;
        }

        /// <summary>
        /// The group the toggle belongs to; setting it moves the toggle to the new group.
        /// </summary>
        public ToggleGroup group
        {
            get => Group;
            set => SetToggleGroup(value, true);
        }

        public bool isOn
        {
            get => IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        /// <summary>
        /// Leaves the current group and joins the new one while active; the new group is kept as the
        /// toggle's own only when asked (enabling and disabling keep the group that is set).
        /// </summary>
        private void SetToggleGroup(ToggleGroup newGroup, bool setMember)
        {
            if (Group != null)
            {
                Group.UnregisterToggle(this);
            }
            if (setMember)
            {
                Group = newGroup;
            }
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (IsOn)
                {
                    newGroup.NotifyToggleOn(this);
                }
            }
        }

        /// <summary>
        /// Sets the state. In an active group a toggle that turns on switches the others off, and
        /// the last one on stays on unless the group allows all off.
        /// </summary>
        private void Set(bool value, bool sendCallback)
        {
            if (IsOn == value)
            {
                return;
            }
            IsOn = value;
            if (Group != null && Group.isActiveAndEnabled && IsActive())
            {
                if (IsOn || !Group.AnyTogglesOn() && !Group.allowSwitchOff)
                {
                    IsOn = true;
                    Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
            {
                OnValueChanged.Invoke(IsOn);
            }
        }

        private void Flip()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Flip();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData) => Flip();
    }
}
