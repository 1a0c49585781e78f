// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners (AddListener) and persistent ones
// (what a scene wires in the inspector; the host adds them with AddPersistentListener). A copy made by
// Instantiate keeps the persistent listeners, pointed at the copied objects, and none of the runtime ones.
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
        private List<(Object target, Action<Object, object[]> call)> persistent = new List<(Object, Action<Object, object[]>)>();
        protected List<Delegate> runtime = new List<Delegate>();

        /// <summary>Removes the listeners added at run time; the persistent ones stay, as in Unity.</summary>
        public void RemoveAllListeners() => runtime.Clear();

        protected void AddPersistent(Object target, Action<Object, object[]> call) => persistent.Add((target, call));

        protected void InvokeAll(object[] args, Action<Delegate> callRuntime)
        {
            foreach (var p in persistent.ToList())
                if (p.target) p.call(p.target, args);
            foreach (Delegate d in runtime.ToList()) callRuntime(d);
        }

        internal UnityEventBase CopyFor(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.persistent = persistent.Select(p => (remap(p.target), p.call)).ToList();
            copy.runtime = new List<Delegate>();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void AddPersistentListener<T>(T target, Action<T> call) where T : Object => AddPersistent(target, (t, a) => call((T)t));
        public void Invoke() => InvokeAll(new object[0], d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void AddPersistentListener<T>(T target, Action<T, T0> call) where T : Object => AddPersistent(target, (t, a) => call((T)t, (T0)a[0]));
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => runtime.Add(call);
        public void AddPersistentListener<T>(T target, Action<T, T0, T1> call) where T : Object => AddPersistent(target, (t, a) => call((T)t, (T0)a[0], (T1)a[1]));
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }
}
