/*
 * A small pop-up with two choices for one object type: show only this type in the scene, or show
 * everything except it. ShowActions stores the two callbacks and then initialises and shows the
 * window. Init wires each button once. A click runs its callback and then closes the window.
 */
using System;
using UnityEngine.UIElements;

public class UITObjFiltersActionsWindow : ActionsWindow {

    private Action onShowThis;
    private Action onExceptThis;

    /// <summary>
    /// The callbacks are stored before Init and Show, so they are replaced on each call even though
    /// the buttons are wired only once.
    /// </summary>
    public void ShowActions(Action _onShowThis, Action _onExceptThis) {
        onShowThis = _onShowThis;
        onExceptThis = _onExceptThis;
        Init(UXMLElements.DefaultElements.objFiltersActionWindow);
        Show();
    }

    /// <summary>
    /// The inited guard keeps repeated ShowActions calls from adding a second Clickable to the same
    /// buttons.
    /// </summary>
    public override void Init(VisualTreeAsset _vta) {
        if (inited)
            return;
        base.Init(_vta);
        UITTranslationsManager.BindLabel(window.Q<VisualElement>("CaptionBlok").Q<Label>(), "Hide/Show in the scene");
        window.Q<VisualElement>("ShowTypeButton").AddManipulator(new Clickable(ShowThisType));
        UITTranslationsManager.BindLabel(window.Q<VisualElement>("ShowTypeButton").Q<Label>(), "all objects of this type");
        window.Q<VisualElement>("ExcludeTypeButton").AddManipulator(new Clickable(ShowAllExceptThis));
        UITTranslationsManager.BindLabel(window.Q<VisualElement>("ExcludeTypeButton").Q<Label>(), "all objects except this type");
        inited = true;
    }

    /// <summary>
    /// The callback is null-conditional, so the click still closes the window if no callback was
    /// given.
    /// </summary>
    private void ShowThisType() {
        onShowThis?.Invoke();
        OnClose();
    }
    private void ShowAllExceptThis() {
        onExceptThis?.Invoke();
        OnClose();
    }
}
