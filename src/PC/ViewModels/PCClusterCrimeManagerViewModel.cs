using PC.Citizens;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a district's crime: the total crime and the part that policemen hold back,
    /// handed to its views whenever it is set or the crime changes.
    /// </summary>
    public class PCClusterCrimeManagerViewModel : MVVMGenericDefaultViewModel<PCClusterCrimeManager>
    {
        public float TotalCrimeValue => Model?.TotalCrimeValue ?? 0f;

        public float CrimeValue => Model?.CrimeValue ?? 0f;

        public override void Set(PCClusterCrimeManager model)
        {
            if (Model != null)
            {
                Model.EventCrimeChanged -= OnCrimeChanged;
            }
            if (model != null)
            {
                model.EventCrimeChanged += OnCrimeChanged;
            }
            base.Set(model);
            this.SetViews();
        }

        private void OnCrimeChanged()
        {
            Set();
        }

        private void OnDestroy()
        {
            if (Model != null)
            {
                Model.EventCrimeChanged -= OnCrimeChanged;
            }
        }
    }
}
