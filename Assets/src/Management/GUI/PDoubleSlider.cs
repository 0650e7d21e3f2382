/*
 * Implements a two-thumb range slider as a UI Toolkit element. When it is built from UXML,
 * UxmlTraits creates a track, a highlighted active area and two thumbs, and hooks up pointer and
 * geometry events; Init then stores the limits and values. Values map to the thumbs' left offsets
 * by linear interpolation over the track width minus one thumb width: UpdatePositions goes from
 * values to pixels and CountValues goes back. A press picks the nearer thumb and captures the
 * mouse, moves drag that thumb, and release fires the end-of-drag callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class PDoubleSlider : VisualElement {

    private float minVal;
    private float maxVal;
    private float minLimit;
    private float maxLimit;

    //Actions
    public Action<float> onEndDragMin;
    public Action<float> onEndDragMax;
    public Action<float> onMinChange;
    public Action<float> onMaxChange;

    // Private
    private VisualElement leftThumb;
    private VisualElement rightThumb;
    private VisualElement sliderArea;
    private VisualElement activeArea;

    private float leftThumbPos_local = 0;
    private float rightThumbPos_local = 0;

    private float halfWidth = 0;

    bool draggingLeft;
    bool draggingRight;

    public void Init(float _minLimit, float _maxLimit, float _minVal, float _maxVal){

        minLimit = _minLimit;
        maxLimit = _maxLimit;

        // Both values are clamped to the limits, and max is raised to min if it is lower, so
        // limits 0..10 with min 12 and max 5 give 10 and 10. Positioning goes through
        // CommonHelper.WaitForFrame rather than running now, since it reads resolved widths.
        minVal = Mathf.Clamp(_minVal, minLimit, maxLimit);
        maxVal = Mathf.Max(minVal, Mathf.Clamp(_maxVal, minLimit, maxLimit));

        CommonHelper.WaitForFrame(UpdatePositions);
    }


    private float LeftThumbPos {
        get{ return leftThumbPos_local; }
        set {
            leftThumbPos_local = value;

            if (leftThumb == null) return;
            leftThumb.style.left = value;
        }
    }

    private float RightThumbPos
    {
        get { return rightThumbPos_local; }
        set
        {
            rightThumbPos_local = value;

            if (rightThumb == null) return;
            rightThumb.style.left = value;
        }
    }

    private void OnGeometryChange(GeometryChangedEvent _ev) {
        UpdatePositions();
    }

    private void UpdateActiveArea() {
        // The active area spans from the left thumb's centre to the right thumb's centre, and its
        // right inset is measured from the track's right edge. For example, track 200, half width
        // 10 and right thumb at 150 give an inset of 40.
        activeArea.style.left = LeftThumbPos + halfWidth;
        activeArea.style.right = sliderArea.resolvedStyle.width - RightThumbPos - halfWidth;
    }

    public void UpdatePositions() {

        // Both thumbs use the left thumb's width. Travel is the track width less one thumb width,
        // so limits 0..100, min 25, track 220 and thumb 20 give travel 200 and a left offset of
        // 50.
        halfWidth = leftThumb.resolvedStyle.width * 0.5f;

        LeftThumbPos = Mathf.Lerp(0, sliderArea.resolvedStyle.width - halfWidth * 2, (minVal - minLimit) / (maxLimit - minLimit));
        RightThumbPos = Mathf.Lerp(0, sliderArea.resolvedStyle.width - halfWidth * 2, (maxVal - minLimit) / (maxLimit - minLimit));

        UpdateActiveArea(); 
    }

    /// <summary>
    /// Действие на нажатие слайдера
    /// </summary>
    /// <param name="_ev"></param>
    private void OnBeginDrag(PointerDownEvent _ev) {

        Vector3 lPos = sliderArea.WorldToLocal(_ev.position);

        // A press at or beyond the right thumb's centre, or strictly closer to it, moves the right
        // thumb, and ties go to the left. With centres at 60 and 100, a press at 80 moves the left
        // thumb.
        if ((lPos.x >= RightThumbPos + halfWidth) || Mathf.Abs(lPos.x - (LeftThumbPos + halfWidth)) > Mathf.Abs(lPos.x - (RightThumbPos + halfWidth)))
        {
            //Drag right cursor
            CountRightThumb(lPos);

            draggingRight = true;
        }
        else
        {
            //Drag left cursor
            CountLeftThumb(lPos);

            draggingLeft = true;
        }

        // Capturing the mouse keeps move and up events coming to the track after the pointer
        // leaves it.
        MouseCaptureController.CaptureMouse(sliderArea);
    }

    private void OnDrag(PointerMoveEvent _ev)
    {
        // Each drag method rechecks its own flag, so moves without a press change nothing.
        if (draggingRight)
        {
            RightThumdDrag(_ev);
        }
        else
        {
            LeftThumdDrag(_ev);
        }
    }

    private void OnEndDrag(PointerUpEvent _ev) {
        Vector3 lPos = sliderArea.WorldToLocal(_ev.position);

        // Release recomputes the values, then fires the change callback and the end-of-drag
        // callback for the dragged thumb; both flags are cleared afterwards.
        if (draggingRight){
            UpdateActiveArea();
            CountValues();
            onMaxChange?.Invoke(maxVal);
            onEndDragMax?.Invoke(maxVal);
        } else {
            UpdateActiveArea();
            CountValues();
            onMinChange?.Invoke(minVal);
            onEndDragMin?.Invoke(minVal);
        }

        MouseCaptureController.ReleaseMouse(sliderArea);

        draggingLeft = false;
        draggingRight = false;
    }

    private void LeftThumdDrag(PointerMoveEvent _ev)
    {
        if (!draggingLeft) return;

        CountLeftThumb(sliderArea.WorldToLocal(_ev.position));
    }

    private void CountLeftThumb(Vector3 lpos) {
        // Subtracting half a thumb centres the thumb under the pointer, and clamping to
        // RightThumbPos keeps the two thumbs from crossing.
        LeftThumbPos = Mathf.Clamp(lpos.x - halfWidth, 0, RightThumbPos);
        UpdateActiveArea();
        CountValues();
        onMinChange?.Invoke(minVal);
    }

    private void RightThumdDrag(PointerMoveEvent _ev)
    {
        if (!draggingRight) return;
        CountRightThumb(sliderArea.WorldToLocal(_ev.position));
    }
    private void CountRightThumb(Vector3 _pos) {
        RightThumbPos = Mathf.Clamp(_pos.x - halfWidth, LeftThumbPos, sliderArea.resolvedStyle.width - halfWidth * 2);
        UpdateActiveArea();
        CountValues();
        onMaxChange?.Invoke(maxVal);
    }

    public float MinValue {
        get { return minVal; }
        // These setters only change the value, and the thumbs move on the next UpdatePositions,
        // for example after a geometry change.
        set { minVal = Mathf.Clamp(value, minLimit, maxVal); }
    }

    public float MaxValue {
        get { return maxVal; }
        set { maxVal = Mathf.Clamp(value, minVal, maxLimit); }
    }

    /// <summary>
    /// Changing a limit neither reclamps the current values nor moves the thumbs.
    /// </summary>
    public float MinLimit {
        get { return minLimit;} 
        set { minLimit = value; }
    }

    public float MaxLimit {
        get { return maxLimit; }
        set { maxLimit = value; }
    }


    private void CountValues() {
        // This is the inverse of UpdatePositions: offset 50 over travel 200 with limits 0..100
        // gives 25.
        minVal = Mathf.Lerp(minLimit, maxLimit, LeftThumbPos / (sliderArea.resolvedStyle.width - halfWidth * 2));
        maxVal = Mathf.Lerp(minLimit, maxLimit, RightThumbPos / (sliderArea.resolvedStyle.width - halfWidth * 2));
    }
    public new class UxmlFactory : UxmlFactory<PDoubleSlider, UxmlTraits> { }
    public new class UxmlTraits : VisualElement.UxmlTraits {
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc) {
            base.Init(ve, bag, cc);
            var ate = ve as PDoubleSlider;
            Create(ate);
        }
        void Create(PDoubleSlider ate)
        {

            // Registering for geometry changes repositions the thumbs whenever the element is laid
            // out or resized.
            ate.RegisterCallback<GeometryChangedEvent>(ate.OnGeometryChange);

            if (ate.sliderArea == null)
            {
                //Create a visual element to paint, and add
                ate.sliderArea = new VisualElement();
                ate.sliderArea.name = "sliderArea";
                ate.sliderArea.AddToClassList("ds_SliderArea");
                ate.Add(ate.sliderArea);
                ate.sliderArea.RegisterCallback<PointerDownEvent>(ate.OnBeginDrag);
                ate.sliderArea.RegisterCallback<PointerMoveEvent>(ate.OnDrag);
                ate.sliderArea.RegisterCallback<PointerUpEvent>(ate.OnEndDrag);
            }

            // The active area is added before the thumbs, so the thumbs are drawn over it.
            if (ate.activeArea == null)
            {
                //Create a visual element to paint, and add
                ate.activeArea = new VisualElement();
                ate.activeArea.name = "activeArea";
                ate.activeArea.AddToClassList("ds_ActiveArea");
                ate.sliderArea.Add(ate.activeArea);
            }

            if (ate.leftThumb == null)
            {
                //Create a visual element to paint, and add
                ate.leftThumb = new VisualElement();
                ate.leftThumb.name = "leftThumb";
                ate.leftThumb.AddToClassList("ds_ThumbStyle");
                ate.sliderArea.Add(ate.leftThumb);
            }

            if (ate.rightThumb == null)
            {
                //Create a visual element to paint, and add
                ate.rightThumb = new VisualElement();
                ate.rightThumb.name = "rightThumb";
                ate.rightThumb.AddToClassList("ds_ThumbStyle");
                ate.sliderArea.Add(ate.rightThumb);
            }
        }
    }
}
