// Stand-in for Unity's WaitForFixedUpdate (UnityEngine): a coroutine resumes after the next FixedUpdate.
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
