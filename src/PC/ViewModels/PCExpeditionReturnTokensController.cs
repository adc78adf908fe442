using System.Collections.Generic;

namespace PC.ViewModels
{
    /// <summary>
    /// Which reward tokens of the expedition return shown have been used: each token of a return
    /// can be used once.
    /// </summary>
    public class PCExpeditionReturnTokensController
    {
        private readonly HashSet<int> ExecutedTokens = new HashSet<int>();

        /// <summary>
        /// Marks the token used; false when it was used already.
        /// </summary>
        public bool TryExecuteToken(int tokenIndex) => ExecutedTokens.Add(tokenIndex);

        public void ClearTokenExecutionState()
        {
            ExecutedTokens.Clear();
        }
    }
}
