// Stand-in for UnityEngine.PropertyAttribute (base of the editor field attributes).
namespace UnityEngine
{
    public abstract partial class PropertyAttribute : System.Attribute
    {
    }
}
