using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The undo/redo history of the current project. Actions are done first and then inserted as commands;
/// Undo runs the latest commands' UnExecute and Redo runs their Execute again, as coroutines.
/// </summary>
public static class UndoRedo
{
    /// <summary>Called after the lists of undo and redo commands changed.</summary>
    public static Action OnUpdateURList;
    /// <summary>Called with every command inserted, undone or redone.</summary>
    public static Action<ICommand> onURAction;
    /// <summary>Commands remember the camera view and go back to it when undone or redone.</summary>
    public static bool saveCameraPositionOnUndo = true;
    /// <summary>New commands are kept only while enabled.</summary>
    public static bool Enabled = true;

    public static UndoRedoStack CurrentStack { get; private set; }

    public static void SetCurrentUndoRedoStack(UndoRedoStack stack)
    {
        CurrentStack = stack;
        // Presses queued for the old stack must not run on the new one.
        pending.Clear();
        OnUpdateURList?.Invoke();
    }

    public static bool Processing { get { return CurrentStack != null && CurrentStack.Processing; } }

    public static int UndoCount { get { return CurrentStack == null ? 0 : CurrentStack.undo.Count; } }

    public static int RedoCount { get { return CurrentStack == null ? 0 : CurrentStack.redo.Count; } }

    /// <summary>Undo commands, the latest first.</summary>
    public static List<ICommand> GetUndoList()
    {
        // A Stack enumerates from its top, so the copy lists the latest command first.
        return CurrentStack == null ? new List<ICommand>() : new List<ICommand>(CurrentStack.undo);
    }

    /// <summary>Redo commands, the farthest first and the next one to redo last.</summary>
    public static List<ICommand> GetRedoList()
    {
        List<ICommand> list = CurrentStack == null ? new List<ICommand>() : new List<ICommand>(CurrentStack.redo);
        // The redo stack's top is the next one to redo, so reversing puts it last.
        list.Reverse();
        return list;
    }

    /// <summary>Keeps a command of an action just done; the redo list is dropped. Ignored while disabled or while undoing/redoing.</summary>
    public static void InsertIntoUndoRedo(ICommand command)
    {
        if (command == null || !Enabled || CurrentStack == null || CurrentStack.Processing)
            return;
        CurrentStack.undo.Push(command);
        // A new action starts a fresh branch of history, so commands undone before it can no
        // longer be redone.
        CurrentStack.redo.Clear();
        onURAction?.Invoke(command);
        OnUpdateURList?.Invoke();
    }

    public static void Clear()
    {
        CurrentStack?.Clear();
        OnUpdateURList?.Invoke();
    }

    public static IEnumerator Undo(int count = 1)
    {
        yield return Run(count, true);
    }

    public static IEnumerator Redo(int count = 1)
    {
        yield return Run(count, false);
    }

    /// <summary>Presses of undo (true) and redo (false) not yet done: those made while a step runs wait for it, in order.</summary>
    static readonly Queue<bool> pending = new Queue<bool>();

    static IEnumerator Run(int count, bool undo)
    {
        // The stack is fixed here; if another stack becomes current while a step yields, the loop
        // stops.
        UndoRedoStack stack = CurrentStack;
        if (stack == null)
            yield break;
        // A count of zero or less queues nothing.
        for (int i = 0; i < count; i++)
            pending.Enqueue(undo);
        // the run under way does this press after its own
        if (stack.Processing)
            yield break;
        stack.Processing = true;
        while (pending.Count > 0 && CurrentStack == stack)
        {
            undo = pending.Dequeue();
            Stack<ICommand> from = undo ? stack.undo : stack.redo;
            Stack<ICommand> to = undo ? stack.redo : stack.undo;
            // A press with nothing to undo or redo is skipped and does not stop the presses after
            // it.
            if (from.Count == 0)
                continue;
            // a command that throws stays where it was, and the presses after it are not done
            ICommand command = from.Peek();
            // Peek, not Pop: the command moves to the other stack only after it finished without
            // throwing.
            yield return Guarded(undo ? command.UnExecute() : command.Execute());
            if (failed)
            {
                pending.Clear();
                break;
            }
            to.Push(from.Pop());
            onURAction?.Invoke(command);
            // the 3D view is built again for the plan it changed, before the next command works in it
            if (ChangesPlan(command) && URGui.in3D && URGui.handler != null)
                yield return Guarded(URGui.handler.Rebuild3D());
        }
        // Reset on every way out (queue drained, failure or stack switched), or later presses
        // would only queue.
        stack.Processing = false;
        OnUpdateURList?.Invoke();
    }

    /// <summary>
    /// A command that changes the 2D plan (its own sType, a floor's points, walls and rooms, or such a command in a
    /// list) leaves the 3D view behind: its objects (a room's, a wall's) are those of the plan before.
    /// </summary>
    static bool ChangesPlan(ICommand command)
    {
        // Recurses into nested lists, so one plan change anywhere in a list rebuilds the 3D view.
        return command.sType == UndoRedoStateType.o2d || command is URFloorConstructChange
            || command is URList list && list.commands != null && Array.Exists(list.commands, ChangesPlan);
    }

