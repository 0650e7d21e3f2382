/*
 * Builds a three-choice popup from a UXML tree and wires each clickable element to report a
 * numeric type through onChooseType, then close the window. The codes are 0 for
 * "objectsandmaterials", 1 for "objects" and 2 for "materials". Init does this setup once, guarded
 * by the inherited inited flag, and binds each caption to a translation key so the text follows
 * language changes.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UITSpecificationButtonsWindow : ActionsWindow
{
    private VisualElement addObjects;
    private VisualElement addMaterials;
    private VisualElement addAll;

    public System.Action<int> onChooseType;

    public override void Init(VisualTreeAsset _vta)
    {
        if (inited)
            return;
        base.Init(_vta);
        UITTranslationsManager.BindLabel(main.Q<VisualElement>("CaptionBlok").Q<Label>(), "77_add");
        addObjects = main.Q<VisualElement>("objects");
        addObjects.AddManipulator(new Clickable(() => { OnChooseType(1); }));
        UITTranslationsManager.BindLabel(addObjects.Q<Label>("caption"), "107_objects");

        addAll = main.Q<VisualElement>("objectsandmaterials");
        addAll.AddManipulator(new Clickable(() => { OnChooseType(0); }));
        UITTranslationsManager.BindLabel(addAll.Q<Label>("caption"), "objects and materials");

        addMaterials = main.Q<VisualElement>("materials");
        addMaterials.AddManipulator(new Clickable(() => { OnChooseType(2); }));
        UITTranslationsManager.BindLabel(addMaterials.Q<Label>("caption"), "materials");        
    }

    private void OnChooseType(int _type)
    {
        // The listener gets the code before OnClose runs; with no listener, a click only closes
        // the window.
        onChooseType?.Invoke(_type);
        OnClose();
    }
}
