// Stand-in for UnityEngine.Time, written for this project; not Unity's code.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }
    }
}
