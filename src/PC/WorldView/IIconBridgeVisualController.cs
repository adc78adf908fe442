namespace PC.WorldView
{
    /// <summary>
    /// A bridge's look, which follows its ends when they move.
    /// </summary>
    public interface IIconBridgeVisualController
    {
        void OnPositionChanged();
        void MarkToUpdate();
    }
}
