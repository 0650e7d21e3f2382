// Stand-in for Unity's FindObjectsInactive (UnityEngine): whether Find* includes inactive objects.
namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }
}
