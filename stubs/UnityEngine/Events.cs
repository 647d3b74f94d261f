// Stand-in for UnityEngine.Events: the engine can't be had here. Persistent listeners are the ones
// wired in a prefab (a target object, a method name and an optional argument), called by reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        private List<(Object target, string method, object[] args)> _persistent = new();

        public int GetPersistentEventCount() => _persistent.Count;

        public Object GetPersistentTarget(int index) => _persistent[index].target;

        /// <summary>Host-only: a listener wired in the editor.</summary>
        public void AddPersistentListener(Object target, string method, params object[] args) =>
            _persistent.Add((target, method, args));

        protected void InvokePersistent()
        {
            foreach (var (target, method, args) in _persistent.ToArray())
            {
                if (target == null) continue;
                var info = target.GetType().GetMethods()
                    .First(m => m.Name == method && m.GetParameters().Length == args.Length);
                PlayerLoop.Call(() => info.Invoke(target, args));
            }
        }

        /// <summary>A copy for Instantiate: persistent listeners re-targeted, runtime ones dropped.</summary>
        internal UnityEventBase Copy(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy._persistent = _persistent.Select(p => ((Object)remap(p.target), p.method, p.args.Select(remap).ToArray())).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction listener in _listeners.ToArray()) PlayerLoop.Call(() => listener());
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        private readonly List<UnityAction<T0, T1>> _listeners = new();

        public void AddListener(UnityAction<T0, T1> call) => _listeners.Add(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent();
            foreach (UnityAction<T0, T1> listener in _listeners.ToArray()) PlayerLoop.Call(() => listener(arg0, arg1));
        }
    }
}
