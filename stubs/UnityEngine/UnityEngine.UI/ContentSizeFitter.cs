// Stand-in for Unity's ContentSizeFitter (UnityEngine.UI): the component that would size a RectTransform to its content (no layout pass here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
    }
}
