using System.Collections.Generic;
using System.Linq;

namespace PC.TerrainGrid
{
    /// <summary>
    /// The messages gathered about one selection. With <see cref="AutoRefresh"/> each message
    /// added is shown at once; otherwise the owner shows them all when done.
    /// </summary>
    public class PCTerrainGridSelectionStatusCollection
    {
        private readonly List<PCTerrainGridSelectionStatus> Statuses = new List<PCTerrainGridSelectionStatus>();

        public bool AutoRefresh { get; set; } = true;

        /// <summary>
        /// Adds a message, once.
        /// </summary>
        public void Add(string messageId, PCTerrainGridSelectionStatus.StatusType type)
        {
            if (Statuses.Any(s => s.MessageId == messageId))
            {
                return;
            }
            Statuses.Add(new PCTerrainGridSelectionStatus(messageId, type));
            if (AutoRefresh)
            {
                PCScreenInfo.RequestMessageWithStatusCollection(this);
            }
        }

        public string StatusListAsOneString() => string.Join("\n", Statuses.Select(s => s.GetText()));
    }
}