    static bool failed;

    /// <summary>
    /// Runs a routine with the routines it yields, as the player runs a coroutine, but an exception (logged) ends only
    /// this routine and sets failed, so that Run goes on to keep its stack right.
    /// </summary>
    static IEnumerator Guarded(IEnumerator routine)
    {
        // The flag is shared and reset per routine, so Run reads it right after each Guarded call.
        failed = false;
        Stack<IEnumerator> running = new Stack<IEnumerator>();
        running.Push(routine);
        // After a throw, the routines that yielded down to the thrower are dropped too, not
        // resumed.
        while (running.Count > 0 && !failed)
        {
            bool moved = false;
            try { moved = running.Peek().MoveNext(); }
            catch (Exception e) { Debug.LogException(e); failed = true; }
            // A finished nested routine is popped, and its parent goes on at its next MoveNext.
            if (failed || !moved)
                running.Pop();
            else if (running.Peek().Current is IEnumerator nested)
                running.Push(nested);
            else
                yield return running.Peek().Current;
        }
    }

    /// <summary>Objects that are restored without a catalogue lot (drawings, groups, sizes).</summary>
    public static bool CanBeWithoutLot(string type)
    {
        return type == typeof(GroupControl).ToString()
            || type == typeof(PolyLineControl).ToString()
            || type == typeof(LabelControl).ToString()
            || type == typeof(NoteObject).ToString()
            || type == typeof(DimensionLine).ToString()
            || type == typeof(DrawedTable).ToString()
            || type == typeof(PolygonalChain).ToString()
            || type == typeof(Figure2D).ToString()
            || type == typeof(SimpleSizeDrawer).ToString()
            || type == typeof(PanoramaControl).ToString();
    }

    /// <summary>
    /// Creates an empty plan object of the named type with the given id on the floor, for a command to restore
    /// its state into. A window or door needs the wall named in its state: when that wall is gone, nothing is
    /// created, the wall id goes to errors and invalidParent stays null.
    /// </summary>
    public static POPObject CreatePOPObjectByStringType(string type, Floor floor, int id, Lot lot, string state, ref List<string> errors, ref UFWallsPlan invalidParent)
    {
        // A missing floor gives null with nothing added to errors.
        if (floor == null)
            return null;
        if (type == typeof(UFWindow).ToString() || type == typeof(UFDoor).ToString())
        {
            Hashtable h = JSON.JsonDecodeH(state);
            List<string> ids = new List<string>();
            bool isWindow = type == typeof(UFWindow).ToString();
            FSWindow fsWindow = isWindow ? new FSWindow(h, ref ids, ref ids) : null;
            FSDoor fsDoor = isWindow ? null : new FSDoor(h, ref ids, ref ids);
            // Only the wall id of the parsed state is used here; the hole keeps its own state
            // object.
            int wallId = isWindow ? fsWindow.wallId : fsDoor.wallId;
            UFWallsPlan wall = floor.GetWall(wallId);
            if (wall == null)
            {
                // Errors may be null, and then the missing wall is not reported.
                errors?.Add(wallId.ToString());
                return null;
            }
            if (isWindow)
                return HoleManager.CreateWindow(id, wall, fsWindow);
            return HoleManager.CreateDoor(id, wall, fsDoor);
        }
        if (type == typeof(FurnitureControl).ToString()) return floor.AddFurniture(lot, true, id);
        if (type == typeof(LightSourceControl).ToString()) return floor.AddLightSource(lot, id);
        if (type == typeof(ContourControl).ToString()) return floor.AddContourElement(lot, id);
        if (type == typeof(AdvContour).ToString()) return floor.AddAdvancedContour(lot, id);
        if (type == typeof(RoofObject).ToString()) return floor.AddRoof(lot, id);
        if (type == typeof(LabelControl).ToString()) return floor.AddLabel(lot, id);
        if (type == typeof(GroupControl).ToString()) return floor.AddGroup(id);
        if (type == typeof(PolyLineControl).ToString()) return floor.AddPolyLine(id);
        if (type == typeof(NoteObject).ToString()) return floor.AddNoteObject(id);
        if (type == typeof(DimensionLine).ToString()) return floor.AddDimensionLine(id);
        if (type == typeof(DrawedTable).ToString()) return floor.AddDrawedTable(id);
        if (type == typeof(PolygonalChain).ToString()) return floor.AddPolygonalChain(id);
        if (type == typeof(Figure2D).ToString()) return floor.AddFigure2D(id);
        if (type == typeof(SimpleSizeDrawer).ToString()) return floor.AddSSize(id);
        // A panorama belongs to the floor's flat, not to the floor itself.
        if (type == typeof(PanoramaControl).ToString()) return floor.myFlat.AddPanorama(id);
        // Any other type is logged and gives null, so callers must handle a null object.
        Debug.LogWarningFormat("UndoRedo: can't restore an object of type {0}", type);
        return null;
    }
}
