// Stand-in for DOTween (Demigiant): controlling and querying a tween. Written for this project's
// stand-in engine.
namespace DG.Tweening
{
    /// <summary>
    /// Playing, killing and asking about a tween.
    /// </summary>
    public static class TweenExtensions
    {
        /// <summary>
        /// Stops the tween where it is, without its complete callback; a killed tween can't be used again.
        /// </summary>
        public static void Kill(this Tween t)
        {
            if (t != null && t.Active && t.Parent == null)
            {
                t.Terminate();
            }
        }

        /// <summary>
        /// Resumes a paused tween that hasn't completed.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.Active && !t.Completed)
            {
                t.Playing = true;
            }
            return t;
        }

        /// <summary>
        /// Whether the tween hasn't been killed yet.
        /// </summary>
        public static bool IsActive(this Tween t) => t != null && t.Active;

        /// <summary>
        /// Whether the tween is alive and playing (in its delay too), not paused or complete.
        /// </summary>
        public static bool IsPlaying(this Tween t) => t != null && t.Active && t.Playing;
    }
}
