/*
 * Plays spaced one-shot clips whose loudness follows the nearest contaminated cluster among the
 * viewport raycast hits, counting only clusters on tiles outside fog of war. Each hits change
 * recomputes the target volume that the base class fades toward.
 */
using PC.TerrainGrid;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace PC
{
    public class PCClusterAmbientSounds : PCRaycastAmbientSounds
    {
        [Inject]
        private PCClusterManager ClusterManager;

        [SerializeField, Tooltip("In seconds")]
        protected int SoundFrequency = 20; //twenty seconds

        private float Timer;
        
        protected override void Awake()
        {
            AudioSource.loop = false;
            base.Awake();
        }

        protected override void Update()
        {
            // Counts only audible time, so silent stretches don't bring the next clip closer.
            if (AudioSource.volume >= 0.01f)
                Timer += Time.unscaledDeltaTime;
            base.Update();
        }

        protected override void RefreshAudio()
        {
            float volumeTarget = 0f;
            if (ViewportRaycaster.HitsCount > 0 && ClusterManager.GetState().FirstClusterActivated)
            {
                float distanceRange = 1f / (ViewportRaycaster.MaxDistance - MaxVolumeDistance);

                foreach (RaycastHit hit in ViewportRaycaster.Hits)
                {
                    PCTerrainGridTile tile = PCTerrainGridController.Instance.GetTileAtPos(hit.point);    
                    if (tile != null && !tile.IsHiddenInFogOfWar)
                    {
                        PCCluster pcCluster;
                        float volume;
                        pcCluster = tile.GetClusterOnTile();

                        if (pcCluster && pcCluster.ClusterDiseaseManager.IsContaminated)
                        {
                            // Volume is full within MaxVolumeDistance and falls linearly to zero
                            // at the raycaster's MaxDistance. For example, 150 and 50 give 0.01
                            // per unit, so a hit at 100 yields 0.5.
                            volume = 1f - Mathf.Max(hit.distance - MaxVolumeDistance, 0f) * distanceRange;

                            if (volume > volumeTarget)
                                volumeTarget = volume;
                        }
                    }
                }
                // After the first cluster activation, any hit keeps at least MinVolume, even when
                // no contaminated cluster is seen.
                volumeTarget = Mathf.Max(volumeTarget, MinVolume);
            }

            // This is checked only when hits change, so a clip starts on the first refresh after
            // SoundFrequency audible seconds.
            if (Timer % 60 >= SoundFrequency)
            {
                AudioSource.clip = AudioClips.GetRandomElement<AudioClip>();
                AudioSource.Play();
                Timer = 0;
            }
            
            VolumeTarget = volumeTarget * VolumeMultiplier;
        }
    }
}
