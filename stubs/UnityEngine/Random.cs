// Stands in for the Unity engine: Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random _r = new System.Random();
        public static float value => (float)_r.NextDouble();
        /// <summary>
        /// Never returns maxInclusive itself, which Unity's float Range can.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)_r.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : _r.Next(minInclusive, maxExclusive);
    }
}
