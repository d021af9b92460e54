// Stand-in for UnityEngine.Ray (engine ray: origin and unit direction).
namespace UnityEngine
{
    public partial struct Ray
    {
        Vector3 dir;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }

        public Vector3 origin;
        public Vector3 direction { get { return dir; } set { dir = value.normalized; } }

        public override string ToString() { return "Origin: " + origin + ", Dir: " + dir; }
    }
}
