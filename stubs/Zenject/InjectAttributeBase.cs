// Stand-in for Zenject's InjectAttributeBase (Extenject), written for this project's stand-in engine.
using System;

namespace Zenject
{
    /// <summary>
    /// Marks a field, property, method, constructor or parameter that the container fills in:
    /// <see cref="Id"/> picks a binding made with <c>WithId</c>, <see cref="Optional"/> leaves the
    /// member as it is when nothing is bound.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public abstract class InjectAttributeBase : Attribute
    {
        public object Id { get; set; }

        public bool Optional { get; set; }
    }
}
