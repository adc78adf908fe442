using VM.MVVM;

namespace PC.UI
{
    /// <summary>
    /// View model of the brackets marked on a slider, as positions from 0 to 1, handed to its
    /// views whenever it is set.
    /// </summary>
    public class PCBracketsViewModel : MVVMGenericDefaultViewModel<float[]>
    {
        public float[] Brackets => Model ?? new float[0];

        public override void Set(float[] model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
