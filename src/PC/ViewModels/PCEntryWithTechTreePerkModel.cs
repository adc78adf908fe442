using PC.TechTree;

namespace PC.ViewModels
{
    /// <summary>
    /// An entry that leads to the tech tree perk it needs.
    /// </summary>
    public class PCEntryWithTechTreePerkModel
    {
        public PCTechTreePerk TechTreePerk { get; set; }
    }
}
