using PC.Citizens;
using UnityEngine;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one tribe leader (the current one or a candidate), handed to its views
    /// whenever it is set; within a tribe's view it shows the tribe's current leader.
    /// </summary>
    public class PCCitizenTribeLeaderViewModel : MVVMGenericDefaultViewModel<PCCitizenLeader>, IView<PCCitizenTribeViewModel>
    {
        public PCCitizenLeader Leader => Model;

        public PCCitizenTribe Tribe => Model ? Model.Tribe : null;

        public Color TribeColor => Tribe ? Tribe.MainColor : Color.white;

        [MVVMBiding] public string LeaderName => Model ? Model.Name : null;

        public void Set(PCCitizenTribeViewModel viewModel) => Set(viewModel.TribeLeader);

        public override void Set(PCCitizenLeader model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
