/*
 * Drives a singleton editing panel and two draggable 3D marker points that let the user upload,
 * place, rotate, scale, show, hide and delete a background image (the substrate) lying under the
 * current floor's plan. A static handler set in Awake, and the static Current substrate, are
 * shared by the static entry points EnableAndShowUI, EnableSubstrate, HideForPlan and Disable,
 * while project and floor events re-point Current. Edits come from the input fields or from mouse
 * drags in Update and MovePoint; they change the substrate's transform, and the markers' positions
 * are then written back into the substrate's p1 and p2 by SaveChagesPointsToSubstrate. Uploading
 * runs an image picker, a multipart POST and the substrate's SetUrl, and deleting posts to the
 * server before clearing local state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

/// <summary>
/// Much of the code moves transform.parent, which also holds the markers, link line and controls,
/// rather than this object; Awake disables the component so that Update runs only after
/// EnableAndShowUI re-enables it.
/// </summary>
public class SubstrateControl : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; Disable and the first line of EnableSubstrate dereference it, so Awake
    /// must have run before they are called.
    /// </summary>
    public static SubstrateControl handler;

    public GameObject substrateObj;
    public GameObject about;
    public GameObject aiButton;
    public Toggle showSubstr;
    public Image prev;
    public InputField i_rotation;
    public InputField i_scale;
    public CanvasGroup myCg;
    /// <summary>
    /// Substrate of the current floor, set by project and floor events and by EnableAndShowUI; it
    /// is null when there is no project, flat or floor.
    /// </summary>
    public static Substrate Current
    {
        get;
        private set;
    }
    public static bool SubstrateShowed
    {
        get
        {
            if (Current == null) { return false; }
            return Current.Show;
        }
    }

    public static bool SubstrateHasTexture
    {
        get
        {
            if (Current == null) { return false; }
            return Current.image != null;
        }
    }

    /// <summary>
    /// The panel's active state serves as the flag for editing mode; Update and OnSwitchFloor
    /// branch on it.
    /// </summary>
    public static bool ShowedDialog
    {
        get
        {
            if (handler == null)
                return false;
            return handler.substrateObj.activeSelf;
        }
    }

    /// <summary>
    /// Without a loaded image this returns a 4×4×4 box around SpaceLimiter.Center; otherwise it is
    /// the renderer's world size centred on the substrate's position.
    /// </summary>
    public static Bounds CurrentBounds
    {
        get
        {
            if (Current == null || Current.image == null)
            {
                var center = SpaceLimiter.Center;
                return new Bounds(center, Vector3.one * 4f);
            }
            else
                return new Bounds(Current.transform.position, Current.Renderer.bounds.size);
        }
    }


    /// <summary>
    /// Read only by HideForPlan: when true, entering plan mode hides the substrate instead of
    /// tinting it.
    /// </summary>
    public static bool HidedOnPlan
    {
        get;
        set;
    }

    ProjectEventsSubscriber flatSubscriber;

    /// <summary>
    /// Set by HideForPlan(true) and restored by HideForPlan(false), so calls must come in pairs; a
    /// second hide in a row overwrites it with the already changed visibility.
    /// </summary>
    private static bool saveShowSubstrate;

    /// <summary>
    /// Panel height read in Awake; ShowUI subtracts 60 from it when the AI button is hidden.
    /// </summary>
    private float onStartHeight = 300f;

    /// <summary>
    /// Entering plan mode saves the current visibility, shows the substrate unless HidedOnPlan is
    /// set, and tints it with PlanColor; leaving restores both. The colour goes on sharedMaterial,
    /// so every renderer using that material changes too.
    /// </summary>
    public static void HideForPlan(bool hide)
    {
        if (Current == null || Current.Renderer == null)
            return;
        if (hide)
        {
            saveShowSubstrate = Current.Show;
            Current.SetShow(!HidedOnPlan);
            if (!HidedOnPlan)
            {
                Current.Renderer.sharedMaterial.color = Substrate.PlanColor;
            }
        }
        else
        {
            Current.SetShow(saveShowSubstrate);
            Current.Renderer.sharedMaterial.color = Substrate.NormalColor;
        }
    }

    public static void Disable()
    {
        handler.DisableAndHideUI();
    }

    /// <summary>
    /// Runs after the server confirms a deletion. The transform is reset first, while the markers
    /// still give a length, and the texture is destroyed before SetImage(null) drops the reference
    /// to it.
    /// </summary>
    void ClearSubstrate()
    {
        if (Current == null)
            return;
        Debug.Log("CLEAR SUBSTRATE!");
        ResetSubstrateTransform(Current);
        DisableAndHideUI();
        Current.Reset();
        Destroy(Current.image);
        Current.SetImage(null);
        showSubstr.SetValue(false);
        CheckEyeToggle();

        if (prev.sprite != null)
        {
            Destroy(prev.sprite);
            prev.sprite = null;
            prev.transform.parent.gameObject.SetActive(false);
        }
    }



    /// <summary>
    /// The panel height is read before anything resizes it, and the component starts disabled. It
    /// subscribes to project change, floor switch and view mode change.
    /// </summary>
    void Awake()
    {
        onStartHeight = (substrateObj.transform as RectTransform).rect.height;
        handler = this;
        enabled = false;
        flatSubscriber = new ProjectEventsSubscriber(OnCurrentProjectChange, OnSwitchFloor, null, null, null, OnProjectViewModeChange);
        flatSubscriber.Subscribe(true);
        CheckEyeToggle();
        CleanupOldObjects();
    }


    /// <summary>
    /// Unsubscribing keeps the events from calling back into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        flatSubscriber.Unsubscribe();
    }

    /// <summary>
    /// Strips any collider, renderer and mesh filter from this object and destroys a sibling named
    /// "Cylinder" if one exists.
    /// </summary>
    void CleanupOldObjects()
    {
        CUtility.TryRemoveComponent<Collider>(gameObject);
        CUtility.TryRemoveComponent<Renderer>(gameObject);
        CUtility.TryRemoveComponent<MeshFilter>(gameObject);
        var cyl = CUtility.GetObjectByName(transform.parent.gameObject, "Cylinder");
        if (cyl != null)
            Destroy(cyl);
    }

    void CheckEyeToggle()
    {
    }

    void OnCurrentProjectChange(Project project)
    {
        // The null-conditional chain makes Current null when the project, flat or floor is
        // missing.
        Current = project?.Flat?.currentFloor?.substrate;
        CheckEyeToggle();
    }

    void OnProjectViewModeChange(ProjectViewMode mode)
    {
        if (mode == ProjectViewMode.InPre3D)
        {
            CloseUI();
        }
    }

    /// <summary>
    /// Whether the dialog was open is read before CloseUI deactivates it; if it was, the panel
    /// reopens for the new floor's substrate, otherwise only Current changes. The floor must not be
    /// null.
    /// </summary>
    void OnSwitchFloor(Floor floor)
    {
        var inSubstrate = ShowedDialog;
        CloseUI();
        if(inSubstrate)
        {
            EnableAndShowUI(floor.substrate);
        }
        else
            Current = floor.substrate;
        CheckEyeToggle();
    }



    /// <summary>
    /// The AI button appears only when plan-recognition goods exist, and the panel is 60 units
    /// shorter without it. Mouse watching stays off until CloseUI turns it back on. The old preview
    /// is destroyed so that UpdateUI can rebuild it from the current image.
    /// </summary>
    void ShowUI(bool _sendStat = true)
    {
        aiButton.SetActive(StoreManager.planRecognitionGoods != null);
        (substrateObj.transform as RectTransform).sizeDelta = new Vector2((substrateObj.transform as RectTransform).sizeDelta.x, onStartHeight - (StoreManager.planRecognitionGoods != null ? 0f : 60f));
        substrateObj.SetActive(true);
        if (_sendStat)
            SendStats("scratch_view");
        MouseControl.watchMouse = false;

        Destroy(prev.sprite);
        prev.sprite = null;
        prev.transform.parent.gameObject.SetActive(false);

        UpdateUI();
    }
    public void SendStats(string _event)
    {
        AnalyticsManager.CustomEvent("project_event", _event, UGlobalParameters.ProjectId);
    }

    /// <summary>
    /// Unknown statuses leave the button untouched; "sent", for example, makes it non-interactable
    /// and sets its caption to the translation of that entry's key.
    /// </summary>
    public static void SetAIButtonStatus(string status)
    {
        if (handler == null)
            return;
        var p = default(KeyValuePair<string,bool>);

        if (status2captionKey.TryGetValue(status, out p))
        {
            handler.aiButton.GetComponent<Selectable>().interactable = p.Value;
            var caption = handler.aiButton.GetComponentInChildren<TextMeshProUGUI>();
            if (caption != null)
                caption.text = LanguageManager.GetTranslateWord(p.Key);
        }
    }
    /// <summary>
    /// Maps each recognition status to a translation key for the caption and to whether the button
    /// can be clicked.
    /// </summary>
    private static readonly Dictionary<string, KeyValuePair<string, bool>> status2captionKey = new Dictionary<string, KeyValuePair<string, bool>>
    {
        { "none", new KeyValuePair<string, bool>("Homework No recognition",  false) },
        { "new",  new KeyValuePair<string, bool>("Homework Needs recognition" ,  true) },
        { "sent", new KeyValuePair<string, bool>("Homework Recognition in progress" ,  false) } ,
        { "ready_to_use", new KeyValuePair<string, bool>("Homework Apply recognition" ,  true) } ,
        { "error", new KeyValuePair<string, bool>("Homework Retry recognition" ,  true) }
    };

    /// <summary>
    /// The canvas group stays non-interactable unless the substrate has an image. The rotation
    /// field shows whole degrees, so 37.6 appears as "38".
    /// </summary>
    void UpdateUI()
    {
        myCg.interactable = false;
        if (Current != null)
        {
            showSubstr.interactable = Current.image != null;
            if (Current.image != null)
            {
                FUtilities.SetTextureToImage(prev, (Current.image as Texture2D));
                prev.transform.parent.gameObject.SetActive(true);
                myCg.interactable = true;

            }
            else
            {
                Destroy(prev.sprite);
                prev.sprite = null;
                prev.transform.parent.gameObject.SetActive(false);
            }
            i_rotation.text = Current.Angle.ToString("f0");
            // The scale field shows the distance between the saved marker positions; p1 (0,0,0)
            // and p2 (0,0,3) give 3, the length ApplyScale reads back.
            i_scale.SetText(FUtilities.FloatToString((Current.p1 - Current.p2).magnitude), true);
        }

        showSubstr.SetValue(CurrentSubstrateEnabled);
    }

    /// <summary>
    /// Re-enables mouse watching, hides the markers and controls, and deactivates the panel, which
    /// makes ShowedDialog false.
    /// </summary>
    public void CloseUI()
    {
        MouseControl.watchMouse = true;
        HidePoints();
        substrateObj.SetActive(false);
    }

    bool CurrentSubstrateEnabled
    {
        get
        {
            if (Current == null)
                return false;
            return Current.Show;
        }
    }

    /// <summary>
    /// Toggle callback: applies visibility without broadcasting renderer changes, and refreshes the
    /// markers only while the dialog is open.
    /// </summary>
    public void OnShowSubstrate(bool _val)
    {
        EnableSubstrate(_val, false);
        if (ShowedDialog)
            ShowAddition(_val);
    }
    /// <summary>
    /// Text that is not a number is ignored. The markers are converted to substrate-local
    /// coordinates before SetAngle and back afterwards, so they turn with the image and stay on the
    /// same image features.
    /// </summary>
    public void OnChangeRot(string _val)
    {
        float f;
        if (float.TryParse(_val, out f))
        {
            Vector3 p1 = Current.transform.InverseTransformPoint(point1.position);
            Vector3 p2 = Current.transform.InverseTransformPoint(point2.position);
            Current.SetAngle(f);
            point1.position = Current.transform.TransformPoint(p1);
            point2.position = Current.transform.TransformPoint(p2);
            PlaceLink();
            SaveChagesPointsToSubstrate(Current);
        }
    }

    /// <summary>
    /// SetupScale rejects values of zero or less, so an empty or invalid field changes nothing
    /// beyond a warning.
    /// </summary>
    public void ApplyScale()
    {
        SetupScale(FUtilities.StringToFloat(i_scale.text));
    }

    /// <summary>
    /// Exits fullscreen before the image picker opens.
    /// </summary>
    public void LoadSubstrate()
    {
        if (Screen.fullScreen)
            Screen.fullScreen = false;
        SendStats("scratch_upload");
        StartCoroutine(ReloadSubstrateIE());
    }

    /// <summary>
    /// Records whether an image existed before the upload. A cancelled or failed upload leaves the
    /// image null and only the global flags are restored. A first load centres the substrate under
    /// the camera's x and z at the parent's height; a reload keeps the previous position.
    /// </summary>
    private IEnumerator ReloadSubstrateIE(bool loadFromPCNow = false)
    {
        var loadFirstTime = Current.image == null;
        yield return StartCoroutine(RunUploadSubstrate(loadFromPCNow));
        GLobalUI.enableGlobalUI = false;
        UGlobalParameters.EnableAnimationRing = true;

        if (Current.image == null)
        {
            DevDebug.Log("Load substrate canceled!");
        }
        else
        {
            transform.parent.BroadcastMessage("EnableRenderer", true, SendMessageOptions.DontRequireReceiver);

            var newPos = loadFirstTime ? new Vector3(CCamera.main.transform.position.x, transform.parent.localPosition.y, CCamera.main.transform.position.z):transform.parent.localPosition;

            ShowSubstrate(newPos, true);
            yield return null;

            // Reuses the number already in the scale field, so a replaced image takes the previous
            // length between the markers.
            ApplyScale();
            showSubstr.isOn = true;
            showSubstr.interactable = Current != null;
            UpdateUI();
            EnableSubstrate(true, true);
            SendStats("scratch_uploaded");
        }
        CheckEyeToggle();
        UGlobalParameters.EnableAnimationRing = false;
        GLobalUI.enableGlobalUI = true;
    }


    /// <summary>
    /// The stats event is sent even when there is no texture; the reset happens only when an image
    /// exists, and the panel then reopens without a second stats event.
    /// </summary>
    public void OnResetSubstrate()
    {
        SendStats("scratch_cancel");
        if (!SubstrateHasTexture)
            return;
        ResetSubstrate(Current);
        ShowUI(false);

        showSubstr.isOn = true;
    }

    /// <summary>
    /// Disabling the component also stops Update.
    /// </summary>
    void DisableAndHideUI()
    {
        CloseUI();
        enabled = false;
    }





    /// <summary>
    /// Moves the marker parent to the substrate. If p1 is longer than the renderer's bounds
    /// diagonal, p1 and p2 are used as world positions, otherwise as local ones: bounds size
    /// (10,0,8) has length about 12.8, so p1 (20,0,0) counts as world. Both markers are lifted by
    /// vup.
    /// </summary>
    void SetupPositionsBySubstrate(Substrate sub)
    {
       transform.parent.position = sub.transform.position;

        DevDebug.Log($"Set positions by substrate: sub.bounds {sub.Renderer.bounds}, sub.p1: {sub.p1}, check: {sub.Renderer.bounds.size.magnitude < sub.p1.magnitude}");
        DevDebug.Log($"Set positions by substrate: sub.bounds {sub.Renderer.bounds.size.magnitude}, sub.p1: {sub.p1.magnitude}");
        if (sub.Renderer.bounds.size.magnitude < sub.p1.magnitude)
        {
            point1.position = sub.p1 + vup;
            point2.position = sub.p2 + vup;
        }
        else
        {
            point1.localPosition = sub.p1 + vup;
            point2.localPosition = sub.p2 + vup;
        }
        ScalePoints(sub.transform.localScale.magnitude);
        PlaceLink();
    }



    /// <summary>
    /// Markers are found once, by child names containing "1" or "2"; a name containing both matches
    /// point1. The height is forced to 0.1 whatever pos holds.
    /// </summary>
    void ShowSubstrate(Vector3 pos, bool showAddition)
    {
        if (point1 == null || point2 == null)
        {
            foreach (Transform child in transform.parent)
            {
                if (child.name.Contains("1"))
                {
                    point1 = child;
                }
                else if (child.name.Contains("2"))
                {
                    point2 = child;
                }
            }
        }

        Current.SetShow(true);
        CheckEyeToggle();
        pos.y = 0.1f;
        SetLocalPosition(pos);
        ShowAddition(showAddition);
    }



    void HidePoints()
    {
        ShowAddition(false);
    }

    void ShowPoints()
    {
        ShowAddition(true);
    }

    /// <summary>
    /// Height added to stored marker positions in SetupPositionsBySubstrate; SetupScale pins the
    /// markers at y 0.2 instead.
    /// </summary>
    [SerializeField]
    Vector3 vup = Vector3.up * 0.2f;

    public Transform point1;
    public Transform point2;

    public UI3DLine linkLine;
    public GameObject controls;
    /// <summary>
    /// Markers, link line and controls are visible only when show is requested and the substrate is
    /// shown; nothing else is done once they end up hidden.
    /// </summary>
    void ShowAddition(bool show)
    {
        var isShown = show && CurrentSubstrateEnabled;
        controls.SetActive(isShown);
        point1.gameObject.SetActive(isShown);
        point2.gameObject.SetActive(isShown);
        linkLine.gameObject.SetActive(isShown);
        if (!controls.activeSelf)
            return;
        if (point1 == null || point2 == null)
            return;
        PlaceLink();
        if (Current == null)
            return;
        // Putting the substrate on the Substrate layer lets Update's raycast hit it, and the
        // broadcast parents corner objects to the substrate's transform.
        if (show)
        {
            Current.gameObject.layer = LayerMask.NameToLayer("Substrate");
            Current.tag = "Untagged";
            transform.parent.BroadcastMessage("SetCornerParent", Current.transform, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            Current.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            Current.tag = "Substrate";
        }
        CUtility.TryEnableCollider<Collider>(Current.gameObject, show);
    }

    /// <summary>
    /// Works only while the dialog is open. A left click that is not over the interface casts up to
    /// 10000 units against the Substrate layer, and a hit on an object not tagged "Substrate"
    /// starts a drag from the hit point. Escape closes the panel, after which this method returns
    /// early.
    /// </summary>
    void Update()
    {
        if (!ShowedDialog)
            return;
        if (InputVCR.handler.GetMouseButtonDown(0))
        {
            if (FUtilities.IsPointOnInterface())
                return;
            if (point1 == null || point2 == null)
                return;
            {
                RaycastHit hit = new RaycastHit();

                // Shifting 1 by the layer index builds a mask for that single layer.
                if (UnityEngine.Physics.Raycast(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 10000f, 1 << LayerMask.NameToLayer("Substrate")))
                {
                    if (!hit.transform.tag.Equals("Substrate"))
                    {
                        StartCoroutine(MovePoint(hit.transform, hit.point));
                    }
                }
            }

        }
        if (InputVCR.handler.GetKeyUp(KeyCode.Escape))
            CloseUI();
    }
  

    /// <summary>
    /// The line object sits at the markers' midpoint with its endpoints in its local space; markers
    /// at (0,0,0) and (4,0,0) give centre (2,0,0) and, with no rotation or scale, ends at (-2,0,0)
    /// and (2,0,0).
    /// </summary>
    void PlaceLink()
    {
        linkLine.transform.position = Vector3.Lerp(point1.position, point2.position, 0.5f);
        linkLine.point1 = linkLine.transform.InverseTransformPoint(point1.position);
        linkLine.point2 = linkLine.transform.InverseTransformPoint(point2.position);
        linkLine.Recalc();
    }

    /// <summary>
    /// Starting from the object's own position makes the drag offset zero at the first frame.
    /// </summary>
    public void OnBeginControlDrag(Transform _tr)
    {
        StartCoroutine(MovePoint(_tr, _tr.position));
    }

    /// <summary>
    /// Each frame while the button is held it raycasts onto MainPlane. Objects tagged
    /// substrateScaleControl rescale the substrate; anything else is moved by the mouse offset.
    /// After release the marker positions are saved into the substrate.
    /// </summary>
    IEnumerator MovePoint(Transform currentDraggedPoint, Vector3 point)
    {
        if (currentDraggedPoint == null)
            yield break;
        var scaling = false;
        Vector3 dd = Vector3.zero;
        Vector3 beginPos = currentDraggedPoint.position;
        Vector3 fpos = point;
        float coef = 1f;
        if (currentDraggedPoint.tag.Equals("substrateScaleControl"))
        {
            scaling = true;
            // Adding delta·coef to x and delta to z keeps the x:z ratio: x 2, z 1 gives coef 2,
            // and delta 0.5 turns them into 3 and 1.5.
            coef = Current.transform.localScale.x / Current.transform.localScale.z;
            beginPos = point;
        }
        DevDebug.Log($"point: {currentDraggedPoint}, tag: {currentDraggedPoint.tag}, scaling: {scaling}");
        int mask = 1 << LayerMask.NameToLayer("MainPlane");
        while (InputVCR.handler.GetMouseButton(0))
        {
            RaycastHit hit = new RaycastHit();
            if (UnityEngine.Physics.Raycast(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000f, mask))
            {
                if (scaling)
                {
                    // beginPos holds the last hit point, so this is the horizontal mouse movement
                    // since the previous frame.
                    beginPos = hit.point - beginPos;
                    beginPos.y = 0f;
                    dd = Current.transform.InverseTransformDirection(beginPos);
                    // The delta is positive when the movement points away from the substrate's
                    // centre in its local space, so dragging outward grows the image and dragging
                    // inward shrinks it.
                    float delta = dd.magnitude * Mathf.Sign(Vector3.Dot(dd, Current.transform.InverseTransformDirection(hit.point - Current.transform.position)));
                    Current.transform.localScale += new Vector3(delta * coef, 0f, delta);
                    beginPos = hit.point;
                }
                else
                {
                    // The offset is measured from the first hit and flattened, so the object keeps
                    // its height and its grab offset.
                    dd = hit.point - fpos;
                    dd.y = 0;
                    currentDraggedPoint.position = beginPos + dd;
                    // Dragging the object named "Substrate" carries the marker parent with it.
                    if (currentDraggedPoint.name.Equals("Substrate"))
                    {
                        transform.parent.position = currentDraggedPoint.position;
                    }
                    PlaceLink();
                }
            }
            yield return null;
        }
        SaveChagesPointsToSubstrate(Current);
    }

    /// <summary>
    /// The markers are taken into substrate-local space, Current.SetupScale gets the wanted length
    /// and the present world distance between them, and the markers are mapped back at height 0.2
    /// so they stay on the same image features after rescaling.
    /// </summary>
    void SetupScale(float len)
    {
        if (len <= 0)
        {
            Debug.LogWarning("Enter wrong len: " + len);
            return;
        }
        var p1 = Current.transform.InverseTransformPoint(point1.position);
        var p2 = Current.transform.InverseTransformPoint(point2.position);

        Current.SetupScale(len, (point1.position - point2.position).magnitude);
        ScalePoints(Current.transform.localScale.magnitude);
        p1 = Current.transform.TransformPoint(p1);
        p1.y = 0.2f;
        point1.position = p1;
        p2 = Current.transform.TransformPoint(p2);
        p2.y = 0.2f;
        point2.position = p2;
        SaveChagesPointsToSubstrate(Current);
        PlaceLink();
    }

    /// <summary>
    /// Stores the markers' local positions with y flattened to 0; SetupPositionsBySubstrate reads
    /// them back and adds vup.
    /// </summary>
    private void SaveChagesPointsToSubstrate(Substrate sub)
    {
        sub.p1 = point1.localPosition;
        sub.p2 = point2.localPosition;
        sub.p1.y = sub.p2.y = 0f;
    }

    /// <summary>
    /// A unit localScale has magnitude about 1.73, which gives markers of about 0.035 on each axis.
    /// </summary>
    void ScalePoints(float subScale)
    {
        Vector3 ss=new Vector3( 0.02f,0.02f,0.02f);//0.02 работает только для маленького масштаба
        point2.localScale = point1.localScale = (ss * subScale);
    }


    /// <summary>
    /// Deletion and its stats event happen only when the user confirms.
    /// </summary>
    public void DestroySubstrate()
    {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "delete substrate", null,
            () =>
            {
                StartCoroutine(DestroySubstrateIE());
                SendStats("scratch_delete");
            });
    }

    /// <summary>
    /// Busy is held for the whole request. On success the image is already cleared, so
    /// SubstrateHasTexture is false and both the markers and the substrate are hidden; on failure
    /// the error text is shown as a hint.
    /// </summary>
    private IEnumerator DestroySubstrateIE()
    {
        UGlobalParameters.Busy = true;
        yield return DeleteSubstrate(ProjectsManager.CurrentFlat.CurrentFloorID,
            () =>
            {
                UpdateUI();
                ShowAddition(SubstrateHasTexture);
                Current.SetShow(SubstrateHasTexture);
            },
              (_errorText) =>
            {
                UITHintManager.ShowHint(_errorText);
            });
        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// Resets the transform, then resizes the markers to the new scale and redraws the link between
    /// them.
    /// </summary>
    void ResetSubstrate(Substrate sub)
    {
        ResetSubstrateTransform(sub);

        ScalePoints(sub.transform.localScale.magnitude);
        PlaceLink();
    }

    /// <summary>
    /// Moving the marker parent and the substrate to the same local position keeps the markers'
    /// local coordinates valid against the image.
    /// </summary>
    void SetLocalPosition(Vector3 pos)
    {
        transform.parent.localPosition = pos;
        if (Current != null)
            Current.transform.localPosition = pos;
    }

    /// <summary>
    /// The marker distance is measured before Reset and clamped to 0.1–20, so 35 becomes 20 and
    /// 0.02 becomes 0.1. The substrate is then centred on SpaceLimiter at height 0.1, with the
    /// markers placed that distance apart along forward.
    /// </summary>
    void ResetSubstrateTransform(Substrate sub)
    {
        if (sub == null)
            return;
        var l = Mathf.Clamp((point1.position - point2.position).magnitude, 0.1f, 20f);
        sub.Reset();
        {
            SetLocalPosition(new Vector3(SpaceLimiter.Center.x, 0.1f, SpaceLimiter.Center.z));
            point1.localPosition = Vector3.zero;
            point2.localPosition = Vector3.forward * l;
        }
    }

    /// <summary>
    /// A null texture from the picker means cancel and ends the wait at once. Otherwise the texture
    /// is JPEG-encoded and uploaded, and the flag is set when SendLoadedTexture finishes, including
    /// on its error exits. The loop polls once a frame.
    /// </summary>
    private IEnumerator RunUploadSubstrate(bool loadFromPCNow = false)
    {
        bool substrateUploaded = false;
        UGlobalParameters.handler.imageUploadHelper.ShowHelper(
            (_t) =>
            {
                if (_t != null)
                {
                    var bytes = _t.EncodeToJPG();
                    CommonHelper.RunCoroutine(SendLoadedTexture(bytes), () =>
                    {
                        substrateUploaded = true;
                    });
                }
                else
                    substrateUploaded = true;
            }, InputVCR.handler.mousePosition, "jpg, jpeg, max 10MB", false, null, loadFromPCNow);

        while (!substrateUploaded)
            yield return null;
    }


    /// <summary>
    /// Posts the JPEG as multipart field "qqfile" with an X-Requested-With header, and the request
    /// carries the project and floor ids. A network error, an unparsable reply or a missing
    /// UploadCallbackHandler each clear Busy and stop.
    /// </summary>
    private IEnumerator SendLoadedTexture(byte[] bytes)
    {
        UGlobalParameters.Busy = true;
        var form = new WWWForm();

        form.AddBinaryData("qqfile", bytes, "substrate.jpg", "image/jpeg");
        var heads = WWWHelper.GetStandaloneReuesrtHeaders(form.headers);
        heads["X-Requested-With"] = "XMLHttpRequest";
        var requestUrl = WWWHelper.ServerApi + "/projects/uploadBG/?id=" + UGlobalParameters.ProjectId + "&floorId=" + ProjectsManager.CurrentFlat.currentFloor.id;

        var www = WWWHelper.GetUWR(requestUrl, form, heads);
        yield return www.SendWebRequest();
        Debug.LogFormat("On request to {0} ({2} bytes) response is {1}", www.url, www.downloadHandler.text, bytes.Length);
        if(WWWHelper.IsUWRError(www))
        {
            Debug.LogErrorFormat("On request to {0} error is {1}", www.url, www.error);
            UGlobalParameters.Busy = false;
            yield break;
        }
        var resp = www.downloadHandler.text;
        var hash = JSON.JsonDecodeH(resp);

        if (hash == null)
        {
            Debug.LogWarning("SaveChangesUploadedTexture: resp is NULL!");
            UGlobalParameters.Busy = false;
            yield break;
        }

        if ((bool)CUtility.TryGetValue(hash, "success", false))
        {
            // An UploadCallbackHandler must exist in the scene for a successful upload to be
            // applied.
            var uch = FindObjectOfType(typeof(UploadCallbackHandler)) as UploadCallbackHandler;
            if (uch == null)
            {
                Debug.Log("Can't find UploadCallbackHander");
                UGlobalParameters.Busy = false;
                yield break;
            }
            string url = "";
            var floorId = string.Empty;
            var data = CUtility.TryGetValue(hash, "data", null) as Hashtable;
            if (data != null)
            {
                var newUrl = (string)CUtility.TryGetValue(data, "url", string.Empty);
                if (!string.IsNullOrEmpty(newUrl))
                    url = newUrl;
                floorId = CUtility.TryGetValue(data, "floorId", string.Empty).ToString();
            }

            // When the reply has a URL, the image is loaded through SetUrl and the coroutine waits
            // for its completion callback before setting the floor's recognition status to "new".
            if (!string.IsNullOrEmpty(url))
            {
                var end = false;
                Current.SetUrl(url, true, () => { end = true; });
                while (!end)
                    yield return null;
            }
            PlanRecognitionWatcher.SetupRecognitionStatus(ProjectsManager.CurrentFlat.currentFloor, "new");
        }
        else
        {
            // On an unsuccessful reply the server's errorText is shown, or an empty hint if it has
            // none.
            UITHintManager.ShowHint((string)CUtility.TryGetValue(hash, "errorText", ""));
        }
        UGlobalParameters.Busy = false;
    }


    private IEnumerator DeleteSubstrate(int floorId, System.Action callback, System.Action<string> errorCalback)
    {
        UGlobalParameters.Busy = true;
        var requestUrl = WWWHelper.ServerApi + "/projects/deletebg/?id=" + UGlobalParameters.ProjectId + "&floorId=" + floorId;


        var www = WWWHelper.GetUWR(requestUrl);

        yield return WWWHelper.ThreeTriesWebRequest(www, res => www = res);
        Debug.LogFormat("On request to {0} response is {1}", www.url, www.downloadHandler.text);
        if(WWWHelper.IsUWRError(www))
        {
            Debug.LogErrorFormat("On request to {0} error is {1}", www.url, www.error);
            if (errorCalback != null)
                errorCalback(www.error);
            UGlobalParameters.Busy = false;
            yield break;
        }
        var hash = JSON.JsonDecodeH(www.downloadHandler.text);


        if (hash == null)
        {
            Debug.LogWarning("Delete substrate: resp is NULL!");
            if (errorCalback != null)
                errorCalback("Responce is null.");
            UGlobalParameters.Busy = false;
            yield break;
        }
        if (CUtility.TryGetBool(hash, "success", false))
        {
            // Local state is cleared before the callback, so the callback sees no texture.
            ClearSubstrate();
            if (callback != null)
                callback();
        }
        else
        {
            var errorText = CUtility.TryGetString(hash, "errorText", "");
            if (errorCalback != null)
                errorCalback(errorText);
        }
        UGlobalParameters.Busy = false;
    }


    /// <summary>
    /// Statuses other than "new" and "ready_to_use" do nothing.
    /// </summary>
    public void SendSubstrateToAI()
    {
        var status = ProjectsManager.CurrentFlat.currentFloor.GetOption("plan_recognition_status", "none");
        if (status == "new")
        {
            //Если статус new - значит тариф проверен. Можно отправлять в облако.
            StartCoroutine(SendSubstateToRecognitionIE(ProjectsManager.CurrentFlat.currentFloor));
        }
        else if(status == "ready_to_use")
        {
            //Если статус ready_to_use значит мы можно использовать разложенный план.В процессе разборов может вылезти сообщение о конечной оплате.
            myCg.interactable = false;
            // The panel stays non-interactable until the status check coroutine completes.
            CommonHelper.RunCoroutine(PlanRecognitionWatcher.CheckRecognitionStatus(ProjectsManager.CurrentFlat.currentFloor, true), () => { myCg.interactable = true; });
        }
    }

    /// <summary>
    /// Without recognition goods it only shows a hint. Otherwise it runs the payment check, which
    /// sets the floor's status to "sent" on success.
    /// </summary>
    private IEnumerator SendSubstateToRecognitionIE(Floor floor)
    {
        if(StoreManager.planRecognitionGoods == null)
        {
            //При отсутствии воможности пользоваться функцией дополнительно предупреждаем об этом. В гуи она уже скрыта и выше проверка на статус none срелает сама.
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            yield break;
        }
           

        UGlobalParameters.Busy = true;
        
        var otherParams = new Dictionary<string, object>();
       
        yield return WWWHelper.CheckAndPayProduct(StoreManager.planRecognitionGoods.id, "planrecognition", otherParams, string.Empty, string.Empty, (resp) =>
          {
              UITHintManager.ShowHintFromTranslation("planrecognition success");
              PlanRecognitionWatcher.SetupRecognitionStatus(floor, "sent");
          }, () =>
          {
              UITHintManager.ShowHintFromTranslation("planrecognition error");
          });

        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// A null substrate or a missing handler only logs an error. Current is set first because
    /// ShowPoints and SetupPositionsBySubstrate read it, and the component is enabled last so that
    /// Update starts with everything placed.
    /// </summary>
    public static void EnableAndShowUI(Substrate sub)
    {
        if (sub == null || handler == null)
        { Debug.LogError("Substrate null."); return; }
        Current = sub;
        handler.ShowPoints();
            handler.SetupPositionsBySubstrate(Current);
        
        handler.ShowUI();
        handler.enabled = true;
    }
    /// <summary>
    /// The toggle is updated only when its state differs from sen, and visibility is applied to
    /// Current if there is one.
    /// </summary>
    public static void EnableSubstrate(bool sen, bool showControls)
    {
        if (handler.showSubstr.isOn != sen)
            handler.showSubstr.SetValue(sen);
        if (Current != null)
        {
            Current.SetShow(sen);
        }
        // The single & binds tighter than &&, so the renderer broadcast happens only outside 3D,
        // when controls are requested and a handler exists.
        if (!URGui.in3D & showControls&&handler!=null)
        {
            handler.transform.parent.BroadcastMessage("EnableRenderer", sen, SendMessageOptions.DontRequireReceiver);
        }
    }
}
