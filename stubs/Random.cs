// Stand-in for Unity's UnityEngine.Random: only the members this game calls.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static float value => (float)random.NextDouble();
    }
}
