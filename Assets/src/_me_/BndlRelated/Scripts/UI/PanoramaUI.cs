/*
 * Runs the right-side panorama panel, which lists the current flat's environments and a row of
 * catalog panorama cards. CreateEnvList either selects an already listed panorama or rebuilds one
 * EnvUIController per environment, then CreateCards fetches the outdoor panorama lots and
 * reconciles the card objects with the cards dictionary. Card clicks, texture uploads and catalog
 * picks all end in CreatePanoFromLot. That method reuses the catalog panorama (fromCatPano) or the
 * one being reloaded (updatedPano), or adds a new one, then builds it and rebuilds the list. The
 * panel hides when the project switches to 2D, and it receives project events only while enabled.
 */
using System.Collections;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.UI;



public class PanoramaUI : MonoBehaviour, IScreenAreaWindow
{
    public EnvUIController envUIPrefab;
    public Toggle showCompasToggle, showPanoTab;
    public GameObject cardPrefab;
    public GUIElementSetter transpCard, defPano;
    public ScrollRect sRect;
    private EnvUIController fromCatPano;
    /// <summary>
    /// One entry per flat environment, rebuilt by CreateEnvList.
    /// </summary>
    private List<EnvUIController> envList;
    /// <summary>
    /// Set by ReloadPanoImage and cleared by SetLoadMenuToTransform, so an upload either replaces
    /// this entry's image or creates a new panorama.
    /// </summary>
    private EnvUIController updatedPano;
    /// <summary>
    /// Maps each card object to the catalog lot it shows; OnCatalogLotClick looks lots up by the
    /// clicked object.
    /// </summary>
    private Dictionary<GameObject, Lot> cards;
    /// <summary>
    /// Close function returned by the catalog's material view; OnDisable calls it so the catalog
    /// closes with the panel.
    /// </summary>
    private System.Action closeReplacementsCallback;
    private ProjectEventsSubscriber projectEventsSubscriber;

    private void Awake()
    {
        UITMain.RightScreenAreaController.RegistryWindow(this);

        if (projectEventsSubscriber == null)
        {
            // Created once here because OnEnable and OnDisable use it on every toggle of the
            // panel.
            projectEventsSubscriber = new ProjectEventsSubscriber(onProjectViewModeChange: OnProjectViewModeChange);
        }
    }

    private void OnProjectViewModeChange(ProjectViewMode mode)
    {
        if (mode == ProjectViewMode.In2D)
        {
            HideWindow();
        }
    }

    public void CreateEnvList(Flat flat, bool activateObject = true, PanoramaControl _p = null)
    {
        bool toogleEnable = true;

        // When the panel is already open and lists _p, that entry's toggle is just switched on and
        // the list is kept, so no rebuild happens.
        if (gameObject.activeSelf && envList != null)
        {
            int i = 0;
            for (i = 0; i < envList.Count; i++)
            {
                if (envList[i].myPano == _p)
                {
                    envList[i].myToggle.isOn = true;
                    toogleEnable = false;
                }
            }
        }

        // The compass toggle is visible only in administrator mode, but its value is always synced
        // from CompasDrawer.Active.
        showCompasToggle.gameObject.SetActive(HiddenControlPanel.AdministaratorModeEnabled);

        showCompasToggle.SetValue(CompasDrawer.Active);
        if (activateObject)
            gameObject.SetActive(true);

        if (toogleEnable)
        {
            if (envList != null)
                for (int i = 0; i < envList.Count; i++)
                    Destroy(envList[i].gameObject);
            envList = new List<EnvUIController>();
            if (flat.environments != null)
                for (int i = 0; i < flat.environments.Count; i++)
                {
                    // Clones are placed under the prefab's parent, and a clone without an
                    // EnvUIController is destroyed and skipped.
                    var g = Instantiate(envUIPrefab.gameObject, envUIPrefab.transform.parent);
                    g.SetActive(true);
                    EnvUIController eu = g.GetComponent<EnvUIController>();
                    if (eu == null)
                    {
                        Destroy(g);
                        continue;
                    }
                    eu.SetEnv(flat.environments[i]);

                    // The last environment flagged as coming from the catalog becomes fromCatPano,
                    // which drives the card borders and catalog reuse.
                    if (eu.fromCatalog)
                    {
                        fromCatPano = eu;
                    }

                    if (_p == flat.environments[i])
                        eu.myToggle.isOn = true;
                    envList.Add(eu);
                }
        }
        CommonHelper.RunCoroutine(CreateCards());
    }

