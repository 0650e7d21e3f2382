// Stand-in for the Unity community script MirrorReflection (renders a planar reflection into the material's _ReflectionTex): rendering is not rebuilt; it holds its settings.
using UnityEngine;

public class MirrorReflection : MonoBehaviour
{
    public LayerMask m_ReflectLayers = -1;

    // Reflect about the object's local Z axis instead of its up axis (surfaces standing upright, such as walls).
    public bool useZUsNormal;
}
