/*
 * Toggle logic wrapped around an existing or newly instantiated visual element rather than being
 * one itself. Every Value assignment calls UpdateState, which raises onChangeState, so subclasses
 * or listeners can restyle. onValueChanged is reserved for user clicks and explicit SetValue
 * requests.
 */
using System;
using UnityEngine.UIElements;
using UnityEngine;

public class PToggleController: IToggle
{
    public Action<bool> onValueChanged;
    public Action onChangeState;

    protected bool m_value;
    public VisualElement main;

    public bool Value
    {
        get => m_value;
        set
        {
            m_value = value;
            UpdateState();
        }
    }

    /// <summary>
    /// Instantiates the asset, takes its "RootElement" and adds it to the parent. The initial value
    /// goes into m_value directly, so onChangeState is not raised at setup.
    /// </summary>
    public virtual void Init(VisualElement _parent, VisualTreeAsset _myAsset, bool _val = false, Action<bool> _onValueChanged = null)
    {
        main = _myAsset.Instantiate().Q<VisualElement>("RootElement");
        _parent.Add(main);
        m_value = _val;
        onValueChanged += _onValueChanged;
        main.AddManipulator(new Clickable(OnChange));
    }

    public virtual void Init(VisualElement _main, bool _val = false, Action<bool> _onValueChanged = null)
    {
        main = _main;
        m_value = _val;
        onValueChanged += _onValueChanged;
        main.AddManipulator(new Clickable(OnChange));
    }


    /// <summary>
    /// Adds to the existing callbacks; it does not replace them.
    /// </summary>
    public void SetValueChangedCallback(Action<bool> callback)
    {
        onValueChanged += callback;
    }

    public void SetValue(bool val, bool callOnValueChageEvent = false)
    {
        Value = val;
        if (callOnValueChageEvent)
            onValueChanged?.Invoke(val);
    }

    /// <summary>
    /// Skips onValueChanged only. onChangeState still fires through the Value setter.
    /// </summary>
    public virtual void SetValueWithoutNotify(bool _value)
    {
        Value = _value;
    }


    /// <summary>
    /// Click handler: flips the value, which raises onChangeState, then reports the new value
    /// through onValueChanged.
    /// </summary>
    protected void OnChange()
    {
        Value = !m_value;
        onValueChanged?.Invoke(m_value);
    }

    public virtual void UpdateState()
    {
        onChangeState?.Invoke();
    }
}
