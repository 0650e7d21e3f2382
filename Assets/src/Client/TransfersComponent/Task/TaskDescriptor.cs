/*
 * Carries one task's settings: the action, file paths, camera pose and field of view, image size,
 * project and user ids, and an options string. Options are looked up by substring, or parsed as
 * ';'-separated name=value pairs.
 */
#define HARD_DEBUG_LOG
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;

public class TaskDescriptor
{
    public string filePath = "";
    public string action = string.Empty;
    public string unityXML = string.Empty;
    public string fileMain = string.Empty;
    public string fileGeom = string.Empty;
    public string fileMat = string.Empty;
    public string fileRenderConfig = string.Empty;
    public string options = string.Empty;
    /// <summary>
    /// Defaults to "0" rather than empty.
    /// </summary>
    public string projectId = "0";
    public UnityEngine.Vector3 camPos;
    public UnityEngine.Vector3 camRot;
    public float cutHeight;
    public string userId;
    public int shId;
    public string panoramaFile = string.Empty;
    public int imgWidth;
    public int imgHeight;
    public float camFov = 45f;
    public string camId = string.Empty;
    public string link = string.Empty;
    public string lang = string.Empty;
    public bool useDefaultResolution = true;

    public bool HasOption(string _name)
    {
        if (string.IsNullOrEmpty(options)) { return false; }
        // Substring test, so asking for "dof" also matches an option named "usedof".
        return options.Contains(_name);
    }

    public string GetOptionValue(string _name, string def, bool lastOne = false)
    {
        // Parses options as ';'-separated pairs split on '=', returning def when the name is
        // absent; lastOne is passed through for repeated names.
        return FUtilities.GetValueFromString(_name, options, ';', '=', def, lastOne);
    }
}
