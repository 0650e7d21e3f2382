// Stand-in for Unity's UnityAction<T0> (UnityEngine.Events): a one-argument callback.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
}
