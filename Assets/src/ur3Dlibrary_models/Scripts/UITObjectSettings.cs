/*
 * Main object settings window. A fixed set of modules is created once: the preview, caption and
 * buttons go in a top block and the rest go in the scroll view. ShowObjectSettings passes the
 * object to each module in list order, and each module decides whether it shows. It then fixes
 * module borders, sets the window caption and icon, and attaches the window to its parent. Hiding
 * hides every module and, when the window's object is still the selection, unselects everything.
 * The caption and icon are chosen from the object's type, its lot and the current multi-selection
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class UITObjectSettings : UITWindow
{
    UITPlanIconModule uITPlanIconModule;
    UITObjPreviewModule uITObjPreviewModule;
    UITObjCaptionModule uITObjCaptionModule;
    UITObjButtonsModule uITObjButtonsModule;
    UITGroupFurnListModule uITGroupFurnListModule;
    UITObjSizeModule uITObjSizeModule;
    UITObjPositionModule uITObjPositionModule;
    UITObjMatListModule uITObjMatListModule;
    UITObjTogglesModule uITObjTogglesModule;
    UITObjInGroupModule uITObjInGroupModule;
    UITGroupSettingsModule uITGroupSettingsModule;
    UITSpecificationModule uITSpecificationModule;
    UITInfoPointModule uITInfoPointModule;
    UITLightSettingsModule uITLightSettingsModule;
    UITObjInWIdgetModule uITObjInWIdgetModule;

    VisualElement topBlok;
    List<UITObjCommonModule> modules;
    POPObject myObj;
    bool Inited = false;

    public override void Init(VisualElement _parent)
    {
        // Guarded by Inited so the modules and the close button handler are added only once.
        if (Inited) return;
        base.Init(_parent);
        closeWindowButton.clicked += OnCloseButton;
        CreateElements();
        Inited = true;
    }

    private void CreateElements()
    {
        // The order of additions sets the order in which modules are shown and decides which one
        // counts as last for borders.
        modules = new List<UITObjCommonModule>();
        // create other parts
        topBlok = UXMLElements.DefaultElements.objSettingsTopBlok.Instantiate().Q<VisualElement>("RootPanel");
        // The top block goes at index 1 of the window's children, right after the first child.
        main.Insert(1, topBlok);
        main.style.marginRight = 4f;
        scrollView.style.borderTopWidth = 0f;

        // Левый блок с обложкой и кнопками
        uITObjPreviewModule = new UITObjPreviewModule();
        uITObjPreviewModule.Init(topBlok.Q<VisualElement>("PreviewBlok"));
        modules.Add(uITObjPreviewModule);

        // Правый блок с именем и кнопками
        VisualElement rightBlok = topBlok.Q<VisualElement>("RightBlok");
        uITObjCaptionModule = new UITObjCaptionModule();
        uITObjCaptionModule.Init(rightBlok);
        modules.Add(uITObjCaptionModule);

        uITObjButtonsModule = new UITObjButtonsModule();
        uITObjButtonsModule.Init(rightBlok);
        modules.Add(uITObjButtonsModule);

        uITGroupSettingsModule = new UITGroupSettingsModule();
        uITGroupSettingsModule.Init(scrollView);
        modules.Add(uITGroupSettingsModule);

        uITSpecificationModule = new UITSpecificationModule();
        uITSpecificationModule.Init(scrollView);
        modules.Add(uITSpecificationModule);

        uITObjSizeModule = new UITObjSizeModule();
        uITObjSizeModule.Init(scrollView);
        modules.Add(uITObjSizeModule);
        uITObjSizeModule.ShowResetButton = false;

        uITObjPositionModule = new UITObjPositionModule();
        uITObjPositionModule.Init(scrollView);
        modules.Add(uITObjPositionModule);

        uITLightSettingsModule = new UITLightSettingsModule();
        uITLightSettingsModule.Init(scrollView);
        modules.Add(uITLightSettingsModule);
        uITLightSettingsModule.main.AddToClassList("modulecommonpadding");

        uITObjInGroupModule = new UITObjInGroupModule();
        uITObjInGroupModule.Init(scrollView);
        modules.Add(uITObjInGroupModule);

        uITPlanIconModule = new UITPlanIconModule();
        uITPlanIconModule.Init(scrollView);
        modules.Add(uITPlanIconModule);

        uITInfoPointModule = new UITInfoPointModule();
        uITInfoPointModule.Init(scrollView);
        modules.Add(uITInfoPointModule);

        uITObjInWIdgetModule = new UITObjInWIdgetModule();
        uITObjInWIdgetModule.Init(scrollView);
        modules.Add(uITObjInWIdgetModule);

        uITGroupFurnListModule = new UITGroupFurnListModule();
        uITGroupFurnListModule.Init(scrollView);
        modules.Add(uITGroupFurnListModule);

        uITObjTogglesModule = new UITObjTogglesModule();
        uITObjTogglesModule.Init(scrollView);
        modules.Add(uITObjTogglesModule);

        uITObjMatListModule = new UITObjMatListModule();
        uITObjMatListModule.Init(scrollView);
        modules.Add(uITObjMatListModule);
    }

    /// <summary>
    /// Показывает настройки выбранного объекта
    /// </summary>
    public void ShowObjectSettings(POPObject pOPObject)
    {
        Debug.Log("Show newUI settings");
        ShowWindow();
        myObj = pOPObject;

        for (int i =0; i < modules.Count; i++)
        {
            // Every module is given the object, and modules that do not apply hide themselves.
            modules[i].Show(pOPObject);
        }

        CheckModuleBorder();
        SetCaption(pOPObject);
        SetIcon(pOPObject);

        parent.Add(main);
    }

    /// <summary>
    /// Сбрасывает стиль для бордюра модулей или ставит ему границу, чтобы смотрелось нормально
    /// </summary>
    void CheckModuleBorder()
    {
        // A module counts as shown when its element has a parent. The last such module in list
        // order loses its bottom border, and the rest keep a width of 1.
        UITObjCommonModule lastModule = null;
        for (int i = 0; i < modules.Count; i++)
        {
            modules[i].main.style.borderBottomWidth = 1f;
            if (modules[i].main.parent != null)
            {
                lastModule = modules[i];
            }
        }
        if (lastModule != null) lastModule.main.style.borderBottomWidth = 0f;
    }

    /// <summary>
    /// Скрывает настройки
    /// </summary>
    public override void HideWindow()
    {
        base.HideWindow();
        for (int i = 0; i < modules.Count; i++)
        {
            modules[i].Hide();
        }
        // Also runs the close logic, so hiding the window can release the selection.
        OnCloseButton();
    }

    void OnCloseButton()
    {
        // Does nothing when the selection has moved to another object. If both are null, it still
        // unselects everything.
        if (MultiselectManager.Selected!= myObj) return;
        if (myObj != null)
        {
            AdvContour.AllowUnselect();
            // Lets the contour, and for a drawn table the table itself, be unselected before the
            // selection is cleared.
            if (myObj is DrawedTable) (myObj as DrawedTable).AllowUnselect();
            myObj = null;
        }
        MultiselectManager.UnselectAll(true, true);
    }

    /// <summary>
    /// Ставит имя окну
    /// </summary>
    void SetCaption(POPObject pOPObject)
    {
        // Annotation and drawing types share one caption and are checked first. After that come
        // the lot's group type, groups, rooms and walls, with a generic caption as the fallback.
        if (pOPObject is DimensionLine || pOPObject is LabelControl || pOPObject is NoteObject || pOPObject is Figure2D || pOPObject is PolygonalChain || pOPObject is DrawedTable)
        {
            caption.text = LanguageManager.GetTranslateWord("setting_caption_group_DimensionLine");
        }
        else if (pOPObject.lot != null)
        {
            caption.text = CatalogObjectStatic.GetSettingsWindowCaption(pOPObject.lot.groupType);
        }
        else if (pOPObject is GroupControl)
        {
            caption.text = LanguageManager.GetTranslateWord("setting_caption_group_GroupFurniture");
        }
        else if (pOPObject is Room)
        {
            // For rooms in 3D, the caption follows the layer of the clicked object. A layer name
            // containing "ceil" gives the ceiling caption, one containing "floor" gives the floor
            // caption, and anything else gives wall presets. Because "ceil" is tested first, a
            // name containing both gets the ceiling caption.
            if (URGui.in3D)
            {
                if (MaterialSetterGUI.ClickedGO != null)
                {
                    string layerName = LayerMask.LayerToName(MaterialSetterGUI.ClickedGO.gameObject.layer);
                    if (layerName.Contains("ceil"))
                    {
                        caption.text = LanguageManager.GetTranslateWord("ceil settings");
                    }
                    else if (layerName.Contains("floor"))
                    {
                        caption.text = LanguageManager.GetTranslateWord("setting_caption_group_Floor");
                    }
                    else
                    {
                        caption.text = LanguageManager.GetTranslateWord("setting_caption_group_WallPresets");
                    }
                }
                else
                {
                    caption.text = LanguageManager.GetTranslateWord("setting_caption_group_WallPresets");
                }
            } else
            {
                caption.text = LanguageManager.GetTranslateWord("setting_caption_group_WallPresets");
            }
        } else if (pOPObject is UFWallsPlan)
        {
            caption.text = LanguageManager.GetTranslateWord("setting_caption_group_Walls");
        }
        else
        {
            caption.text = LanguageManager.GetTranslateWord("2_settings");
        }
        // Any multi-selection of objects or groups overrides the caption chosen above.
        if (MultiselectManager.hasMultiSelectedGroups || MultiselectManager.hasMultiselectedOjects) caption.text = LanguageManager.GetTranslateWord("objects settings");
    }

    /// <summary>
    /// Ставит иконку в заголовок
    /// </summary>
    void SetIcon(POPObject pOPObject)
    {
        Texture2D icon = UITSuperTypeIcons.GetIconBySuperTypeAlias(pOPObject.SuperTypeAlias);
        // With several groups selected, the group icon replaces the object's own icon.
        if (MultiselectManager.hasMultiSelectedGroups) icon = UITSuperTypeIcons.GetIconBySuperTypeAlias("group");

        // Rooms and wall plans always have the icon disabled. Other objects have it disabled only
        // when no icon was found.
        if (pOPObject is Room || pOPObject is UFWallsPlan)
        {
            // hide icon
            captionIcon.SetEnabled(false);
        } else
        {
            captionIcon.SetEnabled(icon != null);
        }

        // The image is replaced only when an icon exists, so a missing icon leaves the earlier
        // image in place but disabled.
        if (icon != null)
        {
            captionIcon.style.backgroundImage = icon;
        }
    }
}
