// Stand-in for the Ultimate Game Tools RuntimeMeshSimplifier component (runs MeshSimplify at run time): the app only declares a field of it.
using UnityEngine;

public class RuntimeMeshSimplifier : MonoBehaviour
{
}
