/*
 * Toggles a VR camera rig when the GUI's VR button is clicked. Each click runs a coroutine guarded
 * by inProgress, so clicks that overlap one still running are ignored. The coroutine first leaves
 * 2D view if needed, then either re-centres an active rig or turns VR on. The static EnableVR
 * works through the instance stored in Start and does nothing before it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class VRManager : MonoBehaviour
{
    public GameObject vrRigid;
    public ProjectsViewer.NoParamsEvent OnVREnabled;

    static VRManager handler;
    public static bool VREnabled = false;

    bool inProgress = false;

    void Awake()
    {
        URGui.OnVRButtonClick += OnVRButtonClick;
    }

    void OnDestroy()
    {
        URGui.OnVRButtonClick -= OnVRButtonClick;
    }

    private void Start()
    {
        handler = this;
    }

    void OnVRButtonClick()
    {
        StartCoroutine(OnVRButtonClickIE());
    }

    IEnumerator OnVRButtonClickIE()
    {
        if (inProgress)
            yield break;

        inProgress = true;

        // With VR already on, a click only returns to 3D and re-centres the rig; it never reaches
        // EnableVR below.
        if (VREnabled)
        {
            if (URGui.in2D)
            {
                if (URGui.handler != null)
                    yield return StartCoroutine(URGui.handler.GoTo3D());
            }

            MoveToCenter();

            inProgress = false;
            yield break;
        } else
        {
            if (URGui.in2D)
            {
                if (URGui.handler != null)
                    yield return StartCoroutine(URGui.handler.GoTo3D());
                else
                {
                    // Clearing the flag before leaving lets a later click try again.
                    inProgress = false;
                    yield break;
                }
            }
        }

        EnableVR();
        inProgress = false;
    }

    public void MoveToCenter()
    {
        handler.vrRigid.SetActive(true);

        Bounds bb = CameraControl.GetBoundsOfCurrentFloor(false, true);

        Vector3 newPos = bb.center;
        newPos.y = 0;

        VRRigController.MoveToPosition(newPos);
    }

    public void EnableVR()
    {
        // Turning VR on from 2D is refused with a hint; turning it off is allowed in either view.
        if (!VREnabled && URGui.in2D)
        {
            UITHintManager.ShowHint("Go to 3D before enable VR!");
            return;
        }

        VRManager.EnableVR(!VREnabled);
        if (VREnabled && OnVREnabled != null)
            OnVREnabled.Invoke();
    }

    public static void EnableVR(bool enable)
    {
        if (handler == null)
            return;

        if (enable)
        {
            handler.vrRigid.SetActive(true);

            // The VR camera copies the current camera's culling mask, and the current camera's
            // audio listener is switched off.
            VRRigController.handler.goCamera.GetComponent<Camera>().cullingMask = CCamera.current.cullingMask;
            AudioListener al = CCamera.current.GetComponent<AudioListener>();
            if (al != null)
                al.enabled = false;

            handler.MoveToCenter();
        }
        else
        {
            handler.vrRigid.SetActive(false);
        }

        VREnabled = enable;
    }

    public void EnableSun(bool en)
    {
        GameObject go = GameObject.FindGameObjectWithTag("SunLight");
        if (go != null)
        {
            Light light = go.GetComponent<Light>();
            if (light != null)
            {
                light.enabled = en;
            }
        }
    }
}
