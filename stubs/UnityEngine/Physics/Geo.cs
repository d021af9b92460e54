// Stand-in support for UnityEngine.Physics: shape geometry (closest points, overlaps, contacts, ray and sphere casts).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal struct Contact
    {
        public Vector3 point, normal; // normal points from the second shape towards the first
        public float depth;
        public int feature; // which vertex / end made it, to carry impulses over steps
    }

    internal static class Geo
    {
        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude;
            if (l2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        // Closest points between segments p1-q1 and p2-q2.
        public static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1e-12f && e < 1e-12f) { c1 = p1; c2 = p2; return; }
            if (a < 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den > 1e-12f ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s; c2 = p2 + d2 * t;
        }

        // Closest pair between a segment and a box (alternating projections; converges for convex sets).
        static Vector3 SegmentNearBox(Vector3 a, Vector3 b, Shape box)
        {
            Vector3 p = (a + b) * 0.5f;
            for (int i = 0; i < 8; i++) p = ClosestOnSegment(a, b, box.Closest(p));
            return p;
        }

        // Sphere (p, r) against a box: contact with normal from the box towards the sphere (depth down to -Margin: about to touch).
        static bool SphereBox(Vector3 p, float r, Shape box, out Contact ct)
        {
            ct = default(Contact);
            Vector3 l = box.Local(p);
            Vector3 q = box.Closest(p);
            Vector3 d = p - q;
            float m = d.magnitude;
            if (m > 1e-6f)
            {
                if (m >= r + Margin) return false;
                ct.normal = d / m; ct.depth = r - m; ct.point = q;
                return true;
            }
            int best = 0; float bestGap = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float gap = box.h[i] - Math.Abs(l[i]);
                if (gap < bestGap) { bestGap = gap; best = i; }
            }
            ct.normal = box.Axis(best) * (l[best] >= 0f ? 1f : -1f);
            ct.depth = r + bestGap;
            ct.point = p + ct.normal * bestGap;
            return true;
        }

        // Contact offset: shapes closer than this already get (speculative) contacts, as the engine's default.
        public const float Margin = 0.01f;

        // Contacts between shapes x and y; normals point from y towards x.
        public static void Collide(Shape x, Shape y, List<Contact> res)
        {
            if (!x.box && !y.box) { CapsuleCapsule(x, y, res); return; }
            if (!x.box) { CapsuleBox(x, y, res, 1f); return; }
            if (!y.box) { CapsuleBox(y, x, res, -1f); return; }
            BoxBox(x, y, res);
        }

        static void CapsuleCapsule(Shape x, Shape y, List<Contact> res)
        {
            Vector3 cx, cy;
            SegmentSegment(x.a, x.b, y.a, y.b, out cx, out cy);
            Vector3 d = cx - cy;
            float m = d.magnitude;
            if (m >= x.r + y.r + Margin) return;
            Vector3 n = m > 1e-6f ? d / m : Vector3.up;
            res.Add(new Contact { normal = n, depth = x.r + y.r - m, point = cy + n * y.r });
        }

        static void CapsuleBox(Shape cap, Shape box, List<Contact> res, float sign)
        {
            int start = res.Count;
            Contact ct;
            bool seg = (cap.b - cap.a).sqrMagnitude > 1e-8f;
            if (SphereBox(cap.a, cap.r, box, out ct)) Add(res, ct, sign, 0);
            if (seg && SphereBox(cap.b, cap.r, box, out ct)) Add(res, ct, sign, 1);
            if (seg && res.Count == start && SphereBox(SegmentNearBox(cap.a, cap.b, box), cap.r, box, out ct)) Add(res, ct, sign, 2);
        }

        static void Add(List<Contact> res, Contact ct, float sign, int feature)
        {
            ct.normal = ct.normal * sign;
            ct.feature = feature;
            res.Add(ct);
        }

        static readonly Vector3[] axes = new Vector3[15];

        // Smallest-penetration separating axis; false when the boxes are apart.
        static bool Sat(Shape x, Shape y, out Vector3 n, out float pen, float margin)
        {
            n = Vector3.up; pen = float.MaxValue;
            int k = 0;
            for (int i = 0; i < 3; i++) { axes[k++] = x.Axis(i); axes[k++] = y.Axis(i); }
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    Vector3 cr = Vector3.Cross(x.Axis(i), y.Axis(j));
                    float m = cr.magnitude;
                    axes[k++] = m > 1e-3f ? cr / m : Vector3.zero;
                }
            Vector3 d = x.c - y.c;
            for (int i = 0; i < k; i++)
            {
                Vector3 l = axes[i];
                if (l.sqrMagnitude < 0.5f) continue;
                float dist = Vector3.Dot(d, l);
                float p = x.Extent(l) + y.Extent(l) - Math.Abs(dist);
                if (p < -margin) return false;
                if (p < pen - 1e-5f) { pen = p; n = dist >= 0f ? l : -l; }
            }
            return true;
        }

        static void BoxBox(Shape x, Shape y, List<Contact> res)
        {
            Vector3 n; float pen;
            if (!Sat(x, y, out n, out pen, Margin)) return;
            int start = res.Count;
            float yTop = Vector3.Dot(y.c, n) + y.Extent(n);
            float xBottom = Vector3.Dot(x.c, n) - x.Extent(n);
            for (int i = 0; i < 8; i++)
            {
                Vector3 v = Corner(x, i);
                float dp = yTop - Vector3.Dot(v, n);
                if (dp > -Margin && y.Inside(v, Margin)) res.Add(new Contact { point = v, normal = n, depth = Math.Min(dp, pen), feature = i });
                v = Corner(y, i);
                dp = Vector3.Dot(v, n) - xBottom;
                if (dp > -Margin && x.Inside(v, Margin)) res.Add(new Contact { point = v, normal = n, depth = Math.Min(dp, pen), feature = 8 + i });
            }
            if (res.Count == start)
                res.Add(new Contact { point = (y.Closest(x.c) + x.Closest(y.c)) * 0.5f, normal = n, depth = pen, feature = 16 });
        }

        static Vector3 Corner(Shape s, int i)
        {
            return s.c + s.ux * ((i & 1) != 0 ? s.h.x : -s.h.x) + s.uy * ((i & 2) != 0 ? s.h.y : -s.h.y) + s.uz * ((i & 4) != 0 ? s.h.z : -s.h.z);
        }

        public static void Corners(Shape s, List<Vector3> pts)
        {
            if (s.box) { for (int i = 0; i < 8; i++) pts.Add(Corner(s, i)); return; }
            pts.Add(s.min); pts.Add(s.max);
        }

        public static bool Overlap(Shape x, Shape y)
        {
            if (!x.AabbOverlap(y, 0f)) return false;
            if (x.box && y.box) { Vector3 n; float p; return Sat(x, y, out n, out p, 0f); }
            if (!x.box && !y.box)
            {
                Vector3 cx, cy;
                SegmentSegment(x.a, x.b, y.a, y.b, out cx, out cy);
                return (cx - cy).magnitude <= x.r + y.r;
            }
            Shape cap = x.box ? y : x, box = x.box ? x : y;
            Vector3 p2 = SegmentNearBox(cap.a, cap.b, box);
            return (p2 - box.Closest(p2)).magnitude <= cap.r;
        }

        // Distance from point p to the surface of s (0 inside) and the nearest point.
        public static float Distance(Shape s, Vector3 p, out Vector3 q)
        {
            q = s.Closest(p);
            return (p - q).magnitude;
        }

        // Ray (unit dir) against shape inflated by radius rad. Returns the entry distance, or -1.
        // Rays starting inside are not hits (as the engine); a box tests its inside exactly (its nearest point rounds off far
        // from its centre).
        public static float Cast(Shape s, Vector3 o, Vector3 dir, float rad, float maxDist, out Vector3 point, out Vector3 normal)
        {
            point = normal = Vector3.zero;
            Vector3 q;
            if ((s.box && s.Inside(o, 0f)) || Distance(s, o, out q) <= rad) return -1f;
            float t;
            if (!s.box)
            {
                t = RayCapsule(o, dir, s.a, s.b, s.r + rad);
                if (t < 0f || t > maxDist) return -1f;
            }
            else
            {
                float tEnter, tExit;
                if (!RayBox(s, o, dir, rad, out tEnter, out tExit) || tEnter > maxDist) return -1f;
                t = Math.Max(0f, tEnter);
                if (rad > 0f)
                {
                    // conservative advancement through the rounded corners
                    int it = 0;
                    while (true)
                    {
                        float d = Distance(s, o + dir * t, out q) - rad;
                        if (d <= 1e-4f) break;
                        t += d;
                        if (t > tExit || t > maxDist || ++it > 64) return -1f;
                    }
                }
            }
            Vector3 c = o + dir * t;
            q = s.Closest(c);
            if (rad > 0f)
            {
                Vector3 d = c - q;
                normal = d.sqrMagnitude > 1e-12f ? d.normalized : -dir;
                point = q;
            }
            else
            {
                point = c;
                normal = SurfaceNormal(s, c, dir);
            }
            return t;
        }

        static Vector3 SurfaceNormal(Shape s, Vector3 p, Vector3 dir)
        {
            if (!s.box)
            {
                Vector3 d = p - ClosestOnSegment(s.a, s.b, p);
                return d.sqrMagnitude > 1e-12f ? d.normalized : -dir;
            }
            Vector3 l = s.Local(p);
            int best = 0; float bestGap = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float gap = Math.Abs(s.h[i] - Math.Abs(l[i]));
                if (gap < bestGap) { bestGap = gap; best = i; }
            }
            return s.Axis(best) * (l[best] >= 0f ? 1f : -1f);
        }

        // Slab test against the box grown by pad on every side.
        static bool RayBox(Shape s, Vector3 o, Vector3 dir, float pad, out float tEnter, out float tExit)
        {
            tEnter = float.MinValue; tExit = float.MaxValue;
            Vector3 l = s.Local(o);
            for (int i = 0; i < 3; i++)
            {
                float dd = Vector3.Dot(dir, s.Axis(i)), e = s.h[i] + pad;
                if (Math.Abs(dd) < 1e-9f)
                {
                    if (Math.Abs(l[i]) > e) return false;
                    continue;
                }
                float t1 = (-e - l[i]) / dd, t2 = (e - l[i]) / dd;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tEnter) tEnter = t1;
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return tExit >= 0f;
        }

        static float RaySphere(Vector3 o, Vector3 dir, Vector3 c, float r)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, dir), cc = oc.sqrMagnitude - r * r;
            float h = b * b - cc;
            if (h < 0f) return -1f;
            float t = -b - (float)Math.Sqrt(h);
            return t >= 0f ? t : -1f;
        }

        static float RayCapsule(Vector3 o, Vector3 dir, Vector3 pa, Vector3 pb, float r)
        {
            Vector3 ba = pb - pa, oa = o - pa;
            float baba = ba.sqrMagnitude;
            if (baba < 1e-12f) return RaySphere(o, dir, pa, r);
            float bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(dir, oa), oaoa = oa.sqrMagnitude;
            float a = baba - bard * bard, b = baba * rdoa - baoa * bard, c = baba * oaoa - baoa * baoa - r * r * baba;
            float h = b * b - a * c;
            if (h >= 0f && a > 1e-12f)
            {
                float t = (-b - (float)Math.Sqrt(h)) / a;
                float y = baoa + t * bard;
                if (y > 0f && y < baba) return t >= 0f ? t : -1f;
            }
            float t1 = RaySphere(o, dir, pa, r), t2 = RaySphere(o, dir, pb, r);
            if (t1 < 0f) return t2;
            if (t2 < 0f) return t1;
            return Math.Min(t1, t2);
        }
    }
}
