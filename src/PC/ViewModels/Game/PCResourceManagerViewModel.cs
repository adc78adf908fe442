using System.Collections.Generic;
using System.Linq;
using VM.MVVM;

namespace PC.ViewModels.Game
{
    /// <summary>
    /// View model of the resources shown on the resource and time bar.
    /// </summary>
    public class PCResourceManagerViewModel : MVVMGenericDefaultViewModel<PCResourceManager>
    {
        [MVVMBiding] public List<PCResource> Resources => Model ? Model.Resources.Where(r => r && r.Asset).OrderBy(r => r.SortIndex).ToList() : new List<PCResource>();
    }
}
