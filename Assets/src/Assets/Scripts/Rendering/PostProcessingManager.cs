/*
 * Exposes static switches and values for post-processing effects through one scene instance. Awake
 * registers the instance; Start takes the depth of field, ambient occlusion and edge detect
 * settings from this object's PostProcessVolume profile and the PostProcessLayer from the main
 * camera. Until Start has run, or when a setting is missing, getters return false or zero and
 * setters do nothing. Plan antialiasing is separate and uses the global QualitySettings MSAA
 * level.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessingManager : MonoBehaviour
{
    /// <summary>
    /// Single instance set in Awake; every static property goes through it.
    /// </summary>
    static PostProcessingManager handler;
    private AmbientOcclusion ambientOcclusionLayer;
    private EdgeDetect_AfterStack edgeDetectLayer;
    private DepthOfField depthOfFieldLayer;
    private PostProcessLayer postLayer;

    public static bool AAEnable
    {
        get
        {
            if (handler == null || handler.postLayer == null)
            {
                return false;
            }
            return handler.postLayer.antialiasingMode != PostProcessLayer.Antialiasing.None;
        }
        set
        {
            if (handler == null || handler.postLayer == null)
            {
                return;
            }
            // On means SMAA on the camera's post layer, off means no antialiasing.
            handler.postLayer.antialiasingMode = value? PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing : PostProcessLayer.Antialiasing.None;
        }
    }
    
    public static bool AAForPlanEnable
    {
        get
        {
            // Only an MSAA level of 8 counts as on; levels 2 or 4 read as off.
            return QualitySettings.antiAliasing == 8;
        }
        set
        {
            QualitySettings.antiAliasing = value ? 8 : 0;
        }
    }

    public static bool EdgeDetectEnable
    {
        get
        {
            if (handler == null || handler.edgeDetectLayer == null)
            {
                return false;
            }
            return handler.edgeDetectLayer.enabled.value;
        }
        set
        {
            if (handler == null || handler.edgeDetectLayer == null)
            {
                return;
            }
            handler.edgeDetectLayer.enabled.value = value;
        }
    }
    
    public static bool AOEnable
    {
        get
        {
            if (handler == null || handler.ambientOcclusionLayer == null)
            {
                return false;
            }
            return handler.ambientOcclusionLayer.enabled.value;
        }
        set
        {
            if (handler == null || handler.ambientOcclusionLayer == null)
            {
                return;
            }
            handler.ambientOcclusionLayer.enabled.value = value;
        }
    }
    
    public static bool DOFEnable
    {
        get
        {
            if (handler == null || handler.depthOfFieldLayer == null)
            {
                return false;
            }
            return handler.depthOfFieldLayer.enabled.value;
        }
        set
        {
            if (handler == null || handler.depthOfFieldLayer == null)
            {
                return;
            }
            handler.depthOfFieldLayer.enabled.value = value;
            if (value)
            {
                // Turning depth of field on also enables HDR on the camera; turning it off leaves
                // HDR as it was.
                CCamera.main.allowHDR = true;
            }
        }
    }
    
    public static float DOFAperture
    {
        get
        {
            if (handler == null || handler.depthOfFieldLayer == null)
            {
                return 0f;
            }
            return handler.depthOfFieldLayer.aperture.value;
        }
        set
        {
            if (handler == null || handler.depthOfFieldLayer == null)
            {
                return;
            }
            // Setting the aperture also sets focal length and blur kernel size, overwriting any
            // earlier DOFFocalLength value; e.g. 5.6 gives focal length 34 and a medium kernel, 16
            // gives 38 and small, 1.4 gives 32 and very large.
            handler.depthOfFieldLayer.aperture.value = value;
            if (handler.depthOfFieldLayer.aperture.value >= 11f)
            {
                handler.depthOfFieldLayer.focalLength.value = 38f;
            }
            else if (handler.depthOfFieldLayer.aperture.value >= 4f)
            {
                handler.depthOfFieldLayer.focalLength.value = 34f;
            }
            else
            {
                handler.depthOfFieldLayer.focalLength.value = 32f;
            }
            if (handler.depthOfFieldLayer.aperture.value >= 16f)
            {
                handler.depthOfFieldLayer.kernelSize.value = KernelSize.Small;
            }
            else if (handler.depthOfFieldLayer.aperture.value >= 5.6f)
            {
                handler.depthOfFieldLayer.kernelSize.value = KernelSize.Medium;
            }
            else if (handler.depthOfFieldLayer.aperture.value >= 2f)
            {
                handler.depthOfFieldLayer.kernelSize.value = KernelSize.Large;
            }
            else
            {
                handler.depthOfFieldLayer.kernelSize.value = KernelSize.VeryLarge;
            }
        }
    }
    
    public static float DOFFocalLength
    {
        get
        {
            if (handler == null || handler.depthOfFieldLayer == null)
            {
                return 0f;
            }
            return handler.depthOfFieldLayer.focalLength.value;
        }
        set
        {
            if (handler == null || handler.depthOfFieldLayer == null)
            {
                return;
            }
            handler.depthOfFieldLayer.focalLength.value = value;
        }
    }
    
    /// <summary>
    /// Maps to the layer's focus distance setting.
    /// </summary>
    public static float DOFFocalDistance
    {
        get
        {
            if (handler == null || handler.depthOfFieldLayer == null)
            {
                return 0f;
            }
            return handler.depthOfFieldLayer.focusDistance.value;
        }
        set
        {
            if (handler == null || handler.depthOfFieldLayer == null)
            {
                return;
            }
            handler.depthOfFieldLayer.focusDistance.value = value;
        }
    }

    void Awake()
    {
        handler = this;
    }

    void Start()
    {
        PostProcessVolume ppv = gameObject.GetComponent<PostProcessVolume>();
        if (ppv != null)
        {
            // TryGetSettings leaves a setting null when the profile lacks it, which the null
            // checks in the properties handle.
            ppv.profile.TryGetSettings(out depthOfFieldLayer);
            ppv.profile.TryGetSettings(out ambientOcclusionLayer);
            ppv.profile.TryGetSettings(out edgeDetectLayer);
        }
        else
        {
            Debug.LogError("PostProcessVolume not found! Place this on gameObject with PostProcessVolume.");
        }

        // AAEnable reads and writes this layer, so it stays inactive if the camera has none.
        postLayer = CCamera.main.GetComponent<PostProcessLayer>();
    }
}
