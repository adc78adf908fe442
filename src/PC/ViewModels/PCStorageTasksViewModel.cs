using System.Collections.Generic;
using System.Linq;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a storage's tasks; its bindings follow every change of the tasks model.
    /// </summary>
    public class PCStorageTasksViewModel : MVVMGenericDefaultViewModel<PCStorageTasksModel>
    {
        /// <summary>
        /// The structures being built or taken down in the storage's range.
        /// </summary>
        [MVVMBiding] public IEnumerable<IStructureDetailsProvider> Constructions => Model?.ConstructionCommandStructureInstances.Values.ToList();

        public override void Set(PCStorageTasksModel model)
        {
            if (Model != null)
            {
                Model.EventModelChanged -= Refresh;
            }
            if (model != null)
            {
                model.EventModelChanged += Refresh;
            }
            base.Set(model);
        }

        private void OnDestroy()
        {
            if (Model != null)
            {
                Model.EventModelChanged -= Refresh;
            }
        }
    }
}
