// Part of the stand-in for Zenject (Extenject), written for this project's stand-in engine: what one
// dependency asks the container for.
using System;

namespace Zenject
{
    /// <summary>
    /// One dependency to resolve: its type, binding id, whether it may be missing, and the member
    /// that asks for it (named in errors).
    /// </summary>
    internal sealed class InjectRequest
    {
        internal readonly Type Type;
        internal readonly object Id;
        internal readonly bool Optional;
        internal readonly string Target;

        internal InjectRequest(Type type, object id, bool optional, string target)
        {
            Type = type;
            Id = id;
            Optional = optional;
            Target = target;
        }

        /// <summary>
        /// The same request for another type, as a LazyInject field asks for its value's type.
        /// </summary>
        internal InjectRequest For(Type type) => new InjectRequest(type, Id, Optional, Target);

        public override string ToString()
        {
            var text = $"'{Type.FullName}'";
            if (Id != null)
            {
                text += $" with id '{Id}'";
            }
            return Target == null ? text : $"{text} for {Target}";
        }
    }
}
