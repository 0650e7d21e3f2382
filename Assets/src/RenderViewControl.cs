/*
 * Renders a camera into a temporary RenderTexture shown in a RawImage. The image is sized to fit
 * the screen minus margins at a fixed aspect ratio. While the component is enabled, a coroutine
 * checks the screen size every frame and rebuilds the texture on a change or when needUpdate is
 * set. Disabling removes the added Canvas and releases the texture. The last awakened instance is
 * kept in a static field, so Left and Bottom report the display's offset from the screen edges, or
 * 0 when it is missing or disabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class RenderViewControl : MonoBehaviour
{
    public bool aa;

    public int left = 200;
    public int right = 200;
    public int top = 50;
    public int bottom = 50;
    public float att = 16f / 9f;

    public bool needUpdate = true;

    private float uiScale = 1f;

    /// <summary>
    /// Half of the horizontal space the display does not cover; for example, a 1920 screen and a
    /// 1280 display give 320.
    /// </summary>
    public static int Left => handler == null || !handler.enabled ? 0 : (int)((Screen.width - handler.display.rectTransform.sizeDelta.x) * 0.5f);
    public static int Bottom => handler == null || !handler.enabled ? 0 : (int)((Screen.height - handler.display.rectTransform.sizeDelta.y) * 0.5f);


    [SerializeField] private Camera cam;

    [SerializeField] private Camera uiCamera;

    private int sortingOrderTempValue;
    
    [SerializeField]
    private RawImage display;
    
    private static RenderViewControl handler;

    private void Awake()
    {
        handler = this;
    }

    private void OnEnable()
    {
        StartCoroutine(WatchScreen());
        // A Canvas is added on each enable and destroyed on disable, so its sorting override
        // applies only while the view is shown.
        gameObject.AddComponent<Canvas>().overrideSorting = true;
        display.enabled = true;
        uiCamera.enabled = true;
    }

    private void OnDisable()
    {
        Destroy(gameObject.GetComponent<Canvas>());
        display.enabled = false;
        uiCamera.enabled = false;

        if (cam != null && cam.targetTexture != null)
        {
            FUtilities.ReleaseTargetTexture(cam);
            RenderTexture.ReleaseTemporary(cam.targetTexture);
        }
    }

    private IEnumerator WatchScreen()
    {
        int sw = Screen.width;
        int sh = Screen.height;

        // Read once when the coroutine starts; the margins are in UI units and are divided back
        // out of the pixel sizes below.
        uiScale = display.rectTransform.lossyScale.x;

        while (enabled)
        {
            if (needUpdate || sw != Screen.width || sh != Screen.height)
            {
                // Example: a 1920x1080 screen at uiScale 1 gives 1520x980, and h = round(1520 /
                // (16/9)) = 855 fits, so the texture is 1520x855. When h exceeds the height, the
                // width is derived from the height instead.
                int width = (int)(Screen.width / uiScale) - (left + right);
                int height = (int)(Screen.height / uiScale) - (top + bottom);

                int h = Mathf.RoundToInt((float)width / att);

                int w = width;
                if (h > height)
                {
                    h = height;
                    w = Mathf.RoundToInt((float)height * att);
                }

                Resize(w, h);
            }

            sw = Screen.width;
            sh = Screen.height;

            needUpdate = false; 

            yield return null;
        }

        if (cam.targetTexture != null)
            RenderTexture.ReleaseTemporary(cam.targetTexture);
    }

    private void Resize(int width, int height)
    {
        // Keeps the current texture when the size is unchanged, and ignores sizes under 2 pixels.
        if (cam.targetTexture != null && cam.targetTexture.width == width && cam.targetTexture.height == height)
            return;

        if (width < 2 || height < 2)
            return;

        // 24-bit depth buffer, with 8x multisampling when aa is set.
        RenderTexture rt = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, aa ? 8 : 1);

        // The new texture is obtained before the old one is released.
        if (cam.targetTexture != null)
            RenderTexture.ReleaseTemporary(cam.targetTexture);

        cam.targetTexture = rt;
        display.texture = rt;

        display.rectTransform.sizeDelta = new Vector2(width, height);

    }
}
