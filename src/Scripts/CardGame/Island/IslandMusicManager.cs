/*
 * Keeps one AudioSource playing random tracks from musicTracks, each once per round before the
 * list refills. Update polls once a second and starts the next track when the source has stopped.
 * ToggleMusicVolume mutes with zero volume and restores the volume read in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CardGameIsland
{
    public class IslandMusicManager : MonoBehaviour
    {
        public List<AudioClip> musicTracks;

        public AudioSource sourceToUse;
        private List<AudioClip> tracksToUse = new List<AudioClip>();
        private float timer;
        private float timeToCheckTracks = 1f;
        private float defaultVolume;

        private void Awake()
        {
            defaultVolume = sourceToUse.volume;
        }

        private void Start()
        {
            PlayNextSong();
        }

        private void Update()
        {
            timer += Time.deltaTime;

            if (timer > timeToCheckTracks)
            {
                timer = 0f;
                if (!sourceToUse.isPlaying)
                {
                    PlayNextSong();
                }

            }
        }

        /// <summary>
        /// Refills only when empty, so a track can repeat across a round boundary.
        /// </summary>
        public void PlayNextSong()
        {
            if (tracksToUse.Count == 0)
            {
                tracksToUse.AddRange(musicTracks);
            }

            var toPlay = RandomUtility.PopRandomElementFromList(tracksToUse);
            sourceToUse.clip = toPlay;
            sourceToUse.Play();
        }

        public void ToggleMusicVolume(bool toggle)
        {
            sourceToUse.volume = toggle ? defaultVolume : 0f;
        }
    }
}
