// Stand-in for UnityEngine.GameObject (components, activation, tag and layer, messages).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true, hierActive, dying;
        readonly Transform tr;

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            hierActive = true;
            foreach (var t in components) AddComponent(t);
        }

        // For cloning: no lifecycle until the whole hierarchy is built and Engine.UpdateActive runs on it.
        internal GameObject(string name, bool building)
        {
            this.name = name;
            tr = new Transform { go = this };
            this.components.Add(tr);
            Engine.objects.Add(this);
        }

        public Transform transform => tr;
        /// <summary>
        /// Any int is stored as the layer here. Unity accepts only 0 to 31 and reports an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => hierActive;
        /// <summary>
        /// An undefined tag just compares unequal here. Unity reports an error for a tag that is
        /// not defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            Engine.UpdateActive(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in rc.types)
                    if (GetComponent(req) == null) AddComponent(req);
            var c = Attach(type);
            Cloning.ApplyDefaults(c);
            if (hierActive) Engine.Refresh(c);
            return c;
        }

        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
            return c;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>();
            g.AddComponent<MeshRenderer>();
            // Every primitive type but Cube gets a SphereCollider here. Unity gives Capsule and
            // Cylinder a CapsuleCollider and Plane and Quad a MeshCollider.
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
            else g.AddComponent<SphereCollider>();
            return g;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.hierActive) return;
            foreach (var c in g.components) if (c is T t) list.Add(t);
            foreach (var child in g.tr.children) Collect(child.go, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.par)
            {
                if (!t.go.hierActive) continue;
                foreach (var c in t.go.components) if (c is T found) return found;
            }
            return default;
        }

        public void SendMessage(string methodName) => Send(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => Send(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => Send(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Send(methodName, value, options);

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            var all = GetComponentsInChildren<Transform>(false);
            bool any = false;
            foreach (var t in all) any |= t.go.Deliver(methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Console.Error.WriteLine("BroadcastMessage " + methodName + " has no receiver!");
        }

        void Send(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Console.Error.WriteLine("SendMessage " + methodName + " has no receiver! (" + name + ")");
        }

        // Calls the method on every component that has it: the one-parameter form taking the value, else the parameterless one.
        bool Deliver(string methodName, object value)
        {
            if (!hierActive) return false;
            bool any = false;
            foreach (var c in components.ToArray())
            {
                if (c.destroyed) continue;
                MethodInfo pick = null;
                object[] args = null;
                var named = Messages.Named(c.GetType(), methodName);
                foreach (var m in named)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    { pick = m; args = new[] { value }; if (value != null) break; }
                    else if (ps.Length == 0 && (pick == null || value == null)) { pick = m; args = null; if (value == null) break; }
                }
                if (pick == null)
                {
                    if (named.Length > 0)
                        Console.Error.WriteLine("Failed to call function " + methodName + " of class " + c.GetType().Name + " with argument " + (value?.GetType().Name ?? "null"));
                    continue;
                }
                any = true;
                Engine.Invoke(c, pick, args);
            }
            return any;
        }
    }
}
