/*
 * Gives one VisualElement hover behaviour: on pointer enter it starts a coroutine that shows a
 * text tooltip through UITHintManager after a delay, and it shows a helper window at once when a
 * helper key is given. The hovered flag is shared by the enter, leave and detach handlers and the
 * coroutine, so a pending show is dropped if the pointer leaves, or the element leaves its panel,
 * before the delay ends. Destroy unregisters the enter and leave callbacks.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;

public class UITTooltipObject
{
    public enum Type
    {
        Simple,
        Helper
    }

    VisualElement element;
    string key;
    string _helperKey;
    Type _type;
    float delay;
    bool hovered;
    ScrollViewMode _helperWindowAlign = ScrollViewMode.VerticalAndHorizontal;
    float _sizeScaleForShift = 1;

    Func<string, string> captionFormater;

    /// <summary>
    /// The coroutine reads key only when the delay ends, so changing Text during the delay changes
    /// the tooltip that appears.
    /// </summary>
    public string Text { get { return key; } set { key = value; } }
    public VisualElement Element { get { return element; } }

    public UITTooltipObject(VisualElement _element, string _key, string helperKey = null, ScrollViewMode helperWindowAlign = ScrollViewMode.VerticalAndHorizontal, float sizeScaleForShift = 1f, float _delay = 0, Func<string, string> captionFormater = null)
    {
        this.element = _element;
        key = _key;
        _helperKey = helperKey;
        _helperWindowAlign = helperWindowAlign;
        _sizeScaleForShift = sizeScaleForShift;
        delay = _delay;
        this.captionFormater = captionFormater;

        element.RegisterCallback<PointerEnterEvent>(OnPointerEnter);        
        element.RegisterCallback<PointerLeaveEvent>(OnPointerExit);
        element.RegisterCallback<DetachFromPanelEvent>(OnDetachEvent);
    }
    
    void OnPointerEnter(PointerEnterEvent _ev)
    {
        hovered = true;
        // enabledInHierarchy is false if this element or any ancestor is disabled; then nothing is
        // shown, though hovered is still set.
        if (element.enabledInHierarchy)
        {
            if (!string.IsNullOrEmpty(key))
                CommonHelper.RunCoroutine(WaitToShow());
            if (!string.IsNullOrEmpty(_helperKey))
                HelperUI.Show(_helperKey, element, _helperWindowAlign, _sizeScaleForShift);
        }
    }

    IEnumerator WaitToShow()
    {
        yield return new WaitForSeconds(delay);
        // Shows only if the pointer is still over the element after delay seconds; each enter
        // starts its own coroutine.
        if (hovered)
            UITHintManager.ShowTooltip(key, element, captionFormater);
    }

    void OnDetachEvent(DetachFromPanelEvent detachFromPanelEvent)
    {
        hovered = false;
        if (!string.IsNullOrEmpty(key))
            UITHintManager.HideTooltip();
    }

    void OnPointerExit(PointerLeaveEvent _ev)
    {
        hovered = false;
        // Hides only when a key is set, the same condition under which a show is started.
        if (!string.IsNullOrEmpty(key))
            UITHintManager.HideTooltip();
    }

    public void Destroy()
    {
        element.UnregisterCallback<PointerEnterEvent>(OnPointerEnter);
        element.UnregisterCallback<PointerLeaveEvent>(OnPointerExit);
    }
}
