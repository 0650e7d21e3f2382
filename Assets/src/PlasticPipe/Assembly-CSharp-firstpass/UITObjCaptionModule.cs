/*
 * Builds the caption header of the object panel. Only one of two parts is attached at a time: a
 * label block with the caption, fabricator name and site button, or an editable name field for
 * groups. UpdateValues chooses the caption text from the selection state first and then from the
 * object's type. Renaming a group passes through the validator and then OnEndRename.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class UITObjCaptionModule : UITObjCommonModule
{
    private Label caption;

    private Label fabCaption;

    private PIconButton fabButton;

    private UITTextfieldModule groupNameModule;

    private VisualElement capBlok;

    public override void Init(VisualElement _parent)
    {
        base.Init(_parent);
        GetElements();
    }

    private void GetElements()
    {
        main = UXMLElements.DefaultElements.objCaptionBlok.Instantiate().Q<VisualElement>("RootPanel");
        capBlok = main.Q<VisualElement>("CaptionBlok");
        caption = main.Q<Label>("lotCaption");
        fabCaption = main.Q<Label>("fabricatorCaption");
        fabButton = main.Q<PIconButton>("gotositebutton");
        fabButton.clicked += OpenFabricatorSite;
        groupNameModule = new UITTextfieldModule();
        groupNameModule.Init(main);
        groupNameModule.main.RemoveFromClassList("commonBorderColorLight");
        // The chained assignment sets all four paddings to zero.
        groupNameModule.main.style.paddingBottom = (groupNameModule.main.style.paddingLeft = (groupNameModule.main.style.paddingRight = (groupNameModule.main.style.paddingTop = 0f)));
        groupNameModule.onEndEdit += OnEndRename;
        groupNameModule.onEndEditValidator = OnEndEditValidator;
        UITTranslationsManager.BindLabel(groupNameModule.caption, "group.name");
    }

    public override void Show(POPObject pObject)
    {
        base.Show(pObject);
        UpdateValues();
    }

    /// <summary>
    /// With true, the label block is attached and the text field removed; with false, the reverse.
    /// The Contains checks prevent adding the same element twice.
    /// </summary>
    private void EnableCaption(bool _enable)
    {
        if (_enable)
        {
            if (!main.Contains(capBlok))
            {
                main.Add(capBlok);
            }
            groupNameModule.main.RemoveFromHierarchy();
        }
        else
        {
            if (!main.Contains(groupNameModule.main))
            {
                main.Add(groupNameModule.main);
            }
            capBlok.RemoveFromHierarchy();
        }
    }

    /// <summary>
    /// Fabricator info is refreshed first in every case. Multi-selected groups, then multi-selected
    /// objects, then dimension lines return early; for example, three selected objects show the
    /// translated "selected objects" text followed by " 3".
    /// </summary>
    public override void UpdateValues()
    {
        UpdateFabricatorInfo();
        if (MultiselectManager.hasMultiSelectedGroups)
        {
            EnableCaption(_enable: true);
            caption.text = LanguageManager.GetTranslateWord("selected several groups");
            return;
        }
        if (MultiselectManager.hasMultiselectedOjects)
        {
            EnableCaption(_enable: true);
            caption.text = $"{LanguageManager.GetTranslateWord("selected objects")} {MultiselectManager.GetSelectedPOPobjects().Count}";
            return;
        }
        if (myObj is DimensionLine)
        {
            EnableCaption(_enable: true);
            caption.text = LanguageManager.GetTranslateWord("measure");
            return;
        }
        if (myObj is DrawedTable)
        {
            EnableCaption(_enable: true);
            // States other than cell, row or column, including a whole-table selection, fall to
            // the generic table caption.
            switch ((myObj as DrawedTable).State)
            {
                case DrawedTable.TableState.CellSelected:
                    caption.text = LanguageManager.GetTranslateWord("cell");
                    break;
                case DrawedTable.TableState.RowSelected:
                    caption.text = LanguageManager.GetTranslateWord("row");
                    break;
                case DrawedTable.TableState.ColumnSelected:
                    caption.text = LanguageManager.GetTranslateWord("column");
                    break;
                default:
                    caption.text = LanguageManager.GetTranslateWord("table");
                    break;
            }
        }
        else if (myObj is NoteObject)
        {
            EnableCaption(_enable: true);
            caption.text = LanguageManager.GetTranslateWord("callout");
        }
        else if (myObj is Figure2D)
        {
            EnableCaption(_enable: true);
            caption.text = LanguageManager.GetTranslateWord((myObj as Figure2D).CaptionKey);
        }
        else if (myObj is LabelControl)
        {
            EnableCaption(_enable: true);
            caption.text = LanguageManager.GetTranslateWord("47_text");
        }
        else
        {
            // This is the default caption; in administrator mode the id is prefixed in brackets,
            // for example "[42] Chair". The wall and room branch below may replace it.
            caption.text = myObj.Caption;
            if (HiddenControlPanel.AdministaratorModeEnabled)
            {
                caption.text = $"[{myObj.id.ToString()}] {myObj.Caption}";
            }
            if (myObj is GroupControl)
            {
                // Groups switch to the editable field and return before the label block is
                // re-enabled.
                EnableCaption(_enable: false);
                groupNameModule.SetValue(myObj.Caption);
                return;
            }
            else if (myObj is Room || myObj is UFWallsPlan)
            {
                // An unlinkable UFWallsPlan reads "drywall". Otherwise a clicked GameObject gives
                // a key built from its layer name, which a UFWallsPlan whose lot has a caption
                // replaces with "caption [IDid]". With nothing clicked, the wall-presets text is
                // used.
                if (myObj is UFWallsPlan && (myObj as UFWallsPlan).unlinkable == true)
                {
                    caption.text = LanguageManager.GetTranslateWord("drywall");
                }
                else if (MaterialSetterGUI.ClickedGO != null)
                {
                    caption.text = LanguageManager.GetTranslateWord($"obj.type.{LayerMask.LayerToName(MaterialSetterGUI.ClickedGO.gameObject.layer)}");
                    if (myObj is UFWallsPlan && myObj.lot != null && !string.IsNullOrEmpty(myObj.lot.caption))
                    {
                        caption.text = myObj.lot.caption + " [ID" + myObj.lot.id + "]";
                    }
                }
                else
                {
                    caption.text = LanguageManager.GetTranslateWord("setting_caption_group_WallPresets");
                }
            }
            EnableCaption(_enable: true);
        }
    }

    private void UpdateFabricatorInfo()
    {
        // Hidden when several objects are selected or there is no lot or fabricator; the site
        // button also needs a non-empty webSite.
        if (MultiselectManager.GetSelectedPOPobjects().Count > 1 || myLot == null || myLot.fabricator == null)
        {
            fabCaption.SetVisible(visible: false);
            fabButton.SetVisible(visible: false);
            return;
        }
        fabCaption.SetVisible(visible: true);
        fabCaption.text = myLot.fabricator.name;
        fabButton.SetVisible(!string.IsNullOrEmpty(myLot.fabricator.webSite));
    }

    private void OpenFabricatorSite()
    {
        // Reachable only through fabButton, which is visible only when webSite is non-empty.
        Application.OpenURL(myLot.fabricator.webSite);
    }

    private void OnEndRename(string _name)
    {
        if (myObj is GroupControl)
        {
            GroupControl groupControl = myObj as GroupControl;
            // The name change is bracketed by the group's InitURState and CheckAddUR calls.
            groupControl.InitURState();
            groupControl.Name = _name;
            groupControl.CheckAddUR();
        }
    }

    private string OnEndEditValidator(string val)
    {
        // An empty name for a group reverts to its current Name; any other value passes through
        // unchanged.
        if (myObj is GroupControl && string.IsNullOrEmpty(val))
        {
            GroupControl groupControl = myObj as GroupControl;
            return groupControl.Name;
        }
        return val;
    }
}
