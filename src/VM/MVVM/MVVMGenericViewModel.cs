namespace VM.MVVM
{
    /// <summary>
    /// A view model of one model object: its bound properties read from <see cref="Model"/>, and
    /// setting a model refreshes the bindings.
    /// </summary>
    public abstract class MVVMGenericViewModel<TModel> : MVVMViewModel
    {
        public TModel Model { get; private set; }

        public virtual void Set(TModel model)
        {
            Model = model;
            IsSet = true;
            Refresh();
        }

        /// <summary>
        /// Sets the same model again, for view models whose values changed without a new model.
        /// </summary>
        public void Set()
        {
            Set(Model);
        }

        public override void SetModel(object model)
        {
            Set((TModel)model);
        }
    }
}
