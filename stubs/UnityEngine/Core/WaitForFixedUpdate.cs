// Stand-in for UnityEngine.WaitForFixedUpdate (a coroutine resumes after the next fixed step's FixedUpdate).
namespace UnityEngine
{
    public sealed partial class WaitForFixedUpdate : YieldInstruction
    {
    }
}
