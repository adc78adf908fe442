// Stand-in for Zenject's InjectAttribute (Extenject), written for this project's stand-in engine.
using System;

namespace Zenject
{
    /// <summary>
    /// A dependency the container must find; a missing binding is an error unless Optional is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public sealed class InjectAttribute : InjectAttributeBase
    {
    }
}
