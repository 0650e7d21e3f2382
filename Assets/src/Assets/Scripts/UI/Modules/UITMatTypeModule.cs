/*
 * Shows the material-type part of an object's material panel: a caption, a button with the current
 * type's name and preview icon, and a warning button on it. Show stores the material and draws its
 * type from the material's props string, and UpdateValues redraws it later from the same material.
 * Clicking the type button opens a shared type picker placed near the cursor. A choice there is
 * turned into a props string, passed to onMatChoose and drawn at once.
 */
using System;
using UnityEngine.UIElements;

public class UITMatTypeModule : UITObjCommonModule
{
    VisualElement typeButton;
    VisualElement typeIcon;
    Label blokCaption;
    Label matCaption;
    BaseObjMaterial myMat;
    PIconButton warningbutton;
    private UITTooltipObject buttonTooltip;

    /// <summary>
    /// Raised with the props string of the type chosen in the picker, before this module redraws
    /// itself; the owner is expected to write it into the material.
    /// </summary>
    public Action<string> onMatChoose;

    public override void Init(VisualElement _parent)
    {
        // The UXML is instantiated and the elements are found before base.Init runs, so main is
        // already set when the base class gets it.
        if (inited) return;
        main = ((VisualElement)UXMLElements.DefaultElements.matTypeModule.Instantiate()).Q("RootPanel");
        GetElements();
        base.Init(_parent);
    }

    void GetElements()
    {
        blokCaption = main.Q<Label>("Caption");
        UITTranslationsManager.BindLabel(blokCaption, "material");

        typeButton = main.Q("TypeButton");
        typeButton.AddManipulator(new Clickable(OnShowTypesMenu));
        warningbutton = typeButton.Q<PIconButton>("warningbutton");
        warningbutton.clicked += OnWarningClick;

        matCaption = typeButton.Q<Label>("MatCaption");
        typeIcon = typeButton.Q("MatTypeIcon");

    }

    #region UPDATE

    public void Show(BaseObjMaterial mat)
    {
        base.Show();
        myMat = mat;
        UpdateType(myMat.Props);
    }

    public override void UpdateValues()
    {
        if (myMat == null) return;
        UpdateType(myMat.Props);
    }

    void UpdateType(string props)
    {
        // An unsupported type greys the button and gets one tooltip, which is destroyed once the
        // type is supported again, so repeated updates never stack tooltips.
        typeButton.EnableInClassList("disabledMatType", myMat.IsUnsupportedType);

        if (myMat.IsUnsupportedType)
        {
            if (buttonTooltip == null)
            {
                buttonTooltip = new UITTooltipObject(typeButton, "Not allowed on user tariff");
            }
        }
        else
        {
            if (buttonTooltip != null)
            {
                buttonTooltip.Destroy();
                buttonTooltip = null;
            }
        }

        // When no lot matches the props, the caption and icon keep whatever they showed before.
        Lot _l = MaterialsManager.GetMaterialTypeLotByProps(props);
        if (_l != null)
        {
            matCaption.text = _l.caption;
            typeIcon.SetBGTexture(MaterialsManager.GetMaterialTypePreview(_l) as UnityEngine.Texture2D);
        }

    }

    #endregion

    void OnWarningClick()
    {
        UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, "locked.materialcomplex");
    }

    void OnShowTypesMenu()
    {
        // The picker is shown by activating its parent object.
        UGlobalParameters.handler.matTypesGUI.transform.parent.gameObject.SetActive(true);

        // The picker reports a value that is resolved to a lot; that lot's props go to the owner
        // first and then redraw this module.
        UGlobalParameters.handler.matTypesGUI.SetUserTextureData((string val) =>
        {
            string s = MaterialsManager.GetMaterialTypeLot(val).props;
            onMatChoose?.Invoke(s);
            UpdateType(s);
        });

        // Positioning runs one frame after the picker is activated. The offset is half the
        // picker's height plus 10, scaled by lossyScale.y; with height 400 and scale 1 it is 210,
        // so a cursor at y 500 puts the picker at 290, clamped between 10 and Screen.height minus
        // 420.
        CommonHelper.WaitForFrame(() =>
        {
            var tr = UGlobalParameters.handler.matTypesGUI.transform as UnityEngine.RectTransform;
            UnityEngine.Vector3 mousePosition = UnityEngine.Input.mousePosition;
            float cursorToLeftDistance = (tr.rect.height * 0.5f + 10) * tr.lossyScale.y;
            mousePosition.y = UnityEngine.Mathf.Clamp(mousePosition.y - cursorToLeftDistance, 10 * tr.lossyScale.y, UnityEngine.Screen.height - cursorToLeftDistance * 2);
            tr.position = mousePosition;
        });
    }
}
