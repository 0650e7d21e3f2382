// Stand-in for Unity's UnityAction<T0, T1> (UnityEngine.Events): a two-argument callback.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
