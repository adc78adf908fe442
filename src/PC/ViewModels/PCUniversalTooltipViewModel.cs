using System.Collections.Generic;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the values a descriptive tooltip shows besides its text: the unrest label, the
    /// resource its throw-away button is for and the locks that keep a structure from being
    /// demounted. The tooltip assigns them and then calls <see cref="Set"/>.
    /// </summary>
    public class PCUniversalTooltipViewModel : MVVMViewModel
    {
        public string UnrestValueStringWithCap { get; set; }

        public PCResource ResourceToThrowAway { get; set; }

        public List<PCDerelictModuleLock> DeconstructionLocks { get; set; }

        /// <summary>
        /// Shows the values assigned so far.
        /// </summary>
        public void Set()
        {
            IsSet = true;
            Refresh();
        }

        public override void SetModel(object model)
        {
            Set();
        }
    }
}
