// Stand-in for the Unity editor (UnityEditor.Events): UnityEventTools, with which the scene builders add the listeners a scene holds.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            PersistentCall persistent = call.Target is UnityEngine.Object target
                ? new PersistentCall { target = target, method = call.Method }
                : new PersistentCall { call = call };
            unityEvent.persistentCalls.Add(persistent);
        }
    }
}
