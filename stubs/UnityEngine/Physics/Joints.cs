// Stand-ins for UnityEngine.Joint, ConfigurableJoint, CharacterJoint (engine joints, solved as point / max-distance links).
using System;

namespace UnityEngine
{
    public partial class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor, axis = Vector3.right;
        public bool autoConfigureConnectedAnchor = true, enableCollision, enablePreprocessing = true;

        bool anchorDone;
        float lambda;

        // Max distance between the anchors; < 0 when the linear motion is free. Soft spring/damper beyond it if given.
        internal virtual float MaxDistance(out float spring, out float damper) { spring = damper = 0f; return 0f; }

        Vector3 WorldConnected()
        {
            return connectedBody != null ? connectedBody.transform.TransformPoint(connectedAnchor) : connectedAnchor;
        }

        internal void Solve(float dt, bool first)
        {
            Rigidbody a = GetComponent<Rigidbody>(), b = connectedBody;
            if (a == null || (a.invMass == 0f && (b == null || b.invMass == 0f))) return;
            Vector3 pa = a.transform.TransformPoint(anchor);
            if (autoConfigureConnectedAnchor && !anchorDone)
            {
                connectedAnchor = b != null ? b.transform.InverseTransformPoint(pa) : pa;
                anchorDone = true;
            }
            float spring, damper;
            float maxDist = MaxDistance(out spring, out damper);
            if (maxDist < 0f) return;
            Vector3 pb = WorldConnected();
            Vector3 d = pa - pb;
            float dist = d.magnitude;
            const float beta = 0.2f;
            if (first) lambda = 0f;
            if (maxDist <= 1e-4f && spring <= 0f)
            {
                for (int i = 0; i < 3; i++)
                {
                    Vector3 e = i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;
                    Push(a, b, pa, pb, e, Vector3.Dot(d, e), beta, dt);
                }
                return;
            }
            if (dist <= maxDist || dist < 1e-6f) return;
            Vector3 n = d / dist;
            float c = dist - maxDist;
            float k = a.InvMassAt(pa, n) + (b != null ? b.InvMassAt(pb, n) : 0f);
            if (k <= 0f) return;
            float vn = Vector3.Dot(a.VelocityAt(pa) - (b != null ? b.VelocityAt(pb) : Vector3.zero), n);
            if (spring > 0f)
            {
                if (!first) return;
                float j = (spring * c + damper * vn) * dt;
                float rigid = (vn + c / dt) / k;
                j = Math.Max(0f, Math.Min(j, rigid));
                a.ApplyImpulse(pa, -n * j);
                if (b != null) b.ApplyImpulse(pb, n * j);
                return;
            }
            float dl = -(vn + beta * c / dt) / k;
            float nl = Math.Min(lambda + dl, 0f);
            dl = nl - lambda; lambda = nl;
            a.ApplyImpulse(pa, n * dl);
            if (b != null) b.ApplyImpulse(pb, -n * dl);
        }

        static void Push(Rigidbody a, Rigidbody b, Vector3 pa, Vector3 pb, Vector3 e, float c, float beta, float dt)
        {
            float k = a.InvMassAt(pa, e) + (b != null ? b.InvMassAt(pb, e) : 0f);
            if (k <= 0f) return;
            float vn = Vector3.Dot(a.VelocityAt(pa) - (b != null ? b.VelocityAt(pb) : Vector3.zero), e);
            float j = -(vn + beta * c / dt) / k;
            a.ApplyImpulse(pa, e * j);
            if (b != null) b.ApplyImpulse(pb, -e * j);
        }
    }

    public partial class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis = Vector3.up;
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free, yMotion = ConfigurableJointMotion.Free, zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free, angularYMotion = ConfigurableJointMotion.Free, angularZMotion = ConfigurableJointMotion.Free;
        public SoftJointLimit linearLimit, lowAngularXLimit, highAngularXLimit, angularZLimit;
        public SoftJointLimitSpring linearLimitSpring, angularXLimitSpring, angularYZLimitSpring;

        /// <summary>
        /// Only the linear motions are read here. The angular motions, angular limits and
        /// secondaryAxis are stored but never enforced, whereas Unity constrains rotation as set.
        /// The three axes also collapse into one distance: one Limited axis limits motion along
        /// every axis, and one Locked axis with the rest Free pins the anchors together. Unity
        /// applies each axis's motion on its own.
        /// </summary>
        internal override float MaxDistance(out float spring, out float damper)
        {
            spring = damper = 0f;
            bool limited = xMotion == ConfigurableJointMotion.Limited || yMotion == ConfigurableJointMotion.Limited || zMotion == ConfigurableJointMotion.Limited;
            if (limited)
            {
                spring = linearLimitSpring.spring; damper = linearLimitSpring.damper;
                return Math.Max(0f, linearLimit.limit);
            }
            bool locked = xMotion == ConfigurableJointMotion.Locked || yMotion == ConfigurableJointMotion.Locked || zMotion == ConfigurableJointMotion.Locked;
            return locked ? 0f : -1f;
        }
    }

    // A ball joint: the anchors stay together; twist and swing limits are kept but not enforced.
    public partial class CharacterJoint : Joint
    {
        public Vector3 swingAxis = Vector3.up;
        public SoftJointLimit lowTwistLimit, highTwistLimit, swing1Limit, swing2Limit;
    }
}
