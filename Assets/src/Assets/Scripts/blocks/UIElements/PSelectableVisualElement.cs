/*
 * Paints a UI Toolkit element in one of three colors depending on mouse hover and left-button
 * press, applying the color either to its background or to its background-image tint. The UXML
 * factory builds the element from attributes, paints it once and hooks the mouse and geometry
 * events. Each handler updates HoveredState or SelectedState and then calls UpdateView. Children
 * flagged with ControlByParrent ignore their own mouse events and instead receive their parent's
 * states during UpdateView, so a nested group of elements changes color together. Subclasses
 * override the state properties and handlers to change the behaviour.
 */
using UnityEngine.UIElements;
using UnityEngine;

public class PSelectableVisualElement : VisualElement
{
    #region vars
    public Color NormalColor { get; set; }
    public Color HoveredColor { get; set; }
    public Color SelectedColor { get; set; }
    public Color DisabledColor { get; set; }
    #endregion
    #region serialized
    /// <summary>
    /// When true, the element's own mouse handlers return at once, and its states are set only by a
    /// parent PSelectableVisualElement during UpdateView.
    /// </summary>
    public bool ControlByParrent { get; set; }
    public enum ColorChangeType
    {
        Background,
        ImageTint
    }
    public ColorChangeType ControlColor { get; set; }
    #endregion
    /// <summary>
    /// Holds the last color chosen by UpdateView; each call overwrites it.
    /// </summary>
    public Color CurColor { get; set; }
    /// <summary>
    /// Later checks win: NormalColor is the base, hover replaces it, and selection replaces both,
    /// so an element that is hovered and pressed shows SelectedColor. After painting itself, it
    /// copies both states into each direct child that has ControlByParrent and calls that child's
    /// UpdateView, which repeats the step one level further down.
    /// </summary>
    public virtual void UpdateView()
    {
        CurColor = NormalColor;
        
        if(HoveredState)
        {
            CurColor = HoveredColor;
        }
        if (SelectedState)
        {
            CurColor = SelectedColor;
        }
        if (ControlColor == ColorChangeType.ImageTint)
        {
            style.unityBackgroundImageTintColor = (StyleColor)(CurColor);
        }
        else
        {
            style.backgroundColor = (StyleColor)(CurColor);
        }

        if (childCount > 0)
        {
            foreach (VisualElement c in this.Children())
            {
                if(c is PSelectableVisualElement && 
                    (c as PSelectableVisualElement).ControlByParrent)
                {
                    (c as PSelectableVisualElement).HoveredState = HoveredState;
                    (c as PSelectableVisualElement).SelectedState = SelectedState;
                    (c as PSelectableVisualElement).UpdateView();
                }
            }
        }
    }
    /// <summary>
    /// Repaints after each layout change, so colors and child states are pushed again once sizes or
    /// positions change.
    /// </summary>
    public virtual void OnGeometryChange(GeometryChangedEvent ev)
    {
        UpdateView();
    }
    #region hoveredstate
    public virtual bool HoveredState { get; set; }
    public virtual void OnMouseEnter(MouseEnterEvent ev)
    {
        if (ControlByParrent)
        {
            return;
        }
        HoveredState = true;

        UpdateView();
    }
    public virtual void OnMouseExit(MouseLeaveEvent ev)
    {
        if (ControlByParrent)
        {
            return;
        }
        // Leaving the element also drops the pressed state, so a press that is dragged off the
        // element does not stay selected.
        HoveredState = false;
        SelectedState = false;
        UpdateView();
    }
    #endregion
    #region selectedstate
    public virtual bool SelectedState
    {
        get;
        set;
    }
    public virtual void OnMouseDown(MouseDownEvent ev)
    {
        if(ControlByParrent)
        {
            return;
        }
        // Only button 0, the left button, sets or clears the pressed state.
        if (ev.button != 0)
        {
            return;
        }
        SelectedState = true;
        UpdateView();
    }
    public virtual void OnMouseUp(MouseUpEvent ev)
    {
        if (ControlByParrent)
        {
            return;
        }
        if (ev.button != 0)
        {
            return;
        }
        SelectedState = false;
        UpdateView();
    }
    #endregion

    #region xml
    public new class UxmlFactory : UxmlFactory<PSelectableVisualElement, UxmlTraits>
    {
    }

    public new class UxmlTraits : VisualElement.UxmlTraits
    {
        /// <summary>
        /// Defaults are white for NormalColor, gray for the other three colors, false for
        /// ControlByParrent, and background coloring.
        /// </summary>
        private UxmlColorAttributeDescription m_NormalColor = new UxmlColorAttributeDescription { name = "NormalColor", defaultValue = Color.white };
        private UxmlColorAttributeDescription m_HoveredColor = new UxmlColorAttributeDescription { name = "HoveredColor", defaultValue = Color.gray };
        private UxmlColorAttributeDescription m_SelectedColor = new UxmlColorAttributeDescription { name = "SelectedColor", defaultValue = Color.gray };
        private UxmlColorAttributeDescription m_DisabledColor = new UxmlColorAttributeDescription { name = "DisabledColor", defaultValue = Color.gray };

        private UxmlBoolAttributeDescription m_ControlByParrent = new UxmlBoolAttributeDescription { name = "ControlByParrent", defaultValue = false };
        private UxmlEnumAttributeDescription<ColorChangeType> m_ControlColor = new UxmlEnumAttributeDescription<ColorChangeType> { name = "ControlColor", defaultValue = ColorChangeType.Background };

        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            (ve as PSelectableVisualElement).NormalColor = m_NormalColor.GetValueFromBag(bag, cc);
            (ve as PSelectableVisualElement).HoveredColor = m_HoveredColor.GetValueFromBag(bag, cc);
            (ve as PSelectableVisualElement).SelectedColor = m_SelectedColor.GetValueFromBag(bag, cc);
            (ve as PSelectableVisualElement).DisabledColor = m_DisabledColor.GetValueFromBag(bag, cc);
            (ve as PSelectableVisualElement).ControlByParrent = m_ControlByParrent.GetValueFromBag(bag, cc);
            (ve as PSelectableVisualElement).ControlColor = m_ControlColor.GetValueFromBag(bag, cc);

            // After the attributes are copied, the element is painted once and then the five event
            // callbacks are registered; without these callbacks the colors would not react to the
            // mouse.
            PSelectableVisualElement pSelectableVisualElement = ve as PSelectableVisualElement;
            pSelectableVisualElement.UpdateView();
            pSelectableVisualElement.RegisterCallback<GeometryChangedEvent>(pSelectableVisualElement.OnGeometryChange);
            pSelectableVisualElement.RegisterCallback<MouseEnterEvent>(pSelectableVisualElement.OnMouseEnter);
            pSelectableVisualElement.RegisterCallback<MouseLeaveEvent>(pSelectableVisualElement.OnMouseExit);
            pSelectableVisualElement.RegisterCallback<MouseDownEvent>(pSelectableVisualElement.OnMouseDown);
            pSelectableVisualElement.RegisterCallback<MouseUpEvent>(pSelectableVisualElement.OnMouseUp);

        }
    }
    #endregion
}
