// Stand-in for TMPro.TMP_InputField (TextMesh Pro package), written for this project's stand-in
// engine.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace TMPro
{
    /// <summary>
    /// A text the player types. Selecting the field starts an edit; deselecting it or submitting
    /// ends the edit and raises onEndEdit with the text.
    /// </summary>
    public class TMP_InputField : UnityEngine.UI.Selectable, ISubmitHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private string Text = string.Empty;

        [SerializeField]
        private SubmitEvent OnEndEdit = new SubmitEvent();

        [NonSerialized]
        private bool Editing;

        public string text
        {
            get => Text;
            set => Text = value ?? string.Empty;
        }

        public SubmitEvent onEndEdit
        {
            get => OnEndEdit;
            set => OnEndEdit = value;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            Editing = IsActive() && IsInteractable();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            EndEdit();
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData) => EndEdit();

        private void EndEdit()
        {
            if (!Editing)
            {
                return;
            }
            Editing = false;
            OnEndEdit.Invoke(Text);
        }
    }
}
