namespace PC.ViewModels
{
    /// <summary>
    /// What an expedition came back with, shown by the expedition return window.
    /// </summary>
    public class PCExpeditionReturnModel
    {
        public int MembersCount { get; }

        public PCResourceSet Resources { get; }

        public PCExpeditionReturnModel(int membersCount, PCResourceSet resources)
        {
            MembersCount = membersCount;
            Resources = resources;
        }
    }
}
