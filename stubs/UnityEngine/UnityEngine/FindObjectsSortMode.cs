// Stand-in for Unity's FindObjectsSortMode (UnityEngine): ordering of FindObjectsByType results.
namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }
}
