// Stand-in for the Unity engine (UnityEngine): RuntimePlatform.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
        Switch = 32
    }
}
