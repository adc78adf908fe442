namespace PC
{
    /// <summary>
    /// A construction at work on a structure.
    /// </summary>
    public interface IConstructingCommand
    {
    }
}
