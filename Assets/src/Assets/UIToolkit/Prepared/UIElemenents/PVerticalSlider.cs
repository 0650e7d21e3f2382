/*
 * Vertical counterpart of the horizontal slider. The value in [minLimit, maxLimit] maps linearly
 * to the thumb's top offset, or to its bottom offset when reversed. Pointer drags on the track
 * invert that mapping and raise change and end callbacks, with no start callback. Init must run,
 * through the UXML traits or Show, before positioning, because the children are dereferenced.
 */
using System;
using UnityEngine.UIElements;
using UnityEngine;

public class PVerticalSlider: VisualElement
{

    protected float m_value;
    protected float minLimit;
    protected float maxLimit;
    protected VisualElement thumb;
    protected VisualElement sliderArea;
    protected VisualElement activeArea;
    public Action<float> onChangeValue;
    public Action<float> onEndChangeValue;

    /// <summary>
    /// Does nothing before Init, while activeArea is null.
    /// </summary>
    public bool ShowActiveArea
    {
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

    float thumbTopPos_local;

    private float ThumbTopPos
    {
        get => thumbTopPos_local;
        set
        {
            thumbTopPos_local = value;
            if (thumb != null)
            {
                thumb.style.top = value;
                if (m_reversed)        
                    thumb.style.bottom = value;
                else
                    thumb.style.top = value;
            }
              
        }
    }

    float thumbBot_local;

    /// <summary>
    /// Caches the bottom offset as a float for the reversed value math. Before Init only the cache
    /// changes.
    /// </summary>
    private float ThumbBotPos
    {
        get => thumbBot_local;
        set
        {
            thumbBot_local = value;
            if (thumb != null)
                thumb.style.bottom = value;
        }
    }

    /// <summary>
    /// Clears top and bottom on the thumb and the fill so the previous direction's anchor does not
    /// stay set, then redraws. Does nothing before Init.
    /// </summary>
    private void ResetStyles()
    {
        if (!inited) return;

        thumb.style.top = default;
        thumb.style.bottom = default;

        activeArea.style.top = default;
        activeArea.style.bottom = default;
        
        UpdatePositions();
    }

    private bool inited = false;
    /// <summary>
    /// Half the thumb's resolved height. The travel is the track height minus the thumb height,
    /// which keeps the thumb inside the track.
    /// </summary>
    protected float halfHeight;

    /// <summary>
    /// Creates only the missing children. The pointer handlers on the track let a press anywhere
    /// start a drag, and the inited guard blocks double registration from repeated Show calls.
    /// </summary>
    protected void Init(PVerticalSlider ate)
    {
        if (inited)
            return;

        ate.RegisterCallback<GeometryChangedEvent>(ate.OnGeometryChange);

        if (ate.sliderArea == null)
        {
            ate.sliderArea = new VisualElement();
            ate.sliderArea.name = "sliderArea";
            ate.sliderArea.AddToClassList("vs_SliderArea");
            ate.Add(ate.sliderArea);
            ate.sliderArea.RegisterCallback<PointerDownEvent>(ate.OnThumbBeginDrag);
            ate.sliderArea.RegisterCallback<PointerMoveEvent>(ate.ThumdDrag);
            ate.sliderArea.RegisterCallback<PointerUpEvent>(ate.OnEndDragThumb);
        }

        if (ate.thumb == null)
        {
            ate.thumb = new VisualElement();
            ate.thumb.name = "Thumb";
            ate.thumb.AddToClassList("vs_ThumbStyle");
            ate.sliderArea.Add(ate.thumb);
        }

        if (ate.activeArea == null)
        {
            ate.activeArea = new VisualElement();
            ate.activeArea.name = "activeArea";
            ate.activeArea.AddToClassList("vs_ActiveArea");
            ate.sliderArea.Add(ate.activeArea);
        }

        inited = true;
    }

    /// <summary>
    /// Stores the limits and the raw value without clamping, then positions the thumb a frame later
    /// once layout has filled in resolvedStyle sizes.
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
    /// Repositions on a resize. While the track is not drawn it ends any drag: capture is released
    /// and both change callbacks fire, even if no drag was running.
    /// </summary>
    void OnGeometryChange(GeometryChangedEvent _ev)
    {
        UpdatePositions();
        if (!sliderArea.IsDrawnInHierarchy())
            OnEndDragThumb(null);
    }

    /// <summary>
    /// Example: track height 300, thumb 20 gives halfHeight 10 and a travel of 280. Value 0.5 in
    /// [0, 1] puts the thumb 140 from the top, or from the bottom when reversed.
    /// </summary>
    public virtual void UpdatePositions()
    {
        halfHeight = thumb.resolvedStyle.height * 0.5f;
        if (m_reversed)
        {
            ThumbBotPos = Mathf.Lerp(0, sliderArea.resolvedStyle.height - halfHeight * 2, (m_value - minLimit) / (maxLimit - minLimit));
        }
        else
        {
            ThumbTopPos = Mathf.Lerp(0, sliderArea.resolvedStyle.height - halfHeight * 2, (m_value - minLimit) / (maxLimit - minLimit));
        }

        UpdateActiveArea();
    }

    /// <summary>
    /// Non-reversed, the fill runs from the track top to the thumb's top edge: with a top offset of
    /// 140 on a 300 track, bottom = 160. Reversed, it runs up from the track bottom.
    /// </summary>
    void UpdateActiveArea()
    {
        if (m_reversed)
        {
            activeArea.style.bottom = 0;
            activeArea.style.top = sliderArea.resolvedStyle.height  - Mathf.Abs(ThumbBotPos) ;
            return;
        }
        
        
        activeArea.style.top = 0;
        activeArea.style.bottom = sliderArea.resolvedStyle.height - ThumbTopPos;
    }

    private bool draggingThumb = false;

    /// <summary>
    /// Captures the mouse so moves and the release still reach the track outside its bounds, then
    /// jumps the thumb to the press point.
    /// </summary>
    void OnThumbBeginDrag(PointerDownEvent _ev)
    {
        draggingThumb = true;
        sliderArea.CaptureMouse();
        CountThumbPos(sliderArea.WorldToLocal(_ev.position));
    }

    void ThumdDrag(PointerMoveEvent _ev)
    {
        if (!draggingThumb) return;
        CountThumbPos(sliderArea.WorldToLocal(_ev.position));
    }

    /// <summary>
    /// Example: height 300, halfHeight 10, pointer y = 150 gives top = clamp(140, 0, 280) = 140, so
    /// the value is at the midpoint. Reversed, bottom = 300 - 160 = 140.
    /// </summary>
    protected virtual void CountThumbPos(Vector3 _p)
    {
        if (m_reversed)
        {
            ThumbBotPos = Mathf.Clamp(sliderArea.resolvedStyle.height - (_p.y + halfHeight), 0, sliderArea.resolvedStyle.height - 2 * halfHeight);
        }
        else
        {
            ThumbTopPos = Mathf.Clamp(_p.y - halfHeight, 0, sliderArea.resolvedStyle.height - 2 * halfHeight);
        }

        CountValues();
        UpdateActiveArea();
        onChangeValue?.Invoke(m_value);
    }

    /// <summary>
    /// After the final recomputation, onChangeValue fires again with the settled value, then
    /// onEndChangeValue.
    /// </summary>
    private void OnEndDragThumb(PointerUpEvent _ev)
    {
        draggingThumb = false;
        sliderArea.ReleaseMouse();
        if(_ev!=null)
            CountThumbPos(sliderArea.WorldToLocal(_ev.position));

        onChangeValue?.Invoke(m_value);
        onEndChangeValue?.Invoke(m_value);
    }

    /// <summary>
    /// Clamps to the current limits without moving the thumb. Call UpdatePositions afterwards to
    /// redraw.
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
    /// Inverse of UpdatePositions: thumb offset / travel gives t. The reversed branch uses the
    /// absolute bottom offset.
    /// </summary>
    public virtual void CountValues()

    {
        if (m_reversed)
        {
            m_value = Mathf.Lerp(minLimit,  maxLimit, Mathf.Abs(ThumbBotPos) / (sliderArea.resolvedStyle.height - halfHeight * 2));
        }
        else
        {
            m_value = Mathf.Lerp(minLimit, maxLimit, ThumbTopPos / (sliderArea.resolvedStyle.height - halfHeight * 2));    
        }
       
    }


    /// <summary>
    /// Lets UXML create the slider. The traits' Init builds the children at creation.
    /// </summary>
    public new class UxmlFactory: UxmlFactory<PVerticalSlider, UxmlTraits> { }

    public new class UxmlTraits: VisualElement.UxmlTraits
    {
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            ((ve as PVerticalSlider)!).Init(ve as PVerticalSlider);
        }
    }
}
