/*
 * Narrows the main camera's culling mask while the camera moves at a low frame rate. Setting
 * CameraTrackerEnabled to true starts a coroutine on the instance registered in Awake. That
 * coroutine samples the camera position every actionSpeed seconds and ends once the flag turns
 * false.
 */
using UnityEngine;
using System.Collections;

public class PerfomanceManager : MonoBehaviour {

    public float maxDelta = 0.001f;
    public float actionSpeed = 0.1f;
    public int[] vSyncCount = { 2, 2, 1 };
    private int moveMask;

    private int GetVSyncByQLevel(int qLevel)
    {
        // The quality level is clamped to the array range, so with three entries level 5 reads
        // index 2 and -1 reads index 0.
        return vSyncCount[Mathf.Clamp(qLevel, 0, vSyncCount.Length - 1)];
    }

    static PerfomanceManager handler;
    static bool cameraTrackerEnabled = false;
    public static bool CameraTrackerEnabled 
    {
        get
        {
            return cameraTrackerEnabled;
        }
        set
         {
            // Only a change from false to true starts the tracker, so setting true while already
            // true starts nothing new.
            if (value && value != cameraTrackerEnabled)
            {
                cameraTrackerEnabled = value;
                // Before any instance has run Awake, enabling only stores the flag.
                if (handler != null) handler.StartCameraTracker();
            }
            cameraTrackerEnabled = value;
        }
    }

    void Awake()
    {
        handler = this;
        moveMask = LayerMask.GetMask(new string[] { "Wall3D", "ceil", "Default", "floor", "MainPlane" });
    }

    void StartCameraTracker()
    {
        if (cameraTrackerEnabled) StartCoroutine(CameraTracker());
    }

    IEnumerator CameraTracker()
    {
        Transform trCam = CCamera.main.transform;
        Vector3 prevpos = trCam.position;
        while (cameraTrackerEnabled)
        {
            yield return new WaitForSeconds(actionSpeed);
            // In 2D or during a 3D build the sample is skipped without updating prevpos.
            if (URGui.in2D || FloorsManager.In3DBuildProgress) continue;
            // This uses squared distance, so 0.001 means about 0.032 units of movement per
            // interval.
            bool b = (trCam.position - prevpos).sqrMagnitude > maxDelta;
            prevpos = trCam.position;
            if (b)
            {
                // The mask is reduced only below 8 FPS, and the full mask returns on the first
                // still sample.
                if (UGlobalParameters.FPS < 8) CCamera.main.cullingMask = moveMask;
            }
            else CCamera.main.cullingMask = URGui.CullingMask;
        }
    }
}
