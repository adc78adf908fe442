using UnityEngine;

namespace PC.Onboarding
{
    /// <summary>
    /// Marks a UI element that an onboarding step points at by its ID, and where its arrow goes.
    /// </summary>
    public class PCOnboardingElement : MonoBehaviour
    {
        public string ElementID;
        public bool ArrowEnabled;
        public EOnboardingArrowPosition ArrowPosition;
    }
}
