// Stand-in for UnityEngine.Physics (engine scene queries and gravity; the step is in PhysicsWorld.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        internal const int DefaultRaycastLayers = ~(1 << 2);
        internal static int stepCount;
        internal static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }

        // Colliders a query may hit, with their current world shapes.
        static IEnumerable<PhysicsWorld.Col> Candidates(int mask, QueryTriggerInteraction q)
        {
            PhysicsWorld.Col col = new PhysicsWorld.Col();
            foreach (Collider c in Object.FindAll<Collider>())
            {
                if (!c.enabled || c is WheelCollider || (c.isTrigger && q == QueryTriggerInteraction.Ignore)) continue;
                if ((mask & (1 << (c.gameObject.layer & 31))) == 0 || !c.GetShape(out col.s)) continue;
                col.c = c;
                yield return col;
            }
        }

        // Closest hit of a sphere (radius 0: a ray) swept from origin along direction.
        static bool Sweep(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            // The broad-phase capsule is capped at 1e7 units. With the default infinite
            // maxDistance, colliders farther than that along the ray are never hit, where Unity
            // has no such cap.
            Shape sweep = Shape.Capsule(origin, origin + dir * Math.Min(maxDistance, 1e7f), radius);
            float best = float.MaxValue;
            foreach (PhysicsWorld.Col c in Candidates(layerMask, q))
            {
                if (!c.s.AabbOverlap(sweep, 0f)) continue;
                Vector3 p, n;
                float t = Geo.Cast(c.s, origin, dir, radius, maxDistance, out p, out n);
                if (t >= 0f && t < best) { best = t; hitInfo = new RaycastHit { point = p, normal = n, distance = t, collider = c.c }; }
            }
            return best < float.MaxValue;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            return Sweep(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            RaycastHit h;
            return Sweep(origin, 0f, direction, out h, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            return Sweep(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            return Sweep(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            return Sweep(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        // A capsule sweep as spheres along its segment. With all = true, colliders overlapping at the start are hits at distance 0.
        static List<RaycastHit> CapsuleSweep(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction q, bool all)
        {
            List<RaycastHit> res = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            float len = (point2 - point1).magnitude;
            // The capsule is sampled by 2 to 9 spheres. For example, a 2-unit segment of radius
            // 0.5 gives ceil(4)+1 = 5 spheres, but a 10-unit one clamps 21 to 9, spaced 1.25 apart
            // with diameter 1. A thin collider between two samples is then not reported, which
            // Unity's exact capsule sweep would hit.
            int n = Mathf.Clamp((int)Math.Ceiling(len / Math.Max(radius, 1e-3f)) + 1, 2, 9);
            Shape start = Shape.Capsule(point1, point2, radius);
            Vector3 ext = dir * Math.Min(maxDistance, 1e7f);
            Shape sweep = Shape.Capsule(point1, point2, radius);
            sweep.min = Vector3.Min(sweep.min, sweep.min + ext); sweep.max = Vector3.Max(sweep.max, sweep.max + ext);
            foreach (PhysicsWorld.Col c in Candidates(layerMask, q))
            {
                if (!c.s.AabbOverlap(sweep, 0f)) continue;
                if (Geo.Overlap(start, c.s))
                {
                    if (all) res.Add(new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f, collider = c.c });
                    continue;
                }
                float best = float.MaxValue;
                RaycastHit h = default(RaycastHit);
                for (int i = 0; i < n; i++)
                {
                    Vector3 o = Vector3.Lerp(point1, point2, i / (float)(n - 1));
                    Vector3 p, nn;
                    float t = Geo.Cast(c.s, o, dir, radius, maxDistance, out p, out nn);
                    if (t >= 0f && t < best) { best = t; h = new RaycastHit { point = p, normal = nn, distance = t, collider = c.c }; }
                }
                if (best < float.MaxValue) res.Add(h);
            }
            return res;
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            hitInfo = default(RaycastHit);
            float best = float.MaxValue;
            foreach (RaycastHit h in CapsuleSweep(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false))
                if (h.distance < best) { best = h.distance; hitInfo = h; }
            return best < float.MaxValue;
        }

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            return CapsuleSweep(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            return CheckCapsule(position, position, radius, layerMask, queryTriggerInteraction);
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            Shape s = Shape.Capsule(start, end, radius);
            foreach (PhysicsWorld.Col c in Candidates(layerMask, queryTriggerInteraction))
                if (Geo.Overlap(s, c.s)) return true;
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            Shape s = Shape.Capsule(position, position, radius);
            List<Collider> res = new List<Collider>();
            foreach (PhysicsWorld.Col c in Candidates(layerMask, queryTriggerInteraction))
                if (Geo.Overlap(s, c.s)) res.Add(c.c);
            return res.ToArray();
        }
    }
}
