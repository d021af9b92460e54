// Stand-in for UnityEngine.ExecuteInEditMode (editor-only marker).
namespace UnityEngine
{
    public sealed partial class ExecuteInEditMode : System.Attribute
    {
    }
}
