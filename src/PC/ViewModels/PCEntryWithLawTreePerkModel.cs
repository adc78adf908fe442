using PC.Laws;

namespace PC.ViewModels
{
    /// <summary>
    /// An entry that leads to the law it needs, and whether the law tree can be opened yet.
    /// </summary>
    public class PCEntryWithLawTreePerkModel
    {
        public PCLaw LawPerk { get; set; }
        public bool LawTreeAccessUnlocked { get; set; }
    }
}
