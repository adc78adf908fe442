/*
 * Holds the colours the UI uses for statuses and picks the one that matches a status instance's
 * problem tier.
 */
using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The colours statuses are shown in: one per problem tier and one for deaths.
    /// </summary>
    public class PCUICitizenNeedsVisualDefinition : ScriptableObject
    {
        public Color NoProblemColor = Color.white;
        public Color MildProblemColor = new Color(1f, 0.92f, 0.016f, 1f);
        public Color SevereProblemColor = Color.red;
        public Color MortalityProblemColor = Color.black;

        public Color GetMortailityProblemColor() => MortalityProblemColor;

        public Color GetProblemTierColor(PCCitizenStatusInstance status)
        {
            // Reads the tier from the instance; only severe and mild get their own colour, and
            // every other tier gets the no-problem colour.
            switch (status.ProblemTier)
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
