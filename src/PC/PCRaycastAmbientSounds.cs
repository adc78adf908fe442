/*
 * Shared base for ambient sounds driven by a viewport raycaster. Once the game starts, each hits
 * change calls the subclass's RefreshAudio to set VolumeTarget, and Update fades the AudioSource
 * toward it at a fixed rate in unscaled time. Subclasses choose the clips and compute the target.
 */
using System.Collections.Generic;
using PCUI.Raycasts;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace PC
{
    public abstract class PCRaycastAmbientSounds : SerializedMonoBehaviour
    {
        [Inject]
        protected IGameManager GameManager;
        
        [SerializeField]
        protected float MinVolume = 0.25f;
        [SerializeField]
        protected float ChangeSpeed = 0.2f;
        
        [SerializeField]
        protected float MaxVolumeDistance = 50f;

        [SerializeField]
        protected float VolumeMultiplier = 1f;
        
        [SerializeField]
        protected PCViewportRaycaster ViewportRaycaster;
        [SerializeField]
        protected List<AudioClip> AudioClips;
        [SerializeField]
        protected AudioSource AudioSource;

        protected float VolumeTarget = 0;

        protected abstract void RefreshAudio();

        protected virtual void Awake()
        {
            AudioSource.volume = 0;
            
            // With no clips, RefreshAudio is never subscribed, so VolumeTarget stays 0 and the
            // source stays silent.
            if (AudioClips.IsNullOrEmpty()) 
                return;

            if (GameManager != null)
            {
                // Removing first keeps the handler from being attached twice.
                GameManager.EventGameStarting -= OnGameStarting;
                GameManager.EventGameStarting += OnGameStarting;
            }
        }
        
        private void OnGameStarting()
        {
            // The raycaster is hooked once, when the game starts, and this handler then detaches
            // itself.
            GameManager.EventGameStarting -= OnGameStarting;
            ViewportRaycaster.EventHitsChanged += RefreshAudio;
        }

        public void OnDestroy()
        {
            if (GameManager != null)
            {
                GameManager.EventGameStarting -= OnGameStarting;
            }
        }
        
        protected virtual void Update()
        {
            // The 0.01 dead zone stops endless tiny corrections. With ChangeSpeed 0.2, a fade from
            // 0 to 1 takes five seconds.
            if (System.Math.Abs(AudioSource.volume - VolumeTarget) > 0.01f)
            {
                float tickSpeed = Time.unscaledDeltaTime * ChangeSpeed;
                if (AudioSource.volume < VolumeTarget)
                {
                    AudioSource.volume += tickSpeed;
                    // Clamped so a long frame never overshoots the target.
                    if (AudioSource.volume > VolumeTarget)
                        AudioSource.volume = VolumeTarget;
                }
                else
                {
                    AudioSource.volume -= tickSpeed;
                    if (AudioSource.volume < VolumeTarget)
                        AudioSource.volume = VolumeTarget; 
                }
                
                // Playback stops only once the volume has fully faded out toward a zero target.
                if (AudioSource.volume == 0f && VolumeTarget == 0f)
                    AudioSource.Stop();
            }
        }
    }
}
