/*
 * Plays named sounds configured in the inspector, either through one reusable AudioSource per
 * sound name kept on a shared object or through an AudioSource the caller supplies, and drives the
 * master, SFX and music mixer levels. Awake indexes the sounds array by clip name, and every later
 * play, stop, pause and fade call looks sounds up by that name. Each play copies the sound's clip,
 * volume, pitch, loop and mixer settings onto the source, optionally randomising pitch and volume.
 * LateUpdate keeps SFX muted for the first second and advances fades, which shrink a global
 * source's volume to nothing and then stop it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour {
    /// <summary>
    /// Set by MakeSingleton on the surviving instance; a duplicate being destroyed never assigns
    /// it.
    /// </summary>
    public static AudioManager instance;
    public Sound[] sounds;
    private RoomBoundsManager roomBoundsManager;
    public GameObject globalSoundsSource;
    /// <summary>
    /// Global sources keyed by sound name, created lazily by PlaySoundGlobally and reused on every
    /// later play of that name; pause, unpause, stop and fade all read from here.
    /// </summary>
    private Dictionary<string, AudioSource> globalSources = new();
    /// <summary>
    /// Sound name mapped to the fade factor still left, starting at 1 and dropping by the elapsed
    /// seconds each frame.
    /// </summary>
    private Dictionary<string, float> fadingOutSounds = new();
    /// <summary>
    /// Level restored by MuteGameSfx(false), on the same integer scale as SetSFXVolume.
    /// </summary>
    private int unmutedSfxVolume;
    //slider default values in the audio mixers
    private float defaultMasterVolume = -6f;
    private float defaulttSFXVolume = -2.5f;

    //Map the clip name to the clip index so we don't store so many copies of a sound
    private Dictionary<string, int> soundDictionary = new ();
    /// <summary>
    /// Applied as both the minimum and maximum distance on every source configured here.
    /// </summary>
    public static float soundDistance = 1000f;
    [System.Serializable]
    public struct Sound {
        public string clipName;
        public AudioClip clip;
        public AudioMixerGroup audioMixerGroup;
        [Range(0f, 1f)] public float volume;
        /// <summary>
        /// Fractional spread around volume: 0.2 with a volume of 0.5 gives a played volume between
        /// 0.4 and 0.6.
        /// </summary>
        [Range(0f, 1f)] public float randomizeVolume;

        [Range(0f, 3f)] public float pitch;
        public bool randomisePitch;
        /// <summary>
        /// Semitone spread used when randomisePitch is set; it is truncated to an integer before
        /// use, so 2.7 acts as 2.
        /// </summary>
        [Range(0f, 12f)] public float randomPitchRange;
        public bool loop;
        public bool playOnAwake;
        /// <summary>
        /// When set, a play request does not restart the source while it is still playing.
        /// </summary>
        public bool oneShot;
        [Range(0f, 1f)] public float spatial;
        public float minDistance3Dsound;
        public float maxDistance3DSound;
    }

    public AudioMixerGroup masterMixerGroup;
    public AudioMixerGroup gameSfxMixerGroup;
    public AudioMixerGroup sfxMixerGroup;

    /// <summary>
    /// Counts every loaded AudioManager and destroys this object if there is more than one. Destroy
    /// is deferred to the end of the frame, so the rest of Awake still runs on a duplicate.
    /// </summary>
    private void MakeSingleton () {
        if (FindObjectsOfType (GetType ()).Length > 1) {
            Destroy (gameObject);
        } else {
            instance = this;
        }
    }

    /// <summary>
    /// Keeps the room manager only in the gameplay scene; elsewhere it stays null, so
    /// PanSoundInRoom can only work in that scene. Clip names must be unique, because
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    private void Awake () {
        // So main menu doesn't sound weird
        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba) {
            // Only in gameplay does this script reference the room manager
            roomBoundsManager = ManagerUtility.GetManager<RoomBoundsManager> ();
        }

        // Manage like a singleton
        MakeSingleton ();
        // Assign mixer groups to everything
        for (int i = 0; i < sounds.Length; i++) {
            // If it was not assigned
            if (sounds[i].pitch == 0) {
                // A pitch of 0 is read as not set in the inspector and becomes normal speed.
                sounds[i].pitch = 1;
            }

            if (sounds[i].audioMixerGroup == null) {
                // Only logged; the sound is still indexed and playable.
                UnityEngine.Debug.LogError ("Sound " + sounds[i].clipName + " not assigned to mixer group");
            }

            // Gives pitch shifters to sfx
            if (sfxMixerGroup != null && gameSfxMixerGroup != null) {
                if (sounds[i].audioMixerGroup == sfxMixerGroup) {
                    // Sounds routed to the plain SFX group are rerouted to the game SFX group; if
                    // either group is unassigned, no rerouting happens.
                    sounds[i].audioMixerGroup = gameSfxMixerGroup;
                }
            }

            // Add the sound to the compendium
            soundDictionary.Add (sounds[i].clipName, i);
        }
    }

    /// <summary>
    /// Seconds of forced SFX silence after load.
    /// </summary>
    float timeToUnmuteSfx = 1f;
    float muteSfxTimer = 0;    
    /// <summary>
    /// For the first second, SFX are forced to 0 every frame; on the frame the timer crosses
    /// timeToUnmuteSfx the level becomes sfxVolumeToSet. After that, only the setters change the
    /// SFX level.
    /// </summary>
    private void LateUpdate() {
        if (muteSfxTimer < timeToUnmuteSfx) {
            muteSfxTimer += Time.deltaTime;
            SetSFXVolume(0);
            if (muteSfxTimer >= timeToUnmuteSfx) {
                SetSFXVolume(sfxVolumeToSet);
            }
        }
        // Tick sounds that fade out
        CheckForFadingSounds();
    }

    /// <summary>
    /// Advances every active fade by one frame and stops the sounds whose factor has gone below
    /// zero.
    /// </summary>
    private void CheckForFadingSounds () {
        List<string> finishedFadingSoundNames = new List<string>();
        for (int i = 0; i < fadingOutSounds.Count; i++) {

            KeyValuePair<string, float> fadingOutSound = fadingOutSounds.ElementAt(i);

            // Each faded name must already have a global source, since the globalSources indexer
            // throws otherwise.
            AudioSource fadingOutAudioSource = globalSources[fadingOutSound.Key];
            // Find the sound by name, yucky
            soundDictionary.TryGetValue(fadingOutSound.Key, out int sound);

            // Volume is the configured volume scaled by the remaining factor: with volume 0.8 and
            // 0.25 left, the source plays at 0.2. A fade therefore lasts about one second.
            fadingOutAudioSource.volume = sounds[sound].volume * fadingOutSounds[fadingOutSound.Key];
            fadingOutSounds[fadingOutSound.Key] -=  Time.deltaTime;

            if (fadingOutSounds[fadingOutSound.Key] < 0) {
                finishedFadingSoundNames.Add(fadingOutSound.Key);
            } 
            
        }

        // Removal waits until after the loop, because removing during the index-based pass would
        // shift later entries under ElementAt.
        foreach (string soundName in finishedFadingSoundNames) {
            StopGlobalSound(soundName);
            fadingOutSounds.Remove(soundName);
        }
            

    }

    //MASTER
    public void SetMasterVolume (int amount) {
        // -80 db to 20 db
        float rangeMultipler = 4f; // by twice 20db
        // So when it's at 0, effectively mute the master volume
        if (amount == 0) {
            // float.MinValue pushes the exposed parameter as low as it can go, so 0 acts as mute.
            masterMixerGroup.audioMixer.SetFloat ("MasterVolume", float.MinValue);
        } else {
            // Each step adds 4 dB to the -6 dB default: amount 5 gives -6 + 20 = 14 dB.
            masterMixerGroup.audioMixer.SetFloat ("MasterVolume", defaultMasterVolume + amount * rangeMultipler);
        }
    }

    public void MuteGameSfx(bool mute) {
        // Unmuting restores the level last stored by SetUnmutedSfxVolume, not sfxVolumeToSet.
        SetSFXVolume(mute ? 0 : unmutedSfxVolume);
    }

    public void SetUnmutedSfxVolume(int amount) {
        unmutedSfxVolume = amount;
        SetSFXVolume(unmutedSfxVolume);
    }

    //SFX 
    [System.NonSerialized] public int sfxVolumeToSet;
    public void SetSFXVolume (int amount) {
        // -80 db to 20 db
        float rangeMultipler = 2f; // by twice 10 db
        // So when it's at 0, effectively mute the SFX volume
        if (amount == 0) {
            masterMixerGroup.audioMixer.SetFloat ("SFXVolume", float.MinValue);
        } else {
            // 2 dB per step from -2.5 dB: amount 3 gives 3.5 dB.
            masterMixerGroup.audioMixer.SetFloat ("SFXVolume", defaulttSFXVolume + amount * rangeMultipler);
        }
    }

    //MUSIC

    public void SetMusicVolume (int amount) {
        // -80 db to -10 db
        if (amount == 0) {
            masterMixerGroup.audioMixer.SetFloat ("MusicVolume", float.MinValue);
            // Setting music to 0 also completes the SecretPlaylist achievement, each time it
            // happens.
            AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.SecretPlaylist);
        } else {
            // 4 dB per step from -20 dB: amount 5 gives 0 dB.
            masterMixerGroup.audioMixer.SetFloat ("MusicVolume", -20 + amount * 4f); // by four db each increment
        }

    }
    
    public List<string> cardAppearSounds; 
    //SFX
    public void PlayCardAppearSound(float pitchOffset = 0) {
        string soundName = RandomUtility.SelectRandomElementFromList(cardAppearSounds);
        if (pitchOffset == 0) {
            PlayGlobalSound(soundName);
        } else {
            // A nonzero pitchOffset becomes the source's absolute pitch rather than being added to
            // the configured one, and it skips pitch randomisation.
            PlayGlobalSound(soundName, pitchOffset);
        }
    }
    public AudioSource PlayGlobalSound (string inName) {
        return PlaySoundGlobally (inName, 0);
    }

    public void PauseGlobalSound (string inName) {
        // Logs an error when the name has never been played globally, since no source exists to
        // pause.
        if (!globalSources.TryGetValue (inName, out AudioSource source)) {
            UnityEngine.Debug.LogError ("Sound " + inName + " not in dictionary");
            return;
        }

        source.Pause ();
    }

    public void UnpauseGlobalSound (string inName) {
        if (!globalSources.TryGetValue (inName, out AudioSource source)) {
            UnityEngine.Debug.LogError ("Sound " + inName + " not in dictionary");
            return;
        }

        source.UnPause ();
    }
    
    public AudioSource PlayGlobalSound (string inName, float pitch) {
        return PlaySoundGlobally(inName, pitch);
    }

    /// <summary>
    /// Does nothing, without logging, for unknown names or names never played globally.
    /// </summary>
    public void StopGlobalSound(string inName) {
        if (!soundDictionary.TryGetValue(inName, out int sound)) {
            return;
        }
        if(!globalSources.TryGetValue(inName, out AudioSource source)) {
            return;
        }

        source.Stop();
    }

    /// <summary>
    /// Returns the per-name global source after configuring and starting it, or null with an error
    /// log for an unknown name.
    /// </summary>
    private AudioSource PlaySoundGlobally (string inName, float inPitch) {
        AudioSource source;
        //Check if the sound exists
        if (soundDictionary.TryGetValue (inName, out int sound)) {
            //Check if we've already got the sound in use before by this function
            if (!globalSources.TryGetValue (inName, out source)) {

                // The first play of a name adds a new AudioSource to globalSoundsSource; later
                // plays reuse it, so a sound cannot overlap itself.
                source = globalSoundsSource.AddComponent<AudioSource> ();
                globalSources.Add (inName, source);
            }
            // Get orignial pitch
            float newPitch = sounds[sound].pitch;
            // If we're using an overriden pitch
            if (inPitch != 0) {
                UpdateAudioSource (source, sound, inPitch);
            } else
            if (sounds[sound].randomisePitch) { //If the random pitch bool is set
                // 1.05946 is about the twelfth root of two, one equal-tempered semitone, so the
                // pitch shifts by a random whole number of semitones drawn between
                // -randomPitchRange and randomPitchRange + 1: with pitch 1 and a draw of 2, about
                // 1.1225.
                newPitch = sounds[sound].pitch *
                    Mathf.Pow (
                        1.05946f,
                        (RandomUtility.Range (-(int) sounds[sound].randomPitchRange,
                            (int) sounds[sound].randomPitchRange + 1))
                    );
                UpdateAudioSource (source, sound, newPitch);
            } else { //Otherwise no random pitch, update the source
                UpdateAudioSource (source, sound);
            }

            if (sounds[sound].randomizeVolume != 0) {
                float randomVolume =
                    (1 - RandomUtility.Range (-sounds[sound].randomizeVolume, sounds[sound].randomizeVolume)) *
                    sounds[sound].volume;
                // Reapplies the settings with the randomised volume while keeping the pitch
                // already chosen: the override if one was given, otherwise the possibly randomised
                // pitch.
                UpdateAudioSource(source, sound, inPitch != 0 ? inPitch : newPitch, randomVolume);
            }

            if (sounds[sound].oneShot) {
                // The settings have already been copied even when a one-shot that is still playing
                // is not restarted.
                if (!source.isPlaying && source.clip != null) source.Play ();
            } else {
                // Calling Play on a playing source restarts it from the beginning.
                if (source.clip != null) source.Play ();
            }
        } else {
            UnityEngine.Debug.LogError ("Sound was not found: " + inName);
            return null;
        }
        return source;
    }

    /// <summary>
    /// Same pitch and volume randomisation as PlaySoundGlobally, but on the caller's source, with
    /// no pitch override and no return value.
    /// </summary>
    public void PlaySound(string inName, AudioSource inSource) {
        if (soundDictionary.TryGetValue (inName, out int sound)) {
            float newPitch = sounds[sound].pitch;
            if (sounds[sound].randomisePitch) { //If the random pitch bool is set
                newPitch = sounds[sound].pitch *
                    Mathf.Pow (
                        1.05946f,
                        (RandomUtility.Range (-(int) sounds[sound].randomPitchRange,
                            (int) sounds[sound].randomPitchRange + 1))
                    );
                UpdateAudioSource (inSource, sound, newPitch);
            } else { //Otherwise no random pitch, update the source
                UpdateAudioSource (inSource, sound);
            }

            if (sounds[sound].randomizeVolume != 0) {
                float randomVolume =
                    (1 - RandomUtility.Range (-sounds[sound].randomizeVolume, sounds[sound].randomizeVolume)) *
                    sounds[sound].volume;
                UpdateAudioSource (inSource, sound, newPitch, randomVolume);
            }

            if (sounds[sound].oneShot) {
                if (!inSource.isPlaying && inSource.clip != null) inSource.Play ();
            } else {
                if (inSource.clip != null) inSource.Play ();
            }
        } else {
            UnityEngine.Debug.LogError ("Sound was not found: " + inName);
        }
    }

    public void FadeOutGlobalSound(string soundName) {
        if (!fadingOutSounds.ContainsKey(soundName)) {
            fadingOutSounds.Add(soundName, 1f);
        }
    }

    /// <summary>
    /// Maps the source's horizontal position in the room to stereo pan; it needs roomBoundsManager,
    /// which is fetched only in the gameplay scene.
    /// </summary>
    private void PanSoundInRoom(AudioSource inSource) {
        Vector3 sourcePos = inSource.transform.position;
        float horizontalProportion = roomBoundsManager.GetHorizontalProportion(sourcePos); // 0-1 but we want -1 to 1
        float panningRange = 2f; // adjust to make it more or less severe
        // 0..1 becomes -1..1 and is then doubled: a proportion of 0.75 gives (1.5 - 1) * 2 = 1,
        // full right, and 0.25 gives -1.
        horizontalProportion = ((horizontalProportion * 2) - 1f) * panningRange;
        inSource.panStereo = horizontalProportion;
    }    

    /// <summary>
    /// Plays at a fixed pitch and the configured volume, with no randomisation.
    /// </summary>
    public void PlaySound (string inName, AudioSource inSource, float inPitch) {
        if (soundDictionary.TryGetValue (inName, out int sound)) {
            UpdateAudioSource (inSource, sound, inPitch);
            if (sounds[sound].oneShot) {
                if (!inSource.isPlaying && inSource.clip != null) inSource.Play ();
            } else {
                if (inSource.clip != null) inSource.Play ();
            }
        } else {
            UnityEngine.Debug.LogError ("Sound was not found: " + inName);
        }
    }

    /// <summary>
    /// Uses both values exactly as given, bypassing the sound's own volume and any randomisation.
    /// </summary>
    public void PlaySound (string inName, AudioSource inSource, float inPitch, float inVolume) {
        if (soundDictionary.TryGetValue (inName, out int sound)) {
            UpdateAudioSource (inSource, sound, inPitch, inVolume);
            if (sounds[sound].oneShot) {
                if (!inSource.isPlaying && inSource.clip != null) inSource.Play ();
            } else {
                if (inSource.clip != null) inSource.Play ();
            }
        } else {
            UnityEngine.Debug.LogError ("Sound was not found: " + inName);
        }
    }

    /// <summary>
    /// Used when no pitch is chosen. It forces spatialBlend to 0, fully 2D, while the other two
    /// overloads apply the sound's spatial value.
    /// </summary>
    private void UpdateAudioSource (AudioSource source, int soundIndex) {
        source.clip = sounds[soundIndex].clip;
        source.volume = sounds[soundIndex].volume;
        source.pitch = sounds[soundIndex].pitch;
        source.playOnAwake = sounds[soundIndex].playOnAwake;
        source.loop = sounds[soundIndex].loop;
        source.outputAudioMixerGroup = sounds[soundIndex].audioMixerGroup;
        source.spatialBlend = 0;
        source.minDistance = AudioManager.soundDistance;
        source.maxDistance = AudioManager.soundDistance;
    }

    private void UpdateAudioSource (AudioSource source, int soundIndex, float inPitch) {
        source.clip = sounds[soundIndex].clip;
        source.volume = sounds[soundIndex].volume;
        source.pitch = inPitch;
        source.playOnAwake = sounds[soundIndex].playOnAwake;
        source.loop = sounds[soundIndex].loop;
        source.outputAudioMixerGroup = sounds[soundIndex].audioMixerGroup;
        source.spatialBlend = sounds[soundIndex].spatial;
        source.minDistance = AudioManager.soundDistance;
        source.maxDistance = AudioManager.soundDistance;
    }
    /// <summary>
    /// Differs from the pitch-only overload only in source.volume.
    /// </summary>
    private void UpdateAudioSource (AudioSource source, int soundIndex, float inPitch, float inVolume) {
        source.clip = sounds[soundIndex].clip;
        source.volume = inVolume;
        source.pitch = inPitch;
        source.playOnAwake = sounds[soundIndex].playOnAwake;
        source.loop = sounds[soundIndex].loop;
        source.outputAudioMixerGroup = sounds[soundIndex].audioMixerGroup;
        source.spatialBlend = sounds[soundIndex].spatial;
        source.minDistance = AudioManager.soundDistance;
        source.maxDistance = AudioManager.soundDistance;
    }
}
