/*
 * Lists the status assets, finds one by its data ID, and maps a status's problem tier to one of
 * three configurable colours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The statuses of the game and the colour each problem tier is shown in.
    /// </summary>
    [Serializable]
    public class PCCitizenStatusAssetSet
    {
        public List<PCCitizenStatusAsset> Statuses = new List<PCCitizenStatusAsset>();
        public Color NoProblemColor = Color.white;
        public Color MildProblemColor = new Color(1f, 0.92f, 0.016f, 1f);
        public Color SevereProblemColor = Color.red;

        /// <summary>
        /// Empty entries are skipped, and null is returned when no ID matches.
        /// </summary>
        public PCCitizenStatusAsset GetCategory(string id) => Statuses.Find(s => s && s.Data.ID == id);

        public Color GetProblemTierColor(PCCitizenStatusAsset status)
        {
            // Only severe and mild get their own colours; any other tier falls back to the
            // no-problem colour.
            switch (status.Data.ProblemTier)
            {
                case PCDataCitizenStatusesTuple.EProblemTier.severe:
                    return SevereProblemColor;
                case PCDataCitizenStatusesTuple.EProblemTier.mild:
                    return MildProblemColor;
                default:
                    return NoProblemColor;
            }
        }
    }
}
