// Stand-in for Better Events (an Odin Inspector add-on): BetterEvent, a serializable list of delegate entries invoked in order.
using System;
using System.Collections.Generic;

[Serializable]
public class BetterEvent
{
    public List<BetterEventEntry> Events = new List<BetterEventEntry>();

    public void Invoke()
    {
        for (int i = 0; i < Events.Count; i++)
        {
            Events[i].Invoke();
        }
    }

    public bool EventsAvailable()
    {
        return Events.Count > 0;
    }
}
