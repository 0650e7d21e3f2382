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
        public virtual float progress { get => m_IsDone ? 1f : m_Progress; internal set => m_Progress = value; }
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) { try { value?.Invoke(this); } catch (Exception e) { Debug.LogException(e); } }
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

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
