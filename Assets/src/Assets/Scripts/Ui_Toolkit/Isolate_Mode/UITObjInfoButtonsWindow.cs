/*
 * A small pop-up with information actions for an object: copy its id, copy its name, or open the
 * folder that holds it. Each button runs the matching public callback, if one is set, and then
 * closes the window. Show puts the lot id into the copy-id button's caption before showing.
 */
using UnityEngine.UIElements;

public class UITObjInfoButtonsWindow : ActionsWindow {

    /// <summary>
    /// Callers set these callbacks. A null callback is skipped, and the window still closes.
    /// </summary>
    public System.Action copyName, copyID, showInCat;
    

    public override void Init(VisualTreeAsset _vta) {
        if (inited) return;
        base.Init(_vta);

        UITTranslationsManager.BindLabel(main.Q<VisualElement>("CaptionBlok").Q<Label>(), "information");
        main.Q<VisualElement>("copyidbutton").AddManipulator(new Clickable(() => { copyID?.Invoke(); OnClose(); }));
        var copybutton = main.Q<VisualElement>("copynamebutton");
        copybutton.AddManipulator(new Clickable(() => { copyName?.Invoke(); OnClose(); }));
        UITTranslationsManager.BindLabel(copybutton.Q<Label>("caption"), "copy name");

        var showincat = main.Q<VisualElement>("showincatbutton");
        showincat.AddManipulator(new Clickable(() => { showInCat?.Invoke(); OnClose(); }));
        UITTranslationsManager.BindLabel(showincat.Q<Label>("caption"), "open containing folder");
    }

    /// <summary>
    /// Objects without a lot keep whatever caption the copy-id button already had.
    /// </summary>
    public void Show(POPObject pOPObject) {
        if (pOPObject.lot!=null) {
            main.Q<VisualElement>("copyidbutton").Q<Label>("caption").text = LanguageManager.GetTranslateWord("copy id")+ pOPObject.lot.id;
        }
        
        base.Show();
    }
}
