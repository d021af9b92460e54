// Stand-in for UnityEngine.PrimitiveType (shapes of GameObject.CreatePrimitive).
namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Cube = 3 }
}
