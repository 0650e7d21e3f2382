/*
 * Keeps global graphics options in static fields and applies two of them to the scene. ShowCubemap
 * switches the current camera between skybox and solid-colour clearing, and ShowGrid turns the
 * renderer of the object tagged "MainPlane" on or off. Before the first scene loads, Init
 * subscribes to project changes so that each non-null project's flat showGrid flag is passed to
 * ShowGrid.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public static class GraphicSetting
{
    public static int unityQualityLevel = 6;
    public static bool SSAOEffect = false;
    public static bool antiAliasing = false;
    public static bool PostEffect = true;
    public static bool ShowCubeMap = true;

    public static bool generateMipmaps = true;

    public static float walckerFarClipping = 30.0f;

    public static bool ShowCubemap
    {
        get { return showCMSave; }
        set
        {
            if (value == true)
            {
                CCamera.current.clearFlags = CameraClearFlags.Skybox;
            }
            else
            {
                CCamera.current.clearFlags = CameraClearFlags.SolidColor;
            }
            showCMSave = value;
        }
    }

    static GameObject mPl;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, false);
    }

    static void OnCurrentProjectChange(Project project)
    {
        if (project == null)
        {
            return;
        }

        ShowGrid(project.Flat.showGrid);
    }

    static bool showCMSave = true;
    public static void ShowGrid(bool show)
    {
        // The tag lookup is retried on each call until an object is found, and the result is then
        // cached in mPl. With no tagged object the call does nothing.
        if (mPl == null)
        {
            mPl = GameObject.FindGameObjectWithTag("MainPlane");
            if(mPl != null)
            {
                mPl.GetComponent<Renderer>().enabled = show;
            }
        }
        else
        {
            mPl.GetComponent<Renderer>().enabled = show;
        }
    }
}
