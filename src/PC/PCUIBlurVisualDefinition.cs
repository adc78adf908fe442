using UnityEngine;

namespace PC
{
    /// <summary>
    /// How the background blur behind windows shows, read from data/.
    /// </summary>
    public class PCUIBlurVisualDefinition : ScriptableObject
    {
        public float ScreenshotBlurFadeInDuration = 0.3f;
    }
}
