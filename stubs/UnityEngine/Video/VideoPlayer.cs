// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine), written for this project's stand-in
// engine. The stand-in shows no frames: a player holds its position and whether it plays.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>
        /// Raised when the video is ready to play, the first time it is prepared.
        /// </summary>
        public event EventHandler prepareCompleted;

        [System.NonSerialized]
        private bool Prepared;

        /// <summary>
        /// The playback position in seconds.
        /// </summary>
        public double time { get; set; }

        [field: System.NonSerialized]
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Plays the video, preparing it first if it isn't yet.
        /// </summary>
        public void Play()
        {
            if (!Prepared)
            {
                Prepared = true;
                prepareCompleted?.Invoke(this);
            }
            isPlaying = true;
        }
    }
}
