/*
 * Plays random music through several radio stations, each an AudioSource added to one object, plus
 * a looping tuning-noise source. StartRadioMusic must run first: Update does nothing until then,
 * and the other public methods index the stations list it creates. SwitchStation mutes every
 * station and plays tuning noise; after tuningTimerMax seconds, Update calls StartNextStation to
 * unmute the current station. Update also replaces the current station's track once it stops and
 * ramps volume along fadeCurve after ToggleRadioFade.
 */
using System.Collections.Generic;
using static Types;
using UnityEngine;
using UnityEngine.Audio;

public class RadioMusicManager : MonoBehaviour
{
    /// <summary>
    /// A float.MaxValue timer keeps the tuning and fade branches in Update idle until the timer is
    /// reset to 0.
    /// </summary>
    float tuningTimer = float.MaxValue;
    float tuningTimerMax = 1;

    float checkIsPlayingTimerMax = 1.5f;

    class RadioStation
    {
        public AudioSource source;
    }

    public GameObject radioMesh;

    AudioSource radioTuningSource;

    int nStations = 3;
    public AudioMixerGroup musicMixerGroup;
    public AudioClip radioTuningClip;

    public GameObject radioAudioSource;

    [Range(0, 1)] public float musicVolume;
    float defaultMusicVolume;
    [Range(0, 1)] public float tuningVolume;

    float checkIsPlayingTimer = 0;

    bool musicStarted = false;

    /// <summary>
    /// At start, SetUpStations begins a track on station 0. SwitchStation then moves to station 1
    /// and mutes everything, and StartNextStation starts station 1 at once, while station 0 keeps
    /// playing silently.
    /// </summary>
    int currentStationIndex;
    List<RadioStation> stations;

    List<AudioClip> musicTracksAll;
    List<AudioClip> musicTracksToChooseFrom;

    float fadeTimer = float.MaxValue;
    float fadeTimerMax;
    bool fadeDown = false;

    public AnimationCurve fadeCurve;

    public void StartRadioMusic()
    {
        defaultMusicVolume = musicVolume;
        LoadAllMusic();
        SetUpStations();
        SwitchStation();
        StartNextStation();
        musicStarted = true;
    }

    void SetUpStations()
    {
        // The fade length is the time of the curve's last key, so fadeCurve needs at least one
        // key.
        fadeTimerMax = fadeCurve.keys[fadeCurve.keys.Length - 1].time;

        stations = new List<RadioStation>();
        for (int i = 0; i < nStations; i++)
        {
            RadioStation station = new RadioStation();

            AudioSource stationSource = radioAudioSource.AddComponent<AudioSource>();
            stationSource.outputAudioMixerGroup = musicMixerGroup;
            station.source = stationSource;
            station.source.spatialBlend = 1;
            // With equal min and max distances of 5000, a fully 3D source is heard at full volume
            // anywhere within 5000 units.
            station.source.minDistance = 5000;
            station.source.maxDistance = 5000;

            stations.Add(station);
        }

        GetTrackToPlayForStation(stations[currentStationIndex]);

        radioTuningSource = radioAudioSource.AddComponent<AudioSource>();
        radioTuningSource.outputAudioMixerGroup = musicMixerGroup;
        radioTuningSource.spatialBlend = 1;
        radioTuningSource.minDistance = 5000;
        radioTuningSource.volume = 1;
        radioTuningSource.maxDistance = 5000;
        radioTuningSource.loop = true;
        radioTuningSource.clip = radioTuningClip;
        radioTuningSource.Play();
    }

    /// <summary>
    /// Each call restarts the fade from 0, even if a fade is already running.
    /// </summary>
    public void ToggleRadioFade(bool fadeIn)
    {
        fadeTimer = 0;
        fadeDown = !fadeIn;
    }
    public void ToggleRadioDip(bool toggle)
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (!musicStarted)
            return;

