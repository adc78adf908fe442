/*
 * Fades a structure's ambient sources in or out as it becomes audible or not. Initialize must run
 * first, supplying the audio manager, the point tested against the viewport, the sources and the
 * building's selection state. LateUpdate treats a selected structure as always audible. Otherwise
 * the structure must be near the viewport and within the first source's maxDistance of the active
 * listener. Only a change of CanAmbientBePlayed starts a fade.
 */
using System.Collections.Generic;
using PC.Audio;
using PC.Utils;
using PC.WorldView;
using UnityEngine;
using Zenject;

namespace PC.UI.Audio
{
    public class PCStructureAmbientAudibilityHandler : MonoBehaviour
    {
        /// <summary>
        /// True while the sources are meant to be audible; it flips only in LateUpdate, and each
        /// flip starts exactly one fade.
        /// </summary>
        public bool CanAmbientBePlayed { get; private set; }
        
        
        private PCAudioManager AudioManager;
        private List<AudioSource> AudioSources = new List<AudioSource>();
        private Camera RTSCamera;
        private Vector3 CenterPosition;

        private FadeHandler FadeHandler;

        private PCBuildingAmbientSounds BuildingAmbientSounds;
        private float FadeDuration => AudioManager.GetAudioDefaults().AudibilityFadeDuration;
        /// <summary>
        /// Refreshed from the audio defaults in IsStructureVisible just before IsInFrustum reads
        /// it.
        /// </summary>
        private float AudibilityTolerance;

        private bool WasFirstUpdatePerformed;

        private bool WasSelectedInPreviousFrame;
        
        
        public void Initialize(PCAudioManager audioManager, 
            Vector3 centerPosition,
            List<AudioSource> audioSources, 
            PCBuildingAmbientSounds buildingAmbientSounds)
        {
            AudioManager = audioManager;
            
            // Removes all null values inside the List 'audioSources'
            audioSources.RemoveAll((s) => s == null);
            // The caller's list is kept by reference, not copied.
            AudioSources = audioSources;
            
            CenterPosition = centerPosition;
            RTSCamera = RTS_Camera.Instance.GetThisCamera;

            // On re-initialization the existing handler is reused and its running fades are
            // dropped; its durations stay those read when it was first created.
            if (FadeHandler != null)
            {
                FadeHandler.CancelAllFades();
            }
            else
            {
                FadeHandler = new FadeHandler();
                FadeHandler.Initialize(FadeDuration, FadeDuration, 1.0f);
            }
            
            BuildingAmbientSounds = buildingAmbientSounds;
        }

        
        void LateUpdate()
        {
            bool isStructureSelected = BuildingAmbientSounds != null && BuildingAmbientSounds.IsSelected;

            // Skip the check when the game is not running. After the first pass, also skip it when
            // the camera has not moved and selection is unchanged, since neither tracked input has
            // changed.
            if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting ||
                (
                    WasFirstUpdatePerformed &&
                    !RTS_Camera.Instance.WasSomeMovements &&
                    isStructureSelected == WasSelectedInPreviousFrame
                ))
                return;

            WasFirstUpdatePerformed = true;
            WasSelectedInPreviousFrame = isStructureSelected;
            
            bool isVisibleNow = false;

            if (isStructureSelected)
            {
                isVisibleNow = true;
            }
            else if (IsStructureVisible())
            {
                // Distance is measured from this object's position, while the viewport test uses
                // CenterPosition.
                isVisibleNow = Vector3.Distance(transform.position, AudioManager.GetActiveAudioListener().transform.position) <=
                               AudioSources[0].maxDistance;
            }

            if (isVisibleNow == CanAmbientBePlayed)
                return;

            CanAmbientBePlayed = isVisibleNow;

            if (CanAmbientBePlayed)
                FadeIn();
            else
                FadeOut();
        }


        private bool IsStructureVisible()
        {
            AudibilityTolerance = AudioManager.GetAudioDefaults().AudibilityTolerance;

            Vector3 viewportCenter = RTSCamera.WorldToViewportPoint(CenterPosition);
            return IsInFrustum(viewportCenter.x) && IsInFrustum(viewportCenter.y);
        }

        
        /// <summary>
        /// Viewport coordinates run from 0 to 1 across the screen; with a tolerance of 0.1 a value
        /// counts as inside for -0.1 &lt; a &lt; 1.1, so a structure just off screen still plays.
        /// </summary>
        private bool IsInFrustum(float a) => (a > 0 - AudibilityTolerance && a < 1 + AudibilityTolerance);
        
        
        private void FadeIn()
        {
            FadeHandler.FadeIn(
                onFadingBegin: () =>
                {
                    foreach (AudioSource audioSource in AudioSources)
                    {
                        if (audioSource && audioSource.isActiveAndEnabled && !audioSource.isPlaying)
                        {
                            audioSource.Play();
                        }
                    }
                },
                onFadingUpdate: (vol) =>
                {
                    foreach (AudioSource audioSource in AudioSources)
                    {
                        if (audioSource)
                        {
                            // The volume steps by deltaTime / FadeDuration rather than using vol:
                            // with FadeDuration 2 at 60 fps each frame adds about 0.0083, reaching
                            // 1 after about 2 seconds.
                            audioSource.volume += Time.deltaTime * (1f / FadeDuration);
                        }
                    }
                },
                onFadingFinish: () =>
                {
                    foreach (AudioSource audioSource in AudioSources)
                    {
                        if (audioSource)
                        {
                            // Snaps to exactly 1, whatever the per-frame steps summed to.
                            audioSource.volume = 1f;
                        }
                    }
                });
        }

        private void FadeOut()
        {
            FadeHandler.FadeOut(
                onFadingUpdate: (vol) =>
                {
                    foreach (AudioSource audioSource in AudioSources)
                    {
                        if (audioSource)
                        {
                            audioSource.volume -= Time.deltaTime * (1f / FadeDuration);
                        }
                    }
                },
                onFadingFinish: () =>
                {
                    foreach (AudioSource audioSource in AudioSources)
                    {
                        if (audioSource)
                        {
                            // Sources are paused once silent, and FadeIn's begin callback starts
                            // any that are not playing.
                            audioSource.Pause();
                            audioSource.volume = 0f;
                        }
                    }
                });
        }


        public void Dispose()
        {
            FadeHandler.CancelAllFades();
        }
    }
}
