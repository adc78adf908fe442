// Part of the stand-in for Zenject (Extenject), written for this project's stand-in engine: which
// members of a type the container fills in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    /// <summary>
    /// The [Inject]/[InjectOptional] fields, properties and methods of a type, public or not, the
    /// base classes' first, and the constructor that the container calls for plain classes.
    /// </summary>
    internal sealed class InjectTypeInfo
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, InjectTypeInfo> Cache = new Dictionary<Type, InjectTypeInfo>();

        internal readonly List<(FieldInfo Field, InjectAttributeBase Attribute)> Fields = new List<(FieldInfo, InjectAttributeBase)>();
        internal readonly List<(PropertyInfo Property, InjectAttributeBase Attribute)> Properties = new List<(PropertyInfo, InjectAttributeBase)>();
        internal readonly List<MethodInfo> Methods = new List<MethodInfo>();
        private readonly Type OwnType;
        private ConstructorInfo Constructor;

        private InjectTypeInfo(Type type)
        {
            OwnType = type;
            var hierarchy = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                hierarchy.Insert(0, t);
            }
            var seenMethods = new HashSet<MethodInfo>();
            foreach (var t in hierarchy)
            {
                foreach (var field in t.GetFields(Declared))
                {
                    var attribute = field.GetCustomAttribute<InjectAttributeBase>();
                    if (attribute != null)
                    {
                        Fields.Add((field, attribute));
                    }
                }
                foreach (var property in t.GetProperties(Declared))
                {
                    var attribute = property.GetCustomAttribute<InjectAttributeBase>();
                    if (attribute != null)
                    {
                        if (property.GetSetMethod(true) == null)
                        {
                            throw new ZenjectException($"The [Inject] property '{property.Name}' of '{t.FullName}' has no setter.");
                        }
                        Properties.Add((property, attribute));
                    }
                }
                foreach (var method in t.GetMethods(Declared))
                {
                    // An override of an inject method runs once, through the base method's virtual call.
                    if (method.IsDefined(typeof(InjectAttributeBase), false) && seenMethods.Add(method.GetBaseDefinition()))
                    {
                        Methods.Add(method.GetBaseDefinition());
                    }
                }
            }
        }

        internal static InjectTypeInfo Of(Type type)
        {
            if (!Cache.TryGetValue(type, out var info))
            {
                info = Cache[type] = new InjectTypeInfo(type);
            }
            return info;
        }

        /// <summary>
        /// The constructor marked [Inject]; else the only public one; else the public one with the
        /// fewest parameters; a type with no public constructor uses its non-public ones likewise.
        /// </summary>
        internal ConstructorInfo GetConstructor()
        {
            if (Constructor != null)
            {
                return Constructor;
            }
            var constructors = OwnType.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            if (constructors.Length == 0)
            {
                constructors = OwnType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic);
            }
            if (constructors.Length == 0)
            {
                throw new ZenjectException($"'{OwnType.FullName}' has no constructor that the container can call.");
            }
            Constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                          ?? constructors.OrderBy(c => c.GetParameters().Length).First();
            return Constructor;
        }
    }
}
