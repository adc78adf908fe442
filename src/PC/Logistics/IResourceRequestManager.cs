namespace PC.Logistics
{
    /// <summary>
    /// The manager of the requests to carry resources.
    /// </summary>
    public interface IResourceRequestManager
    {
    }
}
