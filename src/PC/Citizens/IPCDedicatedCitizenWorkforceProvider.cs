namespace PC.Citizens
{
    /// <summary>
    /// A structure with a workforce of its own (a construction, a moving building...).
    /// </summary>
    public interface IPCDedicatedCitizenWorkforceProvider
    {
        PCCitizenWorkforce DedicatedWorkforce { get; }
    }
}
