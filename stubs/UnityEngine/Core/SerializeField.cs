// Stand-in for UnityEngine.SerializeField (a private field the engine serializes: copied by Instantiate).
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed partial class SerializeField : System.Attribute
    {
    }
}
