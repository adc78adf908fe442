namespace PC.ViewModels
{
    /// <summary>
    /// A saved game as the save and load menus pass it around.
    /// </summary>
    public class PCSavedGameModel
    {
    }
}
