using ProtoBaseData;
using ProtoBuf;
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class CApplication
{
    public static string GetLocalizedProductName(string lang = "en")
    {
        if (!LoadSettings())
            return Application.productName;

        if (WWWHelper.IsPelmerel)
        {
            return Application.productName;
        }

        switch (lang)
        {
            case "ru":
                return buildSettings.productTelromexRUName;
            default:
                return buildSettings.productTelromexENName;
        }
    }
    public static string GetLocalizedProductNameWithSufix(string lang = "en")
    {
        string sufix = "";
        return CApplication.GetLocalizedProductName(UGlobalParameters.lang) + sufix;
    }
    public static string GetLocalizedAllRightsReserved(string lang = "en")
    {
        if (!LoadSettings())
            return "";

        switch (lang)
        {
            case "ru":
                return buildSettings.allRightsReservedRU;
            default:
                return buildSettings.allRightsReservedEN;
        }
    }

    private static BuildSettingsSO buildSettings;
    private static bool LoadSettings(string name = "DefaultBuildSettings")
    {
        if (buildSettings == null) {
            buildSettings = Resources.Load(name) as BuildSettingsSO;
        }
        if (buildSettings == null) {
            throw new ArgumentNullException(name, "A DefaultBuildSettings object must be created in the project or buildSettings must be set before use.");
        }

        return buildSettings != null;
    }



    public static bool IsWebPlayer
    {
        get
        {
#if UNITY_WINFORM
            return true;
#else
            return false;
#endif
        }
    }

    public static bool IsStandForServer
    {
        get
        {
#if UNITY_STANDFORM
            return true;
#else
            return false;
#endif
        }
    }

    public static void Quit()
    {
        Process.GetCurrentProcess().Kill();
    }

    public static void Reboot()
    {
        Process process0 = new Process();
        try
        {
            string fileName = Environment.CommandLine;
            int spaceIndex = fileName.IndexOf(".exe");
            if (spaceIndex > 0)
            {
                fileName = fileName.Substring(0, spaceIndex + 4);
            }
            process0.EnableRaisingEvents = false;
            process0.StartInfo.FileName = fileName.TrimStart('"');
            process0.StartInfo.Arguments = string.Format("-popupwindow");
            Debug.LogFormat("{0} {1}", process0.StartInfo.FileName, process0.StartInfo.Arguments);
            process0.Start();
            Thread.Sleep(1);
        }
        catch (Exception error)
        {
            Debug.LogFormat("Error rebot: {0}", error.ToString());
        }

        Quit();
    }

    private static string GetHomePath()
    {
        if (Environment.OSVersion.Platform == PlatformID.Unix)
            return Environment.GetEnvironmentVariable("HOME");
        else
            return Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");
    }
}
