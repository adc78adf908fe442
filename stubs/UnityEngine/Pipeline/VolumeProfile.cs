// Stand-in for UnityEngine.Rendering.VolumeProfile, VolumeComponent and the volume parameters (Unity
// render pipelines), written for this project's stand-in engine. The stand-in renders nothing: a
// profile holds its effects and their settings.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// The post-processing effects of a volume.
    /// </summary>
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
    }

    /// <summary>
    /// One effect of a profile; an inactive one is left out of rendering.
    /// </summary>
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    /// <summary>
    /// A setting of an effect.
    /// </summary>
    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField]
        private T Value;

        public VolumeParameter(T value)
        {
            Value = value;
        }

        public T value
        {
            get => Value;
            set => Value = value;
        }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value) : base(value)
        {
        }
    }
}
