// Stand-in for TextMesh Pro's TextMeshProUGUI (TMPro): a TMP text on a uGUI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
