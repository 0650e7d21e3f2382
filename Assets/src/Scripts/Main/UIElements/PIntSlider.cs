/*
 * Integer slider built on PSlider. Show rounds the limits and the value, then leaves positioning
 * to a later frame, and each value read back from the thumb is rounded to a whole number.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PIntSlider : PSlider
{
    public override void Show(float val, float _minLimit, float _maxLimit)
    {
        Init(this);
        minLimit = Mathf.Round(_minLimit);
        maxLimit = Mathf.Round(_maxLimit);
        m_value = Mathf.Round(val);
        CommonHelper.WaitForFrame(UpdatePositions);
    }

    public override void CountValues()
    {
        CountIntValue(thumb.resolvedStyle.left);
    }

    void CountIntValue(float _val)
    {
        // Thumb offset over usable track width picks the value: min 0, max 10, width 220,
        // halfWidth 10 and left 100 give 100/200 = 0.5, which is 5.
        m_value = Mathf.Round(Mathf.Lerp(minLimit, maxLimit, _val/(sliderArea.resolvedStyle.width - halfWidth * 2f)));
    }

    protected override void CountThumbPos(Vector3 _p)
    {
        CountIntValue(Mathf.Clamp(_p.x- halfWidth, 0f, sliderArea.resolvedStyle.width));
        UpdatePositions();
        onChangeValue?.Invoke(m_value);
    }

    public new class UxmlFactory : UxmlFactory<PIntSlider, PSlider.UxmlTraits>
    {

    }
}
