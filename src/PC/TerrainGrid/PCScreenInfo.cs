using System;

namespace PC.TerrainGrid
{
    /// <summary>
    /// The messages shown on screen about the place the player points at; the screen info label
    /// listens to <see cref="NewMessageRequested"/>.
    /// </summary>
    public static class PCScreenInfo
    {
        private static string LastMessageId;

        public static event Action<PCTerrainGridSelectionStatusCollection> NewMessageRequested;

        /// <summary>
        /// Adds the message to the collection, or, without one, shows it alone. With
        /// <paramref name="repeatSameMessage"/> false a message equal to the last one shown alone is
        /// not shown again.
        /// </summary>
        public static void RequestMessageWithIdOrAddToCollection(PCTerrainGridSelectionStatusCollection collection, string messageId,
            PCTerrainGridSelectionStatus.StatusType type = PCTerrainGridSelectionStatus.StatusType.Information, bool repeatSameMessage = true)
        {
            if (collection != null)
            {
                collection.Add(messageId, type);
                return;
            }
            if (!repeatSameMessage && LastMessageId == messageId)
            {
                return;
            }
            LastMessageId = messageId;
            var single = new PCTerrainGridSelectionStatusCollection { AutoRefresh = false };
            single.Add(messageId, type);
            NewMessageRequested?.Invoke(single);
        }

        public static void RequestMessageWithStatusCollection(PCTerrainGridSelectionStatusCollection collection)
        {
            LastMessageId = null;
            NewMessageRequested?.Invoke(collection);
        }
    }
}
