// Stand-in for the engine's physics step (Physics.Simulate): forces, wheels, joints, integration, contacts, trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Physics
    {
        internal static void Simulate(float dt)
        {
            if (dt > 0f) PhysicsWorld.Step(dt);
        }
    }

    internal static class PhysicsWorld
    {
        internal sealed class Col
        {
            public Collider c;
            public Rigidbody rb;
            public Shape s;
            public int layer;
            public bool trigger, wheel;
            public bool Dynamic { get { return rb != null && !rb.isKinematic; } }
            public bool Detect { get { return rb == null || rb.detectCollisions; } }
        }

        sealed class SolverContact
        {
            public Rigidbody a, b;
            public Vector3 p, n, jt;
            public float depth, jn;
            public bool friction;
            public (Collider, Collider, int) key;
        }

        sealed class PairContacts
        {
            public Collider x, y;
            public Vector3 relVel;
            public List<ContactPoint> points = new List<ContactPoint>();
        }

        const int VelocityIterations = 16, JointIterations = 10;
        /// <summary>
        /// Every contact uses this one friction value for both static and dynamic friction. Unity
        /// instead combines the friction of the two colliders' physic materials.
        /// </summary>
        const float Friction = 0.5f, Slop = 0.002f, RestSpeed = 0.01f;

        static Dictionary<(Collider, Collider), PairContacts> prevCollisions = new Dictionary<(Collider, Collider), PairContacts>();
        static HashSet<(Collider, Collider)> prevTriggers = new HashSet<(Collider, Collider)>();
        static Dictionary<(Collider, Collider, int), SolverContact> prevImpulses = new Dictionary<(Collider, Collider, int), SolverContact>();

        internal static List<Col> Gather(bool withWheels)
        {
            List<Col> res = new List<Col>();
            foreach (Collider c in Object.FindAll<Collider>())
            {
                if (!c.enabled) continue;
                bool wheel = c is WheelCollider;
                if (wheel && !withWheels) continue;
                Shape s;
                if (!c.GetShape(out s)) continue;
                res.Add(new Col { c = c, rb = c.attachedRigidbody, s = s, layer = c.gameObject.layer & 31, trigger = c.isTrigger, wheel = wheel });
            }
            return res;
        }

        static (Collider, Collider) Key(Collider x, Collider y)
        {
            return RuntimeHelpers.GetHashCode(x) <= RuntimeHelpers.GetHashCode(y) ? (x, y) : (y, x);
        }

        static bool Pairable(Col x, Col y, HashSet<(Rigidbody, Rigidbody)> noCollide)
        {
            if ((LayerMask.CollisionMask(x.layer) & (1 << y.layer)) == 0) return false;
            if (!x.Detect || !y.Detect) return false;
            if (Physics.ignored.Count > 0 && Physics.ignored.Contains((x.c, y.c))) return false;
            if (x.rb != null && y.rb != null && noCollide.Count > 0 && noCollide.Contains((x.rb, y.rb))) return false;
            return true;
        }

        internal static void Step(float dt)
        {
            Physics.stepCount++;
            if (Physics.stepCount % 500 == 0) Physics.ignored.RemoveWhere(p => p.Item1 == null || p.Item2 == null);

            List<Rigidbody> bodies = new List<Rigidbody>(Object.FindAll<Rigidbody>());
            foreach (Rigidbody b in bodies) b.BeginStep(dt);
            List<Col> world = Gather(true);

            // wheels: suspension and tyre forces
            Dictionary<Rigidbody, List<WheelCollider>> wheels = new Dictionary<Rigidbody, List<WheelCollider>>();
            foreach (Col c in world)
            {
                if (!c.wheel || c.rb == null) continue;
                List<WheelCollider> l;
                if (!wheels.TryGetValue(c.rb, out l)) wheels[c.rb] = l = new List<WheelCollider>();
                l.Add((WheelCollider)c.c);
            }
            foreach (KeyValuePair<Rigidbody, List<WheelCollider>> kv in wheels)
            {
                WheelCollider.ComputeSprungMasses(kv.Key, kv.Value);
                foreach (WheelCollider w in kv.Value) w.Step(kv.Key, dt, world);
            }

            foreach (Rigidbody b in bodies) b.IntegrateVelocity(dt);

            List<Joint> joints = new List<Joint>(Object.FindAll<Joint>());
            HashSet<(Rigidbody, Rigidbody)> noCollide = new HashSet<(Rigidbody, Rigidbody)>();
            foreach (Joint j in joints)
            {
                Rigidbody a = j.GetComponent<Rigidbody>();
                if (!j.enableCollision && a != null && j.connectedBody != null) { noCollide.Add((a, j.connectedBody)); noCollide.Add((j.connectedBody, a)); }
            }
            // Joints are solved apart from contacts, before positions are integrated. The contact
            // push-out later in the step is not checked against them again, whereas Unity solves
            // joints and contacts together in one solver.
            for (int it = 0; it < JointIterations; it++)
                foreach (Joint j in joints) j.Solve(dt, it == 0);

            foreach (Rigidbody b in bodies) b.IntegratePosition(dt);
            foreach (Col c in world)
                if (c.Dynamic) c.c.GetShape(out c.s);

            // contacts
            List<Col> dyn = new List<Col>(), stat = new List<Col>();
            foreach (Col c in world)
            {
                if (c.trigger || c.wheel) continue;
                if (c.Dynamic) dyn.Add(c); else stat.Add(c);
            }
            List<SolverContact> solver = new List<SolverContact>();
            Dictionary<(Collider, Collider), PairContacts> collisions = new Dictionary<(Collider, Collider), PairContacts>();
            List<Contact> found = new List<Contact>();
            for (int i = 0; i < dyn.Count; i++)
            {
                Col x = dyn[i];
                foreach (Col y in stat) Touch(x, y, found, solver, collisions, noCollide);
                for (int k = i + 1; k < dyn.Count; k++)
                    if (dyn[k].rb != x.rb) Touch(x, dyn[k], found, solver, collisions, noCollide);
            }
            // wheels touching the ground: reported as collisions; a bottomed-out suspension is a hard contact
            foreach (KeyValuePair<Rigidbody, List<WheelCollider>> kv in wheels)
                foreach (WheelCollider w in kv.Value)
                {
                    WheelHit h;
                    if (!w.GetGroundHit(out h) || h.collider == null) continue;
                    Rigidbody other = w.HitBody;
                    var key = Key(w, h.collider);
                    PairContacts pc;
                    if (!collisions.TryGetValue(key, out pc))
                        collisions[key] = pc = new PairContacts { x = w, y = h.collider, relVel = kv.Key.VelocityAt(h.point) - (other != null ? other.VelocityAt(h.point) : Vector3.zero) };
                    pc.points.Add(new ContactPoint { point = h.point, normal = h.normal, thisCollider = w, otherCollider = h.collider });
                    float over = w.Compression - w.suspensionDistance;
                    if (over > 0f && kv.Key.invMass > 0f)
                        solver.Add(new SolverContact { a = kv.Key, b = other, p = h.point, n = h.normal, depth = over });
                }

            SolveContacts(solver, dt);
            foreach (Rigidbody b in bodies) b.ApplyCorrection();
            foreach (Col c in world)
                if (c.Dynamic) c.c.GetShape(out c.s);

            HashSet<(Collider, Collider)> triggers = Triggers(world, noCollide);
            Dispatch(collisions, triggers);
        }

        static void Touch(Col x, Col y, List<Contact> found, List<SolverContact> solver,
            Dictionary<(Collider, Collider), PairContacts> collisions, HashSet<(Rigidbody, Rigidbody)> noCollide)
        {
            if (!x.s.AabbOverlap(y.s, Geo.Margin) || !Pairable(x, y, noCollide)) return;
            found.Clear();
            Geo.Collide(x.s, y.s, found);
            if (found.Count == 0) return;
            Rigidbody a = x.rb, b = y.rb;
            PairContacts pc = new PairContacts { x = x.c, y = y.c };
            foreach (Contact ct in found)
            {
                solver.Add(new SolverContact { a = a, b = b, p = ct.point, n = ct.normal, depth = ct.depth, friction = true, key = (x.c, y.c, ct.feature) });
                pc.points.Add(new ContactPoint { point = ct.point, normal = ct.normal, thisCollider = x.c, otherCollider = y.c });
            }
            Vector3 p0 = found[0].point;
            pc.relVel = a.VelocityAt(p0) - (b != null ? b.VelocityAt(p0) : Vector3.zero);
            collisions[Key(x.c, y.c)] = pc;
        }

        static Vector3 VelAt(Rigidbody b, Vector3 p) { return b != null ? b.VelocityAt(p) : Vector3.zero; }
        static float InvAt(Rigidbody b, Vector3 p, Vector3 n) { return b != null ? b.InvMassAt(p, n) : 0f; }

        // Sequential impulses (no bounce, Coulomb friction; a gap may close within the step), then push-out of the remaining penetration.
        static void SolveContacts(List<SolverContact> cs, float dt)
        {
            // warm start from the impulses of the same contacts last step
            Dictionary<(Collider, Collider, int), SolverContact> next = new Dictionary<(Collider, Collider, int), SolverContact>();
            foreach (SolverContact c in cs)
            {
                SolverContact old;
                if (c.key.Item1 is null || !prevImpulses.TryGetValue(c.key, out old)) continue;
                c.jn = old.jn * 0.9f;
                c.jt = old.jt * 0.9f;
                c.jt -= c.n * Vector3.Dot(c.jt, c.n);
                Vector3 j = c.n * c.jn + c.jt;
                c.a.ApplyImpulse(c.p, j);
                if (c.b != null) c.b.ApplyImpulse(c.p, -j);
            }
            for (int it = 0; it < VelocityIterations; it++)
            {
                foreach (SolverContact c in cs)
                {
                    float vn = Vector3.Dot(VelAt(c.a, c.p) - VelAt(c.b, c.p), c.n);
                    float k = InvAt(c.a, c.p, c.n) + InvAt(c.b, c.p, c.n);
                    if (k <= 0f) continue;
                    float nj = Math.Max(c.jn + (Math.Min(c.depth, 0f) / dt - vn) / k, 0f);
                    float dj = nj - c.jn;
                    c.jn = nj;
                    c.a.ApplyImpulse(c.p, c.n * dj);
                    if (c.b != null) c.b.ApplyImpulse(c.p, -c.n * dj);
                }
                foreach (SolverContact c in cs)
                {
                    if (!c.friction) continue;
                    Vector3 vr = VelAt(c.a, c.p) - VelAt(c.b, c.p);
                    Vector3 vt = vr - c.n * Vector3.Dot(vr, c.n);
                    float vtm = vt.magnitude;
                    if (vtm < 1e-7f) continue;
                    Vector3 t = vt / vtm;
                    float kt = InvAt(c.a, c.p, t) + InvAt(c.b, c.p, t);
                    if (kt <= 0f) continue;
                    Vector3 njt = c.jt - t * (vtm / kt);
                    float max = Friction * c.jn, m = njt.magnitude;
                    if (m > max) njt *= max / m;
                    Vector3 djt = njt - c.jt;
                    c.jt = njt;
                    c.a.ApplyImpulse(c.p, djt);
                    if (c.b != null) c.b.ApplyImpulse(c.p, -djt);
                }
            }
            foreach (SolverContact c in cs)
                if (!(c.key.Item1 is null)) next[c.key] = c;
            prevImpulses = next;
            // resting bodies settle instead of creeping (the engine's sleeping)
            foreach (SolverContact c in cs)
            {
                if (Resting(c.a) && (c.b == null || (c.b.invMass > 0f ? Resting(c.b) : c.b.velocity.sqrMagnitude + c.b.angularVelocity.sqrMagnitude == 0f)))
                {
                    c.a.velocity = c.a.angularVelocity = Vector3.zero;
                    if (c.b != null && c.b.invMass > 0f) c.b.velocity = c.b.angularVelocity = Vector3.zero;
                }
            }
            for (int it = 0; it < 6; it++)
                foreach (SolverContact c in cs)
                {
                    float wa = c.a.invMass, wb = c.b != null ? c.b.invMass : 0f;
                    if (wa + wb <= 0f) continue;
                    float d = c.depth - Vector3.Dot(c.a.corr - (c.b != null ? c.b.corr : Vector3.zero), c.n);
                    if (d <= Slop) continue;
                    float m = (d - Slop) * 0.8f / (wa + wb);
                    c.a.corr += c.n * (m * wa);
                    if (c.b != null) c.b.corr -= c.n * (m * wb);
                }
        }

        static bool Resting(Rigidbody r)
        {
            return !r.pushed && r.velocity.sqrMagnitude < RestSpeed * RestSpeed && r.angularVelocity.sqrMagnitude < RestSpeed * RestSpeed;
        }

        static HashSet<(Collider, Collider)> Triggers(List<Col> world, HashSet<(Rigidbody, Rigidbody)> noCollide)
        {
            HashSet<(Collider, Collider)> res = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < world.Count; i++)
            {
                Col t = world[i];
                if (!t.trigger || t.wheel) continue;
                for (int k = 0; k < world.Count; k++)
                {
                    Col o = world[k];
                    if (k == i || o.wheel || (o.trigger && k < i)) continue;
                    if (t.rb == null && o.rb == null) continue;
                    if (t.rb != null && t.rb == o.rb) continue;
                    if (!t.s.AabbOverlap(o.s, 0f) || !Pairable(t, o, noCollide) || !Geo.Overlap(t.s, o.s)) continue;
                    res.Add((t.c, o.c));
                }
            }
            return res;
        }

        static void Targets(Collider c, List<GameObject> res)
        {
            res.Clear();
            res.Add(c.gameObject);
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) res.Add(rb.gameObject);
        }

        static Collision Make(Collider self, Collider other, PairContacts pc, bool flip)
        {
            Collision col = new Collision { collider = other, rigidbody = other.attachedRigidbody };
            List<ContactPoint> pts = pc != null ? pc.points : new List<ContactPoint>();
            col.contacts = new ContactPoint[pts.Count];
            for (int i = 0; i < pts.Count; i++)
            {
                ContactPoint p = pts[i];
                col.contacts[i] = flip ? new ContactPoint { point = p.point, normal = -p.normal, thisCollider = p.otherCollider, otherCollider = p.thisCollider } : p;
            }
            if (pc != null) col.relativeVelocity = flip ? -pc.relVel : pc.relVel;
            return col;
        }

        static void Dispatch(Dictionary<(Collider, Collider), PairContacts> collisions, HashSet<(Collider, Collider)> triggers)
        {
            List<(GameObject, string, object)> msgs = new List<(GameObject, string, object)>();
            List<GameObject> to = new List<GameObject>();

            foreach (KeyValuePair<(Collider, Collider), PairContacts> kv in collisions)
            {
                PairContacts pc = kv.Value;
                string m = prevCollisions.ContainsKey(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter";
                Targets(pc.x, to);
                foreach (GameObject g in to) msgs.Add((g, m, Make(pc.x, pc.y, pc, false)));
                Targets(pc.y, to);
                foreach (GameObject g in to) msgs.Add((g, m, Make(pc.y, pc.x, pc, true)));
            }
            foreach (KeyValuePair<(Collider, Collider), PairContacts> kv in prevCollisions)
            {
                PairContacts pc = kv.Value;
                if (collisions.ContainsKey(kv.Key) || pc.x == null || pc.y == null) continue;
                Targets(pc.x, to);
                foreach (GameObject g in to) msgs.Add((g, "OnCollisionExit", Make(pc.x, pc.y, null, false)));
                Targets(pc.y, to);
                foreach (GameObject g in to) msgs.Add((g, "OnCollisionExit", Make(pc.y, pc.x, null, true)));
            }
            foreach ((Collider, Collider) p in triggers)
            {
                string m = prevTriggers.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
                Targets(p.Item1, to);
                foreach (GameObject g in to) msgs.Add((g, m, p.Item2));
                Targets(p.Item2, to);
                foreach (GameObject g in to) msgs.Add((g, m, p.Item1));
            }
            foreach ((Collider, Collider) p in prevTriggers)
            {
                if (triggers.Contains(p) || p.Item1 == null || p.Item2 == null) continue;
                Targets(p.Item1, to);
                foreach (GameObject g in to) msgs.Add((g, "OnTriggerExit", p.Item2));
                Targets(p.Item2, to);
                foreach (GameObject g in to) msgs.Add((g, "OnTriggerExit", p.Item1));
            }
            prevCollisions = collisions;
            prevTriggers = triggers;

            foreach ((GameObject g, string m, object arg) in msgs)
                if (g != null && g.activeInHierarchy) g.SendMessage(m, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
