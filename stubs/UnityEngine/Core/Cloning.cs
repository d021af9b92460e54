// Stand-in for the engine's serialization: Instantiate's deep copy of a hierarchy and the serialized-field defaults of new components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloning
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Action<Transform> place)
        {
            var src = original as GameObject ?? (original as Component)?.go;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (src == null)
            {
                var asset = (Object)CopyAll(original, map, true);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(src, null, map, pairs);
            foreach (var (o, n) in pairs) CopyComponent(o, n, map);
            root.name = src.name + "(Clone)";
            root.transform.lpos = src.transform.position;
            root.transform.lrot = src.transform.rotation;
            place?.Invoke(root.transform);
            Engine.UpdateActive(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, true);
            g.activeSelfFlag = src.activeSelfFlag;
            g.layer = src.layer;
            g.tag = src.tag;
            g.hideFlags = src.hideFlags;
            map[src] = g;
            Transform st = src.transform, t = g.transform;
            map[st] = t;
            t.lpos = st.lpos; t.lrot = st.lrot; t.lscale = st.lscale;
            if (parent != null) { t.par = parent.transform; parent.transform.children.Add(t); }
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = g.Attach(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).enabledSelf = b.enabledSelf;
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in src.transform.children) CloneTree(child.go, g, map, pairs);
            return g;
        }

        // Engine components copy every field; game scripts copy their serialized fields.
        static void CopyComponent(Component o, Component n, Dictionary<object, object> map)
        {
            for (var t = o.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                if (t.Assembly == engine)
                {
                    foreach (var f in t.GetFields(Fields))
                        if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(n, CopyAll(f.GetValue(o), map, false));
                }
                else
                    foreach (var f in Serialized(t)) f.SetValue(n, CopySerialized(f.GetValue(o), map, 0));
            }
            ApplyDefaults(n);
            n.cloned = true;
        }

        // Deep copy keeping identity: engine objects remapped into the clone, containers and engine-side plain objects copied.
        static object CopyAll(object v, Dictionary<object, object> map, bool asset)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var done)) return done;
            var t = v.GetType();
            if (v is Object && !asset) return v;
            if (t.IsValueType || v is string || v is Delegate || v is Type) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyAll(a.GetValue(i), map, false), i);
                return na;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in list) nl.Add(CopyAll(e, map, false));
                return nl;
            }
            if (v is IDictionary dict && t.IsGenericType)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[CopyAll(e.Key, map, false)] = CopyAll(e.Value, map, false);
                return nd;
            }
            if (t.Assembly != engine) return v;
            var copy = RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            for (var k = t; k != null && k != typeof(object); k = k.BaseType)
                foreach (var f in k.GetFields(Fields))
                    if (!(copy is Object && f.DeclaringType == typeof(Object) && f.Name != "objName"))
                        f.SetValue(copy, CopyAll(f.GetValue(v), map, false));
            return copy;
        }

        // As the engine's serializer: values copied, containers and [Serializable] classes rebuilt, engine objects remapped.
        static object CopySerialized(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object) return map.TryGetValue(v, out var m) ? m : v;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Assembly == engine)) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopySerialized(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList list)
            {
                var nl = (IList)Activator.CreateInstance(t);
                // A null element stays null in the copy, and ApplyDefaults also skips null
                // elements. Unity's serializer fills null entries of a list of a [Serializable]
                // class with new instances.
                foreach (var e in list) nl.Add(CopySerialized(e, map, depth + 1));
                return nl;
            }
            if (depth > 10) return null;
            // The copy takes the value's runtime type, so a derived instance in a base-typed field
            // stays derived. Unity's serializer without [SerializeReference] stores it as the
            // declared field type and drops the extra fields.
            var copy = t.IsValueType ? v : New(t);
            for (var k = t; k != null && k != typeof(object) && k != typeof(ValueType); k = k.BaseType)
                foreach (var f in Serialized(k)) f.SetValue(copy, CopySerialized(f.GetValue(v), map, depth + 1));
            return copy;
        }

        // New components: null serialized strings, arrays, lists and [Serializable] classes get their engine default.
        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            for (var k = obj.GetType(); k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component)
                && k != typeof(object) && k != typeof(ValueType); k = k.BaseType)
                foreach (var f in Serialized(k))
                {
                    var ft = f.FieldType;
                    var v = f.GetValue(obj);
                    if (v == null)
                    {
                        if (ft == typeof(string)) v = "";
                        else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (typeof(Object).IsAssignableFrom(ft) || depth >= 10) continue;
                        else v = New(ft);
                        f.SetValue(obj, v);
                    }
                    if (v is IList items) { foreach (var e in items) if (e != null && !e.GetType().IsValueType && !(e is Object) && !(e is string)) ApplyDefaults(e, depth + 1); }
                    else if (!ft.IsValueType && !(v is Object) && !(v is string)) ApplyDefaults(v, depth + 1);
                }
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static FieldInfo[] Serialized(Type t)
        {
            if (serialized.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            foreach (var f in t.GetFields(Fields))
                if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType, 0))
                    list.Add(f);
            return serialized[t] = list.ToArray();
        }

        static bool Serializable(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return depth == 0 && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return depth == 0 && Serializable(t.GetGenericArguments()[0], 1);
            if (t.IsValueType && t.Assembly == engine) return true;
            // Abstract and interface field types are never serialized here, [SerializeReference]
            // included. Unity serializes such fields by reference when they carry that attribute.
            return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                && !(t.Namespace ?? "").StartsWith("System");
        }
    }
}
