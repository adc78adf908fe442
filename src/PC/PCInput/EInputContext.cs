namespace PC.PCInput
{
    /// <summary>
    /// The input contexts, each the category of the player's input maps that it enables. Gameplay
    /// is the context with no other pushed; FLAG_ALL enables every map.
    /// </summary>
    public enum EInputContext
    {
        Gameplay,
        UI,
        UIEscapeMenu,
        UIInputField,
        UIPanning,
        UIGamepadCursor,
        AllowSubmit,
        VM_PrologueInput,
        FLAG_ALL
    }
}
