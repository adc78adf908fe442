namespace PC.Citizens
{
    /// <summary>
    /// View model of the tribe summary in the tribes window: the tribe's view model, handed to the
    /// summary's views.
    /// </summary>
    public class PCTribeSummaryViewModel : PCCitizenTribeViewModel
    {
    }
}
