/*
 * Keeps the view model bound to a derelict encounter manager. Set moves the encounter-changed
 * subscription from the old manager to the new one before base.Set, each change refreshes, and
 * OnDestroy removes the last subscription.
 */
using PC.Buildings;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the derelict encounter under way; it refreshes when the encounter changes.
    /// </summary>
    public class PCDerelictEncounterManagerViewModel : MVVMGenericDefaultViewModel<PCDerelictEncounterManager>
    {
        public override void Set(PCDerelictEncounterManager model)
        {
            if (Model != null)
            {
                Model.EventEncounterChanged -= OnEncounterChanged;
            }
            if (model != null)
            {
                model.EventEncounterChanged += OnEncounterChanged;
            }
            base.Set(model);
        }

        /// <summary>
        /// The changed module is ignored; the whole view model refreshes.
        /// </summary>
        private void OnEncounterChanged(PCBuildingDerelictModule module)
        {
            Refresh();
        }

        private void OnDestroy()
        {
            if (Model != null)
            {
                Model.EventEncounterChanged -= OnEncounterChanged;
            }
        }
    }
}
