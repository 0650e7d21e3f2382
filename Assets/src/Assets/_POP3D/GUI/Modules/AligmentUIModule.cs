/*
 * Drives the alignment panel for a multi-selection. It collects the selected POPObjects, aligns or
 * spreads them along x or z, and shows and edits an equal gap (the margin) between them.
 * CheckAndGetFromMultiSelect fills selectedGroupableObjects from MultiselectManager and then calls
 * CheckForEqualDistance. That check picks the end objects first and last, tests that all objects
 * lie on one line, measures the gaps with raycasts and caches the gap in distance. ChangeDistance
 * relies on that cache, on first and last, and on the list order the check sorts into; aligning,
 * spreading and margin changes all record undo steps and run the check again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AligmentUIModule : ObjUIModule
{
    /// <summary>
    /// The selection being aligned. Resets replace or clear it, and the spread methods and
    /// CheckForEqualDistance reorder it in place, so after a check a list index means a position
    /// along the line.
    /// </summary>
    private List<POPObject> selectedGroupableObjects = new List<POPObject>();

    //POP objects to measure margin between
    POPObject first = null;
    /// <summary>
    /// Like first, set by CheckForEqualDistance (last is the selected object farthest from first)
    /// and read by LateUpdate and ChangeDistance.
    /// </summary>
    POPObject last = null;

    //Objects height and center are ignored while measuring so additional shifts are needed
    Vector3 firstShift = Vector3.zero;
    /// <summary>
    /// Local offsets of each end's hierarchy bounds center from its instanceGO pivot.
    /// CheckForEqualDistance computes them in 3D only, and LateUpdate adds them before projecting
    /// the markers.
    /// </summary>
    Vector3 lastShift = Vector3.zero;

    /// <summary>
    /// ChangeDistance moves objects by the difference between the new value and this one, so it
    /// must match the scene when a change arrives.
    /// </summary>
    float distance = 0.0f;  //Cashed margin

    public GameObject alignmentGroup = null;
    public GameObject distanceBlok = null;  //Object to control margin
    public GameObject alignmentMenu = null; //Panel to align objects within multiselect

    //Markers to show objects to take margin from
    public RectTransform firstMarker = null;
    public RectTransform lastMarker = null;

    //2 radio buttons to control in what direction changes should be made (forward or back)
    public List<Toggle> directions = null;

    /// <summary>
    /// Raised after a successful equal-gap check, with the unnormalized vector from first to last.
    /// </summary>
    public static System.Action<Vector3> OnValidateEqualDistance;

    public InputField marginInput = null;

    //Align object in different direction.
    //0 - left, 1 - center horisontal, 2 - right, 3 - up,
    //4 - center vert, 5 - down, 6 - Spread horisontal, 7 - Spread vertical
    public void SetObjectsAlignment(int _type)
    {
        // An empty selection does nothing. Types 6 and 7 go to the spread methods, which handle
        // their own undo and re-check.
        if (selectedGroupableObjects == null || selectedGroupableObjects.Count < 1)
            return;

        if (_type == 7)
        {
            SpreadObjectsVert(selectedGroupableObjects);
            return;
        }
        else if (_type == 6)
        {
            SpreadObjectsHor(selectedGroupableObjects);
            return;
        }

        // The union is computed once, before anything moves, so every object aligns to the
        // original edges or center rather than to a box that shifts during the loop. Values
        // outside 0 to 7 move nothing.
        Bounds general = GetActualGeneralBounds(selectedGroupableObjects);
        List<ICommand> commands = new List<ICommand>();
        for (int i = 0; i < selectedGroupableObjects.Count; i++)
        {
            POPObject pobj = selectedGroupableObjects[i];
            // Takes the undo snapshot before moving; GetUR below turns the change into a command.
            pobj.InitURState();

            Vector3 targetPosition = Vector3.zero;
            Vector3 currentPosition = Vector3.zero;
            Vector3 toMove = Vector3.zero;

            Bounds current = GetActualBounds(pobj);
            
            switch (_type)
            {
                case 0:
                    // Left edge, x only. Example: a union centered at x 5 and 10 wide gives a
                    // target edge of 0. An object centered at 3 and 2 wide has its left edge at 2,
                    // so it moves by -2 on x.
                    targetPosition = general.center - Vector3.right * (general.size.x * 0.5f);
                    currentPosition = current.center - Vector3.right * 0.5f * current.size.x;
                    toMove = Vector3.right * (targetPosition - currentPosition).x;

                    pobj.ShiftWorldPosition(toMove);
                    break;
                case 1:
                    targetPosition = general.center;
                    currentPosition = current.center;
                    toMove = Vector3.right * (targetPosition - currentPosition).x;

                    pobj.ShiftWorldPosition(toMove);
                    break;
                case 2:
                    targetPosition = general.center + Vector3.right * (general.size.x * 0.5f);
                    currentPosition = current.center + Vector3.right * 0.5f * current.size.x;
                    toMove = Vector3.right * (targetPosition - currentPosition).x;

                    pobj.ShiftWorldPosition(toMove);
                    break;
                case 3:
                    // Up and down act on z, with up meaning +z.
                    targetPosition = general.center + Vector3.forward * (general.size.z * 0.5f);
                    currentPosition = current.center + Vector3.forward * 0.5f * current.size.z;
                    toMove = Vector3.forward * (targetPosition - currentPosition).z;

                    pobj.ShiftWorldPosition(toMove);
                    break;
                case 4:
                    targetPosition = general.center;
                    currentPosition = current.center;
                    toMove = Vector3.forward * (targetPosition - currentPosition).z;

                    pobj.ShiftWorldPosition(toMove);
                    break;
                case 5:
                    targetPosition = general.center - Vector3.forward * (general.size.z * 0.5f);
                    currentPosition = current.center - Vector3.forward * 0.5f * current.size.z;
                    toMove = Vector3.forward * (targetPosition - currentPosition).z;

                    pobj.ShiftWorldPosition(toMove);
                    break;
            } 

            ICommand align = pobj.GetUR();
            if (align != null) commands.Add(align);
            if (URGui.in3D) pobj.Update3D();
        }
        // All moves go into one URList, so a single undo reverts the whole alignment.
        if (commands.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(commands.ToArray()) { sType = UndoRedoStateType.b2d3d });

        // DontRequireReceiver keeps the broadcast silent when nothing under the group handles
        // UpdateGroupSizes.
        if (MultiselectManager.Selected != null)
            MultiselectManager.Selected.BroadcastMessage("UpdateGroupSizes", SendMessageOptions.DontRequireReceiver);

        //Check if margin should be shown (after align)
        CheckForEqualDistance();
    }

    //Get actual bounds of unite of all objects
    private Bounds GetActualGeneralBounds(List<POPObject> popObject)
    {
        // Returned unchanged only for an empty list: a 0.1 box at the origin.
        Bounds b = new Bounds(Vector3.zero, Vector3.one * 0.1f);

        // The first object's bounds replace the default box instead of being merged with it, which
        // would stretch the union to include the origin. This local hides the field first, which
        // stays untouched here.
        bool first = false;
        foreach (POPObject pobj in popObject)
        {
            // These 2D types report BBounds; every other object is measured from its hierarchy
            // through FUtilities.
            if (pobj is PolygonalChain || pobj is DrawingObject || pobj is Figure2D || pobj is DrawedTable || pobj is LabelControl)
            {
                if (!first)
                {
                    b = pobj.BBounds;
                    first = true;
                }
                else
                    b.Encapsulate(pobj.BBounds);
            }
            else
            {
                if (!first)
                {
                    b = FUtilities.GetTrullyBoundsOfGameObjects(new List<POPObject>() { pobj });
                    first = true;
                }
                else
                    b.Encapsulate(FUtilities.GetTrullyBoundsOfGameObjects(new List<POPObject>() { pobj }));
            }
        }

        return b;
    }

    //return actual bounds of 3d object
    private Bounds GetActualBounds(POPObject popObject)
    {
        Bounds b;
        // Uses the same type split as GetActualGeneralBounds, so 2D types are measured the same
        // way alone and in the union; other objects use their hierarchy bounds.
        if(popObject is PolygonalChain || popObject is Figure2D || popObject is DrawingObject || popObject is DrawedTable || popObject is LabelControl)
        {
            b = popObject.BBounds;
        }
        else
        {
            b = FUtilities.GetTrullyBoundsOfHierarchy(popObject.gameObject, false, true);
        }

        return b;
    }

    //Check if markers can show objects centers
    private void LateUpdate()
    {
        // Each frame while the margin block is shown, projects both end objects to screen space to
        // place the markers. In 3D this uses the instanceGO position plus the cached shift; in 2D
        // it uses the object's own transform.
        if (distanceBlok.activeSelf)
            if (first != null && last != null)
            {
                if (URGui.in3D)
                {
                    firstMarker.position = CCamera.current.WorldToScreenPoint(first.instanceGO.transform.position + firstShift);
                    lastMarker.position = CCamera.current.WorldToScreenPoint(last.instanceGO.transform.position + lastShift);
                }
                else
                {
                    firstMarker.position = CCamera.current.WorldToScreenPoint(first.transform.position);
                    lastMarker.position = CCamera.current.WorldToScreenPoint(last.transform.position);
                }
            }
    }

    //Get the most distanced object from the _p
    private POPObject GetFurtherObject(List<POPObject> _list, POPObject _p)
    {
        if (_list == null || _list.Count == 0)
            return _p;

        // Starts from _p itself, at distance 0, and keeps any strictly farther item, so ties keep
        // the earlier one. Example: _p at x 0 and items at x 0, 3 and 5 return the item at 5. A
        // null or empty list returns _p.
        POPObject toMove = _p;

        for (int i = 0; i < _list.Count; i++)
        {
            if ((_p.transform.localPosition - toMove.transform.localPosition).magnitude <
                (_p.transform.localPosition - _list[i].transform.localPosition).magnitude)
            {
                toMove = _list[i];
            }
        }

        return toMove;
    }

    //Shows margin between selected objects or not
    private void ActivateDistanceBlok(bool _active)
    {
        distanceBlok.SetActive(_active);
        // Also toggles the parent of firstMarker, so the markers appear and disappear together
        // with the block.
        firstMarker.parent.gameObject.SetActive(_active);
    }

    //Change margin between selected objects (called by slider)
    public void ChangeDistance(string _val)
    {
        // During a slider drag this starts a MultiselectManager coroutine, and the steps below
        // skip undo snapshots; undo is recorded only for changes made outside a drag.
        if (FloatInputUIHelper.SliderOrColorChangeInProcess)
            CommonHelper.RunCoroutine(MultiselectManager.WaitForSliderEnd(selectedGroupableObjects, "ChangeMargin"));
        float val;
        // Text that does not parse changes nothing.
        if (FUtilities.TryStringToFloat(_val, out val))
        {
            List<ICommand> commands = new List<ICommand>();

            //change distance for all selected
            val = Mathf.Max(val, 0.0f);
            // Negative input is floored at 0 above. delta is how much each gap must grow or shrink
            // from the cached distance.
            float delta = val - distance;

            Vector3 dir = (last.transform.localPosition - first.transform.localPosition).normalized;
            float d = 0.0f;
            // The radio buttons choose the anchor: d 0 keeps first in place, -1 keeps last and
            // -0.5 keeps the middle. Object i moves by delta*(d*(n-1)+i), so neighbours always
            // differ by delta. Example with n 3 and delta 1: d 0 gives 0,1,2; d -1 gives -2,-1,0;
            // d -0.5 gives -1,0,1.
            if (directions[0].isOn) d = -1.0f;
            if (directions[1].isOn) d = -0.5f;
            //depends on the radio button
            for (int i = 0; i < selectedGroupableObjects.Count; i++)
            {
                if (!FloatInputUIHelper.SliderOrColorChangeInProcess)
                    selectedGroupableObjects[i].InitURState();
                // Relies on the list being in line order. CheckForEqualDistance sorts it that way
                // for more than two objects; with two, first and last are items 0 and 1.
                selectedGroupableObjects[i].transform.localPosition += delta * dir * (d * (selectedGroupableObjects.Count - 1) + i);
                selectedGroupableObjects[i].Update3D();
                if (!FloatInputUIHelper.SliderOrColorChangeInProcess)
                    FUtilities.AddIfNotNull(commands, selectedGroupableObjects[i].GetUR());
            }
            if (MultiselectManager.Selected != null)
                MultiselectManager.Selected.BroadcastMessage("UpdateGroupSizes", SendMessageOptions.DontRequireReceiver);
            // Caches the new gap so the next call's delta is measured from it.
            distance = val;
            marginInput.SetText(FUtilities.FloatToString(distance,""),true);
            if (!FloatInputUIHelper.SliderOrColorChangeInProcess)
                UndoRedo.InsertIntoUndoRedo(new URList("Change margin", commands));

        }
    }

    //Align command not allowed for these objects
    private bool CheckForAligment(POPObject pobj)
    {
        // A walls plan, hole or room blocks alignment for the whole selection.
        if (pobj == null) return false;
        if (pobj is UFWallsPlan) return false;
        if (pobj is UFHole) return false;
        if (pobj is Room) return false;
        return true;
    }

    //Proceed command for multiselect
    public bool CheckAndGetFromMultiSelect(GameObject _g, bool _select){
        // A null object returns false without touching the panel.
        if (_g == null) return false;
        POPObject check = CUtility.GetPOPObject(_g);
        // Selecting something without a POPObject hides the panel and empties the list.
        if (_select && (check == null))
        {
            ActivateGroupUI(false);
            selectedGroupableObjects = new List<POPObject>();
            return false;
        }

        selectedGroupableObjects = MultiselectManager.GetSelectedPOPobjects();

        // One disallowed object rejects the whole selection.
        for (int i = 0; i < selectedGroupableObjects.Count; i++)
        {
            if (!CheckForAligment(selectedGroupableObjects[i]))
            {
                ActivateGroupUI(false);
                selectedGroupableObjects.Clear();
                return false;
            }
        }

        // At least two objects are needed, and the count must equal the current mode's selection
        // list.
        if (URGui.in3D)
        {
            if (selectedGroupableObjects.Count < 2 || selectedGroupableObjects.Count != MultiselectManager.selectedObjectsList3D.Count)
            {
                ActivateGroupUI(false);
                return false;
            }
        }
        else
        {
            if (selectedGroupableObjects.Count < 2 || selectedGroupableObjects.Count != MultiselectManager.selectedObjectsList2D.Count)
            {
                ActivateGroupUI(false);
                return false;
            }
        }       

        // The alignment group shows only in 2D (see ActivateGroupUI), but the gap check runs in
        // both modes.
        ActivateGroupUI(true);
        CheckForEqualDistance();

        return true;
    }
    private void ActivateGroupUI(bool _activate)
    {
        // Stays hidden in 3D whatever is passed.
        alignmentGroup.SetActive(_activate && !URGui.in3D);
    }

    public override void CloseModule()
    {
        base.CloseModule();
        ActivateGroupUI(false);
        ActivateDistanceBlok(false);
    }

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        base.SetObject(_pobj, _myParent, enable);
        ActivateDistanceBlok(false);    //Shows margin between selected objects or not

        // When grouped objects are in the multi-selection, the alignment group stays hidden and
        // the selection is not collected.
        if (MultiselectManager.hasMultiSelectedGroups)
        {
            ActivateGroupUI(false);
            return;
        }
        CheckAndGetFromMultiSelect(_pobj.gameObject, true);
    }

    void OnDisable()
    {
        ActivateDistanceBlok(false);    //Shows margin between selected objects or not 
        selectedGroupableObjects = new List<POPObject>();
    }

    //Checks if the selected objects are equally spaced
    public void CheckForEqualDistance()
    {
        // A drawing multi-selection or fewer than two objects hides the margin block.
        if (MultiselectManager.hasMultiselectDrawing || selectedGroupableObjects == null || selectedGroupableObjects.Count < 2)
        {
            ActivateDistanceBlok(false);
            return;
        }
        first = null;
        last = null;

        ///find first and last
        Vector3 toLast = Vector3.zero;
        bool linearObj = true;  //Cashed value if the objects are aligned in one plane and distances are calculable
        // With more than two objects, first is the object farthest from item 0, which is one end
        // of the line. The list is then sorted by distance from first, so first is item 0 and last
        // is the farthest from it; ChangeDistance depends on this order.
        if (selectedGroupableObjects.Count > 2)
        {
            ///find first
            first = GetFurtherObject(selectedGroupableObjects, selectedGroupableObjects[0]);
            Vector3 fPos = first.transform.localPosition;
            ///find last
            selectedGroupableObjects.Sort((POPObject a, POPObject b) => (a.transform.localPosition - fPos).magnitude.CompareTo((b.transform.localPosition - fPos).magnitude));
            last = selectedGroupableObjects[selectedGroupableObjects.Count - 1];

            if (first == null)
            {
                first = selectedGroupableObjects[0];
            }
            ///calc direction
            toLast = last.transform.localPosition - first.transform.localPosition;
            ///check for linear
            for (int i = 1; i < selectedGroupableObjects.Count; i++)
            {
                Vector3 toCurrent = selectedGroupableObjects[i].transform.localPosition - first.transform.localPosition;

                // Every object must lie on the first-to-last line, in either direction, within
                // 0.0001 of a cosine of 1. Example: first at (0,0,0), last at (4,0,0) and an item
                // at (2,0.1,0) give a dot of about 0.99875, which hides the block. An item at
                // first's position has a zero vector and a dot of 0, so it also fails.
                if (!Mathf.Abs(Vector3.Dot(toLast.normalized, toCurrent.normalized)).Approximately(1.0f, 0.0001f))
                {
                    linearObj = false;
                    break;
                }
            }
        }
        else
        {
            // Two objects are always on one line, so no check is made and selection order decides
            // first and last.
            first = selectedGroupableObjects[0];
            last = selectedGroupableObjects[1];
            toLast = last.transform.localPosition - first.transform.localPosition;
        }

        if (!linearObj)
        {
            ActivateDistanceBlok(false);
            return;
        }

        Vector3 f = Vector3.zero;
        Vector3 l = Vector3.zero;
        List<BoxCollider> coll = new List<BoxCollider>();
        for (int i = 0; i < selectedGroupableObjects.Count; i++)
        {
            // Gives each object a BoxCollider if it has none, so the raycasts below can hit it;
            // coll[i] matches list index i. TransformVector turns the collider center into a world
            // offset from the pivot, which is used for the ray origins.
            coll.Add(selectedGroupableObjects[i].gameObject.AddComponentIfNotExists<BoxCollider>());
            if (selectedGroupableObjects[i] == first)
                f = first.transform.TransformVector(coll[i].center);
            if (selectedGroupableObjects[i] == last)
                l = last.transform.TransformVector(coll[i].center);
        }

        if (URGui.in3D)
        {
            //Shift calculation
            firstShift = first.instanceGO.transform.InverseTransformPoint(FUtilities.GetTrullyBoundsOfHierarchy(first.instanceGO, false, true).center);
            lastShift = last.instanceGO.transform.InverseTransformPoint(FUtilities.GetTrullyBoundsOfHierarchy(last.instanceGO, false, true).center);
        }

        // The 2D mask is used in both modes.
        LayerMask lm = URGui.mask2D;
                
        List<RaycastHit> hits1 = new List<RaycastHit>();
        List<RaycastHit> hits2 = new List<RaycastHit>();

        // Casts from first's collider center toward last, as far as the pivot distance, and keeps
        // only hits on selected objects, nearest first. A Unity ray does not report a collider it
        // starts inside, so this list holds the faces of the other objects that face first.
        List<RaycastHit> hits = new List<RaycastHit>(Physics.RaycastAll(first.transform.position + f, toLast, (first.transform.position - last.transform.position).magnitude, lm));

        for (int i = 0; i < hits.Count; i++)
        {
            POPObject _pobj = CUtility.GetPOPObject(hits[i].transform.gameObject);
            if (_pobj == null) continue;
            if (selectedGroupableObjects.Contains(_pobj))
            {
                FUtilities.AddIfNotContains(hits1, hits[i]);
            }
        }

        hits1.Sort((RaycastHit A, RaycastHit B) => A.distance.CompareTo(B.distance));

        // The reverse ray from last collects the faces that face last, nearest to last first.
        hits = new List<RaycastHit>(Physics.RaycastAll(last.transform.position + l, -1.0f * toLast, (first.transform.position - last.transform.position).magnitude, lm));

        for (int i = 0; i < hits.Count; i++)
        {
            POPObject _pobj = CUtility.GetPOPObject(hits[i].transform.gameObject);
            if (_pobj == null) continue;
            if (selectedGroupableObjects.Contains(_pobj))
            {
                FUtilities.AddIfNotContains(hits2, hits[i]);
            }
        }
        hits2.Sort((RaycastHit A, RaycastHit B) => A.distance.CompareTo(B.distance));

        //not for walls part
        if (hits1.Count != hits2.Count)
        {
            ActivateDistanceBlok(false);
            return;
        }

        // Gap i pairs hits1 counted from the far end with hits2 counted from the near end. For i 0
        // this is the face of last toward first against the face of the object before it toward
        // last, which is the last gap. The sign is positive when the gap points along toLast and
        // negative when objects overlap.
        distance = 0.0f;
        bool equalDist = true;
        for (int i = 0; i < hits2.Count; i++)
        {
            float distanceCheck = (hits1[hits2.Count - i - 1].point - hits2[i].point).magnitude *
                    Mathf.Sign(Mathf.Cos(Vector3.Angle(toLast, (hits1[hits2.Count - i - 1].point - hits2[i].point))));
            if (distanceCheck < 0 && !distanceCheck.Approximately(0.0f,0.001f))
            {
                equalDist = false;
                break;
            }
            //check every next is equal
            if (i == 0)
            {
                distance = distanceCheck;
            }
            else
            {
                // Each gap must match the first within 0.001: gaps of 2.0 and 2.0005 pass, while
                // 2.0 and 2.01 hide the block. With no hits at all the loop is skipped and a
                // margin of 0 is shown.
                if (!distance.Approximately(distanceCheck, 0.001f))
                {
                    equalDist = false;
                    break;
                }
            }
        }
        if (!equalDist)
        {
            ActivateDistanceBlok(false);
            return;
        }

        ActivateDistanceBlok(true); //Shows margin between selected objects or not
        marginInput.SetText(FUtilities.FloatToString(distance,""), true);
        OnValidateEqualDistance?.Invoke(toLast);
    }

    //Spread objects vertically with the same intervals and the least bounds
    private void SpreadObjectsVert(List<POPObject> _objs)
    {
        // Sorts the shared selection list in place by bounds center z, so the spread runs bottom
        // to top; CheckForEqualDistance re-sorts it afterwards.
        _objs.Sort((POPObject A, POPObject B) =>{
            if (A.BBounds.center.z > B.BBounds.center.z) return 1;
            if (A.BBounds.center.z < B.BBounds.center.z) return -1;
            return 0;
        });

        Bounds general = GetActualGeneralBounds(_objs);
        float allObjsSizeZ = 0.0f;
        List<KeyValuePair<POPObject, Bounds>> objList = new List<KeyValuePair<POPObject, Bounds>>();
        List<ICommand> commands = new List<ICommand>();

        for (int i = 0; i < _objs.Count; i++)
        {
            Bounds current = GetActualBounds(_objs[i]);
            allObjsSizeZ += current.size.z;
            objList.Add(new KeyValuePair<POPObject, Bounds>(_objs[i], current));
        }

        // Free space divided among n-1 gaps. Example: a union 10 deep holding three objects 2 deep
        // each gives (10-6)/2 = 2. The two end objects never move, so with two objects nothing
        // moves and no undo entry is made.
        float margin = (general.size.z - allObjsSizeZ) / (_objs.Count - 1f);

        float pointer = 0.0f;
        for (int i = 0; i < objList.Count; i++)
        {
            objList[i].Key.InitURState();
            Vector3 targetPosition;
            if (objList[i].Key is PolygonalChain)
                targetPosition = (objList[i].Key as PolygonalChain).BBounds.center;
            else targetPosition = objList[i].Key.transform.position;
            // An end object sets pointer to its far edge, treating the target position as its
            // center; each middle object is then placed one margin past the previous edge.
            // Example: a first object at z 1 and 2 deep gives pointer 2; the next 2-deep object is
            // centered at 2+2+1 = 5, and pointer becomes 6.
            if (i == 0 || i == objList.Count - 1)
            {
                pointer = targetPosition.z + objList[i].Value.size.z * 0.5f;
            }
            else
            {
                pointer += margin + objList[i].Value.size.z * 0.5f;

                targetPosition.z = pointer;
                // Only z changes; the other coordinates keep the object's current position.
                objList[i].Key.MoveToWorldPosition(targetPosition);

                pointer += objList[i].Value.size.z * 0.5f;
                
                ICommand align = objList[i].Key.GetUR();
                if (align != null) commands.Add(align);
                if (URGui.in3D) objList[i].Key.Update3D();
            }            
        }
        if (commands.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(commands.ToArray()) { sType = UndoRedoStateType.b2d3d });

        if (MultiselectManager.Selected != null)
            MultiselectManager.Selected.BroadcastMessage("UpdateGroupSizes", SendMessageOptions.DontRequireReceiver);

        //Check if margin should be shown (after align)
        CheckForEqualDistance();
    }

    //Spread objects harisontaly with the same intervals and the least bounds
    private void SpreadObjectsHor(List<POPObject> _objs)
    {
        // Works like SpreadObjectsVert but on x, sorted by bounds center x from left to right.
        _objs.Sort((POPObject A, POPObject B) => {
            if (A.BBounds.center.x > B.BBounds.center.x) return 1;
            if (A.BBounds.center.x < B.BBounds.center.x) return -1;
            return 0;
        });

        Bounds general = GetActualGeneralBounds(_objs);
        float allObjsSizeX = 0.0f;
        List<KeyValuePair<POPObject, Bounds>> objList = new List<KeyValuePair<POPObject, Bounds>>();
        List<ICommand> commands = new List<ICommand>();

        for (int i = 0; i < _objs.Count; i++)
        {
            Bounds current = GetActualBounds(_objs[i]);
            allObjsSizeX += current.size.x;
            objList.Add(new KeyValuePair<POPObject, Bounds>(_objs[i], current));
        }

        // Free width split into n-1 equal gaps; only the objects between the leftmost and the
        // rightmost move.
        float margin = (general.size.x - allObjsSizeX) / (_objs.Count - 1f);

        float pointer = 0.0f;
        for (int i = 0; i < objList.Count; i++)
        {
            objList[i].Key.InitURState();
            Vector3 targetPosition;
            if (objList[i].Key is PolygonalChain)
                targetPosition = (objList[i].Key as PolygonalChain).BBounds.center;
            else targetPosition = objList[i].Key.transform.position;
            if (i == 0 || i == objList.Count - 1)
            {
                pointer = targetPosition.x + objList[i].Value.size.x * 0.5f;
            }
            else
            {
                pointer += margin + objList[i].Value.size.x * 0.5f;
                targetPosition.x = pointer;

                objList[i].Key.MoveToWorldPosition(targetPosition);

                pointer += objList[i].Value.size.x * 0.5f;

                // Undo commands come only from the moved middle objects and are merged into one
                // URList below.
                ICommand align = objList[i].Key.GetUR();
                if (align != null) commands.Add(align);
            }
        }
        if (commands.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(commands.ToArray()) { sType = UndoRedoStateType.b2d3d });

        if (MultiselectManager.Selected != null)
            MultiselectManager.Selected.BroadcastMessage("UpdateGroupSizes", SendMessageOptions.DontRequireReceiver);

        //Check if margin should be shown (after align)
        CheckForEqualDistance();
    }
}
