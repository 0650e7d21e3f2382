/*
 * Tracks a current camera and a main camera, and builds the temporary camera, render texture and
 * cubemap used to capture reflections. Assigning current disables the previous camera, enables the
 * new one and remembers it as main when it is tagged "MainCamera". The getters fall back from main
 * to current and from current to Camera.main. RenderToCubmapFrom chains CreateCamera and
 * CreateCubeMap, renders from a point, destroys the temporary camera and returns the cubemap to
 * the caller.
 */
using UnityEngine;
using UnityEngine.Rendering;

public static class CCamera
{
    private static Camera _curent;
    private static Camera _main;

    public static Camera main
    {
        get
        {
            if (_main != null)
            {
                return _main;
            }
            else
            {
                return current;
            }
        }
    }

    public static Camera current
    {
        get
        {
            if (_curent == null)
            {
                return Camera.main;
            }

            return _curent;
        }

        // Assigning null disables the old camera and leaves _main unchanged, after which current
        // reads as Camera.main.
        set
        {
            if (_curent != null)
            {
                _curent.enabled = false;
            }

            _curent = value;

            if (_curent != null)
            {
                _curent.enabled = true;

                if (_curent.tag.Equals("MainCamera"))
                {
                    _main = _curent;
                }
            }
        }
    }

    /// <summary>
    /// The camera starts disabled so it renders only when called explicitly. It clears to black,
    /// sees only the URGui.mask3D layers, and its object is hidden and not saved.
    /// </summary>
    public static void CreateCamera(Vector3 pos, ref Camera reflectionCamera)
    {
        var go = new GameObject("Refl Camera", typeof(Camera), typeof(Skybox));
        reflectionCamera = go.GetComponent<Camera>();
        reflectionCamera.enabled = false;
        reflectionCamera.transform.position = pos;
        reflectionCamera.transform.rotation = Quaternion.identity;

        reflectionCamera.fieldOfView = 90.0f;

        reflectionCamera.backgroundColor = Color.black;
        reflectionCamera.clearFlags = CameraClearFlags.SolidColor;
        reflectionCamera.renderingPath = RenderingPath.Forward;
        reflectionCamera.cullingMask = URGui.mask3D;

        go.hideFlags = HideFlags.HideAndDontSave;
    }

    /// <summary>
    /// Any texture already held in the ref is destroyed first, so passing the same variable again
    /// replaces the old texture. The result is square, with m_TextureSize on each side and a 16-bit
    /// depth buffer.
    /// </summary>
    public static void CreateRT(ref RenderTexture m_ReflectionTexture, int m_TextureSize)
    {
        if (m_ReflectionTexture)
        {
            GameObject.DestroyImmediate(m_ReflectionTexture);
        }
        m_ReflectionTexture = new RenderTexture(m_TextureSize, m_TextureSize, 16);
        m_ReflectionTexture.name = "_Reflection_";
        m_ReflectionTexture.isPowerOfTwo = true;
        m_ReflectionTexture.hideFlags = HideFlags.DontSave;
    }

    public static void CreateCubeMap(ref Cubemap m_ReflectionTexture, int m_TextureSize)
    {
        if (m_ReflectionTexture)
        {
            GameObject.DestroyImmediate(m_ReflectionTexture);
        }
        m_ReflectionTexture = new Cubemap(m_TextureSize, TextureFormat.RGB24, false);
        m_ReflectionTexture.name = "_Reflection_";
    }

    public static Cubemap RenderToCubmapFrom(Vector3 pos)
    {
        // Uses 256 pixels per cubemap face.
        return RenderToCubmapFrom(pos, 256);
    }

    public static Cubemap RenderToCubmapFrom(Vector3 pos, int _size)
    {
        Cubemap cubeMap = null;
        Camera tempCamera = null;

        CreateCamera(pos, ref tempCamera);
        CreateCubeMap(ref cubeMap, _size);
        tempCamera.RenderToCubemap(cubeMap);
        GameObject.DestroyImmediate(tempCamera.gameObject);

        return cubeMap;
    }
}
