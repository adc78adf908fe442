namespace PC.Citizens.Needs
{
    /// <summary>
    /// What an activity fulfills, as the running game knows it by the activity's id.
    /// </summary>
    public class PCCitizenFulfillmentInstance
    {
        public PCDataActivitiesFulfillmentsTuple Data { get; }

        public PCCitizenFulfillmentInstance(PCDataActivitiesFulfillmentsTuple data)
        {
            Data = data;
        }

        public PCDataActivitiesFulfillmentsTuple.ECategory GetCategory() => Data.Category;
    }
}
