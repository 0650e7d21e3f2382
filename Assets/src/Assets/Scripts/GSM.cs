/*
 * Indexes the custom styles of the assigned GUISkin by name in Awake so the static GetStyle can
 * find them from anywhere; when two styles share a name, the first one is kept.
 */
using UnityEngine;
using System.Collections.Generic;

public class GSM : MonoBehaviour
{
    static Dictionary<string, GUIStyle> guiStyles;

    public GUISkin skin;

    void Awake()
    {
        guiStyles = new Dictionary<string, GUIStyle>();
        for (int i = 0; i < skin.customStyles.Length; i++)
        {
            if (!guiStyles.ContainsKey(skin.customStyles[i].name))
            {
                guiStyles.Add(skin.customStyles[i].name, skin.customStyles[i]);
            }
        }
    }
    public static GUIStyle GetStyle(string name)
    {
        // A missing name is logged as a warning, and the indexer below then throws
        // KeyNotFoundException.
        if (!guiStyles.ContainsKey(name))
        {
            Debug.LogWarning("No key " + name);
        }
        return guiStyles[name];
    }
}
