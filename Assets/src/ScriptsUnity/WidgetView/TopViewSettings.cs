/*
 * Drives the settings panel for a flat's top-view widget render. Fields and toggles read from and
 * write into currentFlat.wSettings, and each change is pushed with
 * HiddenControlPanel.UpdateWidgetSettings, plus a camera update when the framing changes. On
 * enable, one frame later, the panel loads the settings, switches the control panel to the Top
 * page, shows the publish price and moves the shared sun settings UI under sunRect. On disable it
 * closes that UI, drops the cut preview and unsubscribes. Export actions and the material
 * catalogue lock the canvas group until their callbacks unlock it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TopViewSettings : WidgetCommonElement {

    public InputField res_x, res_y, padding, cam_rot, sectionHeight;
    public CanvasGroup canvGroup;
    public Image sectionColor, sectionTexture;
    public Sprite whiteTex;

    public Toggle enableWallCut;
    public Toggle enableBG;
    public Toggle enableLight;

    public Toggle previewToggle;

    public Button chooseBGColor;

    public RectTransform sunRect;

    [SerializeField] public TMPro.TextMeshProUGUI publishPrice;

    public TMPro.TMP_Dropdown quality;

    protected override void OnSwitchFloor(Floor floor)
    {
        // Once the switch to the new floor's flat completes, the callback re-enables the panel and
        // reapplies the cut preview.
        HiddenControlPanel.SwitchToPage(floor.myFlat, HiddenControlPanel.GUIWidgetPage.Top, () => {
            canvGroup.interactable = true;
            OnCutParametersChange();
        });
    }

    public override void OnEnable()
    {
        base.OnEnable();
        CommonHelper.WaitForFrame(SetStartData);

        // This subscription is removed in OnDisable, so team updates refresh the fields only while
        // the panel is enabled.
        ProfileManager.OnTeamSettingsUpdate += OnTeamSettingsUpdate;
    }

    void OnTeamSettingsUpdate()
    {
        GetSettings();
    }

    void SetStartData()
    {
        GetSettings();

        // The global UI stays off for the length of the page switch and is turned back on in its
        // callback, which also reapplies the cut preview.
        GLobalUI.enableGlobalUI = false;
        HiddenControlPanel.SwitchToPage(currentFlat, HiddenControlPanel.GUIWidgetPage.Top, () => {
            GLobalUI.enableGlobalUI = true;
            OnCutParametersChange();
        });

        // The price line appears only when the store goods are loaded and the price is positive.
        // The translated format receives the price and the currency as its two arguments.
        if ( StoreManager.allGoods != null && StoreManager.WidgetPublishTopPrice > 0 ) {
            publishPrice.gameObject.SetActive( true );
            publishPrice.text = string.Format( LanguageManager.GetTranslateWord("plan publish price" ), StoreManager.WidgetPublishTopPrice, StoreManager.Currency );
        }
        else {
            publishPrice.gameObject.SetActive( false );
        }

        OnShowSunSettings();

        previewToggle.SetValue( showPreview );
    }

    public override void OnDisable() {
        base.OnDisable();

        URGui.handler.sunGUI.CloseSettings();

        // The options are rebuilt by GetSettings on the next enable.
        this.quality.ClearOptions();

        CutPreparer.Drop();
        // Clears the prefix that OnCutParametersChange sets.
        POPObject.TaskActionPrefix = "";
        ProfileManager.OnTeamSettingsUpdate -= OnTeamSettingsUpdate;

        HiddenControlPanel.OnStopGUIWidgetPage();
    }
    void SwitchPreview() {
        if ( previewToggle != null ) {
            previewToggle.isOn = !previewToggle.isOn;
        }
    }

    public void OnPreviewChange( bool _val ) {
        showPreview = _val;
        OnCutParametersChange();
    }

    void OnCutParametersChange() {
        // The prefix is set on every cut change, whether the preview is prepared or dropped.
        POPObject.TaskActionPrefix = "uploadtopview";

        // The cut is built only while showPreview is on; cutTopHeight is stored as a string and
        // converted here.
        if ( showPreview ) {
            CutPreparer.Prepare( currentFlat.wSettings.cutTopHeight.ToFloat( 1.4f ), currentFlat.wSettings.cutTop );
        }
        else {
            CutPreparer.Drop();
        }
    }

    void GetSettings() {
        HiddenControlPanel.InitWidgetSettings( currentFlat );
        // Each text field is overwritten only when it is not focused, so a refresh from a
        // team-settings update does not replace what the user is typing.
        if ( !res_x.isFocused ) {
            // Width and height are shown clamped between 0 and the configured maximums.
            res_x.text = HiddenControlPanel.LimitFloatString( currentFlat.wSettings.topWidth,
                0, HiddenControlPanel.wSettingsLimits.maxTopWidth );
        }

        if ( !res_y.isFocused ) {
            res_y.text = HiddenControlPanel.LimitFloatString( currentFlat.wSettings.topHeight,
                0, HiddenControlPanel.wSettingsLimits.maxTopHeight );
        }

        if ( !padding.isFocused ) {
            padding.text = currentFlat.wSettings.planPadding;
        }

        if ( !cam_rot.isFocused ) {
            cam_rot.text = currentFlat.wSettings.planRotation;
        }

        if ( !sectionHeight.isFocused ) {
            sectionHeight.text = currentFlat.wSettings.cutTopHeight.StringToRealString();
        }

        enableBG.isOn = currentFlat.wSettings.usePNGTop;
        enableLight.isOn = !currentFlat.wSettings.disableLightTop;
        enableWallCut.isOn = currentFlat.wSettings.cutTop;

        // The colour parsed from hex goes both to the swatch and to the shared upper-walls
        // material in one chained assignment.
        sectionColor.color = MaterialsManager.matUpWalls.color = currentFlat.wSettings.cutPlaneHexColor.RGBFromHex();
        FUtilities.SetTextureToImage( sectionTexture, MaterialsManager.matUpWalls.mainTexture as Texture2D, false );

        // Quality
        {
            { // QUALITY
                // If the tariff has no widget render qualities, the dropdown's whole parent row is
                // hidden.
                if ( StoreManager.Tariff.RenderQualitiesWidget != null && StoreManager.Tariff.RenderQualitiesWidget.Length > 0 ) {
                    quality.transform.parent.gameObject.SetActive( true );
                    quality.ClearOptions( );
                    var optionDatas = new List<TMPro.TMP_Dropdown.OptionData>( );
                    foreach ( var item in StoreManager.Tariff.RenderQualitiesWidget ) {
                        optionDatas.Add( new TMPro.TMP_Dropdown.OptionData( item.caption ) );
                    }
                    quality.AddOptions( optionDatas );

                    // Selects the entry whose alias matches the saved topRCAlias. For example,
                    // aliases [a, b, c] with b saved select index 1. If nothing matches, the
                    // dropdown keeps its current index.
                    for ( int i = 0; i < StoreManager.Tariff.RenderQualitiesWidget.Length; i++ ) {
                        if ( StoreManager.Tariff.RenderQualitiesWidget[ i ].alias.Equals( currentFlat.wSettings.topRCAlias ) ) {
                            quality.SetValue( i );
                            break;
                        }
                    }
                }
                else {
                    quality.transform.parent.gameObject.SetActive( false );
                }
            }
        }
    }

    public void ChooseBGColor( Image img ) {
        if ( img == null ) return;
        // The background colour only changes the image; nothing is written to the settings here.
        POPColorChooser.CreateColorChooser( img.color, ( Color _c ) => {
            img.color = _c;
        }, null );
    }

    public void ChooseSectionColor( Image img ) {
        if ( img == null ) return;

        // The first callback previews each picked colour on the slice material. The second saves
        // the image's final colour as hex and pushes the settings.
        POPColorChooser.CreateColorChooser( img.color, ( Color _c ) => {
            img.color = _c;
            UGlobalParameters.sliceColor = _c;
            MaterialsManager.SetupSliceColor( currentFlat, _c );
        }, () => {
            currentFlat.wSettings.cutPlaneHexColor = ColorHelper.HexFromRGB( img.color );
            HiddenControlPanel.UpdateWidgetSettings();
        } );
    }

    public void ChooseSectionMaterial() {
        // OnCloseCatalog unlocks the panel again, as does the texture branch of OnLotClick once
        // loading ends.
        canvGroup.interactable = false;
    }

    void OnResetTexture() {
        sectionTexture.sprite = whiteTex;
        sectionTexture.color = Color.white;
        // Tints the shared default material lot with the section colour so it can be applied, then
        // sets the lot's colour back to white.
        Lot l = CatalogObjectStatic.DefaultMaterialLot;
        l.color = sectionColor.color;
        MaterialsManager.SetupSliceColor( currentFlat, l );
        l.color = Color.white;
    }

    void OnLotClick( LotElement _el ) {
        if ( _el == null ) return;

        // Lots with a plan image need their source texture loaded first. The panel stays locked
        // until the coroutine callback applies the colour, texture and lot id.
        if ( !string.IsNullOrEmpty( _el.myLot.planImageURL ) ) {
            canvGroup.interactable = false;
            CommonHelper.RunCoroutine( _el.myLot.LoadSourceTex(), () => {
                canvGroup.interactable = true;
                sectionColor.color = _el.myLot.color;
                FUtilities.SetTextureToImage( sectionTexture, _el.myLot.sourceTexture as Texture2D, false );

                MaterialsManager.SetupSliceColor( currentFlat, _el.myLot );
                currentFlat.wSettings.cutPlaneHexColor = ColorHelper.HexFromRGB( _el.myLot.color );

                currentFlat.wSettings.cutPlaneLotId = _el.myLot.id;

                HiddenControlPanel.UpdateWidgetSettings();
            } );
        }
        else {
            // Colour-only lots are applied at once, without a texture, and the panel's lock state
            // is left unchanged.
            sectionColor.color = _el.myLot.color;
            MaterialsManager.SetupSliceColor( currentFlat, _el.myLot.color );
            currentFlat.wSettings.cutPlaneHexColor = ColorHelper.HexFromRGB( _el.myLot.color );

            currentFlat.wSettings.cutPlaneLotId = _el.myLot.id;
            HiddenControlPanel.UpdateWidgetSettings();
        }
    }

    void OnCloseCatalog() {
        canvGroup.interactable = true;
    }

    public void StartExportPreview() {
        canvGroup.interactable = false;
        HiddenControlPanel.ExportWidgetPreview( currentFlat, HiddenControlPanel.GUIWidgetPage.Top, () => {
            canvGroup.interactable = true;
        } );
    }
    void UpdateNumericText() {
        sectionHeight.text = currentFlat.wSettings.cutTopHeight.StringToRealString();
    }


    public void OnChangeRenderQuality(int _i) {
        // _i is the dropdown index. It lines up with RenderQualitiesWidget because GetSettings
        // added the options in that same order.
        currentFlat.wSettings.topRCAlias = StoreManager.Tariff.RenderQualitiesWidget[ _i ].alias;
        HiddenControlPanel.UpdateWidgetSettings();
     }

    public void StartExport() {
        canvGroup.interactable = false;
        // The clip frame is hidden during export and redrawn at the current width and height in
        // the completion callback.
        RenderClipFrameDrawer.Enable( false );
        HiddenControlPanel.ExportWidget( currentFlat, HiddenControlPanel.GUIWidgetPage.Top,
        () => {
            canvGroup.interactable = true;
            StatusManager.CheckNow();

            RenderClipFrameDrawer.Enable( true, currentFlat.wSettings.topWidth, currentFlat.wSettings.topHeight );
        } );
    }

    public void OnShowSunSettings() {
        var t = URGui.handler.sunGUI.transform as RectTransform;
        // The shared sun settings UI is reparented into sunRect, keeping its local layout, and
        // placed first among its siblings.
        t.transform.SetParent( sunRect, false );
        t.transform.SetAsFirstSibling();
        t.gameObject.SetActive( true );
        URGui.handler.sunGUI.ShowSettings( !currentFlat.wSettings.disableLightTop );
    }

    public bool onEnableLight
    {
        get {
            return !currentFlat.wSettings.disableLightTop;
        }
        set {
            // disableLightTop is the inverse of value, so equality means the stored state differs
            // from the request. For example, value true with disableLightTop true stores false and
            // pushes the settings. ShowSun is set in either case.
            if ( currentFlat.wSettings.disableLightTop == value ) {
                currentFlat.wSettings.disableLightTop = !value;
                HiddenControlPanel.UpdateWidgetSettings();
            }
            SunControlGUI.ShowSun = value;
        }
    }

    public bool onEnableBG
    {
        get {
            return currentFlat.wSettings.usePNGTop;
        }
        set {
            // The setting is pushed only on an actual change. The colour button is disabled while
            // the PNG background is in use.
            if ( currentFlat.wSettings.usePNGTop != value ) {
                currentFlat.wSettings.usePNGTop = value;
                HiddenControlPanel.UpdateWidgetSettings();
                chooseBGColor.interactable = !value;
            }
        }
    }

    public bool onWallCutEnable
    {
        get {
            return currentFlat.wSettings.cutTop;
        }
        set {
            if ( currentFlat.wSettings.cutTop != value ) {
                currentFlat.wSettings.cutTop = value;
                HiddenControlPanel.UpdateWidgetSettings();
                HiddenControlPanel.UpdateCameraPosition( currentFlat, HiddenControlPanel.GUIWidgetPage.Top );
            }
            // The preview is reapplied even when the value is unchanged.
            OnCutParametersChange();
        }
    }

    public void SubmitXRes() {
        // The clamped string is written to both the setting and the field through one chained
        // assignment.
        res_x.text = currentFlat.wSettings.topWidth = 
            HiddenControlPanel.LimitFloatString( res_x.text, 0, HiddenControlPanel.wSettingsLimits.maxTopWidth ); 

        HiddenControlPanel.UpdateWidgetSettings();
        HiddenControlPanel.UpdateCameraPosition( currentFlat, HiddenControlPanel.GUIWidgetPage.Top );
        // Redraws the clip frame at the new resolution.
        RenderClipFrameDrawer.Enable( true, currentFlat.wSettings.topWidth, currentFlat.wSettings.topHeight );
    }

    public void SubmitYRes()
    {
        res_y.text = currentFlat.wSettings.topHeight = 
            HiddenControlPanel.LimitFloatString( res_y.text, 0, HiddenControlPanel.wSettingsLimits.maxTopHeight );

        HiddenControlPanel.UpdateWidgetSettings();
        HiddenControlPanel.UpdateCameraPosition( currentFlat, HiddenControlPanel.GUIWidgetPage.Top );
        RenderClipFrameDrawer.Enable( true, currentFlat.wSettings.topWidth, currentFlat.wSettings.topHeight );
    }

    public void SubmitPadding()
    {
        // Padding and rotation are stored as the text entered.
        currentFlat.wSettings.planPadding = padding.text;
        HiddenControlPanel.UpdateWidgetSettings();
        HiddenControlPanel.UpdateCameraPosition( currentFlat, HiddenControlPanel.GUIWidgetPage.Top );
    }

    public void SubmitCamRot()
    {
        currentFlat.wSettings.planRotation = cam_rot.text;
        HiddenControlPanel.UpdateWidgetSettings();
        HiddenControlPanel.UpdateCameraPosition( currentFlat, HiddenControlPanel.GUIWidgetPage.Top );
    }

    public void SubmitSwapResolution()
    {
        // Swaps the two fields through a temporary, then stores both values. For example, width
        // 1920 and height 1080 become 1080 by 1920.
        string x = res_x.text;
        res_x.text = res_y.text;
        res_y.text = x;
        currentFlat.wSettings.topWidth = res_x.text;
        currentFlat.wSettings.topHeight = res_y.text;
        HiddenControlPanel.UpdateWidgetSettings();
        HiddenControlPanel.UpdateCameraPosition( currentFlat, HiddenControlPanel.GUIWidgetPage.Top );

        RenderClipFrameDrawer.Enable( true, currentFlat.wSettings.topWidth, currentFlat.wSettings.topHeight );
    }

    public void SubmitSectionHeight()
    {
        float val = sectionHeight.text.StringToFloat();
        // The value is clamped between zero and the current floor's height. With a floor height of
        // 3, an input of 5 becomes 3 and -1 becomes 0.
        val = Mathf.Clamp( val, 0, currentFlat.currentFloor.Height );
        // The field shows at most three decimals, while the setting keeps the full
        // float.ToString() text.
        sectionHeight.text = val.FloatToString( "", true, "#0.###" );

        currentFlat.wSettings.cutTopHeight = val.ToString();

        Debug.Log( currentFlat.wSettings.cutTopHeight );

        HiddenControlPanel.UpdateWidgetSettings();
        OnCutParametersChange();
    }
}
