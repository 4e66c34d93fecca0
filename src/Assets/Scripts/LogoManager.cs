/*
 * Runs the splash sequence. Update advances a timer through logoTimes in order, activating the
 * next logo parent when each entry's time runs out, and steps through mileRaSequence while the
 * current entry's logoType is LogoType.MileRa. Meanwhile the Start coroutine pre-loads two
 * addressable assets, starts the switch to the next scene, then waits until the last logo's time
 * has elapsed before calling LetSceneActivate. Awake sets currentLogoTime before Update first
 * reads it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class LogoManager : MonoBehaviour
{
    public List<ToEnableAtTime> mileRaSequence;
    public List<LogoTime> logoTimes;
    private LogoTime currentLogoTime;
    /// <summary>
    /// Index of the next mileRaSequence step to show; it stays at Count once all steps have run.
    /// </summary>
    private int indexInSequence;
    /// <summary>
    /// Seconds spent on the current logo; it is reset to 0 at each logo change, so sequence step
    /// times are relative to that logo's start.
    /// </summary>
    private float timer;
    private bool finishedDisplayingLogos;

    [System.Serializable]
    public enum LogoType
    {
        MileRa,
        Torralor
    }

    [System.Serializable]
    public class ToEnableAtTime
    {
        public float timeToEnable;
        public List<GameObject> objectsToEnable;
    }

    [System.Serializable]
    public class LogoTime
    {
        public LogoType logoType;
        public float timeOnLogo;
        public GameObject logoParent;
    }

    private void Awake()
    {
        SceneUtility.SetCurrentScene();
        currentLogoTime = logoTimes[0];
    }

    private IEnumerator Start()
    {
        Debug.Log("Pre-loading biggest groups while splash is running START");
        yield return Addressables.LoadAssetAsync<AudioClip>("Assets/Audio/SFX/AMBIENCE_Public_Hall_Chatter_01_loop_stereo.wav");
        yield return Addressables.LoadAssetAsync<Sprite>("Assets/Sprites/2caret.png");
        Debug.Log("Pre-loading biggest groups while splash is running END");

        // A SelectedLanguage option of 0 routes to FlagSelect; any other value goes straight to
        // MainMenu.
        if (ManagerUtility.GetManager<PlayerOptionsManager>().Options[PlayerOptionsManager.PlayerOption.SelectedLanguage] == 0)
        {
            SceneUtility.SwitchScene(SceneUtility.Scene.FlagSelect, false);
        }
        else
        {
            SceneUtility.SwitchScene(SceneUtility.Scene.MainMenu, false);
        }

        // The scene switch was requested with false and is only let through here, after
        // finishedDisplayingLogos is set.
        while (!finishedDisplayingLogos)
        {
            yield return null;
        }

        SceneUtility.LetSceneActivate();
    }

    private void Update()
    {
        timer += Time.deltaTime;

        if (currentLogoTime.logoType == LogoType.MileRa)
        {
            HandleMileRaLogoAnimation();
        }

        CheckIfNeedingToChangeLogoType();
    }

    private void CheckIfNeedingToChangeLogoType()
    {
        float timeOnLogo = currentLogoTime.timeOnLogo;

        // The comparison is strict: with timeOnLogo 3, the change happens on the first frame the
        // timer passes 3. With two entries, index 0 moves to logoTimes[1]; when that expires,
        // index 1 equals Count - 1, so finishedDisplayingLogos is set instead.
        if (timer > timeOnLogo)
        {
            timer = 0;

            int indexOfCurrentLogoTime = logoTimes.IndexOf(currentLogoTime);

            if (indexOfCurrentLogoTime == logoTimes.Count - 1)
            {
                finishedDisplayingLogos = true;
            }
            else
            {
                currentLogoTime = logoTimes[indexOfCurrentLogoTime + 1];

                foreach (LogoTime logo in logoTimes)
                {
                    // Only the new current logo's parent stays active; the first entry's parent is
                    // not set by this code.
                    logo.logoParent.SetActive(logo == currentLogoTime);
                }
            }
        }
    }

    private void HandleMileRaLogoAnimation()
    {
        // At most one step advances per frame, so if one frame passes two step times, the second
        // step follows on the next frame.
        if (indexInSequence == mileRaSequence.Count) { return; }

        if (timer >= mileRaSequence[indexInSequence].timeToEnable)
        {
            if (indexInSequence == 0)
            {
                // The logo sound plays once, when the first step is shown.
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("MileRaLogo");
            }

            // Clearing every step's objects first leaves only the current step's objects visible.
            foreach (ToEnableAtTime time in mileRaSequence)
            {
                foreach (GameObject sprite in time.objectsToEnable)
                {
                    sprite.SetActive(false);
                }
            }

            foreach (GameObject obj in mileRaSequence[indexInSequence].objectsToEnable)
            {
                obj.SetActive(true);
            }

            indexInSequence++;
        }
    }
}
