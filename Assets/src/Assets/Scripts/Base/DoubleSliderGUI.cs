/*
 * Drives a two-handle range slider laid over a background rect and maps handle pixel positions to
 * values between min and max. The left handle's anchored x is its distance from the background's
 * left edge, from 0 to width. The right handle's anchored x is zero or negative, an offset back
 * from the right edge. Each drag must start with its OnStartDrag call, which stores the limit that
 * stops the handle crossing the other one, and every position change ends in UpdateFiller.
 */
using UnityEngine;
using UnityEngine.Events;


public class DoubleSliderGUI : MonoBehaviour
{
    public RectTransform left, right, filler, bg;

    public UnityAction<float> onEndDragMin, onEndDragMax;
    public UnityAction<float> onMinChange, onMaxChange;

    public float min, max;

    private float currentMax, currentMin;

    public void ShowGUI()
    {
        // Both offsets at zero put the handles at the two ends, showing the full range.
        left.anchoredPosition = Vector3.zero;
        right.anchoredPosition = Vector3.zero;
        UpdateFiller();
    }

    public void SetValue(float _min, float _max)
    {
        // A value within 1e-6 of zero is skipped, so passing 0 leaves that handle where it is.
        if (!Extensions.Approximately(_min, 0f, 1e-06f))
        {
            left.anchoredPosition = new Vector2(bg.rect.width * (_min - min) / (max - min), left.anchoredPosition.y);
        }
        if (!Extensions.Approximately(_max, 0f, 1e-06f))
        {
            right.anchoredPosition = new Vector2(bg.rect.width * (_max - max) / (max - min), left.anchoredPosition.y);
        }
        UpdateFiller();
    }
    void UpdateFiller()
    {
        Vector2 cur = filler.offsetMin;
        // The filler's left inset follows the left handle and its right inset follows the right
        // handle's negative offset.
        cur.x = left.anchoredPosition.x;
        filler.offsetMin = cur;
        cur = filler.offsetMax;
        cur.x = (right.anchoredPosition.x);
        filler.offsetMax = cur;
    }

    public void RecountPositions(float _cmin, float _cmax)
    {
        // Example: min=0, max=100, width=200, _cmin=25 gives x=50; _cmax=75 gives 200*25/100=50,
        // placed at -50 from the right.
        float x = (bg.rect.width * ((_cmin - min) / (max - min)));
        left.anchoredPosition = new Vector3(x, 0, 0f);
        x = bg.rect.width * (max - _cmax) / (max - min);
        right.anchoredPosition = new Vector3(-x, 0, 0f);
        UpdateFiller();
    }
    public void OnStartDragMin()
    {
        // Upper bound for the left handle, read once per drag from the right handle's current
        // local position minus its width.
        currentMax = right.transform.localPosition.x - right.rect.width;
    }
    public void OnDragMin()
    {
        Vector3 localMouse = bg.transform.InverseTransformPoint(InputVCR.handler.mousePosition);
        // Pointer x in background-local space, clamped between the left edge and the stored bound.
        localMouse.x = Mathf.Clamp(localMouse.x, 0f, currentMax);
        left.anchoredPosition = new Vector3(localMouse.x, 0, 0f);
        if(onMinChange != null)
        {
            // Example: x=50 on width 200 with range 0..100 reports 25.
            onMinChange(left.anchoredPosition.x / bg.rect.width * (max - min) + min);
        }
        UpdateFiller();
    }
    public void OnStartDragMax()
    {
        currentMin = left.transform.localPosition.x - bg.rect.width + left.rect.width;
    }
    public void OnDragMax()
    {
        Vector3 localMouse = bg.transform.InverseTransformPoint(InputVCR.handler.mousePosition);
        // Shifting by the width turns the pointer into an offset from the right edge, clamped
        // between the left handle's bound and 0.
        localMouse.x = Mathf.Clamp(localMouse.x - bg.rect.width, currentMin, 0f);
        right.anchoredPosition = new Vector3(localMouse.x, 0, 0);
        if (onMaxChange != null)
        {
            // The offset is negative, so it counts down from max: -50 on width 200 with range
            // 0..100 reports 75.
            onMaxChange(right.anchoredPosition.x / bg.rect.width * (max - min) + max);
        }
        UpdateFiller();
    }
    public void OnEndDragMin()
    {
        if (onEndDragMin != null)
        {
            onEndDragMin(left.anchoredPosition.x / bg.rect.width * (max - min) + min);
        }
    }
    public void OnEndDragMax()
    {
        if (onEndDragMax != null)
        {
            onEndDragMax(right.anchoredPosition.x / bg.rect.width * (max - min) + max);
        }
    }
}
