// Stand-in for Zenject's fluent binders (ConcreteIdBinderGeneric and the binders it leads to,
// Extenject), written for this project's stand-in engine.

namespace Zenject
{
    /// <summary>
    /// The chain after <c>Container.Bind</c>: id, concrete type, where the instance comes from
    /// (new by default), scope (a new instance each time by default) and NonLazy.
    /// </summary>
    public sealed class ConcreteBinder<TContract>
    {
        private readonly Binding Statement;

        internal ConcreteBinder(Binding statement)
        {
            Statement = statement;
        }

        public ConcreteBinder<TContract> WithId(object id)
        {
            Statement.Id = id;
            return this;
        }

        public ConcreteBinder<TContract> To<TConcrete>() where TConcrete : TContract
        {
            foreach (var contract in Statement.Contracts)
            {
                if (!contract.IsAssignableFrom(typeof(TConcrete)))
                {
                    throw new ZenjectException($"'{typeof(TConcrete).FullName}' can't be bound to '{contract.FullName}': it doesn't derive from it.");
                }
            }
            Statement.Concrete = typeof(TConcrete);
            return this;
        }

        public ConcreteBinder<TContract> FromNew()
        {
            Statement.Source = Binding.Sources.New;
            return this;
        }

        public ConcreteBinder<TContract> FromInstance(TContract instance)
        {
            foreach (var contract in Statement.Contracts)
            {
                if (instance != null && !contract.IsInstanceOfType(instance))
                {
                    throw new ZenjectException($"The instance '{instance}' can't be bound to '{contract.FullName}': it doesn't derive from it.");
                }
            }
            Statement.Source = Binding.Sources.Instance;
            Statement.Instance = instance;
            return this;
        }

        /// <summary>
        /// The first component of the concrete type in the scene; an active one before an inactive one.
        /// </summary>
        public ConcreteBinder<TContract> FromComponentInHierarchy()
        {
            Statement.Source = Binding.Sources.ComponentInHierarchy;
            return this;
        }

        /// <summary>
        /// The component of the concrete type on a copy of the prefab made through the container.
        /// </summary>
        public ConcreteBinder<TContract> FromComponentInNewPrefab(UnityEngine.Object prefab)
        {
            if (prefab == null)
            {
                throw new ZenjectException($"{Statement}: FromComponentInNewPrefab was given no prefab.");
            }
            Statement.Source = Binding.Sources.ComponentInNewPrefab;
            Statement.Prefab = prefab;
            return this;
        }

        /// <summary>
        /// One instance for every binding of the same concrete type and source.
        /// </summary>
        public ConcreteBinder<TContract> AsSingle()
        {
            Statement.Scope = Binding.Scopes.Single;
            return this;
        }

        /// <summary>
        /// One instance for this binding.
        /// </summary>
        public ConcreteBinder<TContract> AsCached()
        {
            Statement.Scope = Binding.Scopes.Cached;
            return this;
        }

        /// <summary>
        /// Creates the instance when the scene context has injected the scene, without waiting to be asked for.
        /// </summary>
        public ConcreteBinder<TContract> NonLazy()
        {
            Statement.NonLazy = true;
            return this;
        }
    }
}
