/*
 * Parses a JSON array of camera types into a list with localized names and picks a default camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TourCamTypes
{
    public struct CameraType
    {
        public string name;
        public string alias;
        public bool isDefault;
    }
    public List<CameraType> Cameras { get { return cameras; } private set { cameras = value; } }
    public CameraType Default;
    List<CameraType> cameras = new List<CameraType>();
    public bool IsInitialized { get; private set; }

    /// <summary>
    /// IsInitialized stays false for null or empty text or undecodable JSON; an empty array yields
    /// true with no cameras and Default left at its struct default.
    /// </summary>
    public TourCamTypes(string sData, string lang)
    {
        IsInitialized = false;
        if (string.IsNullOrEmpty(sData))
        {
            return;
        }
        var resp = JSON.JsonDecodeA(sData);
        if (resp == null)
        {
            return;
        }

        foreach (Hashtable it in resp)
        {
            if (it != null)
            {
                // The name uses the requested language first, then "en", and falls back to "None"
                // when neither entry exists.
                string name = "None";
                var i18n = CUtility.TryGetHash(it, "i18n");
                if (i18n != null)
                {
                    if (i18n.ContainsKey(lang))
                    {
                        name = CUtility.TryGetString(i18n, lang);
                    }
                    else if (i18n.ContainsKey("en"))
                    {
                        name = CUtility.TryGetString(i18n, "en");
                    }
                }

                cameras.Add(new CameraType
                {
                    alias = CUtility.TryGetString(it, "alias"),
                    name = name,
                    isDefault = CUtility.TryGetBool(it, "isDefault")
                });
                // The first camera becomes the default, and any later camera flagged isDefault
                // replaces it. For example, with [a, b(default), c(default)] Default ends as c.
                if (cameras.Count == 1)
                {
                    Default = cameras[0];
                }
                if (cameras[cameras.Count - 1].isDefault)
                {
                    Default = cameras[cameras.Count - 1];
                }
            }
        }
        IsInitialized = true;
    }
}
