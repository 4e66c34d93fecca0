// Stand-in for the Unity engine (UnityEngine): AudioClip (no sound data).
namespace UnityEngine
{
    /// <summary>
    /// Unity's length, samples and channels members are absent.
    /// </summary>
    public class AudioClip : Object
    {
    }
}
