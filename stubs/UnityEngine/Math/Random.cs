// Stand-in for UnityEngine.Random (engine random numbers).
namespace UnityEngine
{
    public static partial class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>
        /// The same seed repeats the same numbers, but not Unity's sequence.
        /// </summary>
        public static void InitState(int seed) { rng = new System.Random(seed); }

        public static float value { get { return (float)(rng.Next(0, 0x1000001) / (double)0x1000000); } }

        public static float Range(float min, float max) { return min + value * (max - min); }
        public static int Range(int min, int max) { return min < max ? rng.Next(min, max) : min > max ? max + 1 + rng.Next(min - max) : min; }
    }
}
