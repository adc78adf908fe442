namespace PC.Logistics
{
    /// <summary>
    /// The requests of constructions and demolitions for builders.
    /// </summary>
    public class PCConstructionsRequestsManager : PCAbstractRequestsManager
    {
    }
}
