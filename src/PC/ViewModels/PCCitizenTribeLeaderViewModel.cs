using PC.Citizens;
using UnityEngine;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one tribe leader (the current one or a candidate), handed to its views
    /// whenever it is set.
    /// </summary>
    public class PCCitizenTribeLeaderViewModel : MVVMGenericDefaultViewModel<PCCitizenLeader>
    {
        public PCCitizenLeader Leader => Model;

        public PCCitizenTribe Tribe => Model ? Model.Tribe : null;

        public Color TribeColor => Tribe ? Tribe.MainColor : Color.white;

        public override void Set(PCCitizenLeader model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
