// Stand-in for TMPro.TMP_Dropdown (TextMesh Pro package), written for this project's stand-in engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A choice among text options. Its caption shows the chosen option. A click or submit opens a
    /// list made from the template: one copy of the template's toggle per option, the chosen one on;
    /// picking an item chooses its option and closes the list.
    /// </summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>
        /// One option of the dropdown.
        /// </summary>
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                Text = text;
            }

            public string text
            {
                get => Text;
                set => Text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private RectTransform Template = null;

        [SerializeField]
        private TMP_Text CaptionText = null;

        [SerializeField]
        private List<OptionData> Options = new List<OptionData>();

        [SerializeField]
        private int Value;

        [SerializeField]
        private DropdownEvent OnValueChanged = new DropdownEvent();

        [NonSerialized]
        private GameObject List;

        public List<OptionData> options
        {
            get => Options;
            set
            {
                Options = value;
                RefreshShownValue();
            }
        }

        /// <summary>
        /// The index of the chosen option, kept within the options; ignored while there are none.
        /// </summary>
        public int value
        {
            get => Value;
            set => Set(value, true);
        }

        public DropdownEvent onValueChanged
        {
            get => OnValueChanged;
            set => OnValueChanged = value;
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            if (input == Value || Options.Count == 0)
            {
                return;
            }
            Value = Mathf.Clamp(input, 0, Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                OnValueChanged.Invoke(Value);
            }
        }

        /// <summary>
        /// Shows the chosen option's text in the caption.
        /// </summary>
        public void RefreshShownValue()
        {
            if (CaptionText != null)
            {
                CaptionText.text = Options.Count > 0 ? Options[Mathf.Clamp(Value, 0, Options.Count - 1)].text : string.Empty;
            }
        }

        public void AddOptions(List<string> optionList)
        {
            Options.AddRange(optionList.Select(text => new OptionData(text)));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            Options.Clear();
            Value = 0;
            RefreshShownValue();
        }

        #region List

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Show();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData) => Show();

        /// <summary>
        /// Opens the list of options beside the template, if the dropdown can be used and the list
        /// isn't open.
        /// </summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || List != null || Template == null)
            {
                return;
            }
            List = CreateDropdownList(Template.gameObject);
            List.name = "Dropdown List";
            List.transform.SetParent(Template.parent, false);
            List.SetActive(true);
            var itemTemplate = List.GetComponentInChildren<Toggle>(true);
            if (itemTemplate == null)
            {
                return;
            }
            itemTemplate.gameObject.SetActive(false);
            for (int i = 0; i < Options.Count; i++)
            {
                int index = i;
                var item = Instantiate(itemTemplate, itemTemplate.transform.parent);
                item.name = $"Item {i}: {Options[i].text}";
                var label = item.GetComponentInChildren<TMP_Text>(true);
                if (label != null)
                {
                    label.text = Options[i].text;
                }
                item.SetIsOnWithoutNotify(i == Value);
                item.onValueChanged.AddListener(_ => Choose(index));
                item.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Closes the list and gives the selection back to the dropdown.
        /// </summary>
        public void Hide()
        {
            if (List == null)
            {
                return;
            }
            DestroyDropdownList(List);
            List = null;
            Select();
        }

        private void Choose(int index)
        {
            value = index;
            Hide();
        }

        protected virtual GameObject CreateDropdownList(GameObject template) => Instantiate(template);

        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);

        #endregion
    }
}
