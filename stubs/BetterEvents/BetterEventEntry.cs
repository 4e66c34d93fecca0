// Stand-in for Better Events (an Odin Inspector add-on): BetterEventEntry, one delegate of a BetterEvent.
using System;

[Serializable]
public class BetterEventEntry
{
    public Delegate Delegate;

    public BetterEventEntry(Delegate del)
    {
        Delegate = del;
    }

    public void Invoke()
    {
        Delegate.DynamicInvoke();
    }
}
