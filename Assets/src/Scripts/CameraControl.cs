/*
 * Drives a camera over the floors of the current Flat. Input read each frame (wheel, zoom buttons,
 * keys, screen edges, mouse or two-finger drag) mostly writes two targets, tempCamPos and the
 * static tempOSize. Update eases the real transform and orthographic size toward those targets,
 * and SlideCamera keeps the point under the mouse fixed while zooming. Centering and screenshot
 * paths measure floor bounds from filtered renderers, with several fallbacks, and fit the camera
 * with MoveTillVisible or MoveTillVisibleIE. Other code reaches the instance through the static
 * handler, and programmatic moves toggle UGlobalParameters.controlCamera around their work.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    //===============================================================================
    // system fields
    //===============================================================================
    private Transform thisTransform;         
    /// <summary>
    /// Viewport-space pointer position from the previous drag frame; DragCamera subtracts the new
    /// position from it to get each frame's pan delta.
    /// </summary>
    private Vector3 beginPos;
    /// <summary>
    /// Target the centering code settles on: the bounds center raised by 5, or for an orthographic
    /// camera raised to clear the floor. StartCentringCamera snaps to it at the end and
    /// ChangeCamPos lerps toward it.
    /// </summary>
    private Vector3 centralPoint;
    /// <summary>
    /// Progress of ChangeCamPos's lerp. It advances by twice the frame time, so that move takes
    /// about half a second.
    /// </summary>
    private float coef = 0;
    /// <summary>
    /// Bounds most recently used for centering, after any empty-bounds fallback has been applied.
    /// </summary>
    private Bounds bo;

    private Camera thisCamera;
    private Flat currentFlat;


    public float MaxX;
    public float MaxY;
    public float MaxScale;
    public float MinScale;
    /// <summary>
    /// Target position. Input handlers and centering write here, and Update eases the transform
    /// toward it, so code that sets the transform directly without also setting this will be pulled
    /// back.
    /// </summary>
    public Vector3 tempCamPos;
    /// <summary>
    /// Optional scale for orthographic wheel steps, sampled at URGui.ZoomViewValue clamped to 0..1.
    /// </summary>
    public AnimationCurve curve;

    private float tempFloat;
    private float scrollValue;

    private bool isPOI = false;

    private Vector3 mPos;
    private Vector3 shift;
    /// <summary>
    /// Edge-scroll speed. It grows while the pointer stays in an edge band and returns to 0 once
    /// the pointer leaves.
    /// </summary>
    private float speed;
    /// <summary>
    /// Set in MoveCamEdge. It stays true only when the pointer is in none of the four edge bands,
    /// and in that case speed is reset.
    /// </summary>
    private bool overEdge;
    /// <summary>
    /// Stops StartCentringCamera from starting again while an earlier run is still waiting for the
    /// camera to settle.
    /// </summary>
    private bool _centeringInProcess;

    /// <summary>
    /// Static target orthographic size, shared by every instance and by the static fitting helpers;
    /// Update eases the camera's real size toward it.
    /// </summary>
    private static float tempOsize;

    public static float tempOSize
    {
        get { return tempOsize; }
        set { tempOsize = value; }
    }

    /// <summary>
    /// Four world points that ChangeCamPos requires to be on screen before it stops widening the
    /// view.
    /// </summary>
    private Vector3[] lastPoints = new Vector3[4];

    public float zoomSpeed = 2f;
    public float maxOrthoSize = 30f;
    /// <summary>
    /// Multiplies deltaTime to form Update's per-frame lerp factor. At 60 fps, 0.0167 × 40 ≈ 0.67,
    /// so each frame covers about two thirds of the remaining gap. Above 0.025 s per frame the
    /// factor reaches 1 and the camera snaps.
    /// </summary>
    public float smoothCoef = 40f;

    /// <summary>
    /// Instance registered in Awake. The static members act on it and fall back to defaults, or do
    /// nothing, while it is null. A later instance's Awake replaces it.
    /// </summary>
    public static CameraControl handler;
    /// <summary>
    /// Disabling the component stops Update, so neither input handling nor easing toward the
    /// targets runs; MoveToPosIE uses this while it animates.
    /// </summary>
    public static bool Enable
    {
        get
        {
            return handler != null && handler.enabled;
        }
        set
        {
            if (handler != null)
                handler.enabled = value;
        }
    }

    public static float MaxOrthoSize
    {
        get { return handler != null ? handler.maxOrthoSize : 20; }
    }

    /// <summary>
    /// Registers the instance and subscribes to project changes, so recentering follows every
    /// project switch.
    /// </summary>
    private void Awake()
    {
        handler = this;
        thisCamera = GetComponent<Camera>();
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, false);
    }

    /// <summary>
    /// Caches the new project's Flat, or null when there is no project, and recenters.
    /// StartCentringCamera exits early while currentFlat is null.
    /// </summary>
    private void OnCurrentProjectChange(Project project)
    {
        currentFlat = project?.Flat;
        CentreCamera();
    }

    /// <summary>
    /// Seeds both targets from the camera's current state so the first Update has nothing to ease.
    /// </summary>
    void Start()
    {
        thisTransform = gameObject.transform;
        tempOSize = thisCamera.orthographicSize;
        tempCamPos = thisTransform.position;
    }

    void Update()
    {
        // Easing applies only to orthographic cameras. SlideCamera runs before the size is written
        // because it reads the old orthographicSize to keep the point under the mouse fixed.
        if (thisCamera.orthographic && Mathf.Abs(thisCamera.orthographicSize - tempOSize) > 0.01f)
        {
            tempFloat = Mathf.Lerp(thisCamera.orthographicSize, tempOSize, Time.deltaTime * smoothCoef);
            SlideCamera(tempFloat);
            thisCamera.orthographicSize = tempFloat;
        }

        // The 0.1 threshold ends the lerp near the target; the small remaining offset is left as
        // it is, not snapped.
        if (Vector3.Distance(thisTransform.position, tempCamPos) > 0.1f)
        {
            thisTransform.position = Vector3.Lerp(thisTransform.position, tempCamPos, Time.deltaTime * smoothCoef);
        }

        // Input is read after easing, so targets changed here take effect from the next frame.
        ControlCamera();
    }

    public void OnMouseSensitivityChange(float val)
    {
        zoomSpeed = val;
        // Persists the value under "MouseSensitivity" as well as applying it to the wheel zoom
        // speed.
        LocalPrefs.SetFloat("MouseSensitivity", val);
    }

    private void ControlCamera()
    {
        // fixedDeltaTime is a constant, so wheel, key and button steps are the same size each
        // frame whatever the frame duration.
        float dtime = Time.fixedDeltaTime;

        //zoom
        float mType = InputVCR.handler.GetAxis("Mouse ScrollWheel");
        // Wheel input is ignored while the pointer is over the HTML interface.
        if (GLobalUI.PointerOnHTMLInterface)
            mType = 0;
        // Any nonzero wheel reading is reduced to ±0.1, so the step size does not depend on how
        // far the wheel turned in one frame.
        if (!Extensions.Approximately(mType, 0, 0.000001f))
        {
            mType = Mathf.Sign(mType) * 0.1f;
        }
        // Example: wheel up gives mType 0.1. With fixedDeltaTime 0.02 and zoomSpeed 2, scrollValue
        // = -0.1 × 0.02 × 2 × 35 = -0.14, lowering the orthographic target by 0.14 before the
        // curve factor.
        scrollValue = -mType * dtime * zoomSpeed * 35;

        // A press applies a one-off step and starts ZoomOut, which keeps changing the size while
        // the button is held, after a 0.2 s delay.
        if (InputVCR.handler.GetButtonDown("ZoomOut") && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            scrollValue = -dtime * 0.3f;
            StartCoroutine(ZoomOut());
        }

        // Same as the zoom-out press, starting ZoomIn instead.
        if (InputVCR.handler.GetButtonDown("ZoomIn") && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            scrollValue = dtime * 0.3f;
            StartCoroutine(ZoomIn());
        }

        // Scroll is applied only when FUtilities allows scrolling over the interface and the
        // pointer is not over tour UI elements.
        if (scrollValue != 0 && FUtilities.IsAllowMouseScrollOverInterface() && !GLobalUI.MouseOverTourUIElements)
        {
            if (!thisCamera.orthographic)
            {
                // Perspective zoom dollies along the camera's forward axis, and only while the
                // camera height is at or below MaxScale.
                if (thisTransform.position.y <= MaxScale)
                    thisTransform.position += thisTransform.rotation * (new Vector3(0, 0, scrollValue));
            }
            else
            {
                if (tempOSize < maxOrthoSize || tempOSize > 0.05f)
                {
                    if (curve != null)
                    {
                        // The curve scales the step by zoom level. A curve value of 0.5, for
                        // example, halves the -0.14 step to -0.07.
                        scrollValue *= curve.Evaluate(Mathf.Clamp01(URGui.ZoomViewValue));
                    }
                    tempOSize += scrollValue;

                    // Keeps the target within 0.05..maxOrthoSize, so repeated steps cannot push
                    // the size to zero or past the maximum.
                    tempOSize = Mathf.Clamp(tempOSize, 0.05f, maxOrthoSize);
                }
            }
        }

        // Edge scrolling runs only while MouseControl has a dPoint or an nPoint.
        if (MouseControl.dPoint != null || MouseControl.nPoint != null)
            MoveCamEdge();


        bool needSwitchToHor = false;
        // A and D always pan; the Left and Right arrows pan only while MultiselectManager.Selected
        // is null.
        if (InputVCR.handler.GetKey(KeyCode.A) || InputVCR.handler.GetKey(KeyCode.D))
        {
            needSwitchToHor = true;
        }
        else
        {
            if (InputVCR.handler.GetKey(KeyCode.LeftArrow) || InputVCR.handler.GetKey(KeyCode.RightArrow))
            {
                if (MultiselectManager.Selected == null)
                    needSwitchToHor = true;
            }
        }

        if (needSwitchToHor && !GLobalUI.PointerOnHTMLInterface && !GLobalUI.FocusInInputField && !HotKeysManager.ControlDown)
            tempCamPos += (InputVCR.handler.GetAxis("Horizontal") * transform.right * dtime * URGui.scaleDist * 10);


        //vertical moving
        bool needSwitchToVer = false;
        // Same rule as the horizontal case, using W/S and the Up/Down arrows along the camera's up
        // axis.
        if (InputVCR.handler.GetKey(KeyCode.W) || InputVCR.handler.GetKey(KeyCode.S))
        {
            needSwitchToVer = true;
        }
        else
        {
            if (InputVCR.handler.GetKey(KeyCode.UpArrow) || InputVCR.handler.GetKey(KeyCode.DownArrow))
            {
                if (MultiselectManager.Selected == null)
                    needSwitchToVer = true;
            }
        }

        if (needSwitchToVer && !GLobalUI.PointerOnHTMLInterface && !GLobalUI.FocusInInputField && !HotKeysManager.ControlDown)
            tempCamPos += (InputVCR.handler.GetAxis("Vertical") * transform.up * dtime * URGui.scaleDist * 10);

        // A drag starts on a right-button press without the left button, or on a left-button press
        // while Space is held.
        bool dragCam = InputVCR.handler.GetMouseButtonDown(1) && !InputVCR.handler.GetMouseButton(0);
        if (!dragCam && InputVCR.handler.GetMouseButtonDown(0) && HotKeysManager.SpaceDown)
            dragCam = true;
        if (dragCam && !GLobalUI.PointerOnHTMLInterface)
        {
            RaycastHit hit;
            // The drag is cancelled when the pointer ray hits a contour point or node on
            // AdvContour.ObjsLayer, or when Alt is held.
            if (Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 10000f, 1 << AdvContour.ObjsLayer))
            {
                if (hit.transform.CompareTag("advancedContourPoint") || hit.transform.CompareTag("advancedContourNode"))
                {
                    dragCam = false;
                }
            }

            if (HotKeysManager.AltDown)
                dragCam = false;

            if (dragCam)
                StartCoroutine(DragCamera());
        }
    }

    private void MoveCamByArrows()
    {
    }

    private void ControlCameraMobile()
    {
        // Starts a two-finger pan when either of exactly two touches begins and the touch point is
        // not on the interface.
        isPOI = FUtilities.IsPointOnInterface();

        //camera movement by 2 fingers
        if (Input.touchCount == 2)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
            {
                if (!isPOI)
                    StartCoroutine(MoveCamMobile());
            }
        }
    }

    /// <summary>
    /// Pans while exactly two fingers stay down, following the midpoint of the touches in viewport
    /// space, and blocks multiselection until the gesture ends. Nothing happens if a plan point or
    /// wall is hovered when it starts.
    /// </summary>
    IEnumerator MoveCamMobile()
    {
        if (PlanManager.hoveredPoint == null && PlanManager.hoveredWall == null)
        {
            Vector3 dif;
            Vector3 beginPos = Vector3.Lerp(thisCamera.ScreenToViewportPoint(Input.GetTouch(0).position), thisCamera.ScreenToViewportPoint(Input.GetTouch(1).position), 0.5f);
            // The aspect ratio scales the horizontal viewport delta, because viewport x spans the
            // screen width while y spans its height.
            float kofAtt = (float)Screen.width / (float)Screen.height;
            while (true)
            {
                MultiselectManager.stopSelect = true;
                if (Input.touchCount != 2 || MouseControl.DrawWallsNow)
                    break;
                var newBeginPos = thisCamera.ScreenToViewportPoint(Input.GetTouch(0).position);
                var newBeginPos2 = thisCamera.ScreenToViewportPoint(Input.GetTouch(1).position);
                dif = beginPos - Vector3.Lerp(newBeginPos, newBeginPos2, 0.5f);
                beginPos = Vector3.Lerp(newBeginPos, newBeginPos2, 0.5f);
                // Ground direction for screen-up: forward plus up, flattened onto XZ. This stays
                // nonzero both for a straight-down camera, whose up lies along the ground, and for
                // a tilted one.
                Vector3 dir1 = new Vector3(transform.forward.x + transform.up.x, 0, transform.forward.z + transform.up.z).normalized;
                Vector3 dir2 = new Vector3(transform.right.x, 0, transform.right.z).normalized;
                // A viewport height of 1 spans 2 × orthographicSize world units. With size 10, a
                // drag over a quarter of the screen height pans 0.25 × 20 = 5 units.
                tempCamPos += (dir1 * dif.y + dir2 * dif.x * kofAtt) * CCamera.main.orthographicSize * 2;
                // Height is reset so the pan stays in the horizontal plane.
                tempCamPos = new Vector3(tempCamPos.x, thisTransform.position.y, tempCamPos.z);
                Debug.LogError("NEED TODO !!!! ");
                if (!FUtilities.moveCamera && tempCamPos != thisTransform.position)
                    FUtilities.moveCamera = true;
                if (Input.touchCount != 2)
                    break;
                yield return null;
            }
            // One more frame passes before the moving flag and the selection block are cleared.
            yield return null;
            FUtilities.moveCamera = false;
            MultiselectManager.stopSelect = false;
        }
    }

    private void ZoomMobile()
    {
    }

    /// <summary>
    /// Each frame the pointer is in an edge band, the target moves by speed along the camera's
    /// right or up axis. The left band reaches x = 254, and the y band runs up to
    /// UGlobalParameters.topPanelHeight. The right and bottom bands are the last pixel column and
    /// row.
    /// </summary>
    private void MoveCamEdge()
    {
        overEdge = true;

        shift = Vector3.zero;

        mPos = FUtilities.RealMousePosition;
        if (mPos.x <= 254)
        {
            shift += -thisTransform.right * speed;
            overEdge = false;
        }
        else
            if (mPos.x >= UnityEngine.Screen.width - 1)
        {
            shift += thisTransform.right * speed;
            overEdge = false;
        }

        if (mPos.y <= UGlobalParameters.topPanelHeight)
        {
            shift += thisTransform.up * speed;
            overEdge = false;
        }
        else
            if (mPos.y >= UnityEngine.Screen.height - 1)
        {
            shift += -thisTransform.up * speed;
            overEdge = false;
        }

        // No band matched, so speed resets and the next time the pointer reaches an edge the
        // scroll starts slow again.
        if (overEdge)
        {
            speed = 0;
            return;
        }

        tempCamPos += shift;

        // Speed grows by 0.0001 × orthographicSize per frame, up to 0.025 × orthographicSize. With
        // size 10 it rises 0.001 per frame and caps at 0.25 after 250 frames. The shift uses speed
        // before this increase, so the first frame at an edge moves nothing.
        speed += 0.0001f * CCamera.current.orthographicSize;
        speed = Mathf.Min((0.025f * CCamera.current.orthographicSize), speed);

        return;
    }

    /// <summary>
    /// Add shift to camera position
    /// </summary>
    /// <param name="_horizontal">true, if given gorizontal shift</param>
    /// <param name="_coef">shift coef (-1; +1)</param>
    public void AddShift(bool _horizontal, float _coef)
    {
        // The step unit is a tenth of the orthographic size, or URGui.scaleDist for perspective.
        // The shift runs along world X or Z, not the camera axes. With size 10, coef 0.5 and
        // smoothCoef 40 it moves 0.5 × 40 × 1 = 20 units.
        tempFloat = CCamera.current.orthographic ? CCamera.current.orthographicSize * 0.1f : URGui.scaleDist;

        if (_horizontal)
            tempCamPos += (Vector3.right * _coef * smoothCoef * tempFloat);
        else
            tempCamPos += (Vector3.forward * _coef * smoothCoef * tempFloat);
    }

    /// <summary>
    /// Follows the pointer while the right button, or the left button with Space, stays held. It
    /// stops early if wall drawing begins.
    /// </summary>
    IEnumerator DragCamera()
    {
        if (!FUtilities.IsAllowMouseScrollOverInterface())
            yield break;

        float kofAtt = (float)Screen.width / (float)Screen.height;
        beginPos = CCamera.main.ScreenToViewportPoint(InputVCR.handler.mousePosition);
        while (InputVCR.handler.GetMouseButton(1) || (InputVCR.handler.GetMouseButton(0) && HotKeysManager.SpaceDown))
        {
            if (MouseControl.DrawWallsNow)
                break;
            var newBeginPos = thisCamera.ScreenToViewportPoint(InputVCR.handler.mousePosition);
            Vector3 dif = beginPos - newBeginPos;
            beginPos = newBeginPos;
            Vector3 dir1 = new Vector3(transform.forward.x + transform.up.x, 0, transform.forward.z + transform.up.z).normalized;
            Vector3 dir2 = new Vector3(transform.right.x, 0, transform.right.z).normalized;
            // Same mapping as the two-finger pan: the vertical viewport delta goes along flattened
            // forward+up, and the horizontal delta, scaled by aspect, along flattened right. Both
            // are multiplied by 2 × CCamera.main.orthographicSize.
            tempCamPos += (dir1 * dif.y + dir2 * dif.x * kofAtt) * CCamera.main.orthographicSize * 2;
            tempCamPos = new Vector3(tempCamPos.x, thisTransform.position.y, tempCamPos.z);

            if (!FUtilities.moveCamera && tempCamPos != thisTransform.position)
                FUtilities.moveCamera = true;

            yield return null;
        }
        yield return null;
        FUtilities.moveCamera = false;
    }

    /// <summary>
    /// Starts by resetting the target to the current position, which drops any pending eased move.
    /// It then pans orthographicSize world units per second at full axis deflection, moving the
    /// transform itself each frame as well as the target.
    /// </summary>
    IEnumerator DragCameraKeyboard()
    {
        tempCamPos = thisTransform.position;
        while (InputVCR.handler.GetAxis("Horizontal") != 0 || InputVCR.handler.GetAxis("Vertical") != 0)
        {
            Vector3 dir1 = new Vector3(transform.forward.x + transform.up.x, 0, transform.forward.z + transform.up.z).normalized;
            Vector3 dir2 = new Vector3(transform.right.x, 0, transform.right.z).normalized;
            tempCamPos += (dir1 * (InputVCR.handler.GetAxis("Vertical") * Time.deltaTime) + dir2 * (InputVCR.handler.GetAxis("Horizontal") * Time.deltaTime)) * CCamera.main.orthographicSize;

            tempCamPos = new Vector3(tempCamPos.x, thisTransform.position.y, tempCamPos.z);

            if (Vector3.Distance(thisTransform.position, tempCamPos) > 0.1f)
            {
                thisTransform.position = Vector3.Lerp(thisTransform.position, tempCamPos, Time.deltaTime * smoothCoef);
            }

            if (!FUtilities.moveCamera && tempCamPos != thisTransform.position)
                FUtilities.moveCamera = true;
            yield return null;
        }
        yield return null;
        FUtilities.moveCamera = false;
    }

    /// <summary>
    /// After a 0.2 s hold delay, waits a frame and then raises the target size by (axis + coef) ×
    /// deltaTime. coef grows by 2 per second, so the change speeds up the longer the button is
    /// held.
    /// </summary>
    IEnumerator ZoomOut()
    {
        yield return new WaitForSeconds(0.2f);
        float coef = 0;
        while (InputVCR.handler.GetButton("ZoomOut"))
        {
            yield return null;

            ZoomCamera((InputVCR.handler.GetAxis("ZoomOut") + coef) * Time.deltaTime);
            coef += Time.deltaTime * 2;
        }
    }

    /// <summary>
    /// Mirror of ZoomOut with the sign reversed, shrinking the target size.
    /// </summary>
    IEnumerator ZoomIn()
    {
        yield return new WaitForSeconds(0.2f);
        float coef = 0;
        while (InputVCR.handler.GetButton("ZoomIn"))
        {
            yield return null;

            ZoomCamera(-(InputVCR.handler.GetAxis("ZoomIn") + coef) * Time.deltaTime);
            coef += Time.deltaTime * 2;
        }
    }

    /// <summary>
    /// Uses the same 0.05..maxOrthoSize clamp as wheel zoom.
    /// </summary>
    private void ZoomCamera(float _zoom)
    {
        tempOSize += _zoom;
        tempOSize = Mathf.Clamp(tempOSize, 0.05f, maxOrthoSize);
    }

    /// <summary>
    /// Slide initial camera position
    /// </summary>
    /// <param name="_orth">New orthographic size of camera</param>
    private void SlideCamera(float _orth)
    {
        // Keeps the ground point under the mouse fixed while the orthographic size eases. The
        // camera's offset from that point is treated as proportional to the normalized size (size
        // - 0.05) / (maxOrthoSize - 0.05). Skipped while the pointer is over the interface.
        if (FUtilities.IsPointOnInterface())
            return;

        Vector3 mRay = FUtilities.MouseRayToPlanePos;
        float currDist = (thisCamera.orthographicSize - 0.05f) / (maxOrthoSize - 0.05f);

        // At the minimum size the normalized value is 0 and the division below would fail, so the
        // target is simply placed above the mouse point.
        if (currDist == 0)
        {
            tempCamPos = new Vector3(mRay.x, thisTransform.position.y, mRay.z);
            return;
        }

        Vector3 initialPos = new Vector3(mRay.x, thisTransform.position.y, mRay.z);
        // Example: maxOrthoSize 30 and size 15.025 give 0.5. With the mouse point at x 0 and the
        // target at x 4, endPos x is 8. A new size of 7.525 gives 0.25, so the camera lands at x
        // 2.
        Vector3 endPos = initialPos + (tempCamPos - initialPos) / currDist;
        currDist = (_orth - 0.05f) / (maxOrthoSize - 0.05f);

        thisTransform.position = Vector3.Lerp(initialPos, endPos, currDist);
        // The target is overwritten so Update's position easing does not pull against this
        // adjustment.
        tempCamPos = thisTransform.position;
    }

    /// <summary>
    /// Creates screenshot of the current floor
    /// </summary>
    /// <param name="planWidth">Width of created plan image (in pixels)</param>
    /// <param name="planHeight">Height of created plan image (in pixels)</param>
    /// <param name="usePNG">Use alpha channel</param>
    public IEnumerator CreateScreenShot(float planWidth, float planHeight, bool usePNG)
    {
        // Captures with no progress item, no padding, and the current floor's bounds including
        // furniture.
        yield return StartCoroutine(CreateScreenShot(null, planWidth, planHeight, 0f, usePNG));
    }

    public IEnumerator CreateScreenShot(ProgressBarItem pi, float planWidth, float planHeight, float padding, bool usePNG)
    {
        // The bounds are measured before BuildFloorForPlanShot runs, from the floor as it is
        // currently shown.
        var bb = GetBoundsOfCurrentFloor(false);
        yield return StartCoroutine(CreateScreenShot(pi, planWidth, planHeight, padding, usePNG, bb));
    }

    public IEnumerator CreateScreenShot(ProgressBarItem pi, float planWidth, float planHeight, float padding, bool usePNG, Bounds bb)
    {
        // Roots are created on demand because the capture works from the 2D root.
        if (currentFlat.currentFloor.root2DObject == null)
            currentFlat.currentFloor.CreateRoots();

        Vector3 sPos = currentFlat.currentFloor.root2DObject.transform.position;
        // In 3D mode the 2D root moves to the origin for the capture; sPos restores it at the end.
        if (URGui.in3D)
            currentFlat.currentFloor.root2DObject.transform.position = Vector3.zero;
        GLobalUI.enableGlobalUI = false;

        MultiselectManager.UnselectAll(true, true);
        MultiselectManager.SetSelectWithUR(null);

        // Aspect of the padded image area. For example, 1000 × 800 with padding 50 gives 900 / 700
        // ≈ 1.29, which is used to fit the bounds.
        float _att = (planWidth - padding * 2) / (planHeight - padding * 2);

        yield return currentFlat.currentFloor.BuildFloorForPlanShot();
        // Fitting is synchronous, so the camera is in place before the capture coroutine starts.
        CentringCameraForShot(_att, bb);

        ScreenShotManager sm = ScreenShotManager.handler;

        if (sm != null)
        {
            // Camera control is off while the capture runs and is turned back on afterwards.
            UGlobalParameters.controlCamera = false;
            if (pi != null)
                yield return StartCoroutine(sm.Create2DPlan(pi, planWidth, planHeight, padding, usePNG));
            else
                yield return StartCoroutine(sm.Create2DPlan(planWidth, planHeight, padding, usePNG));
            UGlobalParameters.controlCamera = true;
        }

        GLobalUI.enableGlobalUI = true;
        currentFlat.currentFloor.RemoveFloorsForShot();

        if (URGui.in3D)
            currentFlat.currentFloor.root2DObject.transform.position = sPos;
    }

    /// <summary>
    /// Frames the substrate renderer's bounds instead of the floor, using the full image aspect and
    /// padding of HiddenControlPanel.freePixels. Size labels are hidden during the capture and then
    /// restored from Plan2DFilter.showSize.
    /// </summary>
    public IEnumerator CreateScreenShotBySubstrateCentering(ProgressBarItem pi, float planWidth, float planHeight)
    {
        currentFlat.currentFloor.ShowSizes(false);
        GLobalUI.enableGlobalUI = false;
        MultiselectManager.SetSelectWithUR(null);
        yield return currentFlat.currentFloor.BuildFloorForPlanShot();
        float _att = planWidth / planHeight;

        yield return StartCoroutine(StartCentringCamera(_att, SubstrateControl.Current.Renderer.bounds));
        ScreenShotManager sm = (ScreenShotManager)FindObjectOfType(typeof(ScreenShotManager));
        if (sm != null)
        {
            UGlobalParameters.controlCamera = false;

            if (pi != null)
                yield return StartCoroutine(sm.Create2DPlan(pi, planWidth, planHeight, HiddenControlPanel.freePixels, false));
            else
                yield return StartCoroutine(sm.Create2DPlan(planWidth, planHeight, HiddenControlPanel.freePixels, false));
            UGlobalParameters.controlCamera = true;
        }

        GLobalUI.enableGlobalUI = true;
        currentFlat.currentFloor.ShowSizes(Plan2DFilter.showSize);
        currentFlat.currentFloor.RemoveFloorsForShot();
    }

    /// <summary>
    /// Move camera to necessary position and change orthosize
    /// </summary>
    /// <param name="pos">New camera position</param>
    /// <param name="zoom">New camera orthosize</param>
    public static void MoveToPosition(Vector3 pos, float zoom)
    {
        // Writes the real orthographic size directly, without updating the target, and jumps the
        // camera position. controlCamera is off only for the duration of this call.
        UGlobalParameters.controlCamera = false;

        if (handler != null)
        {
            handler.thisCamera.orthographicSize = zoom;
            handler.MoveCamToPos(pos, false);
        }

        UGlobalParameters.controlCamera = true;
    }

    /// <summary>
    /// moving the camera so that the whole scene is in the center of view
    /// </summary>
    public static void CentreCamera(Bounds bb)
    {
        if (handler != null)
        {
            // Aspect of the area left after the side and top panels. For example, (1920 - 320) /
            // (1080 - 80) = 1.6.
            float _att = (float)(Screen.width - UGlobalParameters.rightPanelWidth) / (float)(Screen.height - UGlobalParameters.topPanelHeight);
            CommonHelper.RunCoroutine(handler.StartCentringCamera(_att, bb));
        }
    }

    /// <summary>
    /// moving the camera so that the whole scene is in the center of view
    /// </summary>
    public void CentreCamera()
    {
        // Turns camera control off; StartCentringCamera turns it back on when it finishes. Uses
        // the full-screen aspect and floor bounds that skip furniture.
        UGlobalParameters.controlCamera = false;
        StartCoroutine(StartCentringCamera((float)Screen.width / (float)Screen.height));
    }

    /// <summary>
    /// moving the camera with and is in the center of view
    /// </summary>
    public IEnumerator StartCentringCamera()
    {
        // Uses GetBoundsOfCurrentFloor with its defaults, so furniture is included.
        yield return StartCoroutine(StartCentringCamera(GetBoundsOfCurrentFloor()));
    }

    /// <summary>
    /// moving the camera so that the whole scene is in the center of view
    /// </summary>
    public IEnumerator StartCentringCamera(Bounds bb)
    {
        float _att = (float)(Screen.width - UGlobalParameters.rightPanelWidth) / (float)(Screen.height - UGlobalParameters.topPanelHeight);
        yield return StartCoroutine(StartCentringCamera(_att, bb));
    }

    /// <summary>
    /// moving the camera so that the whole scene is in the center of view
    /// </summary>
    public IEnumerator StartCentringCamera(float _att)
    {
        yield return StartCoroutine(StartCentringCamera(_att, GetBoundsOfCurrentFloor(true)));
    }

    /// <summary>
    /// moving the camera so that the whole scene is in the center of view
    /// </summary>
    /// <param name="_att">aspect ratio of the plan</param>
    /// <param name="_bo">bounds for plan visibility</param>
    public IEnumerator StartCentringCamera(float _att, Bounds _bo)
    {
        // Returns at once when there is no camera, flat or floor, or while another centering is
        // still running.
        if (thisCamera == null || currentFlat == null || currentFlat.currentFloor == null || _centeringInProcess)
            yield break;
        _centeringInProcess = true;
        // One frame passes before the bounds are applied.
        yield return null;
        bo = _bo;

        // Bounds under 0.1 on every axis are replaced by an 8 × 2.8 × 8 box centered 1.4 above
        // SpaceLimiter.Center, so its bottom sits at that center's height.
        if (bo.size.x < 0.1f && bo.size.y < 0.1f && bo.size.z < 0.1f)
            bo = new Bounds(Vector3.up * 1.4f + SpaceLimiter.Center, new Vector3(8, 2.8f, 8));

        MouseOrbit.DI_CenterBB = bo;
        centralPoint = bo.center + Vector3.up * 5;
        tempCamPos = centralPoint;

        if (thisCamera.orthographic)
        {
            // Orthographic height is the top of the bounds clamped to 0..100, plus the floor
            // height, plus 10. A bounds top of 3 and floor height of 2.8 give 15.8. The transform
            // takes this height at once, so only the horizontal move is eased.
            centralPoint.y = tempCamPos.y = Mathf.Clamp(bo.center.y + bo.size.y * 0.5f, 0, 100) + currentFlat.currentFloor.Height + 10;
            thisTransform.position = new Vector3(thisTransform.position.x, tempCamPos.y, thisTransform.position.z);
        }

        bool end = false;
        // Size fitting runs alongside the move; end becomes true when it completes.
        CommonHelper.RunCoroutine(MoveTillVisibleIE(thisCamera, bo, _att), () => end = true);

        // Waits until Update brings the camera within 0.1 of the target, then for the size
        // coroutine, then snaps to the exact point.
        while (Vector3.Distance(tempCamPos, thisTransform.position) > 0.1f)
        {
            yield return null;
        }

        while (!end)
            yield return null;

        tempCamPos = thisTransform.position = centralPoint;
        UGlobalParameters.controlCamera = true;
        _centeringInProcess = false;
    }

    /// <summary>
    /// Frames synchronously. Bounds under 0.01 in size become a unit cube. An orthographic camera
    /// is placed 15 above the bounds top plus the floor height, and MoveTillVisible then sets
    /// position and size in one call.
    /// </summary>
    public void CentringCameraForShot(float _att, Bounds _bo)
    {
        if (_bo.size.magnitude < 0.01f)
            _bo = new Bounds(_bo.center, Vector3.one);

        Debug.Log("Cenetering camera for shot, att: " + _att + ", bounds.size: " + _bo.size);

        bo = _bo;

        centralPoint = bo.center + Vector3.up * 5;
        tempCamPos = centralPoint;

        if (thisCamera.orthographic)
        {
            centralPoint.y = tempCamPos.y = bo.center.y + bo.size.y * 0.5f + currentFlat.currentFloor.Height + 15;
        }

        thisTransform.position = centralPoint;

        MoveTillVisible(thisCamera, bo, _att);
        UGlobalParameters.controlCamera = true;
    }

    /// <summary>
    /// Copies both the targets and the real values, so Update finds nothing to ease. A null camera
    /// is ignored.
    /// </summary>
    public void RestoreFromCam(Camera _c)
    {
        if (_c == null)
            return;
        tempCamPos = _c.transform.position;
        thisTransform.position = _c.transform.position;
        tempOSize = _c.orthographicSize;
        thisCamera.orthographicSize = _c.orthographicSize;
    }




    /// <summary>
    /// Size of the largest floor's 2D bounds, centered on the current floor's local center.
    /// </summary>
    public static Bounds GetMaxFloor2DBoundsOfCurrentFlat()
    {
        bool in3D = URGui.in3D;
        return GetFloorsBoundsOfCurrentFlat(handler.currentFlat, false, true);
    }

    /// <summary>
    /// Union of every floor's 3D bounds, each lifted by its total height.
    /// </summary>
    public static Bounds GetFlat3DBoundsOfCurrentFlat()
    {
        bool in3D = URGui.in3D;
        return GetFloorsBoundsOfCurrentFlat(handler.currentFlat, true, false);
    }

    /// <summary>
    /// Builds bounds for each floor from its renderers, relative to that floor's root, then
    /// combines them starting from the current floor's bounds.
    /// </summary>
    public static Bounds GetFloorsBoundsOfCurrentFlat(Flat flat, bool in3D, bool forMax)
    {
        Bounds[] boundses = new Bounds[flat.floors.Count];
        for (int j = 0; j < flat.floors.Count; j++)
        {
            MeshRenderer[] renderers = null;
            if (in3D)
            {
                if (flat.floors[j].root3DObject != null)
                    renderers = flat.floors[j].root3DObject.GetComponentsInChildren<MeshRenderer>();
                //if cut exist, add cutModels
                if (CutPreparer.SceneCuted && CutPreparer.RootCutedObject != null)
                {
                    // Renderers of the cut model are added only to the current floor.
                    if (flat.floors[j].id == flat.CurrentFloorID)
                    {
                        var newRenderers = new System.Collections.Generic.List<MeshRenderer>();
                        if (renderers != null)
                            newRenderers.AddRange(renderers);
                        newRenderers.AddRange(CutPreparer.RootCutedObject.GetComponentsInChildren<MeshRenderer>());
                        if (newRenderers.Count > 0)
                            renderers = newRenderers.ToArray();
                    }
                }
            }
            else
            {
                if (flat.floors[j].root2DObject != null)
                    renderers = flat.floors[j].root2DObject.GetComponentsInChildren<MeshRenderer>();
            }

            if (renderers == null) continue;

            Bounds b = new Bounds();
            bool f = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                MeshRenderer rr = renderers[i];

                // Skips inactive objects, the MainPlane tag, helper layers, objects outside
                // CCamera.main's culling mask, and names starting with DWP_.
                if (!rr.gameObject.activeSelf) continue;
                if (rr.gameObject.CompareTag("MainPlane")) continue;
                if (rr.gameObject.layer == LayerMask.NameToLayer("TempSSPlane")) continue;
                if (rr.gameObject.layer == LayerMask.NameToLayer("Default")) continue;
                if (rr.gameObject.layer == LayerMask.NameToLayer("ContourElements")) continue;
                if (rr.gameObject.layer == LayerMask.NameToLayer("WallSizes")) continue;
                if (rr.gameObject.layer == LayerMask.NameToLayer("2DDoom")) continue;
                if (rr.gameObject.layer == LayerMask.NameToLayer("Substrate")) continue;
                if (rr.gameObject.layer == LayerMask.NameToLayer("SimplePoint")) continue;
                if (CCamera.main != null ? !FUtilities.CompareByMask(CCamera.main.cullingMask, rr.gameObject.layer) : false) continue;

                if (rr.name.StartsWith("DWP_")) continue;

                // In 3D, renderers whose root is on the 3DMoveObjects layer are skipped unless
                // that root is tagged 3dRoof. In 2D the Furniture layer is skipped.
                if (in3D)
                {
                    GameObject group = GraphicsManager.GetRoot3DMoveObjectOfObject(rr.gameObject);
                    if (group.layer != LayerMask.NameToLayer("3DMoveObjects") || group.tag == "3dRoof")
                    {
                        //real floor model
                    }
                    else
                        continue;
                }
                else
                {
                    if (rr.gameObject.layer == LayerMask.NameToLayer("Furniture"))
                        continue;
                }

                // Renderers more than 5000 from the floor root in x or z, or more than 1000 in y,
                // larger than 500 on any axis, or nearly zero in size are left out.
                var pos = in3D ? flat.floors[j].root3DObject.transform.position : flat.floors[j].root2DObject.transform.position;
                var diff = rr.bounds.center - pos;


                if (Mathf.Abs(diff.x) > 5000) continue;
                if (Mathf.Abs(diff.y) > 1000) continue;
                if (Mathf.Abs(diff.z) > 5000) continue;

                if (rr.bounds.size.x > 500) continue;
                if (rr.bounds.size.y > 500) continue;
                if (rr.bounds.size.z > 500) continue;
                if (rr.bounds.size.magnitude < 0.001f) continue;
                if (!f)
                {
                    if (rr.gameObject.layer == LayerMask.NameToLayer("Substrate"))
                    {
                        b = new Bounds(rr.bounds.center, Vector3.one);
                    }
                    else
                    {
                        b = new Bounds(rr.bounds.center, rr.bounds.size);
                    }
                    f = true;
                }
                else
                {
                    if (rr.gameObject.layer == LayerMask.NameToLayer("Substrate"))
                    {
                        b.Encapsulate(new Bounds(rr.bounds.center, Vector3.one));
                    }
                    else
                    {
                        b.Encapsulate(rr.bounds);
                    }
                }
            }
            // Shifted to be relative to the floor root.
            b.center = b.center - (in3D ? flat.floors[j].root3DObject.transform.position : flat.floors[j].root2DObject.transform.position);

            // Degenerate results become a 10-unit cube at the origin. A floor skipped earlier for
            // lack of renderers keeps default zero bounds.
            if (b.size.magnitude > 10000 || b.size.magnitude < 0.1f)
                b = new Bounds(Vector3.zero, Vector3.one * 10);

            boundses[j] = b;
        }

        // A copy of the current floor's bounds, which is then extended or resized.
        Bounds result = boundses[flat.currentFloorIndex];

        if (forMax)
        {
            // Only the size is replaced, by that of the floor with the largest size compared by
            // squared magnitude; the center stays the current floor's.
            var mag = result.size.sqrMagnitude;
            for (int i = 0; i < boundses.Length; i++)
            {
                var m = boundses[i].size.sqrMagnitude;
                if (m > mag)
                {
                    mag = m;
                    result.size = boundses[i].size;
                }
            }
        }
        else
        {
            for (int i = 0; i < boundses.Length; i++)
            {
                // Each floor is lifted by FloorTotalHeight(i) and its two corners are added, so a
                // zero-bounds floor still adds the point at its height above the origin.
                Vector3 offset = Vector3.up * flat.FloorTotalHeight(i);
                result.Encapsulate(boundses[i].center + offset + boundses[i].size * 0.5f);
                result.Encapsulate(boundses[i].center + offset - boundses[i].size * 0.5f);
            }
        }

        // Kept for the cyan gizmo drawn in OnDrawGizmos.
        DI_Bounds = result;
        return result;
    }

    static Bounds DI_Bounds;
    void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(DI_Bounds.center, DI_Bounds.size);
    }

    /// <summary>
    /// Returns empty bounds when there is no handler or no flat.
    /// </summary>
    public static Bounds GetBoundsOfCurrentFloor(bool skipFurniture = false, bool useLimits = true)
    {
        if (handler == null || handler.currentFlat == null)
            return new Bounds();

        return GetBoundsOfFloor(handler.currentFlat.currentFloor, skipFurniture, useLimits);
    }

    public static Bounds GetBoundsOfFloor(Floor floor, bool skipFurniture = false, bool useLimits = true)
    {
        if (floor == null)
            return new Bounds();

        // Starts from the active view's layer mask and removes helper layers from it.
        int mask = URGui.in3D ? URGui.mask3D : URGui.mask2D;

        //remove by layers
        mask = FUtilities.RemoveLayersFromMask(mask, new int[]
        {
            LayerMask.NameToLayer("TempSSPlane"),
            LayerMask.NameToLayer("Default"),
            LayerMask.NameToLayer("ContourElements"),
            LayerMask.NameToLayer("WallSizes"),
            LayerMask.NameToLayer("2DDoom"),
            LayerMask.NameToLayer("3DLabels"),
            LayerMask.NameToLayer("Substrate")
        });

        return GetBoundsOfFloor(floor, mask, skipFurniture, useLimits);
    }

    /// <summary>
    /// Combines the floor's renderers that pass the mask and filters, in world space. With no root
    /// it returns the substrate's bounds; in 2D with no renderers it tries the drawing objects
    /// first.
    /// </summary>
    public static Bounds GetBoundsOfFloor(Floor floor, int mask, bool skipFurniture, bool useLimits = true)
    {
        MeshRenderer[] renderers = null;
        Bounds b = new Bounds();

        if (URGui.in3D)
        {
            if (floor.root3DObject != null)
                renderers = floor.root3DObject.GetComponentsInChildren<MeshRenderer>();
            else
                return SubstrateControl.CurrentBounds;
        }
        else
        {
            if (floor != null && floor.root2DObject != null)
                renderers = floor.root2DObject.GetComponentsInChildren<MeshRenderer>();
            else
                return SubstrateControl.CurrentBounds;

            if (renderers == null || renderers.Length == 0)
            {
                if (Encapsulate2DDrawings(ref b, floor, true))
                    return b;
                return SubstrateControl.CurrentBounds;
            }
        }

        bool f = false;

        for (int i = 0; i < renderers.Length; i++)
        {
            MeshRenderer rr = renderers[i];

            // Skips the UI layer, far-off transforms when useLimits is set, disabled or inactive
            // renderers, MainPlane, masked-out layers and TextMeshPro labels.
            if (rr.gameObject.layer == LayerMask.NameToLayer("UI"))
                continue;

            if (useLimits && (Mathf.Abs(rr.transform.position.x) > 5000 || Mathf.Abs(rr.transform.position.y) > 1000 || Mathf.Abs(rr.transform.position.z) > 5000)) continue;

            if (!rr.enabled) continue;

            if (!rr.gameObject.activeSelf) continue;

            if (rr.gameObject.tag.Equals("MainPlane")) continue;

            if (!FUtilities.CompareByMask(mask, rr.gameObject.layer)) continue;

            if (rr.GetComponent<TextMeshPro>() != null) continue;

            // Furniture is skipped by the same 3D root-layer and 2D Furniture-layer rules as the
            // whole-flat bounds.
            if (skipFurniture)
            {
                if (URGui.in3D)
                {
                    if (GraphicsManager.GetRoot3DMoveObjectOfObject(rr.gameObject).layer != LayerMask.NameToLayer("3DMoveObjects"))
                    {
                        //real floor model
                    }
                    else
                        continue;
                }
                else
                {
                    if (rr.gameObject.layer == LayerMask.NameToLayer("Furniture"))
                        continue;
                }
            }

            if (useLimits)
            {
                if (Mathf.Abs(rr.bounds.center.x) > 5000) continue;
                if (Mathf.Abs(rr.bounds.center.y) > 1000) continue;
                if (Mathf.Abs(rr.bounds.center.z) > 5000) continue;
            }
            if (rr.bounds.size.x > 500) continue;
            if (rr.bounds.size.y > 500) continue;
            if (rr.bounds.size.z > 500) continue;
            if (rr.bounds.size.magnitude < 0.001f) continue;
            if (!f)
            {
                // A Substrate-layer renderer, possible when the caller's mask includes that layer,
                // adds only a unit cube at its center, so its extent does not widen the bounds.
                if (rr.gameObject.layer == LayerMask.NameToLayer("Substrate"))
                {
                    b = new Bounds(rr.bounds.center, Vector3.one);
                }
                else
                {
                    b = new Bounds(rr.bounds.center, rr.bounds.size);
                }
                f = true;
            }
            else
            {
                if (rr.gameObject.layer == LayerMask.NameToLayer("Substrate"))
                {
                    b.Encapsulate(new Bounds(rr.bounds.center, Vector3.one));
                }
                else
                {
                    b.Encapsulate(rr.bounds);
                }
            }
        }
        if (!skipFurniture && URGui.in2D)
        {
            // Drawing objects are added in 2D unless furniture is skipped. If no renderer was
            // kept, b still equals default bounds and the first drawing replaces it.
            Encapsulate2DDrawings(ref b, floor, b == new Bounds());
        }
        if (b.size.magnitude > 10000 || b.size.magnitude < 0.1f)
        {
            // For degenerate bounds, the previous floor's point local positions are tried. If
            // furniture was skipped and the result is still degenerate, the method repeats with
            // furniture included, and that call cannot repeat again.
            Floor previousFloor = null;
            if (floor.myFlat.currentFloorIndex > 0)
                previousFloor = floor.myFlat.floors[floor.myFlat.currentFloorIndex - 1];
            if (previousFloor != null && previousFloor.points != null && previousFloor.points.Count > 0)
            {
                for (int i = 0; i < previousFloor.points.Count; i++)
                {
                    if (i == 0)
                        b = new Bounds(previousFloor.points[i].thisTransform.localPosition, Vector3.zero);
                    else
                        b.Encapsulate(previousFloor.points[i].thisTransform.localPosition);
                }
            }

            if (skipFurniture && (b.size.magnitude > 10000 || b.size.magnitude < 0.1f))
                return GetBoundsOfFloor(floor, mask, false, true);
        }

        // Final fallback: a 10-unit cube at the origin.
        if (b.size.magnitude > 10000 || b.size.magnitude < 0.1f)
        {
            var dd = "DEBUG: wrong bounds, reset to default! " + b.size;
            Debug.LogWarning(dd);
            b = new Bounds(Vector3.zero, Vector3.one * 10);
        }
        // Published to MouseOrbit, as StartCentringCamera also does.
        MouseOrbit.DI_CenterBB = b;
        return b;
    }

    /// <summary>
    /// Returns false, leaving the bounds unchanged, when there is no drawing root or no POPObject
    /// below it. With initOnFirst, the first object's bounds replace the input instead of being
    /// added to it.
    /// </summary>
    private static bool Encapsulate2DDrawings(ref Bounds bounds, Floor floor, bool initOnFirst = false)
    {
        if (floor == null || floor.drawingObjects2DRoot == null)
            return false;
        var bbs = floor.drawingObjects2DRoot.GetComponentsInChildren<POPObject>();
        if (bbs == null || bbs.Length == 0)
            return false;

        for (int i = 0; i < bbs.Length; i++)
        {
            if (i == 0 && initOnFirst)
                bounds = bbs[i].BBounds;
            else
                bounds.Encapsulate(bbs[i].BBounds);
        }
        return true;
    }

    /// <summary>
    /// Lerps from the current position to centralPoint in about half a second. It then widens the
    /// view by 5 units per second, as height in perspective or size in orthographic, until
    /// CheckVisible accepts all four lastPoints.
    /// </summary>
    private IEnumerator ChangeCamPos()
    {
        coef = 0;
        Vector3 prevcampos = thisTransform.position;
        while (coef <= 1)
        {
            thisTransform.position = Vector3.Lerp(prevcampos, centralPoint, coef);
            coef += Time.deltaTime * 2;
            yield return null;
        }

        bool allvisible = false;
        while (!allvisible)
        {
            allvisible = true;
            for (int i = 0; i < 4; i++)
            {
                if (!CheckVisible(lastPoints[i]))
                    allvisible = false;
            }

            if (!thisCamera.orthographic)
                thisTransform.position += Vector3.up * Time.deltaTime * 5;
            else
                thisCamera.orthographicSize += Time.deltaTime * 5;
            yield return null;
        }
    }

    #region HELPING FUNCTIONS
    /// <summary>
    /// Smooth moves take one second and keep the current orthographic size; the instant path sets
    /// only the transform.
    /// </summary>
    public void MoveCamToPos(Vector3 _pos, bool _smooth)
    {
        if (_smooth)
        {
            StartCoroutine(MoveToPosIE(_pos, thisCamera.orthographicSize, 1f));
            return;
        }
        UGlobalParameters.controlCamera = false;
        thisTransform.position = _pos;
        UGlobalParameters.controlCamera = true;
    }

    /// <summary>
    /// Disables the component so Update does not ease against the animation; Unity keeps coroutines
    /// running on a disabled behaviour. Lerps position and size over 1 / speed seconds, skipping
    /// the loop when both already match, then snaps and writes both targets before re-enabling.
    /// </summary>
    public IEnumerator MoveToPosIE(Vector3 _pos, float _oSize, float speed = 1)
    {
        Enable = false;
        Vector3 pos = thisTransform.position;
        float oSize = thisCamera.orthographicSize;

        bool moveCam = false;
        if (!Extensions.EqualsAp(_pos, pos, 0.000001f))
            moveCam = true;
        if (!Extensions.Approximately(_oSize, oSize, 0.000001f))
            moveCam = true;
        if (moveCam)
        {
            for (float timer = 0; timer <= 1; timer += Time.deltaTime * speed)
            {
                thisTransform.position = Vector3.Lerp(pos, _pos, timer);
                thisCamera.orthographicSize = Mathf.Lerp(oSize, _oSize, timer);
                yield return null;
            }
        }
        thisTransform.position = _pos;
        thisCamera.orthographicSize = _oSize;
        tempOSize = _oSize;
        tempCamPos = _pos;
        Enable = true;
    }

    //===============================================================================
    // other functions
    //===============================================================================
    /// <summary>
    /// move camera to object with ortho changing
    /// </summary>
    /// <param name="_oblect">object to move camera</param>
    public void SetObjectVisible(GameObject _oblect)
    {
        // Frames the object's Renderer bounds at the full-screen aspect.
        UGlobalParameters.controlCamera = false;
        Renderer renderer = _oblect.GetComponent<Renderer>();
        if (renderer == null)
            return;
        Bounds boundsTemp = renderer.bounds;
        MoveTillVisible(thisCamera, boundsTemp);
    }

    /// <summary>
    /// Frames the given bounds at the full-screen aspect.
    /// </summary>
    public void SetBoundsVisible(Bounds bound)
    {
        MoveTillVisible(thisCamera, bound);
    }

    /// <summary>
    /// camera movement to view object
    /// </summary>
    /// <param name="_object">object</param>
    public IEnumerator IESetObjectVisible(GameObject _object)
    {
        UGlobalParameters.controlCamera = false;
        var renderer = _object.GetComponent<Renderer>();
        if (renderer != null)
        {
            var bounds = renderer.bounds;
            MoveTillVisible(thisCamera, bounds);

            yield return null;
        }
    }

    /// <summary>
    /// Uses the full-screen aspect ratio.
    /// </summary>
    public static void MoveTillVisible(Camera cam, Bounds _bound)
    {
        float _att = (float)Screen.width / (float)Screen.height;
        MoveTillVisible(cam, _bound, _att);
    }

    /// <summary>
    /// Places the camera so the bounds fill the view along their limiting axis. For an orthographic
    /// camera it also sets the size and the static target.
    /// </summary>
    public static void MoveTillVisible(Camera cam, Bounds _bound, float att, bool shiftToMaxHeight = true)
    {
        Vector3 endpos = _bound.center;
        float bound_att = _bound.size.x / _bound.size.z;

        float _fov = cam.fieldOfView;
        // Horizontal view angle from the vertical fov and aspect. For fov 60 and aspect 16:9, tan
        // 30° × 1.778 ≈ 1.026, giving about 91.5°.
        float viewAngle = 2 * Mathf.Atan(att * Mathf.Tan(_fov * 0.5f * Mathf.Deg2Rad)) * Mathf.Rad2Deg;

        Vector3 s = _bound.size;
        // Mirroring z gives the box's other diagonal. The larger projection of the two onto the
        // camera's right and up axes is the extent seen along each axis.
        Vector3 _s = new Vector3(s.x, s.y, -s.z);
        var size = new Vector3(
            Mathf.Max(Vector3.Project(s, cam.transform.right).magnitude, Vector3.Project(_s, cam.transform.right).magnitude),
            _bound.size.y,
            Mathf.Max(Vector3.Project(s, cam.transform.up).magnitude, Vector3.Project(_s, cam.transform.up).magnitude));

        // When the box is wider than the view's aspect, width limits the fit and the horizontal
        // angle is used; otherwise depth limits it and the vertical fov is used. The distance is
        // half of (extent / tan of the half angle plus the box height), backed off along forward.
        if ((size.x / size.z) > att)
        {
            endpos = _bound.center - cam.transform.forward * 0.5f * ((size.x / Mathf.Abs(Mathf.Tan(0.5f * viewAngle * Mathf.Deg2Rad))) + size.y);
        }
        else
        {
            endpos = _bound.center - cam.transform.forward * 0.5f * ((size.z / Mathf.Abs(Mathf.Tan(0.5f * _fov * Mathf.Deg2Rad))) + size.y);
        }

        if (cam.orthographic)
        {
            // Example: extents 20 wide and 10 deep at aspect 2 give max(10, 10) × 0.5 = 5; a width
            // of 30 gives max(15, 10) × 0.5 = 7.5.
            var os = Mathf.Max(size.x / att, size.z) * 0.5f;

            if (handler != null && handler.currentFlat != null && handler.currentFlat.currentFloor != null)
                endpos.y = Mathf.Clamp(_bound.center.y + _bound.size.y * 0.5f, 0, 100) + handler.currentFlat.currentFloor.Height + 15;

            endpos.y = Mathf.Clamp(_bound.center.y + _bound.size.y * 0.5f, 0, 100) + 15;
            cam.orthographicSize = os;
            if (handler != null && cam == handler.thisCamera)
                tempOSize = os;

            // With shiftToMaxHeight, the height is raised to at least
            // UGlobalParameters.wallHeight.
            if (shiftToMaxHeight)
                endpos.y = Mathf.Max(endpos.y, UGlobalParameters.wallHeight);
        }
        cam.transform.position = endpos;
        UGlobalParameters.controlCamera = true;
    }

    /// <summary>
    /// coroutine for moving camera to object
    /// </summary>
    public static IEnumerator MoveTillVisibleIE(Camera cam, Bounds _bound, float att, bool shiftToMaxHeight = true)
    {
        // Animates only the orthographic size toward the fitted value and leaves position to the
        // caller. For a perspective camera it only re-enables camera control. Unlike
        // MoveTillVisible, it projects the size vector once, without the mirrored diagonal.
        float _fov = cam.fieldOfView;
        float viewAngle = 2 * Mathf.Atan(att * Mathf.Tan(_fov * 0.5f * Mathf.Deg2Rad)) * Mathf.Rad2Deg;

        var size = new Vector3(
            Vector3.Project(_bound.size, cam.transform.right).magnitude,
            _bound.size.y,
            Vector3.Project(_bound.size, cam.transform.up).magnitude);

        if (cam.orthographic)
        {
            var newOSize = Mathf.Max(size.x / att, size.z) * 0.5f;

            while (Mathf.Abs(cam.orthographicSize - newOSize) > 0.01f)
            {
                // Writes the static target too, so Update's own easing does not fight this loop.
                cam.orthographicSize = tempOSize = Mathf.Lerp(cam.orthographicSize, newOSize, Time.deltaTime * handler.smoothCoef);
                yield return null;

            }
            cam.orthographicSize = newOSize;
            if (handler != null && cam == handler.thisCamera)
                tempOSize = newOSize;
        }
        UGlobalParameters.controlCamera = true;
    }

    /// <summary>
    /// check, if all objects in camera frustum
    /// </summary>
    /// <param name="_objs">list of objects</param>
    /// <returns>true, if all objects in frustum</returns>
    private bool AllVisible(GameObject[] _objs)
    {
        // Returns false for null or empty arrays. Renderer.isVisible counts visibility from any
        // camera, and each object must have a Renderer.
        if (_objs == null)
            return false;
        if (_objs.Length == 0)
            return false;
        for (int i = 0; i < _objs.Length; i++)
        {
            if (!_objs[i].GetComponent<Renderer>().isVisible)
                return false;
        }
        return true;
    }

    private Vector3 screenpos;
    /// <summary>
    /// True when the point projects at least 10 pixels inside the left and right screen edges and
    /// at least 25 pixels inside the top and bottom.
    /// </summary>
    private bool CheckVisible(Vector3 _pos)
    {
        screenpos = thisCamera.WorldToScreenPoint(_pos);
        if (screenpos.x >= 10 && screenpos.x <= Screen.width - 10
            && screenpos.y >= 25 && screenpos.y <= Screen.height - 25)
            return true;
        return false;
    }
    #endregion
}
