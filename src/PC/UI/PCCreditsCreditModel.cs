namespace PC.UI
{
    /// <summary>
    /// One entry of the credits.
    /// </summary>
    public class PCCreditsCreditModel
    {
    }
}
