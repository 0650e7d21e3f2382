// Stand-in for Unity's AsyncOperation (UnityEngine): an operation a coroutine can wait on; stand-ins mark it done (MarkDone) when their work ends.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public AsyncOperation() { }
        internal AsyncOperation(bool done) { if (done) { m_IsDone = true; m_Progress = 1f; } }

        public virtual bool isDone => m_IsDone;

        // the stand-in that runs the operation calls this when it has finished
        internal void MarkDone()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            m_Progress = 1f;
            var c = m_Completed;
            m_Completed = null;
            if (c != null) { try { c(this); } catch (Exception e) { Debug.LogException(e); } }
        }
    }
}
