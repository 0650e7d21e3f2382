using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The cameras panel of the render settings: the list of the user's cameras, the camera shown now,
// its clipping and cut walls toggles and the render ratio toggles.
public class ProPanelGUI : MonoBehaviour
{
    public static ProPanelGUI handler;

    // camera whose view is shown in 3D now
    public static FSCameraHandler showedCam;

    public GameObject camsList;
    public List<FSCameraHandler> camObjs = new List<FSCameraHandler>();
    public Toggle clipping;
    public Toggle cutWalls;
    // one toggle a render orientation, in the order of UGlobalParameters.currentRenderOrientationIdx
    public List<Toggle> ratioToggles = new List<Toggle>();

    private void Awake()
    {
        handler = this;
    }

    /// <summary>
    /// SetIsOnWithoutNotify keeps syncing from firing the toggles' handlers. An index outside the
    /// list leaves every toggle off.
    /// </summary>
    public void UpdateRatioToggle()
    {
        int idx = UGlobalParameters.currentRenderOrientationIdx;
        for (int i = 0; i < ratioToggles.Count; i++)
        {
            if (ratioToggles[i] != null)
                ratioToggles[i].SetIsOnWithoutNotify(i == idx);
        }
    }

    // an item of the list (its toggle shows the camera), copied for each of the user's cameras
    public FSCameraHandler camPrefab;

    public void ShowCamsList()
    {
        if (camsList != null)
            camsList.SetActive(true);
        UpdateCamsList();
    }

    // One item a user camera of the current flat: items of cameras gone are removed, new cameras get theirs.
    void UpdateCamsList()
    {
        Flat flat = ProjectsManager.CurrentFlat;
        List<FSCamera> cams = flat != null ? CamerasManager.CustomCameras(flat) : new List<FSCamera>();
        // Walks backwards so RemoveAt does not skip the next item. Null items are dropped too.
        for (int i = camObjs.Count - 1; i >= 0; i--)
        {
            if (camObjs[i] != null && cams.Contains(camObjs[i].myCam))
                continue;
            if (camObjs[i] != null)
                Destroy(camObjs[i].gameObject);
            camObjs.RemoveAt(i);
        }
        // Without a prefab, stale items are still removed but no new ones are made.
        if (camPrefab == null)
            return;
        for (int i = 0; i < cams.Count; i++)   // in the flat's order (a new camera is its first)
        {
            FSCamera cam = cams[i];
            // A camera that already has an item in the list keeps it.
            if (cam.myHandler != null && camObjs.Contains(cam.myHandler))
                continue;
            FSCameraHandler item = Instantiate(camPrefab, camPrefab.transform.parent);
            item.gameObject.SetActive(true);
            item.SetupCamera(cam, flat);
            item.showCam.onValueChanged.AddListener(item.OnShowCam);
            if (i < camObjs.Count)   // the row before the one of the next camera, as in the flat
                item.transform.SetSiblingIndex(camObjs[i].transform.GetSiblingIndex());
            // Inserting at i keeps camObjs in the flat's order.
            camObjs.Insert(i, item);
        }
    }

    public void HideCamsList()
    {
        if (camsList != null)
            camsList.SetActive(false);
    }
}
