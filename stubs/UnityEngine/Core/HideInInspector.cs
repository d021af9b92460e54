// Stand-in for UnityEngine.HideInInspector (editor-only marker).
namespace UnityEngine
{
    public sealed partial class HideInInspector : System.Attribute
    {
    }
}
