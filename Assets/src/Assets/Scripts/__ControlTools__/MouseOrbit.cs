/*
 * Drives an orbit camera around a target transform. Pitch and yaw (static y and x), a goal
 * distance and a goal pivot (tempos) are set by mouse, keys and public calls. Each frame Smooth
 * eases the applied values yS, xS and newDistance toward those goals and puts the camera at target
 * + rotation·(0,0,-newDistance), and LerpTargetPos then eases the target toward tempos. The first
 * instance to wake becomes the static handler that the static properties read and write; because
 * the angles are static as well, every instance shares them. Update runs the hover raycast before
 * Smooth because zoom steps are sized from the hovered point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MouseOrbit : MonoBehaviour
{

    public Transform target;

    /// <summary>
    /// Rate of the per-frame lerps in Smooth, which use a factor of Time.deltaTime·damp; Awake
    /// overwrites it with 12, so a value set in the Inspector does not take effect.
    /// </summary>
    public float damp = 10;
    public float targetdamp = 10;
    [Range(0.01f, 0.2f)]
    public float stepZoomKof = 0.618f;
    public float xSpeed = 500f;
    public float ySpeed = 500f;

    /// <summary>
    /// Static gates checked by Update and by the drag coroutines; ActiveInGlobalUIDisable keeps the
    /// camera working while GLobalUI.enableGlobalUI is false.
    /// </summary>
    public static bool Active = true;
    public static bool ActiveInGlobalUIDisable = false;

    public float yMinLimit = 0f;
    public float yMaxLimit = 80f;

    /// <summary>
    /// Returns 15 while no handler exists; otherwise it returns the ceiling that Smooth clamps the
    /// zoom distance to.
    /// </summary>
    public static float MaxDistance
    {
        get
        {
            if (MouseOrbit.handler == null)
                return 15;
            return MouseOrbit.handler.distMaxDeltaLimit;
        }
    }

    public float distMaxDeltaLimit = 20;
    public float distMinDeltaLimit = 20;

    float distance_local = 10f;
    float rotationSensitivity = 3.0f;
    float movementLimit = 0.01f;

    /// <summary>
    /// Static access to the handler's goal distance; it reads 1 and ignores writes while no handler
    /// exists.
    /// </summary>
    public static float Distance
    {
        get
        {
            if (MouseOrbit.handler == null)
                return 1;
            return MouseOrbit.handler.distance;
        }
        set
        {
            if (MouseOrbit.handler == null) return;
            MouseOrbit.handler.distance = value;
        }
    }
    public float distance
    {
        get
        {
            return distance_local;
        }
        set
        {
            distance_local = (value);
        }
    }


    private Flat currentFlat;

    /// <summary>
    /// A value of 0 unlocks pitch: the limits return to the Awake snapshot and pitch aims at 30.
    /// Any other value pins both limits and the pitch to it, so the clamp in SmoofControlIE holds
    /// the pitch there.
    /// </summary>
    public float ConstantYAngle
    {
        set
        {
            if (value == 0f)
            {
                yMinLimit = saveYMinLimit;
                yMaxLimit = saveYMaxLimit;
                y = 30f;
            }
            else
                y = yMaxLimit = yMinLimit = value;
        }
    }

    /// <summary>
    /// Goal yaw (x) and pitch (y) in degrees; xS and yS are the eased values that Smooth actually
    /// applies.
    /// </summary>
    public static float x = 0.0f;
    public static float y = 0.0f;

    public static float xS = 0f;
    public static float yS = 0f;

    public static float saveYMinLimit = 0f;
    public static float saveYMaxLimit = 0f;

    /// <summary>
    /// Eased distance at which the camera is actually placed; distance is its goal.
    /// </summary>
    private float newDistance;

    Transform thisTransform;
    Camera thisCamera;

    public static float CamOverFloor
    {
        get
        {
            return handler.thisTransform.position.y;
        }
        set
        {
            // Example: with the camera at y 3 and a new value of 5, last_over_floor is -2, so a
            // target at y 1 moves to 3 (x and z come from tempos). The camera-to-target height gap
            // is therefore kept.
            float last_over_floor = handler.thisTransform.position.y - value;
            handler.thisTransform.position = new Vector3(handler.thisTransform.position.x,
                value, handler.thisTransform.position.z);
            handler.ResetTargetToPosition(new Vector3(handler.tempos.x, handler.target.position.y - last_over_floor, handler.tempos.z));
        }
    }

    public static Vector3 TargetCamPosition
    {
        get
        {
            if (MouseOrbit.handler == null || MouseOrbit.handler.target == null)
                return Vector3.zero;
            return MouseOrbit.handler.target.position;
        }
        set
        {
            if (MouseOrbit.handler != null && MouseOrbit.handler.target != null)
                MouseOrbit.handler.target.position = value;
        }
    }

    void Awake()
    {
        // Only the first MouseOrbit to wake claims handler; later instances still run but the
        // static properties ignore them.
        if (MouseOrbit.handler == null)
            MouseOrbit.handler = this;

        // Layers that the hover raycast in CheckCurrentHovered can hit.
        mask = LayerMask.GetMask(new string[] { "Wall3D", "ceil", "Default", "floor", "3DMoveObjects", "MainPlane" });
        saveYMaxLimit = yMaxLimit;
        saveYMinLimit = yMinLimit;
        thisTransform = transform;
        thisCamera = GetComponent<Camera>();
        damp = 12f;

        // Keeps currentFlat in step with the current project; CenterCamera reads it to find the
        // top-view height.
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, true);
    }

    void OnCurrentProjectChange(Project project)
    {
        currentFlat = project?.Flat;
    }

    public static MouseOrbit handler;

    /// <summary>
    /// Выставляем угол в Юнити
    /// </summary>
    /// <param name="_y"></param>
    /// <param name="_immideately"></param>
    public void SetYRotation(float _y, bool _immideately = false)
    {
        y = _y;
        if (_immideately)
            yS = _y;
    }
    /// <summary>
    /// Повернуть вокргу точки
    /// Эту функцию редко приходится вызывать.
    /// </summary>
    /// <param name="_x"></param>
    /// <param name="_immideately"></param>
    public void SetXRotation(float _x, bool _immideately = false)
    {
        x = _x;
        if (_immideately)
            xS = _x;
    }

    public bool cameraIsMoving
    {
        get
        {
            // True while the target has not reached tempos, or while any eased value is still more
            // than movementLimit (0.01) from its goal.
            if (Vector3.Distance(tempos, target.position) > movementLimit)
                return true;
            if (Mathf.Abs(xS - x) > movementLimit || Mathf.Abs(yS - y) > movementLimit || Mathf.Abs(distance - newDistance) > movementLimit)
            {
                return true;
            }
            return false;
        }
    }

    public void OnEnable()
    {
        UpdateTargetBounds();
        // Without a target the rest is skipped and Active is left as it was.
        if (target == null)
            return;
        Active = true;

        rotationSensitivity = LocalPrefs.GetFloat("rotationSensitivity", rotationSensitivity);
        stepZoomKof = LocalPrefs.GetFloat("stepZoomKof", stepZoomKof);
        UnityEngine.Debug.Log($"Set rotationSensitivity to {rotationSensitivity}, stepZoomKof to {stepZoomKof}");

        // A rotation with w near 0 is a half turn, and the ratio below would divide by zero, so
        // Euler angles are read instead.
        if (thisTransform.rotation.w.Approximately(0f))
        {
            xS = x = thisTransform.eulerAngles.y;
            yS = y = thisTransform.eulerAngles.x;
        }
        else
        {
            // 114.59156 is 2·Rad2Deg, which turns the quaternion half-angle into a full angle in
            // degrees. Example: a 90° turn about x has x = w = 0.7071, atan(1) = 0.7854 rad, and
            // 0.7854·114.59 gives 90.
            yS = y = 114.59156f * Mathf.Atan(thisTransform.rotation.x / thisTransform.rotation.w);
            xS = x = 114.59156f * Mathf.Atan(thisTransform.rotation.y / thisTransform.rotation.w);
        }

        // Setting newDistance equal to distance means no zoom easing starts on enable.
        newDistance = distance = (target.position - thisTransform.position).magnitude;
        distMinDeltaLimit = distance;
    }

    public void OnMouseSensitivityChange(float val)
    {
        LocalPrefs.SetFloat("MouseSensitivity3D", val);
    }

    /// <summary>
    /// Изменить высоту target
    /// </summary>
    /// <param name="valDelta"></param>
    public void MoveTargetHeight(float valDelta)
    {
        SetTargetPosition(new Vector3(tempos.x, tempos.y + valDelta, tempos.z));
    }
    /// <summary>
    /// Выставить высоту target
    /// </summary>
    /// <param name="height"></param>
    public void SetTargetHeight(float height)
    {
        SetTargetPosition(new Vector3(tempos.x, height, tempos.z));
    }

    /// <summary>
    /// Goal pivot. Keys, drag and zoom change it rather than the target, and the target eases
    /// toward it in LerpTargetPos.
    /// </summary>
    public Vector3 tempos;
    public void SetTargetPosition(Vector3 _pos)
    {
        tempos = _pos;
    }

    void ReLookToTarget()
    {
        transform.LookAt(target);
    }

    public void ChangeDistance(float _delta)
    {
        distance += _delta;
    }

    public void CenterCamera()
    {
        CenterCamera(CameraControl.GetBoundsOfCurrentFloor(true, true));
    }

    public void CenterCamera(Bounds bb, bool resetRotation2TopView = true)
    {
        UpdateTargetBounds();
        // Stops pointer-directed zoom shifting so leftover easing does not nudge the new pivot.
        addPointerShift = false;
        DI_CenterBB = bb;
        float yheight = bb.center.y;
        // A top view aims at pitch 90 (looking straight down) and yaw 0. It raises the pivot to
        // the top of the current floor (root y + Height), or to 2.8 if any link in that chain is
        // null.
        if (resetRotation2TopView)
        {
            SetYRotation(90f);
            SetXRotation(0f);
            yheight = currentFlat != null && currentFlat.currentFloor != null && currentFlat.currentFloor.root3DObject != null
                ? currentFlat.currentFloor.root3DObject.transform.position.y + currentFlat.currentFloor.Height
                : 2.8f;
        }

        SetTargetPosition(new Vector3(bb.center.x, yheight, bb.center.z));
        CenterCameraToPos(bb, false);
    }

    int mask;

    public void CenterCameraToPos(Bounds b, bool lookat = false)
    {
        float bbratio = (float)Screen.width / (float)Screen.height;
        Vector3 pos = b.center;
        float projspaceratio = b.size.x / b.size.z;
        float fov = thisCamera.fieldOfView;
        // Horizontal field of view derived from the vertical one and the screen aspect: hfov =
        // 2·atan(aspect·tan(fov/2)).
        float hfov = Mathf.Rad2Deg * 2.0f * Mathf.Atan(bbratio * Mathf.Tan(0.5f * fov * Mathf.Deg2Rad));
        // A box that is wider (x/z) than the screen aspect is limited by its width, so hfov is
        // used; otherwise its z depth limits the fit.
        if (projspaceratio > bbratio)
        { // Use hfov to determine where to position the object so it fits 
            // The height is half the size over tan(half angle), plus half of size.y to clear the
            // box top. Example: size (10,2,5), 16:9 screen, fov 60: ratio 2 > 1.78, hfov ≈ 91.5°,
            // tan ≈ 1.026, rise = 0.5·(9.75+2) ≈ 5.87.
            pos += Vector3.up * 0.5f *
                (b.size.x / Mathf.Abs(Mathf.Tan(0.5f * hfov * Mathf.Deg2Rad)) + b.size.y);
        }
        else
        { // Otherwise, use fov
            pos += Vector3.up * 0.5f *
                (b.size.z / Mathf.Abs(Mathf.Tan(0.5f * fov * Mathf.Deg2Rad)) + b.size.y);
        }
        float bbmag = b.size.magnitude;
        if (bbmag.Approximately(0f))
        {
            bbmag = 1f;
        }
        // Adds a small margin of 0.3/|size|, and a zero-size box uses 1 so nothing divides by
        // zero. In the example above, |size| ≈ 11.36, which adds about 0.026.
        distance = (pos - b.center).magnitude + 0.3f / bbmag;
        // Without lookat only distance changes, and Smooth carries the camera there over the next
        // frames.
        if (lookat)
        {
            thisCamera.transform.position = pos;
            thisCamera.transform.LookAt(b.center);

        }
    }

    public void SetShift(bool _horizontal, float _shift)
    {
        if (_horizontal)
        {
            tempos += transform.right * _shift * URGui.scaleDist;
            return;
        }
        // Forward + up, flattened, gives the ground heading even at pitch 90, where forward points
        // straight down but up points ahead.
        Vector3 m = transform.forward + transform.up;
        m.y = 0;
        tempos += m.normalized * _shift * URGui.scaleDist;
    }

    Bounds targetBounds = new Bounds(Vector3.zero, Vector3.one);

    void UpdateTargetBounds()
    {
    }

    void Update()
    {
        // While an input field has focus, camera control stops unless CamerasManager.inCamera is
        // set.
        if (GLobalUI.FocusInInputField && !CamerasManager.inCamera)
            return;

        if (!Active
            || ((!GLobalUI.enableGlobalUI && !ActiveInGlobalUIDisable) ||
               ShapesUI.isActive || HotKeysManager.AltDown
               || GLobalUI.PointerOnHTMLInterface)
            ) return;

        if (InputVCR.handler.GetMouseButtonDown(0))
            UpdateTargetBounds();

        // Computed once so that hover, zoom and pan agree on whether the pointer is over the
        // interface.
        bool isPOI = FUtilities.IsPointOnInterface();

        // Must run before Smooth, which sizes zoom steps from the distanceTarget it sets.
        CheckCurrentHovered(isPOI);

        // A right-button press off the interface starts panning, which lasts until release.
        if (InputVCR.handler.GetMouseButtonDown(1) && !isPOI)
            StartCoroutine(MoveTarget());

        // Arrow and WASD keys pan only when no modifier is held, moving tempos about 5 units per
        // second along the camera's right or ground heading.
        if (!HotKeysManager.AltDown && !HotKeysManager.ControlDown && !HotKeysManager.ShiftDown)
        {
            if (InputVCR.handler.GetKey(KeyCode.RightArrow) || InputVCR.handler.GetKey(KeyCode.LeftArrow)
                || InputVCR.handler.GetKey(KeyCode.A) || InputVCR.handler.GetKey(KeyCode.D))
            {
                if (!GLobalUI.FocusInInputField)
                    tempos += InputVCR.handler.GetAxis("Horizontal") * transform.right * Time.deltaTime * 5f;
            }

            if (InputVCR.handler.GetKey(KeyCode.UpArrow) || InputVCR.handler.GetKey(KeyCode.DownArrow)
                || InputVCR.handler.GetKey(KeyCode.W) || InputVCR.handler.GetKey(KeyCode.S))
            {
                if (!GLobalUI.FocusInInputField)
                {
                    Vector3 v = transform.forward + transform.up;
                    v.y = 0;
                    v = v.normalized;
                    tempos += InputVCR.handler.GetAxis("Vertical") * v * Time.deltaTime * 5f;
                }
            }
        }
        Smooth(isPOI); //двигает камеру
        LerpTargetPos();
    }

    /// <summary>
    /// Snaps both the goal and the target to pos and sets newDistance equal to distance, so neither
    /// the pivot nor the zoom eases afterwards.
    /// </summary>
    public void ResetTargetToPosition(Vector3 pos)
    {
        addPointerShift = false;
        SetTargetPosition(pos);
        if (target != null)
        {
            target.position = pos;
            newDistance = distance = (target.position - thisTransform.position).magnitude;
        }
    }

    private bool moreLimit = true;

    /// <summary>
    /// Mouse position relative to the lower-left corner of the render view, so rays are cast from
    /// the framed viewport.
    /// </summary>
    public static Vector3 FramedScreenMousePosition => new Vector3(
        InputVCR.handler.mousePosition.x - RenderViewControl.Left,
        InputVCR.handler.mousePosition.y - RenderViewControl.Bottom,
        InputVCR.handler.mousePosition.z);

    private Vector3 distanceTarget = Vector3.zero;
    private void CheckCurrentHovered(bool isPOI)
    {
        // Defaults to the pivot when the pointer is over the interface or the ray hits nothing.
        distanceTarget = target.position;
        if (GLobalUI.enableGlobalUI && !isPOI)
        {
            RaycastHit hit;
            if (Physics.Raycast(thisCamera.ScreenPointToRay(FramedScreenMousePosition), out hit, 1000f, mask))
            {
                // A MainPlane hit still sets the zoom point but leaves currHovered as it was.
                if (hit.collider.gameObject.layer != LayerMask.NameToLayer("MainPlane"))
                    currHovered = hit.collider.gameObject;
                distanceTarget = hit.point;
                return;
            }
            currHovered = null;
            return;
        }
        currHovered = null;
    }

    private void LerpTargetPos()
    {
        if (Vector3.Distance(thisTransform.position, tempos) > 0.1f)
            MoveTargetToPos(Vector3.Lerp(target.position, tempos, Time.deltaTime * 15f));
        else
            thisTransform.position = tempos;
    }


    GameObject currHovered;

    bool fastLerp;

    bool addPointerShift;

    /// <summary>
    /// двигает камеру по сферическим координатам
    /// </summary>
    public void Smooth(bool isPOI)
    {
        // A left press off the interface starts the orbit drag; this check calls FUtilities again
        // instead of using isPOI.
        if (InputVCR.handler.GetMouseButtonDown(0))
        {
            if (FUtilities.IsPointOnInterface()) { }
            else
                StartCoroutine(SmoofControlIE());
        }
        if (!isPOI)
        {
            // Scroll is clamped to ±0.1 and negated, so a positive value means zoom out; only its
            // sign is used later.
            float scrollWheel = -Mathf.Clamp(InputVCR.handler.GetAxis("Mouse ScrollWheel"), -0.1f, 0.1f);
            if (GLobalUI.PointerOnHTMLInterface)
                scrollWheel = 0;

            // Scrolling on the handler arms pointer-directed zooming; the ZoomIn and ZoomOut
            // buttons do not.
            if (!scrollWheel.Approximately(0f) && MouseOrbit.handler == this)
            {
                addPointerShift = true;
            }
            if (InputVCR.handler.GetButton("ZoomIn"))
                scrollWheel = -Time.deltaTime * 0.3f;
            if (InputVCR.handler.GetButton("ZoomOut"))
                scrollWheel = Time.deltaTime * 0.3f;
            if (!scrollWheel.Approximately(0f))
            {
                float rayTargetDistance = (thisTransform.position - distanceTarget).magnitude * stepZoomKof;
                // Zooming in moves by k·D toward the hovered point at distance D, and zooming out
                // moves by k·D/(1-k), so one step out undoes one step in. With k = 0.1 and D = 10,
                // zooming in gives -1 (D becomes 9), and zooming out then gives 0.9/0.9 = +1.
                float changeDist = Mathf.Sign(scrollWheel) > 0 ? rayTargetDistance / (1 - stepZoomKof) : -rayTargetDistance;
                // Steps never fall below 0.05 in size, so zooming still moves when the hovered
                // point is very near.
                if (Mathf.Abs(changeDist) < 0.05f)
                    changeDist = 0.05f * Mathf.Sign(changeDist);

                scrollWheel = changeDist;
                distance += scrollWheel;
                distance = Mathf.Clamp(distance, 0, distMaxDeltaLimit);
            }
        }
        // How much the eased distance will shrink this frame; the pointer shift below uses it to
        // slide the pivot toward the cursor ray.
        float addmove = (newDistance - distance) * Time.deltaTime * damp;


        // Below 0.5, zooming in pushes the pivot forward by the shortfall and holds distance at
        // 0.5, but only while that new pivot stays above y 0.
        if (distance < 0.5f)
        {
            const float minDist = 0.5f;
            Vector3 corr = (CCamera.current.ScreenPointToRay(FramedScreenMousePosition).direction - thisTransform.forward) * (minDist - distance);
            Vector3 zpos = tempos + thisTransform.forward * (minDist - distance);
            if (zpos.y > 0f)
            {
                SetTargetPosition(zpos + corr);
                distance = 0.5f;
                addmove = 0;
            }
        }

        // Each frame covers Time.deltaTime·damp of the gap; with damp 12 at 60 fps that is 0.2 of
        // it.
        yS = Mathf.Lerp(yS, y, Time.deltaTime * damp);
        xS = Mathf.Lerp(xS, x, Time.deltaTime * damp);
        newDistance = Mathf.Lerp(newDistance, distance, Time.deltaTime * damp);
        Quaternion rotation = Quaternion.Euler(yS, xS, 0);

        // Moving the goal and the target together by the same offset shifts the orbit centre
        // without starting a separate target lerp.
        if (addPointerShift && !isPOI)
        {
            Vector3 moveDirCorr = (CCamera.current.ScreenPointToRay(FramedScreenMousePosition).direction -
           thisTransform.forward) * addmove;
            tempos += moveDirCorr;
            target.position += moveDirCorr;
        }
        thisTransform.rotation = rotation;
        // Places the camera newDistance behind the target along the eased rotation, so the target
        // stays at the screen centre.
        thisTransform.position = rotation * new Vector3(0.0f, 0.0f, -newDistance) + target.position;
    }

    IEnumerator SmoofControlIE()
    {
        Vector3 prevPos = InputVCR.handler.mousePosition;
        Vector3 curdPos = Vector3.zero;
        while (target && InputVCR.handler.GetMouseButton(0))
        {
            if (!Active)
                yield break;
            curdPos = InputVCR.handler.mousePosition;
            // Dragging the full screen width turns the yaw by rotationSensitivity·fov degrees.
            // Example: sensitivity 3, fov 60, width 1920 and a 100-pixel drag give 9.375°.
            float xDelta = rotationSensitivity * (curdPos.x - prevPos.x) * CCamera.main.fieldOfView / Screen.width;
            //вращение по вертикали коэфициенты(курса нет) для каждого разрешения соотношение углов по вертикале и горизонтале свои
            float yDelta = 0.5f * rotationSensitivity * (curdPos.y - prevPos.y)
                * FOV.Vert2Hor(CCamera.main.fieldOfView) / Screen.height;
            //вертикаль уже просчитана она фиксированная и от коэфицикента рейтио вычислять не нужно
            x += xDelta;
            y -= yDelta;
            y = Mathf.Clamp(y, yMinLimit, yMaxLimit);
            prevPos = curdPos;
            yield return null;
        }
    }

    #region DRAG CONTROL
    void MoveTargetToPos(Vector3 pos)
    {
        if (target == null)
            return;
        target.position = pos;
    }

    IEnumerator MoveTarget()
    {
        // Starts from the target's current position so the pan does not jump toward a stale
        // tempos.
        SetTargetPosition(target.position);
        Vector3 posb = thisCamera.ScreenToViewportPoint(InputVCR.handler.mousePosition);
        fastLerp = true;
        while (true)
        {
            yield return null;
            if (InputVCR.handler.GetMouseButtonUp(1) || !Active)
                break;
            Vector3 cur = thisCamera.ScreenToViewportPoint(InputVCR.handler.mousePosition);
            // Previous minus current, so the pivot moves against the cursor and the scene appears
            // to follow it.
            Vector3 diff = posb - cur;
            posb = cur;
            // The viewport delta is scaled by distance (clamped to 2..1000) over sin(fov).
            // Example: distance 10, fov 60 and a 0.1 viewport move give 0.1·10/0.866 ≈ 1.15 units.
            SetTargetPosition(tempos +
                (
                thisCamera.transform.up * diff.y
                + thisCamera.transform.right * diff.x
                )
                * Mathf.Clamp(distance, 2, 1000f) / Mathf.Sin(thisCamera.fieldOfView * Mathf.Deg2Rad)
                );
        }
        fastLerp = false;
    }

    public IEnumerator MoveToTempPos(Vector3 _tempPos)
    {
        SetTargetPosition(_tempPos);
        yield return null;
    }
    #endregion

    /// <summary>
    /// If the left button is still held after 0.2 s, locks the cursor, then unlocks it on release.
    /// </summary>
    IEnumerator LookMouseCursor()
    {
        float t = 0;
        while (t < 0.2f)
        {
            t += Time.deltaTime;
            if (InputVCR.handler.GetMouseButtonUp(0) || !Active)
                yield break;
            yield return null;
        }
        if (this.enabled && Cursor.lockState != CursorLockMode.Locked)
            Cursor.lockState = CursorLockMode.Locked;
        while (!InputVCR.handler.GetMouseButtonUp(0))
        {
            yield return null;
        }
        Cursor.lockState = CursorLockMode.None;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;

        if (target != null)
            Gizmos.DrawWireSphere(target.position, 0.05f);
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(tempos, 0.025f);
        // Draws the last box passed to CenterCamera; DI_CenterBB is static, so it is shared by
        // every instance.
        Gizmos.DrawWireCube(DI_CenterBB.center, DI_CenterBB.size);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(distanceTarget, 0.025f);
    }



    public static Bounds DI_CenterBB;

    float dist;
    Vector3 target_pos;
    float x_save;
    float y_save;

    public bool camPosSaved = false;

    /// <summary>
    /// Snapshots the goal distance, the target position and the goal angles for
    /// RestoreSavedPosition.
    /// </summary>
    public void SaveCurrentPosition()
    {
        dist = distance_local;
        target_pos = target.position;
        x_save = x;
        y_save = y;
        camPosSaved = true;
    }

    public void RestoreSavedPosition()
    {
        if (!camPosSaved)
        {
            // With nothing saved, this only syncs tempos and the distances to the target where it
            // stands.
            ResetTargetToPosition(target.position);
            return;
        }
        distance_local = dist;
        SetTargetPosition(target_pos);
        x = x_save;
        y = y_save;
        // The saved state is used once; a second restore falls back to the reset branch.
        camPosSaved = false;
    }
}
