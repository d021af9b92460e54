// Stand-in for the engine's message lookup: the Unity message methods of a script type, found by name (private, protected, inherited).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Messages> tables = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), MethodInfo[]> byName = new Dictionary<(Type, string), MethodInfo[]>();

        internal readonly MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy,
            OnPreCull, OnRenderObject, OnApplicationQuit;

        Messages(Type t)
        {
            Awake = Find(t, "Awake"); OnEnable = Find(t, "OnEnable"); Start = Find(t, "Start");
            FixedUpdate = Find(t, "FixedUpdate"); Update = Find(t, "Update"); LateUpdate = Find(t, "LateUpdate");
            OnDisable = Find(t, "OnDisable"); OnDestroy = Find(t, "OnDestroy"); OnPreCull = Find(t, "OnPreCull");
            OnRenderObject = Find(t, "OnRenderObject"); OnApplicationQuit = Find(t, "OnApplicationQuit");
        }

        internal static Messages For(Type t)
        {
            if (!tables.TryGetValue(t, out var m)) tables[t] = m = new Messages(t);
            return m;
        }

        static MethodInfo Find(Type t, string name)
        {
            foreach (var m in Named(t, name))
                if (m.GetParameters().Length == 0) return m;
            return null;
        }

        // Instance methods of that name with at most one parameter, most derived first, below the engine's own classes.
        internal static MethodInfo[] Named(Type t, string name)
        {
            if (byName.TryGetValue((t, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component); k = k.BaseType)
                foreach (var m in k.GetMethods(Flags))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) list.Add(m);
            return byName[(t, name)] = list.ToArray();
        }
    }
}
