// Stand-in for the Unity engine (UnityEngine.Events): UnityAction, UnityEventBase, UnityEvent, UnityEvent<T0>.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A listener set in the scene (the inspector): a method on a target object, or a call that has no engine object as target.
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public MethodInfo method;
        public UnityAction call;

        public void Invoke(params object[] arguments)
        {
            if (call != null)
            {
                call();
            }
            else if (target != null)
            {
                method.Invoke(target, arguments.Length == 0 ? null : arguments);
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        // Removes the listeners added from code; the scene's own listeners stay, as in Unity.
        public abstract void RemoveAllListeners();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized]
        internal List<UnityAction> runtimeCalls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            runtimeCalls ??= new List<UnityAction>();
            runtimeCalls.Add(call);
        }

        public override void RemoveAllListeners()
        {
            runtimeCalls?.Clear();
        }

        // Scene listeners first, then code listeners; listeners added during the call wait for the next one.
        public void Invoke()
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                call.Invoke();
            }
            if (runtimeCalls == null)
            {
                return;
            }
            foreach (UnityAction call in runtimeCalls.ToArray())
            {
                call();
            }
        }
    }

    // An event with one argument, handed to each listener
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized]
        internal List<UnityAction<T0>> runtimeCalls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            runtimeCalls ??= new List<UnityAction<T0>>();
            runtimeCalls.Add(call);
        }

        public override void RemoveAllListeners()
        {
            runtimeCalls?.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                call.Invoke(arg0);
            }
            foreach (UnityAction<T0> call in (runtimeCalls ?? new List<UnityAction<T0>>()).ToArray())
            {
                call(arg0);
            }
        }
    }
}
