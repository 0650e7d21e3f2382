/*
 * Turns left-button presses in the editor into moves of scene objects. Update passes a fresh press
 * to DragHoveredObject, which starts a multiselect when nothing is hovered, drags the pressed
 * object alone, or runs the StartSimpleDragObjects coroutine over the selected objects of the same
 * kind. Group moves keep each object's offset from the pointer on the work plane, skip a frame's
 * move if any target is out of limits, and end with one undo entry built from the objects' GetUR
 * results. PrepareForSimpleShift, SimpleShift and AfterSimpleShift split that work into calls that
 * share the static simpleDraggedObjects list, so they must run in that order. CollisionSnapping
 * casts rays to place an object against nearby surfaces and turn it to face them. DragSelected
 * moves selected furniture under a temporary parent while the button is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DragManager : MonoBehaviour
{
    /// <summary>
    /// Set only by DragHoveredObject to the object hovered at the moment of the press.
    /// </summary>
    private POPObject _draggableObj;
    /// <summary>
    /// Static, so every DragManager instance shares the value written by the last Start to run.
    /// </summary>
    private static int _wallLayerMask;
    /// <summary>
    /// Null until PrepareForSimpleShift fills it; SimpleShift and AfterSimpleShift read it and need
    /// that call first.
    /// </summary>
    private static List<KeyValuePair<POPObject, Vector3>> simpleDraggedObjects;

    /// <summary>
    /// The mask is built by FUtilities.GetMaskForLayers from the layer indexes named Wall3D and
    /// 2DWalls.
    /// </summary>
    private void Start() => _wallLayerMask = FUtilities.GetMaskForLayers
    (LayerMask.NameToLayer("Wall3D"), LayerMask.NameToLayer("2DWalls"));

    private void Update()
    {
        // Acts only on the frame the left button goes down, and only when Space is not held and
        // the project can be edited.
        if (!InputVCR.handler.GetMouseButtonDown(0) || HotKeysManager.SpaceDown || !URGui.CanEditProject)
            return;

        DragHoveredObject();
    }

    private void DragHoveredObject()
    {
        // A press over empty space does not drag; in the 2D view, with none of these UI states
        // blocking it, it starts a multiselect.
        if(HoverManager.Hovered == null)
        {
            if(InputVCR.handler.GetMouseButtonDown(0) && URGui.in2D && GLobalUI.enableGlobalUI && HotKeysManager.cursorInWindow &&
               !SubstrateControl.ShowedDialog && !HotKeysManager.SpaceDown && !HotKeysManager.AltDown && !FUtilities.IsPointOnInterface() &&
               !GLobalUI.IsolateModeOn)
                MultiselectManager.SelectHovered();

            return;
        }

        _draggableObj = HoverManager.Hovered;
        Debug.Log(
            $"currHovered: {_draggableObj}, " +
            $"MultiselectManager.HasSelected: {MultiselectManager.HasSelected}, " +
            $"MultiselectManager.SelectedContains(currHovered): {MultiselectManager.SelectedContains(_draggableObj)}");

        List<POPObject> allObjectsSelected = MultiselectManager.GetSelected;

        var validObjects = new List<POPObject>();

        // Holes and other objects never move together: the selection is filtered to the same kind
        // as the pressed object.
        if(_draggableObj is UFHole)
        {
            for(int i = 0; i < allObjectsSelected.Count; i++)
            {
                if(allObjectsSelected[i] is UFHole)
                    validObjects.Add(allObjectsSelected[i]);
            }
        }
        else
        {
            for(int i = 0; i < allObjectsSelected.Count; i++)
            {
                if(!(allObjectsSelected[i] is UFHole))
                    validObjects.Add(allObjectsSelected[i]);
            }
        }

        // Example: selected are two holes and one other object, and the press is on that other
        // object; validObjects then holds one object, so it is dragged alone through StartDrag.
        if(MultiselectManager.SelectedContains(_draggableObj) && validObjects.Count > 1)
            StartCoroutine(StartSimpleDragObjects(validObjects));
        else
        {
            if(!FUtilities.IsPointOnInterface())
                _draggableObj.StartDrag();
        }
    }

    /// <summary>
    /// Runs until the left button is released or the drag is cancelled; the object list is read
    /// once at the start.
    /// </summary>
    public static IEnumerator StartSimpleDragObjects(List<POPObject> pobjs)
    {
        // InitURState runs before anything moves, and GetUR is read only after AfterSimpleDrag at
        // the end, so the undo data covers the whole drag.
        for(int i = 0; i < pobjs.Count; i++)
            if(pobjs[i] != null)
                pobjs[i].InitURState();

        var urs = new List<ICommand>();
        List<KeyValuePair<POPObject, Vector3>> pastedObjs = new List<KeyValuePair<POPObject, Vector3>>();
        // startCenter stays fixed as the press point on the plane; startPos follows the last
        // position applied, so that UpdateCenter receives per-frame deltas.
        var startCenter = FUtilities.MouseRayToPlanePos;
        var startPos = startCenter;

        var cloned = false;
        var clonedCount = 0;

        // The press point in screen and plane space, used only when Shift is held.
        var bMP = MouseOrbit.FramedScreenMousePosition;
        var startWP = FUtilities.ScreenPointToPlanePos(bMP);
        for(int i = 0; i < pobjs.Count; i++)
        {
            if(pobjs[i] != null)
            {
                pobjs[i].BeforeSimpleDrag();
                // Offset from the pointer. Example: DragCenter (3,0,2) and press point (1,0,1)
                // give (2,0,1); with the pointer at (4,0,1) the object goes to (6,0,2).
                var diff = pobjs[i].DragCenter - startCenter;

                pastedObjs.Add(new KeyValuePair<POPObject, Vector3>(pobjs[i], diff));

                // With Alt held, a clone is requested at the object's current local position and
                // rotation. Its undo commands are added to urs, and clonedCount goes up when its
                // coroutine ends.
                if(HotKeysManager.AltDown)
                {
                    var obj = pobjs[i];
                    var localPosition = pobjs[i].transform.localPosition;
                    var localEulerAngles = pobjs[i].transform.localEulerAngles;

                    // Empty callback, passed to OnlyCloneThis as the action for the new clone.
                    void Action(POPObject clon) { }

                    CommonHelper.RunCoroutine( obj.OnlyCloneThis(localPosition, localEulerAngles, Action, _urs => { urs.AddRange(_urs); }),
                        () => { clonedCount++; });
                    cloned = true;
                }
            }
        }

        while(true)
        {
            yield return null;

            if(InputVCR.handler.GetMouseButtonUp(0))
            {
                // A release with the plane point unchanged counts as a click. It toggles the
                // selection of the hovered object instead of moving anything. Unity's Vector3 ==
                // is an approximate comparison.
                if(startCenter == FUtilities.MouseRayToPlanePos)
                {
                    var ur = new URList(MultiselectManager.CheckAddSelect(HoverManager.Hovered), false);
                    urs.Add(ur);
                }

                break;
            }

            // Escape or right click cancels. Each object goes back to startCenter plus its offset,
            // which is its center at the press. The selection center gets the inverse of all
            // deltas sent so far.
            if(InputVCR.handler.GetKeyDown(KeyCode.Escape) || InputVCR.handler.GetMouseButtonDown(1))
            {
                for(int i = 0; i < pastedObjs.Count; i++)
                    pastedObjs[i].Key.SimpleDrag(startCenter + pastedObjs[i].Value);

                if(MultiselectManager.Selected != null)
                    MultiselectManager.Selected.SendMessage("UpdateCenter", startCenter - startPos, SendMessageOptions.DontRequireReceiver);

                // Resetting startPos makes the clipboard shift below zero after a cancel.
                startPos = startCenter;
                break;
            }

            var sMP = MouseOrbit.FramedScreenMousePosition;
            // With Shift held, the screen point is replaced by DragHelper.ProjectByScreenAxis,
            // given the press point and its plane position.
            if(HotKeysManager.ShiftDown)
                sMP = DragHelper.ProjectByScreenAxis(bMP, sMP, startWP);

            var newMPos = FUtilities.ScreenPointToPlanePos(sMP);

            // All or nothing: if any object's target is out of limits, no object moves this frame,
            // so the group keeps its layout. GroupControl uses its own limit test instead of
            // SpaceLimiter.
            var isLimitExceeded = false;
            for(int i = 0; i < pastedObjs.Count; i++)
            {
                if(pastedObjs[i].Key is GroupControl)
                {
                    if(!((GroupControl) pastedObjs[i].Key).IsWilOutOfLimit(newMPos + pastedObjs[i].Value))
                        continue;

                    isLimitExceeded = true;
                    break;
                }

                if(!SpaceLimiter.OutOfLimit(newMPos + pastedObjs[i].Value))
                    continue;

                isLimitExceeded = true;
                break;
            }

            if(!isLimitExceeded)
            {
                for(int i = 0; i < pastedObjs.Count; i++)
                {
                    var newPos = newMPos + pastedObjs[i].Value;
                    pastedObjs[i].Key.SimpleDrag(newPos);
                }

                // Example: startPos (1,0,1) and newMPos (4,0,1) send a delta of (3,0,0).
                if(MultiselectManager.Selected != null)
                    MultiselectManager.Selected.SendMessage("UpdateCenter", newMPos - startPos, SendMessageOptions.DontRequireReceiver);

                startPos = newMPos;
            }
        }

        // Waits for the clone coroutines to finish, so that their undo commands are already in urs
        // before the URList is built.
        if(cloned)
        {
            while(clonedCount < pobjs.Count)
                yield return null;
        }

        for(int i = 0; i < pobjs.Count; i++)
        {
            if(pobjs[i] != null)
            {
                pobjs[i].AfterSimpleDrag();
                urs.AddIfNotNull(pobjs[i].GetUR());
            }
        }

        // All moves, clones and click selections from this drag become a single undo entry.
        if(urs.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(urs));

        // After cloning, the total shift from the press point to the last applied position goes to
        // the clipboard.
        if(cloned)
            ClipboardManager.AddToClipBoard(startPos - startCenter);
    }

    /// <summary>
    /// Unlike the drag, this stores each object's absolute DragCenter rather than an offset, so
    /// SimpleShift's argument is a shift from the starting centers.
    /// </summary>
    public static IEnumerator PrepareForSimpleShift(List<POPObject> pobjs)
    {
        for(int i = 0; i < pobjs.Count; i++)
            if(pobjs[i] != null)
                pobjs[i].InitURState();

        simpleDraggedObjects = new List<KeyValuePair<POPObject, Vector3>>();

        for(int i = 0; i < pobjs.Count; i++)
        {
            if(pobjs[i] != null)
            {
                pobjs[i].BeforeSimpleDrag();
                var baseCenter = pobjs[i].DragCenter;

                simpleDraggedObjects.Add(new KeyValuePair<POPObject, Vector3>(pobjs[i], baseCenter));
            }
        }

        yield return null;
    }

    /// <summary>
    /// Each call is measured from the stored base centers and does not add to the last call.
    /// Example: base (3,0,2) and pos (1,0,0) place the object at (4,0,2). The limit check is the
    /// same all-or-nothing test used by the drag.
    /// </summary>
    public static void SimpleShift(Vector3 pos)
    {
        var isLimitExceeded = false;
        for(int i = 0; i < simpleDraggedObjects.Count; i++)
        {
            if(simpleDraggedObjects[i].Key is GroupControl)
            {
                if(!((GroupControl) simpleDraggedObjects[i].Key).IsWilOutOfLimit(pos + simpleDraggedObjects[i].Value))
                    continue;

                isLimitExceeded = true;
                break;
            }

            if(!SpaceLimiter.OutOfLimit(pos + simpleDraggedObjects[i].Value))
                continue;

            isLimitExceeded = true;
            break;
        }

        if(isLimitExceeded)
            return;

        for(int i = 0; i < simpleDraggedObjects.Count; i++)
        {
            var newPos = pos + simpleDraggedObjects[i].Value;
            simpleDraggedObjects[i].Key.SimpleDrag(newPos);
        }
    }

    /// <summary>
    /// Finishes each object that still exists (Unity null skips destroyed ones) and records one
    /// undo entry for the whole shift.
    /// </summary>
    public static void AfterSimpleShift(Vector3 shift)
    {
        var urs = new List<ICommand>();

        for(int i = 0; i < simpleDraggedObjects.Count; i++)
        {
            if(simpleDraggedObjects[i].Key == null)
                continue;

            simpleDraggedObjects[i].Key.AfterSimpleDrag();
            urs.AddIfNotNull(simpleDraggedObjects[i].Key.GetUR());
        }

        if(urs.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(urs));
    }

    /// <summary>
    /// Returns the size of the box around all objects' BBounds. Example: x ranges [0,2] and [3,5]
    /// give an x size of 5. An empty list returns negative infinity on each axis.
    /// </summary>
    private static Vector3 GetSizeSelected(List<KeyValuePair<POPObject, Vector3>> pastedObjs)
    {
        var max = Vector3.negativeInfinity;
        var min = Vector3.positiveInfinity;
        for(int i = 0; i < pastedObjs.Count; i++)
        {
            if(pastedObjs[i].Key.BBounds.max.x > max.x)
                max.x = pastedObjs[i].Key.BBounds.max.x;

            if(pastedObjs[i].Key.BBounds.max.z > max.z)
                max.z = pastedObjs[i].Key.BBounds.max.z;

            if(pastedObjs[i].Key.BBounds.min.x < min.x)
                min.x = pastedObjs[i].Key.BBounds.min.x;

            if(pastedObjs[i].Key.BBounds.min.z < min.z)
                min.z = pastedObjs[i].Key.BBounds.min.z;

            if(pastedObjs[i].Key.BBounds.max.y > max.y)
                max.y = pastedObjs[i].Key.BBounds.max.y;

            if(pastedObjs[i].Key.BBounds.min.y < min.y)
                min.y = pastedObjs[i].Key.BBounds.min.y;
        }

        return max - min;
    }

    /// <summary>
    /// The overload declares its outs as newDir then newUp, so this wrapper's newUp receives the
    /// facing direction and newDir receives Vector3.up. LookRotation therefore gets the new facing
    /// as forward and world up as up.
    /// </summary>
    public static bool CollisionSnapping(Transform transform, Vector3 size, int wallLayerMask, out bool snapped)
    {
        var result = CollisionSnapping(transform.localPosition, transform.forward, transform.right, transform.position.y,
            transform.GetComponent<SnapByBackPlane>() != null, size, wallLayerMask, out snapped, out var newUp, out var newDir,
            out var tempLocalPosition);

        transform.localPosition = tempLocalPosition;
        transform.rotation = Quaternion.LookRotation(newUp, newDir);
        return result;
    }

    /// <summary>
    /// Returns true when the object was placed against and turned to a hit surface. snapped is true
    /// when either first probe hit anything.
    /// </summary>
    public static bool CollisionSnapping(Vector3 localPosition, Vector3 saveForw, Vector3 saveRight, float saveGlobalY,
        bool canSnapByBackPlane, Vector3 size, int wallLayerMask, out bool snapped, out Vector3 newDir, out Vector3 newUp,
        out Vector3 tempLocalPosition)
    {
        var collidedForw = false;
        var collidedRight = false;
        var hittedForw = false;
        var hittedRight = false;
        snapped = false;
        tempLocalPosition = localPosition;

        // Each axis is probed forward first, and backward only on a miss. The probe length is
        // glueCoef plus half the object's size on that axis.
        var raycastHitForw = FindingCollisions(tempLocalPosition, saveForw, size, size.z, wallLayerMask, out collidedForw, out hittedForw);

        if(!hittedForw)
            raycastHitForw = FindingCollisions(tempLocalPosition, -saveForw, size, size.z, wallLayerMask, out collidedForw, out hittedForw);

        var raycastHitRight = FindingCollisions(tempLocalPosition, saveRight, size, size.x, wallLayerMask, out collidedRight, out hittedRight);

        if(!hittedRight)
            raycastHitRight = FindingCollisions(tempLocalPosition, -saveRight, size, size.x, wallLayerMask, out collidedRight, out hittedRight);

        newDir = saveForw;
        newUp = Vector3.up;
        var realRight = saveRight;

        var showedCollisions = false;

        // Objects with SnapByBackPlane prefer wall layers. A wall hit ahead, behind or to the side
        // turns the object to the wall normal and puts it half its depth (size.z) from the hit
        // point.
        if(canSnapByBackPlane)
        {
            if(collidedForw)
            {
                newDir = GetNewDirection(size.z, raycastHitForw, out tempLocalPosition, saveGlobalY);
                realRight = Vector3.Cross(newDir, Vector3.up);
                showedCollisions = true;
            }
            else if(collidedRight)
            {
                newDir = GetNewDirection(size.z, raycastHitRight, out tempLocalPosition, saveGlobalY);
                realRight = Vector3.Cross(newDir, Vector3.up);
                showedCollisions = true;
            }
            else
            {
                showedCollisions = false;
            }
        }

        if(!showedCollisions)
        {
            if(hittedForw)
            {
                var nonGNormPoint = new Vector3(raycastHitForw.point.x, saveGlobalY, raycastHitForw.point.z);
                tempLocalPosition = nonGNormPoint + raycastHitForw.normal * size.z * 0.5f;
                // The normal's sign is made to agree with the old forward. Example: saveForw
                // (0,0,1) and normal (0,0,-1) give a dot of -1, so newDir is (0,0,1).
                newDir = raycastHitForw.normal * Mathf.Sign(Vector3.Dot(saveForw, raycastHitForw.normal));
                realRight = Vector3.Cross(newDir, Vector3.up);
                showedCollisions = true;
            }
            else if(hittedRight)
            {
                var nonGNormPoint = new Vector3(raycastHitRight.point.x, saveGlobalY, raycastHitRight.point.z);
                // A side hit places the object half its width from the surface and turns its
                // facing perpendicular to the surface normal.
                tempLocalPosition = nonGNormPoint + raycastHitRight.normal * size.x * 0.5f;
                realRight = raycastHitRight.normal * Mathf.Sign(Vector3.Dot(saveRight, raycastHitRight.normal));
                newDir = Vector3.Cross(realRight, Vector3.up);
                // From here realRight equals the new facing, so the slide probe below runs along
                // newDir.
                realRight = newDir;
                showedCollisions = true;
            }
            else
            {
                showedCollisions = false;
            }
        }

        // Second pass: the object slides along realRight until its side meets a surface within
        // glue distance, trying the opposite way if the first finds nothing.
        if(hittedRight || hittedForw)
        {
            // Half width if a side probe hit, otherwise half depth.
            var shiftingLen = hittedRight ? size.x * 0.5f : size.z * 0.5f;

            var ray = new Ray(new Vector3(tempLocalPosition.x, 0f, tempLocalPosition.z), realRight);
            var ray2 = new Ray(new Vector3(tempLocalPosition.x, saveGlobalY, tempLocalPosition.z), realRight);
            if(FurnitureControl.FRayCastHit(ray, ray2, UGlobalParameters.handler.glueCoef + shiftingLen, out raycastHitRight, size))
            {
                var nonGNormPoint = new Vector3(raycastHitRight.point.x, saveGlobalY, raycastHitRight.point.z);
                tempLocalPosition = nonGNormPoint - realRight * shiftingLen;
            }
            else if(FurnitureControl.FRayCastHit(new Ray(new Vector3(tempLocalPosition.x, 0f, tempLocalPosition.z), -realRight),
                new Ray(new Vector3(tempLocalPosition.x, saveGlobalY, tempLocalPosition.z), -realRight),
                UGlobalParameters.handler.glueCoef + shiftingLen, out raycastHitRight, size))
            {
                var nonGNormPoint = new Vector3(raycastHitRight.point.x, saveGlobalY, raycastHitRight.point.z);
                tempLocalPosition = nonGNormPoint + realRight * shiftingLen;
            }

            // Set after any first-pass hit, even if the slide finds nothing.
            snapped = true;
        }

        return showedCollisions;
    }

    /// <summary>
    /// Example: hit (2,0,5), normal (0,0,-1), size 0.6 and globalY 1 give position (2,1,4.7) and
    /// facing (0,0,-1).
    /// </summary>
    private static Vector3 GetNewDirection(float size, RaycastHit raycastHit, out Vector3 tempLocalPosition, float globalY)
    {
        var nonGNormPoint = new Vector3(raycastHit.point.x, globalY, raycastHit.point.z);
        tempLocalPosition = nonGNormPoint + raycastHit.normal * size * 0.5f;
        return raycastHit.normal;
    }

    /// <summary>
    /// Casts one ray at ground height and one at position.y through FurnitureControl.FRayCastHit.
    /// The returned hit is only meaningful when hitted is true.
    /// </summary>
    private static RaycastHit FindingCollisions(Vector3 position, Vector3 direction, Vector3 size, float sideSize, int wallLayerMask, out bool mainCollided, out bool hitted,
        float haslfSizeK = 0.5f)
    {
        mainCollided = false;
        hitted = false;

        var nonGPos = new Vector3(position.x, 0f, position.z);
        RaycastHit raycastHit;
        if(FurnitureControl.FRayCastHit(new Ray(nonGPos, direction), new Ray(nonGPos + Vector3.up * position.y, direction),
            UGlobalParameters.handler.glueCoef + sideSize * haslfSizeK, out raycastHit, size))
        {
            hitted = true;

            // The collider's layer becomes a single bit, e.g. layer 9 gives 512, and mainCollided
            // is set only if that bit is in wallLayerMask.
            var hitMask = 1 << raycastHit.collider.gameObject.layer;
            if((hitMask & wallLayerMask) == hitMask)
                mainCollided = true;
        }

        return raycastHit;
    }

    /// <summary>
    /// Moves only the FurnitureControl objects in the 2D selection. Afterwards they are all
    /// reparented to the first object's parent, whatever their own parents were.
    /// </summary>
    public static IEnumerator DragSelected()
    {
        var gos = new List<POPObject>();
        List<POPObject> currSelectedObjList = MultiselectManager.selectedObjectsList2D;

        for(int i = 0; i < currSelectedObjList.Count; i++)
        {
            if(currSelectedObjList[i] is FurnitureControl)
            {
                currSelectedObjList[i].InitURState();
                gos.Add(currSelectedObjList[i]);
            }
        }

        if(gos.Count == 0)
            yield break;

        var tempParent = new GameObject("Temp group transform").transform;
        tempParent.SetParent(gos[0].transform.parent);
        tempParent.position = gos[0].transform.position;

        for(int i = 0; i < gos.Count; i++)
            gos[i].transform.SetParent(tempParent);

        // The offset from the pointer's plane point to the temporary parent, kept fixed so the
        // group follows the pointer without jumping.
        var mPos = FUtilities.MouseRayToPlanePos - tempParent.position;
        var sPos = tempParent.position;
        while(InputVCR.handler.GetMouseButton(0))
        {
            tempParent.position = FUtilities.MouseRayToPlanePos - mPos;
            // BroadcastMessage reaches the moved children, passing the movement since the last
            // frame.
            tempParent.BroadcastMessage("UpdateCenter", tempParent.position - sPos, SendMessageOptions.DontRequireReceiver);
            sPos = tempParent.position;
            yield return null;
        }

        var urs = new List<ICommand>();
        for(int i = 0; i < gos.Count; i++)
        {
            gos[i].transform.SetParent(tempParent.parent);
            urs.AddIfNotNull(gos[i].GetUR());
        }

        if(urs.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(urs, false));

        // Destroyed only after the children are moved out, so the furniture is not destroyed with
        // it.
        UnityEngine.Object.Destroy(tempParent.gameObject);
    }
}
