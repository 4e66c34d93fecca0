/*
 * Runs delayed callbacks from a static list that every caller adds to, driven by this component's
 * Update. Each frame, timers that finished in the previous frame are invoked and dropped. Then
 * every running timer advances by frame time and is queued once it passes its maximum, so a
 * callback fires one frame after its time is exceeded. A timer without runOnPause neither advances
 * nor fires while the PauseManager reports paused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TimerUtility : MonoBehaviour
{
    public class Timer
    {
        float maxTime;
        float timer;
        UnityEvent eventToFire;
        public bool runOnPause;

        public Timer(float _maxTime, UnityAction _event, bool runOnPause = false)
        {
            maxTime = _maxTime;
            EventToFire = new UnityEvent();
            EventToFire.AddListener(_event);
            timer = 0;
            this.runOnPause = runOnPause;
        }

        public bool CheckIfFinished()
        {
            timer += Time.deltaTime;
            if (timer > maxTime)
            {
                return true;
            }
            return false;
        }

        public void InvokeEvent()
        {
            EventToFire.Invoke();
        }



        public UnityEvent EventToFire { get => eventToFire; set => eventToFire = value; }
    }

    static List<Timer> timers = new List<Timer>();

    static List<Timer> timersToRemove = new List<Timer>();

    PauseManager pauseManager;

    bool checkForPause = true;
    private void Awake()
    {
        // If fetching the PauseManager throws, timers run without regard to pause.
        try
        {
            pauseManager = ManagerUtility.GetManager<PauseManager>();
            checkForPause = true;
        }
        catch (System.Exception)
        {
            checkForPause = false;
            return;
        }
    }

    private void Update()
    {
        bool pause = false;
        if (checkForPause)
        {
            pause = pauseManager.paused;
        }

        foreach (var timerToRemove in timersToRemove)
        {
            // A finished timer skipped during a pause stays in timers; after the pause it passes
            // its check again and fires one frame later.
            if (!pause || timerToRemove.runOnPause)
            {
                try
                {
                    timerToRemove.InvokeEvent();
                }
                catch (System.Exception e)
                {
                    // A callback that throws is logged, and its timer is still removed.
                    Debug.LogError($"Failed to invoke TimerUtility event: {e}");
                }
                timers.Remove(timerToRemove);
            }
        }

        timersToRemove = new List<Timer>();

        foreach (var timer in timers)
        {
            if (!pause || timer.runOnPause)
            {
                if (timer.CheckIfFinished())
                {
                    timersToRemove.Add(timer);
                }
            }
        }
    }

    public static void ClearTimers()
    {
        // Replaces the list of running timers, so none of them advance again.
        timers = new List<Timer>();
    }

    public static void AddTimer(float _maxTime, UnityAction _event, bool runOnPause = false)
    {
        timers.Add(new Timer(_maxTime, _event, runOnPause));
    }

    /// <summary>
    /// Adds a Timer built by the caller, for example one with runOnPause set.
    /// </summary>
    public static void AddTimer(Timer timer)
    {
        timers.Add(timer);
    }
}
