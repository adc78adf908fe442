namespace VM.MVVM
{
    /// <summary>
    /// The usual base of the game's view models: a view model of one model object that also
    /// refreshes its bindings whenever it is enabled, so a view shown again reads the values that
    /// changed while it was hidden.
    /// </summary>
    public class MVVMGenericDefaultViewModel<TModel> : MVVMGenericViewModel<TModel>
    {
        protected virtual void OnEnable()
        {
            if (IsSet)
            {
                Refresh();
            }
        }
    }
}
