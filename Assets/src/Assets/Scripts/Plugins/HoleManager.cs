/*
 * Builds door and window objects on plan walls and runs the drag loop for a cloned opening. The
 * public overloads work out the wall, either passed in or taken from PlanManager.hoveredWall. They
 * read the lot's SetupBeginOverfloor modifier as the height above the floor and turn a pointer
 * position into a start-point ratio. Each path ends in one of the two id-taking
 * CreateDoor/CreateWindow methods, which build the GameObject, attach the component and register
 * it with the wall. Catalog-driven overloads also record undo commands, may select the new object
 * and start its SetupSets coroutine. A successful creation clears PlanManager.hoveredWall.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class HoleManager
{
    /// <summary>
    /// Coroutine that moves a newly cloned hole with the pointer, one step per frame, until the
    /// user cancels or clicks. Escape or right click destroys the clone. A left click over a
    /// collision also destroys it. A left click anywhere else places it and records an undo entry.
    /// A null hole ends the coroutine at once.
    /// </summary>
    public static IEnumerator DragClonedHole(UFHole hole)
    {
        if (hole == null)
        {
            yield break;
        }
        hole.dragging = true;
        while (true)
        {
            if (InputVCR.handler.GetKeyDown(KeyCode.Escape) || InputVCR.handler.GetMouseButtonDown(1))
            {
                // The object is destroyed only after the frame finishes, so code still running
                // this frame can keep using the hole.
                yield return new WaitForEndOfFrame();
                UnityEngine.Object.Destroy (hole.gameObject);
                yield break;
            }
            else
            {
                hole.DragThis();
                if (InputVCR.handler.GetMouseButtonDown(0))
                {
                    if (hole.collided)
                    {
                        yield return new WaitForEndOfFrame();
                        UnityEngine.Object.Destroy (hole.gameObject);
                        yield break;
                    }
                    else
                    {
                        // If the hole is dropped while not hovered, the shared hoveredHole
                        // reference is cleared so later code does not act on an old target.
                        if (!hole.hovered)
                        {
                            hoveredHole = null;
                        }
                        hole.dragging = false;
                        // Any hole that is not a UFDoor is recorded as a window add.
                        UFDoor door = hole as UFDoor;
                        if (door == null)
                        {
                            UndoRedo.InsertIntoUndoRedo(new URWindowAdd(hole as UFWindow));
                        }
                        else
                        {
                            UndoRedo.InsertIntoUndoRedo(new URDoorAdd(hole as UFDoor));
                        }
                    }
                    // The coroutine waits for the left button to be released before it selects the
                    // hole, so the same click is not read again as a fresh selection.
                    while (InputVCR.handler.GetMouseButton(0))
                    {
                        yield return null;
                    }
                    if (InputVCR.handler.GetMouseButtonUp(0))
                    {
                        // Selection is deferred one more frame after the button-up frame.
                        yield return null;
                        MultiselectManager.Selected = hole;
                    }
                    yield break;
                }
                yield return null;
            }
        }
    }

    public static UFDoor CreateDoor(Lot _lot)
    {
        // Uses the current mouse-ray plane position, the hovered wall (wall is null here) and
        // selects the door after it is created.
        return CreateDoor(_lot, FUtilities.MouseRayToPlanePos, null, true);
    }

    /// <summary>
    /// Returns null without any state change if no wall can be found or the lot is not a door. In
    /// that case the "Hovered wall is null!" hint is shown only for the missing wall.
    /// </summary>
    public static UFDoor CreateDoor(Lot _lot, Vector3 _mousePos, UFWallsPlan wall = null, bool selectAfterCreate = true)
    {
        if (wall == null)
        {
            wall = PlanManager.hoveredWall;
        }
        if (wall == null)
        {
            UITHintManager.ShowHintFromTranslation("Hovered wall is null!");
            return null;
        }
        if (_lot.groupType != CatalogType.Doors)
        {
            return null;
        }

        float parsedValue = 0f;
        // A missing or unparsable SetupBeginOverfloor value means the door starts at floor level.
        if (!FUtilities.FloatTryParse(_lot.Get2DModifierValue("SetupBeginOverfloor"), out parsedValue))
        {
            parsedValue = 0f;
        }
        
        Vector3 lotSize = _lot.GetRealLotGOSize;
        Vector3 wallPoint = FUtilities.MinDistToLinePos(wall, _mousePos);
        // Door height is clamped just under the wall height, so a lot 3.0 tall on a 2.7 wall
        // becomes 2.695. A wall of height 0.005 or less gives zero or a negative height and is
        // rejected.
        float doorHeight = UnityEngine.Mathf.Min(lotSize.y, wall.height - 0.005f);
        float doorWidth = lotSize.x;
        if (doorHeight <= 0)
        {
            UITHintManager.ShowHintFromTranslation("wall height is low");
            return null;
        }
        // The start point is passed as a ratio: the distance from the wall start to the point
        // MinDistToLinePos returns, divided by the wall length. For example, a point 1 unit along
        // a 4 unit wall gives 0.25. Open type starts at 1.
        UFDoor door = CreateDoor(wall, doorWidth, doorHeight, (wall.pointStart.thisTransform.position - wallPoint).magnitude / (wall.pointStart.thisTransform.position - wall.pointEnd.thisTransform.position).magnitude, 1, _lot.id, parsedValue);
        if (door != null)
        {
            if (selectAfterCreate)
            {
                // When selecting, the add and the selection go into one URList so a single undo
                // reverses both.
                MultiselectManager.CheckAddSelect(door, true, false, false);
                List<ICommand> commandList = new List<ICommand>();
                commandList.Add(new URDoorAdd(door));
                commandList.Add(new URSelectObject(door));
                UndoRedo.InsertIntoUndoRedo(new URList(commandList, false));
            }
            else
            {
                List<ICommand> commandList = new List<ICommand>();
                commandList.Add(new URDoorAdd(door));
                UndoRedo.InsertIntoUndoRedo(new URList(commandList, false));
            }
            door.SendMessage("OnEndDragFromCatalog", SendMessageOptions.DontRequireReceiver);
            CommonHelper.RunCoroutine(door.SetupSets(door.lot), null);
            if(UGlobalParameters.handler.hcp != null)
            {
                UGlobalParameters.handler.hcp.customFavManager.SetDraggedlot(door.lot, door);
            }
        }
        
        // The hovered wall is cleared here even if door creation failed.
        PlanManager.hoveredWall = null;
        return door;
    }

    /// <summary>
    /// An _id of 0 means no id was stored, so a fresh one is allocated. doState is copied after
    /// creation because the core overload does not take it.
    /// </summary>
    public static UFDoor CreateDoor(int _id, UFWallsPlan _wall, FSDoor _door)
    {
        if (_id == 0)
        {
            _id = POPObject.AllocateId;
        }
        UFDoor door = CreateDoor(_id, _wall, _door.width, _door.height, _door.startPointDist, _door.openType, _door.lotID, _door.over_floor);
        if (door != null)
        {
            door.doState = _door.doState;
        }
        return door;
    }

    /// <summary>
    /// Makes a copy of an existing door on _wall with the same size, position ratio, open type, lot
    /// and height above the floor, under the given id.
    /// </summary>
    public static UFDoor CreateDoor(int _id, UFWallsPlan _wall, UFDoor _door)
    {
        return CreateDoor(_id, _wall, _door.width, _door.height, _door.startPointDist, _door.openType, _door.lot.id, _door.over_floor);
    }

    public static UFDoor CreateDoor(UFWallsPlan _wall, float _width, float _height, float _startPointDist, int openType, string _lotID, float _over_floor)
    {
        return CreateDoor(POPObject.AllocateId, _wall, _width, _height, _startPointDist, openType, _lotID, _over_floor);
    }

    /// <summary>
    /// Core door builder. Every other CreateDoor overload ends here. It returns null, with a
    /// warning, for an unknown lot id, and returns null silently for a lot that is not a door.
    /// </summary>
    public static UFDoor CreateDoor(int _id, UFWallsPlan _wall, float _width, float _height, float _startPointDist, int openType, string _lotID, float _over_floor)
    {
        Lot lotById = CatalogObjectStatic.FindLotById(_lotID);
        if (lotById == null)
        {
            Debug.LogWarning($"DEBUG: Can't find door by lotid({_lotID})");
            return null;
        }
        if (lotById.groupType != CatalogType.Doors)
        { 
            return null;
        }
        var targetGameObject = new GameObject($"Door_{_id}_{lotById.caption}");
        targetGameObject.tag = "UFDoor";
        targetGameObject.AddComponent<OpenDirectOption>();
        BoxCollider collider = targetGameObject.AddComponent<BoxCollider>();
        collider.isTrigger = true;
        // The collider is a thin slab. With the localScale below, its footprint works out to door
        // width by wall thickness.
        collider.size = new Vector3(1f, 0.02f, 1f);
        targetGameObject.layer = LayerMask.NameToLayer("WallObjects");
        // The object has no parent yet, and SetParent with worldPositionStays false keeps this
        // value. So the direction times _startPointDist ends up as the local position under
        // Door2DRoot.
        targetGameObject.transform.position = (_wall.pointEnd.thisTransform.position - _wall.pointStart.thisTransform.position).normalized * _startPointDist;
        targetGameObject.transform.localScale = new Vector3(_width, 1f, _wall.width);
        targetGameObject.transform.SetParent(_wall.myFloor.Door2DRoot.transform, false);
        UFDoor result = targetGameObject.AddComponent<UFDoor>();
        result.myWall = _wall;
        result.height = _height;
        result.realWidth = _width;
        result.startPointDist = _startPointDist;
        result.id = _id;
        result.openType = openType;
        result.lot = lotById;
        result.over_floor = _over_floor;
        result.myFloor = _wall.myFloor;
        result.lot.ApplyModifiers2D(result.gameObject);
        
        // A MirrorCondition modifier fixes the door to one side. "Mirrored" gives open type 3 with
        // mask 12, and any other value gives open type 1 with mask 3. In both cases mirroring is
        // turned off. Without the modifier the mask is 15, which holds the bits of both 3 and 12,
        // and the door can be mirrored.
        if (result.lot.HasModifier("MirrorCondition"))
        {
            if (result.lot.Get2DModifierValue("MirrorCondition").Equals("Mirrored"))
            {
                result.openType = 3;
                result.openTypeMask = 12;
            }
            else
            {
                result.openType = 1;
                result.openTypeMask = 3;
            }
            result.isMirrorable = false;
        }
        else
        {
            result.isMirrorable = true;
            result.openTypeMask = 15;
        }
        // After the wall registers the door, its hover state and drawn flag are reset and its
        // colour is chosen again, so the wall is redrawn without its hover highlight.
        _wall.AddDoor(result);
        _wall.hovered = false;
        _wall.drawedFlag = false;
        _wall.ChooseColor();
        PlanManager.hoveredWall = null;
        // Vertices are calculated last, after all size, position and wall fields have been set.
        result.CalculateVerts();
        return result;
    }

    /// <summary>
    /// Places a window at the mouse position on the hovered wall using the lot's catalog size. It
    /// always selects the window and records add and select as one undo step. The
    /// SetupBeginOverfloor value is read before the wall check, and a missing value gives 0.
    /// </summary>
    public static UFWindow CreateWindow(Lot _lot)
    {
        float parsedValue = 0f;
        if (!FUtilities.FloatTryParse(_lot.Get2DModifierValue("SetupBeginOverfloor"), out parsedValue))
        {
            parsedValue = 0f;
        }
        if (PlanManager.hoveredWall == null)
        {
            UITHintManager.ShowHintFromTranslation("Hovered wall is null!");
            return null;
        }
        UFWindow window = CreateWindow(PlanManager.hoveredWall, _lot.size.x, _lot.size.y, parsedValue, _lot.id);
        if (window != null)
        {
            MultiselectManager.Selected = window;
            List<ICommand> commandList = new List<ICommand>();
            commandList.Add(new URWindowAdd(window));
            commandList.Add(new URSelectObject(window));
            UndoRedo.InsertIntoUndoRedo(new URList(commandList, false));
            CommonHelper.RunCoroutine(window.SetupSets(_lot), null);
            if(UGlobalParameters.handler.hcp != null)
            {
                UGlobalParameters.handler.hcp.customFavManager.SetDraggedlot(window.lot, window);
            }
        }
        PlanManager.hoveredWall = null;
        return window;
    }

    public static UFWindow CreateWindow(Lot _lot, Vector3 pos)
    {
        // Uses PlanManager.hoveredWall as the target wall.
        return CreateWindow(_lot, pos, PlanManager.hoveredWall);
    }

    /// <summary>
    /// Creates a window only. This path records no undo entry, selects nothing and starts no
    /// SetupSets. The start ratio is the distance from the wall start to the nearest point, divided
    /// by _wall.length.
    /// </summary>
    public static UFWindow CreateWindow(Lot _lot, Vector3 pos, UFWallsPlan _wall)
    {
        float parsedValue;
        if (!FUtilities.FloatTryParse(_lot.Get2DModifierValue("SetupBeginOverfloor"), out parsedValue))
        {
            parsedValue = 0f;
        }
        if (_wall == null)
        {
            UITHintManager.ShowHintFromTranslation("Hovered wall is null!");
            return null;
        }
        
        Vector3 wallPoint = FUtilities.MinDistToLinePos(_wall, pos);
        return CreateWindow(_wall, _lot.size.x, _lot.size.y, parsedValue, (_wall.pointStart.thisTransform.position - wallPoint).magnitude / _wall.length, _lot.id);
    }

    /// <summary>
    /// As with doors, an _id of 0 allocates a new id and the saved doState is applied after
    /// creation.
    /// </summary>
    public static UFWindow CreateWindow(int _id, UFWallsPlan _wall, FSWindow _window)
    {
        if (_id == 0)
        {
            _id = POPObject.AllocateId;
        }
        UFWindow window = CreateWindow(_id, _wall, _window.width, _window.height, _window.over_floor, _window.startPointDist, _window.lotID);
        if (window != null)
        {
            window.doState = _window.doState;
        }
        return window;
    }

    /// <summary>
    /// Copies an existing window onto the same wall as the source, under the given id.
    /// </summary>
    public static UFWindow CreateWindow(int _id, UFWindow _window)
    {
        UFWindow window = CreateWindow(_id, _window.myWall, _window.width, _window.height, _window.over_floor, _window.startPointDist, _window.lot.id);
        if (window != null)
        {
            window.over_floor = _window.over_floor;
        }
        return window;
    }

    /// <summary>
    /// The nearest point is taken from PlanManager.hoveredWall and the current mouse ray, not from
    /// _wall. This means a wall must be hovered when this runs.
    /// </summary>
    public static UFWindow CreateWindow(UFWallsPlan _wall, float _width, float _height, float _over_floor, string _lotID)
    {
        Vector3 wallPoint = FUtilities.MinDistToLinePos(PlanManager.hoveredWall, FUtilities.MouseRayToPlanePos);
        return CreateWindow(_wall, _width, _height, _over_floor, (_wall.pointStart.thisTransform.position - wallPoint).magnitude / (_wall.pointStart.thisTransform.position - _wall.pointEnd.thisTransform.position).magnitude, _lotID);
    }

    public static UFWindow CreateWindow(UFWallsPlan _wall, float _width, float _height, float _over_floor, float _startPointDist, string _lotID)
    {
        return CreateWindow(POPObject.AllocateId, _wall, _width, _height, _over_floor, _startPointDist, _lotID);
    }

    /// <summary>
    /// Core window builder. Every CreateWindow overload ends here. It has the same lot checks as
    /// the door builder, but needs the Windows group.
    /// </summary>
    public static UFWindow CreateWindow(int _id, UFWallsPlan _wall, float _width, float _height, float _over_floor, float _startPointDist, string _lotID)
    {
        Lot lotById = CatalogObjectStatic.FindLotById(_lotID);
        if (lotById == null)
        {
            Debug.LogWarning($"DEBUG: Can't find window by lotid({_lotID})");
            return null;
        }
        if (lotById.groupType != CatalogType.Windows)
        { 
            return null;
        }
        var targetGameObject = new GameObject($"Window_{_id}_{lotById.caption}");
        targetGameObject.gameObject.tag = "UFWindow";
        targetGameObject.gameObject.layer = LayerMask.NameToLayer("WallObjects");
        BoxCollider collider = targetGameObject.AddComponent<BoxCollider>();
        collider.isTrigger = true;
        collider.size = new Vector3(1f, 0.02f, 1f);
        // The per-floor 2D window root is created on first use, placed under the floor's root and
        // zeroed.
        if (_wall.myFloor.window2DRoot == null)
        {
             _wall.myFloor.window2DRoot = new GameObject("2DWindows");
             _wall.myFloor.PlaceObjectUnderRoot(_wall.myFloor.window2DRoot);
             _wall.myFloor.window2DRoot.transform.localPosition = Vector3.zero;
        }
        // The parent is set before the position, through transform.parent. So, unlike doors, the
        // position below is applied in world space.
        targetGameObject.transform.parent = _wall.myFloor.window2DRoot.transform;
        targetGameObject.transform.position = (_wall.pointEnd.thisTransform.position - _wall.pointStart.thisTransform.position).normalized * _startPointDist;
        targetGameObject.transform.localScale = new Vector3(_width, 1f, _wall.width);
        UFWindow window = targetGameObject.AddComponent<UFWindow>();
        window.myWall = _wall;
        window.height = _height;
        window.width = _width;
        window.realWidth = _width;
        window.id = _id;
        window.over_floor = _over_floor;
        window.lot = lotById;
        window.doState = false;
        window.isMirrorable = true;
        window.myFloor = _wall.myFloor;
        window.lot.ApplyModifiers2D(window.gameObject);
        window.startPointDist = _startPointDist;
        _wall.AddWindow(window);
        _wall.hovered = false;
        _wall.drawedFlag = false;
        _wall.ChooseColor();
        PlanManager.hoveredWall = null;
        window.CalculateVerts();
        return window;
    }

    /// <summary>
    /// Starts true. Nothing in this class reads or writes it.
    /// </summary>
    public static bool isActive = true;
    /// <summary>
    /// Shared reference to the hole under the pointer. DragClonedHole sets it to null when a hole
    /// is dropped while not hovered.
    /// </summary>
    public static UFHole hoveredHole = null;
}
