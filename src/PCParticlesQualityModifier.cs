/*
 * Changes a sibling ParticleSystem's emission rate whenever a core event reports a new FX quality
 * level. Awake stores the rate set on the particle system as the high-quality value and subscribes
 * to the event. OnDestroy unsubscribes.
 */
using PC;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class PCParticlesQualityModifier : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private PCCoreEventIntParameter CoreEventFXQualitySettingChanged;
    
    [SerializeField]
    private float LowQualityRateOverTime;
    [SerializeField]
    private float MediumQualityRateOverTime;

    private float HighQualityRateOverTime;

    private ParticleSystem ParticleSystem;
    

    #endregion


    private void Awake()
    {
        if(CoreEventFXQualitySettingChanged == null)
        {
            Debug.LogError("Please assign proper core event to the PCParticlesQualityModifier component in object: " + name);
            return;
        }
        
        ParticleSystem = GetComponent<ParticleSystem>();
        // Read before any quality change, so level 2 restores the rate set on the component.
        HighQualityRateOverTime = ParticleSystem.emission.rateOverTime.constant;
        
        CoreEventFXQualitySettingChanged.Event += OnCoreEventFXQualitySettingChanged;
    }

    private void OnDestroy()
    {
        CoreEventFXQualitySettingChanged.Event -= OnCoreEventFXQualitySettingChanged;
    }

    private void OnCoreEventFXQualitySettingChanged(int newQualityLevel)
    {
        // Unity's emission module wrapper still writes through to the particle system when
        // assigned via this local copy.
        var emission = ParticleSystem.emission;

        // Levels other than 0, 1 and 2 leave the current rate unchanged.
        if (newQualityLevel == 0)
        {
            emission.rateOverTime = LowQualityRateOverTime;
        }
        else if (newQualityLevel == 1)
        {
            emission.rateOverTime = MediumQualityRateOverTime;
        }
        else if (newQualityLevel == 2)
        {
            emission.rateOverTime = HighQualityRateOverTime;
        }
    }
}
