/*
 * Builds the tribe needs panel as a list of need rows, one per id: status-category ids from the
 * injected needs data manager, or the tribe's high-need ids when HighNeed is set. Rows come from a
 * pool that starts with the prefab itself and grows through Factory under Root; each row is
 * refreshed with the tribe, mode and id and shown, the pool and used count go to Deactivate, and
 * the spacer is moved last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Extensions;
using VM.MVVM;

namespace PC.UI
{
    public class PCUITribeViewNeeds : PCUIView, IView<PCCitizenTribeViewModel>
    {
	    [SerializeField, HideInInspector] private List<PCUITribeViewNeedElement> NeedsElements = new List<PCUITribeViewNeedElement>();
	    [SerializeField, HideInInspector] [Inject] PCCitizenNeedsDataManager NeedsDataManager;
	    [SerializeField] TextMeshProUGUI HeaderLabel;
        [SerializeField] PCUITribeViewNeedElement NeedElementPrefab;
        [SerializeField] RectTransform Root;
        [SerializeField] RectTransform Spacer;
        [SerializeField] PCCitizenTribe Tribe;

        bool HighNeed = false;
        
        public void Set(PCCitizenTribeViewModel viewModel)
        {
        	Tribe = viewModel.Tribe;
	        Refresh(Tribe);
        }

        public void Refresh(PCCitizenTribe tribe)
        {
            Tribe = tribe;
			
			// The prefab object serves as the first row and is added only once across repeated
			// refreshes.
			if (!NeedsElements.Contains(NeedElementPrefab))
				NeedsElements.Add(NeedElementPrefab);

			IEnumerable<string> ids;
			if (!HighNeed) 
				ids = NeedsDataManager.GetNeedsStatusCategories().Select(c => c.Data.ID);
			else {
				var needIds = Tribe.HighNeedsIds;
				ids = needIds;
			}

            int n = 0;
			foreach (string id in ids)
			{
				PCUITribeViewNeedElement needElem;
				// With 6 ids and 4 pooled rows, rows 0 to 3 are reused and two new rows are
				// created and kept.
				if (n >= NeedsElements.Count)
				{
					needElem = Factory.Create(NeedElementPrefab, Root);
					NeedsElements.Add(needElem);
				}
				else
				{
					needElem = NeedsElements[n];
				}
				needElem.Refresh(Tribe, HighNeed, id);
				needElem.gameObject.SetActive(true);
				n += 1;
			}
			Deactivate(NeedsElements, n);
			Spacer.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Detaches every pooled row, hidden ones included, from its tribe and citizen events.
        /// </summary>
        public void ClearCallbacks()
        {
            foreach (var uiNeedElement in NeedsElements)
                uiNeedElement.RemoveSubscriptions();
        }
    }
}
