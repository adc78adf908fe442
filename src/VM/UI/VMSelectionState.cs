namespace VM.UI
{
    /// <summary>
    /// The state of a multi-graphic selectable, numbered as Unity numbers a selectable's states.
    /// </summary>
    public enum VMSelectionState
    {
        Normal,
        Highlighted,
        Pressed,
        Selected,
        Disabled
    }
}
