/*
 * Wraps a service asset in a runtime object named after it, whose getters read the id, icon and
 * citizen flag straight from that asset.
 */
using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// A service in the game, given by buildings within their range.
    /// </summary>
    public class PCBuildingService : VMSerializableScriptableObject
    {
        public PCBuildingServiceAsset Asset { get; private set; }

        /// <summary>
        /// The asset must not be null: its name is read at once, and every getter reads it later.
        /// </summary>
        public static PCBuildingService Create(PCBuildingServiceAsset asset)
        {
            var service = CreateInstance<PCBuildingService>();
            service.name = asset.name;
            service.Asset = asset;
            return service;
        }

        public string GetId() => Asset.Data.ID;

        public Sprite GetIcon() => Asset.Icon;

        public bool IsCitizenService() => Asset.Data.IsCitizenService;
    }
}
