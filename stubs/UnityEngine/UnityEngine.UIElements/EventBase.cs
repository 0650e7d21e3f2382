// Stand-in for Unity's EventBase and EventBase<T> (UnityEngine.UIElements): an event with its target, phase and propagation flags.
using System;
using System.Threading;

namespace UnityEngine.UIElements
{
    public abstract class EventBase : IDisposable
    {
        static long s_LastTypeId;
        protected static long RegisterEventType() { return Interlocked.Increment(ref s_LastTypeId); }

        public abstract long eventTypeId { get; }
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }

        protected EventBase() { Init(); }

        protected virtual void Init()
        {
            target = null; currentTarget = null;
            propagationPhase = PropagationPhase.None;
            isPropagationStopped = false; isImmediatePropagationStopped = false;
            bubbles = true; tricklesDown = true;
        }

        public void StopPropagation() { isPropagationStopped = true; }
        public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }

        // Work that comes before (a lone click's press) and follows (compatibility mouse events) the dispatch of some events.
        internal virtual void PreDispatch() { }
        internal virtual void PostDispatch() { }

        public virtual void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        static readonly long s_TypeId = RegisterEventType();
        public static long TypeId() { return s_TypeId; }
        public override long eventTypeId => s_TypeId;

        public static T GetPooled()
        {
            var e = new T();
            e.Init();
            return e;
        }
    }
}
