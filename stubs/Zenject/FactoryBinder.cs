// Stand-in for Zenject's factory binders (FactoryFromBinder, Extenject), written for this project's
// stand-in engine.
namespace Zenject
{
    /// <summary>
    /// The chain after <c>Container.BindFactory</c>: how the factory's Create makes a product, a new
    /// object (the default) or a copy of a prefab.
    /// </summary>
    public sealed class FactoryBinder<TValue>
    {
        private readonly Binding Statement;

        internal FactoryBinder(Binding statement)
        {
            Statement = statement;
        }

        public FactoryBinder<TValue> FromNew()
        {
            Statement.Prefab = null;
            return this;
        }

        /// <summary>
        /// Each Create copies the prefab through the container and returns its TValue component.
        /// </summary>
        public FactoryBinder<TValue> FromComponentInNewPrefab(UnityEngine.Object prefab)
        {
            if (prefab == null)
            {
                throw new ZenjectException($"{Statement}: FromComponentInNewPrefab was given no prefab.");
            }
            Statement.Prefab = prefab;
            return this;
        }
    }
}
