// Stand-in for UnityEngine.YieldInstruction (base of what a coroutine can wait on).
namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }
}
