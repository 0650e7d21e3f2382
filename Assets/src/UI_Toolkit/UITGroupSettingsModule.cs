/*
 * Shows a settings panel for a multi-object selection, with align buttons, a group button and a
 * distance field that appears only when the objects sit on one line with equal gaps. Show runs
 * CheckAndGetFromMultiSelect, which fills selectedGroupableObjects and then calls
 * CheckForEqualDistance. That call picks the end objects first and last, sorts the list along the
 * line and measures the gaps by raycasts into distance, the base that ChangeDistance edits from.
 * Two screen dots track first and last while the distance field is shown. After moving objects,
 * the align, spread and distance paths collect undo snapshots and broadcast UpdateGroupSizes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class UITGroupSettingsModule : UITObjCommonModule
{
    #region private variables

    /// <summary>
    /// Holds only objects that passed CheckForAligment. CheckAndGetFromMultiSelect replaces or
    /// clears it, and CheckForEqualDistance and the spread methods sort it in place, so its order
    /// changes after each of those calls.
    /// </summary>
    List<POPObject> selectedGroupableObjects = new List<POPObject>();

    private PFloatInputBlok marginInput;
    private PToggleGroupElement directionGroup;
    private VisualElement groupButton;

    private VisualElement blueMarker, redMarker;
    private VisualElement marginBlok;

    /// <summary>
    /// Backing field for ShowMarkers. It is also the loop condition of ShowMarkersIE, so setting it
    /// false ends that loop.
    /// </summary>
    private bool showMarkers_local = false;

    /// <summary>
    /// End objects of the line chosen by CheckForEqualDistance. ChangeDistance takes its direction
    /// from them and the markers follow them.
    /// </summary>
    private POPObject first, last;
    /// <summary>
    /// Used only in 3D: offsets in each instanceGO's local space from its pivot to the centre of
    /// its hierarchy bounds, so the markers sit on the visual centre.
    /// </summary>
    private Vector3 firstShift, lastShift;
    /// <summary>
    /// Measured gap between neighbouring objects. ChangeDistance moves objects by the difference
    /// between a new value and this one.
    /// </summary>
    private float distance;

    #endregion

    #region public methods

    public override void Init(VisualElement _parent)
    {
        base.Init(_parent);

        // Replaces main with the template root after base.Init, so GetElements must run afterwards
        // because every query goes through main.
        main = UXMLElements.DefaultElements.groupSettingsModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
    }

    #endregion

    #region private methods
    private void GetElements()
    {
        var alignButtons = main.Q<VisualElement>("AlignGroup").Query<PIconButton>().ToList();

        for (int i = 0; i < alignButtons.Count; i++)
        {
            // Copies the index so each lambda captures its own value. Without the copy, every
            // button would see the final value of i. A button's position in AlignGroup becomes the
            // _type passed to SetObjectsAlignment.
            int k = i;
            alignButtons[i].clicked += () => { SetObjectsAlignment(k); };
        }

        main.Q<PIconButton>("About-align-button").clicked += ShowAboutAlign;

        //distance settings
        marginInput = new PFloatInputBlok(main.Q<VisualElement>("margininput"));
        marginInput.caption.BindLabel("distance between objects");
        // Every edit of the field goes to ChangeDistance, including each step of a slider drag.
        marginInput.myField.onChange += ChangeDistance;

        marginBlok = main.Q<VisualElement>("marginblok");

        //direction group
        directionGroup = main.Q<PToggleGroupElement>("directionsgroup");

        // Each direction toggle only switches its selected style. ChangeDistance reads the chosen
        // direction from directionGroup.Value.
        PToggleContainer left = directionGroup.Q<PToggleContainer>("left");
        left.onChangeState += () =>
        {
            left.EnableInClassList("icon-button-selected", left.Value);
        };

        PToggleContainer both = directionGroup.Q<PToggleContainer>("both");
        both.onChangeState += () =>
        {
            both.EnableInClassList("icon-button-selected", both.Value);
        };

        PToggleContainer right = directionGroup.Q<PToggleContainer>("right");
        right.onChangeState += () =>
        {
            right.EnableInClassList("icon-button-selected", right.Value);
        };

        //group button
        var buttonsBlok = main.Q<VisualElement>("buttonsblok");
        groupButton = buttonsBlok.Q<VisualElement>("groupbutton");

        // The Clickable on the whole element does the grouping, while the inner icon button only
        // opens an info banner.
        groupButton.AddManipulator(new Clickable(GroupSelectedObjects));
        groupButton.Q<Label>().BindLabel("group");
        groupButton.Q<PIconButton>().clicked += () => ReleaseNoteManager.ShowInfoPointBanner("info.creategroup");
        groupButton.Q<VisualElement>("icon").AddToClassList("group-16");

        //markers
        redMarker = CreateMarker(ColorHelper.RGBFromHex("FF473F"));
        // Both markers are built once here. ShowMarkers only attaches them to the document root or
        // detaches them.
        blueMarker = CreateMarker(ColorHelper.RGBFromHex("269CFF"));
    }

    /// <summary>
    /// Builds a 16 by 16 dot whose corner radius of 8 makes it a circle. Ignoring picking lets
    /// pointer events pass through the dot.
    /// </summary>
    private VisualElement CreateMarker(Color color)
    {
        VisualElement v = new VisualElement();
        v.style.width = 16;
        v.style.height = 16;
        v.style.borderTopLeftRadius = v.style.borderTopRightRadius =
        v.style.borderBottomLeftRadius = v.style.borderBottomRightRadius = 8;
        v.style.backgroundColor = color;
        v.style.position = Position.Absolute;
        v.pickingMode = PickingMode.Ignore;

        return v;
    }

    /// <summary>
    /// Hides the distance block first. Only CheckForEqualDistance, reached through
    /// CheckAndGetFromMultiSelect, can show it again.
    /// </summary>
    public override void Show(POPObject pObject)
    {
        base.Show(pObject);
        UpdateValues();

        ActivateMarginBlok(false);

        // If any group is among the selected objects, the module does not apply and hides itself.
        if (MultiselectManager.hasMultiSelectedGroups)
        {
            ActivateAlignBlok(false);
            Hide();
            return;
        }

        // A failed selection check hides the whole module.
        bool success = CheckAndGetFromMultiSelect(myObj.gameObject, true);

        if (!success)
            Hide();
    }

    public override void UpdateValues()
    {
        base.UpdateValues();
    }

    public override void Hide()
    {
        base.Hide();
        // Detaches the markers so they do not stay on screen after the panel closes.
        ShowMarkers = false;
    }

    /// <summary>
    /// Inserting at index 0 puts the dots first among the root's children, so UI Toolkit draws them
    /// behind later siblings.
    /// </summary>
    private bool ShowMarkers
    {
        get { return showMarkers_local; }
        set
        {
            if (value)
            {
                UITMain.MainDocumentRootVisualElement.Insert(0, blueMarker);
                UITMain.MainDocumentRootVisualElement.Insert(0, redMarker);
            }
            else
            {
                blueMarker.RemoveFromHierarchy();
                redMarker.RemoveFromHierarchy();
            }

            showMarkers_local = value;
        }
    }

    /// <summary>
    /// Returns at once if markers are already shown, so repeated calls from ActivateMarginBlok
    /// never start a second loop. Each pass converts a world point to screen pixels, flips y
    /// because screen y grows upward, divides by uiScale and subtracts 8 to centre the dot. For p =
    /// (400, 300), Screen.height 1000 and uiScale 2, that gives left 192 and top 342.
    /// </summary>
    IEnumerator ShowMarkersIE()
    {
        if (ShowMarkers)
            yield break;

        ShowMarkers = true;

        while (ShowMarkers)
        {
            if (!ShowMarkers)
                yield break;

            // Positions update only while the distance block is drawn and both ends are known.
            // Otherwise the loop just keeps yielding.
            if (marginBlok.IsDrawn() && first != null && last != null)
            {
                Vector3 p;

                // In 3D the dot follows the instance object plus its bounds offset. In 2D it
                // follows the object's own pivot.
                if (URGui.in3D)
                {
                    p = CCamera.current.WorldToScreenPoint(first.instanceGO.transform.position + firstShift);
                    blueMarker.style.left = p.x / UITMain.uiScale - 8;
                    blueMarker.style.top = (Screen.height - p.y) / UITMain.uiScale - 8;

                    p = CCamera.current.WorldToScreenPoint(last.instanceGO.transform.position + lastShift);
                    redMarker.style.left = p.x / UITMain.uiScale - 8;
                    redMarker.style.top = (Screen.height - p.y) / UITMain.uiScale - 8;
                }
                else
                {
                    // 2D branch: the dots sit on the pivots of first and last.
                    p = CCamera.current.WorldToScreenPoint(first.transform.position);
                    blueMarker.style.left = p.x / UITMain.uiScale - 8;
                    blueMarker.style.top = (Screen.height - p.y) / UITMain.uiScale - 8;

                    p = CCamera.current.WorldToScreenPoint(last.transform.position);
                    redMarker.style.left = p.x / UITMain.uiScale - 8;
                    redMarker.style.top = (Screen.height - p.y) / UITMain.uiScale - 8;
                }
            }

            yield return true;
        }
    }

    void ShowAboutAlign()
    {
        ReleaseNoteManager.ShowInfoPointBanner("alignment");
    }

    /// <summary>
    /// Moves each object along the first-to-last direction by dist * (k*(n-1) + i), so every
    /// neighbouring gap changes by dist. This relies on list index 0 being first. With n = 3 and
    /// dist = 1: k = 0 gives shifts 0, 1, 2 (first stays), k = -1 gives -2, -1, 0 (last stays), and
    /// k = -0.5 gives -1, 0, 1 (the middle stays).
    /// </summary>
    private void ChangeDistance(float t)
    {
        if (FloatInputUIHelper.SliderOrColorChangeInProcess)
        {
            // During a slider drag, each step skips undo snapshots, and the list is handed to
            // WaitForSliderEnd under the "ChangeMargin" key.
            CommonHelper.RunCoroutine(MultiselectManager.WaitForSliderEnd(selectedGroupableObjects, "ChangeMargin"));
        }

        List<ICommand> urs = new List<ICommand>();

        // Negative gaps are clamped to zero before the delta is taken.
        t = Mathf.Max(t, 0);

        float dist = t - distance;

        Vector3 dir = (last.transform.localPosition - first.transform.localPosition).normalized;

        float k = 0;

        // Direction value 0 keeps the last object fixed, value 1 keeps the centre fixed, and any
        // other value keeps first fixed.
        if (directionGroup.Value == 0)
            k = -1;

        if (directionGroup.Value == 1)
            k = -0.5f;

        for (int i = 0; i < selectedGroupableObjects.Count; i++)
        {
            if (!FloatInputUIHelper.SliderOrColorChangeInProcess)
                selectedGroupableObjects[i].InitURState();

            selectedGroupableObjects[i].transform.localPosition += dist * dir * (k * (selectedGroupableObjects.Count - 1) + i);
            selectedGroupableObjects[i].Update3D();

            if (!FloatInputUIHelper.SliderOrColorChangeInProcess)
                urs.AddIfNotNull(selectedGroupableObjects[i].GetUR());
        }

        if (MultiselectManager.Selected != null)
            MultiselectManager.Selected.BroadcastMessage("UpdateGroupSizes", SendMessageOptions.DontRequireReceiver);

        // Stores the new gap so the next edit is relative to it. The field then shows the clamped
        // value without firing onChange again.
        distance = t;

        marginInput.SetValueWithoutNotify(distance);

        if (!FloatInputUIHelper.SliderOrColorChangeInProcess)
            UndoRedo.InsertIntoUndoRedo(new URList("Change margin", urs, null));
    }

    private void ActivateAlignBlok(bool _activate)
    {
        // The align buttons stay hidden in 3D even when the block is activated, but the group
        // button follows the flag in both modes.
        main.Q<VisualElement>("alignblok").SetVisible(_activate && !URGui.in3D);
        groupButton.parent.SetVisible(_activate);
    }

    /// <summary>
    /// Activating starts the marker coroutine, which does nothing if one is already running.
    /// Deactivating detaches the markers directly.
    /// </summary>
    private void ActivateMarginBlok(bool _active)
    {
        marginBlok.SetVisible(_active);

        if(_active)
            CommonHelper.RunCoroutine(ShowMarkersIE());
        else
            ShowMarkers = _active;
    }

    private void GroupSelectedObjects()
    {
        // Grouping needs at least two objects, and clicks are ignored while the button is not
        // drawn.
        if (selectedGroupableObjects == null || selectedGroupableObjects.Count < 2)
            return;

        if (!groupButton.IsDrawn())
            return;

        MultiselectManager.GroupSelectedObjects(selectedGroupableObjects);
    }

    /// <summary>
    /// Rejects null, wall plans, holes and rooms. One such object in the selection disables the
    /// whole module.
    /// </summary>
    private bool CheckForAligment(POPObject pobj)
    {
        if (pobj == null)
            return false;

        if (pobj is UFWallsPlan)
            return false;

        if (pobj is UFHole)
            return false;

        if (pobj is Room)
            return false;

        return true;
    }

    private bool CheckAndGetFromMultiSelect(GameObject _g, bool _select)
    {
        if (_g == null)
            return false;

        var _pObj = CUtility.GetPOPObject(_g);

        // When selecting, an object that does not resolve to a POPObject empties the list and
        // hides the align block.
        if (_select && _pObj == null)
        {
            ActivateAlignBlok(false);
            selectedGroupableObjects = new List<POPObject>();
            return false;
        }

        selectedGroupableObjects = MultiselectManager.GetSelectedPOPobjects();

        for (int i = 0; i < selectedGroupableObjects.Count; i++)
        {
            if (CheckForAligment(selectedGroupableObjects[i]) == false)
            {
                ActivateAlignBlok(false);
                selectedGroupableObjects.Clear();
                return false;
            }
        }

        if (URGui.in3D)
        {
            // Needs at least two objects, and the POPObject list must be the same size as the
            // current mode's selection list.
            if (selectedGroupableObjects.Count < 2 || selectedGroupableObjects.Count != MultiselectManager.selectedObjectsList3D.Count)
            {
                ActivateAlignBlok(false);
                return false;
            }
        }
        else
        {
            if (selectedGroupableObjects.Count < 2 || selectedGroupableObjects.Count != MultiselectManager.selectedObjectsList2D.Count)
            {
                ActivateAlignBlok(false);
                return false;
            }
        }

        // Only a fully valid selection reaches here and goes on to the equal-distance check.
        ActivateAlignBlok(true);
        CheckForEqualDistance();

        return true;
    }

    /// <summary>
    /// Shows the distance block only when no multiselect drawing is active, there are at least two
    /// objects, they are collinear, and every gap is equal within 0.001.
    /// </summary>
    public void CheckForEqualDistance()
    {
        if (MultiselectManager.hasMultiselectDrawing || selectedGroupableObjects == null || selectedGroupableObjects.Count < 2)
        {
            ActivateMarginBlok(false);
            return;
        }

        first = null;
        last = null;

        Vector3 dir;
        bool onSameLine = true;

        // For more than two objects, first becomes the object furthest from list[0], which is one
        // end of the line. Sorting by distance from first makes the last entry the other end.
        if (selectedGroupableObjects.Count > 2)
        {
            first = GetFurtherObject(selectedGroupableObjects, selectedGroupableObjects[0]);

            var fPos = first.transform.localPosition;

            selectedGroupableObjects.Sort((POPObject a, POPObject b) =>
                  (a.transform.localPosition - fPos).magnitude.CompareTo((b.transform.localPosition - fPos).magnitude));

            last = selectedGroupableObjects[selectedGroupableObjects.Count - 1];

            if (first == null)
                first = selectedGroupableObjects[0];

            dir = last.transform.localPosition - first.transform.localPosition;

            // Starts at 1 because after the sort index 0 is normally first itself. Each offset
            // from first must point along or against dir, with the absolute dot of the unit
            // vectors within 0.0001 of 1.
            for (int i = 1; i < selectedGroupableObjects.Count; i++)
            {
                var d = selectedGroupableObjects[i].transform.localPosition - first.transform.localPosition;

                if (Mathf.Abs(Vector3.Dot(dir.normalized, d.normalized)).Approximately(1, 0.0001f) == false)
                {
                    onSameLine = false;
                    break;
                }
            }
        }
        else
        {
            // With exactly two objects, the list order decides the ends and no collinearity test
            // is needed.
            first = selectedGroupableObjects[0];
            last = selectedGroupableObjects[1];
            dir = last.transform.localPosition - first.transform.localPosition;
        }

        if (onSameLine == false)
        {
            ActivateMarginBlok(false);
            return;
        }

        var firstCenter = Vector3.zero;
        var lastCenter = Vector3.zero;
        var boxc = new List<BoxCollider>();

        for (int i = 0; i < selectedGroupableObjects.Count; i++)
        {
            // Makes sure each object has a BoxCollider so the raycasts below can hit it. boxc[i]
            // matches list index i. TransformVector turns the collider centre into a world offset
            // without adding position.
            boxc.Add(selectedGroupableObjects[i].gameObject.AddComponentIfNotExists<BoxCollider>());

            if (selectedGroupableObjects[i] == first)
                firstCenter = first.transform.TransformVector(boxc[i].center);

            if (selectedGroupableObjects[i] == last)
                lastCenter = last.transform.TransformVector(boxc[i].center);
        }

        if (URGui.in3D)
        {
            // Only 3D needs these offsets, because the 2D marker path uses plain pivots.
            firstShift = first.instanceGO.transform.InverseTransformPoint(first.instanceGO.GetTrullyBoundsOfHierarchy().center);
            lastShift = last.instanceGO.transform.InverseTransformPoint(last.instanceGO.GetTrullyBoundsOfHierarchy().center);
        }

        var mask = URGui.mask2D;

        var l1 = new List<RaycastHit>();
        var l2 = new List<RaycastHit>();

        var hits = new List<RaycastHit>();

        // Casts from first's collider centre toward last, over the pivot-to-pivot length, and
        // keeps hits on selected objects only. Unity raycasts skip colliders that contain the
        // origin, so first itself is normally not hit, and sorting by distance leaves the faces
        // that look back toward first.
        hits.AddRange(Physics.RaycastAll(first.transform.position + firstCenter, dir, (first.transform.position - last.transform.position).magnitude, mask));

        for (int i = 0; i < hits.Count; i++)
        {
            var p = CUtility.GetPOPObject(hits[i].transform.gameObject);

            if (p == null)
                continue;

            if (selectedGroupableObjects.Contains(p))
            {
                l1.AddIfNotContains(hits[i]);
            }
        }

        l1.Sort((RaycastHit A, RaycastHit B) => A.distance.CompareTo(B.distance));

        hits = new List<RaycastHit>();
        // The mirror cast from last toward first collects the faces that look toward last. Both
        // lists must be the same length, or the line is not a clean chain.
        hits.AddRange(Physics.RaycastAll(last.transform.position + lastCenter, -dir, (first.transform.position - last.transform.position).magnitude, mask));

        for (int i = 0; i < hits.Count; i++)
        {
            var p = CUtility.GetPOPObject(hits[i].transform.gameObject);

            if (p == null)
                continue;

            if (selectedGroupableObjects.Contains(p))
            {
                l2.AddIfNotContains(hits[i]);
            }
        }

        l2.Sort((RaycastHit A, RaycastHit B) => A.distance.CompareTo(B.distance));

        if (l1.Count != l2.Count)
        {
            ActivateMarginBlok(false);
            return;
        }

        distance = 0;

        var isOk = true;

        for (int i = 0; i < l2.Count; i++)
        {
            // Pairs the i-th face from the last side with the matching face from the first side.
            // For objects A, B, C the pairs are (C near face, B far face) and then (B near face, A
            // far face), and each pair spans one gap.
            var d = (l1[l2.Count - i - 1].point - l2[i].point).magnitude;

            // The gap gets a sign from the angle to dir. A clearly negative gap stops the check.
            d *= Mathf.Sign(Mathf.Cos(Vector3.Angle(dir, l1[l2.Count - i - 1].point - l2[i].point)));

            if (d < 0 && !d.Approximately(0, 0.001f))
            {
                isOk = false;
                break;
            }

            // The first gap becomes the reference, and every later one must match it within 0.001.
            // For example, gaps of 0.5 and 0.5 give distance 0.5, while 0.5 and 0.7 hide the
            // block.
            if (i == 0)
                distance = d;
            else
            {
                isOk = distance.Approximately(d, 0.001f);

                if (isOk == false)
                    break;
            }
        }

        if (!isOk)
        {
            ActivateMarginBlok(false);
            return;
        }

        ActivateMarginBlok(true);
        marginInput.SetValueWithoutNotify(distance);
    }

    /// <summary>
    /// Returns the list item whose localPosition is furthest from _p. On a tie the earlier one
    /// stays because the comparison is strict. A null or empty list returns _p.
    /// </summary>
    private POPObject GetFurtherObject(List<POPObject> _list, POPObject _p)
    {
        if (_list == null || _list.Count == 0)
            return _p;

        POPObject result = _p;

        for (int i = 0; i < _list.Count; i++)
        {
            if ((_p.transform.localPosition - result.transform.localPosition).magnitude < (_p.transform.localPosition - _list[i].transform.localPosition).magnitude)
            {
                result = _list[i];
            }
        }

        return result;
    }

    /// <summary>
    /// Keeps the two outermost objects in place along z and spaces the middle ones so that all gaps
    /// are equal. space = (span of the union bounds − sum of sizes) / (n − 1). For example, a span
    /// of 10 with three objects of size 2 gives space 2.
    /// </summary>
    private void SpreadObjectsVert(List<POPObject> _objs)
    {
        _objs.Sort((POPObject A, POPObject B) =>
        {
            if (A.BBounds.center.z > B.BBounds.center.z)
                return 1;
            else if (A.BBounds.center.z < B.BBounds.center.z)
                return -1;
            return 0;
        });

        var gb = GetActualGeneralBounds(_objs);

        float maxSize = 0;

        var objs = new List<KeyValuePair<POPObject, Bounds>>();
        var urs = new List<ICommand>();

        for (int i = 0; i < _objs.Count; i++)
        {
            var b = GetActualBounds(_objs[i]);
            maxSize += b.size.z;
            objs.Add(new KeyValuePair<POPObject, Bounds>(_objs[i], b));
        }

        var space = (gb.size.z - maxSize) / (objs.Count - 1);

        var anchor = 0f;

        for (int i = 0; i < objs.Count; i++)
        {
            objs[i].Key.InitURState();

            Vector3 pos;

            if (objs[i].Key is PolygonalChain pchain)
                pos = pchain.BBounds.center;
            else
                pos = objs[i].Key.transform.position;

            // The ends are not moved. They only reset the anchor to the end's pivot (bounds centre
            // for chains) plus half its size, so only middle objects get undo entries. For
            // example, an end at z = 1 with size 2 gives an anchor of 2, the next object of size 2
            // is placed at 2 + 2 + 1 = 5, and the anchor becomes 6.
            if (i == 0 || i == objs.Count - 1)
            {
                anchor = pos.z + objs[i].Value.size.z * 0.5f;
                continue;
            }

            anchor += space + objs[i].Value.size.z * 0.5f;

            pos.z = anchor;
            objs[i].Key.MoveToWorldPosition(pos);

            anchor += objs[i].Value.size.z * 0.5f;

            var ur = objs[i].Key.GetUR();

            if (ur != null)
                urs.Add(ur);

            if (URGui.in3D)
                objs[i].Key.Update3D();
        }

        if (urs.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(urs.ToArray()) { sType = UndoRedoStateType.b2d3d });

        if (MultiselectManager.Selected != null)
            MultiselectManager.Selected.BroadcastMessage("UpdateGroupSizes", SendMessageOptions.DontRequireReceiver);

        // Positions and list order have changed, so the equal-distance check runs again.
        CheckForEqualDistance();
    }

    /// <summary>
    /// Same as the vertical spread, but along x and sorted by bounds centre x.
    /// </summary>
    private void SpreadObjectsHor(List<POPObject> _objs)
    {
        _objs.Sort((POPObject A, POPObject B) =>
        {
            if (A.BBounds.center.x > B.BBounds.center.x)
                return 1;
            else if (A.BBounds.center.x < B.BBounds.center.x)
                return -1;
            return 0;
        });

        var gb = GetActualGeneralBounds(_objs);

        float maxSize = 0;

        var objs = new List<KeyValuePair<POPObject, Bounds>>();
        var urs = new List<ICommand>();

        for (int i = 0; i < _objs.Count; i++)
        {
            var b = GetActualBounds(_objs[i]);
            maxSize += b.size.x;
            objs.Add(new KeyValuePair<POPObject, Bounds>(_objs[i], b));
        }

        var space = (gb.size.x - maxSize) / (objs.Count - 1);

        var anchor = 0f;

        for (int i = 0; i < objs.Count; i++)
        {
            objs[i].Key.InitURState();

            Vector3 pos;

            if (objs[i].Key is PolygonalChain pchain)
                pos = pchain.BBounds.center;
            else
                pos = objs[i].Key.transform.position;

            if (i == 0 || i == objs.Count - 1)
            {
                anchor = pos.x + objs[i].Value.size.x * 0.5f;
                continue;
            }

            // Moves the anchor past the gap and half the object's width to reach its centre, then
            // past the other half after the move.
            anchor += space + objs[i].Value.size.x * 0.5f;

            pos.x = anchor;
            objs[i].Key.MoveToWorldPosition(pos);

            anchor += objs[i].Value.size.x * 0.5f;

            var ur = objs[i].Key.GetUR();

            if (ur != null)
                urs.Add(ur);
        }

        if (urs.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(urs.ToArray()) { sType = UndoRedoStateType.b2d3d });

        if (MultiselectManager.Selected != null)
            MultiselectManager.Selected.BroadcastMessage("UpdateGroupSizes", SendMessageOptions.DontRequireReceiver);

        CheckForEqualDistance();
    }

    /// <summary>
    /// Returns the union of per-object bounds. Drawn and 2D types use BBounds, and the rest use
    /// hierarchy bounds. The local flag keeps the initial 0.1 box at the origin out of the union,
    /// though an empty list still returns that box.
    /// </summary>
    private Bounds GetActualGeneralBounds(List<POPObject> popObject)
    {
        var bounds = new Bounds(Vector3.zero, Vector3.one * 0.1f);
        bool first = false;

        foreach (var item in popObject)
        {
            if (item is PolygonalChain || item is DrawingObject || item is Figure2D || item is DrawedTable || item is LabelControl)
            {
                if (!first)
                {
                    bounds = item.BBounds;
                    first = true;
                }
                else
                    bounds.Encapsulate(item.BBounds);
            }
            else
            {
                if (!first)
                {
                    bounds = new List<POPObject>() { item }.GetTrullyBoundsOfGameObjects();
                    first = true;
                }
                else
                    bounds.Encapsulate(new List<POPObject>() { item }.GetTrullyBoundsOfGameObjects());
            }
        }

        return bounds;
    }

    /// <summary>
    /// Uses the same type split as GetActualGeneralBounds, so one object's bounds match its share
    /// of the union.
    /// </summary>
    private Bounds GetActualBounds(POPObject popObject)
    {
        if (popObject is PolygonalChain || popObject is Figure2D || popObject is DrawingObject || popObject is DrawedTable || popObject is LabelControl)
            return popObject.BBounds;
        else
            return popObject.gameObject.GetTrullyBoundsOfHierarchy();
    }

    private void SetObjectsAlignment(int _type)
    {
        if (selectedGroupableObjects == null || selectedGroupableObjects.Count < 1)
            return;

        // Types 6 and 7 spread objects. Types 0 to 5 align each object's edge or centre to the
        // union bounds on a single axis.
        if (_type == 7)
        {
            SpreadObjectsVert(selectedGroupableObjects);
            return;
        }

        if (_type == 6)
        {
            SpreadObjectsHor(selectedGroupableObjects);
            return;
        }

        var gb = GetActualGeneralBounds(selectedGroupableObjects);

        var urs = new List<ICommand>();

        for (int i = 0; i < selectedGroupableObjects.Count; i++)
        {
            var p = selectedGroupableObjects[i];
            p.InitURState();

            Vector3 po = Vector3.zero, pt = Vector3.zero, z = Vector3.zero;

            var b = GetActualBounds(p);

            switch (_type)
            {
                case 0: //left                  
                    // Left edge example: a union centre x of 5 with width 10 gives po.x = 0. An
                    // object centred at 3 with width 2 gives pt.x = 2, so it shifts by −2 on x
                    // only.
                    po = gb.center - Vector3.right * gb.size.x * 0.5f;
                    pt = b.center - Vector3.right * 0.5f * b.size.x;
                    z = Vector3.right * (po - pt).x;
                    p.ShiftWorldPosition(z);
                    break;

                case 1: //center hor
                    po = gb.center;
                    pt = b.center;
                    z = Vector3.right * (po - pt).x;
                    p.ShiftWorldPosition(z);
                    break;

                case 2: //right
                    po = gb.center + Vector3.right * gb.size.x * 0.5f;
                    pt = b.center + Vector3.right * 0.5f * b.size.x;
                    z = Vector3.right * (po - pt).x;
                    p.ShiftWorldPosition(z);
                    break;

                case 3: //top
                    // Top and bottom work on the z axis, with top on the +z side.
                    po = gb.center + Vector3.forward * gb.size.z * 0.5f;
                    pt = b.center + Vector3.forward * 0.5f * b.size.z;
                    z = Vector3.forward * (po - pt).z;
                    p.ShiftWorldPosition(z);
                    break;

                case 4: //middle
                    po = gb.center;
                    pt = b.center;
                    z = Vector3.forward * (po - pt).z;
                    p.ShiftWorldPosition(z);
                    break;

                case 5: //bottom
                    po = gb.center - Vector3.forward * gb.size.z * 0.5f;
                    pt = b.center - Vector3.forward * 0.5f * b.size.z;
                    z = Vector3.forward * (po - pt).z;
                    p.ShiftWorldPosition(z);
                    break;
            }

            var ur = p.GetUR();

            if (ur != null)
                urs.Add(ur);
            if (URGui.in3D)
                p.Update3D();
        }

        // All snapshots go into one undo entry, added only when at least one object produced one.
        if (urs.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(urs.ToArray()) { sType = UndoRedoStateType.b2d3d });

        if (MultiselectManager.Selected != null)
            MultiselectManager.Selected.BroadcastMessage("UpdateGroupSizes", SendMessageOptions.DontRequireReceiver);

        CheckForEqualDistance();
    }

    #endregion
}
