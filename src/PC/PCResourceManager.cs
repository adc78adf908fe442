using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The settlement's resources, read from data/, with the amounts held, and the checks,
    /// takings and returns of costs against that stock.
    /// </summary>
    public class PCResourceManager : ScriptableObject
    {
        public List<PCResource> Resources = new List<PCResource>();

        /// <summary>
        /// Sets up a new game: each resource at its starting amount.
        /// </summary>
        public void SetUpNewGame()
        {
            foreach (var resource in Resources.Where(r => r && r.Asset))
            {
                resource.SetAmount(resource.Asset.Data.StartingAmount);
            }
        }

        public List<PCResourceAsset> GetAllResourceAssets() => Resources.Where(r => r && r.Asset).Select(r => r.Asset).ToList();

        public IEnumerable<PCResourceAsset> GetAllResourceAssetsByIds(PCResource[] resources) =>
            resources.Where(r => r && r.Asset).Select(r => r.Asset);

        public PCResource GetResource(string id) => Resources.FirstOrDefault(r => r && r.Asset && r.GetId() == id);

        public bool TryGetResource(string id, out PCResource resource)
        {
            resource = GetResource(id);
            return resource;
        }

        public int GetResourceAmount(string id)
        {
            var resource = GetResource(id);
            return resource ? resource.Amount : 0;
        }

        /// <summary>
        /// Whether the stock holds the amounts, times the multiplier (a negative one counts as one).
        /// </summary>
        public bool HaveResources(ValueByResourceData amounts, int multiplier = 1)
        {
            int times = multiplier < 0 ? 1 : multiplier;
            return amounts == null || amounts.All(p => !p.Key || p.Key.Amount >= p.Value * times);
        }

        /// <summary>
        /// Whether the other amounts cover each of the needed amounts.
        /// </summary>
        public bool HaveAllResourcesInOtherSet(ValueByResourceData needed, ValueByResourceData other) =>
            needed.All(p => other.TryGetValue(p.Key, out int value) && value >= p.Value);

        /// <summary>
        /// Takes the amounts from the stock; false, taking nothing, when it does not hold them.
        /// </summary>
        public bool TryTakeResources(ValueByResourceData amounts)
        {
            if (!HaveResources(amounts))
            {
                return false;
            }
            foreach (var pair in amounts)
            {
                pair.Key.SetAmount(pair.Key.Amount - pair.Value);
            }
            return true;
        }

        public void ReturnResources(ValueByResourceData amounts)
        {
            if (amounts == null)
            {
                return;
            }
            foreach (var pair in amounts.Where(p => p.Key))
            {
                pair.Key.SetAmount(pair.Key.Amount + pair.Value);
            }
        }
    }
}
