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

        // A listener with the event's argument: a method of a scene object
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.persistentCalls.Add(new PersistentCall { target = (UnityEngine.Object)call.Target, method = call.Method });
        }
    }
}
