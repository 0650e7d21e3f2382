// Stand-in for TextMesh Pro's TextMeshPro (TMPro): a TMP text placed in the 3D scene, with the mesh its glyphs would fill.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
        Mesh m_Mesh;

        public Mesh mesh => m_Mesh ?? (m_Mesh = new Mesh { name = "TextMeshPro Mesh" });
    }
}
