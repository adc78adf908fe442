namespace PC
{
    /// <summary>
    /// The game's object layers; the layers from Chunk on hold the terrain chunks and what is drawn
    /// with them.
    /// </summary>
    public enum EPCGameLayer
    {
        Default = 0,
        Chunk = 14
    }
}
