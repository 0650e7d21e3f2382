/*
 * Drives the window editor's interface: 2D/3D view switching with undo entries, the section-type
 * popup, profile and malding editing, building the 3D model, saving it as a catalog lot, and
 * dropping preset holes onto the 2D wall layout. Most actions go through the shared
 * WECommonGUI.handler, which holds the current lot, the model object, the surface and the undo
 * state, while this class publishes itself as a static handler in Awake. A preset drag runs
 * ClickPresetIE, then DragFSHole, which calls CheckDrag each frame for snapping and collision
 * tests. If the last frame touched a wall without a bad crossing, DragFSHole calls PlaceNewHole,
 * which builds points and lines through CheckIfLineIsCurved and CheckNextPoint. OnExport rebuilds
 * the model and ends in CreateMats, whose material entries rebuild themselves when changed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using System;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Inspector fields link the editor panels; whichever instance wakes last becomes handler.
/// </summary>
public class WEditorUI : MonoBehaviour
{
    /// <summary>
    /// Pairs a preset button object with the JSON text of its hole. ClickPresetIE finds the entry
    /// whose _g is the clicked object by reference and decodes _s into an FSParametricHole each
    /// time it is used.
    /// </summary>
    [Serializable]
    public struct WEPreset
    {
        public GameObject _g;
        public string _s;
    }

    /// <summary>
    /// Entry of the profile picker: tex is shown on the generated button and in profilePreview, and
    /// alias is passed to TestWBuild.GetProfile. Being a struct, it is also the key of profButtons,
    /// compared by its field values.
    /// </summary>
    [Serializable]
    public struct WEProfile
    {
        public Texture2D tex;
        public string alias;

    }

    #region UI FIelds

    /// <summary>
    /// Popup shown by ShowSectionTypeMenu; its parent object is what gets activated and hidden, and
    /// the menu itself is moved to the cursor.
    /// </summary>
    public RectTransform sectionTypeMenu;

    public Toggle t_2d;
    public Toggle t_3d;

    /// <summary>
    /// Template entry that CreateMats clones under its own parent for each colorable material.
    /// </summary>
    public MatContGUI matPrefab;
    public List<WEPreset> presets;
    public GameObject createLotWindow;
    public GameObject createStringButton;
    /// <summary>
    /// Template button cloned by ChooseProfile; its parent panel holds the clones and is shown or
    /// hidden as the picker.
    /// </summary>
    public GameObject profButton;

    public GameObject maldingEditor;
    public GameObject updateLotButton;
    public InputField newLotName;
    public InputField maldingWidth;
    public InputField maldingDepth;
    /// <summary>
    /// Fields showing the size for new maldings; set to DefaultMaldingSize on enable and to each
    /// value accepted by SetMaldingWidth or SetMaldingDepth.
    /// </summary>
    public InputField newMaldingWidth;
    public InputField newMaldingDepth;

    public Button uButton;
    public Button rButton;


    public Image profilePreview;
    public List<WEProfile> profiles;

    /// <summary>
    /// Modifier toggles. OnTypeChange enables them per lot type, and only toggles that are both
    /// interactable and on become modifier names when saving.
    /// </summary>
    public Toggle COverFloorControl;
    public Toggle CHeightOption;
    public Toggle ResizeOption;

    public Toggle AddSill;
    public Toggle AddPlatband;
    public Toggle ShiftToOpenDirection;
    public Toggle ShiftOnWall;
    public Toggle BuiltInTop;

    /// <summary>
    /// Index 0 is window, 1 door, 2 wall; OnEnable, OnCreateLot, CreateLotIE and UpdateCurrentLot
    /// all use this mapping.
    /// </summary>
    public Dropdown lotTypeDD;

    #endregion

    #region Const

    /// <summary>
    /// Width and depth of 0.02 each, written into the new-malding fields whenever the panel is
    /// enabled; a new Vector2 is returned on every read.
    /// </summary>
    public static Vector2 DefaultMaldingSize => new Vector2(0.02f, 0.02f);

    #endregion

    #region Instance fields methods

    public static WEditorUI handler = null;

    /// <summary>
    /// Distance by which DragFSHole pulls both ends of each preset edge and each wall edge inward
    /// before testing them for crossing.
    /// </summary>
    public float bindCoef = 0.01f;

    /// <summary>
    /// Outline of the preset contour that follows the cursor during a drag; its color shows the
    /// collision state.
    /// </summary>
    public UI3DLines draggedPreset;

    /// <summary>
    /// Snap guides drawn by CheckDrag through the point the contour aligned to, hidden when the
    /// drag ends.
    /// </summary>
    public UI3DLines horLine, vertLine;

    /// <summary>
    /// Target category for new lots; when null, CreateLotIE falls back to the current user's common
    /// objects category and stores it here.
    /// </summary>
    public Category categoryForSave;

    /// <summary>
    /// Malding being edited; set by StartEditMalding, and while it is null the width and depth
    /// setters do nothing.
    /// </summary>
    private WEMalding currentEditMalding;

    public string exportString;

    public FSParametricHole.FSProfile currentProfile;

    /// <summary>
    /// Section whose popup is open; SetSectionType and SetSectionOpenType act on it, and
    /// CloseSectionTypeMenu clears it.
    /// </summary>
    private WESection clickedSection;

    /// <summary>
    /// Material entries created by CreateMats, destroyed at the start of its next run.
    /// </summary>
    private List<MatContGUI> mats = new List<MatContGUI>();

    /// <summary>
    /// Publishes this instance as handler, hides the string button and initialises currentProfile
    /// through the same lookup OnProfileChoose uses.
    /// </summary>
    private void Awake()
    {
        handler = this;
        createStringButton.SetActive(false);
        SetProfile("");
    }

    /// <summary>
    /// Rebuilds the type dropdown with translated captions on every enable. It selects the entry
    /// matching the current lot's catalog type (Walls to 2, Doors to 1, anything else to 0), or 0
    /// when there is no lot, and resets the new-malding fields to the default size.
    /// </summary>
    private void OnEnable()
    {
        lotTypeDD.options = new List<Dropdown.OptionData>() {
            new Dropdown.OptionData(LanguageManager.GetTranslateWord("window")),
            new Dropdown.OptionData(LanguageManager.GetTranslateWord("door")),
            new Dropdown.OptionData(LanguageManager.GetTranslateWord("Wall"))
        };
        if (WECommonGUI.handler != null && WECommonGUI.handler.currentLot != null)
            lotTypeDD.value = WECommonGUI.handler.currentLot.type == CatalogType.Walls ? 2 : (WECommonGUI.handler.currentLot.type == CatalogType.Doors ? 1 : 0);
        else
            lotTypeDD.value = 0;
        lotTypeDD.RefreshShownValue();
        newMaldingWidth.SetText(DefaultMaldingSize.x.FloatToString("", true, "#0.###"));
        newMaldingDepth.SetText(DefaultMaldingSize.y.FloatToString("", true, "#0.###"));
    }

    #endregion

    #region Button Events

    /// <summary>
    /// Runs only when the 2D toggle turns on while the mode is not already 0, so turning a toggle
    /// off or re-selecting the same mode adds no undo entry. The entry records the switch from mode
    /// 1 to mode 0.
    /// </summary>
    public void On2DToggleChange(bool _val)
    {
        if (_val && WECommonGUI.viewMode != 0)
        {
            WECommonGUI.viewMode = 0;
            UndoRedo.InsertIntoUndoRedo(new URChangeWindowViewType(1, 0));
        }
    }

    /// <summary>
    /// Mirror of On2DToggleChange for mode 1, recording the switch from 0 to 1.
    /// </summary>
    public void On3DToggleChange(bool _val)
    {
        if (_val && WECommonGUI.viewMode != 1)
        {
            WECommonGUI.viewMode = 1;
            UndoRedo.InsertIntoUndoRedo(new URChangeWindowViewType(0, 1));
        }
    }

    /// <summary>
    /// Обновляет интерактивность кнопок для работы с UndoRedo.
    /// </summary>
    public void UpdateURButtons()
    {
        uButton.interactable = UndoRedo.UndoCount > 0;
        rButton.interactable = UndoRedo.RedoCount > 0;
    }

    /// <summary>
    /// Делает видимым окно, для выбора типа секции во всплывающем окне.
    /// </summary>
    public void ShowSectionTypeMenu(WESection _s)
    {
        sectionTypeMenu.parent.gameObject.SetActive(true);
        // The menu is placed at the cursor in screen coordinates, and the section is kept for the
        // type buttons that follow.
        sectionTypeMenu.position = InputVCR.handler.mousePosition;
        clickedSection = _s;
    }

    /// <summary>
    /// Устанавливает тип секции.
    /// Необходимо вызывать после нажатия на кнопку в меню выбора типа секции.
    /// </summary>
    /// <param name="_type">Целочисленный индекс типа в перечислении WESection.sType</param>
    public void SetSectionType(int _type)
    {
        if (clickedSection != null)
        {
            // A section with a nonzero parentId belongs to a union. The type is then set on the
            // union found by that id and the union is recounted; if no union has that id, nothing
            // changes.
            if (clickedSection.parentId != 0)
            {
                WESection parent = WECommonGUI.handler.GetUnionByID(clickedSection.parentId);
                if (parent != null)
                {
                    parent.type = (WESection.sType)_type;
                    parent.RecountUnion();
                }
            }
            else
            {
                clickedSection.type = (WESection.sType)_type;
                clickedSection.RecountMesh();
            }
        }
    }

    /// <summary>
    /// Uses the same routing as SetSectionType for the opening type, but is bracketed by
    /// InitURState and CheckAddUR so the change reaches the undo system. A null clickedSection
    /// skips both calls.
    /// </summary>
    public void SetSectionOpenType(int _type)
    {
        if (clickedSection != null)
        {
            WECommonGUI.handler.InitURState();
            if (clickedSection.parentId != 0)
            {
                WESection parent = WECommonGUI.handler.GetUnionByID(clickedSection.parentId);
                if (parent != null)
                {
                    parent.opentType = (WESection.openType)_type;
                    parent.RecountUnion();
                }
            }
            else
            {
                clickedSection.opentType = (WESection.openType)_type;
                clickedSection.RecountMesh();
            }
            WECommonGUI.handler.CheckAddUR();
        }
    }

    /// <summary>
    /// Закрывает меню выбора типа секции.
    /// </summary>
    public void CloseSectionTypeMenu()
    {
        sectionTypeMenu.parent.gameObject.SetActive(false);
        clickedSection = null;
    }

    private Dictionary<WEProfile, GameObject> profButtons;

    public void ChooseProfile()
    {
        // Buttons from an earlier call are destroyed before the dictionary is replaced, so
        // repeated calls do not stack clones.
        if (profButtons != null && profButtons.Count > 0)
        {
            foreach (WEProfile ke in profButtons.Keys)
            {
                Destroy(profButtons[ke]);
            }
        }
        profButtons = new Dictionary<WEProfile, GameObject>();
        // With no profiles the picker panel is not opened at all.
        if (profiles.Count == 0)
        {
            return;
        }
        profButton.transform.parent.gameObject.SetActive(true);
        for (int i = 0; i < profiles.Count; i++)
        {
            // Each clone receives its texture through SendMessage, and DontRequireReceiver lets a
            // clone without a SetTexture handler pass silently. Two profile entries with equal
            // texture and alias would make Add throw, since the struct is the key.
            GameObject tg = Instantiate(profButton, profButton.transform.parent);
            tg.SetActive(true);
            tg.SendMessage("SetTexture", profiles[i].tex, SendMessageOptions.DontRequireReceiver);
            profButtons.Add(profiles[i], tg);
        }
    }

    public void OnProfileChoose(GameObject _g)
    {
        // Clicks on objects that are not current profile buttons are ignored and leave the panel
        // open.
        if (profButtons == null || !profButtons.ContainsValue(_g))
        {
            return;
        }
        // Reverse lookup from button to profile; the first key whose button matches wins, then the
        // panel closes.
        foreach (WEProfile ke in profButtons.Keys)
        {
            if (profButtons[ke] == _g)
            {
                SetProfile(ke.alias);
                profilePreview.SetTextureToImage(ke.tex, false);
                break;
            }
        }
        profButton.transform.parent.gameObject.SetActive(false);
    }

    public void SetProfile(string _alias)
    {
        currentProfile = TestWBuild.GetProfile(_alias);
    }

    /// <summary>
    /// Подготавливает меню для редактирования свойств мальденга.
    /// </summary>
    public void StartEditMalding(WEMalding _m)
    {
        currentEditMalding = _m;
        maldingEditor.SetActive(true);
        maldingWidth.SetText(_m.size.x.FloatToString("", true, "#0.###"));
        maldingDepth.SetText(_m.size.y.FloatToString("", true, "#0.###"));
    }

    /// <summary>
    /// Устанавливает ширину для мальденга, если значение в диапазоне от 0 до 0.5.
    /// </summary>
    /// <param name="_w">Строка с ширину мальденга</param>
    public void SetMaldingWidth(string _w)
    {
        if (currentEditMalding == null)
        {
            return;
        }
        float width = 0;
        // The bounds are exclusive: 0 and 0.5 are rejected and 0.03 is applied, while a string
        // that does not parse leaves the size unchanged. Only the width component is replaced;
        // depth is kept from the current size.
        if (FUtilities.TryStringToFloat(ref _w, out width) && width > 0 && width < 0.5f)
        {
            currentEditMalding.SetSize(new Vector2(width, currentEditMalding.size.y));
            newMaldingWidth.SetText(width.FloatToString("", true, "#0.###"));
        }
    }

    /// <summary>
    /// Устанавливает глубину мальденга, если значение в диапазоне от 0 до 0.5.
    /// </summary>
    /// <param name="_d">Строка с глубиной мальденга</param>
    public void SetMaldingDepth(string _d)
    {
        if (currentEditMalding == null)
        {
            return;
        }
        float depth = 0;
        // Same exclusive range as the width; only the depth component changes, and the accepted
        // value is mirrored into the new-malding depth field.
        if (FUtilities.TryStringToFloat(ref _d, out depth) && depth > 0 && depth < 0.5f)
        {
            currentEditMalding.SetSize(new Vector2(currentEditMalding.size.x, depth));
            newMaldingDepth.SetText(depth.FloatToString("", true, "#0.###"));
        }
    }

    /// <summary>
    /// Строит 3D-модель по текущим параметрам и настраивает её материалы.
    /// </summary>
    public IEnumerator OnExport(bool createMats = true)
    {
        // The previous model is destroyed before a new one is built from the current editor state.
        if (WECommonGUI.handler.windowGO != null)
        {
            Destroy(WECommonGUI.handler.windowGO);
        }
        GameObject resGO = null;
        // resGO is read right after BuildWindow returns, so a model only arrives if the callback
        // runs before the call returns; otherwise the coroutine ends here.
        TestWBuild.BuildWindow(WECommonGUI.handler.ExportForUR(), WECommonGUI.handler.handle, (_g) => {
            resGO = _g;
        }, null, false, true);
        if (resGO == null)
        {
            yield break;
        }
        // The new model is placed at objectsGo and becomes the surface's instance before any
        // materials are applied.
        WECommonGUI.handler.windowGO = resGO;
        WECommonGUI.handler.windowGO.transform.position = WECommonGUI.handler.objectsGo.transform.position;
        WECommonGUI.handler.surface.instanceGO = resGO;
        MaterialSetter ms = resGO.GetComponent<MaterialSetter>();

        if (ms != null && ms.confs != null && ms.confs.Count > 0)
        {
            // Builds one FSSurface per MaterialSetter config from the renderer's shared material,
            // with both vector arguments zero, the numeric one 0, and the material's properties.
            List<FSSurface> surfs = new List<FSSurface>();
            for (int i = 0; i < ms.confs.Count; i++)
            {
                surfs.Add(new FSSurface()
                {
                    containerId = ms.confs[i].id,
                    indxSurfsce = ms.confs[i].matIndx,
                    matMod = new FSMatMod(ms.confs[i].mr.sharedMaterial, Vector2.zero, Vector2.zero, 0, MaterialsManager.GetMaterialProp(ms.confs[i].mr.sharedMaterial))
                });
            }
            // Colors are set up first and the materials applied to the model after, each awaited
            // in turn.
            yield return WECommonGUI.handler.surface.SetupColors(surfs);
        }

        ShowHintClickMe shHint = resGO.GetComponent<ShowHintClickMe>();
        if (shHint != null)
        {
            shHint.forGO = WECommonGUI.handler.surface.gameObject;
        }
        // Links the model to the surface through POPObjectPart; CreateMats later reads this link
        // through CUtility.GetPOPObjectPart.
        resGO.AddComponent<POPObjectPart>().myPObject = WECommonGUI.handler.surface;
        yield return WECommonGUI.handler.surface.SetupMatsTo(resGO, false);

        // Callers passing false skip rebuilding the material entries.
        if (createMats)
            CreateMats(resGO);
    }

    public void OnCreateLot()
    {
        createLotWindow.SetActive(true);
        // The update button appears only when a lot is loaded.
        updateLotButton.SetActive(WECommonGUI.handler.currentLot != null);
        if (WECommonGUI.handler.currentLot == null)
        {
            newLotName.SetText(LanguageManager.GetTranslateWord("window"));
            // Invoking onValueChanged runs the dropdown's listeners with the index without
            // changing its value; the value itself was set in OnEnable.
            lotTypeDD.onValueChanged.Invoke(0);
        }
        else
        {
            lotTypeDD.onValueChanged.Invoke(WECommonGUI.handler.currentLot.type == CatalogType.Walls ? 2 : (WECommonGUI.handler.currentLot.type == CatalogType.Doors ? 1 : 0));
            // The shown caption is refreshed one frame later.
            CommonHelper.WaitForFrame(() => {
                lotTypeDD.RefreshShownValue();
            });
            // Toggles are set after the listeners ran, so they end up reflecting the lot's stored
            // modifiers.
            COverFloorControl.isOn = WECommonGUI.handler.currentLot.HasModifier(Wmodifiers.ModiferType.COverFloorControl.ToString());
            CHeightOption.isOn = WECommonGUI.handler.currentLot.HasModifier(Wmodifiers.ModiferType.CHeightOption.ToString());
            ResizeOption.isOn = WECommonGUI.handler.currentLot.HasModifier(Wmodifiers.ModiferType.ResizeOption.ToString());
            AddSill.isOn = WECommonGUI.handler.currentLot.HasModifier(Wmodifiers.ModiferType.AddSill.ToString());
            AddPlatband.isOn = WECommonGUI.handler.currentLot.HasModifier(Wmodifiers.ModiferType.AddPlatband.ToString());
            ShiftToOpenDirection.isOn = WECommonGUI.handler.currentLot.HasModifier(Wmodifiers.ModiferType.ShiftToOpenDirection.ToString());
            ShiftOnWall.isOn = WECommonGUI.handler.currentLot.HasModifier(Wmodifiers.ModiferType.ShiftOnWall.ToString());
            BuiltInTop.isOn = WECommonGUI.handler.currentLot.HasModifier(Wmodifiers.ModiferType.BuiltInTop.ToString());
            newLotName.SetText(WECommonGUI.handler.currentLot.caption);
        }
    }

    public void OnTypeChange(int _t)
    {
        // Availability per type: window (0) gets floor control, height, resize and sill; door (1)
        // gets floor control, height, resize, platband and both shift options; wall (2) gets only
        // built-in top.
        COverFloorControl.interactable = CHeightOption.interactable = ResizeOption.interactable = (_t == 0 || _t == 1);
        AddSill.interactable = _t == 0;
        AddPlatband.interactable = ShiftOnWall.interactable = ShiftToOpenDirection.interactable = _t == 1;
        BuiltInTop.interactable = _t == 2;

        // Disabled toggles are also switched off, so a type change clears options the new type
        // cannot use.
        if (!COverFloorControl.interactable) COverFloorControl.isOn = false;
        if (!CHeightOption.interactable) CHeightOption.isOn = false;
        if (!ResizeOption.interactable) ResizeOption.isOn = false;
        if (!AddSill.interactable) AddSill.isOn = false;
        if (!AddPlatband.interactable) AddPlatband.isOn = false;
        if (!ShiftOnWall.interactable) ShiftOnWall.isOn = false;
        if (!ShiftToOpenDirection.interactable) ShiftToOpenDirection.isOn = false;
        if (!BuiltInTop.interactable) BuiltInTop.isOn = false;
    }

    /// <summary>
    /// Создает лот с текущими параметрами, если перед этим нажать ОК.
    /// Вызывается в окне создания лота.
    /// </summary>
    public void CreateLot()
    {
        CommonHelper.RunCoroutine(CreateLotIE());
    }

    /// <summary>
    /// Runs to completion in one step; the only yield is the early exit when no category is
    /// available.
    /// </summary>
    private IEnumerator CreateLotIE()
    {
        if(categoryForSave == null)
        {
            categoryForSave = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;
            if (categoryForSave == null)
                yield break;
        }
        FSParametricHole res = WECommonGUI.handler.ExportForUR();

        // Any index outside 0..2 falls back to Windows, as in UpdateCurrentLot.
        CatalogType type = lotTypeDD.value == 0 ? CatalogType.Windows : lotTypeDD.value == 1 ? CatalogType.Doors : lotTypeDD.value == 2 ? CatalogType.Walls : CatalogType.Windows;
        List<string> modiferList = new List<string>();

        // Modifier names come from the enum's ToString, the same strings OnCreateLot tests with
        // HasModifier. A toggle left on but disabled adds nothing.
        if (COverFloorControl.interactable && COverFloorControl.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.COverFloorControl.ToString());
        }
        if (CHeightOption.interactable && CHeightOption.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.CHeightOption.ToString());
        }
        if(ResizeOption.interactable && ResizeOption.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.ResizeOption.ToString());
        }
        if (AddSill.interactable && AddSill.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.AddSill.ToString());
        }
        if (AddPlatband.interactable && AddPlatband.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.AddPlatband.ToString());
        }
        if (ShiftToOpenDirection.interactable && ShiftToOpenDirection.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.ShiftToOpenDirection.ToString());
        }
        if (ShiftOnWall.interactable && ShiftOnWall.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.ShiftOnWall.ToString());
        }
        if (BuiltInTop.interactable && BuiltInTop.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.BuiltInTop.ToString());
        }

        // On success the saved lot becomes current, the exported hole is kept as savedFSP and
        // modelCreated listeners are notified; errors are shown as a hint. An empty name is saved
        // as "New lot".
        TestWBuild.SaveAsNewLot(res, (_l) =>
        {
            WECommonGUI.handler.currentLot = _l;
            WECommonGUI.handler.savedFSP = res;
            WECommonGUI.handler.modelCreated?.Invoke();

        }, (err) => {
            UITHintManager.ShowHint(err);
        }, string.IsNullOrEmpty(newLotName.text) ? "New lot" : newLotName.text, 
        type,
        WECommonGUI.handler.windowGO, modiferList.ToArray(), 0, WECommonGUI.handler.surface.GetColors(), WECommonGUI.handler.Formula, categoryForSave);
        // The window closes right after the save call, without waiting for either callback.
        createLotWindow.SetActive(false);
    }

    /// <summary>
    /// Обновляет текущий лот, вызывается в окне создания.
    /// </summary>
    public void UpdateCurrentLot()
    {
        // Gathers type and modifiers exactly as CreateLotIE does, but saves over currentLot and
        // does not raise modelCreated.
        FSParametricHole res = WECommonGUI.handler.ExportForUR();
        CatalogType type;
        switch (lotTypeDD.value)
        {
            case 0: type = CatalogType.Windows; break;
            case 1: type = CatalogType.Doors; break;
            case 2: type = CatalogType.Walls; break;
            default: type = CatalogType.Windows; break;
        }

        List<string> modiferList = new List<string>();

        if (COverFloorControl.interactable && COverFloorControl.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.COverFloorControl.ToString());
        }
        if (CHeightOption.interactable && CHeightOption.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.CHeightOption.ToString());
        }
        if (ResizeOption.interactable && ResizeOption.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.ResizeOption.ToString());
        }
        if (AddSill.interactable && AddSill.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.AddSill.ToString());
        }
        if (AddPlatband.interactable && AddPlatband.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.AddPlatband.ToString());
        }
        if (ShiftToOpenDirection.interactable && ShiftToOpenDirection.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.ShiftToOpenDirection.ToString());
        }
        if (ShiftOnWall.interactable && ShiftOnWall.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.ShiftOnWall.ToString());
        }
        if (BuiltInTop.interactable && BuiltInTop.isOn)
        {
            modiferList.Add(Wmodifiers.ModiferType.BuiltInTop.ToString());
        }

        TestWBuild.SaveLot(res, WECommonGUI.handler.currentLot, (_l) =>
        {
            WECommonGUI.handler.currentLot = _l;
            WECommonGUI.handler.savedFSP = res;
        }, (_s) =>
        {
            UITHintManager.ShowHint(_s);
        }, string.IsNullOrEmpty(newLotName.text) ? "New lot" : newLotName.text, type,
        WECommonGUI.handler.windowGO, modiferList.ToArray(), 0, WECommonGUI.handler.surface.GetColors(), WECommonGUI.handler.Formula, categoryForSave);
        createLotWindow.SetActive(false);
    }

    #endregion

    #region Place holes funcs

    /// <summary>
    /// Presets can only be dropped in mode 0; in mode 1 a translated hint is shown instead.
    /// </summary>
    public void OnClickPreset(GameObject _g)
    {
        if (WECommonGUI.viewMode == 1)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }
        StartCoroutine(ClickPresetIE(_g));
    }

    private IEnumerator ClickPresetIE(GameObject _g)
    {
        // Waits frame by frame. Moving the cursor more than 5 screen units from the press position
        // counts as a drag; releasing before that counts as a click.
        Vector3 sPos = InputVCR.handler.mousePosition;
        while (true)
        {
            if ((sPos - InputVCR.handler.mousePosition).magnitude > 5f)
            {
                break;
            }
            else if (InputVCR.handler.GetMouseButtonUp(0))
            {
                // A click asks for confirmation. The replacing work sits in the balloon's second
                // callback, which loads the preset over the whole current state between
                // InitURState and CheckAddUR.
                ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "this will delete the current state", () => { }, () => {
                    for (int i = 0; i < presets.Count; i++)
                    {
                        if (presets[i]._g == _g)
                        {
                            WECommonGUI.handler.InitURState();
                            Hashtable _ht = JSON.JsonDecodeH(presets[i]._s);

                            CommonHelper.RunCoroutine(WECommonGUI.handler.CreateFromFSPHUR(new FSParametricHole(_ht)), () =>
                            {
                                WECommonGUI.handler.CheckAddUR();
                            });
                            return;
                        }
                    }
                }, true, true);
                yield break;
            }
            yield return null;
        }

        // The drag icon is a copy of the button placed outside layout and made non-raycastable, so
        // it follows the cursor without blocking UI hits.
        GameObject dragIcon = Instantiate(_g, transform);
        dragIcon.AddComponent<LayoutElement>().ignoreLayout = true;
        Graphic g = dragIcon.GetComponent<Image>();
        g.SetNativeSize();
        g.raycastTarget = false;

        // The icon follows the cursor only while it is over the interface; leaving the interface
        // destroys the icon and hands over to the scene drag. Releasing while still over the
        // interface also falls through, but DragFSHole then sees no held button and places
        // nothing.
        while (InputVCR.handler.GetMouseButton(0))
        {
            dragIcon.transform.position = InputVCR.handler.mousePosition;
            if (!FUtilities.IsPointOnInterface())
            {
                Debug.Log("Start Drag");
                Destroy(dragIcon);
                break;
            }
            yield return null;
        }
        if (dragIcon != null)
        {
            Destroy(dragIcon);
        }

        FSParametricHole preset = null;
        // There is no break, so when several entries share the button the last one is used.
        for (int i = 0; i < presets.Count; i++)
        {
            if (presets[i]._g == _g)
            {
                preset = new FSParametricHole(JSON.JsonDecodeH(presets[i]._s));
            }
        }

        if (preset == null)
        {
            yield break;
        }

        draggedPreset.gameObject.SetActive(true);
        Vector3[] pts = preset.OutContour;
        draggedPreset.points = new Vector3[pts.Length];
        // Builds the contour's bounds and its 2D min and max in one pass over OutContour, with
        // index 0 seeding both.
        Vector2 topLeft = new Vector2(pts[0].x, pts[0].y), botRight = topLeft;
        Bounds b1 = new Bounds(pts[0], Vector3.zero);
        for (int i = 0; i < pts.Length; i++)
        {
            if (i > 0)
            {
                b1.Encapsulate(pts[i]);
                topLeft = new Vector2(Mathf.Min(topLeft.x, pts[i].x), Mathf.Min(topLeft.y, pts[i].y));
                botRight = new Vector2(Mathf.Max(botRight.x, pts[i].x), Mathf.Max(botRight.y, pts[i].y));
            }
            draggedPreset.points[i] = pts[i];
        }
        // Setting center keeps the extents and moves the center to the xy midpoint at z 0. For a
        // contour spanning (0,0) to (1,2), this gives center (0.5,1,0) with x and y extents 0.5
        // and 1.
        b1.center = new Vector3(Mathf.Lerp(topLeft.x, botRight.x, 0.5f), Mathf.Lerp(topLeft.y, botRight.y, 0.5f), 0);
        draggedPreset.Recalc();

        
        yield return DragFSHole(preset, b1);
        draggedPreset.gameObject.SetActive(false);
    }

    private IEnumerator DragFSHole(FSParametricHole _h, Bounds _b)
    {
        int collisionState = 0;
        while (InputVCR.handler.GetMouseButton(0))
        {
            // Reset every frame, so only the state of the last frame before release decides
            // placement.
            collisionState = 0; //0 - no collision, 1 - in other holes, 2 - with wall
            // The cursor is converted to world space and pushed to z 10000, the depth from which
            // edges are ray-cast against the 2DWalls layer.
            Vector3 mPos = WECommonGUI.handler.myCam.ScreenToWorldPoint(InputVCR.handler.mousePosition);
            mPos.z = 10000f;
            mPos = CheckDrag(mPos, _b);
            draggedPreset.color = WECommonGUI.handler.lineColor;
            // Every preset edge is cast as a ray from its start to its end, offset by the cursor
            // position. A hit on an angled or curved wall, or a real crossing, is state 1 and
            // stops the scan. A touching axis-aligned wall is state 2 and the scan goes on, so a
            // later edge can still raise it to 1.
            for (int i = 0; i < _h.lines.Length; i++)
            {
                FSParametricHole.PHPoint p1 = _h.GetPoint(_h.lines[i].sID), p2 = _h.GetPoint(_h.lines[i].eID);
                // Curved edges are first tested along the polyline from WELine.GetLinePoints, and
                // any WELine hit on those pieces is state 1. The straight chord is tested
                // afterward as well.
                if (_h.lines[i].radius != 0)
                {
                    bool curveHit = false;
                    List<Vector3> chain = WELine.GetLinePoints(_h.lines[i].radius, p1.pos, p2.pos);
                    for (int j = 0; j < chain.Count - 1; j++)
                    {
                        Vector3 segFrom = chain[j] + mPos, segTo = chain[j + 1] + mPos;
                        if (Physics.Raycast(new Ray(segFrom, segTo - segFrom), out RaycastHit hit1, (segFrom - segTo).magnitude, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("2DWalls"))))
                        {
                            if (hit1.transform.GetComponent<WELine>() != null)
                            {
                                curveHit = true;
                                break;
                            }
                        }
                    }
                    if (curveHit)
                    {
                        collisionState = 1;
                        break;
                    }
                }
                Vector3 from = p1.pos + mPos, to = p2.pos + mPos;
                if (Physics.Raycast(new Ray(from, to - from), out RaycastHit hit, (from - to).magnitude, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("2DWalls"))))
                {
                    WELine wline = hit.transform.GetComponent<WELine>();
                    // Colliders on this layer without a WELine are skipped.
                    if (wline == null)
                    {
                        continue;
                    }
                    collisionState = 2;
                    if (wline.curved)
                    {
                        collisionState = 1;
                        break;
                    }
                    // A wall that is neither vertical nor horizontal, with both x and y differing
                    // between its ends, counts as a bad hit.
                    if (!wline.start.transform.position.x.Approximately(wline.end.transform.position.x) && !wline.start.transform.position.y.Approximately(wline.end.transform.position.y))
                    {
                        collisionState = 1;
                        break;
                    }
                    FUtilities.Tsegment curLine = new FUtilities.Tsegment();
                    curLine.A = new Vector2(from.x, from.y);
                    curLine.B = new Vector2(to.x, to.y);
                    // Each end is moved bindCoef toward the other: with A (0,0), B (1,0) and 0.01,
                    // A becomes (0.01,0) and B (0.99,0). The shortened copies no longer reach
                    // shared corners, so edges that only meet at their ends are not reported as
                    // crossing.
                    curLine.A = curLine.A - (curLine.A - curLine.B).normalized * bindCoef;
                    curLine.B = curLine.B + (curLine.A - curLine.B).normalized * bindCoef;
                    FUtilities.Tsegment wallLine = new FUtilities.Tsegment();
                    wallLine.A = new Vector2(wline.start.transform.position.x, wline.start.transform.position.y);
                    wallLine.B = new Vector2(wline.end.transform.position.x, wline.end.transform.position.y);
                    wallLine.A = wallLine.A - (wallLine.A - wallLine.B).normalized * bindCoef;
                    wallLine.B = wallLine.B + (wallLine.A - wallLine.B).normalized * bindCoef;
                    // Crossing is tested only when no shortened end coincides with an end of the
                    // other segment.
                    if (wallLine.A != curLine.A && wallLine.B != curLine.A && wallLine.A != curLine.B && wallLine.B != curLine.B)
                    {
                        if (FUtilities.IsLinesCross(curLine, wallLine))
                        {
                            // The last crossing found is kept in collided as text.
                            collided = string.Format("line_{0} collided with {1}", _h.lines[i].id, wline.name);
                            collisionState = 1;
                            break;
                        }
                    }
                }
            }

            // State 2 uses the hover color, 1 the wrong color and 0 the editor's line color.
            switch (collisionState)
            {
                case 2: draggedPreset.color = UGlobalParameters.handler.hoverColor; break;
                case 1: draggedPreset.color = UGlobalParameters.handler.wrongColor; break;
                case 0: draggedPreset.color = WECommonGUI.handler.lineColor; break;
                default: draggedPreset.color = WECommonGUI.handler.lineColor; break;
            }

            draggedPreset.transform.position = mPos;
            yield return null;
        }

        // Guides are hidden once the button is released, whatever the outcome.
        horLine.gameObject.SetActive(false);
        vertLine.gameObject.SetActive(false);
        
        // A hole is placed only when the last frame ended in state 2, at the outline's final
        // position. A drag that touches no wall, or ends in a bad crossing, leaves the layout
        // unchanged.
        if (collisionState == 2)
        {
            WECommonGUI.handler.InitURState();
            yield return PlaceNewHole(_h, new Vector2(draggedPreset.transform.position.x, draggedPreset.transform.position.y));
            WECommonGUI.handler.CheckAddUR();
        }
    }

    /// <summary>
    /// Snaps the cursor position so the contour's edges line up with existing points. A ray
    /// starting 100 units to the left and running 200 units along x, first at the height of the
    /// contour's top edge and then at its bottom edge, looks for a SimplePoint collider. A hit
    /// moves mPos.y so that edge sits at the point's y: center.y 0.5, extents.y 0.5 and a point at
    /// y 2 give mPos.y 1, so the contour spans 1 to 2. The same is done along y for the right and
    /// left edges.
    /// </summary>
    private Vector3 CheckDrag(Vector3 mPos, Bounds b)
    {
        Vector3 rayPos = mPos + b.center;
        RaycastHit hit;
        bool isHitHor = false;
        bool isHitVert = false;
        if (Physics.Raycast(rayPos + Vector3.up * b.extents.y - Vector3.right * 100, Vector3.right, out hit, 200, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("SimplePoint"))))
        {
            isHitHor = true;
            mPos.y = hit.transform.position.y - b.extents.y - b.center.y;
        }
        else if (Physics.Raycast(rayPos - Vector3.up * b.extents.y - Vector3.right * 100, Vector3.right, out hit, 200, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("SimplePoint"))))
        {
            isHitHor = true;
            mPos.y = hit.transform.position.y + b.extents.y - b.center.y;
        }
        if (Physics.Raycast(rayPos + Vector3.right * b.extents.x - Vector3.up * 100, Vector3.up, out RaycastHit hit1, 200, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("SimplePoint"))))
        {
            isHitVert = true;
            mPos.x = hit1.transform.position.x - b.extents.x - b.center.x;
        }
        else if (Physics.Raycast(rayPos - Vector3.right * b.extents.x - Vector3.up * 100, Vector3.up, out hit1, 200, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("SimplePoint"))))
        {
            isHitVert = true;
            mPos.x = hit1.transform.position.x + b.extents.x - b.center.x;
        }
        // Each guide runs 200 units through the snapped point and is hidden when its axis found
        // nothing.
        if (isHitHor)
        {
            horLine.gameObject.SetActive(true);
            horLine.points[0] = hit.transform.position - Vector3.right * 100;
            horLine.points[1] = hit.transform.position + Vector3.right * 100;
        }
        else if (horLine.gameObject.activeSelf)
        {
            horLine.gameObject.SetActive(false);
        }
        if (isHitVert)
        {
            vertLine.gameObject.SetActive(true);
            vertLine.points[0] = hit1.transform.position - Vector3.up * 100;
            vertLine.points[1] = hit1.transform.position + Vector3.up * 100;
        }
        else if (vertLine.gameObject.activeSelf)
        {
            vertLine.gameObject.SetActive(false);
        }
        return mPos;
    }

    /// <summary>
    /// Turns the preset into editor points and lines at _pos, walking its points in order and
    /// closing back to the first. Presets with fewer than two points are ignored.
    /// </summary>
    private IEnumerator PlaceNewHole(FSParametricHole _h, Vector2 _pos)
    {
        if (_h.points.Length < 2)
        {
            yield break;
        }
        List<WEPoint> pts = new List<WEPoint>();
        WEPoint ep = null;
        WELine wline = null;
        Vector2 wPos = new Vector2(_h.points[0].pos.x, _h.points[0].pos.y) + _pos;
        // The first point reuses any point or wall within 0.075 of its position at depth 10000,
        // keeping the first of each kind found.
        Collider[] colls = Physics.OverlapSphere(new Vector3(wPos.x, wPos.y, 10000f), 0.075f, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("2DWalls")));
        for (int i = 0; i < colls.Length; i++)
        {
            if (ep == null && colls[i].gameObject.layer == LayerMask.NameToLayer("SimplePoint"))
            {
                ep = colls[i].GetComponent<WEPoint>();
            }
            if (wline == null && colls[i].gameObject.layer == LayerMask.NameToLayer("2DWalls"))
            {
                wline = colls[i].GetComponent<WELine>();
            }
            if (wline != null && ep != null)
            {
                break;
            }
        }
        // Without an existing point, one is created at z 0 carrying the preset point's id.
        if (ep == null)
        {
            ep = WECommonGUI.CreatePoint(new Vector3(wPos.x, wPos.y, 0f), _h.points[0].id);
        }
        // A point lying on a wall it is not yet joined to is passed to WEDragger.CheckDragedPoint.
        if (wline != null && !ep.HasLine(wline.transform))
        {
            WEDragger.CheckDragedPoint(ep);
        }
        pts.Add(ep);
        for (int i = 1; i < _h.points.Length; i++)
        {
            // If a curved preset edge joins the current point and the next preset point,
            // CheckIfLineIsCurved creates the new point and curved line, and the callback advances
            // ep. Otherwise CheckNextPoint builds straight lines toward the next point.
            if (CheckIfLineIsCurved(_h, ep, _h.points[i], _pos, (_p) => {
                ep = _p;
                WEDragger.CheckDragedPoint(_p);
                pts.Add(_p);
            }))
            {
                // A frame is yielded after each point.
                yield return null;
                continue;
            }
            wPos = new Vector2(_h.points[i].pos.x, _h.points[i].pos.y) + _pos;
            ep = CheckNextPoint(ep, new Vector3(wPos.x, wPos.y, 10000f), _h.points[i].id);
            pts.Add(ep);
            yield return null;
        }

        // Closing edge back to the first preset point. Here the curved callback does not change
        // ep, and the straight result is not used.
        wPos = new Vector2(_h.points[0].pos.x, _h.points[0].pos.y) + _pos;
        if (!CheckIfLineIsCurved(_h, ep, _h.points[0], _pos, (_p) => {
            WEDragger.CheckDragedPoint(_p);
            pts.Add(_p);
        }))
            CheckNextPoint(ep, new Vector3(wPos.x, wPos.y, 10000f), _h.points[0].id);
        // After all lines exist, every visited point recounts its lines and the sections are
        // rebuilt once.
        for (int i = 0; i < pts.Count; i++)
        {
            pts[i].RecountLines(false);
        }
        WECommonGUI.handler.UpdateSections();
    }

    /// <summary>
    /// Looks for the first preset line with a nonzero radius whose ends include both _p's id and
    /// _ep's id. Matching is by id, so it only succeeds when _p carries a preset id. On a match it
    /// creates a new point at _ep's position with depth 10000 and a curved line from _p with the
    /// preset's type and radius, reports the new point through _callback and returns true.
    /// Otherwise it returns false and creates nothing.
    /// </summary>
    private bool CheckIfLineIsCurved(FSParametricHole _h, WEPoint _p, FSParametricHole.PHPoint _ep, Vector2 _pos, Action<WEPoint> _callback)
    {
        for (int i = 0; i < _h.lines.Length; i++)
        {
            if (_h.lines[i].radius == 0)
            {
                continue;
            }
            if (!_h.lines[i].ContainsPoint(_p.id) || !_h.lines[i].ContainsPoint(_ep.id))
            {
                continue;
            }
            Vector2 wPos = new Vector2(_ep.pos.x, _ep.pos.y) + _pos;
            WEPoint newEP = WECommonGUI.CreatePoint(new Vector3(wPos.x, wPos.y, 10000f), _ep.id);
            WELine wline = WECommonGUI.CreateLine(_p, newEP);
            wline.type = (WELine.LineType)_h.lines[i].type;
            wline.radius = _h.lines[i].radius;
            wline.UpdateKofr();
            wline.RecountMesh();
            if (_callback != null)
                _callback(newEP);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Connects _p toward _to, reusing or splitting what lies on the way, and returns the point
    /// reached. A ray toward _to on the SimplePoint layer finds the nearest point on the way. If
    /// that point is within its own scale of _to, it is taken as the target; otherwise _p is joined
    /// to it and the walk continues from there recursively, so going from A to T with M between
    /// makes lines A-M and M-T. A hit on _p itself returns null.
    /// </summary>
    private WEPoint CheckNextPoint(WEPoint _p, Vector3 _to, int _toID)
    {
        Vector3 _dir = _to - _p.transform.position;
        Ray ray = new Ray(_p.transform.position, _dir);
        if (Physics.Raycast(ray, out RaycastHit hit, _dir.magnitude, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("SimplePoint"))))
        {
            if (hit.transform != _p.transform)
            {
                WEPoint p1 = hit.transform.GetComponent<WEPoint>();
                if (p1 == null)
                {
                    // A SimplePoint collider without a WEPoint gets a new point created at its
                    // position.
                    p1 = WECommonGUI.CreatePoint(hit.transform.position);
                }
                if (Vector3.Distance(hit.transform.position, _to) < hit.transform.localScale.x)
                {
                    // HasCommonLine keeps an existing connection from being doubled.
                    if (!_p.HasCommonLine(p1))
                    {
                        WELine wline = WECommonGUI.CreateLine(_p, p1);
                        wline.CheckType();
                        wline.RecountMesh();
                    }
                    return p1;
                }
                else
                {
                    if (!_p.HasCommonLine(p1))
                    {
                        WELine wline = WECommonGUI.CreateLine(_p, p1);
                        wline.CheckType();
                        wline.RecountMesh();
                    }
                    return CheckNextPoint(p1, _to, _toID);
                }
            }
            return null;
        }
        // With nothing on the way, a point overlapping _to within half of _p's scale is reused;
        // otherwise one is created with _toID.
        Collider[] colls = Physics.OverlapSphere(_to, _p.transform.localScale.x * 0.5f, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("SimplePoint")));
        WEPoint p = null;
        for (int i = 0; i < colls.Length; i++)
        {
            p = colls[i].transform.GetComponent<WEPoint>();
            if (p != null)
            {
                break;
            }
        }
        if (p == null)
        {
            p = WECommonGUI.CreatePoint(_to, _toID);
        }
        // Any wall line passing within half the point's scale and not yet attached to it is split
        // at the point.
        Collider[] collsWlines = Physics.OverlapSphere(p.transform.position, p.transform.localScale.x * 0.5f, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("2DWalls")));
        for (int i = 0; i < collsWlines.Length; i++)
        {
            WELine splitted = collsWlines[i].GetComponent<WELine>();
            if (splitted != null && !p.HasLine(splitted.transform))
            {
                WEDragger.SplitLine(splitted, p);
            }
        }
        // Two points with the same id are not joined.
        if (!p.HasCommonLine(_p) && p.id != _p.id)
        {
            WELine wline = WECommonGUI.CreateLine(_p, p);
            wline.CheckType();
            wline.RecountMesh();
        }
        return p;
    }

    #endregion

    #region Matsetter routines

    /// <summary>
    /// Создает интерфейс для выбора матов и их редактирования.
    /// </summary>
    /// <param name="_g">Объект 3D-модели</param>
    public void CreateMats(GameObject _g)
    {
        // Previous entries are destroyed and both lists reset before anything else, so a null
        // model just clears the panel.
        for (int i = 0; i < mats.Count; i++)
        {
            Destroy(mats[i].gameObject);
        }
        MaterialSetterGUI.handler.mats = new List<ChangeMatContainer>();
        mats = new List<MatContGUI>();
        if (_g == null)
        {
            return;
        }
        // The model's POPObjectPart and its surfaced object provide the per-material data, and the
        // MaterialSetter's configs decide which entries appear.
        MaterialSetterGUI.handler.clickedGO = CUtility.GetPOPObjectPart(_g);
        SurfacedObject so = MaterialSetterGUI.handler.clickedGO.myPObject as SurfacedObject;
        MaterialSetter ms = _g.GetComponent<MaterialSetter>();
        if (ms == null || ms.confs == null || ms.confs.Count == 0)
        {
            return;
        }
        MaterialSetterGUI.handler.matSet = ms;
        for (int i = 0; i < ms.confs.Count; i++)
        {
            // Creates one entry per colorable config id; later configs with an id already listed
            // are skipped.
            if (!ContainID(mats, ms.confs[i].id) && ms.confs[i].canBeColored)
            {
                GameObject tg = Instantiate(matPrefab.gameObject, matPrefab.transform.parent);
                tg.SetActive(true);
                MatContGUI mcg = tg.GetComponent<MatContGUI>();
                mcg.SetupMatContainer(new ChangeMatContainer(ms.confs[i], false, so.GetMatWithId(ms.confs[i].id).IsMaterialTypeUnsupported));
                MaterialSetterGUI.handler.mats.Add(mcg.cmc);
                mats.Add(mcg);
                // Any update from an entry rebuilds the whole list from windowGO.
                mcg.onUpdateMats += () => {
                    CreateMats(WECommonGUI.handler.windowGO);
                };
            }
        }
    }

    /// <summary>
    /// Проверяет наличие материала с указанным id среди списка материалов, представленных контейнерами
    /// </summary>
    /// <param name="_mats">Список контейнеров</param>
    /// <param name="_id">Идентификатор материала</param>
    private bool ContainID(List<MatContGUI> _mats, string _id)
    {
        // Null or empty lists contain nothing; otherwise each entry's config id is compared with
        // Equals.
        if (_mats == null || _mats.Count == 0)
        {
            return false;
        }
        for (int i = 0; i < _mats.Count; i++)
        {
            if (_mats[i].cmc.mmConfig.id.Equals(_id))
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Debug Stuff

    /// <summary>
    /// Text describing the latest crossing found by DragFSHole.
    /// </summary>
    public string collided = "";

    #endregion

}
