// Stand-ins for UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider (engine collision shapes).
using System;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        // The Rigidbody this collider belongs to: the nearest one up the hierarchy.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Shape s;
                if (!GetShape(out s)) return new Bounds(transform.position, Vector3.zero);
                Bounds b = new Bounds();
                b.SetMinMax(s.min, s.max);
                return b;
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }

        // World-space shape at the transform's current pose; false when there is none.
        internal virtual bool GetShape(out Shape s) { s = default(Shape); return false; }

        // World position, rotation and scale of t in one walk up the hierarchy.
        internal static void Pose(Transform t, out Vector3 pos, out Quaternion rot, out Vector3 scl)
        {
            pos = t.localPosition; rot = t.localRotation; scl = t.localScale;
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                Vector3 ps = p.localScale;
                Quaternion pr = p.localRotation;
                pos = p.localPosition + pr * Vector3.Scale(ps, pos);
                rot = pr * rot;
                scl = Vector3.Scale(ps, scl);
            }
            scl = new Vector3(Math.Abs(scl.x), Math.Abs(scl.y), Math.Abs(scl.z));
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool GetShape(out Shape s)
        {
            s = Shape.Box(transform, center, size);
            return true;
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool GetShape(out Shape s)
        {
            Vector3 pos, scl; Quaternion rot;
            Pose(transform, out pos, out rot, out scl);
            float r = radius * Math.Max(scl.x, Math.Max(scl.y, scl.z));
            Vector3 c = pos + rot * Vector3.Scale(scl, center);
            s = Shape.Capsule(c, c, r);
            return true;
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;

        internal override bool GetShape(out Shape s)
        {
            Vector3 pos, scl; Quaternion rot;
            Pose(transform, out pos, out rot, out scl);
            int i = direction == 0 ? 0 : direction == 2 ? 2 : 1;
            Vector3 ax = i == 0 ? Vector3.right : i == 2 ? Vector3.forward : Vector3.up;
            float r = radius * Math.Max(scl[(i + 1) % 3], scl[(i + 2) % 3]);
            float half = Math.Max(0f, height * 0.5f * scl[i] - r);
            Vector3 c = pos + rot * Vector3.Scale(scl, center);
            Vector3 d = rot * ax;
            s = Shape.Capsule(c + d * half, c - d * half, r);
            return true;
        }
    }

    // A mesh collider is its mesh's bounds (an oriented box).
    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        /// <summary>
        /// The shape here is the same bounding box whether convex is set or not, while Unity
        /// collides a convex MeshCollider by its convex hull and a non-convex one by its triangles.
        /// </summary>
        internal override bool GetShape(out Shape s)
        {
            Mesh m = sharedMesh;
            if (m == null)
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf != null) m = mf.sharedMesh;
            }
            if (m == null) { s = default(Shape); return false; }
            Bounds b = m.bounds;
            s = Shape.Box(transform, b.center, b.size);
            return true;
        }
    }

    // World-space collision shape: an oriented box, or a capsule (segment a-b with radius r; a sphere when a == b).
    internal struct Shape
    {
        public bool box;
        public Vector3 c, ux, uy, uz, h;
        public Vector3 a, b;
        public float r;
        public Vector3 min, max;

        public static Shape Box(Transform t, Vector3 center, Vector3 size)
        {
            Shape s = new Shape();
            s.box = true;
            Vector3 pos, scl; Quaternion q;
            Collider.Pose(t, out pos, out q, out scl);
            s.c = pos + q * Vector3.Scale(scl, center);
            s.ux = q * Vector3.right; s.uy = q * Vector3.up; s.uz = q * Vector3.forward;
            s.h = new Vector3(Math.Abs(size.x) * 0.5f * scl.x, Math.Abs(size.y) * 0.5f * scl.y, Math.Abs(size.z) * 0.5f * scl.z);
            Vector3 e = new Vector3(
                Math.Abs(s.ux.x) * s.h.x + Math.Abs(s.uy.x) * s.h.y + Math.Abs(s.uz.x) * s.h.z,
                Math.Abs(s.ux.y) * s.h.x + Math.Abs(s.uy.y) * s.h.y + Math.Abs(s.uz.y) * s.h.z,
                Math.Abs(s.ux.z) * s.h.x + Math.Abs(s.uy.z) * s.h.y + Math.Abs(s.uz.z) * s.h.z);
            s.min = s.c - e; s.max = s.c + e;
            return s;
        }

        public static Shape Capsule(Vector3 a, Vector3 b, float r)
        {
            Shape s = new Shape();
            s.a = a; s.b = b; s.r = r; s.c = (a + b) * 0.5f;
            Vector3 e = new Vector3(r, r, r);
            s.min = Vector3.Min(a, b) - e; s.max = Vector3.Max(a, b) + e;
            return s;
        }

        public Vector3 Axis(int i) { return i == 0 ? ux : i == 1 ? uy : uz; }

        // Box: point into local coordinates.
        public Vector3 Local(Vector3 p) { Vector3 d = p - c; return new Vector3(Vector3.Dot(d, ux), Vector3.Dot(d, uy), Vector3.Dot(d, uz)); }

        // Nearest point of the solid to p (p itself when inside).
        public Vector3 Closest(Vector3 p)
        {
            if (box)
            {
                Vector3 l = Local(p);
                return c + ux * Mathf.Clamp(l.x, -h.x, h.x) + uy * Mathf.Clamp(l.y, -h.y, h.y) + uz * Mathf.Clamp(l.z, -h.z, h.z);
            }
            Vector3 q = Geo.ClosestOnSegment(a, b, p);
            Vector3 d = p - q;
            float m = d.magnitude;
            return m <= r ? p : q + d * (r / m);
        }

        public bool Inside(Vector3 p, float tol)
        {
            if (box)
            {
                Vector3 l = Local(p);
                return Math.Abs(l.x) <= h.x + tol && Math.Abs(l.y) <= h.y + tol && Math.Abs(l.z) <= h.z + tol;
            }
            return (p - Geo.ClosestOnSegment(a, b, p)).magnitude <= r + tol;
        }

        // Half-width of the shape along unit direction n.
        public float Extent(Vector3 n)
        {
            if (box) return h.x * Math.Abs(Vector3.Dot(ux, n)) + h.y * Math.Abs(Vector3.Dot(uy, n)) + h.z * Math.Abs(Vector3.Dot(uz, n));
            return Math.Abs(Vector3.Dot(b - a, n)) * 0.5f + r;
        }

        public bool AabbOverlap(Shape o, float margin)
        {
            return min.x <= o.max.x + margin && max.x + margin >= o.min.x && min.y <= o.max.y + margin && max.y + margin >= o.min.y
                && min.z <= o.max.z + margin && max.z + margin >= o.min.z;
        }
    }
}
