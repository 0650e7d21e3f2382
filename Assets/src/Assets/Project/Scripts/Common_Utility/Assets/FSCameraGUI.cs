/*
 * Plan marker for one tour camera. SetCamera binds an FSCamera and places the marker, Init loads
 * preview data and task status and then refreshes the status and show-on-plan colors, and Update
 * keeps the changed icon in step with the camera. Selection runs through camToggle to the shared
 * tourCamGUI menu. While selected, the Delete key asks tourSettings for a confirmed removal, and a
 * click outside the UI deselects the marker. Dragging and rotating run as per-frame coroutines
 * that write the marker's position and yaw back into myCam, and SetAsStartCam moves the floor's
 * start-camera number onto this marker.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class FSCameraGUI : MonoBehaviour {
	public FSCamera myCam;
    
	public Transform toggleObj;
    public Toggle camToggle;
    public Image changedIcon;
    public Image statusImage;
    public TourSettings tourSettings;
    public GameObject firstNumber;
    public FSCameraHandler camHandler;
    public string preview;
    public string original;
    public TourCamGUI tourCamGUI;

    public RenderTaskStatus taskStatus = RenderTaskStatus.None;

    /// <summary>
    /// Tint captured in Init and restored whenever the camera is shown on the plan again.
    /// </summary>
    private Color originalToggleColor = Color.white;
    
    /// <summary>
    /// Looked up again on every access, so it follows whatever Image sits under toggleObj at that
    /// moment; it is null when toggleObj is unset.
    /// </summary>
    private Image toggleImage {
        get {
            return toggleObj != null ? toggleObj.GetComponentInChildren<Image>() : null;
        }
    }

    public bool onSelectChange {
        get {
            return true;
        }
        // Setting true opens the camera menu for this GUI; setting false closes it.
        set {
            if (value) {
                tourCamGUI.SetupCam(this);
            } else {
                OnDisable();
                tourCamGUI.CloseCamMenu();    
            }
        }
    }

    public bool isStartCam {
        get {
            // True only when the camera's floor exists in the current flat and that floor names
            // this camera's id as its start camera.
            return ProjectsManager.CurrentFlat.GetFloor(myCam.floorId) != null && ProjectsManager.CurrentFlat.GetFloor(myCam.floorId).StartCamId == myCam.id;
        }
    }
    
    public void OnDisable() {
        // Closes the shared menu only when it is showing this camera, so disabling another marker
        // leaves the menu open.
        if (tourCamGUI.myCam == this)
            tourCamGUI.CloseCamMenu();
    }
    
    public void OnSelect(bool _val) {
        if (_val) {
            tourCamGUI.SetupCam(this);
        } else {
            tourCamGUI.CloseCamMenu();    
        }
    }
    
    public void OnShowOnPlanToggle(bool _val) {
        myCam.showOnPlan = _val;
        UpdateShowOnMapColor();
    }

    public void SetSelected(bool _val) {
        camToggle.isOn = _val;
    }

    /// <summary>
    /// Reads "original" and "preview", and passes the preview through GetImageSize with 76 by 76.
    /// The key "task_status" wins over "taskStatus"; with neither key the status is left unchanged,
    /// and a present value that cannot be read becomes -1. Null data clears both strings and resets
    /// the status to None.
    /// </summary>
    public void Init(System.Collections.Hashtable data) {
        if (data != null) {
            original = CUtility.TryGetString(data, "original");
            preview = CUtility.TryGetString(data, "preview");
            preview = FUtilities.GetImageSize(preview, 76, 76);
            if (data.ContainsKey("task_status"))
                this.taskStatus = (RenderTaskStatus)CUtility.TryGetInt(data, "task_status", -1);
            else if (data.ContainsKey("taskStatus"))
                this.taskStatus = (RenderTaskStatus)CUtility.TryGetInt(data, "taskStatus", -1);
            
            // Refresh the open menu's preview only when the menu belongs to this camera.
            if (tourCamGUI.myCam == this)
                tourCamGUI.UpdatePreview();
        } else {
            original = preview = null;
            this.taskStatus = RenderTaskStatus.None;
        }

        originalToggleColor = toggleImage != null ? toggleImage.color : Color.white;
        UpdateStatusImageColor();
        UpdateShowOnMapColor();
    }

    private void UpdateStatusImageColor() {
        if (statusImage != null)
            statusImage.color = WidgetGUICOntroller.ColorGetStatusColor(taskStatus);
    }
    
    private void UpdateShowOnMapColor() {
        if (toggleObj == null || toggleImage == null)
            return;
        // Grey marks a camera that is hidden from the plan.
        toggleImage.color = myCam.showOnPlan ? originalToggleColor : Color.gray; 
    }
    
    void Update() {
        // DELETE KEY
        if (camToggle.isOn) {
            if (InputVCR.handler.GetKey(KeyCode.Delete)) {
                // The shortcut is skipped while an input field has focus, so pressing Delete
                // inside text never removes the camera; removal itself happens only in the confirm
                // callback.
                if (EventSystem.current.currentSelectedGameObject == null 
                    || (EventSystem.current.currentSelectedGameObject != null 
                        && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() == null)) {
                    tourSettings.RemoveCameraConfirm(this, () => {
                        tourSettings.RemoveCamera(this);
                    }, () => {
                        return;
                    });
                }
            }
            
            // A left-button release over the scene, not over the UI, deselects the marker.
            if (InputVCR.handler.GetMouseButtonUp(0) && !FUtilities.IsPointOnInterface()) {
                camToggle.isOn = false;
            }
        }
        
        // Jump cameras never show the changed icon. For other cameras the icon mirrors
        // myCam.changed and is written only when it differs.
        if (myCam.isJump) {
            changedIcon.enabled = false;
        } else {
            if (myCam.changed != changedIcon.enabled)
                changedIcon.enabled = myCam.changed;    
        }
    }
    
    public void SetCamera(FSCamera _myCam) {
        myCam = _myCam;
        // The marker lies flat with an x rotation of 90, and only toggleObj carries the camera's
        // yaw.
        transform.position = myCam.position;
        transform.eulerAngles = new Vector3(90, 0, 0);
        toggleObj.eulerAngles = new Vector3(90, myCam.euler.y, 0);
    }

    public void OnStartRotation() {
       StartCoroutine(RotateCam());
    }

    IEnumerator RotateCam() {
        while (true) {
            if (InputVCR.handler.GetMouseButtonUp(0))
                break;
            // Each frame the yaw is the signed angle from world forward to the pointer's direction
            // on the plane, and the sign of the cross product's y picks the side. For example, dir
            // (1,0,0) gives +90 and dir (-1,0,0) gives -90. The loop ends when the left button is
            // released.
            var dir = FUtilities.MouseRayToPlanePos - toggleObj.position;
            dir.y = 0;
            float z = Vector3.Angle(Vector3.forward, dir) * Mathf.Sign(Vector3.Cross(Vector3.forward, dir).y);
            Vector3 euler = toggleObj.eulerAngles;
            toggleObj.eulerAngles = new Vector3(euler.x, z, euler.z);
            if (myCam != null)
                myCam.euler.y = toggleObj.eulerAngles.y;
            yield return null;
        }
    }

    public void OnStartDrag() {
        if (!Input.GetMouseButton(0))
            return;
        
        // Offset between the grab point, taken at the marker's height, and the marker itself.
        // Keeping it during the drag stops the marker from jumping under the pointer.
        var planePos = FUtilities.MouseRayToPlanePos;
        planePos.y = transform.position.y;
        shouldDrag = true;
        StartCoroutine(DragCam(planePos - transform.position));
    }

    /// <summary>
    /// Cleared by OnEndDrag, which ends the DragCam loop on its next frame.
    /// </summary>
    bool shouldDrag = false;

    public void OnEndDrag() {
        shouldDrag = false;
    }

    /// <summary>
    /// Hides the number on the GUI that holds the floor's old start camera, shows it on this
    /// marker, then stores this camera's id. Does nothing if the floor or the GUI list is missing.
    /// </summary>
    public void SetAsStartCam() {
        Floor floor = ProjectsManager.CurrentFlat.GetFloor(myCam.floorId);
        if (floor == null)
            return;

        var gus = TourSettings.TourCamsGuis;
        if (gus == null)
            return ;
        
        for (int i = 0; i < gus.Count; i++) {
            if (gus[i].myCam.id == floor.StartCamId) {
                gus[i].firstNumber.SetActive(false);
                break;
            }
        }

        firstNumber.SetActive(true);
        floor.StartCamId = myCam.id;
    }
    
    IEnumerator DragCam(Vector3 _diff) {
        while (shouldDrag) {
            var pos = FUtilities.MouseRayToPlanePos;
            // The marker follows the pointer minus the grab offset. The marker keeps its own y,
            // and myCam keeps its own height.
            transform.position = new Vector3(pos.x, transform.position.y, pos.z) - _diff;
            myCam.position = new Vector3(transform.position.x, myCam.position.y, transform.position.z);
            yield return null;
        }
        
        // After release the camera takes the id of the room under its final position; outside any
        // room the old roomId stays.
        var room = CUtility.GetRoomAtPoint(myCam.position);
        if (room != null) {
            myCam.roomId = room.id;
        }
    }

    #region Start Camera

    public void SetThisCamAsStart() {
        SetAsStartCam();
    }
    #endregion
}
