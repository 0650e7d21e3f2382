/*
 * Horizontal UI Toolkit slider built from a track (sliderArea), a thumb and a fill (activeArea).
 * The value in [minLimit, maxLimit] maps linearly to the thumb's left offset, or to its right
 * offset when reversed. Pointer drags on the track run the inverse mapping and raise the start,
 * change and end callbacks. Init must run, through the UXML traits or Show, before any positioning
 * method, because those methods dereference the child elements.
 */
using System;
using UnityEngine.UIElements;
using UnityEngine;

public class PSlider: VisualElement
{

    protected float m_value;
    protected float minLimit;
    protected float maxLimit;
    protected VisualElement thumb;
    protected VisualElement sliderArea;
    protected VisualElement activeArea;
    /// <summary>
    /// onStartChangeValue fires on pointer down with the value before the thumb jumps.
    /// onChangeValue fires on each recomputation, and onEndChangeValue fires when a drag ends or
    /// the slider stops being drawn.
    /// </summary>
    public Action<float> onStartChangeValue;
    public Action<float> onChangeValue;
    public Action<float> onEndChangeValue;
    public VisualElement Thumb => thumb;

    public bool ShowActiveArea
    {
        // Does nothing before Init, because activeArea is still null then.
        set { activeArea?.SetVisible(value); }
    }

    private bool m_reversed = false;

    public bool ReversedDirection
    {
        get => m_reversed;
        set
        {
            m_reversed = value;
            ResetStyles();
        }
    }

    /// <summary>
    /// Keeps the float last written to style.left so the value math reads a plain number. Before
    /// Init only this cache changes.
    /// </summary>
    float thumbLeft_local;
    private float ThumbLeftPos
    {
        get => thumbLeft_local;
        set
        {
            thumbLeft_local = value;
            if (thumb != null)
                thumb.style.left = value;
        }
    }
    float thumbRight_local;

    private float ThumbRightPos
    {
        get => thumbRight_local;
        set
        {
            thumbRight_local = value;
            if (thumb != null)
                thumb.style.right = value;
        }
    }

    /// <summary>
    /// Clears all four offsets so the side used by the previous direction does not keep pinning the
    /// thumb or fill, then redraws. Does nothing before Init.
    /// </summary>
    private void ResetStyles()
    {
        if (!inited) return;
        thumb.style.left = default;
        thumb.style.right = default;
        activeArea.style.left = default;
        activeArea.style.right = default;
        UpdatePositions();
    }

    private bool inited = false;
    /// <summary>
    /// Half the thumb's resolved width. The thumb travels over the track width minus the thumb
    /// width, so it never leaves the track.
    /// </summary>
    protected float halfWidth;

    /// <summary>
    /// Builds only the children still missing and reuses any that already exist. The pointer
    /// handlers sit on the whole track, so pressing anywhere on it starts a drag. The inited guard
    /// stops repeated Show calls from registering the handlers again.
    /// </summary>
    protected void Init(PSlider ate)
    {
        if (inited)
            return;

        ate.RegisterCallback<GeometryChangedEvent>(ate.OnGeometryChange);

        if (ate.sliderArea == null)
        {
            ate.sliderArea = new VisualElement();
            ate.sliderArea.name = "sliderArea";
            ate.sliderArea.AddToClassList("ds_SliderArea");
            ate.sliderArea.RegisterCallback<PointerDownEvent>(ate.OnThumbBeginDrag);
            ate.sliderArea.RegisterCallback<PointerMoveEvent>(ate.ThumdDrag);
            ate.sliderArea.RegisterCallback<PointerUpEvent>(ate.OnEndDragThumb);
            ate.Add(ate.sliderArea);
        }

        if (ate.thumb == null)
        {
            ate.thumb = new VisualElement();
            ate.thumb.name = "Thumb";
            ate.thumb.AddToClassList("ds_ThumbStyle");
            ate.sliderArea.Add(ate.thumb);
        }

        if (ate.activeArea == null)
        {
            ate.activeArea = new VisualElement();
            ate.activeArea.name = "activeArea";
            ate.activeArea.AddToClassList("ds_ActiveArea");
            ate.sliderArea.Add(ate.activeArea);
        }

        inited = true;
    }

    /// <summary>
    /// Stores the limits and the value without clamping. Positioning waits a frame because it reads
    /// resolvedStyle sizes, which are only filled in after layout.
    /// </summary>
    public virtual void Show(float val, float _minLimit, float _maxLimit)
    {
        Init(this);
        
        minLimit = _minLimit;
        maxLimit = _maxLimit;
        m_value = val;
        CommonHelper.WaitForFrame(UpdatePositions);
    }

    /// <summary>
    /// On a resize the thumb is repositioned. If the track is no longer drawn, the drag is ended
    /// with a null event: capture is released and both change callbacks fire with the current
    /// value, whether or not a drag was running.
    /// </summary>
    void OnGeometryChange(GeometryChangedEvent _ev)
    {
        UpdatePositions();
        if (!sliderArea.IsDrawnInHierarchy())
            OnEndDragThumb(null);
    }

