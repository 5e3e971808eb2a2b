// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent and its generic forms), written from what src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Runtime listeners only; Invoke walks over a copy so listeners may add or remove listeners.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> listeners;

        private List<Delegate> Listeners => listeners ??= new List<Delegate>();

        protected void Add(Delegate d)
        {
            if (d != null)
            {
                Listeners.Add(d);
            }
        }

        protected void Remove(Delegate d)
        {
            Listeners.RemoveAll(x => x.Equals(d));
        }

        protected Delegate[] Snapshot() => listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();

        /// <summary>
        /// This also clears what AddVoidPersistentListener added, whereas Unity's
        /// RemoveAllListeners leaves persistent, inspector-wired listeners in place.
        /// </summary>
        public void RemoveAllListeners() => listeners?.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        // What the inspector (UnityEventTools.AddVoidPersistentListener) wires: a method without the argument.
        public void AddVoidPersistentListener(UnityAction call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                if (d is UnityAction call)
                {
                    call();
                }
                else
                {
                    ((UnityAction<T0>)d)(arg0);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }
}