        // Handle radio noise
        if (tuningTimer < tuningTimerMax)
        {
            tuningTimer += Time.deltaTime;
            if (tuningTimer > tuningTimerMax)
            {
                StartNextStation();
            }
        }

        checkIsPlayingTimer += Time.deltaTime;
        if (checkIsPlayingTimer > checkIsPlayingTimerMax)
        {
            checkIsPlayingTimer = 0;
            // Only the current station is checked every 1.5 seconds; other stations may stop
            // unnoticed.
            if(!stations[currentStationIndex].source.isPlaying)
                GetTrackToPlayForStation(stations[currentStationIndex]);
        }

        if(fadeTimer < fadeTimerMax)
        {
            fadeTimer += Time.deltaTime;
            if (fadeDown)
            {
                float volumeMultiplier = fadeCurve.Evaluate(fadeTimer); // 0 is quiet, 1 is loud
                // Fading down gives musicVolume times (1 - curve); with musicVolume 0.5 and a
                // curve value of 0.25, the volume is 0.375.
                stations[currentStationIndex].source.volume = musicVolume - (musicVolume * volumeMultiplier);
            } else
            {
                float volumeMultiplier = fadeCurve.Evaluate(fadeTimer); // 0 is quiet, 1 is loud
                stations[currentStationIndex].source.volume = musicVolume * volumeMultiplier;
            }

            // Once the timer passes the end, the volume is snapped to exactly 0 or musicVolume.
            if(fadeTimer >= fadeTimerMax)
            {
                if (fadeDown)
                {
                    stations[currentStationIndex].source.volume = 0;
                } else
                {
                    stations[currentStationIndex].source.volume = musicVolume;
                }
            }
        }
    }

    /// <summary>
    /// Only the station volumes are zeroed; the sources keep playing, and the tuning source is
    /// untouched.
    /// </summary>
    public void TurnOffMusic()
    {
        for (int i = 0; i < nStations; i++)
        {
            stations[i].source.volume = 0;
        }
    }

    public void DipMusicForRain(bool dip)
    {
        float dipMultiplier = 0.4f;
        // With a default of 0.5, a dip sets 0.2. musicVolume itself is overwritten, so later fades
        // and station starts use the dipped level.
        musicVolume = dip ? defaultMusicVolume * dipMultiplier : defaultMusicVolume;
        stations[currentStationIndex].source.volume = musicVolume;
    }

    void StartNextStation()
    {
        radioTuningSource.volume = 0;
        stations[currentStationIndex].source.volume = musicVolume;
        // A random start between 5 and 15 seconds is applied only when a new track has to be
        // picked; a station that is already playing resumes where it is.
        if(!stations[currentStationIndex].source.isPlaying)
        {
            GetTrackToPlayForStation(stations[currentStationIndex]);
            stations[currentStationIndex].source.time = RandomUtility.Range(5f, 15f);
        }
    }

    public void SwitchStation()
    {
        currentStationIndex++;
        // Wraps around, so with three stations the index cycles 0, 1, 2, 0.
        if (currentStationIndex == nStations)
        {
            currentStationIndex = 0;
        }
        for (int i = 0; i < nStations; i++)
        {
            stations[i].source.volume = 0;
        }
        radioTuningSource.volume = tuningVolume;
        tuningTimer = 0;
    }

    void LoadAllMusic()
    {
        musicTracksAll = new List<AudioClip>();
        musicTracksAll.AddRange(AGUtils.LoadAddressablesAssetsSync<AudioClip>("Music/MusicWeMade"));

        musicTracksToChooseFrom = new List<AudioClip>();
        musicTracksToChooseFrom.AddRange(musicTracksAll);
    }

    void GetTrackToPlayForStation(RadioStation station)
    {
        // Reseed choosing from list if it has gone empty
        if (musicTracksToChooseFrom.Count == 0)
            musicTracksToChooseFrom.AddRange(musicTracksAll);

        station.source.clip = RandomUtility.PopRandomElementFromList(musicTracksToChooseFrom);
        station.source.time = 0;
        station.source.Play();
    }
}
