namespace PC.PCInput
{
    /// <summary>
    /// How the player is steering the UI: nothing in particular, keyboard and mouse, a joystick,
    /// a joystick in a menu or in a region of the region navigation, or switching the selection.
    /// </summary>
    public enum EInputMode
    {
        None,
        KeyboardMouse,
        Joystick,
        Menu,
        UIRegion,
        SwitchingSelection
    }
}
