namespace PC
{
    /// <summary>
    /// What the game also updates late each frame, after every update.
    /// </summary>
    public interface IUpdatableWithLateUpdate : IUpdatable
    {
        void PCLateUpdate();
    }
}
