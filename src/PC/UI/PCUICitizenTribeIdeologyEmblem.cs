/*
 * Draws a tribe ideology emblem as a background image, two attribute images and an
 * expected-relation label. SetTribeEmblem stores the emblem, applies its colors, sets alpha to 1
 * when on or 0.5 when off, and shows either the emblem's own icon or up to two attribute sprites.
 * The other methods adjust the label, hide parts of the view, or read back the background color
 * and emblem for callers such as the citizen button's skill marker.
 */
using PC.Citizens;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using VM;

namespace PC.UI
{
	public class PCUICitizenTribeIdeologyEmblem : MonoBehaviour
    {
		PCCitizenTribeIdeologyEmblem Emblem;
		[SerializeField] Image Background;
		[SerializeField] Image MainAttribute;
		[SerializeField] Image SecondaryAttribute;
		[SerializeField] Image RelationIcon;
		[SerializeField] GameObject RelationIconContainer;
		[SerializeField] PCUIBasicLabel ExpectedRelationLabel;
		[SerializeField]public VMFixedTooltip Tooltip;

		public void SetTribeEmblem(PCCitizenTribeIdeologyEmblem emblem, bool isOn, bool justBackground = false)
		{
			Emblem = emblem;
			//get background colors
			Background.color = Emblem.GetBackgroundColor;
			MainAttribute.color = Color.white;
			SecondaryAttribute.color = Emblem.GetAttributeColor;
			if (isOn)
			{
				Background.SetAlpha(1f);
				MainAttribute.SetAlpha(1f);
				SecondaryAttribute.SetAlpha(1f);
			}
			else
			{
				Background.SetAlpha(0.5f);
				MainAttribute.SetAlpha(0.5f);
				SecondaryAttribute.SetAlpha(0.5f);
			}

			// An emblem with its own icon uses only the main image: justBackground disables it,
			// and the secondary image is always disabled.
			if (!Emblem.GetEmblemIcon.SafeIsUnityNull()) 
			{
				MainAttribute.gameObject.SetActive(true);
				SecondaryAttribute.gameObject.SetActive(true);
				if (!justBackground)
				{
					MainAttribute.sprite = Emblem.GetEmblemIcon;
					MainAttribute.enabled = true;
				}
				else
					MainAttribute.enabled = false;

				SecondaryAttribute.enabled = false;
				return;
			}

			MainAttribute.enabled = true;
			SecondaryAttribute.enabled = true;

			// Fallback to attributes: the first sprite goes to the main image and the second to
			// the secondary. Each is hidden when missing or when justBackground is set, and any
			// further attributes are ignored.
			var attributes = Emblem.GetAttributes;
			//SHOW MAIN ATTRIBUTE	
			if (attributes.Count > 0 && !justBackground)
			{
				MainAttribute.sprite = Emblem.GetAttributes[0];
				MainAttribute.gameObject.SetActive(true);
			}
			else
				MainAttribute.gameObject.SetActive(false);

			//SHOW SECONDARY ICON
			if (attributes.Count > 1 && !justBackground)
			{
				SecondaryAttribute.sprite = Emblem.GetAttributes[1];
				SecondaryAttribute.gameObject.SetActive(true);
			}
			else
				SecondaryAttribute.gameObject.SetActive(false);
		}

		public void SetExpectedRelationLabel(string label)
        {
			ExpectedRelationLabel.SetValue(label);
			// The label object is hidden for a null or empty string.
			ExpectedRelationLabel.gameObject.TrySetActive(!label.IsNullOrEmpty());
		}

		public void SetExpectedRelationColor(Color color)
        {
			ExpectedRelationLabel.SetIconColor(color);
			ExpectedRelationLabel.SetValueColor(color);
		}

		public void SetBackgroundAlpha(float alpha)
		{
			Background.SetAlpha(0.05f);
		}

		public Color GetBackgroundColor()
        {
			return Background.color;
        }

		public void DeactivateAttributes()
		{
			MainAttribute.gameObject.SetActive(false);
			SecondaryAttribute.gameObject.SetActive(false);
		}

		public void DeactivateEmblem()
        {
			// After this, GetTribeEmblem returns null until SetTribeEmblem is called again.
			Emblem = null;
			DeactivateAttributes();
		}

		public void DisableBackground(bool value = false)
        {
			Background.enabled = value;
		}

		public PCCitizenTribeIdeologyEmblem GetTribeEmblem()
        {
			return Emblem;
		}
	}
}
