namespace PC.Logistics
{
    /// <summary>
    /// The requests to carry resources: to constructions and buildings that need them, from
    /// productions whose output waits to be stored.
    /// </summary>
    public class PCResourceRequestManager : PCAbstractRequestsManager, IResourceRequestManager
    {
    }
}
