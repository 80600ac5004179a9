// Plain stand-ins for UnityEngine.Events: UnityAction delegates and UnityEvent (runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.RemoveAll(l => l == call);

        /// <summary>Calls the listeners present when it starts, in the order added.</summary>
        public void Invoke()
        {
            foreach (UnityAction l in _listeners.ToArray())
                l();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.RemoveAll(l => l == call);

        /// <summary>Calls the listeners present when it starts, in the order added.</summary>
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> l in _listeners.ToArray())
                l(arg0);
        }
    }
}
