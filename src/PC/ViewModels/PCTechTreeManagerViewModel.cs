using PC.TechTree;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the tech tree: the perk the player inspects in it.
    /// </summary>
    public class PCTechTreeManagerViewModel : MVVMGenericDefaultViewModel<PCTechTreePerk>
    {
        public PCTechTreePerk InspectedPerk => Model;

        public void SetInspectedTechTreePerk(PCTechTreePerk perk)
        {
            Set(perk);
        }
    }
}
