// Stand-in for TextMesh Pro's TMP_FontAsset (TMPro): a font asset referenced by texts.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
