using System.Linq;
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

        /// <summary>
        /// The resources brought back, as "6 Scrap", one after another.
        /// </summary>
        [MVVMBiding] public string Brought => Model != null ? string.Join(", ", Model.Resources.ValueByResource.Select(pair => $"{pair.Value} {pair.Key.GetName}")) : string.Empty;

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
