// Stand-in for Zenject's PlaceholderFactoryBase (Extenject), written for this project's stand-in engine.
using System;

namespace Zenject
{
    /// <summary>
    /// What every placeholder factory shares: the container that bound it and how it makes a product
    /// (a new object, or a copy of a prefab), both set by <c>BindFactory</c>.
    /// </summary>
    public abstract class PlaceholderFactoryBase
    {
        internal DiContainer Container;
        internal Type ValueType;
        internal UnityEngine.Object Prefab;

        /// <summary>
        /// Makes a product; the arguments go to the matching constructor parameters and [Inject]
        /// members of the new object (of the prefab copy's product component).
        /// </summary>
        internal object CreateProduct(params (Type Type, object Value)[] arguments)
        {
            if (Container == null)
            {
                throw new ZenjectException($"The factory '{GetType().FullName}' was not made by a container: bind it with BindFactory.");
            }
            if (Prefab == null)
            {
                return Container.InstantiateExplicit(ValueType, arguments);
            }
            Container.InstantiatePrefabExplicit(Prefab, null, null, null, ValueType, arguments, out var product);
            return product;
        }
    }
}
