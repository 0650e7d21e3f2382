/*
 * Builds the 3D transform mode panel from a UXML template that holds a toggle group with move,
 * rotate and scale containers. After the one-time Init, target changes from Controls3DManager show
 * or hide the panel and enable only the modes the target's components support. A hotkey steps to
 * another enabled mode. Changes to the group's selection are passed on to the callback given to
 * Init.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
public class UIT3DControls
{
    private VisualElement main;
    private VisualElement parent;
    #region buttons
    private PToggleGroupElement tGroup;
    private PToggleContainer move;
    private PToggleContainer rotate;
    private PToggleContainer scale;
    #endregion
    public Action<POPObject> onSetTarget;

    private bool isDrawn = false;
    private bool inited = false;
    /// <summary>
    /// Later calls return at once, so the template is instantiated and the events are subscribed
    /// only once.
    /// </summary>
    public void Init(VisualElement _parent, Action<int> _onChangeMode)
    {
        if(inited)
        {
            return;
        }
        main = UXMLElements.DefaultElements.bottom3dControls.Instantiate().Q<VisualElement>("RootPanel");
        parent = _parent;
        tGroup = main.Q<PToggleGroupElement>();

        move = tGroup.Q<PToggleContainer>("move");
        InitCahngeState(move);
        rotate = tGroup.Q<PToggleContainer>("rotate");
        InitCahngeState(rotate);
        scale = tGroup.Q<PToggleContainer>("scale");
        InitCahngeState(scale);
        tGroup.onValueChanged += (val) =>
        {
            _onChangeMode?.Invoke(val);
        };


        Controls3DManager.OnSetTarget += OnSetTarget;
        HotKeysManager.OnChange3DGUIMode += OnChangeMode;


        // Source and target are both this object's CurrentControlMode, with the Forward direction.
        BindingData<int, int> bindCurrentCM = new BindingData<int, int>(this, nameof(CurrentControlMode), this, nameof(CurrentControlMode), BindingData<int, int>.Direction.Forward);
        inited =true;
    }
    #region forPPP
    /// <summary>
    /// The getter reads the handler's mode, or 0 when there is no handler; the setter selects that
    /// index in the toggle group.
    /// </summary>
    public int CurrentControlMode
    {
        get
        {
            if (Controls3DManager.handler == null)
            {
                return 0;
            }
            return (int)Controls3DManager.handler.mode;
        }
        set
        {
            tGroup.SetValue(value);
        }
    }
    #endregion
    private void Show(bool _show)
    {
        // isDrawn lets OnChangeMode ignore hotkeys while the panel is hidden.
        isDrawn = _show;
        if( _show)
        {
            parent.Add(main);
        }
        else
        {
            main.RemoveFromHierarchy();
        }
    }



    private void InitCahngeState(PToggleContainer _c)
    {
        _c.onChangeState += () =>
        {
            // Adds or removes the selected-icon class so the container's style follows its Value.
            _c.EnableInClassList("icon-button-selected", _c.Value);
        };
    }
    /// <summary>
    /// A null target hides the panel. Otherwise rotate needs a RotateOption component and scale a
    /// ResizeOption component, and scale is also disabled for AdvContour objects. If the active
    /// mode has just been disabled, move is selected with its event raised.
    /// </summary>
    public void OnSetTarget(GameObject _g)
    {
        if(_g == null)
        {
            Show(false);
            return;
        }
        Show(true);
        POPObject obj = CUtility.GetPOPObject(_g);

        rotate.SetEnabled(_g.GetComponent<RotateOption>() != null);
        if (!rotate.enabledSelf && rotate.Value)
        {
            move.SetValue(true, true);
        }


        scale.SetEnabled(_g.GetComponent<ResizeOption>() != null);

        if (obj != null && obj is AdvContour)
        {
            scale.SetEnabled(false);
        }

        if (!scale.enabledSelf && scale.Value)
        {
            move.SetValue(true, true);
        }

    }
    private void OnChangeMode()
    {
        if (!isDrawn || !inited)
        {
            return;
        }
        // Each case tries one container and then a fallback, using only enabled ones: 0 tries
        // rotate then scale, 1 tries scale then move, and 2 tries move then rotate. Any other
        // value, such as -1 for no selection, does nothing.
        switch (tGroup.Value)
        {
            case 0://rotate
                if (rotate.enabledInHierarchy)
                {
                    rotate.SetValue(true, true);
                }
                else if (scale.enabledInHierarchy)
                {
                    scale.SetValue(true, true);
                }
                break;
            case 1://scale

                if (scale.enabledInHierarchy)
                {
                    scale.SetValue(true, true);
                }
                else if (move.enabledInHierarchy)
                {
                    move.SetValue(true, true);

                }
                break;
            case 2://move
                if (move.enabledInHierarchy)
                {
                    move.SetValue(true, true);

                }
                else if (rotate.enabledInHierarchy)
                {
                    rotate.SetValue(true, true);
                }
                break;
        }
    }
}
