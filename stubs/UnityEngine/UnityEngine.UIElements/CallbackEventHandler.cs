// Stand-in for Unity's CallbackEventHandler (UnityEngine.UIElements): holds registered callbacks and dispatches events through the element tree
// (an exception in a callback is logged).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class CallbackEventHandler : IEventHandler
    {
        sealed class Entry
        {
            public long typeId;
            public Delegate callback;
            public Action<EventBase> invoke;
            public TrickleDown trickle;
        }

        List<Entry> m_Callbacks;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null) throw new ArgumentException("callback parameter is null");
            Add(EventBase<TEventType>.TypeId(), callback, e => callback((TEventType)e), useTrickleDown);
        }

        void Add(long id, Delegate callback, Action<EventBase> invoke, TrickleDown trickle)
        {
            if (m_Callbacks == null) m_Callbacks = new List<Entry>();
            foreach (var c in m_Callbacks)
                if (c.typeId == id && Equals(c.callback, callback) && c.trickle == trickle) return;
            m_Callbacks.Add(new Entry { typeId = id, callback = callback, invoke = invoke, trickle = trickle });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            Remove(EventBase<TEventType>.TypeId(), callback, useTrickleDown);
        }

        void Remove(long id, Delegate callback, TrickleDown trickle)
        {
            if (m_Callbacks == null) return;
            m_Callbacks.RemoveAll(c => c.typeId == id && Equals(c.callback, callback) && c.trickle == trickle);
        }

        internal void InvokeCallbacks(EventBase evt, PropagationPhase phase)
        {
            if (m_Callbacks == null) return;
            long id = evt.eventTypeId;
            foreach (var c in m_Callbacks.ToArray())
            {
                if (c.typeId != id) continue;
                bool fits = phase == PropagationPhase.AtTarget
                    || (phase == PropagationPhase.TrickleDown && c.trickle == TrickleDown.TrickleDown)
                    || (phase == PropagationPhase.BubbleUp && c.trickle == TrickleDown.NoTrickleDown);
                if (!fits || !m_Callbacks.Contains(c)) continue;
                try { c.invoke(evt); }
                catch (Exception ex) { Debug.LogException(ex); }   // as Unity: logged, the event and the frame go on
                if (evt.isImmediatePropagationStopped) break;
            }
        }

        // The parent this handler passes events on to (the element tree); null at the root.
        internal virtual CallbackEventHandler eventParent => null;

        public virtual void SendEvent(EventBase e)
        {
            if (e == null) return;
            if (e.target == null) e.target = this;
            Dispatch(e);
        }

        internal static void Dispatch(EventBase e)
        {
            var target = e.target as CallbackEventHandler;
            if (target == null) return;
            e.PreDispatch();
            var path = new List<CallbackEventHandler>();
            for (var p = target.eventParent; p != null; p = p.eventParent) path.Add(p);
            if (e.tricklesDown)
            {
                e.propagationPhase = PropagationPhase.TrickleDown;
                for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--)
                {
                    e.currentTarget = path[i];
                    path[i].InvokeCallbacks(e, PropagationPhase.TrickleDown);
                }
            }
            if (!e.isPropagationStopped)
            {
                e.propagationPhase = PropagationPhase.AtTarget;
                e.currentTarget = target;
                target.InvokeCallbacks(e, PropagationPhase.AtTarget);
            }
            if (e.bubbles)
            {
                e.propagationPhase = PropagationPhase.BubbleUp;
                for (int i = 0; i < path.Count && !e.isPropagationStopped; i++)
                {
                    e.currentTarget = path[i];
                    path[i].InvokeCallbacks(e, PropagationPhase.BubbleUp);
                }
            }
            // The default action runs here even after PreventDefault; Unity skips it for an event
            // whose default was prevented.
            e.propagationPhase = PropagationPhase.DefaultAction;
            e.currentTarget = target;
            target.ExecuteDefaultAction(e);
            e.propagationPhase = PropagationPhase.None;
            e.currentTarget = null;
            e.PostDispatch();
        }

        protected virtual void ExecuteDefaultAction(EventBase evt) { }
    }
}
