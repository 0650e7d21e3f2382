/*
 * Once the document root has a real layout, selects index 2 in the group named Group, then
 * subscribes to its changes and logs when the selection becomes empty.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class TestToggleGroupWindow : MonoBehaviour
{
    [SerializeField] private UIDocument uiDocument;
    private bool inited = false;

    private void OnEnable()
    {
        uiDocument.rootVisualElement.RegisterCallback<GeometryChangedEvent>(InitElements);
    }
    private void InitElements(GeometryChangedEvent ev)
    {
        if (inited)
        {
            return;
        }
        // Ignores geometry events that arrive before the root has a width, so the group is set up
        // only after layout.
        if(ev.newRect.width<=0)
        {
            return;
        }
        var group = uiDocument.rootVisualElement.Q<PToggleGroupElement>("Group");
        
        group.SetValue(2);

        group.onValueChanged += OnTGChange;
        inited = true;
    }
    private void OnTGChange(int index)
    {
        if(index == -1)
        {
            DevDebug.Log("OnTGChange");
        }
    }
}
