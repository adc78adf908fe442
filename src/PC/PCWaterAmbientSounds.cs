/*
 * Sets an ambient volume from the closest raycast hit of any kind. Volume is full within
 * MaxVolumeDistance, fades linearly to zero at the raycaster's MaxDistance, and never drops below
 * MinVolume while anything is hit.
 */
using PCUI.Raycasts;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace PC
{
    public class PCWaterAmbientSounds : PCRaycastAmbientSounds
    {
        protected override void RefreshAudio()
        {
            float volumeTarget = 0f;
            
            if (ViewportRaycaster.HitsCount > 0)
            {
                float distanceRange = 1f / (ViewportRaycaster.MaxDistance - MaxVolumeDistance);

                foreach (RaycastHit hit in ViewportRaycaster.Hits)
                {
                    float volume = 1f - Mathf.Max(hit.distance - MaxVolumeDistance, 0f) * distanceRange;

                    if (volume > volumeTarget)
                        volumeTarget = volume;
                }
                
                volumeTarget = Mathf.Max(volumeTarget, MinVolume);
            }

            // A silent source gets a fresh random clip on each refresh, which Update then fades in
            // when the target is above zero.
            if(AudioSource.volume == 0f)
            {
                AudioSource.clip = AudioClips.GetRandomElement<AudioClip>();
                AudioSource.Play();
            }


            VolumeTarget = volumeTarget * VolumeMultiplier;
        }
    }
}
