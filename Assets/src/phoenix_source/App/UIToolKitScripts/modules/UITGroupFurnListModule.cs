/*
 * Shows the furniture of a selected group as a list of clickable items. Show accepts only a
 * GroupControl and hides the module for any other object. UpdateValues brings the items dictionary
 * in line with the group's Furnitures: it creates elements for new members, detaches elements for
 * members that are gone, and shows at most five items behind a "show all" button. The click and
 * remove handlers all share the items dictionary and find an item's object by searching its
 * values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITGroupFurnListModule : UITObjCommonModule
{
    /// <summary>
    /// Both loading and fetching the preview use this size, so they ask for the same image; for
    /// example, a uiScale of 1.5 gives (int)61.5 = 61.
    /// </summary>
    int previewSize => (int)(41 * UITMain.uiScale);
    Dictionary<POPObject, VisualElement> items;
    GroupControl myGroup;
    VisualElement showMoreButton;
    VisualElement furnList;
    public override void Init(VisualElement _parent)
    {
        // Once inited is set, calling Init again rebuilds nothing, so the elements and the items
        // dictionary are created only once.
        if (inited)
            return;
        base.Init(_parent);
        main = UXMLElements.DefaultElements.groupfurnlistmodule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
    }
    void GetElements()
    {
        items = new Dictionary<POPObject, VisualElement>();
        var topBlock = main.Q<VisualElement>("TopBlok");
        furnList = main.Q<VisualElement>("FurnList");
        showMoreButton = main.Q<VisualElement>("showMoreButton");
        showMoreButton.AddManipulator(new Clickable(ShowAllObjects));
        UITTranslationsManager.BindLabel(topBlock.Q<Label>("caption"), "group list");
    }
    public override void Show(POPObject pObject)
    {
        if (pObject is GroupControl)
        {
            myGroup = pObject as GroupControl;
            base.Show(pObject);
            UpdateValues();
        }
        else
            Hide();
    }
    public override void UpdateValues()
    {
        base.UpdateValues();
        // This local list hides the furnList field; the field, the container element, is reached
        // through this.furnList.
        List<POPObject> furnList = myGroup.Furnitures;
        for (int i = 0; i < furnList.Count; i++)
        {
            if (!items.ContainsKey(furnList[i]))
            {
                var el = CreateItem(furnList[i]);
                items.Add(furnList[i], el);
                this.furnList.Add(el);
            }
        }
        // t counts the members that are kept. Only the first five in the dictionary's enumeration
        // order stay visible.
        int t = 0;
        // The kept entries go into a new dictionary because removing keys from items while
        // enumerating it would throw.
        var newItems = new Dictionary<POPObject, VisualElement>();
        foreach (var key in items.Keys)
        {
            if (furnList.Contains(key))
            {
                newItems.Add(key, items[key]);
                items[key].SetVisible(t < 5);
                t++;
            }
            else
                items[key].RemoveFromHierarchy();
        }
        items = newItems;

        // With seven members, t ends at 7, two items are hidden, and the button reads the
        // translated text followed by "(7)".
        if (t > 5)
        {
            this.showMoreButton.SetVisible(true);
            this.showMoreButton.Q<Label>().text = String.Format("{0} ({1})", LanguageManager.GetTranslateWord("show all objects"), furnList.Count);
        }
        else
        {
            this.showMoreButton.SetVisible(false);
        }
    }
    VisualElement CreateItem(POPObject pOPObject)
    {
        var item = UXMLElements.DefaultElements.groupfurnitem.Instantiate().Q<VisualElement>("RootPanel");
        item.Q<Label>("caption").text = pOPObject.Caption;
        // Clicking the item's body selects its object through EditFurniture. The remove button,
        // shown only while the pointer is over the item, calls RemoveFurniture.
        item.AddManipulator(new Clickable(() => { EditFurniture(item); }));
        item.RegisterCallback<PointerEnterEvent>((ev) =>
        {
            item.Q<PIconButton>("removebutton").SetVisible(true);
        });
        item.RegisterCallback<PointerLeaveEvent>((ev) =>
        {
            item.Q<PIconButton>("removebutton").SetVisible(false);
        });
        // Detaching from the panel hides the remove button in the same way a pointer leave does.
        item.RegisterCallback<DetachFromPanelEvent>((ev) =>
        {
            item.Q<PIconButton>("removebutton").SetVisible(false);
        });
        item.Q<PIconButton>("removebutton").clicked += () => { RemoveFurniture(item); };
        // A preview is requested only when the object has a lot. The callback sets the background
        // after loading, provided item is not null.
        if (pOPObject.lot != null)
            CommonHelper.RunCoroutine(pOPObject.lot.LoadPreviewImage(previewSize), () =>
            {
                if (item != null)
                    item.Q<VisualElement>("preview").style.backgroundImage =
                                pOPObject.lot.GetPreviewImage(previewSize) as Texture2D;
            });

        return item;
    }
    /// <summary>
    /// Reveals every item and hides the button. The next UpdateValues applies the five-item limit
    /// again.
    /// </summary>
    void ShowAllObjects()
    {
        if (items == null)
            return;
        foreach (var el in items.Keys)
        {
            items[el].SetVisible(true);
        }
        this.showMoreButton.SetVisible(false);
    }
    void EditFurniture(VisualElement element)
    {
        // Finds the object by a linear reverse search of items. Nothing happens if the element is
        // not in the list.
        if (items != null && items.ContainsValue(element))
        {
            POPObject popObj = null;
            foreach (var key in items.Keys)
            {
                if (items[key] == element)
                {
                    popObj = key;
                    break;
                }
            }
            if (popObj != null)
            {
                // In 3D, the instance GameObject is selected, falling back to the object's own
                // gameObject. Otherwise the object becomes the multiselect selection.
                if (URGui.in3D)
                    MultiselectManager.SelectObject(popObj.instanceGO != null ? popObj.instanceGO : popObj.gameObject);
                else
                    MultiselectManager.Selected = popObj;
            }
        }
    }
    void RemoveFurniture(VisualElement element)
    {
        if (items != null && items.ContainsValue(element))
        {
            POPObject popObj = null;
            foreach (var key in items.Keys)
            {
                if (items[key] == element)
                {
                    popObj = key;
                    break;
                }
            }
            if (popObj == null)
                return;
            GroupControl group = popObj.myGroup;
            group.InitURState();
            popObj.ChooseColor();
            // Removing one of two members would leave a single member, so the whole group is
            // dissolved. Its unselect, ungroup and removal commands are collected, the group is
            // emptied and removed from its floor, and the removed object is kept for the later
            // callback.
            if (group.Furnitures.Count == 2)
            {
                List<ICommand> commands = new List<ICommand>()
                {
                    new URUnSelectObject(group),
                    new URUnGroup(group),
                    new URRemovePOPObj(group),
                };
                group.ClearFurnitures();
                group.myFloor.RemoveGroup(group);
                POPObject savedFC = popObj;
                MultiselectManager.Unselect();
                // On a later frame, after Unselect, the selection of the removed object is added
                // and the whole list goes into undo as a single entry. The object is then selected
                // in the way that fits the current 2D or 3D view.
                CommonHelper.WaitForFrame(() =>
                {
                    commands.AddIfNotNull(new URSelectObject(savedFC));
                    UndoRedo.InsertIntoUndoRedo(new URList(commands, false));
                    if (URGui.in2D)
                        MultiselectManager.CheckAddSelect(savedFC, false, false, false);
                    else
                        MultiselectManager.SelectObject(savedFC.instanceGO, false, false);
                });
            }
            else
            {
                // With more members, only this object leaves the group. In 3D, the highlight is
                // refreshed and the material panel is shown between GoParent3D and UnParent3D; in
                // 2D, the group's settings panel is shown again.
                group.RemoveFurniture(popObj);
                group.CheckAddUR();
                if (URGui.in3D)
                {
                    group.instanceGO.SendMessage("UpdateHightlight", SendMessageOptions.DontRequireReceiver);
                    group.GoParent3D();
                    MaterialSetterGUI.ShowMaterialForGO(group.instanceGO, true, true);
                    group.UnParent3D();
                }
                else
                    PlanObjectGUI.ShowSettingsFor(group);
            }
        }
    }
}
