// Stand-in for Zenject's DiContainer (Extenject), written for this project's stand-in engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// Holds the bindings that installers make, resolves them, fills in the [Inject] members of
    /// objects, and creates objects, components and prefab copies with their dependencies in place.
    /// </summary>
    public class DiContainer
    {
        private const int MaxResolveDepth = 100;

        private readonly Dictionary<Type, List<Binding>> BindingsByContract = new Dictionary<Type, List<Binding>>();
        private readonly List<Binding> Bindings = new List<Binding>();
        private readonly Dictionary<(Binding.Sources, Type, Object), object> Singles = new Dictionary<(Binding.Sources, Type, Object), object>();
        private readonly List<object> InjectQueue = new List<object>();
        private readonly HashSet<object> Queued = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private int ResolveDepth;
        private bool RootsResolved;

        public DiContainer()
        {
            BindInstance(this);
        }

        #region Bind

        public ConcreteBinder<TContract> Bind<TContract>() => new ConcreteBinder<TContract>(AddBinding(new[] { typeof(TContract) }));

        public ConcreteBinder<object> Bind(params Type[] contractTypes) => new ConcreteBinder<object>(AddBinding(contractTypes));

        /// <summary>
        /// Binds every interface of the type to it.
        /// </summary>
        public ConcreteBinder<TConcrete> BindInterfacesTo<TConcrete>() => BindConcrete<TConcrete>(typeof(TConcrete).GetInterfaces());

        /// <summary>
        /// Binds the type and every interface of it to it.
        /// </summary>
        public ConcreteBinder<TConcrete> BindInterfacesAndSelfTo<TConcrete>() =>
            BindConcrete<TConcrete>(new[] { typeof(TConcrete) }.Concat(typeof(TConcrete).GetInterfaces()));

        public ConcreteBinder<TContract> BindInstance<TContract>(TContract instance) => Bind<TContract>().FromInstance(instance);

        public FactoryBinder<TValue> BindFactory<TValue, TFactory>() where TFactory : PlaceholderFactory<TValue> =>
            BindFactoryOf<TValue>(typeof(TFactory));

        public FactoryBinder<TValue> BindFactory<TParam1, TValue, TFactory>() where TFactory : PlaceholderFactory<TParam1, TValue> =>
            BindFactoryOf<TValue>(typeof(TFactory));

        public FactoryBinder<TValue> BindFactory<TParam1, TParam2, TValue, TFactory>() where TFactory : PlaceholderFactory<TParam1, TParam2, TValue> =>
            BindFactoryOf<TValue>(typeof(TFactory));

        private ConcreteBinder<TConcrete> BindConcrete<TConcrete>(IEnumerable<Type> contracts)
        {
            var statement = AddBinding(contracts);
            statement.Concrete = typeof(TConcrete);
            return new ConcreteBinder<TConcrete>(statement);
        }

        /// <summary>
        /// The factory itself is made once, through the container, so its constructor and [Inject]
        /// members get their dependencies; its Create makes the products.
        /// </summary>
        private FactoryBinder<TValue> BindFactoryOf<TValue>(Type factoryType)
        {
            var statement = AddBinding(new[] { factoryType });
            statement.Source = Binding.Sources.Factory;
            statement.Scope = Binding.Scopes.Cached;
            statement.FactoryValueType = typeof(TValue);
            return new FactoryBinder<TValue>(statement);
        }

        private Binding AddBinding(IEnumerable<Type> contracts)
        {
            var statement = new Binding();
            foreach (var contract in contracts)
            {
                statement.Contracts.Add(contract);
                if (!BindingsByContract.TryGetValue(contract, out var list))
                {
                    list = BindingsByContract[contract] = new List<Binding>();
                }
                list.Add(statement);
            }
            Bindings.Add(statement);
            return statement;
        }

        #endregion

        #region Resolve

        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract));

        public object Resolve(Type contractType) => Resolve(new InjectRequest(contractType, null, false, null));

        public TContract ResolveId<TContract>(object id) => (TContract)Resolve(new InjectRequest(typeof(TContract), id, false, null));

        /// <summary>
        /// The bound instance, or null when nothing is bound.
        /// </summary>
        public TContract TryResolve<TContract>() where TContract : class => (TContract)Resolve(new InjectRequest(typeof(TContract), null, true, null));

        /// <summary>
        /// Resolves one dependency: a LazyInject is made on the spot; otherwise exactly one binding
        /// must match the type and id, or, for an optional request, none (giving null).
        /// </summary>
        internal object Resolve(InjectRequest request)
        {
            if (request.Type.IsGenericType && request.Type.GetGenericTypeDefinition() == typeof(LazyInject<>))
            {
                var valueRequest = request.For(request.Type.GetGenericArguments()[0]);
                return Activator.CreateInstance(request.Type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this, valueRequest }, null);
            }
            var matches = BindingsByContract.TryGetValue(request.Type, out var list) ? list.Where(b => Equals(b.Id, request.Id)).ToList() : new List<Binding>();
            if (matches.Count > 1)
            {
                throw new ZenjectException($"Found {matches.Count} bindings for {request}; expected one.");
            }
            if (ResolveDepth >= MaxResolveDepth)
            {
                throw new ZenjectException($"Circular dependency: gave up resolving {request} after {MaxResolveDepth} nested resolves.");
            }
            ResolveDepth++;
            try
            {
                if (matches.Count == 1 && TryProvide(matches[0], request.Type, out var instance))
                {
                    return instance;
                }
            }
            finally
            {
                ResolveDepth--;
            }
            if (request.Optional)
            {
                return null;
            }
            throw new ZenjectException(matches.Count == 0
                ? $"Unable to resolve {request}: nothing is bound to it."
                : $"Unable to resolve {request}: {matches[0]} found no instance.");
        }

        /// <summary>
        /// The instance that a binding gives for a contract, from its scope's store or newly made; an
        /// instance still waiting in the inject queue is injected before it is handed out.
        /// </summary>
        private bool TryProvide(Binding binding, Type contract, out object instance)
        {
            var concrete = binding.ConcreteFor(contract);
            var singleKey = (binding.Source, concrete, binding.Prefab);
            if (binding.Source == Binding.Sources.Instance)
            {
                instance = binding.Instance;
            }
            else if (!TryGetKept(binding, singleKey, out instance))
            {
                void Keep(object created)
                {
                    if (binding.Scope == Binding.Scopes.Cached)
                    {
                        binding.CachedInstance = created;
                        binding.HasCachedInstance = true;
                    }
                    else if (binding.Scope == Binding.Scopes.Single)
                    {
                        Singles[singleKey] = created;
                    }
                }

                if (!TryCreate(binding, concrete, Keep, out instance))
                {
                    return false;
                }
            }
            InjectIfQueued(instance);
            return true;
        }

        /// <summary>
        /// The instance that a cached binding, or any single binding of the same concrete type and
        /// source, already made.
        /// </summary>
        private bool TryGetKept(Binding binding, (Binding.Sources, Type, Object) singleKey, out object instance)
        {
            if (binding.Scope == Binding.Scopes.Cached && binding.HasCachedInstance)
            {
                instance = binding.CachedInstance;
                return true;
            }
            if (binding.Scope == Binding.Scopes.Single)
            {
                return Singles.TryGetValue(singleKey, out instance);
            }
            instance = null;
            return false;
        }

        /// <summary>
        /// Makes or finds the instance of a binding (an instance binding never comes here; the last
        /// case is a factory binding's factory). New objects are kept before their members are
        /// injected, so that two cached objects may each inject the other.
        /// </summary>
        private bool TryCreate(Binding binding, Type concrete, Action<object> keep, out object instance)
        {
            switch (binding.Source)
            {
                case Binding.Sources.New:
                    instance = InstantiateExplicit(concrete, Array.Empty<(Type, object)>(), keep);
                    return true;
                case Binding.Sources.ComponentInHierarchy:
                    instance = FindInHierarchy(concrete);
                    if (instance == null)
                    {
                        return false;
                    }
                    keep(instance);
                    return true;
                case Binding.Sources.ComponentInNewPrefab:
                    InstantiatePrefabExplicit(binding.Prefab, null, null, null, concrete, Array.Empty<(Type, object)>(), out var component);
                    instance = component;
                    keep(instance);
                    return true;
                default:
                    var arguments = new List<(Type Type, object Value)>();
                    var factory = (PlaceholderFactoryBase)Construct(concrete, arguments);
                    factory.Container = this;
                    factory.ValueType = binding.FactoryValueType;
                    factory.Prefab = binding.Prefab;
                    keep(factory);
                    InjectMembers(factory, arguments);
                    instance = factory;
                    return true;
            }
        }

        /// <summary>
        /// The first component of the type in the scene, inactive objects included; an active one
        /// comes before an inactive one, so that the scene's inactive prefab templates are passed over.
        /// </summary>
        private static Component FindInHierarchy(Type type)
        {
            var components = Object.FindObjectsOfType(type, true).OfType<Component>().ToList();
            return components.FirstOrDefault(c => c.gameObject.activeInHierarchy) ?? components.FirstOrDefault();
        }

        #endregion

        #region Inject

        /// <summary>
        /// Fills in the [Inject] members of an object; for a GameObject, those of every MonoBehaviour
        /// in its tree, inactive ones included, children before their parents.
        /// </summary>
        public void Inject(object injectable)
        {
            if (injectable == null)
            {
                throw new ZenjectException("Inject was given null.");
            }
            InjectNow(injectable, new List<(Type Type, object Value)>());
        }

        /// <summary>
        /// Fills in the [Inject] members of an object; the extra arguments go to members of matching
        /// types before the bindings are asked.
        /// </summary>
        public void Inject(object injectable, IEnumerable<object> extraArgs)
        {
            if (injectable == null)
            {
                throw new ZenjectException("Inject was given null.");
            }
            InjectNow(injectable, extraArgs.Where(a => a != null).Select(a => (a.GetType(), a)).ToList());
        }

        /// <summary>
        /// Has the object injected when the scene context injects the scene, or earlier if it is
        /// resolved before then; once the scene is injected, at once.
        /// </summary>
        public void QueueForInject(object instance)
        {
            if (instance == null)
            {
                throw new ZenjectException("QueueForInject was given null.");
            }
            if (RootsResolved)
            {
                InjectNow(instance, new List<(Type Type, object Value)>());
            }
            else if (Queued.Add(instance))
            {
                InjectQueue.Add(instance);
            }
        }

        /// <summary>
        /// The scene context's last step: injects everything queued, then creates the NonLazy bindings' instances.
        /// </summary>
        internal void ResolveRoots()
        {
            for (int i = 0; i < InjectQueue.Count; i++)
            {
                InjectIfQueued(InjectQueue[i]);
            }
            InjectQueue.Clear();
            RootsResolved = true;
            foreach (var binding in Bindings.Where(b => b.NonLazy).ToList())
            {
                if (!TryProvide(binding, binding.Concrete ?? binding.Contracts[0], out _))
                {
                    throw new ZenjectException($"{binding}.NonLazy() found no instance.");
                }
            }
        }

        /// <summary>
        /// The MonoBehaviours of a tree, inactive ones included, each object's children before the object.
        /// </summary>
        internal static List<MonoBehaviour> BehavioursOf(GameObject root)
        {
            var behaviours = new List<MonoBehaviour>();
            CollectBehaviours(root, behaviours);
            return behaviours;
        }

        private static void CollectBehaviours(GameObject gameObject, List<MonoBehaviour> behaviours)
        {
            var transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                CollectBehaviours(transform.GetChild(i).gameObject, behaviours);
            }
            behaviours.AddRange(gameObject.GetComponents<MonoBehaviour>());
        }

        private void InjectIfQueued(object instance)
        {
            if (instance != null && Queued.Remove(instance))
            {
                InjectNow(instance, new List<(Type Type, object Value)>());
            }
        }

        private void InjectNow(object injectable, List<(Type Type, object Value)> arguments)
        {
            if (injectable is GameObject gameObject)
            {
                InjectTree(gameObject, null, arguments);
                return;
            }
            Queued.Remove(injectable);
            InjectMembers(injectable, arguments);
        }

        /// <summary>
        /// Injects a tree's MonoBehaviours; the arguments go to the main component only.
        /// </summary>
        private void InjectTree(GameObject root, Component main, List<(Type Type, object Value)> arguments)
        {
            foreach (var behaviour in BehavioursOf(root))
            {
                Queued.Remove(behaviour);
                InjectMembers(behaviour, ReferenceEquals(behaviour, main) ? arguments : new List<(Type Type, object Value)>());
            }
            if (main != null && !(main is MonoBehaviour))
            {
                InjectMembers(main, arguments);
            }
        }

        /// <summary>
        /// Sets the [Inject] fields and properties, then calls the [Inject] methods, base classes
        /// first. An argument of a matching type is used before the bindings are asked.
        /// </summary>
        private void InjectMembers(object target, List<(Type Type, object Value)> arguments)
        {
            var type = target.GetType();
            var info = InjectTypeInfo.Of(type);
            foreach (var (field, attribute) in info.Fields)
            {
                var request = new InjectRequest(field.FieldType, attribute.Id, attribute.Optional, $"field '{field.Name}' of '{type.FullName}'");
                if (TryGetValue(request, arguments, out var value))
                {
                    field.SetValue(target, value);
                }
            }
            foreach (var (property, attribute) in info.Properties)
            {
                var request = new InjectRequest(property.PropertyType, attribute.Id, attribute.Optional, $"property '{property.Name}' of '{type.FullName}'");
                if (TryGetValue(request, arguments, out var value))
                {
                    property.SetValue(target, value);
                }
            }
            foreach (var method in info.Methods)
            {
                var values = ResolveParameters(method, $"method '{method.Name}' of '{type.FullName}'", arguments);
                Call(() => method.Invoke(target, values));
            }
        }

        /// <summary>
        /// The value for a member: a matching argument, else the resolved binding; false when an
        /// optional member finds nothing and stays as it is.
        /// </summary>
        private bool TryGetValue(InjectRequest request, List<(Type Type, object Value)> arguments, out object value)
        {
            if (TryTakeArgument(request.Type, arguments, out value))
            {
                return true;
            }
            value = Resolve(request);
            return value != null || !request.Optional;
        }

        private object[] ResolveParameters(MethodBase method, string target, List<(Type Type, object Value)> arguments)
        {
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                var attribute = parameter.GetCustomAttribute<InjectAttributeBase>();
                bool optional = attribute != null && attribute.Optional || parameter.HasDefaultValue;
                var request = new InjectRequest(parameter.ParameterType, attribute?.Id, optional, $"parameter '{parameter.Name}' of {target}");
                values[i] = TryGetValue(request, arguments, out var value) ? value : parameter.HasDefaultValue ? parameter.DefaultValue : null;
            }
            return values;
        }

        private static bool TryTakeArgument(Type type, List<(Type Type, object Value)> arguments, out object value)
        {
            for (int i = 0; i < arguments.Count; i++)
            {
                if (type.IsAssignableFrom(arguments[i].Type))
                {
                    value = arguments[i].Value;
                    arguments.RemoveAt(i);
                    return true;
                }
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Runs a reflected call and lets an exception from inside it out as itself.
        /// </summary>
        private static object Call(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        #endregion

        #region Instantiate

        /// <summary>
        /// Creates a plain class through its constructor with its dependencies, then injects it.
        /// </summary>
        public T Instantiate<T>() => (T)InstantiateExplicit(typeof(T), Array.Empty<(Type, object)>());

        /// <summary>
        /// Creates a plain class (a scriptable object through CreateInstance); the arguments go to the constructor parameters and [Inject] members
        /// of matching types before the bindings are asked.
        /// </summary>
        internal object InstantiateExplicit(Type type, (Type Type, object Value)[] arguments, Action<object> keep = null)
        {
            if (typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                throw new ZenjectException($"'{type.FullName}' is an engine object: create it with InstantiateComponent or from a prefab, not with new.");
            }
            var remaining = arguments.ToList();
            var instance = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Construct(type, remaining);
            keep?.Invoke(instance);
            InjectMembers(instance, remaining);
            return instance;
        }

        private object Construct(Type type, List<(Type Type, object Value)> arguments)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                throw new ZenjectException($"'{type.FullName}' is abstract: bind it To<> a concrete class.");
            }
            var constructor = InjectTypeInfo.Of(type).GetConstructor();
            var values = ResolveParameters(constructor, $"the constructor of '{type.FullName}'", arguments);
            return Call(() => constructor.Invoke(values));
        }

        /// <summary>
        /// Adds the component and injects it (after its Awake, if the object is active, as in Zenject).
        /// </summary>
        public Component InstantiateComponent(Type componentType, GameObject gameObject)
        {
            if (!typeof(Component).IsAssignableFrom(componentType))
            {
                throw new ZenjectException($"'{componentType.FullName}' is not a component.");
            }
            var component = gameObject.AddComponent(componentType);
            Inject(component);
            return component;
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component => (T)InstantiateComponent(typeof(T), gameObject);

        public T InstantiateComponentOnNewGameObject<T>() where T : Component => InstantiateComponentOnNewGameObject<T>(typeof(T).Name);

        public T InstantiateComponentOnNewGameObject<T>(string gameObjectName) where T : Component => InstantiateComponent<T>(new GameObject(gameObjectName));

        public GameObject InstantiatePrefab(Object prefab) =>
            InstantiatePrefabExplicit(prefab, null, null, null, null, Array.Empty<(Type, object)>(), out _);

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform) =>
            InstantiatePrefabExplicit(prefab, parentTransform, null, null, null, Array.Empty<(Type, object)>(), out _);

        public GameObject InstantiatePrefab(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform) =>
            InstantiatePrefabExplicit(prefab, parentTransform, position, rotation, null, Array.Empty<(Type, object)>(), out _);

        public T InstantiatePrefabForComponent<T>(Object prefab) => InstantiatePrefabForComponent<T>(prefab, null);

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform)
        {
            InstantiatePrefabExplicit(prefab, parentTransform, null, null, typeof(T), Array.Empty<(Type, object)>(), out var component);
            return (T)(object)component;
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform)
        {
            InstantiatePrefabExplicit(prefab, parentTransform, position, rotation, typeof(T), Array.Empty<(Type, object)>(), out var component);
            return (T)(object)component;
        }

        /// <summary>
        /// Copies a prefab as Zenject does: the prefab is switched off while it is copied, the copy's
        /// tree is injected while it is still inactive, then the copy is switched on, so that Awake
        /// and OnEnable already see the injected members. The arguments go to the component of the
        /// given type (the first in the copy's tree), which is handed back.
        /// </summary>
        internal GameObject InstantiatePrefabExplicit(Object prefab, Transform parent, Vector3? position, Quaternion? rotation,
            Type componentType, (Type Type, object Value)[] arguments, out Component component)
        {
            if (prefab == null)
            {
                throw new ZenjectException("InstantiatePrefab was given no prefab.");
            }
            var prefabObject = prefab as GameObject ?? (prefab as Component)?.gameObject;
            if (prefabObject == null)
            {
                throw new ZenjectException($"'{prefab}' is neither a GameObject nor a component: it can't be copied as a prefab.");
            }
            bool wasActive = prefabObject.activeSelf;
            prefabObject.SetActive(false);
            GameObject copy;
            try
            {
                copy = position.HasValue
                    ? Object.Instantiate(prefabObject, position.Value, rotation.Value, parent)
                    : Object.Instantiate(prefabObject, parent, false);
            }
            finally
            {
                prefabObject.SetActive(wasActive);
            }
            component = null;
            if (componentType != null)
            {
                component = copy.GetComponentInChildren(componentType, true);
                if (component == null)
                {
                    Object.Destroy(copy);
                    throw new ZenjectException($"The prefab '{prefabObject.name}' has no '{componentType.FullName}' component.");
                }
            }
            InjectTree(copy, component, arguments.ToList());
            copy.SetActive(true);
            return copy;
        }

        #endregion
    }
}
