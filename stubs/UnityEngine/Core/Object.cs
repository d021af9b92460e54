// Stand-in for UnityEngine.Object (engine object: name, destroyed-is-null, Instantiate, Destroy, FindObjectOfType).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        internal bool destroyed;
        string objName = "";

        public virtual string name { get => objName; set => objName = value; }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static Object Instantiate(Object original) => Cloning.Instantiate(original, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloning.Instantiate(original, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloning.Instantiate(original, t => { t.position = position; t.rotation = rotation; });
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj) Engine.pendingDestroy.Add((obj, Time.timeD + t));
        }
        public static void DestroyObject(Object obj) => Destroy(obj, 0f);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub; in Unity it must be true to destroy an
        /// asset.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);

        public static T FindObjectOfType<T>() where T : Object
        {
            // Only components are searched here; Unity can also return other loaded objects of
            // type T, such as ScriptableObject instances.
            foreach (var c in FindAll<Component>())
                if (c is T t) return t;
            return null;
        }

        internal static IEnumerable<T> FindAll<T>() where T : Component
        {
            var objs = Engine.objects;
            for (int i = 0; i < objs.Count; i++)
            {
                var go = objs[i];
                if (!go.hierActive) continue;
                for (int j = 0; j < go.components.Count; j++)
                    if (go.components[j] is T t && !t.destroyed) yield return t;
            }
        }
    }
}
