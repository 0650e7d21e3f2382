using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of every undo/redo command. A command is made after its action is done and is kept by UndoRedo:
/// Execute does the action again (redo), UnExecute takes it back (undo). The base remembers the project,
/// the floor and the camera view of the moment the command was made.
/// </summary>
public abstract class ICommand
{
    /// <summary>Floor the command works on (-1 when it works on the whole flat).</summary>
    public int floorId;
    /// <summary>Project the command was made in.</summary>
    public string projectId;
    /// <summary>Which views the command's state lives in.</summary>
    public UndoRedoStateType sType = UndoRedoStateType.b2d3d;
    /// <summary>What has to be updated after the command runs.</summary>
    public UpdateType uType = UpdateType.UpdateAll;
    /// <summary>May run side by side with the other commands of a URList.</summary>
    public bool canBeParraleled;
    /// <summary>When the command was made.</summary>
    public DateTime time = DateTime.Now;
    /// <summary>Camera view when the command was made; null when not kept.</summary>
    public CamPoint camPoint;

    protected ICommand()
    {
        Project project = ProjectsManager.CurrentProject;
        // With no current project the id is empty, and MyFloor then searches the flat that is
        // current at run time.
        projectId = project?.ProjectId ?? string.Empty;
        Floor floor = project?.Flat?.currentFloor;
        floorId = floor != null ? floor.id : -1;
        // A view is kept only when both the global switch and the current stack ask for it.
        if (UndoRedo.saveCameraPositionOnUndo && UndoRedo.CurrentStack != null && UndoRedo.CurrentStack.keepCameraPositions)
            camPoint = CamPoint.FromCurrentCamera();
    }

    /// <summary>Id of the plan object the command is about (0 when none).</summary>
    public virtual int objId { get { return 0; } }

    /// <summary>Text shown in the list of actions.</summary>
    public virtual string Message { get { return string.Empty; } }

    /// <summary>Time the command was made, as the list of actions shows it.</summary>
    public string TimeString { get { return time.ToString("HH:mm:ss"); } }

    /// <summary>Floor of the command in its project (null when the project or floor is gone).</summary>
    public Floor MyFloor
    {
        get
        {
            // An empty project id means the current flat; any other id finds that project's flat,
            // so a command can reach its floor after the current project changes.
            Flat flat = string.IsNullOrEmpty(projectId) ? ProjectsManager.CurrentFlat : ProjectsManager.GetFlatByProjectId(projectId, true);
            return flat?.GetFloor(floorId);
        }
    }

    /// <summary>Redo: the base moves the camera back to where the action was done.</summary>
    public virtual IEnumerator Execute()
    {
        // The wait comes before the camera move, so the camera goes back only once the models it
        // should show exist.
        yield return AfterStepsBefore();
        yield return MoveCameraToPosition();
    }

    /// <summary>Undo: the base moves the camera back to where the action was done.</summary>
    public virtual IEnumerator UnExecute()
    {
        yield return AfterStepsBefore();
        yield return MoveCameraToPosition();
    }

    /// <summary>A step starts once the steps before it have finished: in 3D, a piece they brought back has its model (a selection takes it).</summary>
    IEnumerator AfterStepsBefore()
    {
        // The wait is checked once a frame and only in 3D; in the 2D view steps follow each other
        // at once.
        while (URGui.in3D && !ReadCreateManager.AllFurnituresLoaded(MyFloor))
            yield return null;
    }

    public virtual IEnumerator MoveCameraToPosition()
    {
        // The camera moves only when the view was kept in the same kind of view (2D or 3D) as now,
        // and only while saving views is still on.
        if (camPoint != null && camPoint.in3D == URGui.in3D && UndoRedo.saveCameraPositionOnUndo)
            yield return URGui.MoveCameraToPos(camPoint);
    }

    /// <summary>Reads the base fields of a command stored as a table.</summary>
    public virtual void Deserialize(Hashtable hashComm)
    {
        // A missing key keeps the value the constructor gave, so an old stored table still reads.
        floorId = CUtility.TryGetInt(hashComm, "floorId", floorId);
        projectId = CUtility.TryGetString(hashComm, "projectId", projectId);
        sType = (UndoRedoStateType)CUtility.TryGetInt(hashComm, "sType", (int)sType);
        uType = (UpdateType)CUtility.TryGetInt(hashComm, "uType", (int)uType);
        canBeParraleled = CUtility.TryGetBool(hashComm, "canBeParraleled", canBeParraleled);
    }
}
