// Stand-in for Unity's UnityEventBase (UnityEngine.Events): the listeners of an event, persistent (set up beforehand) and runtime ones.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> runtime = new List<Delegate>();
        readonly List<Delegate> persistent = new List<Delegate>();
        readonly List<UnityEventCallState> states = new List<UnityEventCallState>();

        protected void AddCall(Delegate call)
        {
            if (call != null) runtime.Add(call);
        }

        protected void RemoveCall(Delegate call) => runtime.Remove(call);

        public void RemoveAllListeners() => runtime.Clear();

        public int GetPersistentEventCount() => persistent.Count;

        // A listener index that does not exist is ignored.
        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index >= 0 && index < states.Count) states[index] = state;
        }

        // The calls to make now: the enabled persistent ones, then the runtime ones, as they stand before the call.
        protected List<Delegate> Calls()
        {
            var calls = new List<Delegate>(persistent.Count + runtime.Count);
            for (int i = 0; i < persistent.Count; i++)
                if (states[i] != UnityEventCallState.Off) calls.Add(persistent[i]);
            // Listeners on destroyed objects are still called; Unity skips them.
            calls.AddRange(runtime);
            return calls;
        }
    }
}
