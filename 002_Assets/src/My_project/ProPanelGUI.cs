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

    public void UpdateRatioToggle()
    {
        int idx = UGlobalParameters.currentRenderOrientationIdx;
        for (int i = 0; i < ratioToggles.Count; i++)
        {
            if (ratioToggles[i] != null)
                ratioToggles[i].SetIsOnWithoutNotify(i == idx);
        }
    }

    public void ShowCamsList()
    {
        if (camsList != null)
            camsList.SetActive(true);
    }

    public void HideCamsList()
    {
        if (camsList != null)
            camsList.SetActive(false);
    }
}
