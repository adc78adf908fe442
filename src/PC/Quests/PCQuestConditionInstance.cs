namespace PC.Quests
{
    /// <summary>
    /// One success condition of a started quest; once fulfilled it stays fulfilled.
    /// </summary>
    public class PCQuestConditionInstance
    {
        public PCQuestInstance QuestInstance { get; }
        public PCQuestAsset.ConditionDescription Description { get; }
        public bool IsFulfilled { get; private set; }

        /// <summary>
        /// The quest's ID followed by the condition's own ID, as the map markers key it.
        /// </summary>
        public string ConditionID => QuestInstance.Quest.Asset.Data.ID + Description.Id;

        public string DescriptionText => QuestInstance.Quest.GetConditionDescriptionText(Description);

        public PCQuestConditionInstance(PCQuestInstance questInstance, PCQuestAsset.ConditionDescription description)
        {
            QuestInstance = questInstance;
            Description = description;
        }

        /// <summary>
        /// Checks the condition against the game; true when it has just become fulfilled.
        /// </summary>
        public bool Refresh(PCQuestManager questManager)
        {
            if (IsFulfilled || !questManager.IsConditionMet(Description))
            {
                return false;
            }
            IsFulfilled = true;
            return true;
        }
    }
}
