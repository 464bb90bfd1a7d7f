// Stand-in for Unity's engine (UnityEngine.Events): events with runtime listeners and the calls a layout wires in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        // Calls set up in the editor (a layout): a target component and its method's name.
        internal readonly List<(Component target, string method, string arg)> persistent = new List<(Component, string, string)>();
        protected readonly List<Delegate> theListeners = new List<Delegate>();

        public void RemoveAllListeners() { theListeners.Clear(); }

        // arg: the call's fixed string argument, or null to pass on the event's own.
        public void AddPersistentCall(Component target, string method, string arg = null) { persistent.Add((target, method, arg)); }

        protected IEnumerable<T> Raise<T>(object arg)
        {
            foreach (var (target, method, fixedArg) in persistent.ToList())
                if (target != null) Engine.Call(target, method, fixedArg ?? arg);
            return theListeners.OfType<T>().ToList();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { theListeners.Add(call); }
        public void RemoveListener(UnityAction call) { theListeners.Remove(call); }
        public void Invoke() { foreach (var d in Raise<UnityAction>(null)) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { theListeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { theListeners.Remove(call); }
        public void Invoke(T0 arg0) { foreach (var d in Raise<UnityAction<T0>>(arg0)) d(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { theListeners.Add(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var d in Raise<UnityAction<T0, T1>>(arg0)) d(arg0, arg1); }
    }
}
