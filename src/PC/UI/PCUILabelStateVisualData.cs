namespace PC.UI
{
    /// <summary>
    /// The look of one state of a request label.
    /// </summary>
    public class PCUILabelStateVisualData
    {
    }
}
