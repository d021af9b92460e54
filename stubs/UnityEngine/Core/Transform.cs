// Stand-in for UnityEngine.Transform (the position, rotation and scale hierarchy).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Vector3 lpos, lscale = Vector3.one;
        internal Quaternion lrot = Quaternion.identity;
        internal Transform par;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => lpos; set => lpos = value; }
        public Quaternion localRotation { get => lrot; set => lrot = value; }
        public Vector3 localScale { get => lscale; set => lscale = value; }
        public Vector3 localEulerAngles { get => lrot.eulerAngles; set => lrot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => par == null ? lpos : par.TransformPoint(lpos);
            set => lpos = par == null ? value : par.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => par == null ? lrot : par.rotation * lrot;
            set => lrot = par == null ? value : Quaternion.Inverse(par.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(lpos, lrot, lscale);
                return par == null ? m : par.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Transform parent { get => par; set => SetParent(value, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is null || p.destroyed) p = null;
            if (p == par) return;
            Vector3 wp = position, ws = LossyScale();
            Quaternion wr = rotation;
            par?.children.Remove(this);
            par = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                lscale = p == null ? ws : Div(ws, p.LossyScale());
            }
            Engine.UpdateActive(go);
        }

        Vector3 LossyScale() => par == null ? lscale : Vector3.Scale(par.LossyScale(), lscale);

        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public Vector3 TransformPoint(Vector3 p)
        {
            for (var t = this; t != null; t = t.par) p = t.lpos + t.lrot * Vector3.Scale(t.lscale, p);
            return p;
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (par != null) p = par.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lrot) * (p - lpos), lscale);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (par != null) v = par.InverseTransformVector(v);
            return Div(Quaternion.Inverse(lrot) * v, lscale);
        }

        public int childCount => children.Count;
        /// <summary>
        /// A bad index throws the list's ArgumentOutOfRangeException here, where Unity throws a
        /// UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);

        public void DetachChildren()
        {
            foreach (var c in children.ToArray()) c.SetParent(null, true);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) lrot = Quaternion.Normalize(lrot * q);
            else rotation = Quaternion.Normalize(q * rotation);
        }
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) lrot = Quaternion.Normalize(lrot * q);
            else rotation = Quaternion.Normalize(q * rotation);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = Quaternion.Normalize(q * rotation);
        }
    }
}
