/*
 * Lists the need assets; GetCategory finds one by its data ID, skipping empty entries and
 * returning null when none matches.
 */
using System;
using System.Collections.Generic;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The needs every citizen has.
    /// </summary>
    [Serializable]
    public class PCCitizenNeedAssetSet
    {
        public List<PCCitizenNeedAsset> Needs = new List<PCCitizenNeedAsset>();

        public PCCitizenNeedAsset GetCategory(string id) => Needs.Find(n => n && n.Data.ID == id);
    }
}
