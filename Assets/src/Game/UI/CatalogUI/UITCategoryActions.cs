/*
 * Shows the category actions menu. ShowActions stores the rename, delete, share, unshare and close
 * callbacks along with the catalog settings, builds the window on first use, and shows Share and
 * UnShare only when their callbacks were given. Each button handler runs its callback and then
 * closes the menu. Closing runs onClose before the base close.
 */
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;


public class UITCategoryActions : ActionsWindow
{
    System.Action renameAction, moveAction, deleteAction, onClose, onShare, onUnshare;

    public void ShowActions(System.Action _onRename, System.Action _onMove, System.Action _onDelete, System.Action _onClose, UITCatalogSettings _catSettings, System.Action _onShare = null, System.Action _onUnShare = null)
    {
        renameAction = _onRename;
        moveAction = _onMove;
        deleteAction = _onDelete;
        onClose = _onClose;
        catSettings = _catSettings;
        onShare = _onShare;
        onUnshare = _onUnShare;
        // After the first call Init returns at once, so later menus reuse the same window and
        // buttons, and only the callbacks stored above change.
        Init(UXMLElements.DefaultElements.categoryMenu);
        window.Q<VisualElement>("ShareButton").SetVisible(onShare != null);
        window.Q<VisualElement>("UnShareButton").SetVisible(onUnshare != null);
        Show(true);
    }
    public override void Init(VisualTreeAsset _vta)
    {
        // The guard stops the manipulators from being added again on every ShowActions, which
        // would make one click run a handler several times.
        if (inited)
            return;
        base.Init(_vta);
        window.Q<VisualElement>("RenameButton").AddManipulator(new Clickable(Rename));
        window.Q<VisualElement>("RenameButton").Q<Label>().BindLabel("rename");
        window.Q<VisualElement>("DeleteButton").AddManipulator(new Clickable(Delete));
        window.Q<VisualElement>("DeleteButton").Q<Label>().BindLabel("42_delete");
        window.Q<VisualElement>("ShareButton").AddManipulator(new Clickable(Share));
        window.Q<VisualElement>("ShareButton").Q<Label>().text = LanguageManager.GetTranslateWord("publish");
        window.Q<VisualElement>("UnShareButton").AddManipulator(new Clickable(UnShare));
        window.Q<VisualElement>("UnShareButton").Q<Label>().text = LanguageManager.GetTranslateWord("unpublish");
        window.Q<VisualElement>("CaptionBlok").Q<Label>().BindLabel("actions");
        inited = true;
    }
    void Rename()
    {
        renameAction?.Invoke();
        OnClose();
    }

    void Move()
    {
        moveAction?.Invoke();
        OnClose();
    }

    void Delete()
    {
        deleteAction?.Invoke();
        OnClose();
    }
    void Share()
    {
        onShare?.Invoke();
        OnClose();
    }
    void UnShare()
    {
        onUnshare?.Invoke();
        OnClose();
    }

    /// <summary>
    /// Every action handler ends here, so the caller's close callback runs after each action as
    /// well as on a plain close, and always before the base hides the window.
    /// </summary>
    public override void OnClose()
    {
        onClose?.Invoke();
        base.OnClose();
    }
}
