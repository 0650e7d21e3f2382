/*
 * Shows a hover hint panel next to a uGUI control or a UI Toolkit element, with a title, a
 * description, an optional hotkey and either a preview image or a video. One scene instance
 * registers itself as the static handler. The static Show overloads store the hint content, target
 * and placement axis on it and start PrepareWaitAndShow. That coroutine loads the media, waits out
 * the appearance delay while the pointer stays on the target, then positions and activates the
 * panel. Each frame, Update checks whether the pointer is over the panel or the target, and once
 * it leaves both the panel hides after a short grace period.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using UnityEngine.Video;

public class HelperUI : MonoBehaviour
{
    [SerializeField]
    private RectTransform ui;
    [SerializeField]
    private VideoPlayer player;
    [SerializeField]
    private RawImage image;
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private TextMeshProUGUI hotkey;
    [SerializeField]
    private GameObject goHotkey;

    /// <summary>
    /// Pending preview image download. It is null for video hints, and setting it to null ends a
    /// running WaitForPreparedAndPlay.
    /// </summary>
    private LoadManager.DownloadItem di = null;
    private HelperElement element = null;
    /// <summary>
    /// Set in Awake to the last instance that awoke; every static entry point returns early while
    /// it is null.
    /// </summary>
    private static HelperUI handler = null;
    /// <summary>
    /// Decides on which side of the target SetupPosition places the panel.
    /// </summary>
    private ScrollViewMode axis = ScrollViewMode.VerticalAndHorizontal;
    /// <summary>
    /// At most one target is used, and the RectTransform takes precedence over the VisualElement in
    /// TargetSize, TargetPosition and PointOnTarget.
    /// </summary>
    private RectTransform targetRectTransform = null;
    private VisualElement targetVisualElement = null;
    /// <summary>
    /// Horizontal lossy scale of the panel, refreshed on each Show. It converts between unscaled UI
    /// units and screen pixels.
    /// </summary>
    private float uiScale = 1f;
    /// <summary>
    /// Multiplier applied only to a VisualElement target's size when computing the panel offset.
    /// </summary>
    private float _sizeScaleForShift = 1f;

    /// <summary>
    /// Half of the panel's unscaled rect size, cached in Awake.
    /// </summary>
    private Vector2 halfSize = Vector2.zero;
    private bool mouseOverVusualElement = false;
    /// <summary>
    /// Extra unscaled gap kept between the target and the panel.
    /// </summary>
    private float extendValue = 4f;
    /// <summary>
    /// Whether the pointer was over the panel or the target at the last check. Update acts only
    /// when this value changes.
    /// </summary>
    private bool overMouse = false;

    /// <summary>
    /// A hint counts as valid only if it has a preview image URL or a video URL; a title alone is
    /// not enough.
    /// </summary>
    static bool IsValidElement(HelperElement element)
    {
        return element != null && (!string.IsNullOrEmpty(element.urlPreview) || !string.IsNullOrEmpty(element.urlVideo));
    }
    
    /// <summary>
    /// Each Show starts a new run that reads the shared handler fields, so a later Show changes
    /// what an earlier run sees.
    /// </summary>
    static IEnumerator PrepareWaitAndShow(string alias)
    {
        if (handler == null)
            yield break;

        if (!IsValidElement(handler.element))
            yield break;

        handler.PrepareContent();

        // The delay applies only while the panel is hidden; a panel that is already visible swaps
        // its content without waiting. Content is applied first so the texts and position are
        // ready before activation.
        if (!handler.ui.gameObject.activeSelf)
        {
            handler.ApplyContent();

            float t = UGlobalParameters.hintAppearenceDelay;
            while (t > 0)
            {
                yield return null;
                t -= Time.deltaTime;
                // Leaving the target during the delay cancels this run.
                if (!handler.PointOnTarget(Input.mousePosition))
                    yield break;
            }
        }

        // WaitForPreparedAndPlay activates the panel once the media is ready, and the texts and
        // position are then applied again to the visible panel.
        yield return handler.WaitForPreparedAndPlay();
        handler.ApplyContent();
    }

    bool TargetIsValid
    {
        get
        {
            return targetRectTransform != null || targetVisualElement != null;
        }
    }

    Vector2 TargetSize
    {
        get
        {
            if (targetRectTransform != null)
                return targetRectTransform.rect.size;

            if (targetVisualElement != null)
                return _sizeScaleForShift * targetVisualElement.worldBound.size;

            return Vector2.zero;
        }
    }

    Vector2 TargetPosition
    {
        get
        {
            // Moves from the pivot to the rect centre in screen pixels. For example, pivot (0, 1)
            // with size 100x40 at scale 1 gives a shift of +50 in x and −20 in y.
            if (targetRectTransform != null)
                return targetRectTransform.transform.position + Vector3.right * (0.5f - targetRectTransform.pivot.x) * targetRectTransform.rect.size.x * uiScale + Vector3.up * (0.5f - targetRectTransform.pivot.y) * targetRectTransform.rect.size.y * uiScale;

            // worldBound is in panel coordinates with y growing downward. Scaling by uiScale and
            // subtracting from Screen.height gives screen pixels with y up, the same space as
            // Input.mousePosition.
            if (targetVisualElement != null)
                return new Vector2(targetVisualElement.worldBound.center.x * uiScale, Screen.height - targetVisualElement.worldBound.center.y * uiScale);

            return Vector2.zero;
        }
    }
    bool PointOnTarget(Vector2 point)
    {
        if (targetRectTransform != null)
            return RectTransformUtility.RectangleContainsScreenPoint(handler.targetRectTransform, point);
        if (targetVisualElement != null)
            return targetVisualElement.worldBound.Contains(new Vector2(point.x, Screen.height - point.y) / uiScale);
        return false;
    }

    public static void Show(string alias, Selectable target, ScrollViewMode _axis)
    {
        if (handler == null)
            return;
        handler.uiScale = handler.ui.lossyScale.x;

        handler.element = HelperContent.GetElementByAlias(alias);
        // When the hint has no usable content the target is cleared, and the started coroutine
        // exits at its validity check.
        if (IsValidElement(handler.element))
        {
            handler.targetRectTransform = target.transform as RectTransform;
        }
        else
            handler.targetRectTransform = null;
        handler.axis = _axis;
        CommonHelper.RunCoroutine(PrepareWaitAndShow(alias));
    }

    public static void Show(string alias, VisualElement target, ScrollViewMode _axis, float sizeScaleForShift = 1f)
    {
        if (handler == null)
            return;
        handler.uiScale = handler.ui.lossyScale.x;
        handler._sizeScaleForShift = sizeScaleForShift;
        // Cleared because a leftover RectTransform target would take precedence over the new
        // VisualElement.
        handler.targetRectTransform = null;

        handler.element = HelperContent.GetElementByAlias(alias);
        if (IsValidElement(handler.element))
        {
            handler.SetTargetVisualElement(target);
        }
        else
            handler.SetTargetVisualElement(null);
        handler.axis = _axis;
        CommonHelper.RunCoroutine(PrepareWaitAndShow(alias));
    }

    /// <summary>
    /// Moves the pointer enter and leave callbacks from the old element to the new one, so only the
    /// current target updates mouseOverVusualElement.
    /// </summary>
    void SetTargetVisualElement(VisualElement target)
    {
        if (handler.targetVisualElement != null)
        {
            handler.targetVisualElement.UnregisterCallback<PointerEnterEvent>(OnPointerEnter);
            handler.targetVisualElement.UnregisterCallback<PointerLeaveEvent>(OnPointerExit);
        }

        handler.targetVisualElement = target;

        if (handler.targetVisualElement != null)
        {
            handler.targetVisualElement.RegisterCallback<PointerEnterEvent>(OnPointerEnter);
            handler.targetVisualElement.RegisterCallback<PointerLeaveEvent>(OnPointerExit);
        }
    }

    void OnPointerEnter(PointerEnterEvent _ev)
    {
        mouseOverVusualElement = true;
    }

    void OnPointerExit(PointerLeaveEvent _ev)
    {
        mouseOverVusualElement = false;
    }

    IEnumerator HideAfterFrame()
    {
        // This grace period lets the pointer cross the gap between the target and the panel. The
        // panel hides only if the pointer is still outside both afterwards.
        yield return new WaitForSeconds(0.2f);
        if (!overMouse)
            Disable();
    }

    private void Awake()
    {
        handler = this;
        // The image and the video player share one temporary render texture, sized to the image
        // rect with each dimension truncated to whole pixels.
        image.texture = player.targetTexture
            = RenderTexture.GetTemporary((int)image.rectTransform.rect.width, (int)image.rectTransform.rect.height);
        halfSize = ui.rect.size * 0.5f;
    }

    void Update()
    {
        // Hover tracking runs only while the panel is visible.
        if (!ui.gameObject.activeSelf)
            return;

        bool _overMouse = InRects();
        if (_overMouse != overMouse)
        {
            overMouse = _overMouse;
            // Only a change from inside to outside schedules a hide. If the pointer comes back in
            // before the hide runs, the panel stays.
            if (!overMouse)
                OnMouseExit();
        }
    }

    bool InRects()
    {
        Vector3 mousePos = Input.mousePosition;
        return RectTransformUtility.RectangleContainsScreenPoint(ui, mousePos) || PointOnTarget(mousePos);
    }

    public void OnMouseExit()
    {
        CommonHelper.RunCoroutine(HideAfterFrame());
    }

    void Disable()
    {
        player.Stop();
        element = null;
        ui.gameObject.SetActive(false);
    }

    IEnumerator WaitForPreparedAndPlay()
    {
        // Image path: polls each frame until the download finishes. If PrepareContent from a newer
        // Show clears di, this wait ends without showing anything.
        if (di != null)
        {
            do
            {
                yield return null;
                if (di == null)
                    yield break;
            }
            while (!di.isDone);
            image.texture = di.texture;
        }
        else
        {
            // Video path: shows the render texture, waits until the player is prepared, then plays
            // from the first frame.
            image.texture = player.targetTexture;
            while (!player.isPrepared)
                yield return null;
            player.frame = 0;
            player.Play();
        }

        // The panel is activated only if the pointer is still over the panel or the target when
        // the media is ready.
        overMouse = InRects();
        if (!ui.gameObject.activeSelf && overMouse)
            ui.gameObject.SetActive(true);
    }

    void PrepareContent()
    {
        // When both URLs are set, the video wins over the preview image and di stays null.
        di = null;
        if (!string.IsNullOrEmpty(element.urlVideo))
        {
            player.url = element.urlVideo;
            player.Prepare();
        }
        else if (!string.IsNullOrEmpty(element.urlPreview))
        {
            di = new LoadManager.DownloadItem(element.urlPreview, true);
        }
    }

    void ApplyContent()
    {
        // Returns early when Disable has already cleared the element.
        if (element == null)
            return;

        title.text = element.title;
        description.text = element.description;
        goHotkey.SetActive(!string.IsNullOrEmpty(element.hotkey));
        hotkey.text = element.hotkey;
        SetupPosition();
    }

    void SetupPosition()
    {
        if (!TargetIsValid || ui == null)
            return;

        Vector2 uiCenterPos = Vector2.zero;
        Vector2 scale = TargetSize;
        Vector2 targetPoint = TargetPosition;
        // Turns the target point into an offset in pixels from the screen centre.
        targetPoint -= new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

        // The panel is pushed from the target toward the screen centre, so a target near the right
        // edge gets its hint on the left.
        Vector2 direction = (uiCenterPos - targetPoint).normalized;
        if (axis == ScrollViewMode.Vertical)
            direction = Vector2.up * Mathf.Sign(direction.y);
        else if (axis == ScrollViewMode.Horizontal)
            direction = Vector2.right * Mathf.Sign(direction.x);
        else
        {
            // Only the dominant component is snapped to ±1. Example: screen 1920x1080, target at
            // (200, 900) gives offset (−760, 360) and direction about (0.90, −0.43), which becomes
            // (1, −0.43). The panel goes right of the target and slightly lower.
            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                direction.x = Mathf.Sign(direction.x);
            else
                direction.y = Mathf.Sign(direction.y);
        }

        // Continuing the example with halfSize (150, 100), a 40x40 target and scale 1: x becomes
        // 174 and y about −53, so the anchor is about (−586, 307).
        direction.x *= (halfSize.x + scale.x * 0.5f + extendValue) * uiScale;
        direction.y *= (halfSize.y + scale.y * 0.5f + extendValue) * uiScale;
        Vector2 anchorPos = targetPoint + direction;
        // Clamping keeps the panel on screen and leaves 50 scaled units free at the top. Dividing
        // by uiScale turns pixels into the unscaled anchored position.
        anchorPos.x = (Mathf.Clamp(anchorPos.x, halfSize.x * uiScale - Screen.width * 0.5f, Screen.width * 0.5f - halfSize.x * uiScale)) / uiScale;
        anchorPos.y = (Mathf.Clamp(anchorPos.y, halfSize.y * uiScale - Screen.height * 0.5f, Screen.height * 0.5f - 50f * uiScale - halfSize.y * uiScale)) / uiScale;
        ui.anchoredPosition = anchorPos;
    }

    public void OnClose()
    {
        ui.gameObject.SetActive(false);
        Disable();
    }

    public void OnMore()
    {
        // Opens the hint's page URL; it does nothing once the element has been cleared.
        if (element != null)
            URGui.OpenURLStatic(element.urlPage, false);
    }
}
