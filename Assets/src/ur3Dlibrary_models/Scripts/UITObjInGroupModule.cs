/*
 * Shows the group's name for an object that belongs to a group, with a button that selects the
 * group and a button that takes the object out of it. The module hides itself for objects that are
 * not in a group. Both actions re-check group membership before acting.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UITObjInGroupModule : UITObjCommonModule
{
    VisualElement openGroupButton;
    Label groupName;

    public override void Init(VisualElement _parent)
    {
        base.Init(_parent);
        main = UXMLElements.DefaultElements.objInGroupModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
    }

    void GetElements()
    {
        UITTranslationsManager.BindLabel(main.Q<Label>("caption"), "object in group", false, false);
        openGroupButton = main.Q<VisualElement>("ShowGroupButton");
        openGroupButton.AddManipulator(new Clickable(() =>
        {
            OpenGroup();
        }));
        main.Q<PIconButton>("removebutton").clicked += RemoveFromGroup;
        groupName = openGroupButton.Q<Label>();
    }

    public override void Show(POPObject pObject)
    {
        // Both the flag and the group reference are required; if either is missing, the module
        // hides.
        if (!pObject.inGroup || pObject.myGroup == null)
        {
            Hide();
            return;
        }

        base.Show(pObject);
        UpdateValues();
    }

    public override void UpdateValues()
    {
        base.UpdateValues();
        if (myObj != null && myObj.inGroup && myObj.myGroup != null)
        {
            groupName.text = myObj.myGroup.Caption;
        }
    }

    private void OpenGroup()
    {
        MultiselectManager.UnselectAll(true, true);
        // Selection is cleared first and the group is selected one frame later, so the membership
        // check is repeated inside in case state changed in between. In 3D the group's Root3D is
        // selected; in 2D the group itself becomes the selection.
        CommonHelper.WaitForFrame(()=> {
            if (myObj != null && myObj.inGroup && myObj.myGroup != null)
            {
                if (URGui.in3D)
                {
                    MultiselectManager.SelectObject(myObj.myGroup.Root3D);
                }
                else
                {
                    MultiselectManager.Selected = myObj.myGroup;
                }
            }
        });
    }

    private void RemoveFromGroup()
    {
        if(myObj!= null && myObj.inGroup && myObj.myGroup != null)
        {
            // The group is kept in a local so it can still be inspected and removed from its floor
            // after this object leaves it.
            var cachedGroup = myObj.myGroup;
            cachedGroup.RemoveFurniture(myObj);
            // A group left with fewer than two members is dissolved. For example, a two-item group
            // that loses one item has one left, so it is cleared and removed from its floor.
            if (cachedGroup.Furnitures.Count <  2)
            {
                cachedGroup.ClearFurnitures();
                cachedGroup.myFloor.RemoveGroup(cachedGroup);
            }

            if (URGui.in3D)
            {
                PlanObjectGUI.ShowSettingsFor(myObj);
            }
            else
            {
                // In 2D the object is unselected and then selected again a frame later, so its
                // settings are rebuilt without the group.
                POPObject savedFC = myObj;
                MultiselectManager.Unselect();
                CommonHelper.WaitForFrame(()=> 
                {
                    Debug.Log(savedFC);
                    MultiselectManager.Selected = savedFC;
                });
            }
        }
    }
}
