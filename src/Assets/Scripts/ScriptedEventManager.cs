/*
 * Schedules scripted events by game day. PopulateEventsForDay selects the day's events sorted by
 * time and resets the cursor. StartNextEvent moves the next one into the running set. Each
 * gameplay frame that is not paused advances every running event's own timer, fires steps whose
 * trigger time has passed, and drops events with no steps left.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class ScriptedEventManager : MonoBehaviour
{
    private GameTurnManager gameTurnManager;
    public List<ScriptedEvent> scriptedEvents;
    private int lastStartedEventIndex;
    private List<ScriptedEvent> currentEvents;
    private List<ScriptedEvent> eventsForToday;
    public List<ScriptedEvent> EventsForToday
    {
        get { return eventsForToday; }
        set { eventsForToday = value; }
    }

    private void Awake()
    {
        gameTurnManager = ManagerUtility.GetManager<GameTurnManager>();
        // Dev builds only: logs an error naming the event's description for any step entry that is
        // null or has a null Delegate.
        if (KkUtilities.EnvironmentUtility.environment == KkUtilities.EnvironmentUtility.Environment.Dev)
        {
            foreach (var scriptedEvent in scriptedEvents)
            {
                foreach (var step in scriptedEvent.eventSteps)
                {
                    foreach (var eventToTrigger in step.eventsToTrigger)
                    {
                        foreach (var eventEntry in eventToTrigger.Events)
                        {
                            if(eventEntry == null || eventEntry.Delegate == null) Debug.LogError("Missing event step in " + scriptedEvent.description);
                        }
                    }
                }
            }
        }
    }
	
    public List<ScriptedEvent> PopulateEventsForDay(int day)
    {
        EventsForToday = new List<ScriptedEvent>();
        currentEvents = new List<ScriptedEvent>();
        lastStartedEventIndex = 0;
        foreach (var i in scriptedEvents)
        {
            if(i.day == day)
                EventsForToday.Add(i);
        }

        // Sorting by the time field sets the order in which StartNextEvent takes events. Start
        // times are not checked here.
        EventsForToday = EventsForToday.OrderBy(e => e.time).ToList();
        return EventsForToday;
    }

    /// <summary>
    /// Call this no more times than the number of events returned for the day; the next call
    /// indexes past the end of the list.
    /// </summary>
    public void StartNextEvent(){
        var scriptedEvent = EventsForToday[lastStartedEventIndex];
        currentEvents.Add(scriptedEvent);
        lastStartedEventIndex++;
    }

    [System.Serializable]
    public class ScriptedEvent
    {
        public string description;
        public int day;
        public float time;
        public List<ScriptedEventStep> eventSteps;
        private float timer;

        public void IterateTimerAndGetStepsToTrigger() {
            timer += Time.deltaTime;
            // Walking backwards keeps RemoveAt from skipping entries. When several steps fall due
            // on the same frame, the higher index fires first.
            for(var i = eventSteps.Count - 1; i > -1; i--)
            {
                // The comparison is strict. A step at 2 seconds fires on the first frame where the
                // timer exceeds 2, for example at 2.016.
                if(timer > eventSteps[i].timeToTrigger)
                {
                    foreach(var eventToTrigger in eventSteps[i].eventsToTrigger)
                    {
                        eventToTrigger.Invoke();
                    }

                    // Removing a step edits the event's own serialized list, so that ScriptedEvent
                    // instance never fires the step again.
                    eventSteps.RemoveAt(i);
                }
            }
        }
    }

    [System.Serializable]
    public class ScriptedEventStep{
        public float timeToTrigger;
        public List<BetterEvent> eventsToTrigger;
    }
    
    private void Update()
    {
        if(gameTurnManager.GetPausedTime()
           || GameStateManager.gameState != GameStateManager.GameState.Gameplay) return;
        
        // Iterates backwards so that finished events can be removed in place. Events only run
        // during Gameplay and while turn time is not paused.
        for(var i = currentEvents.Count - 1; i > -1; i--)
        {
            currentEvents[i].IterateTimerAndGetStepsToTrigger();
            if(currentEvents[i].eventSteps.Count == 0) currentEvents.RemoveAt(i);
        }
    }
}
