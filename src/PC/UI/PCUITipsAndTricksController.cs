/*
 * On injection, builds a list of tips from the localization tables and hands out a random one.
 * Keys are numbered from 1, and the scan stops at the first header key that has no translation or
 * an empty one. A tip is kept only if its content key also translates. GetRandomTip returns an
 * empty model when no tips were found.
 */
using System.Collections.Generic;
using I2.Loc;
using PC.ViewModels;
using UnityEngine;
using VM;
using Zenject;

namespace PC.UI
{
	[CreateAssetMenu(fileName = "PCUITipsAndTricksController", menuName = "PC/UI/TipsAndTricks")]
	public class PCUITipsAndTricksController : VMSerializableScriptableObject
	{
		private List<PCTipsAndTricksModel> TipHeaderWithContentList = new List<PCTipsAndTricksModel>();

		private bool TipsListBroken;

		public PCTipsAndTricksModel GetRandomTip()
		{
			if (TipHeaderWithContentList.Count <= 0)
			{
				return new PCTipsAndTricksModel();
			}
			// The integer overload of Random.Range excludes its max, so the index is 0 to Count-1.
			int index = Random.Range(0, TipHeaderWithContentList.Count);
			return TipHeaderWithContentList[index];
		}

		[Inject]
		private void Initialize()
		{
			ConstructTipsAndTricksFromLocalization();
		}

		private void ConstructTipsAndTricksFromLocalization()
		{
			string GetTipsAndTricksHeaderIDLocKey(int i)
			{
				return $"TipsAndTricks/TipHeader_{i}";
			}
			string GetTipsAndTricksContentIDLocKey(int i)
			{
				return $"TipsAndTricks/TipContent_{i}";
			}
			TipHeaderWithContentList.Clear();
			// If headers keep translating through index 1000, the scan stops and every collected
			// tip is discarded.
			int tipIndex = 1;
			string header;
			string content;
			while (true)
			{
				if (!LocalizationManager.TryGetTranslation(GetTipsAndTricksHeaderIDLocKey(tipIndex), out header) || header.IsNullOrEmpty())
				{
					break;
				}
				// A header without content is skipped, but the scan continues with the next index.
				if (LocalizationManager.TryGetTranslation(GetTipsAndTricksContentIDLocKey(tipIndex), out content) && !content.IsNullOrEmpty())
				{
					PCTipsAndTricksModel tipModel = new PCTipsAndTricksModel();
					// The model stores the localization keys, not the translated text.
					tipModel.TipHeaderKey = GetTipsAndTricksHeaderIDLocKey(tipIndex);
					tipModel.TipContentKey = GetTipsAndTricksContentIDLocKey(tipIndex);
					tipModel.TipValid = true;
					TipHeaderWithContentList.Add(tipModel);
				}
				if (tipIndex > 999)
				{
					TipsListBroken = true;
					break;
				}
				tipIndex++;
			}
			if (TipsListBroken)
			{
				TipHeaderWithContentList.Clear();
			}
		}
	}
}
