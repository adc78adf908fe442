/*
 * Plays one randomly chosen clip on the AudioSource half a second after the flag label reports a
 * bound deposit group. Awake subscribes to the flag, each event schedules PlayRandomClip through
 * the injected coroutine manager, and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using PC.WorldView;
using UnityEngine;
using Zenject;

namespace PC.UI.Audio
{
    public class PCScavengeAreaAmbientSounds : MonoBehaviour
    {
        [SerializeField] private List<AudioClip> AudioClips;
        [SerializeField] private AudioSource AudioSource;
        [SerializeField] private PCBillboardLabel Flag;


        [Inject]
        private PCCoroutineManager CoroutineManager;


        private void Awake()
        {
            // With no clips there is nothing to pick from, so no subscription is made and nothing
            // ever plays.
            if (AudioClips.IsNullOrEmpty())
            {
                return;
            }
            
            if (Flag)
            {
                // Removing first keeps the handler from being attached twice.
                Flag.EventDepositGroupBinded -= OnDepositGroupBinded;
                Flag.EventDepositGroupBinded += OnDepositGroupBinded;
            }
        }

        
        private void OnDepositGroupBinded()
        {
            CoroutineManager.DelayedCall(0.5f, PlayRandomClip, false);
        }
        
        
        private void PlayRandomClip()
        {
            if (AudioSource)
            {
                AudioSource.clip = AudioClips.GetRandomElement();
                AudioSource.Play();
            }
        }


        private void OnDestroy()
        {
            if (Flag) Flag.EventDepositGroupBinded -= OnDepositGroupBinded;
        }
    }
}
