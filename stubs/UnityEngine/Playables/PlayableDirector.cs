// Stand-in for UnityEngine.Playables.PlayableDirector (Unity engine), written for this project's
// stand-in engine. The stand-in plays no timeline: a director holds its position and state.
namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public class PlayableDirector : Behaviour
    {
        /// <summary>
        /// The timeline position in seconds.
        /// </summary>
        public double time { get; set; }

        [field: System.NonSerialized]
        public PlayState state { get; private set; }

        public void Play() => state = PlayState.Playing;
    }
}
