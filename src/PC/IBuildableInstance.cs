namespace PC
{
    /// <summary>
    /// A built thing that produces in cycles of its own (a building at work).
    /// </summary>
    public interface IBuildableInstance
    {
    }
}
