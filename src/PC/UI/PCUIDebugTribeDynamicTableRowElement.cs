/*
 * Sets up one debug table cell. The value text goes into a label and an input field, and the field
 * is editable only when an edit callback is given. That callback receives the edited text when
 * editing ends.
 */
using PC.Citizens;
using PC.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIDebugTribeDynamicTableRowElement : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI ElementValueText;
        [SerializeField] TMP_InputField InputFieldText;
        [SerializeField] TextMeshProUGUI PlaceholderText;
        [SerializeField] PCUICitizenTribeIdeologyEmblem TribeEmblem;
        System.Action<string> EventValueEdited;
        public void SetElement(PCCitizenTribe tribe = default, string valueText = "", System.Action<string> onValueEdited = default)
        {
            bool isLabelWithTribe = tribe;
            TribeEmblem.gameObject.SetActive(false);

            // Empty text keeps the previous field and placeholder text, but both text objects are
            // then hidden below.
            if (!valueText.IsNullOrEmpty())
            {
                InputFieldText.text = valueText;
                PlaceholderText.text = valueText;
            }

            // Cleared first so a reused cell never keeps an earlier callback.
            EventValueEdited = null;
            if (onValueEdited is not null)
            {
                EventValueEdited += onValueEdited;
                InputFieldText.interactable = true;
            }
            else
            {
                InputFieldText.interactable = false;
            }
            
            ElementValueText.gameObject.SetActive(!valueText.IsNullOrEmpty());
            InputFieldText.gameObject.SetActive(!valueText.IsNullOrEmpty());

            // Removing before adding leaves a single listener however often the cell is reused.
            InputFieldText.onEndEdit.RemoveListener(OnEndEdition);
            InputFieldText.onEndEdit.AddListener(OnEndEdition);
        }

        void OnEndEdition(string value)
        {
            EventValueEdited?.Invoke(value);
        }
    }
}
