namespace PC.Citizens
{
    /// <summary>
    /// The experience a tribe gains from its working citizens; each time it is full the tribe
    /// gets a skill point and it starts again.
    /// </summary>
    public class PCCitizenTribeExperience
    {
        private readonly PCCitizenTribe Tribe;

        public int ExperienceValue { get; private set; }
        public int MaxExperienceValue => Tribe.Asset.Data.MaxExperience;

        public PCCitizenTribeExperience(PCCitizenTribe tribe)
        {
            Tribe = tribe;
        }

        public void AddExperience(int amount)
        {
            ExperienceValue += amount;
            while (MaxExperienceValue > 0 && ExperienceValue >= MaxExperienceValue)
            {
                ExperienceValue -= MaxExperienceValue;
                Tribe.TribeSkills.AddSkillPoints(1);
            }
        }
    }
}
