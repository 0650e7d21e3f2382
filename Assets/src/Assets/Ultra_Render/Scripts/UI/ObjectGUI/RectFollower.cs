using UnityEngine;

// The frame that shows on screen which part of the plan goes to the export: the largest rect of the
// export's proportions (landscape for an album sheet) that fits in the parent rect, kept so as the screen changes.
public class RectFollower : MonoBehaviour
{
    public float padding = 20f;

    private float ratio = 0f;
    private RectTransform myRect;

    void Awake()
    {
        myRect = transform as RectTransform;
    }

    public void SetFrameResolution(PlanSettingsGUI.planResolutionItem item, bool album)
    {
        // A ratio of 0 means no fixed proportions, so Fit fills the whole padded area.
        if (item == null || !item.useResolution || item.resolution.x <= 0f || item.resolution.y <= 0f)
            ratio = 0f;
        else
            ratio = album ? item.ratio : 1f / item.ratio;
        gameObject.SetActive(true);
        Fit();
    }

    void LateUpdate()
    {
        Fit();
    }

    void Fit()
    {
        if (myRect == null)
            myRect = transform as RectTransform;
        RectTransform parent = myRect != null ? myRect.parent as RectTransform : null;
        if (parent == null)
            return;
        Vector2 area = parent.rect.size - Vector2.one * padding * 2f;
        // When the padding takes more than the parent has, the frame keeps its last size and
        // position.
        if (area.x <= 0f || area.y <= 0f)
            return;
        Vector2 size = area;
        if (ratio > 0f)
        {
            // When the padded area is wider than the ratio, the height limits the frame: with an
            // area of 800×400 and a ratio of 1.5 the frame is 600×400. A taller area is limited by
            // its width instead.
            size = area.x / area.y > ratio ? new Vector2(area.y * ratio, area.y) : new Vector2(area.x, area.x / ratio);
        }
        // Centred anchors make sizeDelta the frame's real size and centre it in the parent.
        myRect.anchorMin = myRect.anchorMax = new Vector2(0.5f, 0.5f);
        myRect.anchoredPosition = Vector2.zero;
        myRect.sizeDelta = size;
    }
}
