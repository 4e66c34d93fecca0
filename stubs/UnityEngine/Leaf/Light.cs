// Stand-in for the Unity engine (UnityEngine): Light (no lighting is computed).
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1f;
    }
}
