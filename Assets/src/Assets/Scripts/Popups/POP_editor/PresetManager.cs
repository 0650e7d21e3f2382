/*
 * Supplies OPObject presets by name, built from a formula or loaded from remote files. Init
 * fetches a JSON table of name-to-file links and passes it to InitData, which starts LoadPresets
 * as a separate coroutine; isInit turns true only when loading ends, so Init returning does not
 * mean presets are ready. With UseBuiltInPreset on, loading is skipped and GetPreset builds
 * presets from the formula.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PresetManager : MonoBehaviour
{
#region API

    public const float OpenDoorAngle = 45f;
    
    /// <summary>
    /// Set false while remote presets load and true once loading ends or is skipped.
    /// </summary>
    public static bool isInit = false;

    public static bool UseBuiltInPreset {get; set;} = true;

    private static Dictionary<string, OPObject> presets;
    
    public static IEnumerator Init(string presetsLink)
    {
        if (UseBuiltInPreset)
        {
            isInit = true;
            Debug.Log("Init presets by builtin presets done.");
            yield break;
        }

        Debug.Log("Init presets by " + presetsLink);
        
        // A local table, separate from the static presets dictionary.
        Hashtable presets = null;
        if (!string.IsNullOrEmpty(presetsLink))
        {
            // If the request fails the table stays null, and InitData then marks init done with no
            // presets loaded.
            yield return CommonAPI.GetFile(presetsLink, 
                (string url, string data) => { presets = JSON.JsonDecodeH(data); },
                ((string er) => Debug.LogWarningFormat("Error get presets JSON! {0}", er)));
        }
        
        InitData(presets);
    }

    public static void InitData(Hashtable _presets)
    {
        Debug.Log("Start init presets...");

        if (UseBuiltInPreset)
        {
            isInit = true;
            Debug.Log("Init done, used builtin presets.");
            return;
        }
        
        // Cleared so callers know to wait while LoadPresets runs.
        isInit = false;

        if (_presets == null)
        {
            isInit = true;
            return;
        }
        
        CommonHelper.RunCoroutine( LoadPresets(_presets));
    }

    private static IEnumerator LoadPresets(Hashtable _presets)
    {
        float st = Time.realtimeSinceStartup;

        presets = new Dictionary<string, OPObject>();
        // Files are fetched one after another; entries with empty links, failed downloads or XML
        // that will not deserialize are skipped and logged.
        foreach (string name in _presets.Keys)
        {
            string file = _presets[name].ToString();

            if (!string.IsNullOrEmpty(file) && !presets.ContainsKey(name))
            {
                string res = "";
                yield return CommonAPI.GetFile(file, (string url, string data) => { res = data; },
                    ((string er) => Debug.LogWarningFormat("Error get file {0}", er)), true);
                
                if (!string.IsNullOrEmpty(res) && !presets.ContainsKey(name))
                {                                             
                    OPObject preset = XmlParser.DeserializeObject(res, typeof(OPObject)) as OPObject;
                    
                    if (preset != null)
                    {
                        presets.Add(name, preset);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Deserialize preset {0} from {1} error, {2} ", name, file, res);
                    }
                }
            }
        }

        yield return null;

        isInit = true;
        Debug.Log(string.Format("End init presets. Took: {0} s", Time.realtimeSinceStartup - st));
    }

    /// <summary>
    /// Returns a clone so callers' edits never change the cached preset, or null when the name is
    /// not loaded. In built-in mode a formula builds a fresh preset on every call.
    /// </summary>
    public static OPObject GetPreset(string name, string formula = null)
    {
        if (UseBuiltInPreset && !string.IsNullOrEmpty(formula))
        {
            return PlanViewObjectBuilder.Build(formula, 1f, 0.2f, 0f, OpenDoorAngle);
        }
        
        if (presets != null && presets.ContainsKey(name))
        {
            return presets[name].Clone();
        }

        return null;
    }
    
#endregion

}
