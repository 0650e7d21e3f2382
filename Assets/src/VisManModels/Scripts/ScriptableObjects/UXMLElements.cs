/*
 * Holds the project's UI building blocks in one asset: UXML trees for lists, windows, buttons,
 * panels and object-settings modules, plus icons, a grey colour and the list of sort options.
 * DefaultElements loads the asset named "DefaultUXMLElements" from Resources on first access and
 * caches it; the texture-upload window, for one, takes its tree from there. The fields are filled
 * in the Inspector, and Unity stores them by field name, so renaming a field drops the reference
 * already assigned in the asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

[CreateAssetMenu(fileName = "New UXMLElements", menuName = "UXMLElements", order = 51)]
public class UXMLElements : ScriptableObject
{
    #region names
    /// <summary>
    /// Any template left unassigned in the asset is null when read, and nothing in this class
    /// checks for that.
    /// </summary>
    public VisualTreeAsset LeftCat;
    public VisualTreeAsset CategoryList;
    public VisualTreeAsset FreshCatList;
    public VisualTreeAsset ConstructList;
    public VisualTreeAsset DrawingsList;
    public VisualTreeAsset catalogContentParent;
    public VisualTreeAsset LotsList;
    public VisualTreeAsset liveSearchList;
    public VisualTreeAsset scrollView;

    public VisualTreeAsset categoryBlok;
    public VisualTreeAsset freshCategoryBlok;
    public VisualTreeAsset categoryBlokDraggedCopy;
    public VisualTreeAsset LotElement;
    public VisualTreeAsset lotCard;

    public VisualTreeAsset iconToggle24;
    public VisualTreeAsset leftCatIconButton;

    public VisualTreeAsset categoryMenu;
    public VisualTreeAsset addToCategoryWindow;
    /// <summary>
    /// Passed to Init by UITUpladTexture.ShowWindow, so this must be assigned before the upload
    /// window is opened.
    /// </summary>
    public VisualTreeAsset uploadTextureWindow;

    public VisualTreeAsset specificationTypesWindow;
    public VisualTreeAsset sortLotsWindow;

    public VisualTreeAsset textHint;
    public VisualTreeAsset textTooltip;

    public VisualTreeAsset animLogo;
    public VisualTreeAsset animLogoPelmerel;

    public VisualTreeAsset constructButtonInCat;
    public VisualTreeAsset construcButtonsBlok;
    public VisualTreeAsset sortTypeButton;
    public VisualTreeAsset liveSearchButton;
    public VisualTreeAsset tabPanelButton;
    public VisualTreeAsset doubleSliderBlok;
    public VisualTreeAsset simpleToggle;
    public VisualTreeAsset filtersList;
    public VisualTreeAsset filterTogglesBlock;

    public VisualTreeAsset diamondBottomRight;
    public VisualTreeAsset lockBottomRight;
    public VisualTreeAsset diamondBottomRightSmall;
    public VisualTreeAsset diamondBottomCenter;
    public VisualTreeAsset diamondMiddleRight;
    public VisualTreeAsset lockedInvisible;
    public VisualTreeAsset diamondTopRight;
    public VisualTreeAsset toggleTextBorder;
    public VisualTreeAsset topPanel;
    public VisualTreeAsset objInListItem;
    public VisualTreeAsset objList;
    public VisualTreeAsset objFiltersToggle;
    public VisualTreeAsset objFiltersActionWindow;
    public VisualTreeAsset floorSwitchButton;

    public VisualTreeAsset projSettingsPanel;
    public VisualTreeAsset dropDownButton;
    public VisualTreeAsset dropDownList;
    public VisualTreeAsset actionsPanel;
    public VisualTreeAsset urButton;
    public VisualTreeAsset restoreButtonBig;
    public VisualTreeAsset rightPanel;
    public VisualTreeAsset bottom3dControls;
    public VisualTreeAsset windowPrefab;
    public VisualTreeAsset textInputBlok;
    public VisualTreeAsset tourMapPointsPanel;
    public VisualTreeAsset tourCamPoint;

    public VisualTreeAsset objInfoWindow;
    #endregion
    #region textures
    /// <summary>
    /// Texture references follow the same rule: an unassigned field stays null in the loaded asset.
    /// </summary>
    public Texture2D replaceIcon;
    public Texture2D favsIcon;
    public Texture2D recentIcon;
    public Texture2D userCatIcon;
    public Texture2D resizeCursorIcon;
    public Texture2D noTexture;
    public Texture2D dryWallPrev;
    public Texture2D simpleWallPreview;
    /// <summary>
    /// Color is serialized as four RGBA floats; if it is never set, it stays (0,0,0,0), which is
    /// fully transparent.
    /// </summary>
    public Color greyColor;
    #endregion

    #region ObjectInterface
    /// <summary>
    /// Module templates for the object interface, read like the other trees through
    /// DefaultElements.
    /// </summary>
    public VisualTreeAsset objSizeModule;
    public VisualTreeAsset objPositionModule;
    public VisualTreeAsset materialModule;
    public VisualTreeAsset matTypeModule;
    public VisualTreeAsset colorButtonModule;
    public VisualTreeAsset materialsListModule;
    public VisualTreeAsset chooseLotModule;
    public VisualTreeAsset textInputModule;
    public VisualTreeAsset lightSourceModule;
    public VisualTreeAsset floatInputSliderModule;
    public VisualTreeAsset intInputSliderModule;
    public VisualTreeAsset planIconModule;
    public VisualTreeAsset objPreviewModule;
    public VisualTreeAsset objSettingsTopBlok;
    public VisualTreeAsset objCaptionBlok;
    public VisualTreeAsset objButtonsBlok;
    public VisualTreeAsset groupfurnlistmodule;
    public VisualTreeAsset groupfurnitem;
    public VisualTreeAsset objTogglesModule;
    public VisualTreeAsset objInGroupModule;
    public VisualTreeAsset groupSettingsModule;
    public VisualTreeAsset specButtonModule;
    public VisualTreeAsset infoPointModule;
    public VisualTreeAsset objInWidgetModule;
    #endregion

    UnityEngine.UIElements.Cursor resizeCursor_local;
    /// <summary>
    /// Cursor is a struct, so the getter returns a copy, and changing the returned value does not
    /// alter the stored field.
    /// </summary>
    public UnityEngine.UIElements.Cursor resizeCursor { get { var _r = resizeCursor_local; return _r; } }

    #region sort
    /// <summary>
    /// [Serializable] lets Unity show and save these entries inside sortItems in the Inspector;
    /// number holds the SortingType for the entry, with caption, translationKey and icon stored
    /// alongside it.
    /// </summary>
    [Serializable]
    public struct SortTypeItem
    {
        public string caption;
        public string translationKey;
        public Texture2D icon;
        public SortingType number;
    }

    /// <summary>
    /// The list keeps the order set in the Inspector; nothing here sorts it or removes duplicates.
    /// </summary>
    public List<SortTypeItem> sortItems;
    #endregion

    /// <summary>
    /// The asset is cached after the first successful load. While it is missing, every access
    /// retries the load and then throws ArgumentNullException, with DefaultElements as the
    /// parameter name.
    /// </summary>
    static UXMLElements defaultElements;
    public static UXMLElements DefaultElements
    {
        get
        {
            if (defaultElements == null)
            {
                defaultElements = Resources.Load<UXMLElements>("DefaultUXMLElements");
            }

            if (defaultElements == null)
            {
                throw new System.ArgumentNullException(nameof(DefaultElements), "A DefaultUXMLElements object must be created in the project or defaultElements must be set before use.");
            }
            return defaultElements;
        }
    }
}
