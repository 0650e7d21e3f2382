// Stand-in for Unity's legacy image effect SSAOEffect (screen-space ambient occlusion on a camera): drawing is not rebuilt; it is a component that is switched on or off.
using UnityEngine;

public class SSAOEffect : MonoBehaviour
{
}
