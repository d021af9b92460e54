// Stand-in for UnityEngine.Component (a part attached to a GameObject; lifecycle hooks for the other stand-ins).
using System;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject go;
        internal bool awoken, active, dying, cloned;

        /// <summary>
        /// After Destroy, Unity throws MissingReferenceException from these accessors, while here a
        /// destroyed component still returns its old GameObject.
        /// </summary>
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);

        internal virtual bool enabledFlag => true;
        internal virtual void EngineUpdate() { }
        internal virtual void EngineOnEnable() { }
        internal virtual void EngineOnDisable() { }
        internal virtual void EngineOnDestroy() { }
    }
}
