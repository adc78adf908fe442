using UnityEngine;

namespace PC.ViewModels
{
    /// <summary>
    /// A value that floats up (gain) or down (loss) from the resource bar, with its icon.
    /// </summary>
    public class PCFloatingValueModel
    {
        public Sprite Icon { get; set; }
        public int Value { get; set; }
    }
}
