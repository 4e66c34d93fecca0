// Stand-in for the Unity engine (UnityEngine): Time (every frame is 1/60 s of game time, scaled by timeScale).
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => EngineLoop.DeltaTime;

        public static float time => (float)EngineLoop.time;

        public static float timeScale
        {
            get { return EngineLoop.timeScale; }
            set { EngineLoop.timeScale = value; }
        }
    }
}
