// Stand-in for UnityEngine.Space (rotation relative to world or self).
namespace UnityEngine
{
    public enum Space { World, Self }
}
