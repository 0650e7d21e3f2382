/*
 * Saves and restores scene lighting through an XML file. ExportLightsToXML turns each Light
 * returned by FindObjectsOfType into a KSLight, and each UFWindow with an instance object into a
 * KSPortalLight. It then serializes both lists inside a KSLights with XmlParser.
 * ImportLightsFromXML reads the same structure back and creates one new GameObject per entry.
 * Light cookies are stored as encoded bytes, which TextureSaver caches per texture instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LightsExporter : MonoBehaviour {

    /// <summary>
    /// A file that deserializes to null leaves the scene untouched, and null lists are skipped.
    /// Each entry adds a new GameObject, so importing the same file twice duplicates the lights.
    /// </summary>
    public static void ImportLightsFromXML(string _path)
    {
        KSLights data = XmlParser.DeserializeObjectFromFile(_path, typeof(KSLights)) as KSLights;
        if (data == null)
            return;
        if (data.lights != null)
        {
            for (int i = 0; i < data.lights.Count; i++)
            {
                data.lights[i].CreateLightOnly();
            }
        }
        if (data.portals != null)
        {
            for (int i = 0; i < data.portals.Count; i++)
            {
                data.portals[i].CreatePortal();
            }
        }
    }

    public static void ExportLightsToXML(string _path)
    {
        KSLights lh = new KSLights();
        lh.lights = new List<KSLight>();
        lh.portals = new List<KSPortalLight>();

        Light[] lights = FindObjectsOfType(typeof(Light)) as Light[];
        if (lights != null)
        {
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] == null)
                    continue;

                // Add boost intensity for special lamps
                FurnitureControl light = GraphicsManager.GetFurnitureControlOfObject(lights[i].gameObject);
                // Intensity is scaled only when the light belongs to a FurnitureControl; for
                // example, an intensity of 2 with a coefficient of 1.5 is stored as 3.
                KSLight ksl = new KSLight(lights[i]);

                if (light != null)
                {
                    float intensityCoef = light.GetOptionLightCoef(1.0f);
                    ksl.intensity *= intensityCoef;
                }

                lh.lights.Add(ksl);
            }
        }
        UFWindow[] ufWindows = FindObjectsOfType(typeof(UFWindow)) as UFWindow[];
        if (ufWindows != null)
        {
            for (int i = 0; i < ufWindows.Length; i++)
            {

                if (ufWindows[i] == null)
                    continue;
                if (ufWindows[i].instanceGO == null)
                    continue;                

                // Portal size is realWidth by height and its position is the instance object's
                // world position. Its rotation is turned 180 degrees about Y before being stored
                // as Euler angles.
                lh.portals.Add(new KSPortalLight(new Vector2(ufWindows[i].realWidth, ufWindows[i].height), 
                    ufWindows[i].instanceGO,
                    (ufWindows[i].instanceGO.transform.rotation*Quaternion.Euler(0,180,0)).eulerAngles));
            }
        }

        XmlParser.SerializeObjectToFile(_path, lh);
    }
}

[Serializable]
public class KSLights
{
    public List<KSLight> lights = new List<KSLight>();
    public List<KSPortalLight> portals = new List<KSPortalLight>();
}

[Serializable]
public class KSPortalLight
{
    public Vector3 position;
    public string name;
    public Vector2 size;
    public Vector3 rotation;
    public KSPortalLight()
    {
    }

    public KSPortalLight(Vector2 _size, GameObject go, Vector3 _rotation)
    {
        name = go.name;
        position = go.transform.position;
        size = _size;
        rotation = _rotation;
    }

    /// <summary>
    /// The stored size becomes the x and y scale, with z fixed at 1. The new object gets an Area
    /// light and the saved Euler angles.
    /// </summary>
    public void CreatePortal()
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.transform.localScale = new Vector3(size.x, size.y, 1);
        go.AddComponent<Light>().type = LightType.Area;
        go.transform.eulerAngles = rotation;
    }
}

[Serializable]
public class KSLight
{
    public int type;
    public Color color;
    public float intensity = 1f;
    public int shadows;
    public float shadowStrength;
    public float shadowBias = 0.2f;
    public byte[] cookie;
    public float range;
    public float spotAngle;
    public int renderMode;
    public int cullingMask;
    public Vector3 pos;
    public Vector3 rot;
    public float shadowSoftness = 8;
    public float shadowSoftnessFade = 0.3f;
    public string name = "";

    public KSLight()
    {
    }

    /// <summary>
    /// A null light leaves the field defaults in place. Enums are stored as ints, and the cookie is
    /// stored as TextureSaver bytes, which are null when the cookie is not a Texture2D.
    /// </summary>
    public KSLight(Light _l)
    {
        if (_l == null)
            return;
        type = (int)_l.type;
        color = _l.color;        
        intensity = _l.intensity;
        shadows = (int)_l.shadows;
        shadowStrength = _l.shadowStrength;  
        shadowBias = _l.shadowBias;        
        range = _l.range;
        spotAngle = _l.spotAngle;
        cookie = TextureSaver.GetTextureBytes(_l.cookie as Texture2D);
        renderMode = (int)_l.renderMode;
        cullingMask = _l.cullingMask;
        pos = _l.transform.position;
        rot = _l.transform.eulerAngles;
        name = _l.name;
    }

    public void CreateLightOnly()
    {
        GameObject go = new GameObject(name);
        go.transform.position = pos;
        go.transform.eulerAngles = rot;
        CreateLight(go);
    }

    /// <summary>
    /// Adds a Light to an existing object and casts the stored ints back to LightType, LightShadows
    /// and LightRenderMode. Position and rotation are left alone, so the caller must place the
    /// object. The cookie texture starts at 4x4, and LoadImage replaces its size and content with
    /// the stored image. A null object is ignored.
    /// </summary>
    public void CreateLight(GameObject _g)
    {
        if (_g == null)
            return;
        Light l = _g.AddComponent<Light>();
        l.type = (LightType)type;
        l.color = color;

        l.intensity = intensity;
        l.shadows = (LightShadows)shadows;

        l.shadowStrength = shadowStrength;
        l.shadowBias = shadowBias;

        l.range = range;
        l.spotAngle = spotAngle;
        if (cookie != null)
        {
            Texture2D tex = new Texture2D(4, 4);
            tex.LoadImage(cookie);
            l.cookie = tex;
        }

        l.renderMode = (LightRenderMode)renderMode;   
        l.cullingMask = cullingMask;
    }
}

/// <summary>
/// Caches texture bytes in memory
/// </summary>
public class TextureSaver
{
    /// <summary>
    /// Keyed by texture instance and never cleared, so later pixel changes to a cached texture are
    /// not re-encoded and every cached texture stays referenced.
    /// </summary>
    static Dictionary<Texture2D, byte[]> texs = new Dictionary<Texture2D, byte[]>();
    public static byte[] GetTextureBytes(Texture2D _tex)
    {
        if (_tex == null)
            return null;
        if (texs.ContainsKey(_tex))
            return texs[_tex];
        byte[] buff = ScreenShotManager.GetTextureBytes(_tex);
        texs.Add(_tex, buff);
        return buff;
    }
}
