// Stand-in for UnityEngine.Rigidbody (engine rigid-body dynamics, stepped by Physics.Simulate).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Rigidbody : Component
    {
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic, detectCollisions = true;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 velocity, angularVelocity;

        Vector3 com, inertia = Vector3.one;
        Quaternion inertiaRot = Quaternion.identity;
        bool comSet, inertiaSet;
        Vector3 autoCom, autoInertia = Vector3.one;
        int autoStep = -1;

        // per-step accumulators: linear acceleration, linear velocity change, angular acceleration, angular velocity change
        Vector3 accA, accV, accW, accDW;
        bool hasMovePos, hasMoveRot;
        internal bool pushed; // forces other than gravity acted in the last step
        Vector3 movePos;
        Quaternion moveRot;

        // solver state for the current step
        internal float invMass;
        internal Vector3 comWorld, invI, corr;
        internal Quaternion qI;

        /// <summary>
        /// This stub caps the angular speed at a fixed 7 rad/s, while Unity lets you set the cap
        /// through Rigidbody.maxAngularVelocity.
        /// </summary>
        const float MaxAngularVelocity = 7f;

        /// <summary>
        /// Reads and writes go straight to the transform in this stub. In Unity, Rigidbody.position
        /// is the physics body's pose, and setting it moves the transform only after the next
        /// simulation step.
        /// </summary>
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public Vector3 centerOfMass
        {
            get { if (comSet) return com; UpdateAuto(); return autoCom; }
            set { com = value; comSet = true; }
        }

        public Vector3 inertiaTensor
        {
            get { if (inertiaSet) return inertia; UpdateAuto(); return autoInertia; }
            set { inertia = value; inertiaSet = true; }
        }

        public Quaternion inertiaTensorRotation
        {
            // This stub only returns the stored rotation, which is identity until it is set. Unity
            // derives it from the attached colliders, as it does the tensor itself, until a value
            // is assigned.
            get { return inertiaRot; }
            set { inertiaRot = value; }
        }

        public void MovePosition(Vector3 position) { movePos = position; hasMovePos = true; }
        public void MoveRotation(Quaternion rot) { moveRot = rot; hasMoveRot = true; }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - transform.TransformPoint(centerOfMass));
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: accA += force / mass; break;
                case ForceMode.Acceleration: accA += force; break;
                case ForceMode.Impulse: accV += force / mass; break;
                default: accV += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: accW += InvInertiaNow(torque); break;
                case ForceMode.Acceleration: accW += torque; break;
                case ForceMode.Impulse: accDW += InvInertiaNow(torque); break;
                default: accDW += torque; break;
            }
        }

        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddTorque(transform.rotation * new Vector3(x, y, z), mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.TransformPoint(centerOfMass), force), mode);
        }

        Vector3 InvInertiaNow(Vector3 t)
        {
            Vector3 i = inertiaTensor;
            Quaternion q = transform.rotation * inertiaRot;
            Vector3 l = Quaternion.Inverse(q) * t;
            return q * new Vector3(i.x > 0f ? l.x / i.x : 0f, i.y > 0f ? l.y / i.y : 0f, i.z > 0f ? l.z / i.z : 0f);
        }

        // Centre of mass and inertia of a solid box spanning the attached colliders (local space), as the engine derives them.
        void UpdateAuto()
        {
            if (autoStep == Physics.stepCount && autoStep >= 0) return;
            autoStep = Physics.stepCount;
            Transform t = transform;
            List<Vector3> pts = new List<Vector3>();
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                Shape s;
                if (!c.enabled || c.isTrigger || c is WheelCollider || c.attachedRigidbody != this || !c.GetShape(out s)) continue;
                Geo.Corners(s, pts);
            }
            if (pts.Count == 0) { autoCom = Vector3.zero; autoInertia = Vector3.one * mass; return; }
            Vector3 mn = Vector3.one * float.MaxValue, mx = Vector3.one * float.MinValue;
            foreach (Vector3 p in pts)
            {
                Vector3 l = t.InverseTransformPoint(p);
                mn = Vector3.Min(mn, l); mx = Vector3.Max(mx, l);
            }
            Vector3 d = mx - mn;
            autoCom = (mn + mx) * 0.5f;
            float k = mass / 12f;
            autoInertia = new Vector3(k * (d.y * d.y + d.z * d.z), k * (d.x * d.x + d.z * d.z), k * (d.x * d.x + d.y * d.y));
            autoInertia = Vector3.Max(autoInertia, Vector3.one * (mass * 1e-3f));
        }

        internal bool Dynamic { get { return !isKinematic; } }

        // Step start: apply kinematic targets, cache mass properties.
        internal void BeginStep(float dt)
        {
            Transform t = transform;
            if (isKinematic)
            {
                if (hasMovePos) { velocity = (movePos - t.position) / dt; t.position = movePos; }
                else velocity = Vector3.zero;
                if (hasMoveRot)
                {
                    Quaternion dq = moveRot * Quaternion.Inverse(t.rotation);
                    if (dq.w < 0f) dq = new Quaternion(-dq.x, -dq.y, -dq.z, -dq.w);
                    float ang = 2f * (float)Math.Acos(Math.Min(1f, dq.w));
                    Vector3 ax = new Vector3(dq.x, dq.y, dq.z);
                    angularVelocity = ax.sqrMagnitude > 1e-12f ? ax.normalized * (ang / dt) : Vector3.zero;
                    t.rotation = moveRot;
                }
                else angularVelocity = Vector3.zero;
            }
            else
            {
                if (hasMovePos) t.position = movePos;
                if (hasMoveRot) t.rotation = moveRot;
            }
            hasMovePos = hasMoveRot = false;
            Prepare();
        }

        internal void Prepare()
        {
            Transform t = transform;
            comWorld = t.TransformPoint(centerOfMass);
            invMass = isKinematic ? 0f : 1f / Math.Max(mass, 1e-7f);
            Vector3 i = inertiaTensor;
            invI = isKinematic ? Vector3.zero : new Vector3(i.x > 0f ? 1f / i.x : 0f, i.y > 0f ? 1f / i.y : 0f, i.z > 0f ? 1f / i.z : 0f);
            qI = t.rotation * inertiaRot;
            corr = Vector3.zero;
        }

        internal Vector3 InvInertia(Vector3 t)
        {
            Vector3 l = Quaternion.Inverse(qI) * t;
            return qI * new Vector3(l.x * invI.x, l.y * invI.y, l.z * invI.z);
        }

        internal Vector3 VelocityAt(Vector3 p) { return velocity + Vector3.Cross(angularVelocity, p - comWorld); }

        // Inverse effective mass at point p along unit direction n.
        internal float InvMassAt(Vector3 p, Vector3 n)
        {
            if (invMass == 0f) return 0f;
            Vector3 r = p - comWorld;
            return invMass + Vector3.Dot(n, Vector3.Cross(InvInertia(Vector3.Cross(r, n)), r));
        }

        internal void ApplyImpulse(Vector3 p, Vector3 j)
        {
            if (invMass == 0f) return;
            velocity += j * invMass;
            angularVelocity += InvInertia(Vector3.Cross(p - comWorld, j));
            Freeze();
        }

        void Freeze()
        {
            int c = (int)constraints;
            if (c == 0) return;
            if ((c & 2) != 0) velocity.x = 0f;
            if ((c & 4) != 0) velocity.y = 0f;
            if ((c & 8) != 0) velocity.z = 0f;
            if ((c & 16) != 0) angularVelocity.x = 0f;
            if ((c & 32) != 0) angularVelocity.y = 0f;
            if ((c & 64) != 0) angularVelocity.z = 0f;
        }

        internal void IntegrateVelocity(float dt)
        {
            if (isKinematic) { ClearForces(); return; }
            if (useGravity) velocity += Physics.gravity * dt;
            velocity += accA * dt + accV;
            angularVelocity += accW * dt + accDW;
            ClearForces();
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            float w = angularVelocity.magnitude;
            if (w > MaxAngularVelocity) angularVelocity *= MaxAngularVelocity / w;
            Freeze();
        }

        void ClearForces()
        {
            pushed = accA.sqrMagnitude + accV.sqrMagnitude + accW.sqrMagnitude + accDW.sqrMagnitude > 0f;
            accA = accV = accW = accDW = Vector3.zero;
        }

        internal void IntegratePosition(float dt)
        {
            if (isKinematic) return;
            Transform t = transform;
            Vector3 offset = comWorld - t.position;
            float w = angularVelocity.magnitude;
            Quaternion dq = w > 1e-9f ? Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) : Quaternion.identity;
            comWorld += velocity * dt;
            Quaternion rot = (dq * t.rotation).normalized;
            t.rotation = rot;
            t.position = comWorld - dq * offset;
            qI = rot * inertiaRot;
        }

        internal void ApplyCorrection()
        {
            if (corr.sqrMagnitude == 0f) return;
            transform.position += corr;
            comWorld += corr;
            corr = Vector3.zero;
        }
    }
}
