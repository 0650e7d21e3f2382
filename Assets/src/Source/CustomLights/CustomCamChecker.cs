using UnityEngine;
using UnityEngine.Rendering;

public class CustomCamChecker : MonoBehaviour
{
    public bool inCam = false;
    public bool currCamIsNull = false;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Overwritten every frame from CamerasManager, so external writes to these fields do not
        // last.
        inCam = CamerasManager.inCamera;
        currCamIsNull = CamerasManager.currCamera == null;
    }
}
