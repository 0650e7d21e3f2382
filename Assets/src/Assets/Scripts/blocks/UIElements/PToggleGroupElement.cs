/*
 * Keeps a single-selection state over the IToggle elements found among this element's descendants,
 * storing the selected index in Value, with -1 meaning none. CheckToggles builds the toggle list
 * lazily and points each toggle's callback at OnToggleValueChange. That handler switches the
 * previous toggle off when another one turns on. Unless AllowSwitchOff is set, it also turns the
 * current toggle back on when that toggle is switched off. SetValue, SwitchOff and AddToggle
 * change the selection from code, and onValueChanged reports the resulting index.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UIElements;
public class PToggleGroupElement : VisualElement
{
    private List<IToggle> toggles;
    public int Value
    {
        get;set;
    }
    public bool AllowSwitchOff { get; set; }
    public Action<int> onValueChanged;
    private void OnGeometryChange(GeometryChangedEvent ev)
    {
        UpdateView();
    }
    /// <summary>
    /// Skipped until the toggle list exists, so no index is reported before the toggles are
    /// discovered.
    /// </summary>
    private void OnValueChange()
    {
        if(toggles == null)
        {
            return;
        }
        onValueChanged?.Invoke(Value);

    }

    public new class UxmlFactory : UxmlFactory<PToggleGroupElement, UxmlTraits>
    {
    }
    public new class UxmlTraits : VisualElement.UxmlTraits
    {
        private UxmlIntAttributeDescription m_Value = new UxmlIntAttributeDescription { name = "Value", defaultValue = 0 };
        /// <summary>
        /// Switching off is allowed by default.
        /// </summary>
        private UxmlBoolAttributeDescription m_AllowSwitchOff = new UxmlBoolAttributeDescription { name = "AllowSwitchOff", defaultValue = true };
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            (ve as PToggleGroupElement).Value = m_Value.GetValueFromBag(bag, cc);
            (ve as PToggleGroupElement).AllowSwitchOff = m_AllowSwitchOff.GetValueFromBag(bag, cc);

            (ve as PToggleGroupElement).RegisterCallback<GeometryChangedEvent>((ve as PToggleGroupElement).OnGeometryChange);
            (ve as PToggleGroupElement).UpdateView();
        }
    }
    private void CheckToggles()
    {
        // The list is rebuilt only when it is missing or empty; callers clear it to force a rescan
        // after the children change.
        if(toggles==null || toggles.Count<=0)
        {
            // Query() with no arguments walks every descendant, so toggles nested at any depth are
            // collected in tree order, and that order defines their indices.
            List<VisualElement> elements = this.Query().ToList();
            if(elements!=null)
            {
                toggles = new List<IToggle>();
                for (int e = 0; e < elements.Count; e++)
                {
                    toggles.AddIfNotNull(elements[e] as IToggle);
                }
            }
            if(toggles!=null)
            {
                foreach(IToggle tg in toggles)
                {
                    tg.SetValueChangedCallback(OnToggleValueChange);
                }
            }
        }
    }
    /// <summary>
    /// Clearing the list forces the next CheckToggles to rescan, and the selection is reset to
    /// none.
    /// </summary>
    public void UpdateToggles()
    {
        toggles?.Clear();
        Value = -1;
    }
    public void UpdateView()
    {
        CheckToggles();
        if(toggles==null)
        {
            return;
        }
        for(int t = 0; t < toggles.Count; t++)
        {
            // Only the toggle at index Value is turned on; when Value is -1 or out of range, every
            // toggle is turned off.
            toggles[t].SetValue(t == Value);
        }
    }
    private void OnToggleValueChange(bool val)
    {
        OnToggleValueChange(val, true);
    }
    private void OnToggleValueChange(bool val, bool callOnValueChageEvent)
    {
        CheckToggles();
        
        // A toggle was switched off. Without AllowSwitchOff, the current toggle is turned back on
        // and no event is sent.
        if(!val)//off
        {
            if (!AllowSwitchOff)
            {
                if (!GetCurrentToggleValue())
                {
                    SetCurrentToggleValue(true);
                }
                return;
            }
            bool anyOn = false;
            for (int t = 0; t < toggles.Count; t++)
            {
                if (toggles[t].Value)
                {
                    anyOn = true;
                    break;
                }                
            }
            // Value becomes -1 only once no toggle is still on.
            if (!anyOn)
            {
                Value = -1;
            }
        }
        else
        {
            // Turns off the previously selected toggle, then takes the lowest-index toggle that is
            // still on. For example, with Value 1 and toggle 3 just turned on, toggle 1 goes off,
            // the scan finds toggle 3, and Value becomes 3.
            SetCurrentToggleValue(false);            
            Value = -1;
            for(int t = 0; t < toggles.Count; t++)
            {
                if (toggles[t].Value)
                {
                    Value = t;
                    break;
                }
            }
            // Makes sure the chosen toggle is shown as on; when Value is -1, both calls do
            // nothing.
            if (!GetCurrentToggleValue())
            {
                SetCurrentToggleValue(true);
            }
        }
        if (callOnValueChageEvent)
        {
            OnValueChange();
        }
    }

    private void SetCurrentToggleValue( bool val)
    {
        CheckToggles();
        // Indices outside the list are ignored, so a Value of -1 changes nothing here.
        if (Value >= 0 && Value < toggles.Count)
        {
            toggles[Value].SetValue(val);
        }
    }
    private bool GetCurrentToggleValue()
    {
        CheckToggles();
        if (Value >= 0 && Value < toggles.Count)
        {
            return toggles[Value].Value;
        }
        return false;
    }
    public void SetValue(int val, bool callOnValueChageEvent = false)
    {
        CheckToggles();
        // An out-of-range index runs the switch-off path and then stores val unchanged, so
        // SetValue(-1) records that nothing is selected.
        if (val < 0 || val>= toggles.Count)
        {
            //reset currents
            SetCurrentToggleValue(false);
            OnToggleValueChange(false, callOnValueChageEvent);
            Value = val;
            return;
        }
            
        toggles[val].SetValue(true);
        // Selecting the index that is already selected only repeats the event, and only if
        // requested.
        if (Value == val)
        {
            if(callOnValueChageEvent)
            {
                OnValueChange();
            }
        }
        else
        {
            // Otherwise the normal switch-on path turns the old toggle off and recomputes Value.
            OnToggleValueChange(true, callOnValueChageEvent);
        }
    }
    public void SwitchOff( bool callOnValueChageEvent = false)
    {
        CheckToggles();
        Value = -1;
        for (int t = 0; t < toggles.Count; t++)
        {
            // The flag is passed on to each toggle, which may then report back through the
            // callback the group registered.
            toggles[t].SetValue(false,callOnValueChageEvent);
        }
    }

    public PToggleContainer AddToggle(VisualTreeAsset _element, bool _value = false)
    {
        // The template's element named RootElement becomes the toggle's content.
        return AddToggle(_element.Instantiate().Q<VisualElement>("RootElement"), _value);
    }
    public PToggleContainer AddToggle(VisualElement _element, bool _value = false)
    {
        PToggleContainer tContainer = new PToggleContainer();
        tContainer.Add(_element);
        tContainer.Init();
        this.Add(tContainer);
        // The list is cleared so that the rescan includes the new container and registers its
        // callback.
        toggles?.Clear();
        CheckToggles();
        if (_value)
        {
            // Selects the new container by its index in the rescanned list, without raising the
            // group event.
            SetValue(toggles.IndexOf(tContainer as IToggle));
        }
        return tContainer;

    }

}
