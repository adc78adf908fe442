namespace PC.PCInput
{
    /// <summary>
    /// Marks the main object that blocks input to what lies behind it, such as the overlay behind
    /// an open window.
    /// </summary>
    public interface IInputMainBlockingObject
    {
    }
}
