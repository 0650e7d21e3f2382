/*
 * Drives the panel for one material slot of a selected object: caption and area labels, type,
 * color, texture and light sub-modules, and tool buttons for picking a material, brushing it onto
 * other surfaces, extra settings and deletion. Show wraps a ChangeMatContainer in a
 * CMCObjMaterial, hands it to the sub-modules and calls UpdateValues. Edits write into myMat and
 * then ApplyMatToMyGo pushes its lot and container to the target object through MaterialSetterGUI,
 * mostly between InitURState and CheckAddUR calls on myObj. The picker, brush and settings buttons
 * show while the panel is hovered or while their tool is active.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;

public class UITMaterialModule : UITObjCommonModule
{
    /// <summary>
    /// Set only by the two-argument Init; it picks the target in clickedGO, shows the delete button
    /// and drops the analog update from the brush block.
    /// </summary>
    private bool isModelEditor = false;
    VisualElement captionBlok;
    VisualElement capButtonsBlok;
    VisualElement texturesBlok;
    Label matCaption;
    Label matArea;
    PIconButton pipeteButton;
    PIconButton brushButton;
    PIconButton moreSettingsButton;
    PIconButton saveButton;
    PIconButton deleteButton;
    UITMatTypeModule uITMatTypeModule;
    UITColorButtonModule uITColorButtonModule;
    UITChooseLotModule uITChooseLotModule;
    UITLightSettingsModule uITLightSettingsModule;

    public bool DisableLightModule { get; set; }
    public BaseObjMaterial myMat;
    /// <summary>
    /// Read by the three tool-flag setters, which only hide their button when the pointer is
    /// outside.
    /// </summary>
    bool Hovered = false;
    /// <summary>
    /// Target of every apply: the object's instanceGO in model-editor mode, otherwise the base
    /// class's clicked object.
    /// </summary>
    GameObject clickedGO => isModelEditor ? myObj.instanceGO : base.clickedGO;

    public override void Init(VisualElement _parent)
    {
        if (inited) return;
        main = ((VisualElement)UXMLElements.DefaultElements.materialModule.Instantiate()).Q("RootPanel");
        // Unlike the type module, base.Init runs here before the elements are queried.
        base.Init(_parent);
        GetElements();
    }

    public void Init(VisualElement _parent, bool _isModelEditor)
    {
        // The flag is stored even when Init then returns early because the module is already
        // inited.
        isModelEditor = _isModelEditor;
        Init(_parent);
    }

    void GetElements()
    {
        // These handlers are removed again in Hide.
        main.RegisterCallback<PointerEnterEvent>(OnPointerEnter);
        main.RegisterCallback<PointerLeaveEvent>(OnPointerLeaveEvent);
        captionBlok = main.Q("CaptionBlok");
        matCaption = captionBlok.Q<Label>("caption");
        matArea = captionBlok.Q<Label>("area");

        capButtonsBlok = captionBlok.Q("buttonsBlok");
        pipeteButton = capButtonsBlok.Q<PIconButton>("pickerbutton");
        pipeteButton.clicked += StartPipetka;
        brushButton = capButtonsBlok.Q<PIconButton>("brushbutton");
        brushButton.clicked += OnBrushButton;
        moreSettingsButton = capButtonsBlok.Q<PIconButton>("settingsbutton");
        moreSettingsButton.clicked += OnMoreSettingsButton;
        saveButton = capButtonsBlok.Q<PIconButton>("savebutton");
        saveButton.clicked += OnSaveButton;

        deleteButton = capButtonsBlok.Q<PIconButton>("deletebutton");
        deleteButton.clicked += OnDeleteButton;
        // The delete button only appears in model-editor mode, as read at the time the elements
        // are created.
        deleteButton.SetVisible(isModelEditor);
        texturesBlok = main.Q("TexturesBlok");

        CreateMatTypeModule();
        CreateMatColorModule();
        CreateChooseTextureModule();

        uITLightSettingsModule = new UITLightSettingsModule();
        uITLightSettingsModule.Init(main.Q("LightBlok"));
        uITLightSettingsModule.ShowCaptionBlok(false);
        // Light setting changes are applied straight to the target with the current lot and
        // container.
        uITLightSettingsModule.onChangeMat += ApplyMatToMyGo;
        uITLightSettingsModule.main.RemoveFromClassList("commonBorderColorLight");
    }


    /// <summary>
    /// Entering shows all three tool buttons and highlights the material on the object.
    /// </summary>
    private void OnPointerEnter(PointerEnterEvent pointerEnterEvent)
    {
        Hovered = true;
        pipeteButton.visible = true;
        brushButton.visible = true;
        moreSettingsButton.visible = true;
        myMat.Hightlight();
        CheckButtonsBlok();
    }

    /// <summary>
    /// Leaving keeps each tool button only while its tool is still active, and removes the
    /// highlight.
    /// </summary>
    private void OnPointerLeaveEvent(PointerLeaveEvent pointerLeaveEvent)
    {
        Hovered = false;
        pipeteButton.visible = PipetkaShown;
        brushButton.visible = ApplyBlokShown;
        moreSettingsButton.visible = MoreSettingsShown;
        myMat.Dislight();
        CheckButtonsBlok();
    }

    private void CheckButtonsBlok()
    {
        // The whole button row hides once none of its three buttons is visible.
        capButtonsBlok.SetVisible(pipeteButton.visible || brushButton.visible || moreSettingsButton.visible);
    }

    void CreateMatTypeModule()
    {
        uITMatTypeModule = new UITMatTypeModule();
        uITMatTypeModule.Init(texturesBlok);
        uITMatTypeModule.onMatChoose += OnChangeMatType;
    }

    void CreateMatColorModule()
    {
        uITColorButtonModule = new UITColorButtonModule();
        uITColorButtonModule.Init(texturesBlok);
        // InitURState at the start of a color change and CheckAddUR at its end bracket the whole
        // change; the colors in between are applied by OnChangeMatColor without them.
        uITColorButtonModule.onStartChangeColor += () => { if (myObj != null) myObj.InitURState(); };
        uITColorButtonModule.onChangeColor += OnChangeMatColor;
        uITColorButtonModule.onEndChooseColor += (col) => { myObj?.CheckAddUR(); };

        uITColorButtonModule.colButton.style.width = 28f;
        uITColorButtonModule.main.style.marginLeft = 8f;
    }

    void CreateChooseTextureModule()
    {
        uITChooseLotModule = new UITChooseLotModule();
        uITChooseLotModule.Init(texturesBlok);
        uITChooseLotModule.onChooseLot += OnChooseLot;
        // Removing the texture lot falls back to the default material lot in ResetTexture.
        uITChooseLotModule.onDeleteLot += ()=>
        {
            ResetTexture();
        };
    }


    public override void Hide()
    {
        base.Hide();
        uITChooseLotModule.Hide();
        main.UnregisterCallback<PointerEnterEvent>(OnPointerEnter);
        main.UnregisterCallback<PointerLeaveEvent>(OnPointerLeaveEvent);
    }

    public void Show(ChangeMatContainer mat, POPObject pOPObject)
    {
        // A new material wrapper is made on every Show, so sub-modules never keep the one from a
        // previous slot.
        myMat = new CMCObjMaterial(mat);
        base.Show(pOPObject, URGui.in3D);

        uITMatTypeModule.Show(myMat);
        uITColorButtonModule.Show(myMat.Color);

        uITChooseLotModule.Show(myMat);
        // UpdateValues runs last, after base.Show and after the sub-modules have their material.
        UpdateValues();
    }

    void UpdateLightSourceModule()
    {
        // The light module is shown only for a light mesh of a surface object, when not disabled;
        // while it is shown the color button is hidden, and otherwise the reverse.
        if (DisableLightModule || myMat.CMC == null || surfObject == null || !surfObject.MeshIsLight(myMat.CMC.mmConfig.id))
        {
            uITLightSettingsModule.Hide();
            uITColorButtonModule.main.visible = true;
            return;
        }
        uITLightSettingsModule.Show(myMat.CMC, surfObject);
        uITColorButtonModule.main.visible = false;
    }

    #region Pipetka

    /// <summary>
    /// Setting the flag marks the button as selected; clearing it hides the button unless hovered,
    /// then rechecks the row.
    /// </summary>
    bool PipetkaShown
    {
        get => pipetkaShown;
        set
        {
            pipetkaShown = value;
            pipeteButton.EnableInClassList("icon-button-selected", value);
            if(Hovered == false && value == false) pipeteButton.visible = false;
            CheckButtonsBlok();
        }
    }

    bool pipetkaShown = false;

    /// <summary>
    /// Marks the picker as active, shows a hint and waits for a click; the second callback also
    /// clears the flag.
    /// </summary>
    void StartPipetka()
    {
        PipetkaShown = true;
        DevDebug.Log("== Pipetka start");
        UITHintManager.ShowHintFromTranslation("click on object");
        CommonHelper.RunCoroutine(Pipetka.WaitForPipetka(() =>
        {
            PipetkaShown = false;
            DevDebug.Log("== Pipetka click");
            // A click on the interface ends the pick without reading any material.
            if (FUtilities.IsPointOnInterface())
            {
                DevDebug.Log("== Pipetka click on UI, break.");
                return;
            }

            // The target object's state is captured before anything is copied, and CheckAddUR is
            // called on it after a hit.
            POPObject ur_obj =clickedGO != null ? CUtility.GetPOPObject(clickedGO) : null;
            if (ur_obj != null)
            {
                ur_obj.InitURState();
            }

            // The ray ignores the SnapPoint and Substrate layers and reaches up to 1000 units.
            int mask = FUtilities.RemoveLayersFromMask(
                URGui.mask3D,
                new int[] { LayerMask.NameToLayer("SnapPoint"), LayerMask.NameToLayer("Substrate") }
            );

            if (Physics.Raycast(FUtilities.MouseRay, out RaycastHit mPH, 1000, mask))
            {
                DevDebug.Log("== Pipetka hit: " + mPH.transform.name);

                ShowHintClickMe stuff = mPH.transform.GetComponent<ShowHintClickMe>();
                MeshRenderer mr = mPH.transform.GetComponent<MeshRenderer>();

                // A hit counts only on a mesh that has a ShowHintClickMe pointing at an object
                // with a MaterialSetter; the config whose renderer is the hit mesh is the one
                // read.
                if (stuff != null && stuff.forGO != null && mr != null)
                {
                    MaterialSetter matSet = stuff.forGO.GetComponent<MaterialSetter>();
                    if (matSet != null && matSet.confs != null)
                    {
                        for (int i = 0; i < matSet.confs.Count; i++)
                        {
                            if (matSet.confs[i].mr == mr)
                            {
                                DevDebug.Log($"== Pipetka hit: setupedLot: {matSet.confs[i].setupedLot}, mainTexture: {(matSet.confs[i].mr.sharedMaterial != null ? (object)matSet.confs[i].mr.sharedMaterial.mainTexture : "null")}");
                                // A config with no lot whose material still has a main texture
                                // cannot be copied, and the hint ends the pick.
                                if (matSet.confs[i].setupedLot == null && matSet.confs[i].mr.sharedMaterial != null && matSet.confs[i].mr.sharedMaterial.mainTexture != null)
                                {
                                    UITHintManager.ShowHintFromTranslation("action is impossible");
                                    return;
                                }

                                // The hit material's color goes into every color set, then its
                                // type, props, texture scale, rotation and offset; the result is
                                // applied to the target with the hit config's lot, or the default
                                // material lot when it has none.
                                foreach (ColorSet cs in myMat.CMC.mod.colorSets)
                                {
                                    cs.color = mr.sharedMaterial.color;
                                }
                                myMat.CMC.mType = matSet.confs[i].typeOfMat;
                                myMat.CMC.mod.props = MaterialsManager.GetMaterialProp(mr.sharedMaterial);
                                myMat.CMC.mod.textureScale = MaterialsManager.GetMaterialScale(mr.sharedMaterial, "_MainTex");
                                myMat.CMC.mod.mapingRotate = MaterialsManager.GetMaterialAngle(mr.sharedMaterial);
                                myMat.CMC.mod.textureOffset = mr.sharedMaterial.GetTextureOffset("_MainTex");
                                MaterialSetterGUI.handler.ApplyMatToGO(clickedGO, matSet.confs[i].setupedLot != null ? matSet.confs[i].setupedLot : CatalogObjectStatic.DefaultMaterialLot, myMat.CMC);
                            }
                        }
                    }
                }
                
                if (ur_obj != null) ur_obj.CheckAddUR();
                DevDebug.Log("== Pipetka end hit");
            }

            DevDebug.Log("== Pipetka end");
        }, () =>
        {
            PipetkaShown = false;
        }));
    }

    #endregion

    void OnChooseLot(Lot _l)
    {
        // With a lot, the app is marked busy while its source texture loads and the apply and
        // CheckAddUR run only in the completion callback; a null lot applies at once.
        myObj?.InitURState();
        myMat.Lot = _l;
        if (_l != null)
        {
            UGlobalParameters.Busy = true;
            CommonHelper.RunCoroutine(_l.LoadSourceTex(false), () =>
            {
                UGlobalParameters.Busy = false;
                ApplyMatToMyGo();
                myObj?.CheckAddUR();
            });
        }
        else
        {
            ApplyMatToMyGo();
            myObj?.CheckAddUR();
        }
    }

    void ResetTexture()
    {
        myObj?.InitURState();
        Lot _defaultLot = CatalogObjectStatic.DefaultMaterialLot;
        if (_defaultLot == null) return;
        // The shared default lot is tinted with the container's color only for this apply and set
        // back to white right after.
        if (myMat.CMC != null) _defaultLot.color = myMat.CMC.mCol;
        ApplyMatToMyGo(_defaultLot, myMat.CMC);
        _defaultLot.color = Color.white;
        myObj?.CheckAddUR();
    }

    public override void UpdateValues()
    {
        // The color button gets the material's color before the sub-modules refresh.
        uITColorButtonModule.currentColor = myMat.Color;

        matCaption.text = myMat.Caption;
        matArea.text = myMat.Area;
        // The splitter shows only when both the caption and the area have text.
        captionBlok.Q<Label>("splitter").SetVisible(!string.IsNullOrEmpty(matArea.text) && !string.IsNullOrEmpty(matCaption.text));

        UpdateLightSourceModule();
        uITMatTypeModule.UpdateValues();
        uITColorButtonModule.UpdateValues();
        uITChooseLotModule.UpdateValues();
    }

    void OnChangeMatColor(Color color)
    {
        myMat.Color = color;
        ApplyMatToMyGo();
    }

    void OnChangeMatType(string _props)
    {
        if (myObj != null) myObj.InitURState();
        myMat.Props = _props;
        ApplyMatToMyGo();
        if (myObj != null) myObj.CheckAddUR();
    }

    void OnBrushButton()
    {
        // A second click while the apply block is open closes it instead.
        if (UGlobalParameters.handler.applyButonBlok.IsActive)
        {
            UGlobalParameters.handler.applyButonBlok.Close();
            return;
        }

        ApplyBlokShown = true;
        // Analog updating is offered only outside the model editor; the closing callback clears
        // the brush flag.
        UGlobalParameters.handler.applyButonBlok.ShowApplyButtonsBlok(isModelEditor ? null : OnUpdateAnalogs, OnApplyToAll, StartApplyToOtherSurface, ()=> { ApplyBlokShown = false; }, null, brushButton);
    }

    bool ApplyBlokShown
    {
        get => applyblokShown;
        set
        {
            applyblokShown = value;
            brushButton.EnableInClassList("icon-button-selected", value);
            if (Hovered == false && value == false) brushButton.visible = false;
            CheckButtonsBlok();
        }
    }

    void StartApplyToOtherSurface()
    {
        CommonHelper.RunCoroutine(ApplyToOtherSrfaceIE());
    }   

    /// <summary>
    /// Runs picker rounds with the brush object until one ends without continuing. A click whose
    /// ray misses everything keeps the loop going, as does any click on a mesh with a
    /// ShowHintClickMe and target; a hit without them ends the loop. Each round waits frame by
    /// frame for its completion callback before the next starts.
    /// </summary>
    IEnumerator ApplyToOtherSrfaceIE()
    {
        if (myMat.CMC == null || myMat.CMC.mmConfig == null) yield break;
        bool doContinue = true;
        while(doContinue)
        {
            doContinue = false;
            bool end = false;
            CommonHelper.RunCoroutine(
            Pipetka.WaitForPipetka(
                            () =>
                            {
                                if (Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out RaycastHit mPH, 1000, URGui.mask3D))
                                {
                                    ShowHintClickMe stuff = mPH.transform.GetComponent<ShowHintClickMe>();
                                    if (stuff == null || stuff.forGO == null)
                                    {
                                        return;
                                    }

                                    MaterialSetter matSet = stuff.forGO.GetComponent<MaterialSetter>();
                                    MeshRenderer mr = mPH.transform.GetComponent<MeshRenderer>();
                                    if (mr != null && matSet != null && matSet.confs != null)
                                    {
                                        for (int i = 0; i < matSet.confs.Count; i++)
                                        {
                                            if (matSet.confs[i].mr == mr)
                                            {
                                                POPObject ur_obj = CUtility.GetPOPObject(mPH.transform.gameObject);
                                                if (ur_obj != null)
                                                {
                                                    ur_obj.InitURState();
                                                }
                                                // Configs that cannot be colored, or that have a
                                                // textured material but no lot, are refused; break
                                                // stops scanning configs, but the loop still
                                                // continues.
                                                if (!matSet.confs[i].canBeColored ||
                                                    (matSet.confs[i].setupedLot == null && matSet.confs[i].mr.sharedMaterial != null && matSet.confs[i].mr.sharedMaterial.mainTexture != null))
                                                {
                                                    UITHintManager.ShowHintFromTranslation("action is impossible");
                                                    break;
                                                }

                                                // The other surface gets its own config id and sub
                                                // id with this slot's lot, or the default lot, and
                                                // this slot's mod.
                                                SetterInfo si = new SetterInfo(matSet.confs[i].id, myMat.Lot != null ? myMat.Lot : CatalogObjectStatic.DefaultMaterialLot);
                                                si.mod = myMat.CMC.mod;
                                                si.subId = matSet.confs[i].subId;
                                                matSet.SetupMatConfigFromLot(si);
                                                if (ur_obj != null) ur_obj.CheckAddUR();
                                            }
                                        }
                                    }
                                }

                                doContinue = true;
                            },
                            URGui.handler.brushObject
                        ),
            () =>
            {
                end = true;
            }
            );
            while (!end) // waiting for pipetka coroutine end
            {
                yield return null;
            }
        }
    }

    public void OnApplyToAll()
    {
        // The same textured-without-lot check as the picker, made on this slot's own config.
        if (myMat.CMC.mmConfig.setupedLot == null && myMat.CMC.mmConfig.mr.sharedMaterial != null && myMat.CMC.mmConfig.mr.sharedMaterial.mainTexture != null)
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
            return;
        }

        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "Apply to all", null, () =>
        {
            // applyToAll is set on the shared MaterialSetter only around this apply, and the used
            // lot is remembered as the last clicked one.
            MaterialSetterGUI.handler.matSet.applyToAll = true;
            myObj.InitURState();
            ApplyMatToMyGo();
            if (myMat.Lot != null) MaterialSetterGUI.handler.lastClickedLot = myMat.Lot;
            MaterialSetterGUI.handler.matSet.applyToAll = false;
            myObj.CheckAddUR();
        }, true);
    }

    public void OnUpdateAnalogs()
    {
        // Unlike apply-to-all, this check looks at the material's lot instead of the config's
        // setuped lot.
        if (myMat.Lot == null && myMat.CMC.mmConfig.mr.sharedMaterial != null && myMat.CMC.mmConfig.mr.sharedMaterial.mainTexture != null)
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
            return;
        }

        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "175_update_analogs", null, () => { UpdateAnalogs(); }, true);
    }

    void UpdateAnalogs()
    {
        // updateAnalog is set on MaterialSetterGUI only around this apply.
        MaterialSetterGUI.handler.updateAnalog = true;
        Lot _l = CatalogObjectStatic.DefaultMaterialLot;
        // Without a lot of its own, the default lot is given the material's color and applied in
        // its place.
        if (myMat.Lot == null)
        {
            _l.color = myMat.Color;
        }
        else {
            _l = myMat.Lot;
        }
        ApplyMatToMyGo(_l, myMat.CMC);
        if (myMat.Lot != null) MaterialSetterGUI.handler.lastClickedLot = myMat.Lot;
        MaterialSetterGUI.handler.updateAnalog = false;
    }

    /// <summary>
    /// Same pattern as the picker and brush flags, for the extra settings button.
    /// </summary>
    bool MoreSettingsShown
    {
        get => moreSettingsShown;
        set
        {
            moreSettingsShown = value;
            moreSettingsButton.EnableInClassList("icon-button-selected", value);
            if (Hovered == false && value == false) moreSettingsButton.visible = false;
            CheckButtonsBlok();
        }
    }

    bool moreSettingsShown = false;
    bool applyblokShown = false;
    void OnMoreSettingsButton()
    {
        // A second click while the settings window is open closes it.
        if (UGlobalParameters.handler.materialAdditionalSettingsGUI.IsActive)
        {
            UGlobalParameters.handler.materialAdditionalSettingsGUI.Close();
            return;
        }

        MoreSettingsShown = true;
        // Each change made in the settings window is applied to the target at once; the close
        // callback clears the flag.
        UGlobalParameters.handler.materialAdditionalSettingsGUI.SetContainer(myMat.CMC,(ChangeMatContainer c) => 
        {
            ApplyMatToMyGo();
        }, null, () => 
        {
            MoreSettingsShown = false;
        });
    }

    void OnSaveButton()
    {

    }

    void OnDeleteButton()
    {
        // When the material refuses deletion, only a hint is shown.
        if (!myMat.Delete())
        {
            UITHintManager.ShowHintFromTranslation("surface cannot be removed");
        }        
    }

    public void ApplyMatToMyGo()
    {
        ApplyMatToMyGo(myMat.Lot, myMat.CMC);
    }

    public void ApplyMatToMyGo(Lot lot, ChangeMatContainer cmc)
    {
        // Every edit path ends here: the lot and container are applied to the target, then its
        // materials are updated.
        MaterialSetterGUI.handler.ApplyMatToGO(clickedGO, lot, cmc);
        MaterialSetterGUI.handler.UpdateMats(clickedGO);
    }
}
