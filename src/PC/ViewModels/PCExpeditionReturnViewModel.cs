using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the expedition return window; a new return starts with all its tokens
    /// unused.
    /// </summary>
    public class PCExpeditionReturnViewModel : MVVMGenericDefaultViewModel<PCExpeditionReturnModel>
    {
        public PCExpeditionReturnTokensController TokensController { get; } = new PCExpeditionReturnTokensController();

        public override void Set(PCExpeditionReturnModel model)
        {
            if (model != Model)
            {
                TokensController.ClearTokenExecutionState();
            }
            base.Set(model);
        }
    }
}
