// Stand-in for UnityEngine.HideFlags (editor visibility and saving flags; kept only).
namespace UnityEngine
{
    [System.Flags]
    public enum HideFlags { DontSave = 52, HideAndDontSave = 61 }
}
