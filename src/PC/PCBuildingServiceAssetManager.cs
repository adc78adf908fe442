/*
 * Keeps the service assets and builds at most one run-time service per asset. The service is
 * created the first time its ID is asked for, and the same instance is returned on every later
 * request.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The services of data/ and the run-time service of each.
    /// </summary>
    public class PCBuildingServiceAssetManager : ScriptableObject
    {
        public List<PCBuildingServiceAsset> Services = new List<PCBuildingServiceAsset>();

        private readonly Dictionary<PCBuildingServiceAsset, PCBuildingService> Instances = new Dictionary<PCBuildingServiceAsset, PCBuildingService>();

        /// <summary>
        /// Null or destroyed entries are skipped. When IDs repeat, the first match in list order
        /// wins; with no match the result is null.
        /// </summary>
        public PCBuildingServiceAsset GetService(string id) => Services.FirstOrDefault(s => s && s.Data.ID == id);

        public PCBuildingService GetServiceInstance(string id)
        {
            var asset = GetService(id);
            if (!asset)
            {
                return null;
            }
            if (!Instances.TryGetValue(asset, out var service))
            {
                // The cache is keyed by asset, not by ID, so two assets that share an ID still get
                // separate services.
                Instances[asset] = service = PCBuildingService.Create(asset);
            }
            return service;
        }
    }
}
