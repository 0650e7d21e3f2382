/*
 * Builds a side panel with two tabs: one lists undo/redo actions and the other lists project
 * backups to restore. Init builds the elements once from UXML templates and registers the panel
 * with a UITScreenAreaController, so showing it hides the other registered windows. Project-change
 * events rebuild the backup list only while the panel is attached, and UndoRedo's update event
 * rebuilds the action list, reusing buttons keyed by command. Clicking an action turns its list
 * position into a count of undo or redo steps. Clicking a backup passes its file to
 * CreateTypalRoomFromLot, and "restore current" goes back to the temporary backup taken when the
 * list was rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Debug = UnityEngine.Debug;
using static FUtilities;
/// <summary>
/// A window that UITScreenAreaController can hide when another registered window is shown.
/// </summary>
public interface IScreenAreaWindow
{
    public void HideWindow();
}

public class UITProjectActionsPanel : IScreenAreaWindow
{
    private VisualElement parent;

    private VisualElement main;
    private VisualElement actionsBlok;
    private VisualElement restoreBlok;
    private VisualElement actionsToggle;
    private VisualElement restoreToggle;
    private VisualElement actionsListRoot;
    private VisualElement restoreListRoot;
    private UITScreenAreaController _leftScreenAreaController;
    private ProjectEventsSubscriber flatSubscriber;
    private int currentView; // 0 - actions, 1 - restore
    
    /// <summary>
    /// Number of distinct redo entries at the last rebuild; OnApplyUR subtracts a button's position
    /// from it to get a step count.
    /// </summary>
    private int currentURIndex;
    /// <summary>
    /// Command-to-button map, replaced on every rebuild so that buttons for commands gone from both
    /// lists can be detached.
    /// </summary>
    private Dictionary<ICommand, VisualElement> urList;
    /// <summary>
    /// Restore buttons mapped to their backups; the keys are detached from the hierarchy when the
    /// list is rebuilt.
    /// </summary>
    private Dictionary<VisualElement, BackupFile> restoreList;
    /// <summary>
    /// Highlighted button of the last applied backup; cleared on rebuild and by "restore current".
    /// </summary>
    private VisualElement currentAppliedBackupButton;
    public void HideWindow()
    {
        Show(false);
    }
    
    /// <summary>
    /// Leaves main null, so Show returns at once and the panel never appears.
    /// </summary>
    public UITProjectActionsPanel()
    {
    }

    public UITProjectActionsPanel(VisualElement _parent, UITScreenAreaController leftScreenAreaController)
    {
        parent = _parent;
        _leftScreenAreaController = leftScreenAreaController;
        Init();
    }
    
    /// <summary>
    /// The panel counts as shown while main is attached; Show(false) detaches it.
    /// </summary>
    private bool IsShowed => main.parent != null;

    public void Show(bool _show)
    {
        if (main == null) return;
        
        if (_show)
        {
            flatSubscriber.Subscribe();
            // Hides every other registered window; this panel is skipped by reference comparison.
            _leftScreenAreaController.HideAllEcept(this);
            parent?.Add(main);
            // Each show rebuilds the backup list, which also takes a fresh temporary backup of the
            // project.
            UpdateRestoreList(flatSubscriber.CurrentProject);
        }
        else
        {
            main.RemoveFromHierarchy();
            // OnCurrentProjectChange also checks IsShowed, so a change while hidden does not
            // rebuild the list.
            flatSubscriber.Unsubscribe();
        }
    }

    private void OnCurrentProjectChange(Project project)
    {
        if (IsShowed)
            UpdateRestoreList(project);
    }
    
    private void CloseThis()
    {
        Show(false);
        // Only the close button cleans the temporary backup; being hidden by another window
        // through HideWindow leaves it in place.
        BackupManager.CleanTemporaryBackupProject();
    }

    private void Init()
    {
        _leftScreenAreaController.RegistryWindow(this);
        currentView = 0;

        main = UXMLElements.DefaultElements.actionsPanel.Instantiate().Q<VisualElement>("RootPanel");
        actionsBlok = main.Q<VisualElement>("ActionsBlok");
        restoreBlok = main.Q<VisualElement>("RestoreBlok");

        var bottomParent = main.Q<VisualElement>("TopParent");
        actionsToggle = bottomParent.Q<VisualElement>("ActionsToggle");
        actionsToggle.AddManipulator(new Clickable(() =>
        {
            currentView = 0;
            SwitchView();
        }));
        actionsToggle.Q<Label>().BindLabel("activity");

        restoreToggle = bottomParent.Q<VisualElement>("RestoreToggle");
        restoreToggle.AddManipulator(new Clickable(() =>
        {
            currentView = 1;
            SwitchView();
        }));
        restoreToggle.Q<Label>().BindLabel("autosave");
        
        bottomParent.Q<PIconButton>().clicked += CloseThis;

        // The subscriber is created once, and Subscribe runs before the panel is attached, so the
        // IsShowed check guards early events.
        if(flatSubscriber == null)
            flatSubscriber = new ProjectEventsSubscriber(OnCurrentProjectChange, null, null, null, null, null);
        
        flatSubscriber.Subscribe();
        
        InitActions();
        InitRestore();
        
        // Applies the initial state: actions tab highlighted and its block visible.
        SwitchView();
    }

    private void SwitchView()
    {
        actionsToggle.EnableInClassList("replace-cat-toggle-active", currentView == 0);
        restoreToggle.EnableInClassList("replace-cat-toggle-active", currentView == 1);
        actionsBlok.SetVisible(currentView == 0);
        restoreBlok.SetVisible(currentView == 1);
    }

    #region Actions
    private void InitActions()
    {
        actionsListRoot = actionsBlok.Q<VisualElement>("ActionsListRoot");
        actionsListRoot.Q<VisualElement>("EmptyList").Q<Label>("caption").BindLabel("no previous actions");
        
        // The action list stays updated from UndoRedo events even while the panel is hidden.
        UndoRedo.OnUpdateURList += UpdateURList;
        UpdateURList();
    }
    
    private void UpdateURList()
    {
        UpdateURList(UndoRedo.GetUndoList(), UndoRedo.GetRedoList());
    }

    void UpdateURList(List<ICommand> _undoList, List<ICommand> _redoList)
    {
        // If either list is null, the current buttons are left as they are.
        if (_undoList == null || _redoList == null) return;
        if (urList == null) urList = new Dictionary<ICommand, VisualElement>();

        Dictionary<ICommand, VisualElement> newList = new Dictionary<ICommand, VisualElement>();
        VisualElement button = null;
        // Redo entries come first and undo entries after, and each button is moved to the end.
        // With redo [R1,R2] and undo [U1,U2,U3], insertion order is R1,R2,U1,U2,U3 and
        // currentURIndex is 2. A command listed twice keeps one button and one entry.
        for (int i = 0; i < _redoList.Count; i++)
        {
            if (urList.ContainsKey(_redoList[i]))
                button = urList[_redoList[i]];
            else
                button = CreateActionButton(_redoList[i]);
            
            button.EnableInClassList("ur-button-active", false);
            button.EnableInClassList("ur-button-inactive", true);
            if(!newList.ContainsKey(_redoList[i])) 
                newList.Add(_redoList[i], button);
            
            button.BringToFront();
        }

        currentURIndex = newList.Count;

        for (int i = 0; i < _undoList.Count; i++)
        {
            if (urList.ContainsKey(_undoList[i]))
                button = urList[_undoList[i]];
            else
                button = CreateActionButton(_undoList[i]);
            
            // The first undo entry is the current state, so it alone is marked active.
            button.EnableInClassList("ur-button-active", i == 0);
            button.EnableInClassList("ur-button-inactive", false);
            if(!newList.ContainsKey(_undoList[i])) 
                newList.Add(_undoList[i], button);
            
            button.BringToFront();
        }
        
        // Buttons whose commands are in neither list are detached; reused ones stay in place.
        foreach(var key in urList.Keys)
            if(!newList.ContainsKey(key)) urList[key].RemoveFromHierarchy();

        urList = newList;
        
        actionsListRoot.Q<VisualElement>("EmptyList").SetVisible(urList.Count == 0);
    }

    VisualElement CreateActionButton(ICommand _command)
    {
        var button = UXMLElements.DefaultElements.urButton.Instantiate().Q<VisualElement>("RootElement");
        button.Q<Label>("actionName").text = _command.Message;
        button.Q<Label>("time").text = _command.TimeString;

        // The closure captures the button itself, so its position is looked up at click time,
        // after any later rebuilds.
        button.AddManipulator(new Clickable((()=> OnApplyUR(button))));
        
        actionsListRoot.Add(button);
        return button;
    }
    void OnApplyUR(VisualElement _el)
    {
        // Uses the example above: U1 at index 2 gives 0 and does nothing, U3 at index 4 gives -2
        // and undoes two steps, and R1 at index 0 gives 2 and redoes two steps.
        int i = currentURIndex - urList.Values.ToList().IndexOf(_el);
        if (i > 0) CommonHelper.RunCoroutine(UndoRedo.Redo(Mathf.Abs(i)));
        else if(i < 0) CommonHelper.RunCoroutine(UndoRedo.Undo(Mathf.Abs(i)));
    }
    
    #endregion
    
    #region Restore

    private void InitRestore()
    {
        restoreListRoot = restoreBlok.Q<VisualElement>("RestoreListRoot");
        var button = restoreBlok.Q<VisualElement>("RestoreButton").Q<VisualElement>("Button");
        button.Q<Label>().BindLabel("restore current");
        button.AddManipulator(new Clickable(RestoreCurrentProject));
    }

    private void RestoreCurrentProject()
    {
        BackupManager.RestoreFromTemporaryBackupProject();
        // After returning to the temporary backup, no backup button stays highlighted.
        currentAppliedBackupButton?.EnableInClassList("restore-button-big-active", false);
        currentAppliedBackupButton = null;
    }
    
    private void OnApplyBackup(BackupFile bk)
    {
        // The Backuping flag stays set while the room is built and is cleared in the callback
        // passed with the coroutine.
        URGui.Backuping = true;
        CommonHelper.RunCoroutine(EndDragLotFunctions.handler.CreateTypalRoomFromLot(bk.file, false, ProjectsManager.CurrentFlat.substrates), () =>
        {
            URGui.Backuping = false;
        });
    }

    void UpdateRestoreList(Project project)
    {
        // Old restore buttons are detached before the map is replaced.
        if (restoreList != null)
        {
            foreach (var key in restoreList.Keys)
                key.RemoveFromHierarchy();
        }

        currentAppliedBackupButton = null;
        restoreList = new Dictionary<VisualElement, BackupFile>();

        // A null project leaves the list empty, and no temporary backup is taken.
        if (project == null) return;
        BackupManager.CreateTemporaryBackupProject(project);
        
        CommonHelper.RunCoroutine( 
            BackupManager.UpdateBackups(project.ProjectId, backups =>
        {
            // Buttons are added only when the backups arrive; a null result leaves the list empty.
            if(backups == null) return;
            foreach (var back in backups)
                restoreList.Add(CreateRestoreButton(back, restoreListRoot), back);
        }));
    }

    VisualElement CreateRestoreButton(BackupFile bk, VisualElement _parent)
    {
        var button = UXMLElements.DefaultElements.restoreButtonBig.Instantiate().Q<VisualElement>("RootElement");
        // Local backups get a translated prefix before their caption.
        button.Q<Label>().text = bk.isLocal ? LanguageManager.GetTranslateWord("on pc") + " " + bk.caption: bk.caption;
        
        _parent.Add(button);
        // Each new button goes to the front of the list, so the last backup in the sequence
        // appears first.
        button.SendToBack();

        button.AddManipulator(new Clickable((() =>
        {
            OnApplyBackup(bk);
            // Only one backup button stays highlighted at a time: the previous one is cleared
            // before the clicked one is marked.
            currentAppliedBackupButton?.EnableInClassList("restore-button-big-active", false);
            currentAppliedBackupButton = button;
            currentAppliedBackupButton?.EnableInClassList("restore-button-big-active", true);
        })));
        
        if (!string.IsNullOrEmpty(bk.thumb))
            CommonHelper.RunCoroutine(LoadManager.LoadGUITexture(bk.thumb, (_t)=>
            {
                if (button != null)
                    button.style.backgroundImage = _t as Texture2D;
            }, true));
        
        return button;
    }
    
    #endregion
}

















/// <summary>
/// Keeps the registered windows so that showing one hides the rest.
/// </summary>
public class UITScreenAreaController
{
    private List<IScreenAreaWindow> windows;

    public void RegistryWindow(IScreenAreaWindow window)
    {
        if(windows == null) windows = new List<IScreenAreaWindow>();
        windows.AddIfNotContains(window);
    }

    public void HideAllEcept(IScreenAreaWindow window)
    {
        // If nothing has been registered, there is nothing to hide.
        if (windows == null) return;

        foreach (var a in windows)
        {
            if(a != window)
                a.HideWindow();
        }
    }
}
