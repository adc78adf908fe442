using System.Collections.Generic;

namespace PC.Citizens
{
    /// <summary>
    /// Which tribes are allowed (all until one is toggled off).
    /// </summary>
    public class PCCitizenTribeFilter
    {
        private readonly HashSet<PCCitizenTribe> DisallowedTribes = new HashSet<PCCitizenTribe>();

        public void ToggleTribeAllow(PCCitizenTribe tribe)
        {
            if (!DisallowedTribes.Remove(tribe))
            {
                DisallowedTribes.Add(tribe);
            }
        }
    }
}
