// Stand-in for UnityEngine.RangeAttribute (editor slider limits; kept only).
namespace UnityEngine
{
    public sealed partial class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
