// Stand-in for the Unity engine: Time (deterministic: one fixed step per frame).
namespace UnityEngine
{
    /// <summary>
    /// deltaTime is fixedDeltaTime times timeScale, not measured as in Unity.
    /// </summary>
    public static class Time
    {
        internal static double now, real;

        public static float time => (float)now;
        public static float deltaTime => fixedDeltaTime * timeScale;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)real;

        internal static void Reset()
        {
            now = real = 0;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
