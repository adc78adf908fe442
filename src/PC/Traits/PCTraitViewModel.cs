using VM.MVVM;

namespace PC.Traits
{
    /// <summary>
    /// View model of one trait instance, handed to its views whenever it is set.
    /// </summary>
    public class PCTraitViewModel : MVVMGenericDefaultViewModel<PCTraitInstance>
    {
        public PCTraitInstance GetTrait => Model;

        public override void Set(PCTraitInstance model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
