namespace PC.PCInput
{
    /// <summary>
    /// Marks a UI object that lets the mouse scroll through to the world, such as a billboard.
    /// </summary>
    public interface IInputDontBlockMouseScroll
    {
    }
}
