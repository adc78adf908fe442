using System;
using System.Collections.Generic;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The activities citizens do, among them the one they do in the rest phase.
    /// </summary>
    [Serializable]
    public class PCCitizenActivityAssetSet
    {
        public List<PCCitizenActivityAsset> Activities = new List<PCCitizenActivityAsset>();
        public PCCitizenActivityAsset RestActivityAsset;
    }
}
