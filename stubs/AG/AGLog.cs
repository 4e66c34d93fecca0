// Stand-in for the AG library (the porting framework): AGLog, a logger whose lines carry the name of the type that owns it.
public class AGLog<T>
{
    public void Debug(string message)
    {
        UnityEngine.Debug.Log("[" + typeof(T).Name + "] " + message);
    }

    public void Warning(string message)
    {
        UnityEngine.Debug.LogWarning("[" + typeof(T).Name + "] " + message);
    }
}
