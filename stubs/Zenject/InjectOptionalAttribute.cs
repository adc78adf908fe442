// Stand-in for Zenject's InjectOptionalAttribute (Extenject), written for this project's stand-in engine.
using System;

namespace Zenject
{
    /// <summary>
    /// A dependency that stays as it is (null for references) when the container has no binding for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class InjectOptionalAttribute : InjectAttributeBase
    {
        public InjectOptionalAttribute()
        {
            Optional = true;
        }
    }
}
