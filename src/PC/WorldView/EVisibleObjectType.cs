namespace PC.WorldView
{
    /// <summary>
    /// The kind of object the world shows for an archetype.
    /// </summary>
    public enum EVisibleObjectType
    {
        NotVisible,
        Structure,
        Decoration
    }
}
