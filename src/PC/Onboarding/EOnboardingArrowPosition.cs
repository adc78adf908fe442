namespace PC.Onboarding
{
    /// <summary>
    /// The side of a UI element on which the onboarding arrow points at it.
    /// </summary>
    public enum EOnboardingArrowPosition
    {
        LEFT,
        RIGHT,
        TOP,
        BOTTOM
    }
}
