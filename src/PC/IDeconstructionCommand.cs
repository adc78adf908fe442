namespace PC
{
    /// <summary>
    /// A demolition at work on a structure.
    /// </summary>
    public interface IDeconstructionCommand
    {
    }
}
