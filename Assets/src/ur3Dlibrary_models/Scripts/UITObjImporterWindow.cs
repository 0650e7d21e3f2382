/*
 * Builds the object settings panel used in the model importer. Position, size, material list and
 * rename modules are stacked in the scroll view, and some of their controls are hidden. Init must
 * run once before ShowObjectSettings, which attaches the window to its parent, shows each module
 * for the given object and refreshes the caption and icon from it. Renaming writes straight into
 * the object's lot caption. The bottom padding of the scroll content is adjusted one frame after
 * each layout change.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UITObjImporterWindow : UITWindow
{
    UITObjPositionModule uITObjPositionModule;
    UITObjSizeModule uITObjSizeModule;
    UITObjMatListModule uITMatListModule;
    UITTextfieldModule uITRenameModule;
    POPObject pOPObject;

    bool inited = false;
    /// <summary>
    /// The inited flag makes repeated calls a no-op, so the modules are created and the geometry
    /// callback is registered only once.
    /// </summary>
    public override void Init(VisualElement _parent)
    {
        if (inited) return;

        base.Init(_parent);
        uITObjPositionModule = new UITObjPositionModule();
        uITObjPositionModule.Init(scrollView, true);
        uITObjPositionModule.ShowLockToggle = false;
        uITObjPositionModule.ShowFlipButton = false;
        uITObjPositionModule.main.Q<VisualElement>("ShiftInputsBlok").SetVisible(false);

        uITObjSizeModule = new UITObjSizeModule();
        uITObjSizeModule.Init(scrollView);

        uITMatListModule = new UITObjMatListModule();
        uITMatListModule.DisableLightModule = true;
        // The second argument puts the material list in model editor mode, which lets its Show
        // proceed even when the view is not in 3D.
        uITMatListModule.Init(scrollView, true);
        uITMatListModule.main.style.borderBottomWidth = 0f;

        uITRenameModule = new UITTextfieldModule();
        uITRenameModule.Init(scrollView);
        uITRenameModule.MaxTextLengh = 128;
        uITRenameModule.TrimName = true;
        // Name edits are applied only when editing ends, not on each keystroke.
        uITRenameModule.onEndEdit += OnChangeObjectName;
        uITRenameModule.main.style.borderTopWidth = 0f;
        UITTranslationsManager.BindLabel(uITRenameModule.caption, "54_name", false, false);

        inited = true;
        closeWindowButton.SetVisible(false);
        uITObjSizeModule.ShowResetButton = false;
        uITObjSizeModule.ShowSizesButton = false;

        main.contentContainer.RegisterCallback<GeometryChangedEvent>(OnGeometryChange);
    }

    public void ShowObjectSettings(POPObject _pOPObject)
    {
        parent.Add(main);
        uITRenameModule.Show(_pOPObject, true);
        uITObjSizeModule.Show(_pOPObject, true);
        uITObjPositionModule.Show(_pOPObject, true);
        uITMatListModule.Show(_pOPObject, true);
        // The object is stored after the modules are shown, and UpdateWindowCaption reads it next.
        pOPObject = _pOPObject;
        UpdateWindowCaption();
    }

    void OnGeometryChange(GeometryChangedEvent _ev)
    {
        // Waits one frame so the resolved heights reflect the new layout. Content taller than the
        // viewport gets 40 of bottom padding, otherwise 10.
        CommonHelper.WaitForFrame(() =>
        {
            if (scrollView.contentContainer.resolvedStyle.height > scrollView.contentViewport.resolvedStyle.height)
            {
                scrollView.contentContainer.style.paddingBottom = 40f;
            }
            else
            {
                scrollView.contentContainer.style.paddingBottom = 10f;
            }
        });
    }

    private void OnChangeObjectName(string _name)
    {
        if (pOPObject != null && pOPObject.lot != null)
        {
            // An empty name is rejected by putting the lot's current caption back into the field.
            // With no object or no lot nothing is changed, but the caption is still refreshed.
            if (string.IsNullOrEmpty(_name))
            {
                uITRenameModule.SetValue(pOPObject.lot.caption);
            }
            else
            {
                pOPObject.lot.caption = _name;
            }
        }

        UpdateWindowCaption();
    }

    public override void HideWindow()
    {
        base.HideWindow();
        uITObjPositionModule.Hide();
        uITObjSizeModule.Hide();
        uITMatListModule.Hide();
    }

    void UpdateWindowCaption()
    {
        if (pOPObject == null) return;

        captionBlok.Q<Label>().text = pOPObject.Caption;
        captionBlok.Q<VisualElement>("icon").SetBGTexture(UITSuperTypeIcons.GetIconBySuperTypeAlias(pOPObject.SuperTypeAlias));
    }
}
