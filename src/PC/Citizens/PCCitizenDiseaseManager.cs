using PC.Citizens.Needs;

namespace PC.Citizens
{
    /// <summary>
    /// Whether a citizen is sick (has a status of the sickness category) or treated in a hospital.
    /// </summary>
    public class PCCitizenDiseaseManager
    {
        private readonly PCCitizen Owner;
        private readonly PCCitizenNeedsDataManager NeedsDataManager;

        public PCCitizenDiseaseManager(PCCitizen owner, PCCitizenNeedsDataManager needsDataManager)
        {
            Owner = owner;
            NeedsDataManager = needsDataManager;
        }

        public bool IsSick()
        {
            var sickness = NeedsDataManager.StatusCategoriesAssetSet.SicknessCategory;
            return sickness && Owner.StatusManager.HasActiveStatusOfCategory(sickness.Data.ID);
        }

        /// <summary>
        /// Sick and doing a health activity.
        /// </summary>
        public bool IsHospitalized() =>
            IsSick() && Owner.NeedManager.CurrentExecutionCommand?.GetFulfillmentInstance?.GetCategory() == PCDataActivitiesFulfillmentsTuple.ECategory.Health;
    }
}
