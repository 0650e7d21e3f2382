// Stand-in for the Ultimate Game Tools MeshSimplify component (reduces a mesh's triangle count): the app only declares a field of it.
using UnityEngine;

public class MeshSimplify : MonoBehaviour
{
}
