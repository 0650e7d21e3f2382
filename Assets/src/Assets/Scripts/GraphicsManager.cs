/*
 * Holds the quality presets set in the inspector and exposes their names as static captions. It
 * also offers two static helpers that walk up from a scene object to its 3DMoveObjects ancestor or
 * to its FurnitureControl.
 */
using UnityEngine;


[System.Serializable]
public class GameQuality
{
    public string name;
    public int id;
    public Color ambientLight = Color.gray;
    public bool realtimeSunLight;
    public bool ssao;
    public bool hdr;
    public LightShadows shadows;
    public int qualityLevel;
    public RenderingPath renderingPath = (RenderingPath)(-1);
}

public class GraphicsManager : MonoBehaviour {
    public GameQuality[] levels;
    static GraphicsManager handler;
    public static bool useHiQuality = false;
    static string[] captions = new string[] { "None" };
    static int previousId = -1;

    void Awake()
    {
        handler = this;
        // Replaces the placeholder {"None"} with one caption per level, where index i names
        // levels[i]; the static getters read the values from the last Awake that ran.
        captions = new string[levels.Length];
        for (int i = 0; i < captions.Length; ++i)
        {
            captions[i] = levels[i].name;
        }
    }

    public static int Current
    {
        get { return previousId; }
    }

    
    public static void SetLevel(int id)
    {
        SetLevel(id, false);
    }
    public static void SetLevel(int id, bool useConfigs)
    {
    }
    public static string[] Captions
    {
        get
        {
            return captions;
        }
    }

    /// <summary>
    /// Gets the root 3D move object of the object.
    /// </summary>
    /// <returns>The root 3D move object of object.</returns>
    /// <param name="go">Go.</param>
    public static GameObject GetRoot3DMoveObjectOfObject(GameObject go)
    {
        GameObject prevGo = go;
        // Climbs the parents until one is on the 3DMoveObjects layer and returns that ancestor. If
        // no ancestor is on that layer, the original go is returned, not the top of the hierarchy.
        while (prevGo.layer != LayerMask.NameToLayer("3DMoveObjects"))
        {
            if (prevGo.transform.parent == null)
            {
                return go;
            }
            prevGo = prevGo.transform.parent.gameObject;
        }
        return prevGo;
    }

    /// <summary>
    /// Gets the furniture control of object.
    /// </summary>
    /// <returns>The furniture control of object.</returns>
    /// <param name="go">Go.</param>
    public static FurnitureControl GetFurnitureControlOfObject(GameObject go)
    {
        // The as cast yields null when the object found is not a FurnitureControl.
        return CUtility.GetPOPObject(go) as FurnitureControl;
    }
}
