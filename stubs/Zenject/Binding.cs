// Part of the stand-in for Zenject (Extenject), written for this project's stand-in engine: one
// binding statement as an installer wrote it.
using System;
using System.Collections.Generic;

namespace Zenject
{
    /// <summary>
    /// What one Bind statement says: the contract types it answers, its id, the concrete type, where
    /// the instance comes from, and how long it is kept.
    /// </summary>
    internal sealed class Binding
    {
        internal enum Sources
        {
            New,
            Instance,
            ComponentInHierarchy,
            ComponentInNewPrefab,
            Factory
        }

        internal enum Scopes
        {
            Transient,
            Cached,
            Single
        }

        internal readonly List<Type> Contracts = new List<Type>();
        internal object Id;
        internal Type Concrete;
        internal Sources Source = Sources.New;
        internal Scopes Scope = Scopes.Transient;
        internal bool NonLazy;
        internal object Instance;
        internal UnityEngine.Object Prefab;

        /// <summary>
        /// The type of the product that a factory binding's factory creates.
        /// </summary>
        internal Type FactoryValueType;

        internal bool HasCachedInstance;
        internal object CachedInstance;

        /// <summary>
        /// The type to build or look for when the binding is asked for the given contract.
        /// </summary>
        internal Type ConcreteFor(Type contract) => Concrete ?? contract;

        public override string ToString()
        {
            var text = string.Join(", ", Contracts.ConvertAll(c => c.Name));
            return Id == null ? $"Bind<{text}>" : $"Bind<{text}>.WithId({Id})";
        }
    }
}
