// Stand-ins for the UnityEngine physics enums (ForceMode, RigidbodyConstraints, RigidbodyInterpolation, CollisionDetectionMode, QueryTriggerInteraction, ConfigurableJointMotion).
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    // Flags: bits 1..3 freeze world position x/y/z, bits 4..6 freeze rotation about world x/y/z.
    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1 }

    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1 }

    public enum QueryTriggerInteraction { Ignore = 1, Collide = 2 }

    public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }
}
