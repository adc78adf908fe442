namespace VM.MVVM
{
    /// <summary>
    /// A view that shows a view model of type <typeparamref name="TViewModel"/>: the view model
    /// hands itself to the view whenever it is set.
    /// </summary>
    public interface IView<in TViewModel>
    {
        void Set(TViewModel viewModel);
    }
}
