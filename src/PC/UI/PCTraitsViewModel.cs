using System.Collections.Generic;
using PC.Traits;
using VM.MVVM;

namespace PC.UI
{
    /// <summary>
    /// View model of a list of traits, handed to its views whenever it is set.
    /// </summary>
    public class PCTraitsViewModel : MVVMGenericDefaultViewModel<List<PCTraitInstance>>
    {
        public List<PCTraitInstance> TraitsList => Model ?? new List<PCTraitInstance>();

        public override void Set(List<PCTraitInstance> model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
