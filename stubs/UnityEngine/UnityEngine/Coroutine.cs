// Stand-in for Unity's Coroutine (UnityEngine): a running coroutine (a stack of nested IEnumerators) driven by the player loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal object Waiting;      // what the coroutine waits for
        internal int WaitFrame;       // frame in which it yielded
        internal float WaitUntilTime; // for WaitForSeconds

        internal Coroutine() { }
    }
}