    /// <summary>
    /// Example: track 200, thumb 20 gives halfWidth 10 and a travel of 180. Value 25 in [0, 100]
    /// gives t = 0.25, so the offset is 45.
    /// </summary>
    public virtual void UpdatePositions()
    {
        halfWidth = thumb.resolvedStyle.width * 0.5f;
        if (m_reversed)
        {
            ThumbRightPos = Mathf.Lerp(0, sliderArea.resolvedStyle.width - halfWidth * 2, (m_value - minLimit) / (maxLimit - minLimit));
        }
        else
        {
            ThumbLeftPos = Mathf.Lerp(0, sliderArea.resolvedStyle.width - halfWidth * 2, (m_value - minLimit) / (maxLimit - minLimit));
        }

        UpdateActiveArea();
    }

    /// <summary>
    /// Non-reversed, the fill spans from the track's left edge to the thumb's left edge: with the
    /// thumb's left offset at 45 on a 200 track, right = 155. Reversed, it mirrors from the right
    /// edge.
    /// </summary>
    void UpdateActiveArea()
    {
        if (m_reversed)
        {
            activeArea.style.right = 0;
            activeArea.style.left = sliderArea.resolvedStyle.width - Mathf.Abs(ThumbRightPos) ;
            return;
        }


        activeArea.style.left = 0;
        activeArea.style.right = sliderArea.resolvedStyle.width - ThumbLeftPos;
    }


    private bool draggingThumb = false;

    /// <summary>
    /// Mouse capture keeps the move and up events coming to the track even when the pointer leaves
    /// it. The thumb then jumps to the press point.
    /// </summary>
    void OnThumbBeginDrag(PointerDownEvent _ev)
    {
        draggingThumb = true;
        sliderArea.CaptureMouse();
        onStartChangeValue?.Invoke(m_value);
        CountThumbPos(sliderArea.WorldToLocal(_ev.position));
    }

    void ThumdDrag(PointerMoveEvent _ev)
    {
        if (!draggingThumb) return;
        CountThumbPos(sliderArea.WorldToLocal(_ev.position));
    }

    /// <summary>
    /// Example: track 200, halfWidth 10, pointer x = 100 gives left = clamp(90, 0, 180) = 90, so
    /// the value is 90/180 of the range. Reversed, right = 200 - 110 = 90.
    /// </summary>
    protected virtual void CountThumbPos(Vector3 _p)
    {
        if (m_reversed)
        {
            ThumbRightPos = Mathf.Clamp(sliderArea.resolvedStyle.width - (_p.x + halfWidth), 0, sliderArea.resolvedStyle.width - 2 * halfWidth);
        }
        else
        {
            ThumbLeftPos = Mathf.Clamp(_p.x - halfWidth, 0, sliderArea.resolvedStyle.width - 2 * halfWidth);
        }


        CountValues();
        UpdateActiveArea();
        onChangeValue?.Invoke(m_value);
    }

    /// <summary>
    /// After the final recomputation, onChangeValue fires again with the settled value, followed by
    /// onEndChangeValue.
    /// </summary>
    private void OnEndDragThumb(PointerUpEvent _ev)
    {
        draggingThumb = false;
        sliderArea.ReleaseMouse();
        if (_ev != null)
            CountThumbPos(sliderArea.WorldToLocal(_ev.position));
        
        onChangeValue?.Invoke(m_value);
        onEndChangeValue?.Invoke(m_value);
    }

    /// <summary>
    /// Clamps to the current limits but does not move the thumb, so set the limits first.
    /// SetValueAndUpdate does both.
    /// </summary>
    public float Value
    {
        get => m_value;
        set => m_value = Mathf.Clamp(value, minLimit, maxLimit);
    }

    /// <summary>
    /// The limit setters neither reclamp the value nor redraw.
    /// </summary>
    public float MinLimit
    {
        set => minLimit = value;
        get => minLimit;
    }

    public float MaxLimit
    {
        set => maxLimit = value;
        get => maxLimit;
    }


    /// <summary>
    /// Inverse of UpdatePositions: thumb offset / travel gives t for Lerp between the limits. The
    /// reversed branch uses the absolute right offset.
    /// </summary>
    public virtual void CountValues()

    {
        if (m_reversed)
        {
            m_value = Mathf.Lerp(minLimit, maxLimit, Mathf.Abs(ThumbRightPos) / (sliderArea.resolvedStyle.width - halfWidth * 2));
        }
        else
        {
            m_value = Mathf.Lerp(minLimit, maxLimit, ThumbLeftPos / (sliderArea.resolvedStyle.width - halfWidth * 2));
        }
    }

    public virtual void SetValueAndUpdate(float val)
    {
        Value = val;
        UpdatePositions();
    }


    /// <summary>
    /// Lets UXML and UI Builder create the slider. The traits' Init builds its children at
    /// creation, so Show only has to set values.
    /// </summary>
    public new class UxmlFactory: UxmlFactory<PSlider, UxmlTraits> { }

    public new class UxmlTraits: VisualElement.UxmlTraits
    {
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            ((ve as PSlider)!).Init(ve as PSlider);
        }
    }
}
