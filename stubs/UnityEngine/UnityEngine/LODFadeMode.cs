// Stand-in for Unity's LODFadeMode (UnityEngine): how an LODGroup fades between levels, held only.
namespace UnityEngine
{
    public enum LODFadeMode
    {
        None,
        CrossFade,
        SpeedTree
    }
}
