// Stand-in for the Unity engine (UnityEngine): AudioSource (no sound is made; settings and play state are kept).
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>
        /// Kept as set here; Unity clamps volume to the range 0 to 1.
        /// </summary>
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float panStereo;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float time;
        public AudioMixerGroup outputAudioMixerGroup;
        [NonSerialized]
        internal bool playing;
        [NonSerialized]
        internal bool paused;

        public bool isPlaying => playing && !paused;

        public void Play()
        {
            playing = true;
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            time = 0f;
        }

        public void Pause()
        {
            paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }
    }
}
