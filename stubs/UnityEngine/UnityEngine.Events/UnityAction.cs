// Stand-in for Unity's UnityAction (UnityEngine.Events): a parameterless callback.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
