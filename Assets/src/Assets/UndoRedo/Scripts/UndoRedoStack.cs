using System.Collections.Generic;

/// <summary>
/// The undo and redo commands of one project (or of an editor that has its own history).
/// </summary>
public class UndoRedoStack
{
    /// <summary>
    /// Last pushed is first popped, so Peek and Pop give the most recent command.
    /// </summary>
    public readonly Stack<ICommand> undo = new Stack<ICommand>();
    public readonly Stack<ICommand> redo = new Stack<ICommand>();
    /// <summary>Commands of this history remember the camera view (project histories do, editors' do not).</summary>
    public readonly bool keepCameraPositions;

    /// <summary>An undo or redo of this history is running.</summary>
    public bool Processing { get; set; }

    public UndoRedoStack(bool _keepCameraPositions)
    {
        keepCameraPositions = _keepCameraPositions;
    }

    /// <summary>
    /// Empties both histories; Processing and keepCameraPositions are left unchanged.
    /// </summary>
    public void Clear()
    {
        undo.Clear();
        redo.Clear();
    }
}
