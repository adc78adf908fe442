using System;

namespace PC.Hyperlinks
{
    /// <summary>
    /// Passes requests to open a UI place that no hyperlink asset describes on to the UI.
    /// </summary>
    public class PCHyperlinkManager
    {
        public event Action<PCDataHyperlinksTuple.EDestination, PCDataHyperlinksTuple.EChildDestination, string[]> RequestCustomHyperlinkActivationEvent;

        public void RequestCustomHyperlinkActivation(PCDataHyperlinksTuple.EDestination destination, PCDataHyperlinksTuple.EChildDestination childDestination, params string[] targetIds) =>
            RequestCustomHyperlinkActivationEvent?.Invoke(destination, childDestination, targetIds);
    }
}
