/*
 * Maintains a panel listing the objects on the current floor. Objects sit under room entries, plus
 * one street entry for objects with no room, and group entries nest their members. Init builds the
 * UI once and wires search, filters and buttons. Show attaches the panel, subscribes to flat and
 * undo/redo events and rebuilds the list, and Hide reverses that. UpdateObjList reconciles entries
 * with the floor by object id, reusing, creating or destroying them. Static entry points route
 * adds, removes, grouping and selection through the first initialised instance, which the nested
 * entry classes also use for the shared container and click handling.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UIElements;
using System;
using System.Linq;
using System.Collections;

/// <summary>
/// Registers itself with the left screen area controller so that showing it can hide the other
/// windows there. The first instance to run Init becomes the static handler that every static entry
/// point and nested entry works through.
/// </summary>
public class UITObjectsList : IScreenAreaWindow
{
    public PInputField searchInput;
    PIconToggleElement filtersToggle;
    VisualElement objsContent;
    private VisualElement main;
    private VisualElement parent;
    private ScrollView myScroll;
    private UITObjListFilters filters;

    /// <summary>
    /// Room entries from the last rebuild, with the street entry appended last. It stays null until
    /// the first rebuild, which is why static callers check it before use.
    /// </summary>
    private List<UITRoomObject> roomObjects;
    /// <summary>
    /// Entries for every floor object from the last rebuild, group members included. The next
    /// rebuild uses it to reuse entries by object id instead of recreating them.
    /// </summary>
    private List<UITObjInList> allObjects;
    /// <summary>
    /// Single entry with no Room that collects the objects CUtility.GetRoom places in no room. It
    /// is created once and kept across rebuilds, and only cleared when there is no flat.
    /// </summary>
    private UITRoomObject street;
    private Action onClose;

    private ProjectEventsSubscriber flatSubscriber;
    private Flat currentFlat => flatSubscriber.CurrentFlat;

    /// <summary>
    /// Static instance used by nested classes and static callbacks. CheckHandler sets it to the
    /// first instance initialised, and Reset clears it.
    /// </summary>
    static UITObjectsList handler;
    public int maxInstancePerFrame = 200;
    private bool Inited;
    bool Active;
    private UITScreenAreaController _leftScreenAreaController;
    public bool IsActive => Active;

    public void HideWindow()
    {
        Hide();
    }

    public void Init(VisualElement _parent, UITScreenAreaController leftScreenAreaController)
    {
        // The guard keeps a second call from registering the window again or attaching duplicate
        // callbacks to the same elements.
        if (Inited)
            return;
        _leftScreenAreaController = leftScreenAreaController;
        _leftScreenAreaController.RegistryWindow(this);
        // Project changes, floor reloads and flat changes all end in StartUpdateList, and the same
        // OnFlatChange handler fills two of the slots.
        flatSubscriber = new(OnCurrentProjectChange, OnReloadFloor, OnFlatChange, OnFlatChange, null, null);
        // This must run before any entry is built, because entry constructors add their elements
        // to handler.objsContent and read its width.
        CheckHandler();

        main = UXMLElements.DefaultElements.objList.Instantiate().Q<VisualElement>("RootPanel");
        UITTranslationsManager.BindLabel(main.Q<Label>("obj-parent-caption"), "107_objects");

        parent = _parent.Q("ObjListParent");
        objsContent = main.Q<VisualElement>("ObjsListRoot");

        searchInput = main.Q<PInputField>("obj-search-input");
        
        searchInput.onSubmit += (val) => OnFiltersChange();
        searchInput.onCancel += OnFiltersChange;
        searchInput.Q<PIconButton>("resetSearchButton").clicked = ResetSearch;
        UITTranslationsManager.BindLabel(searchInput.Q<Label>("placeHolder"), "85_search");
        // The reset button is shown only while the search field holds text.
        searchInput.onChange += (val) =>
        {
            searchInput.Q<PIconButton>("resetSearchButton").SetVisible(!string.IsNullOrEmpty(searchInput.value));
        };

        UITTranslationsManager.BindLabel(main.Q<Label>("panel-caption"), "project structure");
        main.Q<PIconButton>("expand-all-objs-button").clicked = ExpandAll;
        new UITTooltipObject(main.Q<PIconButton>("expand-all-objs-button"), "collapse/expand");

        myScroll = main.Q<ScrollView>();

        filters = new UITObjListFilters();
        // The close callback reads filtersToggle when it fires, not now, so assigning the field a
        // few lines below is still early enough.
        filters.Init(main.Q<VisualElement>("FiltersBlok"), ()=> { filtersToggle.SetValue(false, true); }, OnFiltersChange);

        filtersToggle = main.Q<PIconToggleElement>("filters-toggle");
        filtersToggle.onValueChanged += (val) =>
        {
            filters.Show(val);
        };
        new UITTooltipObject(filtersToggle, "filters");
        main.Q<PIconButton>("close-main").clicked = CloseThis;
        main.Q<PIconButton>("About-button").clicked = () =>
        {
            ReleaseNoteManager.handler.ShowInfoBanneraByAlias("objectsList", main.Q<PIconButton>("About-button"));
        };
        Inited = true;
    }

    public void Show(Action _onClose = null)
    {
        if (Active)
            return;

        // Other windows in the left screen area are hidden first so this panel is alone there.
        _leftScreenAreaController.HideAllEcept(this);
        Active = true;
        // Undo/redo and flat events are only listened to while the panel is shown. Hide removes
        // both handlers, so the list can go stale while hidden and is rebuilt on every Show.
        UndoRedo.onURAction += OnURAction;
        flatSubscriber.Subscribe(false);
        onClose = _onClose;
        // The rebuild runs after Active is set, because UpdateObjList skips its work while the
        // panel is inactive.
        UpdateObjList();
        parent.Add(main);
        main.SetVisible(true);
    }

    private void CloseThis()
    {
        onClose?.Invoke();
        Hide();
    }

    public void Hide()
    {
        // The filters panel is closed too, through the toggle, so the toggle's change handler
        // hides the filter block.
        Active = false;
        flatSubscriber.Unsubscribe();
        UndoRedo.onURAction -= OnURAction;
        main.SetVisible(false);
        main.RemoveFromHierarchy();
        OnOffFiltersList(false);
    }

    private void OnCurrentProjectChange(Project project)
    {
        StartUpdateList();
    }

    private void OnOffFiltersList(bool enable)
    {
        if (filtersToggle != null)
        {
            filtersToggle.SetValue(enable, true);
        }
    }

    private void OnReloadFloor(Floor _fl)
    {
        StartUpdateList();
    }

    void OnFlatChange()
    {
        StartUpdateList();
    }
    /// <summary>
    /// Rebuilds entries, then clears the search text and the filters, so a new project, floor or
    /// flat starts with an unfiltered list. The reset runs even when the rebuild returned early
    /// because the panel is hidden.
    /// </summary>
    void StartUpdateList()
    {
        UpdateObjList();
        ResetSearch();
        filters.ResetFilters();
    }

    void CheckHandler()
    {
        // The first instance wins; handler is only reassigned here and in Reset.
        if (handler == null)
            handler = this;
    }

    bool expanded = false;
    bool updatingObjList;
    void ExpandAll()
    {
        // The flag flips even when there are no rooms yet, so the next click applies the opposite
        // state.
        expanded = !expanded;
        if (roomObjects == null)
            return;
        // Only rooms and their direct group entries are expanded or collapsed. Each ExpandChildren
        // call also saves the state as an option on the room or group.
        foreach (UITRoomObject room in roomObjects)
        {
            room.ExpandChildren(expanded);
            foreach (UITObjInList o in room.myObjects)
            {
                if (o is UITGroupInList)
                    (o as UITGroupInList).ExpandChildren(expanded);
            }
        }
    }

    void UpdateObjList()
    {
        // Without a flat, all entries are torn down even while the panel is hidden. The street
        // entry is dropped, so a fresh one is made on the next rebuild.
        if (currentFlat == null)
        {
            allObjects?.ForEach(o => o.DestroyThis());
            roomObjects?.ForEach(r => r.DestroyThis());
            street = null;
            allObjects?.Clear();
            roomObjects?.Clear();            
            return;
        }
        // A hidden panel is not rebuilt here; Show calls this again when it opens.
        if (!Active)
            return;
        Floor f = currentFlat.currentFloor;
        if (allObjects == null)
            allObjects = new List<UITObjInList>();
        if (roomObjects == null)
            roomObjects = new List<UITRoomObject>();

        var freshRooms = new List<UITRoomObject>();

        // Rooms are reconciled before objects because AddToRoom looks up entries in roomObjects.
        // Entries are reused by Room reference, and reused ones refresh through UpdateRoom.
        if (f.rooms != null)
        {
            for (int i = 0; i < f.rooms.Count; i++)
            {
                UITRoomObject r = FindRoomInList(f.rooms[i]);
                if (r == null)
                {
                    r = AddRoom(f.rooms[i]);
                }
                else
                {
                    r.UpdateRoom();
                }
                freshRooms.Add(r);
            }
        }

        // The street entry must be in the room list before objects are placed. Otherwise AddToRoom
        // finds no entry for roomless objects and they stay unlisted.
        if (street == null)
        {
            street = new UITRoomObject(null);
            street.isStreet = true;
        }

        // Old room entries whose Room is missing from freshRooms are destroyed, and the street is
        // skipped so it survives the rebuild. Example: floor rooms {A, B} with old entries {A, C,
        // street} destroy C and leave roomObjects = [A, B, street].
        for (int i = 0; i < roomObjects.Count; i++)
        {
            if (roomObjects[i] != street && (roomObjects[i].room == null || FindRoomInList(roomObjects[i].room, freshRooms) == null))
            {
                roomObjects[i].DestroyThis();
            }
        }
        roomObjects = freshRooms;
        roomObjects.Add(street);
        // BringToFront makes the street element the last child of the container, so it is listed
        // after all rooms.
        street.main.BringToFront();

        var freshObjs = new List<UITObjInList>();

        // Groups are processed first so that, when their members are created, TryAddToGroup can
        // already find the group entry to nest them in.
        if (f.groups != null)
        {
            for (int i = 0; i < f.groups.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.groups[i]));
            }
        }

        if (f.furnitures != null)
        {
            for (int i = 0; i < f.furnitures.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.furnitures[i]));
            }
        }

        if (f.lightSources != null)
        {
            for (int i = 0; i < f.lightSources.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.lightSources[i]));
            }
        }

        if (f.roofs != null)
        {
            for (int i = 0; i < f.roofs.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.roofs[i]));
            }
        }

        if (f.advcontours != null)
        {
            for (int i = 0; i < f.advcontours.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.advcontours[i]));
            }
        }

        if (f.holes != null)
        {
            for (int i = 0; i < f.holes.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.holes[i]));
            }
        }

        if (f.dimensionLines != null)
        {
            for (int i = 0; i < f.dimensionLines.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.dimensionLines[i]));
            }
        }

        if (f.noteObjects != null)
        {
            for (int i = 0; i < f.noteObjects.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.noteObjects[i]));
            }
        }

        if (f.figures != null)
        {
            for (int i = 0; i < f.figures.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.figures[i]));
            }
        }

        if (f.labels != null)
        {
            for (int i = 0; i < f.labels.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.labels[i]));
            }
        }

        if (f.polygonalChains != null)
        {
            for (int i = 0; i < f.polygonalChains.Count; i++)
            {
                freshObjs.Add(FindOrCreatePObj(f.polygonalChains[i]));
            }
        }

        // Old entries whose object is gone, or whose id is absent from the fresh list, are
        // destroyed. DestroyThis also detaches them from their room or group lists.
        for (int i = 0; i < allObjects.Count; i++)
        {
            if (allObjects[i].pobj == null || FindObjInList(allObjects[i].pobj.id, freshObjs) == null)
            {
                allObjects[i].DestroyThis();
            }
        }

        // Selection highlights and the active filters are reapplied so that new entries match the
        // current state.
        allObjects = freshObjs;
        UpdateSelected();
        OnFiltersChange();
    }

    UITObjInList FindOrCreatePObj(POPObject _po)
    {
        // Looks up the object id in the previous rebuild's entries. A hit is refreshed in place; a
        // miss gets a new entry placed in its room or group.
        UITObjInList _o = FindObjInList(_po.id, allObjects);        
        if (_o == null)
        {
            if (_po is GroupControl)
            {
                _o = AddGroup(_po as GroupControl);
            }
            else
            {
                _o = AddPopObject(_po);
            }
        }
        else
            _o.UpdateThis();
        return _o;
    }

    void AddToRoom(UITObjInList _o, bool _asfirst = false)
    {
        if (roomObjects == null)
            return;
        // Roomless objects go to the street entry and others to the room entry with the same Room
        // id. If no entry matches, the object is attached nowhere.
        Room r = CUtility.GetRoom(_o.pobj);
        for (int i = 0; i < roomObjects.Count; i++)
        {
            if (r == null)
            {
                if (roomObjects[i].isStreet)
                {
                    roomObjects[i].AddObject(_o, _asfirst);
                    break;
                }
            }
            else
            {
                if (roomObjects[i].room != null)
                {
                    if (roomObjects[i].room.id == r.id)
                    {
                        roomObjects[i].AddObject(_o, _asfirst);
                        break;
                    }
                }
            }
        }
    }

    void TryAddToGroup(UITObjInList _o)
    {
        if (roomObjects == null)
            return;
        UITObjInList toAdd = null;
        for (int i = 0; i < roomObjects.Count; i++)
        {
            // Searches each room's direct entries and their group members for the object's group
            // id. Only a group entry can take members; otherwise the object falls back to its
            // room.
            toAdd = roomObjects[i].GetObj(_o.pobj.myGroup.id);
            if (toAdd != null && toAdd is UITGroupInList)
            {
                (toAdd as UITGroupInList).AddObject(_o);
                return;
            }
        }
        AddToRoom(_o);
    }

    UITObjInList FindObjInList(POPObject _p)
    {
        if (_p != null)
            return (FindObjInList(_p.id));
        return null;
    }

    /// <summary>
    /// A call with one argument picks this overload over the list overload below, because C#
    /// prefers the candidate that needs no default arguments. It checks room ids first, then each
    /// room's entries and group members, and returns the first match.
    /// </summary>
    UITObjInList FindObjInList(int _id)
    {
        if (roomObjects == null)
            return null;
        UITObjInList o = null;
        for (int i = 0; i < roomObjects.Count; i++)
        {
            if (roomObjects[i].room != null &&
                roomObjects[i].room.id == _id)
            {
                o = roomObjects[i];
                break;
            }
            else
            {
                o = roomObjects[i].GetObj(_id);
            }
            if (o != null)
                break;
        }
        return o;
    }

    /// <summary>
    /// Flat scan of the given list by object id. With no list it returns null rather than falling
    /// back to the room tree.
    /// </summary>
    UITObjInList FindObjInList(int _id, List<UITObjInList> _list = null)
    {
        if (_list == null)
            return null;
        for (int i = 0; i < _list.Count; i++)
        {
            if (_list[i].pobj != null &&
                _list[i].pobj.id == _id)
            {
                return _list[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Matches by Room reference, not by id. A null list means the current room entries, and a null
    /// Room matches the street entry.
    /// </summary>
    UITRoomObject FindRoomInList(Room _r, List<UITRoomObject> _list = null)
    {
        if (_list == null)
            _list = roomObjects;
        if (_list == null)
            return null;
        for (int i = 0; i < _list.Count; i++)
        {
            if (_list[i].room == _r)
            {
                return _list[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Entry lists can drift from the on-screen order. For example, AddGroup inserts its element at
    /// the top of the room view but appends the entry to myObjects. Sorting by each element's
    /// position in its parent brings the lists back in line before range selection walks them.
    /// </summary>
    void SortBySiblingIndex()
    {
        if (roomObjects == null)
            return;
        roomObjects.Sort(CompareBySiblingIndex);
        for (int i = 0; i < roomObjects.Count; i++)
        {
            roomObjects[i].myObjects.Sort(CompareBySiblingIndex);
        }
    }

    int CompareBySiblingIndex(UITRoomObject A, UITRoomObject B)
    {
        // Room entries share one container, so their indexes there give their on-screen order.
        return objsContent.IndexOf(A.main).CompareTo(objsContent.IndexOf(B.main));
    }

    int CompareBySiblingIndex(UITObjInList A, UITObjInList B)
    {
        // Each index comes from the element's own parent, so the comparison only orders entries
        // that sit in the same list, such as members of one room.
        return A.main.parent.IndexOf(A.main).CompareTo(B.main.parent.IndexOf(B.main));
    }

    // Adding objects
    UITObjInList AddPopObject(POPObject f)
    {
        UITObjInList _newObj = new UITObjInList(f);
        // Grouped objects try to nest under their group entry first; the others go straight to
        // their room.
        if (!f.inGroup)
        {
            AddToRoom(_newObj);
        }
        else
        {
            TryAddToGroup(_newObj);
        }
        return _newObj;
    }

    private UITRoomObject AddRoom(Room room)
    {
        UITRoomObject _newRoom = new UITRoomObject(room);
        // The initial expand state comes from the room option saved by ExpandChildren and defaults
        // to expanded. The entry is appended to the current list, and UpdateObjList then replaces
        // that list with its fresh list, which holds this entry.
        _newRoom.ExpandChildren(room.GetOption("b_full_list", true)); ;
        roomObjects.Add(_newRoom);
        return _newRoom;
    }

    UITGroupInList AddGroup(GroupControl gr)
    {
        UITGroupInList _g = new UITGroupInList(gr);
        // Groups are inserted at the top of their room's view rather than appended.
        AddToRoom(_g, true);
        _g.ExpandChildren(gr.GetOption("b_full_list", true));
        return _g;
    }

    void GroupObjects(GroupControl _g)
    {
        if (roomObjects == null)
            return;
        // An existing entry with this id that is not a group blocks grouping and leaves the list
        // unchanged.
        UITObjInList o = FindObjInList(_g);
        if (o == null)
        {
            o = AddGroup(_g);
        }
        else
        {
            if (!(o is UITGroupInList))
            {
                return;
            }
        }
        UITGroupInList g = o as UITGroupInList;

        // Each room entry whose object belongs to the group moves into it. Adding the element to
        // the group's view detaches it from the room's container. Removing it from the list and
        // clearing myroom finish the move, and j steps back because the list shrank.
        for (int i = 0; i < roomObjects.Count; i++)
        {
            if (roomObjects[i].myObjects != null)
            {
                for (int j = 0; j < roomObjects[i].myObjects.Count; j++)
                {
                    if (_g.HasPopObject(roomObjects[i].myObjects[j].pobj.id))
                    {
                        // add this object to group
                        UITObjInList _obj = roomObjects[i].myObjects[j];
                        g.AddObject(_obj);
                        roomObjects[i].RemoveObject(_obj);
                        _obj.myroom = null;
                        j--;
                    }
                }
            }
        }
        // Selection is refreshed because the members now sit inside the group.
        UpdateSelectedObjects();
    }

    void UnGroupObjects(GroupControl _g)
    {
        // Unknown ids and non-group entries are ignored. UnGroup moves the members back into the
        // group's room.
        UITObjInList _o = FindObjInList(_g.id);
        if (_o == null)
            return;
        if (!(_o is UITGroupInList))
            return;
        (_o as UITGroupInList).UnGroup();
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    public static void Reset()
    {
        handler = null;
    }

    public static void OnUnGroupSingle(GroupControl _g, POPObject toUngroup)
    {
        if (handler == null || _g == null)
            return;
        handler.RemoveFromGroupSingleObject(_g, toUngroup);
    }

    public static void OnAddGroupSingle(GroupControl _g, POPObject toUngroup)
    {
        if (handler == null || _g == null)
            return;
        handler.AddToGroupSingleObject(_g, toUngroup);
    }

    void RemoveFromGroupSingleObject(GroupControl _g, POPObject toUngroup)
    {
        UITObjInList _o = FindObjInList(_g.id);
        if (_o == null)
            return;
        if (!(_o is UITGroupInList))
            return;
        var id = toUngroup.id;

        // The target is looked up across rooms and groups, so a member nested in a group is found.
        // RemoveFromGroup moves it into the group's room just before the group entry.
        UITObjInList _o2 = FindObjInList(id);

        (_o as UITGroupInList).RemoveFromGroup(_o2);
        UpdateSelectedObjects();
    }

    void AddToGroupSingleObject(GroupControl _g, POPObject toGroup)
    {
        UITObjInList _o = FindObjInList(_g.id);
        if (_o == null)
            return;
        if (!(_o is UITGroupInList))
            return;

        var id = toGroup.id;

        // A missing target stops here, before the group is changed.
        UITObjInList _toGroup = FindObjInList(id);
        if (_toGroup == null)
            return;

        (_o as UITGroupInList).AddObject(_toGroup);
        // The entry is now a group member, so it leaves its room list and its myroom is cleared,
        // the same as in GroupObjects.
        _toGroup.myroom?.RemoveObject(_toGroup);
        _toGroup.myroom = null;        

        UpdateSelectedObjects();
        // The moved entry is filtered on its own because it was not part of a full OnFiltersChange
        // pass.
        _toGroup.FilterThis(filters.FilteredAlises, searchInput.value);
    }

    void RemovePOPObject(POPObject _f)
    {
        RemovePOPObject(_f.id);
    }

    void RemovePOPObject(int _objID)
    {   
        // Only entries reachable from the room tree are found. DestroyThis detaches them from room
        // and group lists and removes their element.
        var _obj = FindObjInList(_objID);
        if (_obj != null)
        {
            _obj.DestroyThis();
        }
    }

    void _UpdatePopObject(POPObject _obj)
    {
        // Rooms are matched by reference among the room entries; other objects are matched by id,
        // group members included.
        if (_obj is Room)
        {
            UITRoomObject r = handler.FindRoomInList(_obj as Room);
            if (r != null)
                r.UpdateThis();
            return;
        }
        UITObjInList obj = handler.FindObjInList(_obj.id);
        if (obj == null)
        {
            return;
        }
        obj.UpdateThis();
    }

    public static void UpdateSelected()
    {
        UpdateSelectedObjects();
    }

    static void UpdateSelectedObjects()
    {
        if (handler == null || handler.roomObjects == null)
            return;
        UITObjInList lastSelected = null;
        // In 2D a room counts as selected when the multiselect set holds it. In 3D it counts when
        // its instance's object part is in the 3D selection or it is the single selected plan
        // object. The street has no room, so it is not selected in 3D.
        for (int i = 0; i < handler.roomObjects.Count; i++)
        {
            if (URGui.in2D)
                handler.roomObjects[i].Selected = MultiselectManager.SelectedContains(handler.roomObjects[i].room);
            else
                handler.roomObjects[i].Selected = !handler.roomObjects[i].isStreet && handler.roomObjects[i].room.instanceGO!= null && (MultiselectManager.selectedObjectsList3D.Contains(handler.roomObjects[i].room.instanceGO.GetPOPObjectPart()) || PlanObjectGUI.SelectedPOBJ == handler.roomObjects[i].room);

            // Checks direct entries and one level of group members. The last selected entry in
            // this order is the one scrolled to.
            if (handler.roomObjects[i].myObjects != null)
            {
                for (int j = 0; j < handler.roomObjects[i].myObjects.Count; j++)
                {
                    UITObjInList o = handler.roomObjects[i].myObjects[j];
                    CheckObjectSelected(o);
                    if (o.Selected)
                        lastSelected = o;
                    if (o is UITGroupInList)
                    {
                        UITGroupInList g = o as UITGroupInList;
                        for (int k = 0; k < g.furns.Count; k++)
                        {
                            CheckObjectSelected(g.furns[k]);
                            if (g.furns[k].Selected)
                                lastSelected = g.furns[k];
                        }
                    }
                }
            }
        }
        // Scrolling runs as a coroutine because it waits for frames before reading the layout.
        CommonHelper.RunCoroutine(handler.ScrollToSelected(lastSelected));
    }

    private static void CheckObjectSelected(UITObjInList o)
    {
        if (URGui.in2D)
        {
            o.Selected = MultiselectManager.SelectedContains(o.pobj);
            return;
        }

        // In 3D, objects without an instance are not selected.
        o.Selected = o.pobj.instanceGO != null && (MultiselectManager.selectedObjectsList3D.Contains(o.pobj.instanceGO.GetPOPObjectPart()) || PlanObjectGUI.SelectedPOBJ == o.pobj);
    }

    IEnumerator ScrollToSelected(UITObjInList _o)
    {
        // When the panel is not drawn, the scroll is reset to the top and nothing else happens.
        if(!main.IsDrawn()) 
        {
            myScroll.scrollOffset = Vector2.zero;
            yield break;
        }

        if (_o == null)
            yield break;
        // One frame passes before the parent room and group are expanded, and another before the
        // bounds are read, so the layout reflects the expansion.
        yield return null;
        if (_o.myroom != null && !_o.myroom.expanded)
            _o.myroom.ExpandChildren(true);
        if (_o.mygroup != null && !_o.mygroup.expanded)
            _o.mygroup.ExpandChildren(true);

        yield return null;
        // If the entry already overlaps the viewport it is at least partly visible, so no scroll
        // is done.
        if (myScroll.worldBound.Overlaps(_o.main.worldBound)) { yield break; }

        var offset = myScroll.scrollOffset;
        // The offset moves so the entry's top lands at the vertical centre of the viewport.
        // Example: viewport y 100 and height 400, entry y 700: offset.y -= (100 - 700 + 200), so
        // it grows by 400 and the entry sits at y 300, the centre.
        offset.y -= (myScroll.worldBound.y - _o.main.worldBound.y + (myScroll.worldBound.height * 0.5f));
        myScroll.scrollOffset = offset;
    }

    // NOTE! Attention attention attention !
    // When urmodel processes undo/redo it calls remove method
    // only AFTER it is removed from project
    // so searching for "already existing" element will fail !
    public static void OnAddPopObj(POPObject _p)
    {
        // Objects already listed are skipped so that repeated notifications do not duplicate
        // entries. Groups go to GroupObjects, which also pulls their existing members in.
        if (handler == null || handler.FindObjInList(_p) != null)
            return;
        if (_p is GroupControl)
        {
            handler.GroupObjects(_p as GroupControl);
            return;
        }        
        handler.AddPopObject(_p);
        
    }

    public static void OnRemovePopObject(POPObject _f)
    {
        if (handler == null)
        {
            return;
        }        
        handler.RemovePOPObject(_f);
    }

    public static void OnRemovePopObject(int _objID)
    {
        if (handler == null)
        {
            return;
        }
        handler.RemovePOPObject(_objID);
    }

    public static void OnGroup(GroupControl _g)
    {
        if (handler == null)
        {
            return;
        }
        handler.GroupObjects(_g);
    }

    public static void OnUnGroup(GroupControl _g)
    {
        if (handler == null || _g == null)
        {
            return;
        }
        handler.UnGroupObjects(_g);
    }

    public void OnPointerEnterObject(POPObject pobj)
    {
        if (pobj == null) return;
        // Hovering a grouped member hovers its whole group.
        HoverManager.Hover(pobj.myGroup ?? pobj);
    }

    public void OnPointerExitObject(POPObject pobj)
    {
        if (pobj == null) return;
        HoverManager.UnHover(pobj);
    }

    public void OnObjectClick(POPObject pobj)
    {
        UITObjInList po = FindObjInList(pobj);
        if (po != null)
        {
            // Shift-click builds a range selection from the list and ends here.
            if (HotKeysManager.ShiftDown)
            {
                SelectWithShift(po);
                return;
            }
            else
            {
                // Clicking an entry that is already selected, without Control, asks HotKeysManager
                // to focus or center on it.
                if (po.Selected && !HotKeysManager.ControlDown)
                    HotKeysManager.StartFocusingOrCentering();
                // center and focus
            }
            
        }
        if (URGui.in2D)
        {
            // In 2D, Control passes the object to CheckAddSelect to extend the selection. A plain
            // click selects only when the entry is not already selected.
            if (HotKeysManager.ControlDown)
            {
                MultiselectManager.CheckAddSelect(pobj, true, true, false);
            }
            else
            {
                if(!po.Selected)
                    MultiselectManager.Selected = pobj;
            }
        }
        else
        {
            GameObject g3d = null;


            // 3D selection works on GameObjects: a group's Root3D, a room's floor object,
            // otherwise the instance. An object with none is ignored and the highlight refresh is
            // skipped.
            if (pobj is GroupControl)
            {
                g3d = (pobj as GroupControl).Root3D;
            }
            else if (pobj is Room)
            {
                g3d = (pobj as Room).floorGO;
            }
            else
            {
                g3d = pobj.instanceGO;
            }

            if (g3d == null)
                return;
            MultiselectManager.SelectObject(g3d);
        }
        UpdateSelected();
    }

    void SelectWithShift(UITObjInList _o)
    {
        // The lists are first sorted into screen order so the walk below matches what the user
        // sees.
        SortBySiblingIndex();
        List<UITObjInList> objectsToSelect = new List<UITObjInList>();
        bool foundFirst = false;
        bool Done = false;
        int control = 0;
        // Walks the drawn direct entries in order; group members are not visited. The first hit is
        // either the clicked entry (control 0: select onward up to and including the next selected
        // entry) or a selected entry (control 1: select onward up to the clicked entry). Example:
        // A, B selected, C, D; clicking D gives B, C, D; clicking A gives A, B.
        for (int i = 0; i < roomObjects.Count && !Done; i++)
        {
            if (roomObjects[i].myObjects != null)
            {
                for (int j = 0; j < roomObjects[i].myObjects.Count; j++)
                {
                    if (roomObjects[i].myObjects[j].main.IsDrawn())
                    {
                        if (!foundFirst)
                        {
                            if (roomObjects[i].myObjects[j] == _o)
                            {
                                objectsToSelect.Add(_o);
                                _o.Selected = true;
                                foundFirst = true;
                                control = 0;
                            }
                            else if (roomObjects[i].myObjects[j].Selected)
                            {
                                objectsToSelect.Add(roomObjects[i].myObjects[j]);
                                roomObjects[i].myObjects[j].Selected = true;
                                foundFirst = true;
                                control = 1;
                            }
                        }
                        else
                        {
                            if (control == 0)
                            {
                                if (!roomObjects[i].myObjects[j].Selected)
                                {
                                    objectsToSelect.Add(roomObjects[i].myObjects[j]);
                                    roomObjects[i].myObjects[j].Selected = true;
                                    continue;
                                }

                                objectsToSelect.Add(roomObjects[i].myObjects[j]);
                                foundFirst = false;
                                Done = true;
                                break;
                            }
                            else
                            {
                                if (roomObjects[i].myObjects[j] == _o)
                                {
                                    objectsToSelect.Add(_o);
                                    _o.Selected = true;
                                    foundFirst = false;
                                    Done = true;
                                    break;
                                }
                                objectsToSelect.Add(roomObjects[i].myObjects[j]);
                                roomObjects[i].myObjects[j].Selected = true;
                            }
                        }

                    }
                }
            }
        }

        if (objectsToSelect.Count == 0)
            return;

        if (URGui.in2D)
        {
            // In 2D the previous selection is cleared and replaced by the range, and the last
            // entry of the range goes to CheckForMultiSelect.
            MultiselectManager.UnselectAll(true, true);
            for (int i = 0; i < objectsToSelect.Count; i++)
            {
                MultiselectManager.AddToMultiSelect(objectsToSelect[i].pobj);
            }
            PlanObjectGUI.CheckForMultiSelect(objectsToSelect[objectsToSelect.Count - 1].pobj.gameObject, true);
        }
        else
        {
            // In 3D the range is added to the existing selection, skipping objects without an
            // instance.
            for (int i = 0; i < objectsToSelect.Count; i++)
            {
                if (objectsToSelect[i].pobj.instanceGO!=null)
                    MultiselectManager.AddToMultiSelect3D(objectsToSelect[i].pobj.instanceGO);
            }
        }
        

    }

    public void OnFiltersChange()
    {
        if (roomObjects == null)
            return;
        for (int i = 0; i < roomObjects.Count; i++)
        {
            // Each room applies the same filtered aliases and search text to all of its entries.
            roomObjects[i].FilterObjects(filters.FilteredAlises, searchInput.value);
        }        
    }

    public static void SetVisibleSuperCategory(string _alias)
    {
        if (handler == null || !handler.main.IsDrawn())
            return;
        // Works as a toggle over one super category. If any listed object of that alias is hidden,
        // all of them are shown; otherwise all are hidden. Only the direct entries of each room
        // are checked and changed.
        bool _hidden = true;
        for (int i = 0; i < handler.roomObjects.Count; i++)
        {
            if (handler.roomObjects[i].myObjects != null)
            {
                if (handler.roomObjects[i].AnyObjectHidden(_alias))
                {
                    _hidden = false;
                    break;
                }
            }
        }

        List<ICommand> cc = new List<ICommand>();
        for (int i = 0; i < handler.roomObjects.Count; i++)
        {
            if (handler.roomObjects[i].myObjects != null)
            {
                cc.AddRange(handler.roomObjects[i].SetSuperCategoryHidden(_alias, _hidden));
            }
        }
        // Each object's change comes back as a command, and they are inserted together as one undo
        // step that runs in a single frame.
        UndoRedo.InsertIntoUndoRedo(new URList(cc.ToArray()) { proceedInOneFrame = true });
    }

    public static void SetVisibleAllButThis(string _alias)
    {
        if (handler == null || !handler.main.IsDrawn())
            return;
        // The same toggle as SetVisibleSuperCategory, applied to every category except the given
        // alias.
        bool _hidden = true;
        for (int i = 0; i < handler.roomObjects.Count; i++)
        {
            if (handler.roomObjects[i].myObjects != null)
            {
                if (handler.roomObjects[i].AnyObjectHiddenWithoutCategory(_alias))
                {
                    _hidden = false;
                    break;
                }
            }
        }

        List<ICommand> cc = new List<ICommand>();
        for (int i = 0; i < handler.roomObjects.Count; i++)
        {
            if (handler.roomObjects[i].myObjects != null)
            {
                cc.AddRange(handler.roomObjects[i].SetAllSuperCatsHidden(_alias, _hidden));
            }
        }
        UndoRedo.InsertIntoUndoRedo(new URList(cc.ToArray()) { proceedInOneFrame = true});
    }

    public void ResetSearch()
    {
        searchInput.Reset();
    }

    /// <summary>
    /// Case-insensitive test of whether s2 occurs within s1. A null s1 never matches and a null s2
    /// always does. Example: ("Sofa Big", "sofa") gives true.
    /// </summary>
    bool StringEquals(string s1, string s2)
    {
        if (s1 == null)
            return false;
        if (s2 == null)
            return true;
        return s1.ToLower().Contains(s2.ToLower());
    }

    public void UpdateSelected(POPObject _obj)
    {
        if (URGui.in2D)
        {
            // Acts only in 2D. DontRequireReceiver means no error is raised if nothing on the
            // object handles ChooseColor.
            _obj.SendMessage("ChooseColor", SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnURAction(ICommand _com)
    {
        if (_com is URList)
        {
            // Batched commands are unpacked and checked one by one; a true result from
            // CheckICommand would end the loop.
            URList ul = _com as URList;
            if (ul.commands != null)
                for (int i = 0; i < ul.commands.Length; i++)
                {                    
                    if (CheckICommand(ul.commands[i]))
                    {
                        break;
                    }
                }
        }
        else
        {
            CheckICommand(_com);
        }
    }

    bool CheckICommand(ICommand _com)
    {
        // Removals go by the command's object id. Additions of objects, windows and doors go
        // through OnAddPopObj, which skips objects already listed. Every path returns false, so
        // OnURAction checks each command of a batch.
        if (_com is URRemovePOPObj || _com is URWindowRemove || _com is URDoorRemove)
        {
            OnRemovePopObject(_com.objId);
        }
        else if (_com is URAddPOPObj)
        {
            OnAddPopObj((_com as URAddPOPObj).pObject);
        }
        else if (_com is URWindowAdd)
        {
            OnAddPopObj((_com as URWindowAdd).pObject);
        }
        else if (_com is URDoorAdd)
        {
            OnAddPopObj((_com as URDoorAdd).pObject);
        }
        else if (_com is URGroup)
        {
            OnGroup((_com as URGroup).pObject as GroupControl);
        }
        else if (_com is URUnGroup)
        {
        }
        else if ((_com is URChangePOPObj))
        {
            _UpdatePopObject((_com as URChangePOPObj).pObject);
            return false;
        }        
        return false;
    }

    /// <summary>
    /// Room entry: a list item for a Room, or for the street when room is null. Its objects-list
    /// container holds its direct entries.
    /// </summary>
    class UITRoomObject : UITObjInList
    {
        public Room room;
        public VisualElement objList;
        public bool isStreet;
        public List<UITObjInList> myObjects = new();

        public UITRoomObject()
        {

        }

        public UITRoomObject(Room _r)
        {
            if (main == null)
                main = UXMLElements.DefaultElements.objInListItem.Instantiate().Q<VisualElement>("RootElement");
            // The constructor needs handler set, because the element joins the shared container on
            // creation.
            handler.objsContent.Add(main);
            // pobj and room point to the same Room, so lookups through pobj also work for rooms;
            // for the street both are null.
            pobj = room = _r;
            objList = main.Q<VisualElement>("objects-list");
            objList.SetVisible(true);
            caption = main.Q<Label>("obj-caption");
            caption.AddToClassList("common-font-roboto-medium");
            UpdateThis();
            main.Q<VisualElement>("expand_icon").AddManipulator(new Clickable(() =>
            {
                // The expand icon toggles the child list by its current display state.
                ExpandChildren(objList.style.display != DisplayStyle.Flex);
            }));
            activeBG = main.Q<VisualElement>("ActiveBg");
            main.Q<VisualElement>("TopBlok").RegisterCallback<PointerEnterEvent>((ev) => { OnPointerEnter(ev); });
            main.Q<VisualElement>("TopBlok").RegisterCallback<PointerLeaveEvent>((ev) => { OnPointerLeave(ev); });
            main.Q<VisualElement>("TopBlok").AddManipulator(new Clickable(OnClickEvent));
            if (pobj != null)
            {
                pobj.OnObjectChange += OnPobjectChange;
            }
        }

        private void OnPointerEnter(PointerEnterEvent _ev)
        {
            activeBG.SetVisible(true);
            // The hover background is widened to the list container's resolved width so it covers
            // the whole row.
            activeBG.style.width = handler.objsContent.resolvedStyle.width;
        }

        private void OnPointerLeave(PointerLeaveEvent _ev)
        {
            activeBG.SetVisible(false);
        }

        private void OnClickEvent()
        {
            if (room != null)
                handler.OnObjectClick(room);
        }

        public override void UpdateThis()
        {
            // A room with closeCeil set and no furniture is hidden; the street is always shown.
            main.SetVisible(room == null || !room.closeCeil || room.GetFurnitures().Count != 0);
            string n = "";
            if (room != null)
            {
                n = LanguageManager.GetTranslateWord(room.translateKeySType);
            }
            else
            {
                n = LanguageManager.GetTranslateWord("no_room");
            }
            caption.text = n;
            // The expand icon is visible only while the room holds entries.
            main.Q<VisualElement>("expand_icon").visible = myObjects.Count > 0;
        }

        public override void DestroyThis()
        {
            main.RemoveFromHierarchy();
            UnsubscribeFromPobjectChange();
        }

        public void AddObject(UITObjInList _o, bool _asFirst = false)
        {
            if (objList == null)
                return;
            // With _asFirst the element goes to the top of the view, but the entry is still
            // appended to myObjects; SortBySiblingIndex later restores the matching order.
            if (_asFirst)
                objList.Insert(0, _o.main);
            else
                objList.Add(_o.main);
            // The entry leaves its previous room's list before joining this one, so it is not
            // listed in two rooms.
            _o.myroom?.RemoveObject(_o);
            _o.myroom = this;
            myObjects.Add(_o);
            UpdateThis();
        }

        public void InsertObject(UITObjInList _o, UITObjInList forIndex)
        {
            if (objList == null)
                return;
            // Places the element just before forIndex in the view. Ungrouping uses this to put
            // members next to their former group entry.
            if (forIndex != null)
                objList.Insert(objList.IndexOf(forIndex.main), _o.main);
            else
                objList.Add(_o.main);
            _o.myroom?.RemoveObject(_o);
            _o.myroom = this;
            myObjects.Add(_o);
            UpdateThis();
        }

        public bool expanded => objList.IsDrawn();

        public void ExpandChildren(bool _expand)
        {
            // The state is saved as the room's b_full_list option, which AddRoom reads to restore
            // it after a rebuild. The street has no room, so its state is not saved.
            if (room != null)
                room.SetOption("b_full_list", _expand);

            VisualElement ex = main.Q<VisualElement>("expand_icon");

            if (objList != null)
            {
                objList.SetVisible(_expand);
                ex.EnableInClassList("icon-show", !_expand);
                ex.EnableInClassList("icon-hide", _expand);
            }
        }

        public void RemoveObject(UITObjInList _o)
        {
            myObjects.Remove(_o);
            UpdateThis();
        }

        public UITObjInList GetObj(int _id)
        {
            if (myObjects == null)
                return null;
            for (int i = 0; i < myObjects.Count; i++)
            {
                // Searches direct entries and one level of group members by id.
                if (myObjects[i].pobj.id == _id)
                {
                    return myObjects[i];
                }
                else if (myObjects[i] is UITGroupInList)
                {
                    UITGroupInList _g = myObjects[i] as UITGroupInList;
                    for (int j = 0; j < _g.furns.Count; j++)
                    {
                        UITObjInList _o = _g.furns[j];
                        if (_o.pobj.id == _id)
                        {
                            return _o;
                        }
                    }
                }
            }
            return null;
        }

        public UITObjInList GetObj(VisualElement _obj)
        {
            if (myObjects == null)
                return null;
            for (int i = 0; i < myObjects.Count; i++)
            {
                if (myObjects[i].main == _obj)
                {
                    return myObjects[i];
                }
            }
            return null;
        }

        public void FilterObjects(string _typeAliases, string _searchString)
        {
            if (myObjects == null)
                return;
            for (int i = 0; i < myObjects.Count; i++)
            {
                myObjects[i].FilterThis(_typeAliases, _searchString);
            }
        }

        /// <summary>
        /// Collects one command per entry whose alias matched; AddIfNotNull drops the nulls
        /// returned for the others.
        /// </summary>
        public List<ICommand> SetSuperCategoryHidden(string _alias, bool _hidden)
        {
            List<ICommand> comms = new List<ICommand>();
            for (int i = 0; i < myObjects.Count; i++)
            {
                comms.AddIfNotNull(myObjects[i].SetThisVisible(_alias, _hidden));
            }
            return comms;
        }

        public List<ICommand> SetAllSuperCatsHidden(string _alias, bool _hidden)
        {
            List<ICommand> comms = new List<ICommand>();
            for (int i = 0; i < myObjects.Count; i++)
            {
                comms.AddIfNotNull(myObjects[i].SetVisibleWithoutAlias(_alias, _hidden));
            }
            return comms;
        }

        public bool AnyObjectHidden(string _alias)
        {
            for (int i = 0; i < myObjects.Count; i++)
            {
                if (myObjects[i].IsHiddenByAlias(_alias))
                {
                    return true;
                }
            }
            return false;
        }

        public bool AnyObjectHiddenWithoutCategory(string _alias)
        {
            for (int i = 0; i < myObjects.Count; i++)
            {
                if (myObjects[i].IsHiddenAndNotAlias(_alias))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Group entry: a list item for a GroupControl whose objects-list container holds its members
    /// in furns.
    /// </summary>
    class UITGroupInList : UITObjInList
    {
        public VisualElement objList;

        public List<UITObjInList> furns = new();

        public UITGroupInList()
        {

        }

        public UITGroupInList(POPObject _p)
        {
            pobj = _p;
            if (main == null)
                main = UXMLElements.DefaultElements.objInListItem.Instantiate().Q<VisualElement>("RootElement");
            objList = main.Q<VisualElement>("objects-list");
            caption = main.Q<Label>("obj-caption");
            caption.AddToClassList("common-font-roboto-medium");

            main.Q<VisualElement>("expand_icon").visible = (true);
            caption.text = (pobj as GroupControl).Name;
            // The caption follows the group's Name through BindingData.
            new BindingData<string, string>(pobj as GroupControl, "Name", caption, "text");

            // Init hooks up the icon, hover, click and toggles the same way as for object entries.
            Init();
            UpdateThis();

            main.Q<VisualElement>("expand_icon").AddManipulator(new Clickable(() =>
            {
                ExpandChildren(objList.style.display != DisplayStyle.Flex);
            }));

            if (pobj != null)
            {
                pobj.OnObjectChange += OnPobjectChange;
            }
        }        

        public bool expanded => objList.IsDrawn();

        public void ExpandChildren(bool _expand)
        {
            (pobj as GroupControl).SetOption("b_full_list", _expand);

            VisualElement ex = main.Q<VisualElement>("expand_icon");

            if (objList != null)
            {
                objList.SetVisible(_expand);
                ex.EnableInClassList("icon-show", !_expand);
                ex.EnableInClassList("icon-hide", _expand);
            }
        }

        public void RemoveFromGroup(UITObjInList target)
        {
            
            for (int i = 0; i < furns.Count; i++)
            {
                if (furns[i]==target)
                {
                    // The member goes back into the group's room, just before the group entry, and
                    // then leaves furns.
                    myroom.InsertObject(furns[i], furns[i].mygroup);
                    furns[i].mygroup = null;
                    RemoveObject(target);
                }
            }
        }

        public void AddToGroup(UITObjInList target)
        {
            for (int i = 0; i < furns.Count; i++)
            {
                if (furns[i] == target)
                {
                    myroom.InsertObject(furns[i], furns[i].mygroup);
                    furns[i].mygroup = null;
                    AddObject(target);
                }
            }
        }

        public void UnGroup()
        {
            for (int i = 0; i < furns.Count; i++)
            {
                // Each member goes back into the group's room just before the group entry, and its
                // group link is cleared.
                myroom.InsertObject(furns[i], furns[i].mygroup);
                furns[i].mygroup = null;
            }
        }

        public override void UpdateThis()
        {
            UpdateToggles();
            UpdateTextColor();
            UpdateRoom();
        }

        public override void UpdateTextColor()
        {
            base.UpdateTextColor();
            for (int i = 0; i < furns.Count; i++)
            {
                furns[i].UpdateTextColor();
            }
        }

        public override void FilterThis(string _aliases, string _searchString)
        {
            // The group is hidden when its super type is filtered out. Otherwise it stays visible
            // when its Name matches the search or any member is drawn after its own filtering.
            // Example: search "lamp", group "Kitchen" with member "Lamp 1": the member passes, so
            // the group shows.
            bool vis = !_aliases.Contains(pobj.SuperTypeAlias);
            if (!vis)
            {
                main.SetVisible(vis);
                return;
            }
            vis = string.IsNullOrEmpty(_searchString) || handler.StringEquals((pobj as GroupControl).Name, _searchString);
            for (int i = 0; i < furns.Count; i++)
            {                
                furns[i].FilterThis(_aliases, _searchString);                
                if (!vis && furns[i].main.IsDrawn())
                    vis = true;
            }
            main.SetVisible(vis);
        }

        public void AddObject(UITObjInList _o)
        {
            if (objList == null || _o == null)
                return;
            // Only the group link is set here; callers clear myroom themselves.
            objList.Add(_o.main);
            _o.mygroup = this;
            furns.Add(_o);
        }

        public void RemoveObject(UITObjInList _o)
        {
            furns.Remove(_o);
        }

        public override bool Selected
        {
            get => base.Selected; set
            {
                base.Selected = value;
                // Beyond the base frame, a selected group also shows a frame spanning the list
                // width.
                main.Q("selected-children").style.width = handler.objsContent.resolvedStyle.width;
                main.Q("selected-children").SetVisible(value);
            }
        }
    }

    /// <summary>
    /// Base list entry for one floor object. It owns its element, keeps its toggles and caption in
    /// sync with the object, and reports hover and clicks to the handler.
    /// </summary>
    class UITObjInList
    {
        public POPObject pobj;
        public VisualElement main;
        public VisualElement activeBG;

        /// <summary>
        /// The room entry that lists this entry directly; it is null while the entry is a group
        /// member.
        /// </summary>
        public UITRoomObject myroom;
        public UITGroupInList mygroup;

        public PToggleContainer visible;
        public PToggleContainer cut;
        public PToggleContainer locked;
        public PToggleContainer light;

        bool selected_local = false;

        public Label caption;

        public UITObjInList()
        {

        }

        public UITObjInList(POPObject _p)
        {
            pobj = _p;
            if (main == null)
                main = UXMLElements.DefaultElements.objInListItem.Instantiate().Q<VisualElement>("RootElement");

            caption = main.Q<Label>("obj-caption");
            caption.text = pobj.Caption;
            // The caption follows the object's Caption through BindingData.
            new BindingData<string,string>(pobj, "Caption", caption, "text");            
            Init();
            UpdateThis();
            // Object changes trigger UpdateThis; DestroyThis removes the handler again.
            pobj.OnObjectChange += OnPobjectChange;
        }

        public void Init()
        {
            main.Q<VisualElement>("obj-icon").style.backgroundImage = UITSuperTypeIcons.GetIconBySuperTypeAlias(pobj.SuperTypeAlias);            
            activeBG = main.Q<VisualElement>("ActiveBg");
            main.Q<VisualElement>("TopBlok").RegisterCallback<PointerEnterEvent>((ev) => { OnPointerEnter(ev); });
            main.Q<VisualElement>("TopBlok").RegisterCallback<PointerLeaveEvent>((ev) => { OnPointerLeave(ev); });
            Clickable _cl = new Clickable(OnClickEvent);
            // Clickable's default activator is a plain left click. These add Shift and Control
            // left clicks so that OnObjectClick can read the modifiers.
            _cl.activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Shift });
            _cl.activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Control });
            main.Q<VisualElement>("TopBlok").AddManipulator(_cl);
            GetToggles();
        }

        protected void OnPobjectChange()
        {
            UpdateThis();
        }

        protected void UnsubscribeFromPobjectChange()
        {
            if (pobj != null)
            {
                pobj.OnObjectChange -= OnPobjectChange;
            }
        }
        
        public void GetToggles()
        {
            locked = main.Q<PToggleContainer>("lock-toggle");
            locked.onValueChanged += OnLockChange;
            cut = main.Q<PToggleContainer>("cut-toggle");
            visible = main.Q<PToggleContainer>("visible-toggle");
            visible.onValueChanged += OnHiddenChange;
            light = main.Q<PToggleContainer>("light-toggle");
            light.onValueChanged += OnLightChange;
        }

        public virtual void UpdateThis()
        {
            UpdateToggles();
            UpdateTextColor();
            UpdateRoom();
        }

        public virtual void UpdateTextColor() 
        {
            // The caption is greyed while the object is hidden by its group.
            caption.EnableInClassList("commonColor", !pobj.HiddenByGroup);
            caption.EnableInClassList("commonColor-disabled", pobj.HiddenByGroup);
        }

        private void OnPointerEnter(PointerEnterEvent _ev)
        {
            handler.OnPointerEnterObject(pobj);
            main.Q<VisualElement>("active-icons").SetVisible(false);
            main.Q<VisualElement>("ActionsBlok").SetVisible(true);
            activeBG.SetVisible(true);
            // The hover background is widened to the list container's resolved width so it covers
            // the whole row.
            activeBG.style.width = handler.objsContent.resolvedStyle.width;
        }

        private void OnPointerLeave(PointerLeaveEvent _ev)
        {
            handler.OnPointerExitObject(pobj);
            main.Q<VisualElement>("active-icons").SetVisible(true);
            main.Q<VisualElement>("ActionsBlok").SetVisible(false);
            activeBG.SetVisible(false);
        }

        private void OnClickEvent()
        {
            handler.OnObjectClick(pobj);
        }

        bool visibleInHiddenGroup => pobj.myGroup != null && (pobj.myGroup.Hidden && !pobj.Hidden);

        public void UpdateToggles()
        {
            if (locked != null)
                locked.SetValue(pobj.Locked);
            if (visible != null)
                visible.SetValue(pobj.Hidden);
            // The light toggle is shown only for light objects and mirrors their light-enabled
            // option.
            if (light != null && pobj.IsLight)
            {
                if (!light.IsDrawn())
                    light.SetVisible(true);
                light.SetValue((pobj as SurfacedObject).GetOptionEnableLight());
            }
            CheckActiveIcons();
        }

        public void UpdateRoom()
        {
            // Entries not placed in a room, such as group members, are left alone. If the object
            // changed room, or is roomless but sits outside the street, AddToRoom re-adds it and
            // detaches it from the old room.
            Room _r = CUtility.GetRoom(pobj);            
            if (myroom == null)
                return;
            if (myroom.room != _r || (_r == null && !myroom.isStreet))
            {
                handler.AddToRoom(this);                
            }
        }

        public virtual void DestroyThis()
        {
            // The entry leaves its room and group lists before its element is removed, so later
            // searches no longer find it.
            if (myroom != null)
                myroom.RemoveObject(this);
            if (mygroup != null)
                mygroup.RemoveObject(this);
            main.RemoveFromHierarchy();
            UnsubscribeFromPobjectChange();
        }

        public virtual void FilterThis(string _aliases, string _searchString)
        {
            // Shown when the super type alias does not occur in the filtered aliases string (a
            // substring test) and the search is empty or matches the caption.
            main.SetVisible(!_aliases.Contains(pobj.SuperTypeAlias) && (string.IsNullOrEmpty(_searchString) || handler.StringEquals(pobj.Caption, _searchString)));
        }

        public bool IsHiddenByAlias(string _alias)
        {
            // True only for hidden objects of exactly this alias; IsHiddenAndNotAlias is the
            // mirror case for all other aliases.
            if (!pobj.SuperTypeAlias.Equals(_alias))
                return false;
            return pobj.Hidden;
        }

        public bool IsHiddenAndNotAlias(string _alias)
        {
            if (pobj.SuperTypeAlias.Equals(_alias))
                return false;
            return pobj.Hidden;
        }        

        public ICommand SetThisVisible(string _alias, bool _visible)
        {
            // The passed flag becomes Hidden. InitURState before the change and GetUR after it
            // produce the undo command, which is returned for batching rather than recorded here.
            if (pobj.SuperTypeAlias.Equals(_alias))
            {                
                pobj.InitURState();
                pobj.Hidden = _visible;
                UpdateTextColor();
                handler.UpdateSelected(pobj);
                return pobj.GetUR();
            }
            return null;
        }

        public ICommand SetVisibleWithoutAlias(string _alias, bool _visible)
        {
            if (!pobj.SuperTypeAlias.Equals(_alias))
            {                
                pobj.InitURState();
                pobj.Hidden = _visible;
                UpdateTextColor();
                handler.UpdateSelected(pobj);
                return pobj.GetUR();
            }
            return null;
        }

        public virtual bool Selected
        {
            get => selected_local; set
            {
                selected_local = value;
                // The selection frame is sized to the list container's width.
                main.Q("selected-frame").style.width = handler.objsContent.resolvedStyle.width;
                main.Q("selected-frame").SetVisible(value);
            }
        }

        void OnCutChange(bool val)
        {
            pobj.InitURState();
            pobj.DontCut = val;            
            handler.UpdateSelected(pobj);
            pobj.CheckAddUR(null);
            CheckActiveIcons();
        }
        void OnLockChange(bool val)
        {
            // InitURState before the change and CheckAddUR after it bracket the edit so it is
            // recorded as an undo step; the handlers below follow the same pattern.
            pobj.InitURState();
            pobj.Locked = val;                        
            handler.UpdateSelected(pobj);
            pobj.CheckAddUR(null);
            CheckActiveIcons();
        }
        void OnLightChange(bool val)
        {
            pobj.InitURState();
            // Only SurfacedObject lights have the option; for any other object only the undo
            // bracketing and icon refresh run.
            if ((pobj as SurfacedObject).IsLight)
            {
                (pobj as SurfacedObject).SetOptionEnableLight(val, overwrite:true);                
            }
            handler.UpdateSelected(pobj);
            pobj.CheckAddUR(null);
            CheckActiveIcons();
        }
        void OnHiddenChange(bool val)
        {
            pobj.InitURState();
            pobj.Hidden = val;
            UpdateTextColor();
            handler.UpdateSelected(pobj);
            pobj.CheckAddUR(null);
            CheckActiveIcons();
        }

        void CheckActiveIcons()
        {            
            // Updates the compact icons shown while the row is not hovered, in the order light,
            // lock, visible. Once one icon is shown, the later ones keep their slot even when off.
            VisualElement _c = main.Q<VisualElement>("active-icons");
            bool _firstVisibleFound = false;            
            if (pobj.IsLight)
                _firstVisibleFound = CheckToggleIcon(light, _c.Q("light-active"), _firstVisibleFound, true);
            _firstVisibleFound = CheckToggleIcon(locked, _c.Q("lock-active"), _firstVisibleFound);
            CheckToggleIcon(visible, _c.Q("visible-active"), _firstVisibleFound);
        }

        bool CheckToggleIcon(PToggleContainer _tog, VisualElement _icon, bool _firstVisibleFound, bool _invertIcon = false)
        {
            bool _vis = _tog.Value;
            if (_invertIcon)
                _vis = !_vis;
            // Swaps the toggle's own icon for its active variant. The compact icon's visible
            // property hides it while keeping its space. The light icon is inverted, so it shows
            // when the light is off. Example: light on, locked, not hidden: the light icon is out,
            // the lock is shown, and the visible icon keeps an invisible slot.
            _tog.Q("icon").SetVisible(!_tog.Value);
            _tog.Q("icon-active").SetVisible(_tog.Value);
            _icon.visible = _vis;
            _icon.SetVisible(_firstVisibleFound || _vis);
            return _firstVisibleFound || _vis;
        }
    }
}
