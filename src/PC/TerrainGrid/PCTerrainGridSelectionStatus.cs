namespace PC.TerrainGrid
{
    /// <summary>
    /// One message about the place the player points at, e.g. why a building can't go there.
    /// </summary>
    public class PCTerrainGridSelectionStatus
    {
        public enum StatusType
        {
            Information,
            Positive,
            Negative,
            Error
        }

        public string MessageId { get; }
        public StatusType Type { get; }

        public PCTerrainGridSelectionStatus(string messageId, StatusType type)
        {
            MessageId = messageId;
            Type = type;
        }

        public string GetText() => MessageId.GetTranslationFromId() ?? MessageId;
    }
}
