/*
 * Init stores the object and the UI root that each later toggle is added to, so it has to run
 * before any Add call. AddToggle records every toggle it creates, and Close removes only those
 * recorded toggles from the root and then forgets them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Newtonsoft.Json;
using Unity.VectorGraphics;


public class BaseContextHendler
{
    protected POPObject pobject;
    protected VisualElement rootVisualElement;
    List<VisualElement> elements = new List<VisualElement>();
    public virtual string Caption { get { return ""; } }

    public virtual void Init(POPObject pobj, VisualElement uiDoc)
    {
        pobject=pobj;

        rootVisualElement=uiDoc;
    }

    public virtual void Close() {

        for (int i=0; i<elements.Count; i++) {
            rootVisualElement.Remove(elements[i]);
        }
        elements.Clear();
    }
    protected Toggle AddOptionToggle(string optName)
    {
        Toggle tgl=AddToggle(optName, optName, (evt) =>
                {
                    (pobject as SurfacedObject).SetOption(optName, evt.newValue);
                });

        // SetValueWithoutNotify shows the stored option, or false if it is not set, without firing
        // the callback, so building the panel does not write the option back.
        tgl.SetValueWithoutNotify((pobject as SurfacedObject).GetOption(optName, false));
        return tgl;
    }

    protected Toggle AddToggle(string name, string label, EventCallback<ChangeEvent<bool>> callback=null)
    {
        var wallToggle = new Toggle{name = name};
        wallToggle.label=label;
        if (callback!=null) wallToggle.RegisterValueChangedCallback(callback);
        elements.Add(wallToggle);
        rootVisualElement.Add(wallToggle);
        return wallToggle;
    }
}
