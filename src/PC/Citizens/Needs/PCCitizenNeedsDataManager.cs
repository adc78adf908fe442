using System.Collections.Generic;
using System.Linq;
using PC.Traits;
using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The needs, statuses, status categories and activities of the game, read from data/, and
    /// the lookups the citizens and the needs views make in them.
    /// </summary>
    public class PCCitizenNeedsDataManager : ScriptableObject
    {
        public PCCitizenStatusCategoriesAssetSet StatusCategoriesAssetSet = new PCCitizenStatusCategoriesAssetSet();
        public PCCitizenStatusAssetSet StatusAssetSet = new PCCitizenStatusAssetSet();
        public PCCitizenNeedAssetSet NeedAssetSet = new PCCitizenNeedAssetSet();
        public PCCitizenActivityAssetSet ActivityAssetSet = new PCCitizenActivityAssetSet();

        /// <summary>
        /// The icon of each fulfillment category, in the order of <see cref="PCDataActivitiesFulfillmentsTuple.ECategory"/>.
        /// </summary>
        public List<Sprite> FulfillmentCategoryIcons = new List<Sprite>();

        /// <summary>
        /// Gives the active traits whose effects change statuses.
        /// </summary>
        public PCTraitsManager TraitsManager;

        private PCCitizenNeedsDataManagerState State;

        public PCCitizenNeedsDataManagerState GetState()
        {
            if (!State)
            {
                State = CreateInstance<PCCitizenNeedsDataManagerState>();
                foreach (var need in NeedAssetSet.Needs.Where(n => n))
                {
                    State.NeedsAssetsByID[need.Data.ID] = need;
                }
                foreach (var activity in ActivityAssetSet.Activities.Where(a => a))
                {
                    State.ActivitiesFulfillmentsByID[activity.Data.ID] = new PCCitizenFulfillmentInstance(activity.Data);
                }
                foreach (var status in StatusAssetSet.Statuses.Where(s => s))
                {
                    State.StatusInstancesByID[status.Data.ID] = PCCitizenStatusInstance.Create(status, StatusCategoriesAssetSet.GetCategory(status.Data.StatusCategory));
                }
            }
            return State;
        }

        public PCCitizenStatusCategoryAsset GetCategoryAssetByID(string id) => StatusCategoriesAssetSet.GetCategory(id);

        /// <summary>
        /// The categories of what citizens need or suffer now, shown per tribe.
        /// </summary>
        public IEnumerable<PCCitizenStatusCategoryAsset> GetNeedsStatusCategories() =>
            StatusCategoriesAssetSet.Categories.Where(c => c && c != StatusCategoriesAssetSet.MortalityCategory && c.Data.Type != PCDataCitizenStatusesCategoriesTuple.EType.Other);

        /// <summary>
        /// The categories the needs filter offers: every one that has a status.
        /// </summary>
        public List<PCCitizenStatusCategoryAsset> GetNeedsStatusCategoriesForFilterView() =>
            StatusCategoriesAssetSet.Categories.Where(c => c && (c == StatusCategoriesAssetSet.MortalityCategory || GetStatusInstancesByCategory(c).Count > 0)).ToList();

        public PCCitizenStatusInstance GetStatusInstanceByID(string id) =>
            id != null && GetState().StatusInstancesByID.TryGetValue(id, out var instance) ? instance : null;

        public List<PCCitizenStatusInstance> GetStatusInstancesByCategory(PCCitizenStatusCategoryAsset category) =>
            GetState().StatusInstancesByID.Values.Where(s => s.CategoryAsset == category).ToList();

        /// <summary>
        /// The first status of the category.
        /// </summary>
        public PCCitizenStatusInstance GetStatusByCategory(PCCitizenStatusCategoryAsset category) => GetStatusInstancesByCategory(category).FirstOrDefault();

        public Sprite GetActivitiesFulfillmentCategoryIcon(PCDataActivitiesFulfillmentsTuple.ECategory category) =>
            (int)category < FulfillmentCategoryIcons.Count ? FulfillmentCategoryIcons[(int)category] : null;

        /// <summary>
        /// A line for each active trait that affects statuses of the category, empty when none does.
        /// </summary>
        public string GetTraitsAffectingStatusCategoryInfo(PCCitizenStatusCategoryAsset category)
        {
            if (!TraitsManager)
            {
                return string.Empty;
            }
            return string.Concat(TraitsManager.GetState().ActiveTraits
                .Where(t => t.Data.AffectedStatusCategories.Contains(category.Data.ID))
                .Select(t => $"\n{t.NameKey.GetTranslationFromId()}: {t.LocalizedMechDesc}"));
        }
    }
}
