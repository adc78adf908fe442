namespace PC.ViewModels
{
    /// <summary>
    /// One tip of the pause menu: the localization keys of its header and content, and whether it
    /// was found (a default model is not).
    /// </summary>
    public class PCTipsAndTricksModel
    {
        public string TipHeaderKey { get; set; }
        public string TipContentKey { get; set; }
        public bool TipValid { get; set; }
    }
}
