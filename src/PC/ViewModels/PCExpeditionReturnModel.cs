namespace PC.ViewModels
{
    /// <summary>
    /// What an expedition came back with, shown by the expedition return window.
    /// </summary>
    public class PCExpeditionReturnModel
    {
    }
}
