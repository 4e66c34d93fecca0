// Stand-in for the Unity engine (UnityEngine): ParticleSystem (no particles are drawn; play state and count are kept).
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [NonSerialized]
        internal bool playing;
        [NonSerialized]
        internal int emitted;

        public bool isPlaying => playing;

        public int particleCount => emitted;

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Emit(int count)
        {
            emitted += count;
        }
    }
}
