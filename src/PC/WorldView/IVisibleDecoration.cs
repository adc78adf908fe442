namespace PC.WorldView
{
    /// <summary>
    /// A decoration shown in the world.
    /// </summary>
    public interface IVisibleDecoration
    {
    }
}
