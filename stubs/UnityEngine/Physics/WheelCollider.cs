// Stand-in for UnityEngine.WheelCollider (engine wheel: a ray down with a spring-damper suspension and a simple tyre model).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class WheelCollider : Collider
    {
        public float radius = 0.5f, suspensionDistance = 0.3f, forceAppPointDistance, wheelDampingRate = 0.25f;
        public float motorTorque, brakeTorque, steerAngle;
        public JointSpring suspensionSpring = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { stiffness = 1f };

        /// <summary>
        /// This stub fixes the wheel's mass at 20. Unity exposes it as the settable
        /// WheelCollider.mass, which defaults to 20.
        /// </summary>
        const float WheelMass = 20f, LateralGrip = 0.5f;

        float spin, spinAngle, sprung, compression;
        bool grounded;
        WheelHit hit;
        Rigidbody hitBody;

        public float rpm { get { return spin * 60f / (2f * Mathf.PI); } }

        public float sprungMass
        {
            get
            {
                if (sprung == 0f) { Rigidbody rb = attachedRigidbody; if (rb != null) ComputeSprungMasses(rb, Wheels(rb)); }
                return sprung;
            }
        }

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = this.hit;
            return grounded;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            Transform t = transform;
            pos = t.position - t.up * (suspensionDistance - (grounded ? Mathf.Clamp(compression, 0f, suspensionDistance) : 0f));
            quat = t.rotation * Quaternion.Euler(0f, steerAngle, 0f) * Quaternion.Euler(spinAngle, 0f, 0f);
        }

        // A wheel is a ray, not a solid: no contacts or query hits of its own; its bounds are the wheel's sphere.
        internal override bool GetShape(out Shape s)
        {
            Vector3 p; Quaternion q;
            GetWorldPose(out p, out q);
            s = Shape.Capsule(p, p, radius);
            return true;
        }

        internal static List<WheelCollider> Wheels(Rigidbody rb)
        {
            List<WheelCollider> res = new List<WheelCollider>();
            foreach (WheelCollider w in rb.GetComponentsInChildren<WheelCollider>())
                if (w.enabled && w.gameObject.activeInHierarchy && w.attachedRigidbody == rb) res.Add(w);
            return res;
        }

        // Share of the body's mass carried by each wheel: the least-squares split that balances the centre of mass.
        internal static void ComputeSprungMasses(Rigidbody rb, List<WheelCollider> wheels)
        {
            int n = wheels.Count;
            if (n == 0) return;
            Transform t = rb.transform;
            Vector3 com = rb.centerOfMass;
            double sx = 0, sz = 0, sxx = 0, szz = 0, sxz = 0;
            double[] xs = new double[n], zs = new double[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 l = t.InverseTransformPoint(wheels[i].transform.position) - com;
                xs[i] = l.x; zs[i] = l.z;
                sx += l.x; sz += l.z; sxx += l.x * l.x; szz += l.z * l.z; sxz += l.x * l.z;
            }
            double m = rb.mass;
            double det = n * (sxx * szz - sxz * sxz) - sx * (sx * szz - sxz * sz) + sz * (sx * sxz - sxx * sz);
            for (int i = 0; i < n; i++)
            {
                double v = m / n;
                if (Math.Abs(det) > 1e-6 * Math.Max(1.0, n * sxx * szz))
                {
                    // solve [n sx sz; sx sxx sxz; sz sxz szz] * l = [m 0 0]
                    double l0 = m * (sxx * szz - sxz * sxz) / det;
                    double l1 = -m * (sx * szz - sxz * sz) / det;
                    double l2 = m * (sx * sxz - sxx * sz) / det;
                    v = l0 + l1 * xs[i] + l2 * zs[i];
                }
                wheels[i].sprung = (float)Math.Max(v, m * 0.01 / n);
            }
        }

        // Suspension and tyre forces onto the body (before integration).
        internal void Step(Rigidbody rb, float dt, List<PhysicsWorld.Col> world)
        {
            Transform t = transform;
            Vector3 up = t.up, center = t.position;
            float sd = suspensionDistance;
            grounded = Cast(rb, world, center, up);
            if (!grounded)
            {
                float iw = 0.5f * WheelMass * radius * radius;
                spin += motorTorque / iw * dt;
                float dec = (brakeTorque + wheelDampingRate) / iw * dt;
                spin = Math.Abs(spin) <= dec ? 0f : spin - Math.Sign(spin) * dec;
                spinAngle = (spinAngle + spin * Mathf.Rad2Deg * dt) % 360f;
                hit = default(WheelHit);
                return;
            }
            float x = Mathf.Clamp(compression, 0f, sd);
            float ms = sprungMass;
            Vector3 vrel = rb.VelocityAt(hit.point) - (hitBody != null ? hitBody.VelocityAt(hit.point) : Vector3.zero);
            float xdot = -Vector3.Dot(vrel, up);
            JointSpring sp = suspensionSpring;
            float fs = ms * Physics.gravity.magnitude + sp.spring * (x - sp.targetPosition * sd) + sp.damper * xdot;
            if (fs < 0f) fs = 0f;
            hit.force = fs;

            Vector3 n = hit.normal;
            Vector3 fwd = Quaternion.AngleAxis(steerAngle, up) * t.forward;
            fwd = (fwd - n * Vector3.Dot(fwd, n)).normalized;
            Vector3 side = Vector3.Cross(n, fwd);
            float vLong = Vector3.Dot(vrel, fwd), vLat = Vector3.Dot(vrel, side);

            float fx = motorTorque / radius;
            float stop = ms * Math.Abs(vLong) / dt;
            fx -= Math.Sign(vLong) * Math.Min(brakeTorque / radius, stop);
            // Only the curves' stiffness is read here, so the grip is capped at stiffness times
            // the suspension force. Unity instead takes the tyre force from each curve's extremum
            // and asymptote slip points.
            float capF = forwardFriction.stiffness * fs;
            fx = Mathf.Clamp(fx, -capF, capF);
            float capS = sidewaysFriction.stiffness * fs;
            float fy = Mathf.Clamp(-vLat * ms / dt * LateralGrip, -capS, capS);

            // On the ground this stub sets the spin to pure rolling at the contact speed, so rpm
            // never shows wheelspin or lock-up. In Unity, motor and brake torque turn the wheel
            // against the tyre's slip.
            spin = vLong / radius;
            spinAngle = (spinAngle + spin * Mathf.Rad2Deg * dt) % 360f;

            Vector3 app = center + up * (forceAppPointDistance - radius);
            if (rb.invMass > 0f) rb.AddForceAtPosition(up * fs + fwd * fx + side * fy, app, ForceMode.Force);
            if (hitBody != null && hitBody.invMass > 0f) hitBody.AddForceAtPosition(-(up * fs + fwd * fx + side * fy), hit.point, ForceMode.Force);
        }

        // Ray from the wheel centre down the suspension; sets hit and compression.
        internal bool Cast(Rigidbody rb, List<PhysicsWorld.Col> world, Vector3 center, Vector3 up)
        {
            float len = suspensionDistance + radius;
            int mask = LayerMask.CollisionMask(gameObject.layer);
            PhysicsWorld.Col best = null;
            float bestT = float.MaxValue;
            Vector3 bp = Vector3.zero, bn = Vector3.zero;
            foreach (PhysicsWorld.Col c in world)
            {
                if (c.trigger || c.wheel || (c.rb == rb && rb != null) || (mask & (1 << c.layer)) == 0) continue;
                if (!c.s.AabbOverlap(Shape.Capsule(center, center - up * len, 0f), 0f)) continue;
                Vector3 p, nn;
                float d = Geo.Cast(c.s, center, -up, 0f, len, out p, out nn);
                if (d >= 0f && d < bestT) { bestT = d; best = c; bp = p; bn = nn; }
            }
            if (best == null) { compression = 0f; hitBody = null; return false; }
            compression = suspensionDistance - (bestT - radius);
            hit.point = bp; hit.normal = bn; hit.collider = best.c;
            hitBody = best.rb != null && best.rb.gameObject.activeInHierarchy ? best.rb : null;
            return true;
        }

        internal bool Grounded { get { return grounded; } }
        internal Rigidbody HitBody { get { return hitBody; } }
        internal float Compression { get { return compression; } }
    }
}
