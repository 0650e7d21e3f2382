// Stand-in for Unity's TrickleDown (UnityEngine.UIElements): whether a callback runs on the way down instead of at target/bubbling.
namespace UnityEngine.UIElements
{
    public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }
}