    private IEnumerator CreateCards()
    {
        // Without an outdoor panorama library every card is removed.
        if (UGlobalParameters.CurrentUser.CatalogObject.outDoorPanoramas == null)
        {
            ClearCards();
            yield break;
        }
        if (cards == null)
        {
            cards = new Dictionary<GameObject, Lot>();
        }
        List<Lot> res = new List<Lot>();

        // The search callback fills res before the coroutine continues past this yield.
        yield return UGlobalParameters.CurrentUser.CatalogObject.FindLotsByLibrary(UGlobalParameters.CurrentUser.CatalogObject.outDoorPanoramas,
        (SearchLotsResult _sRes) =>
        {
            res.AddRange(_sRes.lots);
        });

        Dictionary<GameObject, Lot> tmpCards = new Dictionary<GameObject, Lot>(); ;

        for (int i = 0; i < res.Count; i++)
        {
            GameObject g = null;
            // A card already showing this lot is reused, with its key found by comparing lot ids;
            // otherwise a new card is cloned from the prefab.
            if (cards.ContainsValue(res[i]))
            {
                foreach (var key in cards.Keys)
                {
                    if (cards[key].id.Equals(res[i].id))
                    {
                        g = key;
                        break;
                    }
                }
            }
            if (g == null)
            {
                g = GameObject.Instantiate(cardPrefab, cardPrefab.transform.parent);
                g.SetActive(true);
            }
            var ges = g.GetComponentInChildren<GUIElementSetter>(true);
            Lot l = res[i];

            // The border marks the card whose lot id equals the "fromCatalog" option of the
            // current catalog panorama.
            if (fromCatPano != null && fromCatPano.myPano.HasOption("fromCatalog") && fromCatPano.myPano.GetOption("fromCatalog", "").Equals(l.id))
            {
                ges.ActivateObjectWithName(new KeyValuePair<string, bool>("activeborder", true));
            }
            else
            {
                ges.ActivateObjectWithName(new KeyValuePair<string, bool>("activeborder", false));
            }

            // The 138-pixel preview is loaded for every card on each pass, and the callback checks
            // ges in case the card has been destroyed meanwhile.
            CommonHelper.RunCoroutine(l.LoadPreviewImage(138), () =>
            {
                if (ges != null)
                {
                    ges.SetTextureWithName(new KeyValuePair<string, Texture>("preview", l.GetPreviewImage(138)));
                }
            }
                );
            tmpCards.Add(g, res[i]);
        }

        // In the else branch at most one of the transparent and default cards is highlighted,
        // chosen by disableBackground, and neither is highlighted while a catalog panorama exists.
        if (WWWHelper.IsPelmerel)
        {
            transpCard.gameObject.SetActive(false);
            defPano.ActivateObjectWithName(new KeyValuePair<string, bool>("activeborder", fromCatPano == null));
        }
        else
        {
            transpCard.ActivateObjectWithName(new KeyValuePair<string, bool>("activeborder", RenderSettingsGUI.disableBackground && fromCatPano == null));
            defPano.ActivateObjectWithName(new KeyValuePair<string, bool>("activeborder", !RenderSettingsGUI.disableBackground && fromCatPano == null));
        }

        // Old cards not reused in this pass are destroyed before the new map replaces the old one.
        foreach (var key in cards.Keys)
        {
            if (!tmpCards.ContainsKey(key))
            {
                Destroy(key);
            }
        }

        cards = tmpCards;
    }

    private void ClearCards()
    {
        if (cards == null)
        {
            cards = new Dictionary<GameObject, Lot>();
            return;
        }

        foreach (var key in cards.Keys)
        {
            Destroy(key);
        }
        cards = new Dictionary<GameObject, Lot>();
    }

