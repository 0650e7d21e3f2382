/*
 * A Unity UI row for one material slot, with a colour swatch, a material-type icon, a lot preview,
 * a caption, and buttons to change colour, lot, type and lighting. It runs in three modes.
 * SetupMatContainer binds a ChangeMatContainer for an ordinary surface. The same call turns the
 * row into a pattern parent when the surface has a "s_Pattern_<id>" option, and the parent then
 * spawns one child row per pattern material. SetupFSMaterial binds a single tile material, either
 * inside a ShapeMenu or as such a child row. Edits made from the row are wrapped in
 * InitURState/CheckAddUR pairs, so the active context records them as undo steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Pointer enter/exit from the event system highlight the renderers this row edits; the
/// parameterless OnPointerEnter/OnPointerExit overloads are separate handlers that show the lot
/// caption tooltip.
/// </summary>
public class MatContGUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
	/// <summary>
	/// colorImage is always given alpha 1, so the swatch stays opaque even for translucent colours;
	/// previewImage holds the lot preview or the placeholder sprite.
	/// </summary>
	public Image colorImage, previewImage;
	public Image matTypeImage;
	/// <summary>
	/// Placeholder for an empty preview; SetEmptyLotTexture only swaps it in and never destroys it.
	/// </summary>
	public Sprite notSelected;

    public Toggle enableMatLight;
    public RectTransform applyButtonsBlokButton;
    public TextMeshProUGUI caption, areaText, tileCountText;
    public ApplyButtonsBlok applyButonBlok;
    public ChangeMatContainer cmc;
    public FSMaterial fsMat;
    public Color normalLotColor;
    public Color changedLotColor;
    public LightSourceUIModule lightSourceUIModule;
    public MaterialsUIModule materialsUIModule;
    public MaterialAdditionalSettingsGUI addSettings;

    public MatTypesGUI matTypesSetter;

    public CanvasGroup catalogCanvasGroup, matGUICanvasGroup;

    /// <summary>
    /// Invoked with the final image colour when a picker opened by ChooseColorCommon closes.
    /// </summary>
    public System.Action<Color> onColorChoose;
    /// <summary>
    /// Invoked after OnLotClick applies a lot, and after apply-to-all when there is no
    /// materialsUIModule.
    /// </summary>
    public System.Action onUpdateMats;

    /// <summary>
    /// Set only on child rows created by UpdatePatternMats; after a lot is applied, a child calls
    /// back here so the parent recounts tiles for every child.
    /// </summary>
    public MatContGUI parentMCG;
    /// <summary>
    /// Child rows placed in the hierarchy after this row; they are rebuilt by UpdatePatternMats and
    /// destroyed by OnDestroy.
    /// </summary>
    public List<MatContGUI> patternMats = new List<MatContGUI>();

    ShapeMenu sMenu;
    public bool showResetButton;

    public GameObject settingsButton, pickerButton, showInStoreButton, line, line_dashed;
    public GameObject resetTextureButton, matWarning;

    /// <summary>
    /// showTileMat is true when SetupFSMaterial gets no ShapeMenu, and inShapeMenu is its opposite;
    /// rows bound through SetupMatContainer leave both false. isPattern is decided only in
    /// SetupMatContainer.
    /// </summary>
    bool showTileMat;
    bool isPattern;
    bool inShapeMenu;
    /// <summary>
    /// setupedTileLot is the lot shown by a tile row, and it is also set when a pattern lot preview
    /// loads; setupedPatternLot is filled asynchronously by PrepareForPatternView.
    /// </summary>
    Lot setupedTileLot, setupedPatternLot;

    /// <summary>
    /// The part GameObject found under the clicked object by the mesh config id; child rows receive
    /// the parent's value.
    /// </summary>
    GameObject objPart;
    SurfacedObject mySO;
    /// <summary>
    /// Evaluates to null whenever mySO is not a ModificableSurfacedObject, so the pattern calls
    /// made through it need such an object.
    /// </summary>
    ModificableSurfacedObject myMSO { get { return mySO as ModificableSurfacedObject; } }
    Hashtable myPattern;
    FSPattern currentPattern;

    /// <summary>
    /// Both fields are resolved lazily by UpdateMatSetter; while myMaterialSetterGo is null,
    /// ApplyMatToMyGo does nothing.
    /// </summary>
    GameObject myMaterialSetterGo;
    MaterialSetter matSetter;
    /// <summary>
    /// Read from the "count" entry of the material info and shown together with the translated
    /// "pieces" word.
    /// </summary>
    int tileCount;
    ColorSet cSet;
    URChangePOPObj ur;
    /// <summary>
    /// Reports false when no container is bound, so the warning stays hidden on tile rows.
    /// </summary>
    private bool IsUnsupportedType { get
        {
            if (cmc == null) return false;
            return cmc.IsUnsupportedType; } }
    /// <summary>
    /// Closer returned by the catalog when it opens; OnDisable invokes it once so the catalog
    /// closes together with this row.
    /// </summary>
    System.Action closeMaterialsCallback;

    /// <summary>
    /// Binds the row to a surface container and picks either the pattern layout or the ordinary
    /// layout.
    /// </summary>
    public void SetupMatContainer(ChangeMatContainer _cmc)
	{
        // Reuses the teardown path to drop child rows from an earlier binding, hide the type
        // setter and clear the pipette wait flag before rebinding.
        OnDestroy();
        cmc = _cmc;
        // With no material, the new container is stored but none of the visuals are refreshed.
        if (cmc.mat == null) return;
        // UpdateMatSetter returns early once a setter is cached, so it is cleared here to be
        // resolved again from the new container.
        matSetter = null;
        UpdateMatSetter();

        colorImage.color = new Color(cmc.mCol.r, cmc.mCol.g, cmc.mCol.b, 1);
        if (!colorImage.gameObject.activeSelf)
		{
            colorImage.gameObject.SetActive(true);
		}
        matTypeImage.gameObject.SetActive(true);

        isPattern = false;
        // The pattern option key is the prefix plus the mesh config id, for example id "2" gives
        // "s_Pattern_2"; without a config or module the row stays non-pattern.
        if (cmc.mmConfig != null && materialsUIModule != null && materialsUIModule.surfObj != null)
            isPattern = materialsUIModule.surfObj.HasOption("s_Pattern_" + cmc.mmConfig.id);

        // On a pattern row, PrepareForPatternView with isPattern true loads the pattern preview
        // and hides the action buttons; UpdatePatternMats then creates the children.
        if (isPattern)
        {
            PrepareForPatternView();
            UpdateSetupedLotCaption();
            UpdatePatternMats();
            resetTextureButton.SetActive(true);
        }
        else
        {
            // Each optional control is null-checked here, while PrepareForPatternView hides the
            // same controls without checks.
            if (applyButtonsBlokButton != null) applyButtonsBlokButton.gameObject.SetActive(true);
            if (enableMatLight != null) enableMatLight.gameObject.SetActive(true);
            if (showInStoreButton != null) showInStoreButton.SetActive(true);
            if (settingsButton != null) settingsButton.SetActive(true);
            if (pickerButton != null) pickerButton.SetActive(true);

            Texture2D tex = MaterialsManager.GetMaterialTypePreview(cmc.mat) as Texture2D;
            if (tex != null) FUtilities.SetTextureToImage(matTypeImage, tex);

            UpdateMatAvailability();

            // The store button is hidden first so UpdateSetupedLotCaption can show it again only
            // when the chosen lot has a store URL.
            if (showInStoreButton != null) showInStoreButton.SetActive(false);
            UpdateSetupedLotCaption();
            // A container texture gives a preview and enables reset; otherwise the placeholder is
            // shown and reset is hidden.
            if (cmc.tex != null)
            {
                if (resetTextureButton != null) resetTextureButton.SetActive(true);
                FUtilities.SetTextureToImage(previewImage, cmc.tex as Texture2D);
            }
            else
            {
                SetEmptyLotTexture();
            }

            // Runs last because it may hide the colour swatch again when the mesh is a light
            // source.
            ActivateLightUIModule();
        }
    }

    /// <summary>
    /// Shows the placeholder, or clears the image when there is none, and hides the reset button.
    /// </summary>
    private void SetEmptyLotTexture()
    {
        if (resetTextureButton != null) resetTextureButton.SetActive(false);
        // The inequality test keeps the placeholder itself from being destroyed when it is already
        // shown.
        if (notSelected != null)
        {
            if (previewImage.sprite != notSelected)
            {
                Destroy(previewImage.sprite);
                previewImage.sprite = null;
                previewImage.sprite = notSelected;
            }
        }
        else if (previewImage.sprite != null)
        {
            Destroy(previewImage.sprite);
            previewImage.sprite = null;
        }
    }

    /// <summary>
    /// Toggles the warning icon from the container's unsupported-type flag; rows without a warning
    /// object skip this.
    /// </summary>
    private void UpdateMatAvailability()
    {
        if (matWarning == null)
            return;

        matWarning.SetActive(IsUnsupportedType);
    }

    /// <summary>
    /// Opens the quick store for locked goods from the warning icon.
    /// </summary>
    public void OnWarningMatTypeClick()
    {
        UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, "locked.materialcomplex");
    }

    /// <summary>
    /// When the mesh is marked as a light, colour editing moves to the light module, which receives
    /// OnChangeColor as its colour callback. Otherwise the toggle is hidden and switched off and
    /// the module is closed.
    /// </summary>
    private void ActivateLightUIModule()
    {
        if (lightSourceUIModule == null)
            return;

        // A null container short-circuits before mmConfig is read.
        if (cmc == null || (!materialsUIModule.surfObj.MeshIsLight(cmc.mmConfig.id)))
        {
            enableMatLight.gameObject.SetActive(false);
            enableMatLight.SetValue(false);
            lightSourceUIModule.CloseModule();
            return;
        }

        // The swatch is hidden because the light module takes over colour choice for light meshes.
        colorImage.gameObject.SetActive(false);

        lightSourceUIModule.SetMaterial(cmc, materialsUIModule.pobj, OnChangeColor);

        enableMatLight.gameObject.SetActive(true);
        // The stored enable-light option defaults to true, and the module's canvas group is only
        // interactable while the toggle is on.
        enableMatLight.SetValue(lightSourceUIModule.surfObj.GetOptionEnableLight(true, cmc.mmConfig.id));
        lightSourceUIModule.myCg.interactable = enableMatLight.isOn;
    }

    /// <summary>
    /// Stores the toggle state as the mesh's enable-light option and gates the light module's
    /// controls with it.
    /// </summary>
    public void OnEnableMatLight(bool _value)
    {
        if (cmc != null && lightSourceUIModule.surfObj != null)
        {
            lightSourceUIModule.surfObj.SetOptionEnableLight(_value, cmc.mmConfig.id, true);
            lightSourceUIModule.myCg.interactable = _value;
        }
    }

    /// <summary>
    /// Fills the area text and the main caption. The caption source is chosen in order: pattern
    /// seam width, container lot, tile lot, shape-menu lot.
    /// </summary>
    public void UpdateSetupedLotCaption()
    {
        if (areaText != null)
        {
            // Tile rows hide the area text. Otherwise, with area_short "12.5" and cap "Wall" the
            // text reads "12.5m² — Wall"; with no area it is just the cap.
            if (showTileMat) areaText.gameObject.SetActive(false);
            else areaText.text = cmc != null ? string.Format("{0}{1}", string.IsNullOrEmpty(cmc.area_short) ? string.Empty : string.Format("{0}m² — ", cmc.area_short), cmc.cap) : "";
        }

        // The colour name of the swatch is the base that lot captions are appended to.
        string lotCaption = ColorTablesManager.GetColorName(colorImage.color);
        // Pattern rows show only the seam width. The joint width is multiplied by 1000 before the
        // unit word, so 0.25 prints as "250", and the caption is empty until currentPattern is
        // known.
        if (isPattern)
        {
            lotCaption = currentPattern == null ? "" : string.Format("{0} {1}{2}", LanguageManager.GetTranslateWord("seam"),
            (currentPattern.jointWidth * 1000).ToString(), LanguageManager.GetTranslateWord("millimeters"));
        }
        else if (cmc != null&& cmc.setupedLot != null)
        {
            // A lot caption is joined to the colour name with " / ", so colour name A and lot B
            // give "A / B"; the store button follows whether the lot has a store URL.
            if (!string.IsNullOrEmpty(cmc.setupedLot.caption))
            {
                if (!string.IsNullOrEmpty(lotCaption)) lotCaption += " / ";
                lotCaption += cmc.setupedLot.caption;
            }
            if (showInStoreButton != null) showInStoreButton.SetActive(!string.IsNullOrEmpty(cmc.setupedLot.storeUrl));
        }
        else if (showTileMat)
        {
            // Tile rows use the tile lot in the same way, but the store button changes only when
            // that lot has a caption.
            if (setupedTileLot != null && !string.IsNullOrEmpty(setupedTileLot.caption))
            {
                if (!string.IsNullOrEmpty(lotCaption)) lotCaption += " / ";
                lotCaption += setupedTileLot.caption;
                if (showInStoreButton != null) showInStoreButton.SetActive(!string.IsNullOrEmpty(setupedTileLot.storeUrl));
            }
        }
        else if (inShapeMenu)
        {
            // Inside a shape menu the colour name is replaced entirely, by the lot caption or by
            // the translated "default tile".
            if (setupedTileLot != null && !string.IsNullOrEmpty(setupedTileLot.caption))
            {
                lotCaption = setupedTileLot.caption;
            }
            else lotCaption = LanguageManager.GetTranslateWord("default tile");
        }
        // An empty caption hides the label, except on tile rows where it reads "default tile"; the
        // label is not reactivated in that branch.
        if (caption != null)
        {
            if (!string.IsNullOrEmpty(lotCaption))
            {
                caption.gameObject.SetActive(true);
                caption.text = lotCaption;
            }
            else if (showTileMat)
            {
                caption.text = LanguageManager.GetTranslateWord("default tile");
            }
            else caption.gameObject.SetActive(false);
        }

        SetLotCapColor();
    }

    private void SetLotCapColor()
    {
    }

    /// <summary>
    /// Opens the container's lot and also the tile lot when both are set.
    /// </summary>
    public void OpenInStore()
    {
        if (cmc != null && cmc.setupedLot != null)
        {
            cmc.setupedLot.OpenInStore();
        }
        if (setupedTileLot != null) setupedTileLot.OpenInStore();
    }

    /// <summary>
    /// Refused in shapes mode. Otherwise the block gets update-analogs, apply-to-all and
    /// apply-to-other-surface actions, no fourth action, and the button as its anchor.
    /// </summary>
    public void OnShowApplyButtonsBlok()
    {
        if (ShapesUI.isActive)
        {
            UITHintManager.ShowHintFromTranslation("unable in this mode");
            return;
        }
        applyButonBlok.ShowApplyButtonsBlok(
            new System.Action(OnUpdateAnalogs),
            new System.Action(OnApplyToAll),
            StartApplyToOtherSurface,
            null,
            applyButtonsBlokButton
        );
    }

    /// <summary>
    /// Binds a single pattern tile material. Without a ShapeMenu the row becomes a tile row; with
    /// one, changes go through sMenu.SetupLot.
    /// </summary>
    public void SetupFSMaterial( FSMaterial _mat, Hashtable matInfo, ShapeMenu _sMenu = null )
    {
        sMenu = _sMenu;
        fsMat = _mat;

        colorImage.color = new Color(_mat.color.r, _mat.color.g, _mat.color.b, 1);
        // The type icon comes from the material's own props, falling back to the "props" entry of
        // matInfo.
        if (!string.IsNullOrEmpty(fsMat.props))
        {
            FUtilities.SetTextureToImage(matTypeImage, MaterialsManager.GetMaterialTypePreview(fsMat.props) as Texture2D);
        }
        else if (matInfo.ContainsKey("props"))
        {
            FUtilities.SetTextureToImage(matTypeImage, 
                MaterialsManager.GetMaterialTypePreview(CUtility.TryGetString(matInfo,  "props", "")) as Texture2D);
        }

        UpdateMatAvailability();

        // showTileMat and inShapeMenu are always set as opposites here.
        showTileMat = _sMenu == null;
        inShapeMenu = !showTileMat;
        UpdateTileCount(matInfo);
        // The lot preview and caption are filled asynchronously after this returns.
        CommonHelper.RunCoroutine( SetupLotPreviewIntoImage( _mat.lotId, previewImage ) );
    }

    /// <summary>
    /// A null matInfo leaves the count and text unchanged; a missing "count" gives 0, shown as "0"
    /// followed directly by the translated word.
    /// </summary>
    public void UpdateTileCount(Hashtable matInfo)
    {
        if (matInfo != null)
        {
            tileCount = CUtility.TryGetInt(matInfo, "count", 0);
            if (tileCountText != null) tileCountText.text = string.Format("{0}{1}", tileCount.ToString(), LanguageManager.GetTranslateWord("pieces"));
        }
    }

    /// <summary>
    /// Recollects the surfaced info for this part, then finds each child's entry by material id to
    /// refresh its count and caption.
    /// </summary>
    public void UpdateChildTilesCount()
    {
        Hashtable h = new Hashtable();
        // h is created just above, so the null test on the next line never fails; a missing
        // "materials" entry is handled by the lookup it feeds.
        SpecificationManager.CollectSurfacedInfo(myMSO, cmc.mmConfig.id, ref h);
        ArrayList mats = h != null ? CUtility.TryGetArray(h, "materials") : null;
        if (patternMats != null)
        {
            for (int i = 0; i < patternMats.Count; i++)
            {
                patternMats[i].UpdateTileCount(ShapeMenu.GetMatInfoByMatId(patternMats[i].fsMat.matId, mats)); 
                patternMats[i].UpdateSetupedLotCaption();
            }
        }
    }

	/// <summary>
	/// Resolves a lot id to a Lot, then loads its preview. The caption is refreshed afterwards
	/// whether or not the lot was found, and an empty id only refreshes the caption.
	/// </summary>
	IEnumerator SetupLotPreviewIntoImage( string lotId, Image img)
	{
        if (!string.IsNullOrEmpty(lotId))
        {
            List<string> _load = new List<string>() {lotId};
            Lot l = null;
            yield return (CatalogObjectStatic.GetLotsByIds(_load, (SearchLotsResult res) =>
            {
                if (res.lots != null && res.lots.Count>0)
                {
                    l = res.lots[0];
                }
            }));
            // When the lookup found nothing, l stays null and the overload below does nothing.
            yield return (SetupLotPreviewIntoImage(l, img));
            UpdateSetupedLotCaption();
        }
        else UpdateSetupedLotCaption();
	}

    /// <summary>
    /// Loads the preview at size 105, shows it, records the lot as setupedTileLot and enables
    /// reset. A null lot or image skips all of this.
    /// </summary>
    IEnumerator SetupLotPreviewIntoImage(Lot _l, Image img)
    {
        if (_l != null && img != null)
        {
            // The preview is requested only after the load coroutine has finished, so the image is
            // available when set.
            yield return (_l.LoadPreviewImage(105));
            if (_l.GetPreviewImage(105) != null) FUtilities.SetTextureToImage(img, _l.GetPreviewImage(105) as Texture2D);
            // Pattern rows also pass through here, so on them setupedTileLot ends up holding the
            // pattern lot.
            setupedTileLot = _l;
            if (resetTextureButton != null) resetTextureButton.SetActive(true);
        }
        yield break;
    }

    /// <summary>
    /// Rebuilds the child rows for the pattern's materials, or leaves none when the surface has no
    /// pattern.
    /// </summary>
    public void UpdatePatternMats()
    {
        // DestroyImmediate removes the old children at once, so they are gone before the new ones
        // are inserted at the same sibling positions.
        for (int i = 0; i < patternMats.Count; i++)
        {
            DestroyImmediate(patternMats[i].gameObject);
        }
        patternMats = new List<MatContGUI>();
        // The old list is already discarded here, so a row without a pattern ends up with no
        // children.
        if (cmc == null || cmc.mmConfig == null || !materialsUIModule.surfObj.HasOption("s_Pattern_" + cmc.mmConfig.id)) return;

        Hashtable h = materialsUIModule.surfObj.GetOptionH("s_Pattern_" + cmc.mmConfig.id);
        Hashtable h2 = new Hashtable();
        SpecificationManager.CollectSurfacedInfo(myMSO, cmc.mmConfig.id, ref h2);
        ArrayList mats = h2 != null ? CUtility.TryGetArray(h2, "materials") : null;

        List<FSMaterial> fsMats = new List<FSMaterial>();
        ArrayList mat = CUtility.TryGetArray(h, "materials");
        // Every child is moved to the index right after this row, so each new child pushes earlier
        // ones down and children appear in reverse order of the material list.
        int mySibInd = transform.GetSiblingIndex();
        if (mat != null)
            for (int i = 0; i < mat.Count; i++)
            {
                fsMats.Add(new FSMaterial(mat[i] as Hashtable));
                GameObject obj = Instantiate(materialsUIModule.matContGUIPrefab, materialsUIModule.matContGUIPrefab.transform.parent);
                obj.SetActive(true);
                obj.transform.SetSiblingIndex(mySibInd + 1);
                MatContGUI mcg = obj.GetComponent<MatContGUI>();

                // No ShapeMenu is passed, so each child is a tile row; matInfo comes from the
                // collected surface info, matched by material id.
                mcg.SetupFSMaterial(fsMats[i], ShapeMenu.GetMatInfoByMatId(fsMats[i].matId, mats));
                mcg.PrepareForPatternView();
                // These are assigned after setup because the child's colour, lot and type actions
                // use parentMCG, mySO and objPart.
                mcg.parentMCG = this;
                mcg.mySO = mySO;
                mcg.objPart = objPart;
                
                patternMats.Add(mcg);
            }
    }

    /// <summary>
    /// Serves both roles. A child row (isPattern false) switches to the dashed line and shows its
    /// tile count. A pattern parent finds its part and loads the pattern definition and preview.
    /// </summary>
    public void PrepareForPatternView()
    {
        if (!isPattern)
        {
            line.SetActive(false);
            line_dashed.SetActive(true);
            tileCountText.transform.parent.gameObject.SetActive(true);
            tileCountText.text = string.Format("{0}{1}", tileCount.ToString(), LanguageManager.GetTranslateWord("pieces"));
        }
        else
        {

            // Pattern parents take their surfaced object from the module's current object, so
            // myMSO is null unless it is a ModificableSurfacedObject.
            mySO = materialsUIModule.pobj as ModificableSurfacedObject;
            matTypeImage.gameObject.SetActive(false);
            if (cmc != null && cmc.mmConfig != null)
            {
                // The part is looked up by mesh config id under the object last clicked in the
                // surface design module.
                if (PlanObjectGUI.handler.surfaceDesignUIModule.clickedGO != null)
                {
                    objPart = CUtility.GetObjectByName(PlanObjectGUI.handler.surfaceDesignUIModule.clickedGO, cmc.mmConfig.id);
                }
                if (objPart != null)
                {
                    myPattern = myMSO.GetPatternParamsForGO(objPart);
                    // A missing "lotId" counts as "default", which uses the built-in pattern and
                    // texture without any catalog lookup.
                    string patId = CUtility.TryGetString(myPattern, "lotId", "default");
                    if (patId.Equals("default"))
                    {
                        currentPattern = PatternManager.DefaultPattern;
                        FUtilities.SetTextureToImage(previewImage, ShapesUI.handler.defPatternTexture);
                    }
                    else
                    {
                        // The lot arrives later. Its "PatternData" modifier is JSON-decoded into
                        // an FSPattern, and its preview goes through the lot preview coroutine.
                        CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string>() { patId }, (SearchLotsResult res) =>
                        {
                            if (res.lots != null && res.lots.Count > 0)
                            {
                                setupedPatternLot = res.lots[0];
                                if (setupedPatternLot.HasModifier("PatternData"))
                                {
                                    currentPattern = new FSPattern(JSON.JsonDecodeH(setupedPatternLot.Get2DModifierValue("PatternData", "")));
                                }
                                CommonHelper.RunCoroutine(SetupLotPreviewIntoImage(setupedPatternLot, previewImage));
                            }
                        }));
                    }
                }
            }
        }
        // Both roles hide the lot and light action controls, since pattern rows change materials
        // through their own paths.
        applyButtonsBlokButton.gameObject.SetActive(false);
        enableMatLight.gameObject.SetActive(false);
        showInStoreButton.SetActive(false);
        settingsButton.SetActive(false);
        pickerButton.SetActive(false);
    }

    /// <summary>
    /// Also called from SetupMatContainer as a reset, so it must tolerate a row that is still
    /// alive.
    /// </summary>
    void OnDestroy()
    {
        // Clears the pipette wait flag, hides the type-setter panel if it is open, and destroys
        // child rows.
        Pipetka.waitingPipetka = false;
        if (matTypesSetter != null && matTypesSetter.transform.parent != null && (matTypesSetter.transform.parent.gameObject.activeSelf))
        {
            matTypesSetter.transform.parent.gameObject.SetActive(false);
        }
        // Unity's overloaded null test skips children that are already destroyed.
        if (patternMats != null)
        {
            for (int i = 0; i < patternMats.Count; i++)
            {
                if (patternMats[i] == null || patternMats[i].gameObject == null) continue;
                Destroy(patternMats[i].gameObject);
            }
            patternMats = new List<MatContGUI>();
        }
    }

    /// <summary>
    /// Closes the extra settings, colour chooser and catalog this row may have opened, and stops
    /// the pipette from waiting.
    /// </summary>
    void OnDisable()
    {
        if (addSettings != null)
        {
            addSettings.gameObject.SetActive(false);
        }
        Pipetka.waitingPipetka = false;
        POPColorChooser.handler.Close();
        CallMaterialsClose();         
    }

    /// <summary>
    /// Tile rows edit their own material colour; other rows edit the container's first colour set.
    /// </summary>
    public void ChooseColor()
	{
        if (showTileMat) { ChooseTileMatColor(); return; }
        OpenColorChooser();
    }

    /// <summary>
    /// Edits only the first colour set of the container.
    /// </summary>
    void OpenColorChooser()
    {
        cSet = cmc.colorsPropNames[0];

        // The row's canvas group is locked while the chooser is open; the close callback refreshes
        // the materials and unlocks it.
        if (matGUICanvasGroup != null) matGUICanvasGroup.interactable = false;
        // The fourth lambda opens an undo state and the fifth records it and refreshes the
        // caption, so every committed colour becomes one undo step.
        POPColorChooser.CreateColorChooser(cSet.color, OnChangeColor, () =>
            {
                MaterialSetterGUI.handler.UpdateMats();
                if (matGUICanvasGroup != null) matGUICanvasGroup.interactable = true;
            },
            true, () => { 
                DevDebug.Log("COLORCHOOSER: Init UR");
                InitURState(); },
            (Color col) => { 
                DevDebug.Log("COLORCHOOSER: CheckAdd UR");
                CheckAddUR();
                UpdateSetupedLotCaption();
            });
    }

    /// <summary>
    /// Each colour change updates the swatch, fsMat.color and the part's pattern colour live;
    /// closing refreshes the caption and saves the pattern for the part.
    /// </summary>
    void ChooseTileMatColor()
    {
        // Undo goes through the module's current object here rather than InitURState/CheckAddUR.
        POPColorChooser.CreateColorChooser(fsMat.color, (Color _c) =>
        {
            SetColorImage(new Color(_c.r, _c.g, _c.b, 1));
            fsMat.color = _c;
            myMSO.ApplyPatternColor(objPart, fsMat.matId, _c);
        }, () => {
            UpdateSetupedLotCaption();
            SavePatternForPart();
        },
        true, () => {
            materialsUIModule.pobj.InitURState();
        }, (Color col) => {
            materialsUIModule.pobj.CheckAddUR(null);
        });
    }

    /// <summary>
    /// Saves the part's current pattern parameters with a list holding only this row's material.
    /// </summary>
    void SavePatternForPart()
    {
        Hashtable pt = myMSO.GetPatternParamsForGO(objPart);
        List<FSMaterial> mats = new List<FSMaterial>();
        mats.Add(fsMat);
        myMSO.SavePatternForPart(objPart, pt, mats);
    }

	/// <summary>
	/// Writes the colour into the first colour set and the container's modifier, then reapplies the
	/// container's lot so the renderer shows it.
	/// </summary>
	void OnChangeColor( Color _c)
	{
        cSet = cmc.colorsPropNames[0];
        colorImage.color = new Color(_c.r, _c.g, _c.b, 1);
        cSet.color = _c;
        // cmc.mod must exist; the modifier carries the colour into ApplyMatToMyGo.
        cmc.mod.AddColor(cSet.propertyName, cSet.color);

        ApplyMatToMyGo(cmc.setupedLot, cmc);
        DevDebug.Log("COLORCHOOSER: Apply mat to go");
    }

    /// <summary>
    /// Does nothing until UpdateMatSetter has found a setter GameObject.
    /// </summary>
    public void ApplyMatToMyGo( Lot lot, ChangeMatContainer cont)
    {
        if (myMaterialSetterGo == null)
            return;
        MaterialSetterGUI.handler.ApplyMatToGO(myMaterialSetterGo, lot, cont);
    }

	public void SetColorImage( Color _c)
	{
		colorImage.color = _c;
	}	

	/// <summary>
	/// External trigger keyed by surface id; only the row whose mesh config id matches opens its
	/// chooser.
	/// </summary>
	public void OpenColorChooser(string _surfIndex)
	{
		if (cmc.mmConfig.id.Equals(_surfIndex))
        {
            OpenColorChooser();
        }
	}

	/// <summary>
	/// Closes the chooser from outside for the matching row, refreshes materials and unlocks the
	/// row's canvas group.
	/// </summary>
	public void CloseColorChooser(string _surfIndex)
	{
        if (cmc.mmConfig.id.Equals(_surfIndex))
        {
            POPColorChooser.handler.StartClose();
            MaterialSetterGUI.handler.UpdateMats();
            if (matGUICanvasGroup != null) matGUICanvasGroup.interactable = true;
        }
	}

    /// <summary>
    /// Colour picker for any Image: the image follows each change, and onColorChoose gets the final
    /// colour when the picker closes.
    /// </summary>
    public void ChooseColorCommon(Image _img)
    {
        if (_img == null)
        {
            Debug.LogWarning("Fail to call colorpicker");
            return;
        }
        POPColorChooser.CreateColorChooser(_img.color, (Color _c) =>
        {
            _img.color = _c;
        }, () =>
        {
            if (onColorChoose != null)
                {
                    onColorChoose(_img.color);
                }
        });
    }

    /// <summary>
    /// Pattern rows open the surface editor instead of the catalog.
    /// </summary>
    public void CreateMatCatObj()
	{
        if (isPattern)
        {
            PlanObjectGUI.handler.surfaceDesignUIModule.OnEditModificableSurfacedObject();
            return;
        }

        // The module's catalog is used only while the module is active and enabled; otherwise the
        // global catalog is used.
        if (materialsUIModule != null && materialsUIModule.isActiveAndEnabled)
        {
            // The cast gives the conditional operator a delegate type, since both branches are
            // method groups. Tile rows get the simple handler.
            closeMaterialsCallback = materialsUIModule.ShowMaterials(showTileMat ? OnLotClickSimpleL : (System.Action<Lot>)OnLotClick, OnCloseCatalog);
        }
        else ShowMaterials(showTileMat ? OnLotClickSimpleL : (System.Action<Lot>)OnLotClick, OnCloseCatalog);
	}

    /// <summary>
    /// Opens the global catalog. The module's common canvas group is locked until the catalog
    /// closes, then the caller's close callback runs after it is unlocked.
    /// </summary>
    public void ShowMaterials(System.Action<Lot> callBack, System.Action closeCallback)
    {
        if (materialsUIModule != null)
        {
            materialsUIModule.commonCg.interactable = false;
        }
        closeMaterialsCallback = UITMain.CatalogController.ShowMaterials(callBack, ()=>{
            if (materialsUIModule != null)
            {
                materialsUIModule.commonCg.interactable = true;
            }
            closeCallback?.Invoke();
        }, false);
    }

    /// <summary>
    /// Invokes and clears the stored closer, so a second call does nothing.
    /// </summary>
    private void CallMaterialsClose()
    {
        closeMaterialsCallback?.Invoke();
        closeMaterialsCallback = null;
    }

    /// <summary>
    /// Opens the catalog with the simple tile handler, through the module when one is assigned.
    /// </summary>
    public void CreateSimpleMatCatObj()
    {
        if (materialsUIModule != null)
        {
            materialsUIModule.ShowMaterials(OnLotClickSimpleL, OnCloseCatalog);
        }        
        else ShowMaterials(OnLotClickSimpleL, OnCloseCatalog);
    }

    /// <summary>
    /// Only in master-in-master projects: shows each element's select toggle and ticks those whose
    /// lot id is in selLots.
    /// </summary>
    void ConfigurateLotElement(List<LotElement> les, List<string> selLots)
    {
        if (UGlobalParameters.MasterInMasterProject)
        {
            for (int i = 0; i < les.Count; i++)
            {
                if (les[i].selectToggle == null) continue;
                les[i].selectToggle.gameObject.SetActive(true);
                les[i].selectToggle.isOn = selLots.Contains(les[i].myLot.id);
            }
        }
    }

    /// <summary>
    /// Reads the comma-separated "s_ChoosedFilters_&lt;id&gt;" option; "a,b" gives ["a","b"], and
    /// no popup object or an empty value gives an empty list.
    /// </summary>
    List<string> GetSelectedFilters()
    {
        List<string> filt = new List<string>();
        if (MaterialGUI.showedPOPObj == null) return filt;
        // The key includes the mesh config id, so each surface keeps its own filters.
        string js = MaterialGUI.showedPOPObj.GetOption(string.Format("s_ChoosedFilters_{0}", cmc.mmConfig.id), string.Empty);
        if (!string.IsNullOrEmpty(js))
        {
            filt.AddRange(js.Split(','));
        }
        return filt;
    }

    /// <summary>
    /// Same as GetSelectedFilters, for the "s_ChoosedLots_&lt;id&gt;" option.
    /// </summary>
    List<string> GetSelectedLots()
    {
        List<string> lots = new List<string>();
        if (MaterialGUI.showedPOPObj == null) return lots;
        string js = MaterialGUI.showedPOPObj.GetOption(string.Format("s_ChoosedLots_{0}", cmc.mmConfig.id), string.Empty);
        if (!string.IsNullOrEmpty(js))
        {
            lots.AddRange(js.Split(','));
        }
        return lots;
    }

    /// <summary>
    /// Writes the ticked lot ids and the filter string to the shown popup object; showedPOPObj must
    /// be set.
    /// </summary>
    void SetSelectedLots(List<LotElement> les, string filtersSelected)
    {
        string js = string.Empty;
        for (int i = 0; i < les.Count; i++)
        {
            // Only ticked elements with non-empty ids count; ids "7" and "9" produce "7,9".
            if (les[i].selectToggle != null && les[i].selectToggle.isOn && !string.IsNullOrEmpty(les[i].myLot.id))
            {
                if (!string.IsNullOrEmpty(js))
                {
                    js += string.Format(",{0}", les[i].myLot.id);
                }
                else js = les[i].myLot.id;
            }
        }
        // Nothing is ticked when js stays empty, and the lots option is then written as an empty
        // string.
        Debug.LogFormat("for pobj {2} set lots {0}, fils {1}", js, filtersSelected, MaterialGUI.showedPOPObj.name);
        MaterialGUI.showedPOPObj.SetOption(string.Format("s_ChoosedLots_{0}", cmc.mmConfig.id), js);
        MaterialGUI.showedPOPObj.SetOption(string.Format("s_ChoosedFilters_{0}", cmc.mmConfig.id), filtersSelected);
    }

    /// <summary>
    /// Joins the ids with a comma before every id but the first, so ["3","5"] stores "3,5"; a null
    /// list writes nothing.
    /// </summary>
    void OnChoosedChange(List<string> lChoosedLots)
    {
        if (lChoosedLots == null) return;
        string js = string.Empty;
        for (int i = 0; i < lChoosedLots.Count; i++)
        {
            // i > 0 keeps a leading comma off the first id.
            js = string.Format("{0}{1}{2}", js, i > 0 ? "," : "", lChoosedLots[i]);
        }
        string key = string.Format("s_ChoosedLots_{0}", cmc.mmConfig.id);
        MaterialGUI.showedPOPObj.SetOption(key, js);
    }

    /// <summary>
    /// Same joining as OnChoosedChange, for the filters key.
    /// </summary>
    void OnFiltersChange(List<string> fils)
    {
        if (fils == null) return;
        string js = string.Empty;
        for (int i = 0; i < fils.Count; i++)
        {
            js = string.Format("{0}{1}{2}", js, i > 0 ? "," : "", fils[i]);
        }
        string key = string.Format("s_ChoosedFilters_{0}", cmc.mmConfig.id);
        MaterialGUI.showedPOPObj.SetOption(key, js);
        Debug.Log("OnFiltersChange " + js);
    }

    /// <summary>
    /// Unlocks the row's canvas group once the catalog closes.
    /// </summary>
    void OnCloseCatalog()
    {
        matGUICanvasGroup.interactable = true;
    }

    /// <summary>
    /// Persists the ticked lots from lastDisplayedlots, only in master-in-master projects.
    /// </summary>
    void OnFiltersOrSelecteChange(string filtersSelected)
    {
        if (UGlobalParameters.MasterInMasterProject)
        {
            SetSelectedLots(lastDisplayedlots, filtersSelected);
        }
    }

    /// <summary>
    /// Like OnFiltersOrSelecteChange, then unlocks the row.
    /// </summary>
    void OnCloseAnalogs(string filtersSelected)
    {
        if (UGlobalParameters.MasterInMasterProject)
        {
            SetSelectedLots(lastDisplayedlots, filtersSelected);
        }
        OnCloseCatalog();
    }

    /// <summary>
    /// The list that SetSelectedLots reads ticks from.
    /// </summary>
    List<LotElement> lastDisplayedlots;
    /// <summary>
    /// A null element passes null on, which resets the tile to the default lot.
    /// </summary>
    public void OnLotClickSimple(LotElement _le)
    {
        OnLotClickSimpleL(_le != null?_le.myLot:null);
    }

    /// <summary>
    /// Applies a catalog lot, or the default lot for null, to a tile material; non-material lots
    /// are refused with a hint.
    /// </summary>
    public void OnLotClickSimpleL(Lot _lot)
    {
        if (_lot != null)
        {
            if (_lot.rootType != CatalogType.Material)
            {
                UITHintManager.ShowHintFromTranslation("action is impossible");
                return;
            }
        }
        // For null only the default lot id is stored; the preview shows the placeholder, not the
        // default lot's image.
        Lot defLot = CatalogObjectStatic.DefaultMaterialLot;

        if (_lot != null)
        {
            fsMat.lotId = _lot.id;
        }
        else
        {
            fsMat.lotId = defLot.id;
        }
        // Tile rows apply asynchronously with the busy flag set, then record undo, ask the parent
        // to recount tiles, and show the preview or placeholder.
        if (showTileMat)
        {
            UGlobalParameters.Busy = true;
            mySO.InitURState();
            if (_lot != null)
            {
                setupedTileLot = _lot;
            }
            else setupedTileLot = defLot;
            // Undo was opened just before, so the step is recorded only after ApplyPatternMat
            // completes.
            CommonHelper.RunCoroutine( myMSO.ApplyPatternMat(objPart, fsMat), () => { 
                UGlobalParameters.Busy = false; 
                mySO.CheckAddUR();
                if (parentMCG != null)
                {
                    parentMCG.UpdateChildTilesCount();
                }
                if (_lot != null)
                {
                    FUtilities.SetTextureToImage(previewImage, _lot.GetPreviewImage(105) as Texture2D);
                    resetTextureButton.SetActive(true);
                }
                else
                {
                    SetEmptyLotTexture();
                }
            } );
            return;
        }
        // Shape-menu rows update the preview at once and hand fsMat to the shape menu.
        if (_lot != null)
        {
            FUtilities.SetTextureToImage(previewImage, _lot.GetPreviewImage(105) as Texture2D);
        }
        else
        {
            SetEmptyLotTexture();
        }
        sMenu.SetupLot(fsMat);
    }

    /// <summary>
    /// Ignores an element without a lot.
    /// </summary>
    public void OnLotClick(LotElement _le)
    {
        if (_le == null || _le.myLot == null) return;
        OnLotClick(_le.myLot);
    }

    /// <summary>
    /// Applies a catalog lot to the container's surface. Undo opens in the active context (shapes,
    /// then window editor, then the module's object), and the lot is applied after its source
    /// texture loads.
    /// </summary>
    public void OnLotClick(Lot _l)
	{
        if (_l != null)
        {
            if (_l.rootType != CatalogType.Material)
            {
                UITHintManager.ShowHintFromTranslation("action is impossible");
                return;
            }
        }

        // Shapes mode also turns its UI off until the lot has been applied.
        if (ShapesUI.isActive)
        {
            ShapesUI.InitURState();
            ShapesUI.enableUI = false;
        }
        else if (WECommonGUI.Active)
        {
            WECommonGUI.handler.InitURState();
        }
        else if (materialsUIModule != null && materialsUIModule.pobj != null)
        {
            materialsUIModule.pobj.InitURState();
        }
        // The lot goes into the user's recent list before loading; the busy flag covers the
        // texture load.
        UGlobalParameters.CurrentUser.Library.AddToRecently(_l);
        UGlobalParameters.Busy = true;
        // Everything below runs after LoadSourceTex completes.
        CommonHelper.RunCoroutine( _l.LoadSourceTex(), delegate { 
            UGlobalParameters.Busy = false;

            // Clearing the modifier makes the container apply the new lot without the previous
            // colour or type edits.
            cmc.mod = null;
            if (materialsUIModule != null)
            {
                materialsUIModule.msg.currentSurfs = cmc;
                ApplyMatToMyGo(_l, cmc);
                materialsUIModule.msg.lastClickedLot = _l;
                if (materialsUIModule.pobj != null)
                    materialsUIModule.pobj.CheckAddUR(null);
            }
            else
            {
                MaterialSetterGUI.handler.currentSurfs = cmc;
                ApplyMatToMyGo(_l, cmc);
            }
            // Shapes mode gets its UI back, records undo and refreshes materials after a frame;
            // the window editor only records undo.
            if (ShapesUI.isActive)
            {
                ShapesUI.enableUI = true;
                ShapesUI.CheckAddUR();
                ShapesUI.UpdateMaterialsAfterFrame();
            }
            else if (WECommonGUI.Active)
            {
                WECommonGUI.handler.CheckAddUR();
            }
            onUpdateMats?.Invoke();
        });
    }

    /// <summary>
    /// Applies the container's lot and modifier to all matching surfaces after a confirmation. The
    /// row stays locked until the dialog is answered either way.
    /// </summary>
    public void OnApplyToAll()
    {
        matGUICanvasGroup.interactable = false;
        // Refused when the mesh has no lot but its shared material already shows a main texture.
        if (cmc.mmConfig.setupedLot == null && cmc.mmConfig.mr.sharedMaterial != null && cmc.mmConfig.mr.sharedMaterial.mainTexture != null)
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
            matGUICanvasGroup.interactable = true;
            return;
        }
        // Cancel only unlocks. Confirm sets applyToAll on the setter just for the ApplyMatToMyGo
        // call and clears it straight after, so later applies act on one surface again.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "Apply to all", () => { matGUICanvasGroup.interactable = true; }, () =>
        {
            if (materialsUIModule != null)
            {
                POPObject pobj = materialsUIModule.msg.matSet.gameObject.GetPOPObject();
                if (pobj != null) pobj.InitURState();
                // The module path wraps the change in undo on the setter's popup object.
                materialsUIModule.msg.matSet.applyToAll = true;
                ApplyMatToMyGo(cmc.setupedLot, cmc);
                if (cmc.setupedLot != null) materialsUIModule.msg.lastClickedLot = cmc.setupedLot;

                materialsUIModule.msg.matSet.applyToAll = false;
                matGUICanvasGroup.interactable = true;
                if (pobj != null) pobj.CheckAddUR(null);
            }
            else
            {
                MaterialSetterGUI.handler.matSet.applyToAll = true;

                ApplyMatToMyGo(cmc.setupedLot, cmc);
                if (cmc.setupedLot != null) MaterialSetterGUI.handler.lastClickedLot = cmc.setupedLot;

                MaterialSetterGUI.handler.matSet.applyToAll = false;
                onUpdateMats?.Invoke();
                matGUICanvasGroup.interactable = true;
            }
        }, true, true);        
    }
      
    /// <summary>
    /// Same guard as apply-to-all, but tested before the row is locked; confirming runs
    /// UpdateAnalogs.
    /// </summary>
    public void OnUpdateAnalogs()
    {
        if (cmc.mmConfig.setupedLot == null && cmc.mmConfig.mr.sharedMaterial != null && cmc.mmConfig.mr.sharedMaterial.mainTexture != null)
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
            return;
        }
        matGUICanvasGroup.interactable = false;
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "175_update_analogs", () => { matGUICanvasGroup.interactable = true; }, () => UpdateAnalogs(), true, true);        
    }    

    /// <summary>
    /// Runs on this component, so Unity stops the coroutine when the row is deactivated.
    /// </summary>
    void StartApplyToOtherSurface()
    {
        StartCoroutine(ApplyToOtherSrfaceIE());
    }

    /// <summary>
    /// Keeps the pipette armed so each click copies this container's lot and modifier onto another
    /// surface, until a pipette round ends without the click handler reaching its end.
    /// </summary>
    IEnumerator ApplyToOtherSrfaceIE()
    {
        if (cmc == null || cmc.mmConfig == null)
            yield break;

        // doContinue is set only at the end of the click handler; a hit without a ShowHintClickMe
        // target returns early and ends the loop.
        bool doContinue = true;
        while (doContinue)
        {
            doContinue = false;
            bool end = false;
            // The first callback handles a click, the second marks the pipette round finished.
            CommonHelper.RunCoroutine(Pipetka.WaitForPipetka(() =>
                      {
                          RaycastHit hit;
                          // A ray of up to 1000 units from the mouse through the current camera,
                          // limited to the 3D mask.
                          if (Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000, URGui.mask3D))
                          {
                              ShowHintClickMe showHint = hit.transform.GetComponent<ShowHintClickMe>();
                              // The hit must carry a ShowHintClickMe pointing at a GameObject with
                              // a MaterialSetter.
                              if (showHint == null || showHint.forGO == null) return;
                              MaterialSetter ms = showHint.forGO.GetComponent<MaterialSetter>();
                              MeshRenderer hitRenderer = hit.transform.GetComponent<MeshRenderer>();

                              if (hitRenderer != null && ms != null && ms.confs != null)
                              {
                                  for (int j = 0; j < ms.confs.Count; j++)
                                  {
                                      if (ms.confs[j].mr == hitRenderer)
                                      {
                                          POPObject pobj = hit.transform.gameObject.GetPOPObject();
                                          if (pobj != null) pobj.InitURState();

                                          // Refused when the config can't be coloured, or has no
                                          // lot but shows a textured material; break leaves only
                                          // the config loop, so the tool stays armed.
                                          if (!ms.confs[j].canBeColored || (ms.confs[j].setupedLot == null && ms.confs[j].mr.sharedMaterial != null && ms.confs[j].mr.sharedMaterial.mainTexture != null))
                                          {
                                              UITHintManager.ShowHintFromTranslation("action is impossible");
                                              break;
                                          }
                                          // Uses this container's lot or the default lot, with its
                                          // modifier, for the hit config's id and subId.
                                          SetterInfo _info = new SetterInfo(ms.confs[j].id, (cmc.setupedLot != null) ? cmc.setupedLot : CatalogObjectStatic.DefaultMaterialLot);
                                          _info.mod = cmc.mod;
                                          _info.subId = ms.confs[j].subId;
                                          ms.SetupMatConfigFromLot(_info);
                                          if (pobj != null) pobj.CheckAddUR(null);
                                      }
                                  }
                              }
                          }
                          // Reached after a miss or after processing, so the next loop iteration
                          // arms the pipette again.
                          doContinue = true;
                      }, URGui.handler.brushObject),
                      () => { end = true; });

            // Waits frame by frame until the pipette round reports its end.
            while (!end)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Reapplies the container's lot with the setter's updateAnalog flag set only around the call;
    /// materialsUIModule must be assigned.
    /// </summary>
    void UpdateAnalogs()
    {
        materialsUIModule.msg.updateAnalog = true;
        Lot tl = CatalogObjectStatic.DefaultMaterialLot;

        // Without a lot, the default lot is tinted with the container's colour before applying.
        if (cmc.setupedLot == null)
        {
            tl.color = cmc.mCol;
        }
        else tl = cmc.setupedLot;
        // lastClickedLot is updated only when a real lot is set.
        ApplyMatToMyGo(tl, cmc);
        if (cmc.setupedLot != null) materialsUIModule.msg.lastClickedLot = cmc.setupedLot;

        materialsUIModule.msg.updateAnalog = false;
        matGUICanvasGroup.interactable = true;
    }

    /// <summary>
    /// The settings panel reapplies a container's lot when it changes and forwards scale-override
    /// pairs to the module; the row is locked while it is open.
    /// </summary>
    public void OpenAdditionalSettings()
    {
        addSettings.SetContainer(cmc, (ChangeMatContainer c)=>{
            ApplyMatToMyGo(c.setupedLot, c);
        }, (KeyValuePair<string, bool> pair)=>{
            materialsUIModule.UpdateLotsSetsOverrideScaleValue(pair.Key, pair.Value);
        }, null);
        matGUICanvasGroup.interactable = false;
    }

    /// <summary>
    /// Opens the material-type panel at the mouse; tile rows use the simple variant.
    /// </summary>
    public void OpenMatTypeSetter()
    {
        if (showTileMat)
        {
            OpenMatTypeSetterSimple();
            return;
        }
        // The target object is the window editor's surface when it is active, otherwise the
        // module's current object, which may be null.
        if (WECommonGUI.Active)
        {
            mySO = WECommonGUI.handler.surface;
        }
        else mySO = materialsUIModule != null ? materialsUIModule.pobj as SurfacedObject : null;

        // Undo opens here, and MatTypeSetupCallback closes it.
        if (mySO != null) mySO.InitURState();
        matTypesSetter.transform.parent.gameObject.SetActive(true);
        // The setter gets the module's MaterialSetterGUI, or the global one when there is no
        // module.
        matTypesSetter.SetStartData(this, materialsUIModule == null ? MaterialSetterGUI.handler : materialsUIModule.msg, MatTypeSetupCallback);
        matTypesSetter.transform.position = InputVCR.handler.mousePosition;
        StartCoroutine(UpdateRectPos());
    }

    /// <summary>
    /// After a type change, a self-luminous type gets a light coefficient of 710 if none is set
    /// yet, then undo is recorded.
    /// </summary>
    void MatTypeSetupCallback()
    {
        if (mySO != null)
        {
            // props come from the modifier, then from the config's lot; with neither it stays
            // empty and the check below fails.
            string props = "";
            if (cmc.mod != null)
            {
                props = cmc.mod.props;
            }
            else if (cmc.mmConfig.setupedLot != null)
            {
                props = cmc.mmConfig.setupedLot.props;
            }
            if (props.Contains("type=SelfLuminous"))
            {
                // -100 is passed as the default, so any negative result means the option is unset.
                if (mySO.GetOptionLightCoef(-100, cmc.mmConfig.id) < 0)
                {
                    mySO.SetOptionLightCoef(710, cmc.mmConfig.id, true);
                }
            }
            mySO.CheckAddUR();
        }
    }    

    /// <summary>
    /// Sets a material type directly on the tile material from the chosen alias and refreshes the
    /// type icon.
    /// </summary>
    public void OpenMatTypeSetterSimple()
    {
        matTypesSetter.transform.parent.gameObject.SetActive(true);
        // The type lot's props replace fsMat.props before they are applied.
        matTypesSetter.SetUserTextureData((string alias) => {
            fsMat.props = MaterialsManager.GetMaterialTypeLot(alias).props;
            FUtilities.SetTextureToImage(matTypeImage, MaterialsManager.GetMaterialTypePreview(fsMat.props) as Texture2D);
            // Tile rows apply the pattern material asynchronously with busy and undo; shape-menu
            // rows pass fsMat to the shape menu.
            if (showTileMat)
            {
                UGlobalParameters.Busy = true;
                mySO.InitURState();
                CommonHelper.RunCoroutine(myMSO.ApplyPatternMat(objPart, fsMat), ()=> { UGlobalParameters.Busy = false; mySO.CheckAddUR(); });
                // The caption is refreshed at once, before the apply coroutine finishes.
                UpdateSetupedLotCaption();
            }
            else
            {
                sMenu.SetupLot(fsMat);
            }
        }, () => { }, false);
        matTypesSetter.transform.position = InputVCR.handler.mousePosition;
        StartCoroutine(UpdateRectPos());

    }

    /// <summary>
    /// Waits one frame so the panel's size is valid, then moves it down when it would run past the
    /// top of the screen.
    /// </summary>
    IEnumerator UpdateRectPos()
    {
        yield return null;
        RectTransform rt = matTypesSetter.transform as RectTransform;
        // With screen height 1080, panel height 300 and scale 1 the limit is 740; a mouse y of 900
        // exceeds it.
        if (InputVCR.handler.mousePosition.y > Screen.height - 40 - rt.sizeDelta.y * rt.lossyScale.y)
        {
            // In that example the panel is moved to y 750, half its scaled height below the mouse.
            rt.position = InputVCR.handler.mousePosition - Vector3.up * (rt.sizeDelta.y * 0.5f) * rt.lossyScale.y;
        }
    }

    /// <summary>
    /// Eyedropper: copies colour, type, props, texture scale, rotation and offset from the clicked
    /// material into this container's modifier, then applies it. cmc.mod must exist.
    /// </summary>
    public void StartPipetka()
    {
        DevDebug.Log("== Pipetka start");
        UITHintManager.ShowHintFromTranslation("click on object");
        CommonHelper.RunCoroutine(Pipetka.WaitForPipetka(() => {
            DevDebug.Log("== Pipetka click");
            // Clicks on the interface are ignored, leaving the scene unchanged.
            if (FUtilities.IsPointOnInterface()) {
                DevDebug.Log("== Pipetka click on UI, break.");
                return;
            }
            // Undo opens on the module's clicked object and is recorded only after a raycast hit.
            POPObject clickedPOPObject = materialsUIModule.clickedGO!=null?materialsUIModule.clickedGO.GetPOPObject():null;
            if (clickedPOPObject != null) clickedPOPObject.InitURState();
            // SnapPoint and Substrate layers are removed from the 3D mask so the ray reaches the
            // surfaces behind them.
            int msk = FUtilities.RemoveLayersFromMask(URGui.mask3D, LayerMask.NameToLayer("SnapPoint"), LayerMask.NameToLayer("Substrate"));
            RaycastHit hit;
            if (Physics.Raycast(FUtilities.MouseRay, out hit, 1000, msk))
            {
                DevDebug.Log("== Pipetka hit: " + hit.transform.name);
                ShowHintClickMe showHint = hit.transform.GetComponent<ShowHintClickMe>();
                MeshRenderer hitRenderer = hit.transform.GetComponent<MeshRenderer>();

                // Only a hit with a ShowHintClickMe target and its own MeshRenderer is matched
                // against the setter's configs.
                if (showHint != null && showHint.forGO != null && hitRenderer != null)
                {
                    MaterialSetter ms = showHint.forGO.GetComponent<MaterialSetter>();
                    if (ms != null && ms.confs != null)
                        for (int j = 0; j < ms.confs.Count; j++)
                        {
                            if (ms.confs[j].mr == hitRenderer)
                            {
                                DevDebug.Log(string.Format("== Pipetka hit: setupedLot: {0}, mainTexture: {1}", ms.confs[j].setupedLot, (ms.confs[j].mr.sharedMaterial != null ? (object)ms.confs[j].mr.sharedMaterial.mainTexture : "null")));
                                // Same refusal as apply-to-all: no lot but a textured material;
                                // returning here also skips undo recording.
                                if (ms.confs[j].setupedLot == null && ms.confs[j].mr.sharedMaterial != null && ms.confs[j].mr.sharedMaterial.mainTexture != null)
                                {
                                    UITHintManager.ShowHintFromTranslation("action is impossible");
                                    return;
                                }
                                // Every colour set gets the hit material's main colour, not only
                                // the first.
                                foreach (ColorSet cs in cmc.mod.colorSets)
                                {
                                    cs.color = hitRenderer.sharedMaterial.color;
                                }
                                cmc.mType = ms.confs[j].typeOfMat;

                                cmc.mod.props = MaterialsManager.GetMaterialProp(hitRenderer.sharedMaterial);
                                cmc.mod.textureScale = MaterialsManager.GetMaterialScale(hitRenderer.sharedMaterial, "_MainTex");
                                cmc.mod.mapingRotate = MaterialsManager.GetMaterialAngle(hitRenderer.sharedMaterial);
                                cmc.mod.textureOffset = hitRenderer.sharedMaterial.GetTextureOffset("_MainTex");

                                // Applies the hit config's lot or the default lot; lastClickedLot
                                // gets the config's lot even when it is null.
                                ApplyMatToMyGo(ms.confs[j].setupedLot != null ? ms.confs[j].setupedLot : CatalogObjectStatic.DefaultMaterialLot, cmc);
                                materialsUIModule.msg.lastClickedLot = ms.confs[j].setupedLot;
                            }
                        }
                }
                // Runs for any raycast hit, even when no config matched.
                if (clickedPOPObject != null) clickedPOPObject.CheckAddUR(null);
                DevDebug.Log("== Pipetka end hit");
            }
            DevDebug.Log("== Pipetka end");
        }), null);
    }

    /// <summary>
    /// Opens undo in the active context, tried in order: shapes mode, window editor, then the
    /// module's object. CheckAddUR must follow in the same context.
    /// </summary>
    void InitURState()
    {
        if (ShapesUI.isActive)
        {
            ShapesUI.InitURState();
            return;
        }
        else if (WECommonGUI.Active)
        {
            WECommonGUI.handler.InitURState();
            return;
        }
        else if (materialsUIModule != null) materialsUIModule.pobj.InitURState();
    }

    /// <summary>
    /// Records undo with the same context order as InitURState.
    /// </summary>
    void CheckAddUR()
    {
        if (ShapesUI.isActive)
        {
            ShapesUI.CheckAddUR();
            return;
        }
        else if (WECommonGUI.Active)
        {
            WECommonGUI.handler.CheckAddUR();
            return;
        }
        else if (materialsUIModule != null) materialsUIModule.pobj.CheckAddUR(null);
    }

    /// <summary>
    /// Puts the row back to its default material, opening undo first and hiding the reset button.
    /// </summary>
    public void ResetTexture()
    {
        InitURState();
        resetTextureButton.SetActive(false);
        // Pattern rows clear the part's pattern and return without recording undo.
        if (isPattern)
        {
            myMSO.ClearPatternForPart(objPart);
            return;
        }
        else if (showTileMat)
        {
            // Tile rows reuse the lot handler with null, which applies the default lot and records
            // its own undo.
            OnLotClickSimpleL(null);
            return;
        }
        // Other rows apply the default lot tinted with the container's colour; with no default
        // lot, undo stays open and nothing changes.
        Lot l = CatalogObjectStatic.DefaultMaterialLot;
        if (l == null) return;
        if (cmc != null)
        {
            l.color = cmc.mCol;
        }
        // Shape-menu rows go through OnLotClickSimple(null), which reaches the simple lot handler.
        if (inShapeMenu)
        {
            OnLotClickSimple(null);
        }
        else if (WECommonGUI.Active)
        {
            ApplyMatToMyGo(l, cmc);
            WEditorUI.handler.CreateMats(WECommonGUI.handler.windowGO);
        }
        else if (ShapesUI.isActive)
        {
            ApplyMatToMyGo(l, cmc);
            ShapesUI.UpdateMaterialsAfterFrame();
        }
        else
        {
            ApplyMatToMyGo(l, cmc);
        }
        // The default lot's colour is set back to white after applying.
        l.color = Color.white;
        CheckAddUR();
    }

    /// <summary>
    /// Shows the container lot's caption as a tooltip; no container, no lot or an empty caption
    /// shows nothing.
    /// </summary>
    public void OnPointerEnter()
    {
        if (cmc == null || cmc.setupedLot == null
            || string.IsNullOrEmpty(cmc.setupedLot.caption))
            return;

        TooltipGUI.handler.SetTextTooltip(
            cmc.setupedLot.caption,
            gameObject);
    }

    /// <summary>
    /// Removes the tooltip when the tooltip handler exists.
    /// </summary>
    public void OnPointerExit()
    {
        if (TooltipGUI.handler != null)
        {
            TooltipGUI.handler.RemoveTextTooltip();
        }
    }

    /// <summary>
    /// Shows the material type's caption as a tooltip for the type icon.
    /// </summary>
    public void OnMatTypePointerEnter()
    {
        if (cmc != null)
            TooltipGUI.handler.SetTextTooltip(MaterialsManager.GetMaterialTypeCaption(cmc.mat), gameObject);
    }

    public void OnMatTypePointerExit()
    {
        if (TooltipGUI.handler != null)
        {
            TooltipGUI.handler.RemoveTextTooltip();
        }
    }

    /// <summary>
    /// Container rows highlight every renderer sharing the mesh config id; tile rows highlight only
    /// their part.
    /// </summary>
    List<GameObject> GetObjectsForHightlight()
    {
        if (cmc != null)
            return CollectGosByMatSetId(cmc.mmConfig.id);

        return new List<GameObject> { objPart };
    }

    /// <summary>
    /// Returns the GameObjects of all setter configs whose id matches; several configs may share an
    /// id. No setter gives an empty list.
    /// </summary>
    List<GameObject> CollectGosByMatSetId(string id)
    {
        List<GameObject> ret = new List<GameObject>();

        if (matSetter == null)
            return ret;
        
        foreach (MeshMatConfig mmc in matSetter.confs)
        {
            if (mmc == null || mmc.mr == null)
                continue;

            // Null configs and configs without a renderer are skipped above.
            if (mmc.id.Equals(id))
                ret.Add(mmc.mr.gameObject);
        }
        return ret;
    }

    /// <summary>
    /// Finds the MaterialSetter once, from the container renderer first and from objPart otherwise,
    /// and keeps it.
    /// </summary>
    private void UpdateMatSetter()
    {
        if (matSetter != null)
            return;

        if (cmc != null && cmc.mmConfig != null && cmc.mmConfig.mr != null)
        {
            matSetter = cmc.mmConfig.mr.gameObject.GetMaterialSetter();
            if (matSetter != null)
                myMaterialSetterGo = matSetter.gameObject;
        }

        // The fallback matters for tile rows, which get objPart after setup; this method is
        // therefore called again from the pointer handlers.
        if (matSetter == null && objPart != null)
        {
            matSetter = objPart.GetMaterialSetter();
            if (matSetter != null)
                myMaterialSetterGo = matSetter.gameObject;
        }
    }

    /// <summary>
    /// Asks the setter GameObject to highlight the objects; DontRequireReceiver avoids an error
    /// when nothing handles "AltColorGoOn".
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        UpdateMatSetter();
        if (myMaterialSetterGo != null) myMaterialSetterGo.SendMessage("AltColorGoOn", GetObjectsForHightlight(), SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Turns the highlight off with "AltColorGoOff" for the same objects.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        UpdateMatSetter();
        if (myMaterialSetterGo != null) myMaterialSetterGo.SendMessage("AltColorGoOff", GetObjectsForHightlight(), SendMessageOptions.DontRequireReceiver);
    }
}
