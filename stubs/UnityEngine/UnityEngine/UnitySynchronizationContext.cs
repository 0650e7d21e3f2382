// Stand-in for Unity's UnitySynchronizationContext (UnityEngine): awaited continuations come back to the thread that runs the frames and run during the next frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback cb, object state, ManualResetEventSlim done)> m_Queue = new Queue<(SendOrPostCallback, object, ManualResetEventSlim)>();
        readonly int m_MainThread;

        internal UnitySynchronizationContext(int mainThread) { m_MainThread = mainThread; }

        internal static UnitySynchronizationContext Current { get; private set; }

        // installs the context on the calling thread unless it already has one (e.g. a test runner's)
        internal static void InstallIfNone()
        {
            if (SynchronizationContext.Current == null)
            {
                if (Current == null || Current.m_MainThread != Thread.CurrentThread.ManagedThreadId)
                    Current = new UnitySynchronizationContext(Thread.CurrentThread.ManagedThreadId);
                SetSynchronizationContext(Current);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Queue) m_Queue.Enqueue((d, state, null));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_MainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim(false))
            {
                lock (m_Queue) m_Queue.Enqueue((d, state, done));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // runs what was posted before this call; what those post runs next time
        internal void Exec()
        {
            int n;
            lock (m_Queue) n = m_Queue.Count;
            for (int i = 0; i < n; i++)
            {
                (SendOrPostCallback cb, object state, ManualResetEventSlim done) item;
                lock (m_Queue) item = m_Queue.Dequeue();
                try { item.cb(item.state); }
                catch (Exception e) { Debug.LogException(e); }
                finally { item.done?.Set(); }
            }
        }
    }
}
