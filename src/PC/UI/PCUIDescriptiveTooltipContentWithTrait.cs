/*
 * Descriptive tooltip content with a trait list. SetTraits passes the traits to the trait view,
 * which hides itself for null or empty lists.
 */
using System.Collections.Generic;
using PC.Citizens;
using PC.Traits;
using TMPro;
using UnityEngine;
using VM;
using Zenject;

namespace PC.UI
{
	public class PCUIDescriptiveTooltipContentWithTrait : VMDescriptiveTooltipContent
	{

		[SerializeField]
		private PCUITraitLabel TraitView;

		public void SetTraits(List<PCTraitInstance> traits)
		{
			TraitView.Set(traits);
		}
	}
}
