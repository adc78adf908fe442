namespace PC
{
    /// <summary>
    /// What the game updates once a frame, in the order it registers.
    /// </summary>
    public interface IUpdatable
    {
        void PCUpdate();
    }
}
