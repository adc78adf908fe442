/*
 * Wraps a Unity Toggle, forwarding value changes to OnValueChangedAction but refusing them while a
 * window transition animation runs. Initialize subscribes the handler, and SetValueWithoutAction
 * changes the value with the handler briefly detached. Write-only properties and setters adjust
 * the text, icon, colors and an optional tooltip. OnDestroy detaches the handler and clears the
 * callback.
 */
using System;
using PC;
using PC.ViewModels;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VM;

namespace PC.UI
{
    public class PCUIBasicToggle : PCUIView
    {
        [SerializeField]
        public VMFixedTooltip FixedTooltip;

        [SerializeField] private Toggle MyToggle;
        public Toggle Toggle => MyToggle;
        [SerializeField] private Image Icon;
        [SerializeField, FormerlySerializedAs("Text")] private TextMeshProUGUI TextMesh;
        public event Action EventActionBlockedByWindowAnimation;

        [HideInInspector] public Action<PCUIBasicToggle, bool> OnValueChangedAction;

        public string Text { set => TextMesh.text = value; }
        public Sprite Sprite { set => Icon.sprite = value; }
        public Color IconColor { set => Icon.color = value; }
        public Color BackgroundColor { set { if (MyToggle.targetGraphic) MyToggle.targetGraphic.color = value; } }
        public Color CheckmarkColor { set { if (MyToggle.graphic) MyToggle.graphic.color = value; }  }

        public bool IsSelected()
        {
            return Toggle.isOn;
        }

        public virtual void Initialize()
        {
            // Below, InitializedAtFrame is set to a frame count of zero or more, so a value that
            // high means Initialize already ran; the error is only logged and setup continues.
            if (InitializedAtFrame >= 0)
                Debug.LogError(this + " reinitialized!");
            InitializedAtFrame = Time.frameCount;
            MyToggle.onValueChanged.AddListener(OnValueChanged);
        }

        public PCUIBasicToggle SetInteractable(bool interactable)
        {
            MyToggle.interactable = interactable;
            // Returns itself so that calls can be chained.
            return this;
        }

        public virtual void SetValueWithoutAction(bool value)
        {
            // Detaching the handler around the assignment keeps OnValueChanged, including subclass
            // overrides, from running, so no callback fires.
            MyToggle.onValueChanged.RemoveListener(OnValueChanged);
            MyToggle.isOn = value;
            MyToggle.onValueChanged.AddListener(OnValueChanged);
        }

        public void SetTextAlpha(float value)
        {
            if (TextMesh) TextMesh.alpha = value;
        }

        public void SetIconAlpha(float value)
        {
            if (Icon) Icon.SetAlpha(value);
        }

        public void SetTooltip(string tooltipText)
        {
            // The text is set only when a tooltip is assigned and its Content() is truthy.
            if (FixedTooltip && FixedTooltip.Content())
            {
                FixedTooltip.SetText(tooltipText);
            }
        }

        protected virtual void OnValueChanged(bool isOn)
        {
            if (PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                // Reverts without notifying, so this handler is not re-entered; for example, a
                // click that turns the toggle on mid-animation passes true, and the toggle is
                // reset to false.
                MyToggle.SetIsOnWithoutNotify(!isOn);
                EventActionBlockedByWindowAnimation?.Invoke();
                return;
            }
            OnValueChangedAction?.Invoke(this, isOn);
        }

        protected override void OnDestroy()
        {
            // Unity's bool check is false for an unassigned or already destroyed Toggle.
            if (MyToggle) MyToggle.onValueChanged.RemoveListener(OnValueChanged);
            OnValueChangedAction = null;
            base.OnDestroy();
        }
    }
}
