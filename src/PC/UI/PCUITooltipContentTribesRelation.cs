/*
 * Fills a fixed tooltip describing the relation between two tribes. SetupRelation stores the
 * relation and writes both tribe names. SetParameters then turns the relation's 0–100 values into
 * slider fractions and coloured text lines. The trait view is always cleared. Text colours come
 * from the injected relations view's colour list, and the bar colour comes from the colour
 * library, with magenta as the fallback.
 */
using PC.Citizens;
using PC.Extensions;
using PC.WorldView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
	public class PCUITooltipContentTribesRelation : VMFixedTooltipContent
	{
		[Inject]
		protected PCDefaults Defaults;
		
		[Inject]
		private PCUITribesRelationsView TribesRelationsView;

		[Inject]
		[SerializeField]
		private VMColorLibrary ColorLibrary;
        
		#region Tribes Info

		[SerializeField]
		private TextMeshProUGUI TribesNamesLabel;

		[SerializeField]
		private TextMeshProUGUI IdeologyDifference;

		[SerializeField]
		private TextMeshProUGUI CurrentRelations;

		[SerializeField]
		private TextMeshProUGUI LastChange;
		
		[SerializeField]
		private TextMeshProUGUI BaseChange;

		[SerializeField]
		private TextMeshProUGUI SocialEncounters;

		[SerializeField]
		private PCUIDoubleSlider ProgressBar;
		#endregion

		[SerializeField]
		private PCCitizenTribeRelation Relation;
		
		[SerializeField]
		private PCUITraitLabel TraitView;

		public void SetupRelation(PCCitizenTribeRelation relation, bool withDifference)
		{
			SetText("Tribe Relations");

			Relation = relation;

			TribesNamesLabel.SetText(Relation.Tribe1.GetName() + " with " + Relation.Tribe2.GetName());

			SetParameters(withDifference);
			TraitView.Set(null);
		}

		private void SetParameters(bool withDifference)
		{
			string GetLastChangeLabel()
			{
				// Rounds the change and adds a plus only when it is positive: 2.6 gives "+3", -2.4
				// gives "-2" (the minus comes from the number itself), and 0 gives "0".
				int lastChange = Mathf.RoundToInt(Relation.GetLastChange());
				string lastChangeLabel = "Projected change: ";
				if (lastChange > 0)
				{
					lastChangeLabel += "+" + lastChange;
				}
				else
				{
					lastChangeLabel += lastChange;
				}

				return lastChangeLabel;
			}

			string GetContactLabel(float contact)
			{
				// One bracket index picks both the translated label and the colour, so the label
				// key list and the colour list both need an entry for every contact bracket.
				int bracketIndex = Relation.GetBracketIndex(contact, Defaults.Data.ContactInDistrictsBrackets);
				return GetColorText(Defaults.Data.RelationContactLabelsKeys[bracketIndex].GetTranslationFromId(), bracketIndex);
			}

			string GetIdeologyLabel(int ideologyId)
			{
				// The colour is counted back from the end of the colour list using half the id,
				// while the label uses the full id. With five colours and id 3, 3/2 = 1, so the
				// colour is index 5 - 1 - 1 = 3.
				int trueIdeologyId = ideologyId / 2;
				return GetColorText(Defaults.Data.RelationIdeologyDifferenceLabelsKeys[ideologyId].GetTranslationFromId(),
					TribesRelationsView.GetRelationColors().Count - trueIdeologyId - 1);
			}

			string GetColorText(string text, int colorID)
			{
				string htmlStringRGB = ColorUtility.ToHtmlStringRGB(TribesRelationsView.GetRelationColors()[colorID]);
				return "<color=#" + htmlStringRGB + ">" + text + "</color>";
			}

			int friendship = Mathf.RoundToInt(Relation.GetValue());
			int[] brackets = Relation.GetRelationsBrackets();
			
			Relation.GetRelationLevel(friendship, brackets);
			
			// The slider takes fractions of the 0–100 relation scale. A value of 40 with a last
			// change of 10 gives current 0.4 and previous 0.3; brackets are scaled the same way.
			float current = Relation.GetValue() / 100;
			float previous = (Relation.GetValue() - Relation.GetLastChange()) / 100;
			
			
			float[] brackets_ = new float[brackets.Length];
			for (int i = 0; i < brackets.Length; i++)
			{
				brackets_[i] = brackets[i] / 100f;
			}

			// With the difference shown, the slider gets both the previous and current fractions;
			// otherwise it gets only the current one, with 0 in the second slot.
			if (withDifference)
			{
				ProgressBar.SetupSliders(brackets_, previous, current, 1, 0, 0, true);
			}
			else
			{
				ProgressBar.SetupSliders(brackets_, current, 0, 1, 0, 0, true);
			}

			var color = Color.magenta;
			if (ColorLibrary.TryGetColor("PCColorRelation", out var colorAsset))
			{
				color = colorAsset.GetMainVariant().Color;
			}
			ProgressBar.SetColors(color, color, Color.black);
			ProgressBar.SetupMarker(-1);

			SocialEncounters.SetText("From Leisure: " + Relation.LastSocialEncounters);
			IdeologyDifference.SetText("Ideologies: " + GetIdeologyLabel(Relation.LastIdeologyDifference));
			BaseChange.SetText("Contact: " + GetContactLabel(Relation.LastContact));
			LastChange.SetText(GetLastChangeLabel());
		}

	}
}