    public void UpdatePreviewForGO(GameObject _g)
    {
        if (envList == null)
            return;
        for (int i = 0; i < envList.Count; i++)
        {
            // Only the first environment whose panorama instance is _g refreshes its preview.
            if (envList[i].myPano.instanceGO == _g)
            {
                StartCoroutine(envList[i].UpdatePreview());
                return;
            }
        }
    }
    public void CloseUI()
    {
        // Deactivating the panel triggers OnDisable, which closes the catalog view and
        // unsubscribes from project events.
        CompasDrawer.Active = false;
        gameObject.SetActive(false);
    }

    public void HideWindow()
    {
        CloseUI();
    }
    public void DestroyPano(EnvUIController _e)
    {
        if (envList == null || !envList.Contains(_e))
            return;
        // The panorama is removed only after confirmation, and the cards are then rebuilt so their
        // borders reflect the change.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "delete panorama", null, delegate ()
        {
            envList.Remove(_e);
            _e.myPano.DestroyThisMan();
            GameObject.Destroy(_e.gameObject);
            CommonHelper.RunCoroutine(CreateCards());
        }, true);
    }
    public void Reset(EnvUIController _e)
    {
        if (envList == null || !envList.Contains(_e))
            return;
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "reset panorama", null, delegate ()
        {
            // After restoring defaults, the entry re-reads its panorama so the UI matches, and the
            // scene object is updated.
            _e.myPano.ToDefaultThisMan(false);
            _e.SetEnv(_e.myPano);
        _e.myPano.UpdateGo();
        }, true);
    }

    public void OnCatalogLotClick(GameObject _g)
    {
        if (_g == null || cards == null || !cards.ContainsKey(_g))
            return;
        CreatePanoFromLot(cards[_g], true);
    }

    public void OnTranspOrDefalutCardClick(bool _transp)
    {
        // Both cards drop the catalog panorama. Choosing transparent also turns off every
        // environment's eye toggle, and the camera clears to a solid color instead of the skybox.
        RenderSettingsGUI.disableBackground = _transp;
        if (fromCatPano != null)
        {
            envList.Remove(fromCatPano);
            fromCatPano.myPano.DestroyThisMan();
            GameObject.Destroy(fromCatPano.gameObject);
        }

        if (_transp)
        {
            if (envList != null)
            {
                for (int i = 0; i < envList.Count; i++)
                {
                    envList[i].eye_toggle.isOn = false;
                }
            }
        }
        CCamera.main.clearFlags = RenderSettingsGUI.disableBackground ? UnityEngine.CameraClearFlags.SolidColor : UnityEngine.CameraClearFlags.Skybox;
        CommonHelper.RunCoroutine(CreateCards());
    }

    public void SetDefaultCard()
    {
        RenderSettingsGUI.disableBackground = false;
        CommonHelper.RunCoroutine(CreateCards());
    }

    /// <summary>
    /// Returns the first entry whose toggle is on, or null.
    /// </summary>
    public EnvUIController GetSelectedPano()
    {
        if (envList == null)
            return null;
        for (int i = 0; i < envList.Count; i++)
        {
            if (envList[i].myToggle.isOn)
                return envList[i];
        }
        return null;
    }
    public void OnSidesEnable(bool _enable)
    {
        CompasDrawer.Active = _enable;
    }
    public void OnShowsettings()
    {
        // Panorama upload settings are gated by the tariff, which shows a locked banner instead.
        if (!StoreManager.Tariff.AllowUploadPanorama)
        {
            ReleaseNoteManager.handler.ShowInfoBanneraByAlias("locked.uploadPanorama");
            return;
        }

        if (fromCatPano != null)
        {
            showPanoTab.isOn = true;
            fromCatPano.myToggle.isOn = true;
        }
    }
    public void SetLoadMenuToTransform(RectTransform _r)
    {
        // Clearing updatedPano makes the chosen image create a new panorama instead of replacing
        // one.
        UGlobalParameters.handler.imageUploadHelper.ShowHelper(OnChooseTexture, "jpg, jpeg, 4K", !RenderSettingsGUI.RenderModeEnabled, CreatePanoFromLot, false, UploadFromCatalog);
        updatedPano = null;
    }

    void UploadFromCatalog()
    {
        // The stored close function is cleared when the catalog view closes by itself, so
        // CallReplacementsClose does not call it twice.
        closeReplacementsCallback = UITMain.CatalogController.ShowMaterials(CreatePanoFromLot, () =>
        {
            closeReplacementsCallback = null;
        }, false);
    }


    void OnEnable()
    {
        // Opening this window hides the other right-side windows.
        UITMain.RightScreenAreaController.HideAllEcept(this);

        projectEventsSubscriber.Subscribe(true);
    }

    void OnDisable()
    {
        CallReplacementsClose();

        projectEventsSubscriber.Unsubscribe();
    }

    private void CallReplacementsClose()
    {
        closeReplacementsCallback?.Invoke();
        closeReplacementsCallback = null;
    }

    public void ReloadPanoImage(EnvUIController _e)
    {
        // The next non-catalog CreatePanoFromLot call targets this entry instead of adding a
        // panorama.
        updatedPano = _e;
        UGlobalParameters.handler.imageUploadHelper.ShowHelper(OnChooseTexture, "jpg, jpeg, 4K", true, CreatePanoFromLot, false, UploadFromCatalog);
    }

    public void OnChooseTexture(Texture2D _t)
    {
        if (_t != null)
        {
            // A null texture is ignored; otherwise a user lot is created from the texture and
            // handed on to CreatePanoFromLot.
            CommonHelper.RunCoroutine(UserLotManager.CreateLotForUserTexture(_t, _t.name, CreatePanoFromLot));
        }
    }

    private void CreatePanoFromLot(Lot _l)
    {
        CreatePanoFromLot(_l, false);
    }

    /// <summary>
    /// Picks the target panorama and rebuilds it from the lot; Busy stays true from the start until
    /// the 3D build completes. A catalog click reuses fromCatPano and stores the lot id as its
    /// "fromCatalog" option, while an upload reuses updatedPano. If neither applies, a new panorama
    /// is added, and a catalog one is also marked "fromCatalog" and given sphere type.
    /// </summary>
    private void CreatePanoFromLot(Lot _l, bool _fromCat)
    {
        RenderSettingsGUI.disableBackground = false;
        UGlobalParameters.Busy = true;
        PanoramaControl pc = null;
        if (_fromCat)
        {
            if (fromCatPano != null)
            {
                pc = fromCatPano.myPano;
                pc.SetOption("fromCatalog", _l.id);
            }
        }
        else
        {
            if (updatedPano != null)
            {
                pc = updatedPano.myPano;
            }
        }

        if (pc == null)
        {
            pc = ProjectsManager.CurrentFlat.AddPanorama(0);
            pc.caption = _l != null ? _l.caption : LanguageManager.GetTranslateWord("panorama");

            if (_fromCat)
            {
                pc.SetOption("fromCatalog", _l.id);
                pc.type = EnvironmentType.sphere;
            }
        }

        // The lot's source texture must be loaded before Build3D, and the "environment" material
        // with props "type=PanoBack;" is applied only after the build, once instanceGO exists.
        CommonHelper.RunCoroutine(_l.LoadSourceTex(false),
            () =>
            {
                CommonHelper.RunCoroutine(pc.Build3D(),
                    () =>
                    {
                        UGlobalParameters.Busy = false;
                        var setter = new SetterInfo("environment", _l) { mod = new MatMod { props = "type=PanoBack;" } };

                        CUtility.SetupMatConfigFromLot(pc.instanceGO, setter);
                        pc.isOld = false;
                        pc.Hidden = false;
                        if (updatedPano != null)
                        {
                            CommonHelper.RunCoroutine(updatedPano.UpdatePreview());
                            updatedPano.UpdateToggles();
                        }

                        if (fromCatPano != null)
                        {
                            CommonHelper.RunCoroutine(fromCatPano.UpdatePreview());
                            fromCatPano.UpdateToggles();
                        }

                        // Rebuilds the list with the new or updated panorama selected, leaving the
                        // panel's visibility unchanged since activateObject is false.
                        CreateEnvList(ProjectsManager.CurrentFlat, false, pc);
                    }
                    );
            }
        );
    }

}
