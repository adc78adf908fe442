// Stand-in for Odin Serializer's OdinSerializeAttribute (Sirenix), written for this project's stand-in engine.
using System;

namespace Sirenix.Serialization
{
    /// <summary>
    /// Makes Odin serialize a member that Unity's serializer skips; the stand-in engine's cloner
    /// copies fields that carry it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class OdinSerializeAttribute : Attribute
    {
    }
}
