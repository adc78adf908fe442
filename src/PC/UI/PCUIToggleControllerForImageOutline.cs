/*
 * Drives a PCUIImageOutline's colour from two toggles. One toggle reports visual state changes;
 * the other supplies the on/off value. While the second toggle is on, its on-colour overrides
 * every state colour. Otherwise the colour comes from the ColorBlock entry for the reported state,
 * and each change forces the outline mesh to rebuild.
 */
namespace PC.UI
{
    using UnityEngine;
    using UnityEngine.UI;
    using VM.UI;

    public class PCUIToggleControllerForImageOutline : MonoBehaviour
    {
        [SerializeField]
        private VMMultiGraphicToggle ToogleForStateControl;

        [SerializeField]
        private VMMultiGraphicToggle ToogleForIsOnControl;

        [SerializeField]
        private PCUIImageOutline OutlineComponent;

        public Color IsOnColor = Color.black;
        public ColorBlock Colors;

        /// <summary>
        /// Maps the raw integer state from EventToggleChangedState by position, 0 to 4 from Normal
        /// to Disabled; any other value falls through to white in StateColor.
        /// </summary>
        private enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled,
        }

        /// <summary>
        /// Listeners are added in Awake and removed in OnDestroy, so they stay attached while the
        /// object is disabled.
        /// </summary>
        private void Awake()
        {
            ToogleForStateControl.EventToggleChangedState += ToggleStateChanged;
            ToogleForIsOnControl.onValueChanged.AddListener(ToggleIsOnChanged);
        }

        private void OnDestroy()
        {
            ToogleForStateControl.EventToggleChangedState -= ToggleStateChanged;
            ToogleForIsOnControl.onValueChanged.RemoveListener(ToggleIsOnChanged);
        }

        private void ToggleStateChanged(VMMultiGraphicToggle toggle, int state)
        {
            var tempColor = StateColor((SelectionState)state);
            if (ToogleForIsOnControl.isOn)
            {
                tempColor = IsOnColor;
            }

            OutlineComponent.OutlineColor = tempColor;

            // Needed because the outline reads its colour only when its mesh is rebuilt.
            OutlineComponent.ForceRefresh();
        }

        private void ToggleIsOnChanged(bool active)
        {
            if (active)
            {
                OutlineComponent.OutlineColor = IsOnColor;
            }
            else
            {
                // Turning off falls back to the Normal colour through the same path; the toggle
                // argument is unused there, so null is passed.
                ToggleStateChanged(null, 0);
            }

            OutlineComponent.ForceRefresh();
        }

        private Color StateColor(SelectionState state)
        {
            switch (state)
            {
                case SelectionState.Normal:
                    {
                        return Colors.normalColor;
                    }

                case SelectionState.Highlighted:
                    {
                        return Colors.highlightedColor;
                    }

                case SelectionState.Pressed:
                    {
                        return Colors.pressedColor;
                    }

                case SelectionState.Selected:
                    {
                        return Colors.selectedColor;
                    }

                case SelectionState.Disabled:
                    {
                        return Colors.disabledColor;
                    }
            }

            return new Color(1, 1, 1, 1);
        }
    }
}
