/*
 * Demo handler captioned Demo whose menu adds three toggles that only log their new values when
 * changed.
 */
using UnityEngine.UIElements;

public class DemoContextHandler : BaseContextHendler
{
    public override string Caption => "Demo";

    public override void Init(POPObject pobj, VisualElement rootVisualElement)
    {
        // Base setup with the object and root element runs before the toggles are added.
        base.Init(pobj, rootVisualElement);

        AddToggle("tg_name1", "Label 1", val =>
        {
            DevDebug.Log($"On val1 change: {val}");
        });
        AddToggle("tg_name2", "Label 2", val =>
        {
            DevDebug.Log($"On val2 change: {val}");
        });
        AddToggle("tg_name3", "Label 3", val =>
        {
            DevDebug.Log($"On val3 change: {val}");
        });
    }
}
