/*
 * Shows one resource as an icon with an optional value text. The one-argument SetResource hides
 * the value, while the two-argument form and SetValue write it and make it visible, so a later
 * SetValue reveals a value hidden earlier.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PC.UI
{
    public class PCUIProductionResource : MonoBehaviour
    {
        [SerializeField] private Image ResourceIcon;
        [SerializeField] private TextMeshProUGUI Value;

        [SerializeField] PCResource Resource;

        public void SetResource(PCResource resource)
        {
            Resource = resource;
            ResourceIcon.sprite = Resource.Icon;
            Value.gameObject.SetActive(false);
        }

        public void SetResource(PCResource resource, string value)
        {
            Resource = resource;
            ResourceIcon.sprite = Resource.Icon;
            SetValue(value);
        }

        public void SetValue(string value)
        {
            Value.text = value;
            Value.gameObject.SetActive(true);
        }
    }
}
