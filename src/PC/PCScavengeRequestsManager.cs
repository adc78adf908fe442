using PC.Logistics;

namespace PC
{
    /// <summary>
    /// The requests to gather from the deposits of scavenge areas, taken by workers of storages
    /// and scavengers' camps.
    /// </summary>
    public class PCScavengeRequestsManager : PCAbstractRequestsManager
    {
    }
}
