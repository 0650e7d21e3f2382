/*
 * Builds and drives the settings panel for whatever object the user clicks in the 3D scene.
 * CreateGUI resolves the SurfacedObject behind the clicked GameObject into the static showedPOPObj
 * and clickedGO, resets the panel sections, and then turns back on only those that the object's
 * type, layer, lot modifiers and global flags allow. Input handlers for size, rotation, height,
 * light, option dropdowns and toggles write back to showedPOPObj. Most of them bracket the change
 * with InitURState and CheckAddUR so an undo entry is recorded, and several repeat it for every
 * object in MultiselectManager's 3D selection. Material rows come from MaterialSetterGUI.mats
 * through UpdateMats, which reuses matching rows, creates missing ones and destroys the rest, all
 * tracked in containers. Close tears the panel down and clears the static selection, so static
 * entry points such as UpdateData do nothing until the next CreateGUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using TMPro;

public partial class MaterialGUI : MonoBehaviour {
    /// <summary>
    /// Template row for one material slot; UpdateMats clones it under cgMats, or under the
    /// template's own parent when cgMats is not assigned.
    /// </summary>
    public GameObject MatConGUIPrefab;
    /// <summary>
    /// Template row used by CreateSetsContainer when a lot restricts a material slot to a fixed set
    /// of lots.
    /// </summary>
    public GameObject setPrefab;
    public GameObject groupElementPrefab;
    public GameObject specialNoteTogglePrefab;
    public GameObject addToCustomFavObject;
    public GameObject lightObject;
    public GameObject replaceButton;
    public GameObject editLotGroup;
    public GameObject editPattern;
    public GameObject groupMenu;
    public GameObject groupButton;
    public GameObject ungroupButton;
    public GameObject saveGroupButton;
    /// <summary>
    /// Template row for one group member; ShowGroupMenu clones it next to itself and records each
    /// clone in groupFurnitures.
    /// </summary>
    public GameObject groupFurniturePrefab;
    public GameObject saveCustomModel;
    public GroupElementBaloonGUI elementsBaloon;
    /// <summary>
    /// Shown only while the displayed object is a member of a group; its "gCaption" text carries
    /// the group name.
    /// </summary>
    public GUIElementSetter groupSettings;
    /// <summary>
    /// The six TableTopHeightGUI dropdowns are cleared and hidden by ClearEvisaSettings, enabled by
    /// the matching Create* method when the lot has the modifier, and pushed to the end of their
    /// layout by UpdateToggleGroups.
    /// </summary>
    public TableTopHeightGUI tableTopObject;
    public TableTopHeightGUI socleHeightObject;
    public TableTopHeightGUI shiftPazObject;
    public TableTopHeightGUI boxWidthGUI;
    public TableTopHeightGUI boxHeightGUI;
    public TableTopHeightGUI boxDepthGUI;
    /// <summary>
    /// Main thumbnail: the lot preview for lot objects or the wall_prev texture for walls; Close
    /// drops its sprite.
    /// </summary>
    public Image preview;
    public Image favIcon;
    public Image previewGroup;
    /// <summary>
    /// Filled by CreateFloorPreview with the room outline normalised to the unit square.
    /// </summary>
    public UILines floorPrev;
    public UILines floorPrevContour;
    public Sprite noPhoto;
    public Text lotCaption, groupCaption;
    /// <summary>
    /// Numeric fields filled by SetStartOptionsData and UpdateOptionStrings and read back by
    /// SetupHeight, SetupWidth, SetupLength and SetupOverFloor; each field's grandparent is the row
    /// shown or hidden by SetCGOrObjectEnabled.
    /// </summary>
    public InputField height, width, length;
    public InputField rotatoin;
    public InputField overfloor;
    public InputField lightIntensity, objectName;
    public InputField riseInput;
    public InputField groupName;
    public Toggle includeToPlan, tggDontShowOnRender;
    public Toggle fixRiseAngle;
    public Toggle showSill;
    public Toggle t_addLotId;
    /// <summary>
    /// Pair of toggles for the light state; UpdateObjectParams and CreateLightProps switch on one
    /// of them, and DisableLight and OnEnableLight react to them turning on.
    /// </summary>
    public Toggle t_lightEnabled, t_lightDisabled;
    public Toggle t_dontCut;
    public Toggle tgDontCut360;
    public HorizontalLayoutGroup hlg;
    public GameObject settButton;
    public GameObject borderBox;
    /// <summary>
    /// Action buttons whose visibility and interactability CreateGUI recomputes for each object
    /// after DisableLotButtons has hidden them.
    /// </summary>
    public Button favButton, animButton, cloneButton, mirrorButton, deleteButton, showInCat, resetButton, rebuildButton;
    public Button customFavsButton;
    public Button lightColor;
    public Button fullSettingsButton;
    public MaterialSetterGUI msg;
    /// <summary>
    /// Panel-wide canvas group, made non-interactive while a dialog, an analogs list or a reset is
    /// running and restored by that action's callback; DisplaySubLots replaces it with the
    /// component on this GameObject.
    /// </summary>
    public CanvasGroup cg;
    /// <summary>
    /// cgMainBody is locked by the b_DisableTransformation option, cgMats by
    /// b_DisableCustomization, and cgLightPROObject holds the light controls.
    /// </summary>
    public CanvasGroup cgMainBody,cgMats,cgLightPROObject;
    public Controls3DGUI controls3d;
    public RectTransform contentRect;
    public ScrollRect contentScroll;
    public Texture2D wall_prev;
    public Texture2D floor_prev;

    /// <summary>
    /// Builder component on the clicked GameObject; it supplies the option lists for the tabletop,
    /// socle, shift, box size and special-note controls and is null for objects without one.
    /// </summary>
    public FurnitureBuilder furBuilder;

    public TextMeshProUGUI windowCaption;

    public PlinthSetupGUI plinthSetupGUI;

    /// <summary>
    /// Screen size at the last layout pass; Update compares it with the current screen to decide
    /// when CountContentRect must run again.
    /// </summary>
    Vector2 lastScreenSize = Vector2.zero;

    /// <summary>
    /// Maps each group-member row in the panel to the member it represents; rebuilt by
    /// ShowGroupMenu, searched by EditFCFromGroup and RemoveFCFromGroup, and its rows are destroyed
    /// by DisableOptions. It stays null until ShowGroupMenu first runs.
    /// </summary>
    Dictionary<GameObject, POPObject> groupFurnitures;

    /// <summary>
    /// Object whose settings are on screen; CreateGUI sets it, Close sets it back to null, and
    /// static callers such as UpdateData read it through the static field.
    /// </summary>
    public static SurfacedObject showedPOPObj;
    
    /// <summary>
    /// Objects that GroupSelectedObjects turns into a new group; that method returns without action
    /// while the list is empty.
    /// </summary>
    List<POPObject> selectedFurniture = new List<POPObject>();

    /// <summary>
    /// Lot offered as the default choice in analog and sub-furniture lists; GetDefaultLot clears it
    /// and then fills it asynchronously from the s_DefaultLotForAnalogs option.
    /// </summary>
    Lot defLot = null;

    /// <summary>
    /// Light components under clickedGO, including inactive ones, collected by CreateLightProps and
    /// recoloured by ChangeColor; CreateGUI resets it to null, so it stays null for objects that
    /// are not lights.
    /// </summary>
    Light[] myLights;

    /// <summary>
    /// Every dynamic row created for the panel: material rows (MatContGUI), set rows (SetItemGUI),
    /// element rows and special-note toggles. UpdateMats reuses only MatContGUI rows whose slot id
    /// still exists, so all other rows from the previous pass are destroyed and built again; Clear
    /// destroys every row.
    /// </summary>
    public List<MonoBehaviour> containers;

    /// <summary>
    /// GameObject that was actually clicked; for a wall it is one of the two wall halves,
    /// distinguished by the "_p1" or "_p2" suffix of its name, so it can differ from
    /// showedPOPObj.gameObject.
    /// </summary>
    public static GameObject clickedGO;

    /// <summary>
    /// Working copy of the shown light's state, filled in CreateLightProps and updated by
    /// EnableLight.
    /// </summary>
    lightSetting lSet;

    /// <summary>
    /// Light state of one object: whether it is on, its intensity coefficient as shown in the
    /// intensity field, and its colour.
    /// </summary>
    public struct lightSetting
    {
        public bool enabled;
        public float lightCoef;
        public Color light_color;
    }

    /// <summary>
    /// Recomputed on every read from currentRenderLot_local through GetLotOfSurfacedObject, so it
    /// reflects the marked object's current lot; it is null when nothing is marked.
    /// </summary>
    public static Lot currentRenderLot
    {
        get
        {
            return GetLotOfSurfacedObject(currentRenderLot_local);
        }
    }
    /// <summary>
    /// Object marked by the SetCurrentRenderLot toggle, or null.
    /// </summary>
    static SurfacedObject currentRenderLot_local = null;

    /// <summary>
    /// Returns the object's own lot when it has one; otherwise it scans the material-slot keys and
    /// returns the lot of the first slot whose key contains "floor", "ceil" or "wall". When several
    /// keys match, dictionary enumeration order picks the result. Example: an object with no lot
    /// and slots "top" and "wall_1" yields the lot of "wall_1"; with slots "top" only it yields
    /// null.
    /// </summary>
    private static Lot GetLotOfSurfacedObject(SurfacedObject _o)
    {
        if (_o == null)
            return null;
        if (_o.lot != null)
            return _o.lot;
        
        if (_o._matsOfFurniture != null)
        {
            foreach(string s in _o._matsOfFurniture.Keys)
            {
                if(s.Contains("floor") || s.Contains("ceil") || s.Contains("wall"))
                    return _o._matsOfFurniture[s].lot;
            }
        }
        return null;
    }

    /// <summary>
    /// Instance set in Awake; static entry points such as OpenSettings and UpdateData go through
    /// it, and the instance that woke last is the one held.
    /// </summary>
    public static MaterialGUI handler;

    /// <summary>
    /// Runs whatever listeners are attached to the full-settings button, as if it had been clicked;
    /// no-op when there is no instance or no button.
    /// </summary>
    public static void OpenSettings()
    {
        if (handler != null && handler.fullSettingsButton != null)
            handler.fullSettingsButton.onClick.Invoke();
    }

    void Awake()
    {
        handler = this;
    }

    /// <summary>
    /// Refreshes the numeric fields and light toggles for the object already on screen; no-op until
    /// CreateGUI has shown an object.
    /// </summary>
    public static void UpdateData()
    {
        if (showedPOPObj != null && handler != null)
        {
            handler.SetStartOptionsData(showedPOPObj);
            handler.UpdateObjectParams();
        }
    }

    /// <summary>
    /// Entry point for showing the panel for a clicked GameObject; showGroupMenu false suppresses
    /// the group member list even when the object is a group.
    /// </summary>
    public void CreateGUI (GameObject go, MaterialSetterGUI _msg, bool showGroupMenu = true)
    {
        if (go == null)
            return;
        // The static selection and msg are assigned before the early returns below, so even when
        // the panel is refused (ceilings, holes, view-only flats) they already point to the new
        // object.
        clickedGO = go;
        showedPOPObj = CUtility.GetPOPObject(clickedGO) as SurfacedObject;
        msg = _msg;

        if(UGlobalParameters.DisableCustomizationCeils && go.layer == LayerMask.NameToLayer("ceil"))
        {
            return;
        }
        if(UGlobalParameters.DisableCustomizationWinDoors && go.tag == "UFHole")
        {
            return;
        }
        // showedPOPObj.myFlat is read only after the null check, because the || short-circuits.
        if (showedPOPObj == null || showedPOPObj.myFlat.ViewOnly)
            return;
        // Reset order: group UI off and thumbnails destroyed, option dropdowns cleared, option
        // rows hidden, lot buttons hidden. Every branch below then only switches things on, so a
        // section left over from the previous object does not survive.
        ActivateGroupUI(false);
        ClearEvisaSettings();

        //------- init and Disable ------- 
        DisableOptions();
        DisableLotButtons();
        //------- init and Disable ------- 
        contentScroll.verticalNormalizedPosition = 0;
        // False for floors, walls and ceilings; it hides the per-object actions (delete, clone,
        // mirror, replace, favourites, show in catalog) for these structural surfaces.
        bool showActions = true;

        //Floor
        if (go.layer == LayerMask.NameToLayer("floor"))
        {
            // The floor branch draws the room outline and opens the plinth setup, both from the
            // Room looked up from the clicked GameObject.
            if(UGlobalParameters.DisableCustomizationFloors)
            {
                return;
            }
            showActions = false;
            CreateFloorPreview(go, CUtility.GetPOPObject(go) as Room);
            plinthSetupGUI.gameObject.SetActive(true);
            plinthSetupGUI.InitByRoom(CUtility.GetPOPObject(go) as Room);
        }
        else if (showedPOPObj is UFWallsPlan)
        {
            // For walls the preview texture is set before the DisableCustomizationWalls check, so
            // the wall preview stays visible even when the panel then stops.
            showActions = false;
            preview.gameObject.SetActive(true);
            FUtilities.SetTextureToImage(preview, wall_prev, false);
            if (UGlobalParameters.DisableCustomizationWalls)
            {
                return;
            }
        }
        else if (go.layer == LayerMask.NameToLayer("ceil"))
        {
            showActions = false;
        }

        // Render and plan toggles make no sense for structural surfaces or in isUgol mode, so
        // their rows are hidden here; DisableOptions had shown them.
        if (UGlobalParameters.isUgol || showedPOPObj is UFWallsPlan || showedPOPObj is Room || go.layer == LayerMask.NameToLayer("ceil"))
        {
            tggDontShowOnRender.transform.parent.gameObject.SetActive(false);
            includeToPlan.transform.parent.gameObject.SetActive(false);
        }
        
        furBuilder = go.GetComponent<FurnitureBuilder>();
        // Only the Button component is switched, not its GameObject, so the button stays visible
        // but inert outside administrator mode.
        rebuildButton.enabled = HiddenControlPanel.AdministaratorModeEnabled;
        if (showedPOPObj != null) {
            // Only objects on the Furniture or Ignore Raycast layers may be deleted, mirrored or
            // cloned at this stage; the lock flag below can override these values.
            bool ObjCanBeEdited = showedPOPObj.gameObject.layer == LayerMask.NameToLayer("Furniture") ||
                showedPOPObj.gameObject.layer == LayerMask.NameToLayer("Ignore Raycast");

            deleteButton.interactable = ObjCanBeEdited;
            deleteButton.gameObject.SetActive(showActions);

            mirrorButton.interactable = ObjCanBeEdited;
            cloneButton.gameObject.SetActive(showActions);
            cloneButton.interactable = ObjCanBeEdited;

            if(showedPOPObj != null)
            {
                includeToPlan.interactable = true;
                includeToPlan.isOn = showedPOPObj.includeToPlan;
                tggDontShowOnRender.isOn = showedPOPObj.DontShowOnReder;
                // The b_DisableTransformation option locks the main body and the mirror, delete
                // and clone buttons. Because these assignments come after the layer-based ones,
                // the lock flag decides interactability, except that a UFHole keeps its
                // layer-based delete state.
                bool isLocked = showedPOPObj.GetOption("b_DisableTransformation",false);
                
                if (cgMainBody != null)
                {
                    cgMainBody.interactable = !isLocked;
                }
                mirrorButton.interactable = !isLocked;
                if (go.tag != "UFHole")
                {
                    deleteButton.gameObject.SetActive(showActions);
                    deleteButton.interactable = !isLocked;
                }
                cloneButton.interactable = !isLocked;
                cloneButton.gameObject.SetActive(showActions);
                // Mirroring requires an unlocked object that reports isMirrorable; doors are made
                // unmirrorable afterwards regardless.
                if (isLocked)
                {
                    mirrorButton.interactable = false;
                }
                else
                {
                    mirrorButton.interactable = showedPOPObj.isMirrorable;
                    mirrorButton.gameObject.SetActive(showActions);
                }
                if (showedPOPObj is UFDoor)
                {
                    mirrorButton.interactable = false;
                }
                // Objects that cannot be transformed lose the 3D move and rotate controls.
                if (!showedPOPObj.isTransformable)
                {
                    controls3d.gameObject.SetActive(false);
                }
                if (showedPOPObj.gameObject.layer == LayerMask.NameToLayer("Furniture"))
                {
                    replaceButton.SetActive(showActions);
                }
                if (showedPOPObj is UFWallsPlan || showedPOPObj is UFHole)
                {
                    tggDontShowOnRender.transform.parent.gameObject.SetActive(false);
                }
            }else
            {
                includeToPlan.interactable = false;
                includeToPlan.isOn = false;
            }
        }else
        {
            return;
        }
        
        // Holes and rooms get neither the dont-cut toggle nor the plan toggle; every other object
        // shows dont-cut with its current DontCut value, and the 360 toggle only when the store
        // offers widget goods.
        if (showedPOPObj is UFHole || showedPOPObj is Room)
        {
            t_dontCut.gameObject.SetActive(false);
            includeToPlan.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            t_dontCut.gameObject.SetActive(true);
            t_dontCut.SetValue(showedPOPObj.DontCut);
            tgDontCut360.gameObject.SetActive(StoreManager.HasWidgetGoods);
            tgDontCut360.SetValue(showedPOPObj.GetOption("b_dontcut_uploadwidget", false));
        }

        if(showedPOPObj is UFWallsPlan)
        {
            tgDontCut360.gameObject.SetActive(false);
        }
        // In isUgol mode t_addLotId appears only when the object resolves to a lot, and is ticked
        // when that lot has the same id as the current render lot.
        if (UGlobalParameters.isUgol)
        {
            Lot cLot = GetLotOfSurfacedObject(showedPOPObj);
            t_addLotId.gameObject.SetActive(cLot != null);
            if(currentRenderLot != null)
                t_addLotId.SetValue(cLot != null && cLot.id.Equals(currentRenderLot.id));
        }

        // Windows show the sill toggle with their current showSill value; DisableOptions hid it
        // for everything else.
        if (showedPOPObj is UFWindow)
        {
            showSill.transform.parent.gameObject.SetActive(true);
            showSill.isOn = (showedPOPObj as UFWindow).showSill;
        }

        // Panoramas keep only the don't-show-on-render toggle; the plan and both cut toggles are
        // hidden.
        if (showedPOPObj is PanoramaControl)
        {
            includeToPlan.transform.parent.gameObject.SetActive(false);
            tgDontCut360.transform.gameObject.SetActive(false);
            t_dontCut.transform.gameObject.SetActive(false);
            tggDontShowOnRender.gameObject.SetActive(true);
        }

        // Walls store a separate name per half, chosen by the clicked child's name suffix; if
        // neither suffix matches, the field keeps its previous text. Other objects read the
        // s_customName option.
        if (objectName != null)
        {
            if (showedPOPObj is UFWallsPlan)
            {
                if (clickedGO.name.Contains("_p1"))
                {
                    objectName.text = (showedPOPObj as UFWallsPlan).namePart1;
                }
                else if (clickedGO.name.Contains("_p2"))
                {
                    objectName.text = (showedPOPObj as UFWallsPlan).namePart2;
                }
            }
            else
            {
                objectName.text = showedPOPObj == null ? "No POPObject" : showedPOPObj.GetOption("s_customName", string.Empty).ToString();
            }
        }
        // Recomputes the pattern-edit and save-group buttons; the same handler runs whenever the
        // store reports an update while the panel is enabled.
        OnUpdateStore();
        if (clickedGO.GetComponent<AnimationPlayer>() != null)
        {
            animButton.gameObject.SetActive(true);
        }
        else
        {
            animButton.gameObject.SetActive(false);
        }

        //------- init Lot and Group -------
        Lot lot = null;
        // lot and gr drive the caption and preview section below: a group takes its lot from the
        // group, anything else from its own lot.
        GroupControl gr = null;
        if (showedPOPObj.lot != null)
            lot = showedPOPObj.lot;
        // Without a lot the window caption is set by object kind from translation keys; objects
        // with a lot, and walls, keep the caption already on screen.
        if (lot == null && !(showedPOPObj is UFWallsPlan))
        {
            if (showedPOPObj is Room)
            {
                windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_Floor");
            }
            else if (showedPOPObj is GroupControl)
            {
                windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_GroupFurniture");
            }
            else if (showedPOPObj is PanoramaControl)
            {
                windowCaption.text = LanguageManager.GetTranslateWord("pano settings");
            }
            else
            {
                windowCaption.text = LanguageManager.GetTranslateWord("2_settings");
            }
        }
        // Only here does the group member list get built; everything else shows single-object UI.
        if (showGroupMenu && showedPOPObj is GroupControl)
        {
            gr = showedPOPObj as GroupControl;
            lot = gr.lot;
            ShowGroupMenu(gr);
        }
        // A member of a group shows a strip naming its group.
        if (showedPOPObj.inGroup)
        {
            groupSettings.gameObject.SetActive(true);
            groupSettings.SetTextWithName(new KeyValuePair<string, string>("gCaption", showedPOPObj.myGroup.Name));
        }else
        {
            groupSettings.gameObject.SetActive(false);
        }
        //--------------
        if (lot == null)
            lot = showedPOPObj.lot;
        // Runs before the lot section so the numeric fields and defLot lookup are prepared for the
        // new object.
        SetStartOptionsData(showedPOPObj);
        //Furniture
        if (lot != null)
        {
            // The 98-pixel preview loads asynchronously; the callback captures this lot, so the
            // image that arrives belongs to the lot that requested it.
            CommonHelper.RunCoroutine(lot.LoadPreviewImage(98), () =>
            {
                preview.gameObject.SetActive(true);
                FUtilities.SetTextureToImage(preview, lot.GetPreviewImage(98) as Texture2D, false);
            });
            lotCaption.text = lot.caption;
            // Administrators see the object id before the caption, e.g. "[42] Chair" for object 42
            // with caption "Chair".
            if (HiddenControlPanel.AdministaratorModeEnabled)
            {
                lotCaption.text = string.Format("[{0}] {1}", showedPOPObj.id.ToString(), lot.caption);
            }
            favButton.interactable = true;
            favButton.gameObject.SetActive(showActions);
            customFavsButton.gameObject.SetActive(HiddenControlPanel.AdministaratorModeEnabled);
            resetButton.interactable = true;
            showInCat.interactable = true;
            showInCat.gameObject.SetActive(showActions);
            favIcon.gameObject.SetActive(lot.InFav);

            // Saving a custom model is offered only for the user's own lots of furniture, door or
            // window type, and the button is inert for view-only lots.
            saveCustomModel.SetActive(lot.isMyLot && (lot.type == CatalogType.Furniture || lot.type == CatalogType.Doors || lot.type == CatalogType.Windows));
            if (saveCustomModel.activeSelf)
            {
                Button _btn = saveCustomModel.GetComponent<Button>();
                if(_btn != null)
                {
                    _btn.interactable = !lot.viewOnly;
                }
            }
        }
        else
        {
            // Without a lot the caption falls back to the group name, the word "panorama", or the
            // translation of "obj.type." plus the layer name, e.g. "obj.type.Furniture".
            if(gr != null)
            {
                lotCaption.text = gr.Name;
            }else if (showedPOPObj is PanoramaControl)
            {
                lotCaption.text = LanguageManager.GetTranslateWord("panorama");
            }
            else
            {
                lotCaption.text = LanguageManager.GetTranslateWord("obj.type." + LayerMask.LayerToName(clickedGO.layer));
            }
        }
        //Light lot
        isLight = showedPOPObj.lot != null && showedPOPObj.lot.IsLight;
        myLights = null;
        if (isLight)
        {
            lSet = new lightSetting();
            CreateLightProps();
        }
        else
        {
            lightObject.SetActive(false);
        }
        UpdateMats();   
        //Options
        if(showedPOPObj.lot != null)
        {
            // Each lot modifier enables its own option dropdown; because each Create* call moves
            // its control to the last sibling, the order of these calls is the order on screen.
            if (showedPOPObj.lot.HasModifier("evTabletopOption"))
                CreateTableTopHeight();
            if (showedPOPObj.lot.HasModifier("evSocleOption"))
                CreateSocleHeight();
            if (showedPOPObj.lot.HasModifier("evShiftPazOption"))
                CreateShiftPaz();
            if (showedPOPObj.lot.HasModifier("evBoxWidth"))
                CreateBoxWidthUI();
            if (showedPOPObj.lot.HasModifier("evBoxHeight"))
                CreateBoxHeightUI();
            if (showedPOPObj.lot.HasModifier("evBoxDepth"))
                CreateBoxDepthUI();
            // Lot editing is available to administrators or to profiles with the EditLot setting;
            // groups never get it.
            if(editLotGroup != null)
            {
                editLotGroup.SetActive(HiddenControlPanel.AdministaratorModeEnabled || ProfileManager.HasSettings("EditLot"));
            }
        }
        //ContentRect
		contentRect.localPosition = new Vector3(contentRect.localPosition.x, 0, contentRect.localPosition.z);
        // The content is reset to its top, and the clip height is then recomputed for the sections
        // just enabled before empty toggle blocks are hidden.
        if(showedPOPObj is GroupControl)
        {
            editLotGroup.SetActive(false);
        }
        CountContentRect();
        CheckActiveElements();
        
    }

    /// <summary>
    /// Switches on whichever of the two light toggles matches the stored light option of the shown
    /// object.
    /// </summary>
    public void UpdateObjectParams()
    {
        if (showedPOPObj == null) return;
        if (showedPOPObj.GetOptionEnableLight())
        {
            t_lightEnabled.isOn = true;
        }
        else
        {
            t_lightDisabled.isOn = true;
        }
    }

    /// <summary>
    /// Hides the block that holds the object toggles when none of its toggles is active;
    /// GetComponentsInChildren without includeInactive counts only active ones.
    /// </summary>
    void CheckActiveElements()
    {
        includeToPlan.transform.parent.parent.gameObject.SetActive(includeToPlan.transform.parent.parent.gameObject.GetComponentsInChildren<Toggle>().Length > 0);
    }

    //----------- FLOOR
    void CreateFloorPreview(GameObject _g, Room _r)
    {
        if (_g == null || _r == null)
            return;
        List<Vector3> rightPoints = _r.realRightsWTLine;
        List<Vector2> ptm = new List<Vector2>();
        Bounds roomBounds = new Bounds(rightPoints[0], Vector3.zero);
        for (int i = 1; i < rightPoints.Count; i++)
        {
            roomBounds.Encapsulate(rightPoints[i]);
        }
        // The larger of the X and Z extents is used for both axes, so the outline keeps its aspect
        // ratio.
        float divider = Mathf.Max(roomBounds.size.x, roomBounds.size.z);
        for(int i=0;i<rightPoints.Count;i++)
        {
            rightPoints[i] -= roomBounds.center;
            ptm.Add(new Vector2(rightPoints[i].x / divider, rightPoints[i].z / divider));
        }
        floorPrev.points = ptm.ToArray();
        floorPrevContour.points = ptm.ToArray();
        floorPrev.gameObject.SetActive(true);
        floorPrevContour.Recalc();
        floorPrev.Recalc();
    }

    /// <summary>
    /// Subscription lives only while the panel is enabled; OnDisable removes the same handler, so
    /// events never reach a hidden panel.
    /// </summary>
    void OnEnable()
    {
        StoreManager.OnUpdateStore += OnUpdateStore;

    }

    void OnDisable()
    {
        StoreManager.OnUpdateStore -= OnUpdateStore;
    }

    /// <summary>
    /// Refreshes the favourite marker from the shown object's lot rather than from the argument.
    /// </summary>
    public void UpdateMyFav(Lot _l)
    {
        if(showedPOPObj != null && showedPOPObj.lot != null)
            favIcon.gameObject.SetActive(showedPOPObj.lot.InFav);
    }

    /// <summary>
    /// Pattern editing is offered for ModificableSurfacedObject instances, except curved walls and
    /// walls that carry a lot.
    /// </summary>
    void OnUpdateStore(Hashtable data = null)
    {
        if(showedPOPObj != null && showedPOPObj is UFWallsPlan && (showedPOPObj as UFWallsPlan).curve)
        {
            editPattern.SetActive(false);
        }
        else
        {
            bool canEditPattern = showedPOPObj != null && showedPOPObj is ModificableSurfacedObject;
            if(canEditPattern && showedPOPObj is UFWallsPlan && showedPOPObj.lot != null)
            {
                canEditPattern = false;
            }
            editPattern.SetActive(canEditPattern);
        }
        CheckEnableSaveGroupButton();
    }
    //Group
    void ShowGroupMenu(GroupControl _group)
    {
        if (_group.Furnitures.Count < 1)
            return;
        if (UGlobalParameters.allowLotCreate || HiddenControlPanel.AdministaratorModeEnabled)
        {
            if (saveGroupButton != null)
            {
                saveGroupButton.SetActive(true);
            }
        }
        // The old rows were destroyed by DisableOptions earlier in CreateGUI, so a fresh map is
        // started here.
        groupFurnitures = new Dictionary<GameObject, POPObject>();
        ActivateGroupUI(true);
        groupButton.SetActive(false);
        ungroupButton.gameObject.SetActive(true);
        CreateGroupPreviews(_group.Furnitures);
        groupName.gameObject.SetActive(true);
        groupCaption.gameObject.SetActive(false);

        groupName.SetText(_group.Name);

        groupFurniturePrefab.transform.parent.gameObject.SetActive(true);
        for (int i = 0; i < _group.Furnitures.Count; i++)
        {
            POPObject tempFC = _group.Furnitures[i];
            GameObject furnitureRow = GameObject.Instantiate(groupFurniturePrefab, groupFurniturePrefab.transform.parent) as GameObject;
            furnitureRow.SetActive(true);
            GUIElementSetter gsetter = furnitureRow.GetComponent<GUIElementSetter>();
            
            gsetter.SetTextWithName(new KeyValuePair<string, string>("Caption", _group.Furnitures[i].lot.caption));
            // The 54-pixel preview arrives asynchronously; the null checks use Unity's
            // destroyed-object comparison, because the row may be gone by then.
            CommonHelper.RunCoroutine(_group.Furnitures[i].lot.LoadPreviewImage(54), () =>
            {
                if (gsetter != null && tempFC != null)
                    gsetter.SetTextureWithName(new KeyValuePair<string, Texture>("preview", tempFC.lot.GetPreviewImage(54)));
            }); 
            groupFurnitures.Add(furnitureRow, tempFC);
        }
    }
    /// <summary>
    /// Only groups may be saved as lots. Team members without catalog access are refused first;
    /// anyone else needs allowLotCreate, administrator mode or a tariff that allows lot groups.
    /// </summary>
    void CheckEnableSaveGroupButton()
    {
        if (saveGroupButton == null)
            return;
        if(showedPOPObj is GroupControl)
        {
            if(UGlobalParameters.CurrentUser.InTeam && !TeamObject.CanAccess(UGlobalParameters.CurrentUser.CurrentTeam.AccessMask, TeamObject.AccesRules.ACL_CATALOG))
            {
                saveGroupButton.SetActive(false);
                return;
            }
            saveGroupButton.SetActive(UGlobalParameters.allowLotCreate ||
                                      HiddenControlPanel.AdministaratorModeEnabled ||
                                      StoreManager.Tariff.AllowCreateLotGroup);
        }else
        {
            saveGroupButton.SetActive(false);
        }
    }

    /// <summary>
    /// Saves the shown group as a catalog lot through a coroutine; gc is null when the shown object
    /// is not a group.
    /// </summary>
    public void CreateLotFromThisGroup()
    {
        GroupControl gc = showedPOPObj as GroupControl;
        StartCoroutine(CreateLotFromThisGroupIE(gc));
    }

    /// <summary>
    /// Thumbnails of group members shown in the group header; ActivateGroupUI(false), UnGroupIE and
    /// CreateGroupPreviews destroy them.
    /// </summary>
    List<GameObject> groupPrevs = new List<GameObject>();
    /// <summary>
    /// Builds at most a handful of member thumbnails. Each is named
    /// "&lt;lotId&gt;_&lt;objectId&gt;" so that lids can tell which lots and members already have
    /// one.
    /// </summary>
    void CreateGroupPreviews(List<POPObject> _f)
    {
        for(int i = 0; i < groupPrevs.Count; i++)
        {
            Destroy(groupPrevs[i]);
        }
        groupPrevs = new List<GameObject>();
        // lids starts empty because groupPrevs was just replaced, so the copy loop below adds
        // nothing.
        List<string> lids = new List<string>();
        for(int i = 0; i < groupPrevs.Count; i++)
        {
            lids.Add(groupPrevs[i].name);
        }
        int count = groupPrevs.Count;
        foreach (POPObject cfc in _f)
        {
            if(cfc.lot != null)
            {
                // First pass: one thumbnail per distinct lot id, checked by name prefix, stopping
                // once five exist. Example: members with lots A, A, B produce thumbnails for the
                // first A and for B.
                if (count > 4) break;
                bool isContains = false;
                for (int i = 0; i < lids.Count; i++)
                {
                    if (lids[i].StartsWith(string.Format("{0}_", cfc.lot.id)))
                    {
                        isContains = true;
                        break;
                    }
                }
                if (!isContains)
                {
                    string fName = string.Format("{0}_{1}", cfc.lot.id, cfc.id);
                    GameObject groupPreview = Instantiate(previewGroup.gameObject, previewGroup.transform.parent) as GameObject;
                    groupPreview.name = fName;
                    groupPreview.SetActive(true);
                    groupPrevs.Add(groupPreview);
                    // The thumbnail object exists at once and receives its image when the 49-pixel
                    // preview has loaded.
                    CommonHelper.RunCoroutine(cfc.lot.LoadPreviewImage(49), () =>
                    {
                        if (groupPreview != null)
                            FUtilities.SetTextureToImage(groupPreview.GetComponent<Image>(), cfc.lot.GetPreviewImage(49) as Texture2D, false);
                    });
                    count++;
                    lids.Add(fName);
                }
            }
        }
        // Second pass: members whose exact name is not yet in lids, such as the second A above,
        // get thumbnails until the count passes four.
        foreach(POPObject cfc in _f)
        {
            if(cfc.lot != null)
            {
                string fName = string.Format("{0}_{1}", cfc.lot.id, cfc.id);
                if (!lids.Contains(fName))
                {
                    // Here the thumbnail object itself is created only inside the load callback,
                    // so these appear after their images are ready.
                    CommonHelper.RunCoroutine(cfc.lot.LoadPreviewImage(49), () =>
                    {
                        GameObject groupPreview = Instantiate(previewGroup.gameObject, previewGroup.transform.parent) as GameObject;
                        groupPreview.name = fName;
                        groupPreview.SetActive(true);
                        groupPrevs.Add(groupPreview);
                        if (groupPreview != null)
                            FUtilities.SetTextureToImage(groupPreview.GetComponent<Image>(), cfc.lot.GetPreviewImage(49) as Texture2D, false);
                    });
                    count++;
                    lids.Add(fName);
                    if (count > 4)
                        return;
                }
            }
        }
    }

    //Group actions
    public void GroupSelectedObjects()
    {
        if (selectedFurniture == null || selectedFurniture.Count < 1 || !groupButton.activeSelf)
            return;
        Floor floor;
        if (!IsObjectsFromOneFloor(selectedFurniture, out floor))
            return;
        StartCoroutine(GroupSelectedObjectsIE(floor));
    }

    /// <summary>
    /// Takes the first object's floor and compares every later object's floor id with it; an empty
    /// list returns true with a null floor.
    /// </summary>
    private bool IsObjectsFromOneFloor(List<POPObject> pobjs, out Floor floor)
    {
        floor = null;
        
        foreach (POPObject po in pobjs)
        {
            if (floor == null)
                floor = po.myFloor;
            else if (floor.id != po.myFloor.id)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Builds the group over several frames: members and size first, two frames before Build3D, one
    /// more afterwards. It then opens the panel for the first member that has an instance and is
    /// not the object already clicked, and records adding, grouping and selecting as one undo step.
    /// </summary>
    IEnumerator GroupSelectedObjectsIE(Floor floor)
    {
        GroupControl grControl = floor.AddGroup();
        grControl.AddFurnitures(selectedFurniture);
        grControl.UpdateSize();
        yield return null;
        yield return null;
        grControl.Build3D();
        yield return null;
        for (int i = 0; i < selectedFurniture.Count; i++)
        {
            if (selectedFurniture[i] == null || selectedFurniture[i].instanceGO == null || selectedFurniture[i].instanceGO == MaterialSetterGUI.ClickedGO) continue;
            MultiselectManager.DeselectAll3D();
            MaterialSetterGUI.ShowMaterialForGO(selectedFurniture[i].instanceGO);
            break;
        }
        UndoRedo.InsertIntoUndoRedo(new URList(new List<ICommand>() { new URAddPOPObj(grControl), new URGroup(grControl), new URSelectObject(grControl) }));
    }

    /// <summary>
    /// Returns the objects behind the current 3D selection, skipping parts with no owner; an empty
    /// list when there is no selection list.
    /// </summary>
    List<POPObject> GetSelectedPOPObjs()
    {
        List<POPObject> popObjs = new List<POPObject>();
        if (MultiselectManager.selectedObjectsList3D == null)
        {
            return popObjs;
        }
        for(int i = 0; i < MultiselectManager.selectedObjectsList3D.Count; i++)
        {
            POPObject po = MultiselectManager.selectedObjectsList3D[i].myPObject;
            if (po == null) continue;
            popObjs.Add(po);
        }
        return popObjs;
    }


    /// <summary>
    /// true switches to the group layout (menu, caption, thumbnails) and hides the single-object
    /// caption, name, preview, favourite, catalog and light controls; false destroys the thumbnails
    /// and reverses the visibility.
    /// </summary>
    void ActivateGroupUI(bool _activate)
    {
        if(_activate == false)
        {
            for (int i = 0; i < groupPrevs.Count; i++)
                Destroy(groupPrevs[i]);
            groupPrevs = new List<GameObject>();
        }
        lotCaption.gameObject.SetActive(!_activate);
        objectName.gameObject.SetActive(!_activate);
        preview.transform.parent.gameObject.SetActive(!_activate);
        favButton.gameObject.SetActive(!_activate);
        if (_activate)
        {
            lightObject.SetActive(false);
        }
        showInCat.gameObject.SetActive(!_activate);
        groupMenu.SetActive(_activate);
        groupCaption.gameObject.SetActive(_activate);
        previewGroup.transform.parent.gameObject.SetActive(_activate);
    }

    /// <summary>
    /// Finds the row that was clicked and opens that member's own panel.
    /// </summary>
    public void EditFCFromGroup(GameObject _g)
    {
        if (_g == null || groupFurnitures.Count == 0)
            return;
        foreach(GameObject go in groupFurnitures.Keys)
        {
            if (go == _g)
            {
                MaterialSetterGUI.ShowMaterialForGO(groupFurnitures[go].instanceGO, true, false);
                break;
            }
        }
    }

    /// <summary>
    /// Opens the panel of the group that the shown member belongs to.
    /// </summary>
    public void ShowGroupForEditedFC()
    {
        if (showedPOPObj != null && showedPOPObj.inGroup && showedPOPObj.myGroup != null)
        {
            MaterialSetterGUI.ShowMaterialForGO(showedPOPObj.myGroup.instanceGO);
        }
    }

    /// <summary>
    /// Removes the member behind the clicked row. InitURState runs before the removal so GetUR can
    /// capture the change. A group left with fewer than two members is dissolved and the panel
    /// moves to the removed member; otherwise the group panel is shown again.
    /// </summary>
    public void RemoveFCFromGroup(GameObject _g)
    {
        if (_g == null || groupFurnitures.Count == 0)
            return;
        foreach(GameObject go in groupFurnitures.Keys)
        {
            if (go == _g)
            {
                POPObject tempFC = groupFurnitures[_g];
                GroupControl gr = tempFC.myGroup;
                
                gr.InitURState();
                List<ICommand> urList = new List<ICommand>();
                gr.RemoveFurniture(tempFC);
                urList.AddIfNotNull(gr.GetUR());
                if (gr.Furnitures.Count < 2)
                {
                    gr.ClearFurnitures();
                    gr.myFloor.RemoveGroup(gr);
                    // MaterialSetterGUI's selection is cleared before the next object is shown.
                    MaterialSetterGUI.handler.clickedGO = null;
                    MaterialSetterGUI.ShowMaterialForGO(tempFC.instanceGO);
                }
                else
                {
                    MaterialSetterGUI.handler.clickedGO = null;
                    MaterialSetterGUI.ShowMaterialForGO(gr.instanceGO);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Removes the shown member from its group, with the same dissolve-below-two rule as
    /// RemoveFCFromGroup, and reopens the panel on that member.
    /// </summary>
    public void RemoveEditedFCFromGroup()
    {
        if (showedPOPObj != null && showedPOPObj.inGroup && showedPOPObj.myGroup != null)
        {
            GroupControl gr = showedPOPObj.myGroup;
            gr.RemoveFurniture(showedPOPObj);
            
            if (gr.Furnitures.Count < 2)
            {
                gr.ClearFurnitures();
                gr.myFloor.RemoveGroup(gr);
            }
            MaterialSetterGUI.handler.clickedGO = null;
            MaterialSetterGUI.ShowMaterialForGO(showedPOPObj.instanceGO);
        }
    }

    public void UnGroupObject()
    {
        if(showedPOPObj != null && showedPOPObj is GroupControl)
        {
            StartCoroutine(UnGroupIE());
        }
    }

    /// <summary>
    /// Members are copied before ClearFurnitures empties the group, and the undo entry is recorded
    /// before the group is taken apart. After one frame the panel opens on the first member other
    /// than the clicked object, and all members are added to the 3D multiselection.
    /// </summary>
    IEnumerator UnGroupIE()
    {
        GroupControl gr = (showedPOPObj as GroupControl);
        if (gr == null) yield break;
        List<POPObject> fcs = new List<POPObject>();
        if (gr.Furnitures != null) fcs.AddRange(gr.Furnitures);
        if(groupPrevs != null)
        {
            for (int i = 0; i < groupPrevs.Count; i++)
                Destroy(groupPrevs[i]);
        }
        groupPrevs = new List<GameObject>();
        UndoRedo.InsertIntoUndoRedo(new URList(new ICommand[] { new URUnGroup(gr), new URRemovePOPObj(gr) }));
        
        gr.ClearFurnitures();
        gr.myFloor.RemoveGroup(gr);

        MultiselectManager.DeselectAll3D();
        yield return null;
        for (int i = 0; i < fcs.Count; i++)
        {
            if (fcs[i] == null || fcs[i].instanceGO == null || fcs[i].instanceGO == MaterialSetterGUI.ClickedGO) continue;
            MaterialSetterGUI.ShowMaterialForGO(fcs[i].instanceGO);
            break;
        }
        for (int i = 0; i < fcs.Count; i++)
        {
            MultiselectManager.AddToMultiSelect3D(fcs[i].instanceGO);
        }
    }

    /// <summary>
    /// Renames the shown object when it is a group; ignored otherwise.
    /// </summary>
    public void SetGroupName(string _s)
    {
        if (showedPOPObj != null && showedPOPObj is GroupControl)
            (showedPOPObj as GroupControl).Name = _s;
    }

    //Object
    public void OnChangeObjectName(string text)
    {
        if(showedPOPObj is UFWallsPlan)
        {
            if (clickedGO.name.Contains("_p1"))
            {
                (showedPOPObj as UFWallsPlan).namePart1 = text;
            }else if (clickedGO.name.Contains("_p2"))
            {
                (showedPOPObj as UFWallsPlan).namePart2 = text;
            }
        }
        else
            showedPOPObj.SetOption("s_customName", text);
    }

    /// <summary>
    /// Sets overrideScale for the set with this id. A lot with no set list gets a new list holding
    /// only this set. With a list, the first set whose id matches is updated, gaining a mapping if
    /// it had none; when no id matches, nothing is added.
    /// </summary>
    public void UpdateLotsSetsOverrideScaleValue(string id, bool val)
    {
        if (showedPOPObj == null || showedPOPObj.lot == null)
            return;
        if (showedPOPObj.lot.sets == null)
        {
            showedPOPObj.lot.sets = new List<SetItem>();
            SetItem _set = new SetItem();
            _set.id = id;
            _set.mapping = new ComponentMapping();
            _set.mapping.overrideScale = val;
            showedPOPObj.lot.sets.Add(_set);
            return;
        }
        for (int i = 0; i < showedPOPObj.lot.sets.Count; i++)
        {
            if (showedPOPObj.lot.sets[i].id.Equals(id))
            {
                if(showedPOPObj.lot.sets[i].mapping == null)
                {
                    showedPOPObj.lot.sets[i].mapping = new ComponentMapping();
                }
                showedPOPObj.lot.sets[i].mapping.overrideScale = val;
                break;
            }
        }
    }

    /// <summary>
    /// Copies mod.props of the material slot keyed by id into the matching set's matProps,
    /// following the same create-or-update rules as UpdateLotsSetsOverrideScaleValue; a missing
    /// slot gives an empty string.
    /// </summary>
    public void UpdateLotsSetsMaterialType(string id)
    {
        if (showedPOPObj == null || showedPOPObj.lot == null || showedPOPObj._matsOfFurniture == null)
            return;
        string matType = string.Empty;
        foreach(string k in  showedPOPObj._matsOfFurniture.Keys)
        {
            if(k == id)
            {
                matType = showedPOPObj._matsOfFurniture[id].mod.props;
            }
        }
        if (showedPOPObj.lot.sets == null)
        {
            showedPOPObj.lot.sets = new List<SetItem>();
            SetItem _set = new SetItem();
            _set.id = id;
            _set.mapping = new ComponentMapping();
            _set.mapping.matProps = matType;
            showedPOPObj.lot.sets.Add(_set);
            return;
        }
        for (int i = 0; i < showedPOPObj.lot.sets.Count; i++)
        {
            if (showedPOPObj.lot.sets[i].id.Equals(id))
            {
                if (showedPOPObj.lot.sets[i].mapping == null)
                {
                    showedPOPObj.lot.sets[i].mapping = new ComponentMapping();
                }
                showedPOPObj.lot.sets[i].mapping.matProps = matType;
                break;
            }
        }
    }

    /// <summary>
    /// Busy is raised for the duration of the upload and dropped in both callbacks; on success the
    /// shown object takes the newly created lot.
    /// </summary>
    public void OnSaveLot()
    {
        UGlobalParameters.Busy = true;
        StartCoroutine(UGlobalParameters.CurrentUser.CurrentElibrary.CreateLot((l) =>
        {
            UGlobalParameters.Busy = false;
            UITHintManager.ShowHint("Lot saved successfuly!");
            showedPOPObj.lot = l;
        }, (err) =>
        {
            UGlobalParameters.Busy = false;
        }, null, null, null, false, null, null, null, null, null, "fbx", null, "jpg", null, showedPOPObj));
    }

    public void OnSaveAsLot() //Redundant method
    {
        UITHintManager.ShowHint("Method deprecated!");
    }

    /// <summary>
    /// Runs the lot-settings save; its callbacks are empty, so no UI follows the result.
    /// </summary>
    public void SaveLotSettings()
    {
        StartCoroutine(SaveLotSettingsIE((_resp) =>
        {
        }, (_resp) =>
        {
        }));
    }

    #region LIGHT

    void UodateBorderBox(GameObject _go)
    {
        
    }
    /// <summary>
    /// True when the shown object's lot is a light; set in CreateGUI and checked by
    /// CreateLightProps.
    /// </summary>
    bool isLight;
    /// <summary>
    /// Intensity and colour come from LightSettingsData when its Type is not None. Otherwise they
    /// come from the options: the coefficient, multiplied in administrator mode by CoutSumLight,
    /// and c_LightColor, defaulting to white. Example: coefficient 0.5 with CoutSumLight 4 shows
    /// "2.00" to administrators and "0.50" to others.
    /// </summary>
    void CreateLightProps()
    {
        if(!isLight)
        {
            lightObject.SetActive(false);
            return;
        }
        lightObject.SetActive(true);
        cgLightPROObject.gameObject.SetActive(true);
        cgLightPROObject.interactable = true;

        lSet.enabled = showedPOPObj.GetOptionEnableLight();
        if (showedPOPObj.LightSettingsData != null && showedPOPObj.LightSettingsData.Type != LightSourceType.None)
        {
            lSet.lightCoef = showedPOPObj.LightSettingsData.Intensity;
            lSet.light_color = showedPOPObj.LightSettingsData.LightColor;
        }
        else
        {
            if (HiddenControlPanel.AdministaratorModeEnabled)
            {
                lSet.lightCoef = showedPOPObj.CoutSumLight() * showedPOPObj.GetOptionLightCoef();
            }
            else
            {
                lSet.lightCoef = showedPOPObj.GetOptionLightCoef();
            }
            lSet.light_color = (Color)showedPOPObj.GetOption("c_LightColor", Color.white);
        }
        // The true argument includes inactive lights, so lights switched off in the hierarchy also
        // receive the colour.
        myLights = clickedGO.GetComponentsInChildren<Light>(true);
        for (int i = 0; i < myLights.Length; i++)
        {
            myLights[i].color = lSet.light_color;
        }
        lightIntensity.text = lSet.lightCoef.ToString("f2");

        lightColor.targetGraphic.color = lSet.light_color;

        if (lSet.enabled)
        {
            t_lightEnabled.isOn = true;
        }
        else
        {
            t_lightDisabled.isOn = true;
        }
    }
    /// <summary>
    /// Empty or non-numeric input is ignored. In administrator mode without LightSettingsData the
    /// typed value is divided by CoutSumLight, the inverse of CreateLightProps: typing 2 with
    /// CoutSumLight 4 stores 0.5. The value is then applied to every selected light object.
    /// </summary>
    public void SetLightIntensity(string _val)
    {
        if (string.IsNullOrEmpty(_val))
            return;
        float lightValue = 0f;
        if (!float.TryParse(_val, out lightValue))
            return;
        if (showedPOPObj.LightSettingsData != null && showedPOPObj.LightSettingsData.Type != LightSourceType.None)
        {
            showedPOPObj.LightSettingsData.Intensity = lightValue;
        }
        else
        {
            if (HiddenControlPanel.AdministaratorModeEnabled)
            {
                showedPOPObj.SetOptionLightCoef(lightValue / (showedPOPObj.CoutSumLight()));
                HiddenControlPanel.handler.OnImportLight();
            }
            else
            {
                showedPOPObj.SetOptionLightCoef(lightValue);
            }
        }
        if (MultiselectManager.HasSelected3D)
        {
            MultiselectManager.ApplyForAll3D((g) =>
            {
                SurfacedObject so = g.myPObject as SurfacedObject;
                if (IsLotIsLight(so))
                {
                    if (so.LightSettingsData != null && so.LightSettingsData.Type != LightSourceType.None)
                    {
                        so.LightSettingsData.Intensity = lightValue;
                    }
                    else
                    {
                        if (HiddenControlPanel.AdministaratorModeEnabled)
                        {
                            so.SetOptionLightCoef(so.CoutSumLight() / lightValue);
                        }
                        else
                        {
                            so.SetOptionLightCoef(lightValue);
                        }
                    }
                }
            });
        }
    }
    /// <summary>
    /// True only for a non-null object whose lot is a light.
    /// </summary>
    bool IsLotIsLight(POPObject po)
    {
        return po != null && po.lot != null && po.lot.IsLight;
    }
    /// <summary>
    /// Handler for the "off" toggle; acting only when it turns on keeps the toggle pair from firing
    /// the change twice.
    /// </summary>
    public void DisableLight(bool _val)
    {
        if(_val)
        {
            EnableLight(false);
        }
    }
    /// <summary>
    /// Handler for the "on" toggle; acts only when it turns on, mirroring DisableLight.
    /// </summary>
    public void OnEnableLight(bool _val)
    {
        if(_val)
        {
            EnableLight(true);
        }
    }
    /// <summary>
    /// Stores the on/off state on the shown light and its halos, then applies the same state to
    /// every selected light object.
    /// </summary>
    public void EnableLight(bool _val)
    {
        if (IsLotIsLight(showedPOPObj))
        {
            lSet.enabled = _val;
            showedPOPObj.SetOptionEnableLight(lSet.enabled);
            EnableAllHalo(showedPOPObj.instanceGO, lSet.enabled);
            if (MultiselectManager.HasSelected3D)
            {
                MultiselectManager.ApplyForAll3D((g) =>
                {
                    POPObject po = g.myPObject;
                    if (IsLotIsLight(po))
                    {
                        (po as SurfacedObject).SetOptionEnableLight(lSet.enabled);
                        EnableAllHalo(g.gameObject, lSet.enabled);
                    }
                });
            }
        }
    }
    /// <summary>
    /// Reaches only the direct children of go, since enumerating a Transform yields its immediate
    /// children; the Halo component is looked up by type name and switched as a Behaviour.
    /// </summary>
    void EnableAllHalo(GameObject go, bool en)
    {
        if (go == null) return;
        foreach(Transform t in go.transform)
        {
            Behaviour m = t.gameObject.GetComponent("Halo") as Behaviour;
            if (m != null)
                m.enabled = en;
        }
    }
    /// <summary>
    /// The first callback only previews the picked colour on the swatch. The second, on
    /// confirmation, stores c_LightColor, asks the object to apply it, recolours the cached lights,
    /// and repeats this for selected furniture whose lot is of the Light type.
    /// </summary>
    public void ChangeColor(Image _im)
    {
        POPColorChooser.CreateColorChooser(_im.color, (Color _c) =>
        {
            if (_im == null)
                return;
            _im.color = _c;
        }, () =>
        {
            if (showedPOPObj == null || _im == null)
                return;
            Color _c = _im.color;
            showedPOPObj.SetOption("c_LightColor", _c);
            showedPOPObj.SendMessage("ApplyLightColor", SendMessageOptions.DontRequireReceiver);
            if(myLights != null)
            {
                for (int i = 0; i < myLights.Length; i++)
                {
                    myLights[i].color = _c;
                }
            }
            if(MultiselectManager.HasSelected3D)
            {
                MultiselectManager.ApplyForAll3D((g) =>
                {
                    FurnitureControl fc = g.GetComponent<FurnitureControl>();
                    if (fc != null && fc.lot.type == CatalogType.Light)
                    {
                        fc.SetOption("c_LightColor", _c);
                        fc.SendMessage("ApplyLightColor", SendMessageOptions.DontRequireReceiver);
                        Light[] light = clickedGO.GetComponentsInChildren<Light>(true);
                        for (int i = 0; i < light.Length; i++)
                        {
                            light[i].color = _c;
                        }
                     }
                });
            }
        }, false, null, null);
    }
    #endregion

    #region OPTIONS

    /// <summary>
    /// Shown only when the builder provides a tabletop-height object with captions.
    /// </summary>
    void CreateTableTopHeight()
    {
        if (furBuilder == null)
            return;
        if (furBuilder.tabletopHeightObj == null)
            return;
        if (furBuilder.tabletopHeightObj.captions == null)
            return;
        tableTopObject.gameObject.SetActive(true);
        tableTopObject.transform.SetAsLastSibling();
        tableTopObject.SetupStartData(this, furBuilder.tabletopHeightObj);
    }
    /// <summary>
    /// i indexes the builder's height list; the index is stored in i_TabletopHeight, the geometry
    /// is rebuilt, and the height value goes into the spec data.
    /// </summary>
    public void OnChangeTableTopHeight(int i)
    {
        if (!(showedPOPObj is FurnitureControl))
        {
            UITHintManager.ShowHint("This action is not possible with this object.");
            return;
        }
        furBuilder.tabletopHeightObj.idxOfHeight = i;
        showedPOPObj.SetOption("i_TabletopHeight", i);
        furBuilder.tabletopHeightObj.ApplyHeight(furBuilder.gameObject, true);
        (showedPOPObj as FurnitureControl).UpdateCompositeSpecData("socleHeight", furBuilder.tabletopHeightObj.heights[i]);
    }

    /// <summary>
    /// Shown only when the builder provides box-width values with captions; the change callback is
    /// passed in explicitly.
    /// </summary>
    void CreateBoxWidthUI()
    {
        if (furBuilder.boxWidth == null || furBuilder.boxWidth.captions == null)
            return;

        boxWidthGUI.gameObject.SetActive(true);
        boxWidthGUI.transform.SetAsLastSibling();
        boxWidthGUI.SetupStartData(this, furBuilder.boxWidth, OnChangeBoxWidth);
    }
    /// <summary>
    /// Stores the width index in i_BoxWidth, rebuilds, records the spec value, and then sets the
    /// root's X scale to the chosen value, so the width option drives the scale directly. Example:
    /// a CurrentValue of 1.2 gives localScale.x = 1.2.
    /// </summary>
    public void OnChangeBoxWidth(int i)
    {
        if (!(showedPOPObj is FurnitureControl))
        {
            UITHintManager.ShowHint("This action is not possible with this object.");
            return;
        }
        furBuilder.boxWidth.idxOfCurrVal = i;
        showedPOPObj.SetOption("i_BoxWidth", i);
        furBuilder.boxWidth.ApplyValue(furBuilder.gameObject, true);
        (showedPOPObj as FurnitureControl).UpdateCompositeSpecData("boxWidth", furBuilder.boxWidth.values[i]);
        showedPOPObj.transform.localScale = new Vector3(furBuilder.boxWidth.CurrentValue, showedPOPObj.transform.localScale.y, showedPOPObj.transform.localScale.z);
    }

    void CreateBoxHeightUI()
    {
        if (furBuilder.boxHeight == null || furBuilder.boxHeight.captions == null)
            return;

        boxHeightGUI.gameObject.SetActive(true);
        boxHeightGUI.transform.SetAsLastSibling();
        boxHeightGUI.SetupStartData(this, furBuilder.boxHeight, OnChangeBoxHeight);
    }
    /// <summary>
    /// Same pattern as OnChangeBoxWidth, on the Y scale with option i_BoxHeight.
    /// </summary>
    public void OnChangeBoxHeight(int i)
    {
        if (!(showedPOPObj is FurnitureControl))
        {
            UITHintManager.ShowHint("This action is not possible with this object.");
            return;
        }
        furBuilder.boxHeight.idxOfCurrVal = i;
        showedPOPObj.SetOption("i_BoxHeight", i);
        furBuilder.boxHeight.ApplyValue(furBuilder.gameObject, true);
        (showedPOPObj as FurnitureControl).UpdateCompositeSpecData("boxHeight", furBuilder.boxHeight.values[i]);
        showedPOPObj.transform.localScale = new Vector3(showedPOPObj.transform.localScale.x, furBuilder.boxHeight.CurrentValue, showedPOPObj.transform.localScale.z);
    }

    void CreateBoxDepthUI()
    {
        if (furBuilder.boxDepth == null || furBuilder.boxDepth.captions == null)
            return;

        boxDepthGUI.gameObject.SetActive(true);
        boxDepthGUI.transform.SetAsLastSibling();
        boxDepthGUI.SetupStartData(this, furBuilder.boxDepth, OnChangeBoxDepth);
    }
    /// <summary>
    /// Same pattern as OnChangeBoxWidth, on the Z scale with option i_BoxDepth.
    /// </summary>
    public void OnChangeBoxDepth(int i)
    {
        if (!(showedPOPObj is FurnitureControl))
        {
            UITHintManager.ShowHint("This action is not possible with this object.");
            return;
        }
        furBuilder.boxDepth.idxOfCurrVal = i;
        showedPOPObj.SetOption("i_BoxDepth", i);
        furBuilder.boxDepth.ApplyValue(furBuilder.gameObject, true);
        (showedPOPObj as FurnitureControl).UpdateCompositeSpecData("boxDepth", furBuilder.boxDepth.values[i]);
        showedPOPObj.transform.localScale = new Vector3(showedPOPObj.transform.localScale.x, showedPOPObj.transform.localScale.y, furBuilder.boxDepth.CurrentValue);
    }

    /// <summary>
    /// Unlike the other Create* methods, only the builder is checked here, not its socle object or
    /// captions.
    /// </summary>
    void CreateSocleHeight()
    {
        if (furBuilder == null)
            return;
        
        socleHeightObject.gameObject.SetActive(true);
        socleHeightObject.transform.SetAsLastSibling();
        socleHeightObject.SetupStartData(this, furBuilder.socleHeightObj);
    }
    /// <summary>
    /// After the socle index is applied, the over-floor field is refreshed from clickedGO's local
    /// Y.
    /// </summary>
    public void OnChangeSocleHeight(int i)
    {
        if (!(showedPOPObj is FurnitureControl))
        {
            UITHintManager.ShowHint("This action is not possible with this object.");
            return;
        }

        furBuilder.socleHeightObj.idxOfHeight = i;
        showedPOPObj.SetOption("i_SocleHeight", i);
        furBuilder.socleHeightObj.ApplyHeight(furBuilder.gameObject, true);

        (showedPOPObj as FurnitureControl).UpdateCompositeSpecData("socleHeight", furBuilder.socleHeightObj.shifts[i]);
        overfloor.text = clickedGO.transform.localPosition.y.ToString("0.##");
    }

    void CreateShiftPaz()
    {
        if (furBuilder == null || furBuilder.shiftPazObj == null || furBuilder.shiftPazObj.captions == null)
            return;
        shiftPazObject.gameObject.SetActive(true);
        shiftPazObject.transform.SetAsLastSibling();
        shiftPazObject.SetupStartData(this, furBuilder.shiftPazObj);
    }
    /// <summary>
    /// Stores the index and spec value only; no geometry is rebuilt by this handler.
    /// </summary>
    public void OnChangeShiftPaz(int i)
    {
        if (!(showedPOPObj is FurnitureControl))
        {
            UITHintManager.ShowHint("This action is not possible with this object.");
            return;
        }
        furBuilder.shiftPazObj.idxOfShift = i;
        showedPOPObj.SetOption("i_ShiftPaz", i);
        (showedPOPObj as FurnitureControl).UpdateCompositeSpecData("shiftPaz", furBuilder.shiftPazObj.values[i]);
    }
    #endregion


    /// <summary>
    /// Element rows come from one of two sources: msg.elementGroups when the object has a builder,
    /// or else the lot's ReplaceableElement modifier entries.
    /// </summary>
    public void UpdateElements()
    {
        if(furBuilder != null && msg.elementGroups != null && msg.elementGroups.Count > 0)
        {
            for(int i = 0; i < msg.elementGroups.Count; i++)
            {
                GameObject elementItem = GameObject.Instantiate(groupElementPrefab) as GameObject;
                elementItem.SetActive(true);
                elementItem.transform.SetParent(groupElementPrefab.transform.parent, false);
                GroupElementGUI containerGUI = elementItem.GetComponent<GroupElementGUI>();
                if (containerGUI != null)
                {
                    containers.Add(containerGUI);
                }
                else
                {
                    Destroy(elementItem);
                }
            }
        }
        else if(showedPOPObj != null && showedPOPObj.lot != null && showedPOPObj.lot.HasModifier("ReplaceableElement"))
        {
            // Each modifier value is a JSON object; undecodable ones are skipped, and the rest are
            // ordered by "order" (missing counts as 0 and fractions are truncated, so orders 2, 0
            // and 1.7 become 0, 1, 2).
            List<string> dummyModElements = showedPOPObj.lot.Get2DModifierValues("ReplaceableElement");
            if (dummyModElements != null)
            {
                List<Hashtable> replacableElements = new List<Hashtable>();
                for(int i = 0;i< dummyModElements.Count; i++)
                {
                    Hashtable h = JSON.JsonDecodeH(dummyModElements[i]);
                    if(h != null)
                    {
                        replacableElements.Add(h);
                    }
                }
                replacableElements.Sort((a, b) => 
                {
                    int orderA = (int)CUtility.TryGetFloat(a, "order", 0);
                    int orderB = (int)CUtility.TryGetFloat(b, "order", 0);
                    return orderA.CompareTo(orderB);
                });
                for (int i = 0; i< replacableElements.Count; i++)
                {
                    Hashtable resObj = replacableElements[i];
                    // A row is created only for entries with a type and a dumName whose
                    // s_re<dumName> option names a lot that the catalog can resolve.
                    if (!string.IsNullOrEmpty(CUtility.TryGetValue(resObj, "type", string.Empty).ToString()))
                    {
                        string dumName = CUtility.TryGetValue(resObj, "dumName", string.Empty).ToString();
                        if (!string.IsNullOrEmpty(dumName))
                        {
                            string lotId = showedPOPObj.GetOption(string.Format("s_re{0}", dumName), string.Empty).ToString();
                            if(!string.IsNullOrEmpty(lotId) && CatalogObjectStatic.GetLotById(lotId) != null)
                            {
                                GameObject elementItem = GameObject.Instantiate(groupElementPrefab) as GameObject;
                                elementItem.SetActive(true);
                                elementItem.transform.SetParent(groupElementPrefab.transform.parent, false);
                                GroupElementGUI containerGUI = elementItem.GetComponent<GroupElementGUI>();
                                if (containerGUI != null)
                                {
                                    containers.Add(containerGUI);
                                }
                                else
                                {
                                    Destroy(elementItem);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A second call while the balloon is open closes it.
    /// </summary>
    public void OpenElementsBaloon(GroupElementGUI geg)
    {
        if (elementsBaloon.gameObject.activeSelf)
        {
            elementsBaloon.gameObject.SetActive(false);
            return;
        }
        // For sub-furniture the saved ids from s_SelectedFiltersFor_<dumName> are split at commas,
        // skipping those starting with "f_", before the method returns.
        if(geg.isSubFurniture)
        {
            UGlobalParameters.Busy = true;
            List<string> selLots = null;
            if (showedPOPObj.HasOption(string.Format("s_SelectedFiltersFor_{0}", geg.dumName)))
            {
                selLots = new List<string>();
                string spliterVals = showedPOPObj.GetOption(string.Format("s_SelectedFiltersFor_{0}", geg.dumName), string.Empty).ToString();
                if (!string.IsNullOrEmpty(spliterVals))
                {
                    string[] ids = spliterVals.Split(',');
                    for(int i = 0; i < ids.Length; i++)
                    {
                        if (!ids[i].StartsWith("f_"))
                        {
                            selLots.Add(ids[i]);
                        }
                    }
                }
            }
            return;
        }
        elementsBaloon.gameObject.SetActive(true);
        elementsBaloon.CreateBaloon(geg, () =>
        {
            
        });
    }

    /// <summary>
    /// Entries shown in the sub-furniture list; OnSubFurnFiltersOrSelectChange reads their ticks.
    /// </summary>
    LotElement[] subFurnLEs;
    /// <summary>
    /// Slot name the current sub-furniture list belongs to; used as the option suffix when saving
    /// and when placing a chosen lot.
    /// </summary>
    string clickedSubFurnDumName = string.Empty;
    /// <summary>
    /// Guards OnSubFurnFiltersOrSelectChange: it is false while the list is built, so ticks set
    /// programmatically are not written back.
    /// </summary>
    bool isInit = false;
    /// <summary>
    /// Shows the candidate lots for one sub-furniture slot with the panel locked until the list
    /// closes; a non-null defLot adds a callback that picks it.
    /// </summary>
    void DisplaySubLots(List<Lot> lots, string dumName, List<string> selLots)
    {
        isInit = false;
        Debug.Log("sub lots " + (lots == null ? 0 : lots.Count));
        if (lots == null || lots.Count <= 0)
            return;
        cg = gameObject.GetComponent<CanvasGroup>();
        if(cg != null)
        {
            cg.interactable = false;
        }
        clickedSubFurnDumName = dumName;
        if (lastDisplayedlots == null)
            lastDisplayedlots = new List<LotElement>();
        else
            lastDisplayedlots.Clear();
       
        bool isSystemFilter = true;
        if (defLot == null)
        {
            subFurnLEs = LotsDisplayGUI.DisplayLots(lots, null, isSystemFilter, (s) =>
            {
                if (cg != null)
                    cg.interactable = true;
            }, OnSubFurnLotClick, null, OnSubFurnFiltersOrSelectChange);
        }
        else
        {
            subFurnLEs = LotsDisplayGUI.DisplayLots(lots, null, isSystemFilter, (s) =>
            {
                if (cg != null)
                    cg.interactable = true;
            }, OnSubFurnLotClick, () =>
            {
                OnSubFurnLotClick(defLot);
            }, OnSubFurnFiltersOrSelectChange);
        }

        // In MasterInMasterProject mode each entry gets a visible select toggle, pre-ticked from
        // selLots, and isInit turns true only after all of them are set up.
        if (UGlobalParameters.MasterInMasterProject)
        {
            for (int i = 0; i < subFurnLEs.Length; i++)
            {
                if (subFurnLEs[i].selectToggle == null)
                    continue;
                subFurnLEs[i].selectToggle.gameObject.SetActive(true);
                if(selLots != null)
                {
                    subFurnLEs[i].selectToggle.SetValue(selLots.Contains(subFurnLEs[i].myLot.id));
                }
                subFurnLEs[i].OnToogleSelectChange = (lotId, sel) =>
                {
                    OnSubFurnFiltersOrSelectChange(string.Empty);
                };
            }
            isInit = true;
        }
    }

    /// <summary>
    /// Only doors place a chosen sub-furniture lot; the pick is ignored for other objects.
    /// </summary>
    private void OnSubFurnLotClick(Lot l)
    {
        if(showedPOPObj is UFDoor)
        {
            (showedPOPObj as UFDoor).SetupSubFurniture(clickedSubFurnDumName, l, null);
        }
    }

    /// <summary>
    /// Joins the ids of ticked entries with commas and stores them in
    /// s_SelectedLotsFor_&lt;slot&gt;. Example: entries 0 and 2 ticked with ids "a" and "c" give
    /// "a,c".
    /// </summary>
    private void OnSubFurnFiltersOrSelectChange(string fils)
    {
        if (!isInit) return;
        if (subFurnLEs != null)
        {
            string lotIdsForSave = string.Empty;
            for (int i = 0; i < subFurnLEs.Length; i++)
            {
                if (subFurnLEs[i].selectToggle != null && subFurnLEs[i].selectToggle.isOn)
                {
                    lotIdsForSave += string.Format("{0}{1}", i > 0 ? "," : string.Empty, subFurnLEs[i].myLot.id);
                }
            }
            showedPOPObj.SetOption(string.Format("s_SelectedLotsFor_{0}", clickedSubFurnDumName), lotIdsForSave);
        }
    }

    //-------- spec notes
    public void UpdateSpecialNotes()
    {
        if(furBuilder != null && furBuilder.specialNotesObj != null)
        {
            for (int i = 0; i < furBuilder.specialNotesObj.captions.Length; i++)
            {
                GameObject noteToggle = GameObject.Instantiate(specialNoteTogglePrefab) as GameObject;
                noteToggle.SetActive(true);
                if (!specialNoteTogglePrefab.transform.parent.gameObject.activeSelf)
                    specialNoteTogglePrefab.transform.parent.gameObject.SetActive(true);
                noteToggle.transform.SetParent(specialNoteTogglePrefab.transform.parent, false);
                SpecialNoteObject containerGUI = noteToggle.GetComponent<SpecialNoteObject>();
                if (containerGUI != null)
                {
                    containerGUI.SetMyObj(furBuilder.specialNotesObj.captions[i].text, furBuilder.specialNotesObj.values[i], this);
                    containers.Add(containerGUI);
                }
                else
                {
                    Destroy(noteToggle);
                }
            }
        }
    }
    /// <summary>
    /// Every note whose caption equals _cap takes the new value. The mask is saved in
    /// i_SpecialNotesMask and the notes are applied; the "koncevoy" spec entry is reset to "0" and
    /// set to the note value if any note is on.
    /// </summary>
    public void OnChangeSpecialNote(string _cap, bool _val)
    {
        if (!(showedPOPObj is FurnitureControl))
        {
            UITHintManager.ShowHint("This action is not possible with this object.");
            return;
        }
        bool haschanged = false;
        for (int i = 0; i < furBuilder.specialNotesObj.captions.Length; i++)
        {
            if (_cap.Equals(furBuilder.specialNotesObj.captions[i].text))
            {
                furBuilder.specialNotesObj.values[i] = _val;
                haschanged = true;
            }
        }
        if (!haschanged)
            return;

        showedPOPObj.SetOption("i_SpecialNotesMask", furBuilder.specialNotesObj.GetMask());
        furBuilder.specialNotesObj.AppliNotes(furBuilder.gameObject);
        (showedPOPObj as FurnitureControl).UpdateCompositeSpecData("koncevoy", "0");
        for (int i = 0; i < furBuilder.specialNotesObj.values.Length; i++)
        {
            if (furBuilder.specialNotesObj.values[i])
            {
                (showedPOPObj as FurnitureControl).UpdateCompositeSpecData("koncevoy", (showedPOPObj as FurnitureControl).specialNotesObj.val);
                break;
            }
        }
    }
    //==========
    void Update()
    {
        if (this.enabled)
        {
            if (lastScreenSize.x != Screen.width || lastScreenSize.y != Screen.height || lastContentHeight != contentRect.sizeDelta.y)
            {
                CountContentRect();
            }
        }

        showedPOPObj.DrawGizmos();
    }

    float lastContentHeight = 0;
    /// <summary>
    /// Caps the visible clip height at the space above the clip's position in unscaled units.
    /// Example: position y 600 with lossy scale 1.5 gives 400; content of 520 is clipped to 400 and
    /// scrolls, while content of 300 gets 300.
    /// </summary>
    public void CountContentRect()
    {
        lastScreenSize = new Vector2(Screen.width, Screen.height);
        RectTransform clipRect = contentRect.parent as RectTransform;
       clipRect.sizeDelta = new Vector2(clipRect.sizeDelta.x, Mathf.Min(clipRect.position.y / clipRect.lossyScale.y, contentRect.sizeDelta.y));
        lastContentHeight = contentRect.sizeDelta.y;
    }

    //Matz
    void Clear()
    {
        if (containers != null)
        {
            for (int i = 0; i < containers.Count; i++)
            {
                Destroy(containers[i].gameObject);
            }
            containers.Clear();
        }
    }

    /// <summary>
    /// Refreshes the numeric fields from the transform and Size. For roofs, height and rise come
    /// from the roof, and which of the two is editable follows its mode: a model roof locks both, a
    /// fixed tilt angle allows only the rise, otherwise only the height is editable.
    /// </summary>
    public void UpdateOptionStrings()
    {
        if (clickedGO == null || showedPOPObj == null)
            return;
        overfloor.text = FUtilities.FloatToString(clickedGO.transform.localPosition.y);
        Vector3 curSize = showedPOPObj.Size;
        height.text = FUtilities.FloatToString(curSize.y);
        rotatoin.text = clickedGO.transform.eulerAngles.y.ToString("0.##");
        width.text = FUtilities.FloatToString(curSize.x);
        length.text = FUtilities.FloatToString(curSize.z);
        RoofObject r = showedPOPObj as RoofObject;
        if (r != null)
        {
            SetCGOrObjectEnabled(height.transform.parent.parent.gameObject, true, true);
            height.text = FUtilities.FloatToString(r.getHeight);

            SetCGOrObjectEnabled(riseInput.transform.parent.parent.gameObject, true, true);
            riseInput.SetText(r.tilt_angle.ToString("0.##"));
            fixRiseAngle.SetValue(r.fixTiltAngle);

            if (r.type == RoofObject.RoofType.model)
            {
                CUtility.SetMyCanvasGroupInteractable(height, false, 1f);
                CUtility.SetMyCanvasGroupInteractable(riseInput, false, 1f);
            }else if (r.fixTiltAngle)
            {
                CUtility.SetMyCanvasGroupInteractable(height, false, 1f);
                CUtility.SetMyCanvasGroupInteractable(riseInput, true, 1f);
            }else
            {
                CUtility.SetMyCanvasGroupInteractable(height, true, 1f);
                CUtility.SetMyCanvasGroupInteractable(riseInput, false, 1f);
            }
        }
    }
    //Mats
    /// <summary>
    /// Обновить данные о площади фабрики
    /// </summary>
    /// <param name="id">ид фабрики</param>
    public void UpdateAreaFor(string id)
    {
        // Only the first MatContGUI whose slot id equals id is refreshed.
        for(int i = 0; i < containers.Count; i++)
        {
            MatContGUI cont = containers[i].GetComponent<MatContGUI>();
            if (cont == null) continue;
            if (cont.cmc.mmConfig.id != id)
                continue;
            cont.UpdateSetupedLotCaption();
            break;
        }
    }

    /// <summary>
    /// Reconciles material rows with msg.mats. Example: rows exist for slots A and B and the slots
    /// are now A and C; A is reused, C is created, B is destroyed.
    /// </summary>
    public void UpdateMats()
    {
        if (msg != null)
            msg.UpdateMats();
        
        if(containers == null)
        {
            containers = new List<MonoBehaviour>();
        }
        Lot curLot = null;
        if(showedPOPObj != null)
        {
            curLot = showedPOPObj.lot;
        }
        // Starts as a copy of all rows; every reused MatContGUI is taken out, so what remains is
        // destroyed afterwards, including all non-material rows.
        List<MonoBehaviour> containersForRemove = new List<MonoBehaviour>();
        containersForRemove.AddRange(containers);
        if(msg != null && msg.mats != null)
        {
            foreach(ChangeMatContainer on in msg.mats)
            {
                // Lots that use only sets show a set row instead of a material row for slots whose
                // set lists lot ids.
                if(curLot != null && curLot.useOnlySets)
                {
                    SetItem _set = curLot.GetSetById(on.mmConfig.id);
                    if(_set != null && _set.lotids != null && _set.lotids.Count > 0)
                    {
                        CreateSetsContainer(_set, on);
                        continue;
                    }
                }
                bool alreadyCreated = false;
                for(int j = 0; j < containersForRemove.Count; j++)
                {
                    MatContGUI cont = containersForRemove[j] as MatContGUI;
                    if (cont == null) continue;
                    if (cont.cmc.mmConfig.id.Equals(on.mmConfig.id))
                    {
                        cont.SetupMatContainer(on);
                        containersForRemove.RemoveAt(j);
                        alreadyCreated = true;
                        break;
                    }
                }
                if (alreadyCreated) continue;
                GameObject matContItem = GameObject.Instantiate(MatConGUIPrefab) as GameObject;
                matContItem.SetActive(true);
                if(cgMats == null)
                {
                    matContItem.transform.SetParent(MatConGUIPrefab.transform.parent, false);
                }else
                {
                    matContItem.transform.SetParent(cgMats.transform, false);
                }
                MatContGUI containerGUI = matContItem.GetComponent<MatContGUI>();
                if (containerGUI != null)
                {
                    containerGUI.SetupMatContainer(on);
                    containers.Add(containerGUI);
                }else
                {
                    Destroy(matContItem);
                }
            }
        }
        //RemoveOld
        for (int i = 0; i < containersForRemove.Count; i++)
        {
            // Rows are removed from containers as well as destroyed, so later lookups do not meet
            // destroyed rows.
            containers.Remove(containersForRemove[i]);
            Destroy(containersForRemove[i].gameObject);
        }
        //LOCK
        if(showedPOPObj != null)
        {
            // b_DisableCustomization locks the material rows and the reset button.
            bool lockCust = showedPOPObj.GetOption("b_DisableCustomization", false);
            if (cgMats != null)
            {
                cgMats.interactable = !lockCust;
            }
            resetButton.interactable = !lockCust;
        }
        //Hide if empty
        if (cgMats != null)
            CommonHelper.WaitForFrame(() => { cgMats.gameObject.SetActive(cgMats.transform.childCount > 1); });

        // The empty check on cgMats above waits one frame because Destroy takes effect only at the
        // end of the frame, so rows removed this pass are no longer counted. Element rows, special
        // notes and dropdown ordering are rebuilt after the material rows.
        UpdateElements();
        UpdateSpecialNotes();
        UpdateToggleGroups();
        if(ShapesUI.handler.shapeMenu.gameObject.activeInHierarchy)
        {
            ShapesUI.handler.shapeMenu.GetMatType();
        }
    }

    /// <summary>
    /// Matches by substring and returns the first hit, so "wood" finds a row whose id is
    /// "wood_top".
    /// </summary>
    public MatContGUI GetContainerObject(string _matid)
    {
        if (containers == null)
            return null;
        for(int i = 0; i < containers.Count; i++)
        {
            if (!(containers[i] is MatContGUI))
                continue;
            if ((containers[i] as MatContGUI).cmc.mmConfig.id.Contains(_matid))
                return containers[i] as MatContGUI;
        }
        return null;
    }

    /// <summary>
    /// Puts a detached row back under the material parent, at the sibling index equal to its
    /// position in containers.
    /// </summary>
    public void ReturnMatContToParent(GameObject g)
    {
        if (g == null)
            return;
        if (cgMats == null)
        {
            g.transform.SetParent(MatConGUIPrefab.transform.parent, false);
        }
        else
        {
            g.transform.SetParent(cgMats.transform, false);
        }
        MatContGUI containerGUI = g.GetComponent<MatContGUI>();
        if(containerGUI != null)
        {
            g.transform.SetSiblingIndex(containers.IndexOf(containerGUI));
        }
    }

     /// <summary>
     /// Set rows report back to this panel through matGUI.
     /// </summary>
     void CreateSetsContainer(SetItem _s, ChangeMatContainer _cmc)
    {
        GameObject setItem = GameObject.Instantiate(setPrefab) as GameObject;
        setItem.SetActive(true);
        setItem.transform.SetParent(setPrefab.transform.parent, false);
        SetItemGUI containerGUI = setItem.GetComponent<SetItemGUI>();
        if (containerGUI != null)
        {
            containerGUI.matGUI = this;
            containerGUI.SetupItem(_s, _cmc);
            containers.Add(containerGUI);
        }
        else
        {
            Destroy(setItem);
        }
    }

    /// <summary>
    /// Moves each active dropdown to the end, in a fixed order, so the dropdowns stay below rows
    /// that UpdateMats has just added.
    /// </summary>
    void UpdateToggleGroups()
    {
       if(tableTopObject.gameObject.activeSelf)
        {
            tableTopObject.transform.SetAsLastSibling();
        }
        if (socleHeightObject.gameObject.activeSelf)
        {
            socleHeightObject.transform.SetAsLastSibling();
        }
        if (shiftPazObject.gameObject.activeSelf)
        {
            shiftPazObject.transform.SetAsLastSibling();
        }
        if (boxWidthGUI.gameObject.activeSelf)
        {
            boxWidthGUI.transform.SetAsLastSibling();
        }
        if (boxHeightGUI.gameObject.activeSelf)
        {
            boxHeightGUI.transform.SetAsLastSibling();
        }
        if (boxDepthGUI.gameObject.activeSelf)
        {
            boxDepthGUI.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Fills and enables the numeric fields from the lot's modifiers; groups, walls and objects
    /// without a lot are skipped.
    /// </summary>
    void SetStartOptionsData(POPObject _p)
    {
        Lot l = _p.lot;
        if (l == null || _p is GroupControl || _p is UFWallsPlan)
            return;
        // Doors and windows count as holes by lot type; their fields show hole values and stay
        // read-only.
        bool isHole = false;
        UFHole hole = null;
        // Real size of the object from its transform, used for the height, width and length fields
        // of non-holes.
        Vector3 curSize = ResizeOption.GetRealSize(_p.transform);
        if (l.type == CatalogType.Doors || l.type == CatalogType.Windows)
        {
            hole = _p as UFHole;
            isHole = true;
        }
        // With COverFloorControl, non-holes get an editable field showing
        // FurnitureControl.overFloor, or local Y for other objects. Without it, non-holes show
        // local Y read-only, and holes keep the hidden state set by DisableOptions.
        if (l.HasModifier("COverFloorControl"))
        {
            if (isHole)
            {
                SetCGOrObjectEnabled(overfloor.transform.parent.parent.gameObject, false, true);
                overfloor.text = FUtilities.FloatToString(hole.over_floor);
            }
            else
            {
                var furniture = showedPOPObj as FurnitureControl;
                SetCGOrObjectEnabled(overfloor.transform.parent.parent.gameObject, true, true);
                overfloor.text = FUtilities.FloatToString(furniture != null ? furniture.overFloor : clickedGO.transform.localPosition.y);
            }
        }
        else if (!isHole)
        {
            overfloor.text = FUtilities.FloatToString(clickedGO.transform.localPosition.y);
            SetCGOrObjectEnabled(overfloor.transform.parent.parent.gameObject, false, true);
        }

        // With CHeightOption, holes and AdvContour objects show height read-only and others can
        // edit it; without it, non-holes show height read-only.
        if (l.HasModifier("CHeightOption"))
        {
            if (isHole)
            {
                SetCGOrObjectEnabled(height.transform.parent.parent.gameObject, false, true);
                height.text = FUtilities.FloatToString(hole.height);
            }
            else if (_p is AdvContour)
            {
                SetCGOrObjectEnabled(height.transform.parent.parent.gameObject, false, true);
                height.text = FUtilities.FloatToString(curSize.y);
            }
            else
            {
                SetCGOrObjectEnabled(height.transform.parent.parent.gameObject, true, true);
                height.text = FUtilities.FloatToString(curSize.y);
            }
        }
        else if (!isHole)
        {
            height.text = FUtilities.FloatToString(curSize.y);
            SetCGOrObjectEnabled(height.transform.parent.parent.gameObject, false, true);
        }

        // Rotation is hidden for holes; with RotateOption it is editable, otherwise shown
        // read-only.
        if (l.HasModifier("RotateOption"))
        {
            if (isHole)
            {
                SetCGOrObjectEnabled(rotatoin.transform.parent.parent.gameObject, false, false);
            }
            else
            {
                SetCGOrObjectEnabled(rotatoin.transform.parent.parent.gameObject, true, true);
                rotatoin.text = clickedGO.transform.eulerAngles.y.ToString("0.##");
            }
        }
        else if (!isHole)
        {
            rotatoin.text = clickedGO.transform.eulerAngles.y.ToString("0.##");
            SetCGOrObjectEnabled(rotatoin.transform.parent.parent.gameObject, false, true);
        }

        // With ResizeOption, holes show their width read-only and hide length, while others edit
        // both; without it, non-holes show both read-only.
        if (l.HasModifier("ResizeOption"))
        {
            if (isHole)
            {
                SetCGOrObjectEnabled(width.transform.parent.parent.gameObject, false, true);
                width.text = FUtilities.FloatToString(hole.width);
                SetCGOrObjectEnabled(length.transform.parent.parent.gameObject, false, false);
            }
            else
            {
                SetCGOrObjectEnabled(width.transform.parent.parent.gameObject, true, true);
                width.text = FUtilities.FloatToString(curSize.x);
                SetCGOrObjectEnabled(length.transform.parent.parent.gameObject, true, true);
                length.text = FUtilities.FloatToString(curSize.z);
            }
        }
        else if (!isHole)
        {
            length.text = FUtilities.FloatToString(curSize.z);
            width.text = FUtilities.FloatToString(curSize.x);
            SetCGOrObjectEnabled(length.transform.parent.parent.gameObject, false, true);
            SetCGOrObjectEnabled(width.transform.parent.parent.gameObject, false, true);
        }

        // Roofs replace the generic height with the roof height and enable the rise controls; the
        // mode then decides editability as in UpdateOptionStrings, and model roofs also lock the
        // fix-angle toggle.
        if (l.type == CatalogType.Roof)
        {
            RoofObject r = showedPOPObj as RoofObject;
            if (r != null)
            {
                height.text = r.getHeight.ToString("0.##");

                SetCGOrObjectEnabled(riseInput.transform.parent.parent.gameObject, true, true);
                riseInput.SetText(r.tilt_angle.ToString("0.##"));
                fixRiseAngle.SetValue(r.fixTiltAngle);
                fixRiseAngle.interactable = true;

                if (r.type == RoofObject.RoofType.model)
                {
                    SetCGOrObjectEnabled(height.transform.parent.parent.gameObject, false, true);
                    SetCGOrObjectEnabled(riseInput.transform.parent.parent.gameObject, false, true);
                    fixRiseAngle.interactable = false;
                }
                else if (r.fixTiltAngle)
                {
                    SetCGOrObjectEnabled(height.transform.parent.parent.gameObject, false, true);
                    SetCGOrObjectEnabled(riseInput.transform.parent.parent.gameObject, true, true);
                }
                else
                {
                    SetCGOrObjectEnabled(height.transform.parent.parent.gameObject, true, true);
                    SetCGOrObjectEnabled(riseInput.transform.parent.parent.gameObject, false, true);
                }
            }
        }
        // Starts the lookup of the default analog lot for this object.
        GetDefaultLot();
    }

    private void GetDefaultLot()
    {
        // defLot is cleared at once, so until the catalog reply arrives, lists open without a
        // default choice.
        defLot = null;
        if (showedPOPObj == null)
            return;
        if (showedPOPObj.HasOption("s_DefaultLotForAnalogs"))
        {
            string defLotId = showedPOPObj.GetOption("s_DefaultLotForAnalogs", string.Empty);
            if (!string.IsNullOrEmpty(defLotId))
            {
                List<string> ids = new List<string>();
                ids.Add(defLotId);
                StartCoroutine(CatalogObjectStatic.GetLotsByIds(ids, (res) =>
                {
                    if (res != null && res.lots != null && res.lots.Count > 0)
                    {
                        defLot = res.lots[0];
                        UnityEngine.Debug.Log("Setup default lot to " + defLot.id);
                    }
                }, null, true));
            }
        }
    }

    /// <summary>
    /// Hides every optional section so that CreateGUI can switch on only what applies; the plan and
    /// render toggle rows are reset to visible.
    /// </summary>
    void DisableOptions()
    {
        floorPrev.gameObject.SetActive(false);
        preview.gameObject.SetActive(false);
        groupName.gameObject.SetActive(false);
        groupButton.SetActive(false);
        ungroupButton.gameObject.SetActive(false);
        groupCaption.gameObject.SetActive(false);

        tggDontShowOnRender.transform.parent.gameObject.SetActive(true);
        t_dontCut.gameObject.SetActive(false);
        tgDontCut360.gameObject.SetActive(StoreManager.HasWidgetGoods);
        groupFurniturePrefab.transform.parent.gameObject.SetActive(false);
        includeToPlan.transform.parent.gameObject.SetActive(true);
        t_addLotId.gameObject.SetActive(false);
        t_addLotId.SetValue(false);
        // SetCGOrObjectEnabled with objectEnabled true re-activates the grandparent of the row it
        // is given, the block hidden a few lines below, so showing any field brings the block
        // back.
        SetCGOrObjectEnabled(overfloor.transform.parent.parent.gameObject, false, false);
        SetCGOrObjectEnabled(height.transform.parent.parent.gameObject, false, false);
        SetCGOrObjectEnabled(rotatoin.transform.parent.parent.gameObject, false, false);
        SetCGOrObjectEnabled(width.transform.parent.parent.gameObject, false, false);
        SetCGOrObjectEnabled(length.transform.parent.parent.gameObject, false, false);
        SetCGOrObjectEnabled(riseInput.transform.parent.parent.gameObject, false, false);
        height.transform.parent.parent.parent.parent.gameObject.SetActive(false);
        showSill.transform.parent.gameObject.SetActive(false);
        plinthSetupGUI.gameObject.SetActive(false);
        // Group rows from a previous group are destroyed here; the map itself is rebuilt by
        // ShowGroupMenu.
        if (groupFurnitures != null)
            foreach (GameObject go in groupFurnitures.Keys)
                Destroy(go);
    }

    /// <summary>
    /// Hides and disables every lot-dependent button; CreateGUI re-enables them per object.
    /// </summary>
    void DisableLotButtons()
    {
        saveCustomModel.SetActive(false);
        editPattern.SetActive(false);
        replaceButton.SetActive(false);
        favButton.interactable = false;
        favIcon.gameObject.SetActive(false);
        favButton.gameObject.SetActive(false);
        animButton.gameObject.SetActive(false);
        cloneButton.interactable = false;
        cloneButton.gameObject.SetActive(false);
        mirrorButton.interactable = false;
        mirrorButton.gameObject.SetActive(false);
        deleteButton.interactable = false;
        deleteButton.gameObject.SetActive(false);
        showInCat.interactable = false;
        showInCat.gameObject.SetActive(false);
        resetButton.interactable = false;
    }

    //Additional UI
    public void TryToAddToCustomFav(InputField _if)
    {
        cg.interactable = true;
        if (showedPOPObj == null || showedPOPObj.lot == null)
        {
            addToCustomFavObject.SetActive(false);
            return;
        }
        UGlobalParameters.handler.hcp.customFavManager.AddCustomFav(showedPOPObj.lot, _if.text, showedPOPObj.gameObject);
        addToCustomFavObject.SetActive(false);
    }

    /// <summary>
    /// Shows the favourite state already toggled elsewhere and reports it with a translated hint.
    /// </summary>
    public void ChangeFav()
    {
        if (showedPOPObj != null && showedPOPObj.lot != null)
        {
            favIcon.gameObject.SetActive(showedPOPObj.lot.InFav);
            if (showedPOPObj.lot.InFav)
            {
                UITHintManager.ShowHintFromTranslation("added to fav");
            }
            else
            {
                UITHintManager.ShowHintFromTranslation("remove from fav");
            }
        }
    }

    /// <summary>
    /// Starts the repeated pipette mode for copying the shown wall design.
    /// </summary>
    public void StartApplyWallDesign()
    {
        StartCoroutine(ApplyWallDesignIE());
    }

    IEnumerator ApplyWallDesignIE()
    {
        // Each pick applies the design and sets doContinue, so the pipette restarts; when the
        // pipette ends without a pick, doContinue stays false and the loop stops.
        bool doContinue = true;
        while (doContinue)
        {
            doContinue = false;
            bool end = false;
            //Главный Коллбак
            CommonHelper.RunCoroutine(Pipetka.WaitForPipetka(() =>
            {
                ApplyDesignToWall();
                doContinue = true;
            }, URGui.handler.brushObject, null), () =>
            {
                end = true;
            });
            // Waits frame by frame until the pipette coroutine finishes.
            while (!end)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Casts from the cursor up to 1000 units, hitting only clickedGO's layer. The hit needs a
    /// ShowHintClickMe with a target part and an object of exactly the same type as the shown one;
    /// the template of the clicked part is then applied to the hit part.
    /// </summary>
    void ApplyDesignToWall()
    {
        if (clickedGO == null)
            return;
        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000, 1 << clickedGO.layer))
        {
            ShowHintClickMe hit_hint = hit.transform.GetComponent<ShowHintClickMe>();
            if (hit_hint == null || hit_hint.forGO == null)
                return;
            POPObject po = CUtility.GetPOPObject(hit.transform.gameObject);
            if (po == null || po as ModificableSurfacedObject == null || showedPOPObj as ModificableSurfacedObject == null)
                return;
            if (po.GetType() != showedPOPObj.GetType())
                return;
            string template = (showedPOPObj as ModificableSurfacedObject).GetTemplateForPart(clickedGO);
            if (!string.IsNullOrEmpty(template))
                (po as ModificableSurfacedObject).ApplyTemplateForPart(hit_hint.forGO.gameObject, template);
        }
    }

    public void OnShowSettings(bool _show)
    {
    }

    /// <summary>
    /// Sets the interactability of the first CanvasGroup found under _g and the visibility of _g;
    /// when shown, _g's grandparent is re-activated as well.
    /// </summary>
    void SetCGOrObjectEnabled(GameObject _g, bool _CGenabled, bool _objectEnabled)
    {
        CanvasGroup cg = _g.GetComponentInChildren<CanvasGroup>();
        if (cg != null)
        {
            cg.interactable = _CGenabled;
        }
        _g.SetActive(_objectEnabled);
        if(_objectEnabled && !_g.transform.parent.parent.gameObject.activeSelf)
        {
            _g.transform.parent.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Clears and hides the six option dropdowns and the special-note block.
    /// </summary>
    void ClearEvisaSettings()
    {
        tableTopObject.Clear();
        socleHeightObject.Clear();
        shiftPazObject.Clear();
        boxWidthGUI.Clear();
        boxHeightGUI.Clear();
        boxDepthGUI.Clear();

        tableTopObject.gameObject.SetActive(false);
        socleHeightObject.gameObject.SetActive(false);
        shiftPazObject.gameObject.SetActive(false);
        boxWidthGUI.gameObject.SetActive(false);
        boxHeightGUI.gameObject.SetActive(false);
        boxDepthGUI.gameObject.SetActive(false);
        specialNoteTogglePrefab.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// UpdateGOReflect runs while showedPOPObj and clickedGO are still set, because it reads them;
    /// only afterwards are the statics cleared, the panel hidden, the lot list closed and the rows
    /// destroyed. addUR adds an unselect step to undo history.
    /// </summary>
    public void Close(bool addUR)
    {
        LotEditGUI.Close();
        tableTopObject.gameObject.SetActive(false);
        socleHeightObject.gameObject.SetActive(false);
        shiftPazObject.gameObject.SetActive(false);
        boxWidthGUI.gameObject.SetActive(false);
        boxHeightGUI.gameObject.SetActive(false);
        boxDepthGUI.gameObject.SetActive(false);
        replaceButton.SetActive(false);
        plinthSetupGUI.gameObject.SetActive(false);
        lightObject.SetActive(false);
        if (elementsBaloon.gameObject.activeSelf)
        {
            elementsBaloon.gameObject.SetActive(false);
        }
        Controls3DManager.SetTargetToNullImmidliate();
        UpdateGOReflect();
        if (MaterialSetterGUI.handler.clickedGO != null)
        {
            MaterialSetterGUI.handler.clickedGO.SendMessage("OnDeselectIn3D",SendMessageOptions.DontRequireReceiver);
            if(addUR)
                UndoRedo.InsertIntoUndoRedo(new URUnSelectObject(MaterialSetterGUI.handler.clickedGO.myPObject));
            MaterialSetterGUI.handler.clickedGO = null;
        }
        if(showedPOPObj != null && showedPOPObj.lot != null)
        {
            showedPOPObj.lot.UnloadPreviewImage(68);
        }
        preview.sprite = null;
        showedPOPObj = null;
        clickedGO = null;
        gameObject.SetActive(false);
        LotsDisplayGUI.Close();
        Clear();
    }

    /// <summary>
    /// Rooms refresh their own reflections. For walls only the room on the clicked half is
    /// refreshed, and only when that half matches; any other object refreshes the room under its
    /// position with UpdateReflect(false).
    /// </summary>
    public void UpdateGOReflect()
    {
        if (showedPOPObj as Room != null)
        {
            (showedPOPObj as Room).UpdateReflect();
            return;
        }else if(showedPOPObj as UFWallsPlan != null)
        {
            if((showedPOPObj as UFWallsPlan).roomForPart1 != null && clickedGO == (showedPOPObj as UFWallsPlan).solidWallPart1)
                (showedPOPObj as UFWallsPlan).roomForPart1.UpdateReflect();
            if ((showedPOPObj as UFWallsPlan).roomForPart2 != null && clickedGO == (showedPOPObj as UFWallsPlan).solidWallPart2)
                (showedPOPObj as UFWallsPlan).roomForPart2.UpdateReflect();
            return;
        }else if (clickedGO != null)
        {
            Room r = Room.GetRoomUnderPoint(clickedGO.transform.position);
            if(r != null)
            {
                r.UpdateReflect(false);
            }
        }
    }
    #region BUTTONS
    /// <summary>
    /// The panel stays locked while the lot editor is open and rebuilds its material rows once it
    /// closes.
    /// </summary>
    public void OnEditLotClick()
    {
        cg.interactable = false;
        LotEditGUI.EditLot(showedPOPObj, () =>
        {
            cg.interactable = true;
            UpdateMats();
        });
    }

    public void OnClose()
    {
        Close(true);
    }

    /// <summary>
    /// Sends PlayAnimationDO to the clicked object; objects without a receiver ignore it.
    /// </summary>
    public void PlayAnimation()
    {
        clickedGO.SendMessage("PlayAnimationDO", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// With more than one selected object, all of them flip together across the centre of their
    /// combined bounds along the X axis, and the changes are recorded as one undo list of type
    /// b2d3d; otherwise only the shown object is mirrored.
    /// </summary>
    public void MirrorObject()
    {
        List<POPObject> mo = new List<POPObject>();
        if (MultiselectManager.HasSelected3D)
        {
            mo.AddRange(MultiselectManager.GetSelectedPOPobjects());
        }
        if(mo.Count > 1)
        {
            List<ICommand> res = new List<ICommand>();
            for (int i = 0; i < mo.Count; i++)
            {
                mo[i].InitURState();
            }
            Bounds trullyBounds = mo.GetTrullyBoundsOfGameObjects();
            HiddenControlPanel.FlipFurnitures(mo, trullyBounds.center, Vector3.right, false);
            for (int i = 0; i < mo.Count; i++)
            {
                ICommand ur = mo[i].GetUR();
                if (ur != null)
                {
                    res.Add(ur);
                }
            }
            if (res.Count > 0)
            {
                UndoRedo.InsertIntoUndoRedo(new URList(res.ToArray()) { sType = UndoRedoStateType.b2d3d });
            }
        }else
        {
            showedPOPObj.InitURState();
            showedPOPObj.MirrorObject();
            showedPOPObj.CheckAddUR();
        }
    }

    /// <summary>
    /// Sends DestroyThisMan to every selected object, or to the shown one, and then closes the
    /// panel without adding an unselect undo step.
    /// </summary>
    public void DestroyObject()
    {
        List<POPObjectPart> dm = new List<POPObjectPart>();
        if (MultiselectManager.HasSelected3D)
        {
            dm.AddRange(MultiselectManager.selectedObjectsList3D);
        }
        if(dm.Count > 1)
        {
            for (int i = 0; i < dm.Count; i++)
            {
                POPObject po = dm[i].myPObject;
                if (po == null) continue;
                po.SendMessage("DestroyThisMan", SendMessageOptions.DontRequireReceiver);
            }
            Debug.Log("NEED TO ADD COMMON UNDO ACTION!!!!!!!");
        }
        else
        {
            showedPOPObj.SendMessage("DestroyThisMan", SendMessageOptions.DontRequireReceiver);
        }
        Close(false);
    }
    /// <summary>
    /// Locks the panel until the material reset coroutine finishes.
    /// </summary>
    public void StartToDefault()
    {
        cg.interactable = false;
        CommonHelper.RunCoroutine(ResetToDefault(), () =>
        {
            cg.interactable = true;
        });
    }

    /// <summary>
    /// Rebuilds walls only; other objects are ignored.
    /// </summary>
    public void Rebuild()
    {
        if (showedPOPObj as UFWallsPlan != null)
        {
            showedPOPObj.SendMessage("ReBuild3D", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Resets materials of every selected object one after another, waiting for each, and records
    /// all of them as one undo list; without a selection only the shown object is reset. The
    /// material rows are rebuilt at the end.
    /// </summary>
    IEnumerator ResetToDefault()
    {
        if (MultiselectManager.HasSelected3D)
        {
            List<ICommand> urs = new List<ICommand>();
            for (int i = 0; i < MultiselectManager.selectedObjectsList3D.Count; i++)
            {
                POPObject po = MultiselectManager.selectedObjectsList3D[i].myPObject;
                if (po == null) continue;
                po.InitURState();
                yield return po.ResetToDefault(URGui.in3D, ResetObjectType.Materials);
                ICommand ur = po.GetUR();
                if (ur != null)
                {
                    urs.Add(ur);
                }
            }
            if (urs != null)
            {
                UndoRedo.InsertIntoUndoRedo(new URList(urs, false));
            }
        }
        else if (showedPOPObj != null)
        {
            showedPOPObj.InitURState();
            yield return showedPOPObj.ResetToDefault(URGui.in3D, ResetObjectType.Materials);
            showedPOPObj.CheckAddUR();
        }
        UpdateMats();
    }

    /// <summary>
    /// Locks the panel and raises Busy while the analogs load; outside MasterInMasterProject the
    /// saved s_analogsfilters narrow the query. Both callbacks unlock, and a null result shows the
    /// "no analogs" hint.
    /// </summary>
    public void ShowAnalogs()
    {
        if (showedPOPObj.lot == null)
            return;
        cg.interactable = false;
        UGlobalParameters.Busy = true;
        List<string> filter = null;
        if (!UGlobalParameters.MasterInMasterProject)
        {
            filter = GetSelectedFilters();
        }
        StartCoroutine(CatalogObjectStatic.GetAnalogsForLot(showedPOPObj.lot, filter, (res) =>
        {
            cg.interactable = true;
            UGlobalParameters.Busy = false;
            if (res != null)
            {
                DisplayLots(res.lots);
            }
            else
            {
                UITHintManager.ShowHintFromTranslation("no analogs");
            }
        }, (err) =>
        {
            cg.interactable = true;
            UGlobalParameters.Busy = false;
            Debug.Log("err: " + err);
        }));
    }

    /// <summary>
    /// Opens the shape editor only when the clicked object is a ModificableSurfacedObject.
    /// </summary>
    public void OnEditModificableSurfacedObject()
    {
        if(CUtility.GetPOPObject(clickedGO) is ModificableSurfacedObject)
        {
            CommonHelper.RunCoroutine(ShapesUI.handler.ShowUI(clickedGO, true), null);
        }
    }

    /// <summary>
    /// Entries of the open analog list; OnAnalogsClose reads their ticks and then clears them.
    /// </summary>
    List<LotElement> lastDisplayedlots;
    /// <summary>
    /// Filters the list in place: first by the shown lot's type, then, outside
    /// MasterInMasterProject, by the saved s_analogs ids when any exist. Decrementing i keeps the
    /// index on the element that slides into the removed slot. Example: types Furniture, Light,
    /// Furniture filtered for Furniture remove index 1 and re-check the same index.
    /// </summary>
    void DisplayLots(List<Lot> lots)
    {
        Debug.Log("analogs " + (lots == null ? 0 : lots.Count));
        if (lots == null || lots.Count <= 0)
            return;
        cg.interactable = false;
        Debug.Log("DEFAULT: " + showedPOPObj.GetOption("s_DefaultLotForAnalogs", "null"));
        for (int i = 0; i < lots.Count; i++)
        {
            if (lots[i].type != showedPOPObj.lot.type)
            {
                lots.RemoveAt(i);
                i--;
            }
        }
        if (!UGlobalParameters.MasterInMasterProject)
        {
            List<string> allowedLots = GetSelectedLots();
            if (allowedLots.Count > 0)
            {
                for (int i = 0; i < lots.Count; i++)
                {
                    if (!allowedLots.Contains(lots[i].id))
                    {
                        lots.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
        if (lastDisplayedlots == null)
            lastDisplayedlots = new List<LotElement>();
        else
            lastDisplayedlots.Clear();
       
        bool isSystemFilter = true;
        if (defLot == null)
        {
            lastDisplayedlots.AddRange(LotsDisplayGUI.DisplayLots(lots, GetSelectedFilters(), isSystemFilter, OnAnalogsClose, ReplaceThisMan));
        }
        else
        {
            lastDisplayedlots.AddRange(LotsDisplayGUI.DisplayLots(lots, GetSelectedFilters(), isSystemFilter, OnAnalogsClose, ReplaceThisMan, OnDefaultLotClick));
        }
        ConfigurateLotElement(lastDisplayedlots);
    }

    /// <summary>
    /// In MasterInMasterProject mode the ticks and filters chosen in the list are saved on the
    /// object when the list closes.
    /// </summary>
    private void OnAnalogsClose(string filtersSelected)
    {
        if (cg != null)
            cg.interactable = true;
        if (UGlobalParameters.MasterInMasterProject)
        {
            SetSelectedLots(lastDisplayedlots, filtersSelected);
        }
        lastDisplayedlots.Clear();
    }

    private void OnDefaultLotClick()
    {
        ReplaceThisMan(defLot);
    }

    /// <summary>
    /// Picking the lot the object already uses does nothing.
    /// </summary>
    void ReplaceThisMan(Lot lot)
    {
        if (showedPOPObj != null && showedPOPObj.lot != null && showedPOPObj.lot.id == lot.id)
        {
            return;
        }
        StartCoroutine(ReplaceThisManIE(lot));
    }

    /// <summary>
    /// In MasterInMasterProject mode every entry with a select toggle shows it, ticked when its id
    /// is in s_analogs.
    /// </summary>
    private void ConfigurateLotElement(List<LotElement> les)
    {
        if (UGlobalParameters.MasterInMasterProject)
        {
            List<string> selLots = GetSelectedLots();
            for(int i = 0; i < les.Count; i++)
            {
                if (les[i].selectToggle == null)
                    continue;
                les[i].selectToggle.gameObject.SetActive(true);
                les[i].selectToggle.isOn = selLots.Contains(les[i].myLot.id);
            }
        }
    }

    /// <summary>
    /// Splits s_analogsfilters at commas, e.g. "a,b" gives ["a","b"]; an empty option gives an
    /// empty list.
    /// </summary>
    private List<string> GetSelectedFilters()
    {
        List<string> lFiltersSelected = new List<string>();
        string spliterVals = showedPOPObj.GetOption("s_analogsfilters", string.Empty).ToString();
        if (!string.IsNullOrEmpty(spliterVals))
        {
            lFiltersSelected.AddRange(spliterVals.Split(','));
        }
        return lFiltersSelected;
    }

    /// <summary>
    /// Splits s_analogs at commas in the same way.
    /// </summary>
    private List<string> GetSelectedLots()
    {
        List<string> lLotsSelected = new List<string>();
        string spliterVals = showedPOPObj.GetOption("s_analogs", string.Empty).ToString();
        if (!string.IsNullOrEmpty(spliterVals))
        {
            lLotsSelected.AddRange(spliterVals.Split(','));
        }
        return lLotsSelected;
    }

    /// <summary>
    /// Joins the ids of ticked entries with non-empty ids, e.g. "12" and "15" give "12,15", and
    /// saves them with the chosen filters.
    /// </summary>
    private void SetSelectedLots(List<LotElement> les, string filtersSelected)
    {
        string spliterVals = string.Empty;
        for(int i = 0; i < les.Count; i++)
        {
            if(les[i].selectToggle != null && les[i].selectToggle.isOn && !string.IsNullOrEmpty(les[i].myLot.id))
            {
                if (!string.IsNullOrEmpty(spliterVals))
                {
                    spliterVals += string.Format(",{0}", les[i].myLot.id);
                }
                else
                {
                    spliterVals = les[i].myLot.id;
                }
            }
        }
        showedPOPObj.SetOption("s_analogs", spliterVals);
        showedPOPObj.SetOption("s_analogsfilters", filtersSelected);
    }

    /// <summary>
    /// Replaces the shown furniture or light with a new instance of lot; for other lot types only
    /// an empty undo list is recorded.
    /// </summary>
    IEnumerator ReplaceThisManIE(Lot lot)
    {
        UGlobalParameters.Busy = true;
        List<ICommand> urs = new List<ICommand>();
        if (lot.type == CatalogType.Furniture || lot.type == CatalogType.Light)
        {
            Debug.Log("Replace furniture on " + lot.id);
            FurnitureControl fcNew = showedPOPObj.myFloor.AddFurniture(lot, true, true, false);
            FurnitureControl fcOld = (showedPOPObj as FurnitureControl);
            GameObject newFC = fcNew.gameObject;
            newFC.transform.rotation = showedPOPObj.transform.rotation;
            // The new object is moved along the old one's forward axis by half the depth
            // difference. Example: old depth 0.6 and new depth 0.8 move it 0.1 forward.
            newFC.transform.localPosition = showedPOPObj.transform.localPosition + showedPOPObj.transform.forward * (fcNew.lot.size.z - fcOld.lot.size.z) * 0.5f;
            fcNew.SendMessage("UpdateOF", newFC.transform.localPosition.y, SendMessageOptions.DontRequireReceiver);
            fcNew.isTransformable = fcOld.isTransformable;
            fcNew.isCustomable = fcOld.isCustomable;
            fcNew.eulerOf3DObject = showedPOPObj.eulerOf3DObject;
            fcNew.SetOption("s_analogs", fcOld.GetOption("s_analogs", string.Empty));
            fcNew.SetOption("s_analogsfilters", fcOld.GetOption("s_analogsfilters", string.Empty));
            fcNew.SetOption("b_DisableTransformation", fcOld.GetOption("b_DisableTransformation", false));
            fcNew.SetOption("b_DisableCustomization", fcOld.GetOption("b_DisableCustomization", false));
            // b_FixScaleAnalogs keeps the old object's scale on the replacement.
            bool fixScaleAnal = fcOld.GetOption("b_FixScaleAnalogs", false);
            fcNew.SetOption("b_FixScaleAnalogs", fixScaleAnal);
            if (fixScaleAnal)
            {
                fcNew.gameObject.transform.localScale = fcOld.transform.localScale;
            }
            if (fcOld.HasOption("s_DefaultLotForAnalogs"))
            {
                fcNew.SetOption("s_DefaultLotForAnalogs", fcOld.GetOption("s_DefaultLotForAnalogs", string.Empty));
            }
            // Two frames pass before the material sets are set up and the instance is awaited.
            yield return null;
            yield return null;
            //Clone materials sets
            yield return StartCoroutine(fcNew.SetupSets(fcNew.lot));

            while(fcNew.instanceGO == null)
            {
                yield return null;
            }
            urs.Add(new URAddPOPObj(fcNew));
            urs.Add(new URUnSelectObject(fcOld));
            urs.Add(new URSelectObject(fcNew));
            urs.Add(new URRemovePOPObj(fcOld));
            // The old object is destroyed only after the undo entries capturing it are prepared.
            fcOld.DestroyThis();

            // Selection and the new panel wait until the replacement has finished loading.
            while(!fcNew.loaded)
            {
                yield return null;
            }
            MultiselectManager.Selected = fcNew;
            MaterialSetterGUI.ShowMaterialForGO(fcNew.instanceGO, true, true);
        }
        yield return null;
        UndoRedo.InsertIntoUndoRedo(new URList(urs));
        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// Copies the current selection and pastes it onto the shown object's floor one frame later.
    /// </summary>
    public void CopyButton()
    {
        ClipboardManager.Copy();
        CommonHelper.RunCoroutine(WaitFrame(), () =>
        {
            ClipboardManager.Paste(showedPOPObj.myFloor);
        });
        Close(false);
    }

    IEnumerator WaitFrame()
    {
        yield return null;
    }

    /// <summary>
    /// Heights outside 0.005 to 1000 are rejected by restoring the fields; an accepted value keeps
    /// the real width and depth and changes only the height, inside one undo step.
    /// </summary>
    public void SetupHeight(string _h)
    {
        float _hVal = 0;
        if (FUtilities.TryStringToFloat(ref _h, out _hVal, true))
        {
            if(_hVal < 0.005f || _hVal > 1000)
            {
                UpdateOptionStrings();
                return;
            }
            if (showedPOPObj != null)
            {
                showedPOPObj.InitURState();
            }
            Vector3 trueSize = ResizeOption.GetRealSize(showedPOPObj.transform);
            showedPOPObj.SendMessage("SetupHeight", new Vector3(trueSize.x, _hVal, trueSize.z), SendMessageOptions.DontRequireReceiver);
            showedPOPObj.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
            UpdateOptionStrings();
            controls3d.UpdateStrings();
            if (showedPOPObj != null)
            {
                showedPOPObj.CheckAddUR();
            }
        }
    }

    /// <summary>
    /// The rise text is limited with bounds 5 and 70 before being sent to the roof.
    /// </summary>
    public void SetupRise()
    {
        riseInput.text = HiddenControlPanel.LimitFloatString(riseInput.text, 5, 70);
        RoofObject r = showedPOPObj as RoofObject;
        if (r != null)
        {
            float rVal = 0;
            if (FUtilities.FloatTryParse(riseInput.text, out rVal))
            {
                r.SendMessage("SetupTilAngle", rVal, SendMessageOptions.DontRequireReceiver);
            }
        }
        UpdateOptionStrings();
    }
    /// <summary>
    /// Changing the fixed-angle flag refreshes which of height and rise is editable.
    /// </summary>
    public void SetupFixRiseAngle(bool val)
    {
        RoofObject r = showedPOPObj as RoofObject;
        if (r != null)
        {
            r.fixTiltAngle = val;
            UpdateOptionStrings();
        }
    }

    /// <summary>
    /// Values outside -1000 to 1000 are rejected by restoring the fields.
    /// </summary>
    public void SetupOverFloor(string _of)
    {
        float _ofew = 0;
        if (FUtilities.TryStringToFloat(ref _of, out _ofew, true))
        {
            if (_ofew < -1000 || _ofew > 1000)
            {
                UpdateOptionStrings();
                return;
            }

            if (showedPOPObj != null)
            {
                showedPOPObj.InitURState();
                showedPOPObj.SendMessage("SetupOverFloor", _ofew, SendMessageOptions.DontRequireReceiver);
                controls3d.UpdateStrings();
                UpdateOptionStrings();
                showedPOPObj.CheckAddUR();
            }
        }
    }
    /// <summary>
    /// Broadcast, so windows' child components receive the sill state too.
    /// </summary>
    public void OnShowSill(bool _val)
    {
        showedPOPObj.BroadcastMessage("OnShowSill",_val, SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// Rotates by the difference between the typed angle and clickedGO's current local Y, applied
    /// to both the clicked GameObject and the object around their up axes. Example: typing 90 while
    /// at 30 turns by 60.
    /// </summary>
    public void SetupRotation(string _angle)
    {
        float _a = 0;
        if (FUtilities.FloatTryParse(ref _angle, out _a))
        {
            
            if (showedPOPObj != null)
            {
                showedPOPObj.InitURState();
                float _d = _a - clickedGO.transform.localEulerAngles.y;

                clickedGO.transform.Rotate(clickedGO.transform.up, _d, Space.World);
                showedPOPObj.transform.Rotate(showedPOPObj.transform.up, _d, Space.World);
                showedPOPObj.SendMessage("UpdateEulerFor3D");
                controls3d.UpdateStrings();
                UpdateOptionStrings();
                showedPOPObj.CheckAddUR();
            }
        }
    }

    /// <summary>
    /// Widths must lie in (0, 1000]; others restore the fields. The new width keeps the real height
    /// and depth.
    /// </summary>
    public void SetupWidth(string _w)
    {
        float _h = 0;
        if (FUtilities.TryStringToFloat(ref _w, out _h, true))
        {
            if (_h <= 0 || _h > 1000)
            {
                UpdateOptionStrings();
                return;
            }
            Vector3 realSize = ResizeOption.GetRealSize(showedPOPObj.transform);
            if (showedPOPObj != null)
            {
                showedPOPObj.InitURState();
            }
            showedPOPObj.SendMessage("SetupSize", new Vector3(_h, realSize.y, realSize.z), SendMessageOptions.DontRequireReceiver);
            showedPOPObj.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
            controls3d.UpdateStrings();
            UpdateOptionStrings();
            if (showedPOPObj != null)
            {
                showedPOPObj.CheckAddUR();
            }
        }
    }

    /// <summary>
    /// Same rules as SetupWidth, for the Z size.
    /// </summary>
    public void SetupLength(string _l)
    {
        float _h = 0;
        if (FUtilities.TryStringToFloat(ref _l, out _h, true))
        {
            if (_h <= 0 || _h > 1000)
            {
                UpdateOptionStrings();
                return;
            }
            Vector3 realSize = ResizeOption.GetRealSize(showedPOPObj.transform);
            showedPOPObj.InitURState();
            showedPOPObj.SendMessage("SetupSize", new Vector3(realSize.x, realSize.y, _h), SendMessageOptions.DontRequireReceiver);
            showedPOPObj.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
            controls3d.UpdateStrings();
            UpdateOptionStrings();
            showedPOPObj.CheckAddUR();
        }
    }

    /// <summary>
    /// With more than one selected object every owner gets the flag; otherwise only the shown
    /// object.
    /// </summary>
    public void OnIncludeToPlan(bool _incl)
    {
        List<POPObjectPart> inp = new List<POPObjectPart>();
        if (MultiselectManager.HasSelected3D)
        {
            inp.AddRange(MultiselectManager.selectedObjectsList3D);
        }
        if (inp.Count > 1)
        {
            for (int i = 0; i < inp.Count; i++)
            {
                POPObject po = inp[i].myPObject;
                if (po == null) continue;
                po.includeToPlan = _incl;
            }
            Debug.Log("NEED ADD COMMON UNDO ACTION!");
        }
        else
        {
            if (showedPOPObj != null)
            {
                showedPOPObj.includeToPlan = _incl;
            }
        }
    }

    /// <summary>
    /// Same selection rule as OnIncludeToPlan, for the DontCut flag.
    /// </summary>
    public void OnDontCut(bool _val)
    {
        List<POPObjectPart> inp = new List<POPObjectPart>();
        if (MultiselectManager.HasSelected3D)
        {
            inp.AddRange(MultiselectManager.selectedObjectsList3D);
        }
        if (inp.Count > 1)
        {
            for (int i = 0; i < inp.Count; i++)
            {
                POPObject po = inp[i].myPObject;
                if (po == null) continue;
                po.DontCut = _val;
            }
            Debug.Log("NEED ADD COMMON UNDO ACTION!");
        }else
        {
            if (showedPOPObj != null)
            {
                showedPOPObj.DontCut = _val;
            }
        }
    }

    /// <summary>
    /// Same selection rule, storing b_dontcut_uploadwidget on SurfacedObject owners only.
    /// </summary>
    public void OnDontCut360(bool _val)
    {
        List<POPObjectPart> inp = new List<POPObjectPart>();
        if (MultiselectManager.HasSelected3D)
        {
            inp.AddRange(MultiselectManager.selectedObjectsList3D);
        }
        if (inp.Count > 1)
        {
            for (int i = 0; i < inp.Count; i++)
            {
                SurfacedObject po = inp[i].myPObject as SurfacedObject;
                if (po != null)
                {
                    po.SetOption("b_dontcut_uploadwidget", _val);
                }
            }
            Debug.Log("NEED ADD COMMON UNDO ACTION!");
        }else
        {
            if(showedPOPObj != null)
            {
                showedPOPObj.SetOption("b_dontcut_uploadwidget", _val);
            }
        }
    }

    /// <summary>
    /// Leaves applying the render flag to the object itself through a message.
    /// </summary>
    public void OnDontShowOnRedner(bool _val)
    {
        if(showedPOPObj != null)
        {
            showedPOPObj.SendMessage("OnDontShowOnRednerChange", _val, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Marks the shown object as the source of currentRenderLot, or clears the mark.
    /// </summary>
    public void SetCurrentRenderLot(bool _val)
    {
        if (_val)
            currentRenderLot_local = showedPOPObj;
        else
            currentRenderLot_local = null;
    }
    #endregion
}
