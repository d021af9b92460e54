// Stand-ins for the UnityEngine physics value types (RaycastHit, WheelHit, WheelFrictionCurve, JointSpring, SoftJointLimit, SoftJointLimitSpring, ContactPoint, Collision).
namespace UnityEngine
{
    public partial struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;

        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody rb = collider.attachedRigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }

    public partial struct WheelHit
    {
        public Vector3 point, normal;
        public Collider collider;
        public float force;
    }

    public partial struct WheelFrictionCurve
    {
        /// <summary>
        /// Only stiffness is kept; Unity's curve also has extremum and asymptote slip and value
        /// fields.
        /// </summary>
        public float stiffness;
    }

    public partial struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    public partial struct SoftJointLimit
    {
        public float limit, bounciness, contactDistance;
    }

    public partial struct SoftJointLimitSpring
    {
        public float spring, damper;
    }

    public partial struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
    }

    public partial class Collision
    {
        public ContactPoint[] contacts;
        public Collider collider;
        public Rigidbody rigidbody;
        public Vector3 relativeVelocity;

        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
    }
}
