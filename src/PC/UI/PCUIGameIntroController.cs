namespace PC.UI
{
    using PC;
    using PC.PCInput;
    using UnityEngine;
    using UnityEngine.Playables;
    using UnityEngine.Video;
    using Zenject;

    /// <summary>
    /// Controller that handles sequential intro cutscene and subtitles playback.
    /// </summary>
    public class PCUIGameIntroController : MonoBehaviour
    {
        // Fields

        /// <summary>
        /// Input manager, used to event subscribe/unsubscribe.
        /// Expects the different type of game inputs.
        /// </summary>
        [Inject]
        private IInputManager InputManager;

        /// <summary>
        /// Intro end state.
        /// </summary>
        private bool IsIntroInExitState;

        /// <summary>
        /// Intro subtitles timeline.
        /// </summary>
        [SerializeField]
        private PlayableDirector SubtitlesTimeline;

        /// <summary>
        /// Intro video player.
        /// </summary>
        [SerializeField]
        private VideoPlayer IntroVideoPlayer;

        /// <summary>
        /// Hint prompt to invite player to pass throug intro.
        /// </summary>
        [SerializeField]
        private GameObject HintPromptObject;

        // Methods Unity

        private void OnEnable()
        {
            // The exit state is reset on each enable, so the hint prompt can show again when the
            // intro is replayed.
            IsIntroInExitState = false;
            HintPromptObject.TrySetActive(false);
            InputManager.EventAnyButtonPressed += ShowHintPrompt;
            InputManager.EventLoadingScreenESCHandling += SetIntroInExitState;
            // The subtitles start only once the video is prepared, which keeps them in step with
            // the first video frame.
            IntroVideoPlayer.prepareCompleted += StartSubtitlesTimeline;
            // Play() prepares the video if needed; this raises prepareCompleted, which starts the
            // subtitles timeline.
            StartVideo();
        }

        private void OnDisable()
        {
            InputManager.EventAnyButtonPressed -= ShowHintPrompt;
            InputManager.EventLoadingScreenESCHandling -= SetIntroInExitState;
            IntroVideoPlayer.prepareCompleted -= StartSubtitlesTimeline;
        }

        // Private and shared methods

        /// <summary>
        /// Starts intro cutscene and subtitles.
        /// </summary>
        private void StartIntroSequence()
        {
            StartVideo();
            StartSubtitlesTimeline();
        }

        private void StartVideo()
        {
            IntroVideoPlayer.time = 0.0d;
            IntroVideoPlayer.Play();
        }

        /// <summary>
        /// The optional parameter matches the prepareCompleted delegate and also allows direct
        /// calls with no player.
        /// </summary>
        private void StartSubtitlesTimeline(VideoPlayer vp = null)
        {
            SubtitlesTimeline.time = 0.0d;
            SubtitlesTimeline.Play();
            // Unsubscribes after the first start, so a later prepare of the same player does not
            // restart the subtitles.
            IntroVideoPlayer.prepareCompleted -= StartSubtitlesTimeline;
        }

        private void ShowHintPrompt()
        {
            // Once Esc has put the intro into its exit state, a button press no longer brings the
            // hint back.
            if (!IsIntroInExitState)
            {
                HintPromptObject.TrySetActive(true);
            }
        }

        private void SetIntroInExitState()
        {
            IsIntroInExitState = true;
            HintPromptObject.TrySetActive(false);
        }
    }
}
