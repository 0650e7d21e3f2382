/*
 * Drives the settings panel for one cut-out shape on a wall surface, or for the whole surface,
 * where the user edits position, size, rotation and polygon segments and picks either a plain
 * material or a tile pattern. ShowSettings or ShowSettingsForWall set the shared targets (myShape,
 * shapeGO, objPart, currentModObj). UpdateCurrentTypeUI then reads the stored pattern parameters
 * and switches to the pattern or the material group. Pattern edits change p_align, p_angle,
 * p_jointWidth or p_shift and call ApplyPattern, whose completion callback refreshes the fields,
 * rebuilds the material rows and saves the parameters. Edit handlers call ShapesUI.InitURState
 * before changing anything and ShapesUI.CheckAddUR once the change is done, inside callbacks when
 * the work is asynchronous.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class ShapeMenu : MonoBehaviour
{

    /// <summary>
    /// Null means whole-surface mode, which ShowSettingsForWall sets; the position, rotation and
    /// segment handlers use it directly, so they expect shape mode.
    /// </summary>
    public Shape myShape;
    public InputField inputX, inputY, inputWidth, inputHeight, inputRotation, inputP_width, inputP_Rotation, shapeSegments;
    public RectTransform matParent;
    public GameObject patternMatPrefab, matGroup, patternGroup, segmentsBlok;
    public CanvasGroup inputsCG, cgX, cgY, cgWidth, cgHeight, cgRotation;
    public GameObject caption;

    public List<Toggle> patternStartToggles = new List<Toggle>();

    public ToggleGroup tileStartTG;
    public Toggle patternToggle, paintsToggle;
    public Image jointColorImage, patternPreviewImage;

    /// <summary>
    /// Its integer value indexes patternStartToggles in UpdateStrings and ChangePatternStart, so
    /// the toggle list must follow TextAnchor order; LowerCenter is 7, the eighth toggle.
    /// </summary>
    private TextAnchor p_align = TextAnchor.LowerCenter;

    /// <summary>
    /// Joint width is held in meters and shown in millimeters (x1000).
    /// </summary>
    private float p_angle, p_jointWidth;
    private Vector2 p_shift;

    GameObject shapeGO, objPart;
    /// <summary>
    /// Container borrowed from the material UI module and reparented under matParent; it has to go
    /// back through ReturnMatContToParent before it is replaced or the panel closes.
    /// </summary>
    private MatContGUI myMatGO;

    private ModificableSurfacedObject currentModObj;
    private FSPattern currentPattern;
    private List<FSMaterial> materials;
    /// <summary>
    /// Maps each instantiated pattern-material row to the FSMaterial it edits; OnChooseMatColor
    /// looks rows up here.
    /// </summary>
    private Dictionary<MatContGUI, FSMaterial> patternMatObjects = new Dictionary<MatContGUI, FSMaterial>();
    private Lot currentLot;

    /// <summary>
    /// Drops the material list and lot left over from the previous target before reading the new
    /// shape. A full-height shape loses height, rotation and Y editing, and a full-width shape
    /// loses width, rotation and X editing.
    /// </summary>
    public void ShowSettings(Shape _s)
    {
        POPColorChooser.CloseIfActive();
        materials = null;
        currentLot = null;
        gameObject.SetActive(true);
        inputsCG.interactable = true;
        myShape = _s;
        shapeGO = _s.gameObject;
        objPart = _s.myPart;

        // Re-enables every field first so locks from a previously shown shape do not carry over.
        cgX.interactable = cgY.interactable = cgWidth.interactable = cgHeight.interactable = cgRotation.interactable = true;

        if (myShape.fullHeight)
        {
            cgHeight.interactable = false;
            cgRotation.interactable = false;
            cgY.interactable = false;
        }
        if (myShape.fullWidth)
        {
            cgWidth.interactable = false;
            cgRotation.interactable = false;
            cgX.interactable = false;
        }

        // The as-cast yields null for objects that are not surfaced objects, and
        // UpdateCurrentTypeUI then falls back to the material UI.
        currentModObj = CUtility.GetPOPObject(objPart) as ModificableSurfacedObject;

        UpdateCurrentTypeUI();

        GetMatType();

        caption.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Caption", string.Format("{0} {1}",LanguageManager.GetTranslateWord(_s.shapeType.ToString()), _s.id)), SendMessageOptions.DontRequireReceiver);

    }

    /// <summary>
    /// Whole-surface mode: the wall object is both shapeGO and objPart, and the geometry inputs and
    /// segment block are disabled because there is no shape transform to edit.
    /// </summary>
    public void ShowSettingsForWall(GameObject _g)
    {
        gameObject.SetActive(true);
        segmentsBlok.SetActive(false);
        myShape = null;
        shapeGO = _g;
        objPart = _g;
        inputsCG.interactable = false;


        currentModObj = CUtility.GetPOPObject(objPart) as ModificableSurfacedObject;

        UpdateCurrentTypeUI();

        caption.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Caption", LanguageManager.GetTranslateWord("whole surface")), SendMessageOptions.DontRequireReceiver);
        GetMatType();

    }

    /// <summary>
    /// Stored pattern parameters for objPart select the pattern UI, built in a coroutine; no
    /// parameters, or no surfaced object, select the plain material UI.
    /// </summary>
    private void UpdateCurrentTypeUI()
    {
        if (currentModObj != null)
        {
            Hashtable ht = currentModObj.GetPatternParamsForGO(objPart);

            if (ht != null)
            {
                StartCoroutine(UpdatePatternUI(ht));
                return;
            } else
            {
                UpdateMatUI();
            }
        } else
        {
            UpdateMatUI();
        }
    }

    /// <summary>
    /// Reads the stored parameters with fallbacks (joint width 0.001 m, zero shift, lot "default").
    /// For any other lot it waits for the catalog lookup, and if that returns nothing usable,
    /// currentPattern keeps its previous value. It then refreshes the preview, material rows,
    /// fields and container.
    /// </summary>
    IEnumerator UpdatePatternUI(Hashtable _ht)
    {
        patternGroup.SetActive(true);
        matGroup.SetActive(false);

        patternToggle.SetValue(true);

        p_align = (TextAnchor)CUtility.TryGetInt(_ht, "align");
        p_angle = CUtility.TryGetFloat(_ht, "angle");
        p_jointWidth = CUtility.TryGetFloat(_ht, "jointWidth", 0.001f);
        p_shift = CUtility.TryGetVector2(_ht, "shift", Vector2.zero);
        // Runs before the GetMatType call at the end, so the joint color comes from whatever
        // container myMatGO holds at that moment or, failing that, from the surface's material
        // entry for objPart.
        UpdateJointColorImage();
        string lotId = CUtility.TryGetString(_ht, "lotId", "default");


        if (lotId.Equals("default"))
        {
            currentPattern = PatternManager.DefaultPattern;

            FUtilities.SetTextureToImage(patternPreviewImage, ShapesUI.handler.defPatternTexture);
        } else
        {
            List<string> lotList = new List<string>() { lotId };
            // Yielding on the nested coroutine holds the refresh steps below until the lot lookup
            // has finished.
            yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds(lotList, (res) =>
            {
                if (res.lots != null && res.lots.Count > 0 && res.lots[0] != null)
                {
                    currentLot = res.lots[0];
                    if (currentLot.HasModifier("PatternData"))
                    {
                        currentPattern = new FSPattern(JSON.JsonDecodeH(currentLot.Get2DModifierValue("PatternData", "")));
                    }
                }
            }, null));

        }
        UpdatePatternImage();
        UpdateMaterials(true);
        UpdateStrings();
        GetMatType();

    }

    void UpdateMatUI(){
        patternGroup.SetActive(false);
        matGroup.SetActive(true);
        paintsToggle.SetValue(true);
        GetMatType();
    }
    /// <summary>
    /// Does nothing while the component is disabled; otherwise objPart is taken from the shape's
    /// part, or from the clicked object in whole-surface mode.
    /// </summary>
    public void GetWallPart()
    {
        if (!enabled)
            return;
        if (myShape != null)
        {
            objPart = myShape.myPart;
        }
        else
        {
            objPart = ShapesUI.handler.clickedGO;
        }
    }

    /// <summary>
    /// Prefers the current container's color; otherwise it searches the surface's material table
    /// for the key equal to objPart's name. Alpha is forced to 1 in both cases.
    /// </summary>
    private void UpdateJointColorImage()
    {
        if (myMatGO != null && myMatGO.cmc != null)
        {
            if (jointColorImage != null)
            {
                jointColorImage.color = new Color(myMatGO.cmc.mCol.r, myMatGO.cmc.mCol.g, myMatGO.cmc.mCol.b, 1f);
            }
            return;
        }

        if (currentModObj == null || currentModObj._matsOfFurniture == null || objPart == null)
            return;
        foreach (string key in currentModObj._matsOfFurniture.Keys)
        {
            if (key.Equals(objPart.name))
            {
                MatModContainer mmc = currentModObj._matsOfFurniture[key];
                if (jointColorImage != null)
                {
                    if(mmc != null && mmc.mod != null)
                        jointColorImage.color = new Color(mmc.mod.color.r, mmc.mod.color.g, mmc.mod.color.b, 1f);
                    break;
                }
            }
        }

    }

    /// <summary>
    /// Rebuilds the pattern material list from the clicked object's stored parameters for objPart,
    /// and gathers display info through SpecificationManager. It returns early, leaving materials
    /// unchanged, when there is no surfaced object or no parameters. With _shouldCreate false it
    /// only refreshes the list.
    /// </summary>
    public void UpdateMaterials(bool _shouldCreate)
    {
        ModificableSurfacedObject mso = CUtility.GetPOPObject(ShapesUI.handler.clickedGO) as ModificableSurfacedObject;
        if (mso == null)
        {
            return;
        }

        Hashtable ht = mso.GetPatternParamsForGO(objPart);

        if (ht == null)
            return;
        string splitter = string.Empty;
       
        if (mso is UFWallsPlan)
        {
            // A part named "wall_p1" selects "p1"; any name without "_p1" selects "p2".
            splitter = (objPart.name.Contains("_p1")) ? "p1" : "p2";
        }

        Hashtable matsInfo = new Hashtable();

        SpecificationManager.CollectSurfacedInfo(mso, splitter, ref matsInfo);

        ArrayList arMaterials = (matsInfo != null) ? CUtility.TryGetArray(matsInfo, "materials") : null;

        materials = new List<FSMaterial>();
        ArrayList ar = CUtility.TryGetArray(ht, "materials");
        if (ar != null)
        {
            for (int i = 0; i < ar.Count; i++)
            {
                materials.Add(new FSMaterial(ar[i] as Hashtable));
            }
        }

        if (_shouldCreate)
        {
            CreateMaterials(materials, arMaterials);
        }
    }

    /// <summary>
    /// Returns the old container before fetching a new one. A shape is looked up by its sliced-part
    /// material id and the whole surface by shapeGO's name. The container's area text is pushed
    /// into the caption.
    /// </summary>
    public void GetMatType()
    {
        if (myMatGO != null)
        {
            MaterialSetterGUI.handler.materialUIModule.ReturnMatContToParent(myMatGO.gameObject);
            myMatGO = null;
        }
        if (myShape != null)
        {

            myMatGO = MaterialSetterGUI.handler.materialUIModule.GetContainerObject(CutManager.GetSlicedPartMatId(ShapesUI.handler.clickedGO, myShape.id));
        }
        else if (shapeGO != null)
        {
            myMatGO = MaterialSetterGUI.handler.materialUIModule.GetContainerObject(shapeGO.name);
        }

        if (myMatGO != null)
        {
            myMatGO.transform.SetParent(matParent);
            caption.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Area", myMatGO.areaText.text), SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Gives back the borrowed container and clears the target state so the next Show call starts
    /// fresh.
    /// </summary>
    public void DisableOptions()
    {
        if (myMatGO != null)
        {
            MaterialSetterGUI.handler.materialUIModule.ReturnMatContToParent(myMatGO.gameObject);
            myMatGO = null;
        }
        gameObject.SetActive(false);
        myShape = null;
        currentLot = null;
        currentModObj = null;
        currentPattern = null;
    }

    /// <summary>
    /// Saves only while a pattern is active; the default pattern has no lot, so a null lot id is
    /// stored.
    /// </summary>
    public void SavePatternParams()
    {
        if (currentPattern != null)
        {
            var lot = (currentLot!=null)?currentLot.id:null;
            currentModObj.SavePatternForPart(objPart, lot, p_jointWidth, p_angle, p_align, p_shift, materials);
        }
    }

    #region update&set 
    /// <summary>
    /// X and Y are shown as the shape's lower-left corner measured from the lower-left of goBounds.
    /// Example: position.x 1.5, scale.x 1, bounds center 2 and size 4 give 1.5 - 0.5 - 2 + 2 = 1.0.
    /// </summary>
    public void UpdateStrings()
    {
        Vector3 localScale = shapeGO.transform.localScale;
        Vector3 localPosition = shapeGO.transform.localPosition;

        inputX.SetText(FUtilities.FloatToString(localPosition.x - localScale.x * .5f - ShapesUI.handler.goBounds.center.x + ShapesUI.handler.goBounds.size.x * 0.5f), true);
        inputY.SetText(FUtilities.FloatToString(localPosition.y - localScale.y * .5f - ShapesUI.handler.goBounds.center.y + ShapesUI.handler.goBounds.size.y * 0.5f), true);
        inputWidth.SetText(FUtilities.FloatToString(localScale.x), true);
        inputHeight.SetText(FUtilities.FloatToString(localScale.y), true);
        inputRotation.SetText(shapeGO.transform.eulerAngles.z.ToString("f0"), true);

        //input for pattern params

        inputP_Rotation.SetText(p_angle.ToString("f0"), true);
        // Meters to millimeters: 0.001 is shown as "1".
        inputP_width.SetText(FUtilities.FloatToString(p_jointWidth * 1000, "f0", false), true);

        patternStartToggles[(int)p_align].SetValue(true);

        if (myShape != null)
        {
            segmentsBlok.SetActive(myShape.shapeType == Shape.ShapeType.Polygon);
            shapeSegments.SetText(myShape.segments.ToString(), true);
        }
        else
        {
            segmentsBlok.SetActive(false);
        }
    }

    #region generalParams
    /// <summary>
    /// The typed value is an absolute angle, so the code rotates by the difference from the current
    /// local Z angle: from 30, typing 45 rotates by 15. It then moves the handles, refreshes the
    /// fields and re-slices the wall.
    /// </summary>
    public void SetupRotation(string _angle)
    {
        ShapesUI.InitURState();
        float angle;
        if (FUtilities.FloatTryParse(ref _angle, out angle))
        {
            float derivation = angle - myShape.transform.localEulerAngles.z;
            myShape.transform.Rotate(myShape.transform.forward, derivation);

            ShapesUI.handler.shapeResizer.UpdateControlPosition();
            UpdateStrings();
            ShapesUI.handler.SliceWall(null);
        }
        ShapesUI.CheckAddUR();

    }

    /// <summary>
    /// Width is written to the resizer's scale, and the resizer is then asked to update scale,
    /// position and handles. Values outside 0.002 to 1000 are rejected, and the fields are restored
    /// from the transform.
    /// </summary>
    public void SetupWidth(string _w)
    {
        ShapesUI.InitURState();
        float width;
        if (FUtilities.TryStringToFloat(ref _w, out width))
        {
            if (width < 0.002f || width > 1000)
            {
                UpdateStrings();
                return;
            }
            Vector3 scale = ShapesUI.handler.shapeResizer.transform.localScale;
            scale.x = width;
            ShapesUI.handler.shapeResizer.transform.localScale = scale;

            ShapesUI.handler.shapeResizer.UpdateScaleAndPosition();
            ShapesUI.handler.shapeResizer.UpdateControlPosition();
            UpdateStrings();
            ShapesUI.handler.SliceWall(null);
            Debug.Log("apply");
        }
        ShapesUI.CheckAddUR();

    }

    /// <summary>
    /// Same flow as SetupWidth, applied to the Y scale.
    /// </summary>
    public void SetupHeight(string _h)
    {
        ShapesUI.InitURState();
        float height;
        if (FUtilities.TryStringToFloat(ref _h, out height))
        {
            if (height < 0.002f || height > 1000)
            {
                UpdateStrings();
                return;
            }
            Vector3 scale = ShapesUI.handler.shapeResizer.transform.localScale;
            scale.y = height;
            ShapesUI.handler.shapeResizer.transform.localScale = scale;

            ShapesUI.handler.shapeResizer.UpdateScaleAndPosition();
            ShapesUI.handler.shapeResizer.UpdateControlPosition();
            UpdateStrings();
            ShapesUI.handler.SliceWall(null);
        }
        ShapesUI.CheckAddUR();
    }

    /// <summary>
    /// Inverse of the X formula in UpdateStrings: typed 1.0 with half width 0.5, bounds center 2
    /// and size 4 gives localPosition.x 1 + 0.5 + 2 - 2 = 1.5. Values outside 0 to 1000 only
    /// restore the fields.
    /// </summary>
    public void SetupPosX(string _x)
    {
        ShapesUI.InitURState();
        float posX;
        if (FUtilities.TryStringToFloat(ref _x, out posX))
        {
            if (posX < 0 || posX > 1000f)
            {
                UpdateStrings();
                return;
            }
            Vector3 worldPos = myShape.transform.localPosition;
            Vector3 half = myShape.transform.localScale * 0.5f;
            worldPos.x = posX + half.x + ShapesUI.handler.goBounds.center.x - ShapesUI.handler.goBounds.size.x * 0.5f;

            myShape.transform.localPosition = worldPos;

            ShapesUI.handler.shapeResizer.UpdateControlPosition();
            UpdateStrings();
            ShapesUI.handler.SliceWall(null);
        }
        ShapesUI.CheckAddUR();

    }

    /// <summary>
    /// Same as SetupPosX on the Y axis, using half height and the Y bounds.
    /// </summary>
    public void SetupPosY(string _y)
    {
        ShapesUI.InitURState();
        float posY;
        if (FUtilities.TryStringToFloat(ref _y, out posY))
        {
            if (posY < 0 || posY > 1000f)
            {
                UpdateStrings();
                return;
            }
            Vector3 worldPos = myShape.transform.localPosition;
            Vector3 half = myShape.transform.localScale * 0.5f;
            worldPos.y = posY + half.y + ShapesUI.handler.goBounds.center.y - ShapesUI.handler.goBounds.size.y * 0.5f;

            myShape.transform.localPosition = worldPos;

            ShapesUI.handler.shapeResizer.UpdateControlPosition();
            UpdateStrings();
            ShapesUI.handler.SliceWall(null);
        }
        ShapesUI.CheckAddUR();

    }

    /// <summary>
    /// Clamps to 3..12, so typing 20 gives 12. The wall is re-sliced only when the count changes,
    /// but the fields are refreshed either way so the clamped value shows. Text that does not parse
    /// leaves the field as typed.
    /// </summary>
    public void SetSegments(string _s)
    {
        ShapesUI.InitURState();
        int iVal;
        if (int.TryParse(_s, out iVal))
        {
            iVal = Mathf.Clamp(iVal, 3, 12);
            if (myShape.segments != iVal)
            {
                myShape.segments = iVal;
                ShapesUI.handler.shapeResizer.UpdateControlPosition();
                ShapesUI.handler.SliceWall(null);
            }
            UpdateStrings();
        }
        ShapesUI.CheckAddUR();
    }
    #endregion

    #region pattern part
    /// <summary>
    /// Acts only when the toggle turns on.
    /// </summary>
    public void OnExitPattern(bool _val)
    {
        if (!_val)
            return;
        ExitPatternUI();

    }

    /// <summary>
    /// Resets the parameters to the same defaults UpdatePatternUI uses, then clears the stored
    /// pattern. UpdateCurrentTypeUI then finds no parameters and shows the material UI.
    /// </summary>
    void ExitPatternUI()
    {
        ShapesUI.InitURState();
        p_align = TextAnchor.LowerCenter;
        p_angle = 0f;
        p_jointWidth = 0.001f;
        p_shift = Vector2.zero;

        currentModObj.ClearPatternForPart(objPart);
        UpdateCurrentTypeUI();
        ShapesUI.CheckAddUR();
    }

    /// <summary>
    /// UI input stays blocked while the surface applies the chosen material; the rows are rebuilt
    /// and the undo step is recorded once it finishes.
    /// </summary>
    public void SetupLot(FSMaterial _mat)
    {
        ShapesUI.enableUI = false;
        ShapesUI.InitURState();
        CommonHelper.RunCoroutine(currentModObj.ApplyPatternMat(objPart, _mat), () =>
        {
            ShapesUI.enableUI = true;
            UpdateMaterials(true);
            ShapesUI.CheckAddUR();
        });
    }

    public void OnEnterPattern(bool _val)
    {
        if (!_val)
            return;

        EnterPatternUI();
    }

    /// <summary>
    /// Starts from the default pattern. The material matching the pattern's first tile gets the
    /// current plain material's lot and color, so the surface keeps its look. Nothing happens when
    /// there is no default pattern.
    /// </summary>
    void EnterPatternUI()
    {
        currentLot = null;
        currentPattern = PatternManager.DefaultPattern;
        if (currentPattern != null)
        {
            ShapesUI.InitURState();
            p_jointWidth = currentPattern.jointWidth;
            p_angle = currentPattern.angle;
            p_shift = currentPattern.shift;
            p_align = TextAnchor.LowerCenter;

            materials = PatternManager.GetDefaultMaterialsForPattern(currentPattern);

            if (materials != null && myMatGO != null && myMatGO.cmc != null && myMatGO.cmc.setupedLot!=null)
            {
                for (int i = 0; i < materials.Count; i++)
                {
                    if (materials[i].matId == currentPattern.tiles[0].matId)
                    {
                        materials[i].lotId = myMatGO.cmc.setupedLot.id;
                        materials[i].color = myMatGO.cmc.mCol;
                    }
                }
            }


            // Copies the joint color swatch into the container's material.
            if (myMatGO != null && myMatGO.cmc != null)
                ApplyJointColor(jointColorImage.color);

            // After applying, UpdateCurrentTypeUI re-reads the now-stored parameters and switches
            // the panel to the pattern UI.
            ApplyPattern(() =>
            {
                ShapesUI.CheckAddUR();
                UpdateCurrentTypeUI();
            });

        }
    }

    /// <summary>
    /// Fetches tile-pattern lots and lists them. UI input is blocked until the list reports back,
    /// and a choice is routed to OnPatternChoose.
    /// </summary>
    public void ShowPattern()
    {

        StartCoroutine(UGlobalParameters.CurrentUser.CatalogObject.FindLotsByGroup(CatalogType.TilePattern.ToString(), (res) =>
        {
            ShapesUI.enableUI = false;
            LotsDisplayGUI.DisplayLots(res.lots, null, false, (_s) =>
            {
                ShapesUI.enableUI = true;
            }, OnPatternChoose);
        }, null));
    }

    /// <summary>
    /// The list closes even for a lot without pattern data, which is then ignored. materials is
    /// cleared so ApplyPattern sends none, and UpdateMaterials refills it once the apply finishes.
    /// </summary>
    public void OnPatternChoose(Lot _l)
    {
        ShapesUI.InitURState();
        LotsDisplayGUI.Close();
        if (_l.HasModifier("PatternData"))
        {
            currentLot = _l;
            materials = null;

            currentPattern = new FSPattern(JSON.JsonDecodeH(currentLot.Get2DModifierValue("PatternData", "")));

            if (currentPattern != null)
            {
                ApplyPattern(() =>
                {
                    ShapesUI.CheckAddUR();
                });
                UpdatePatternImage();
            }
        }
    }

    /// <summary>
    /// Uses the cached 56-pixel preview if present, otherwise loads it and sets it on completion;
    /// with no lot the default texture is shown.
    /// </summary>
    void UpdatePatternImage()
    {
        if (currentLot != null)
        {
            if (currentLot.GetPreviewImage(56) != null)
            {
                FUtilities.SetTextureToImage(patternPreviewImage, currentLot.GetPreviewImage(56) as Texture2D);
            }
            else
            {

                CommonHelper.RunCoroutine(currentLot.LoadPreviewImage(56), () =>
                {
                    FUtilities.SetTextureToImage(patternPreviewImage, currentLot.GetPreviewImage(56) as Texture2D);

                });
            }
        }
        else
        {
            FUtilities.SetTextureToImage(patternPreviewImage, ShapesUI.handler.defPatternTexture);
        }
    }

    /// <summary>
    /// Does nothing, and skips the callback, without a part or a surfaced object. A joint width at
    /// or below 0.0001 is replaced by the pattern's own width. UI input is blocked and the
    /// animation ring shown until the apply coroutine completes, after which fields, rows and saved
    /// parameters are refreshed before the callback runs.
    /// </summary>
    public void ApplyPattern(System.Action _callback = null)
    {
        if (objPart == null)
            return;

        if (currentModObj != null)
        {
            if (currentPattern != null && p_jointWidth <= 0.0001f)
            {
                p_jointWidth = currentPattern.jointWidth;
            }
            ShapesUI.enableUI = false;
            UGlobalParameters.EnableAnimationRing = true;
            CommonHelper.RunCoroutine(currentModObj.ApplyPatternToPart(objPart, currentLot, p_jointWidth, p_angle, p_align, p_shift, materials, currentPattern), () =>
            {
                UpdateStrings();
                UpdateMaterials(true);
                SavePatternParams();
                ShapesUI.enableUI = true;
                UGlobalParameters.EnableAnimationRing = false;

                if (_callback != null)
                    _callback();
            });
        }
    }

    /// <summary>
    /// Destroys the previous rows, then clones the prefab once per material under the prefab's
    /// parent. Each clone gets its display info matched by matId.
    /// </summary>
    public void CreateMaterials(List<FSMaterial> _mats, ArrayList arMaterials)
    {
        foreach (MatContGUI g in patternMatObjects.Keys)
        {
            Destroy(g.gameObject);
        }
        patternMatObjects = new Dictionary<MatContGUI, FSMaterial>();
        if (_mats == null || _mats.Count == 0)
            return;
        for (int i = 0; i < _mats.Count; i++)
        {
            MatContGUI go = Instantiate(patternMatPrefab, patternMatPrefab.transform.parent).GetComponent<MatContGUI>();
            go.gameObject.SetActive(true);
            go.SetupFSMaterial(_mats[i], GetMatInfoByMatId(_mats[i].matId, arMaterials), this);
            patternMatObjects.Add(go, _mats[i]);
        }
    }

    /// <summary>
    /// Returns the first entry whose "matId" matches, or an empty Hashtable when none does, so
    /// callers never receive null.
    /// </summary>
    public static Hashtable GetMatInfoByMatId(string matId, ArrayList arMaterials)
    {
        if (arMaterials != null)
        {
            for (int i = 0; i < arMaterials.Count; i++)
            {
                Hashtable ht = arMaterials[i] as Hashtable;
                if (ht != null && matId == CUtility.TryGetString(ht, "matId", ""))
                {
                    return ht;
                }
            }
        }
        return new Hashtable();
    }

    /// <summary>
    /// Ignores rows not created by CreateMaterials. Each color change is applied to the surface
    /// immediately, while saving and the undo step happen when the chooser closes.
    /// </summary>
    public void OnChooseMatColor(MatContGUI _g)
    {
        if (!patternMatObjects.ContainsKey(_g))
            return;
        ShapesUI.InitURState();
        FSMaterial mat = patternMatObjects[_g];
        POPColorChooser.CreateColorChooser(mat.color, (c) =>
        {
            _g.SetColorImage(new Color(c.r, c.g, c.b, 1f));
            mat.color = c;

            currentModObj.ApplyPatternColor(objPart, mat.matId, c);

        }, () =>
        {
            SavePatternParams();
            ShapesUI.CheckAddUR();
        });
    }
    
    /// <summary>
    /// Re-applies the stored pattern of another object _g using local copies of the parameters,
    /// leaving the panel's fields untouched. A "default" lot uses the default pattern; any other id
    /// is fetched from the server and the first result is used. It stops silently without a
    /// surfaced object or parameters.
    /// </summary>
    public IEnumerator ApplyPatternToGO(GameObject _g)
    {
        ModificableSurfacedObject so = CUtility.GetPOPObject(ShapesUI.handler.clickedGO) as ModificableSurfacedObject;

        if (so == null)
            yield break;

        Hashtable ht = so.GetPatternParamsForGO(_g);

        if (ht == null)
            yield break;

        string lotId = CUtility.TryGetString(ht, "lotId", "default");
        TextAnchor tp_align = (TextAnchor)CUtility.TryGetInt(ht, "align");
        float tp_angle = CUtility.TryGetFloat(ht, "angle");
        float tp_jointWidth = CUtility.TryGetFloat(ht, "jointWidth", 0.001f);
        Vector2 tp_shift = CUtility.TryGetVector2(ht, "shift", Vector2.zero);


        if (lotId.Equals("default"))
        {
            var pattern = PatternManager.DefaultPattern;
            if (pattern != null)
            {
                yield return so.ApplyPatternToPart(_g,null, tp_jointWidth, tp_angle, tp_align, tp_shift, null, pattern);
            }
        }
        else
        {
            SearchLotsResult res = null;
            yield return UGlobalParameters.CurrentUser.CatalogObject.GetLotsFromServerBy(lotId,null,null,null,null,null,null,0,0,Vector3.zero,Vector3.zero,(tres)=> { res = tres; },null,null,SortingType.None,null,null,null,null);

            if (res != null && res.lots != null && res.lots.Count > 0)
            {
                var loadedPattern = new FSPattern(JSON.JsonDecodeH(res.lots[0].Get2DModifierValue("PatternData", "")));

                yield return so.ApplyPatternToPart(_g, res.lots[0], tp_jointWidth, tp_angle, tp_align, tp_shift, null, loadedPattern);
            }
        }
    }

    /// <summary>
    /// Only a toggle turned on that belongs to the list counts; its index in the list becomes the
    /// anchor.
    /// </summary>
    public void ChangePatternStart(Toggle _t)
    {
        ShapesUI.InitURState();
        if (_t.isOn && patternStartToggles != null && patternStartToggles.Contains(_t))
        {
            p_align = (TextAnchor)patternStartToggles.IndexOf(_t);
            ApplyPattern(() =>
            {
                ShapesUI.CheckAddUR();
            });
        }
    }

    /// <summary>
    /// The angle is applied as typed, with no range limit.
    /// </summary>
    public void SetupPatternAngle(string _angle)
    {
        ShapesUI.InitURState();
        float angle = 0f;
        if (FUtilities.FloatTryParse(ref _angle, out angle))
        {
            p_angle = angle;

            ApplyPattern(() =>
            {
                ShapesUI.CheckAddUR();
            });
        }
    }

    /// <summary>
    /// Input is in millimeters: 5 becomes 0.005 m. Anything outside 1 to 20 mm restores the fields
    /// without applying.
    /// </summary>
    public void SetupPatternJointWidth(string _w)
    {
        ShapesUI.InitURState();
        float width = 0f;
        if (FUtilities.TryStringToFloat(ref _w, out width, false))
        {
            width = width / 1000;//convert to meters
            if (width < 0.001f || width > 0.02f)
            {
                UpdateStrings();
                return;
            }
            p_jointWidth = width;

            ApplyPattern(() =>
            {
                ShapesUI.CheckAddUR();
            });
        }
    }

    /// <summary>
    /// Expects myMatGO and its cmc to be non-null, as EnterPatternUI checks before calling.
    /// </summary>
    void ApplyJointColor(Color col)
    {
        myMatGO.cmc.mod.AddColor(col);
        myMatGO.ApplyMatToMyGo(myMatGO.cmc.setupedLot, myMatGO.cmc);
    }

    /// <summary>
    /// Each color change is applied immediately; on close the undo step is recorded and the
    /// material UI is refreshed.
    /// </summary>
    public void ChooseJointColor()
    {
        ShapesUI.InitURState();
        POPColorChooser.CreateColorChooser(jointColorImage.color, (c) =>
        {
            jointColorImage.color = c;
            ApplyJointColor(c);

        }, () =>
        {
            ShapesUI.CheckAddUR();
            MaterialSetterGUI.handler.UpdateMats();
        });
    }

    /// <summary>
    /// Shift multiplies the step by 10 and Alt divides it by 10, so both together cancel out. The
    /// shift is clamped to half the shape width either way: width 2 allows -1 to 1.
    /// </summary>
    public void SetHorShift(float _side)
    {
        if (HotKeysManager.ShiftDown)
            _side *= 10;
        if (HotKeysManager.AltDown)
            _side /= 10;
        ShapesUI.InitURState();
        p_shift.x = Mathf.Clamp(p_shift.x + _side, -shapeGO.transform.localScale.x * .5f, shapeGO.transform.localScale.x * .5f);

        ApplyPattern(() =>
        {
            ShapesUI.CheckAddUR();
        });
    }

    /// <summary>
    /// Vertical counterpart of SetHorShift, clamped by half the shape height.
    /// </summary>
    public void SetVertShift(float _side)
    {
        if (HotKeysManager.ShiftDown)
            _side *= 10;
        if (HotKeysManager.AltDown)
            _side /= 10;
        ShapesUI.InitURState();
        p_shift.y = Mathf.Clamp(p_shift.y + _side, -shapeGO.transform.localScale.y * .5f, shapeGO.transform.localScale.y * .5f);

        ApplyPattern(() =>
        {
            ShapesUI.CheckAddUR();
        });
    }
    #endregion

    #endregion
}
