using System.Collections.Generic;
using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The needs data of the running game, by id: needs, activity fulfillments and the one
    /// instance of each status.
    /// </summary>
    public class PCCitizenNeedsDataManagerState : ScriptableObject
    {
        public readonly Dictionary<string, PCCitizenNeedAsset> NeedsAssetsByID = new Dictionary<string, PCCitizenNeedAsset>();
        public readonly Dictionary<string, PCCitizenFulfillmentInstance> ActivitiesFulfillmentsByID = new Dictionary<string, PCCitizenFulfillmentInstance>();
        public readonly Dictionary<string, PCCitizenStatusInstance> StatusInstancesByID = new Dictionary<string, PCCitizenStatusInstance>();
    }
}
