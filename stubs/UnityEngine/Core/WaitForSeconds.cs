// Stand-in for UnityEngine.WaitForSeconds (a coroutine waits that many seconds of scaled time).
namespace UnityEngine
{
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
