// Stand-in for TextMesh Pro's TMP_SelectionCaret (TMPro): the caret graphic of a TMP input field.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_SelectionCaret : MaskableGraphic
    {
    }
}
