/*
 * Keeps project saves as files in a folder under the system temp directory, named by user id and
 * then project id. AddLocalSave always overwrites one rolling .u3d file, plus an optional .thumb.
 * When the newest timestamped copy is more than five minutes old, it also writes timestamped
 * copies and trims the oldest. Every entry point first makes sure the folder exists, and failures
 * are logged as warnings and returned as null, false or 0.
 */
using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

public static class ProjectsLocalStorage
{
    /// <summary>
    /// Ends with a separator, so every format string below appends file names straight onto it.
    /// </summary>
    static string projectsPath = string.Format("{0}Telromex{1}TelromexEditor{1}Projects{1}", Path.GetTempPath(), Path.DirectorySeparatorChar);
    
    /// <summary>
    /// The pattern gets userId as {0} and projectId as {1}, so the default "user_proj*.u3d" matches
    /// the rolling file and the timestamped copies alike. Returns null, not an empty array, when
    /// nothing matches or listing fails.
    /// </summary>
    public static FileInfo[] GetLocalSaves(string projectId, string userId, string pattern = "{0}_{1}*.u3d")
    {
        if (!CreateFolderForLocalSaves())
            return null;
        try
        {
            var files = Directory.GetFiles(projectsPath, string.Format(pattern, userId, projectId));

            if (files != null && files.Length > 0)
            {
                var infos = new FileInfo[files.Length];
                for (int i = 0; i < files.Length; i++)
                    infos[i] = new FileInfo(files[i]);

                return infos;
            }
        }
        catch (Exception exc)
        {
            Debug.LogWarningFormat("Get local saves error {0}", exc.Message);
        }
        return null;
    }
    
    public static bool AddLocalSave(string projectId, string userId, byte[] data, byte[] thumbData)
    {
        if (!CreateFolderForLocalSaves())
            return false;

        // Measured before anything is written, so the new files cannot count as the last save.
        // With no timestamped copies the stamp is 0 and the span is all of now's ticks, so the
        // first save always gets a copy. If the newest copy is 3 minutes old, TotalMinutes is 3
        // and only the rolling file is rewritten.
        TimeSpan ts = new TimeSpan(DateTime.UtcNow.Ticks - GetLastLocalSaveTimeStamp(projectId, userId));

        try
        {
            File.WriteAllBytes(string.Format("{0}{1}_{2}.u3d", projectsPath, userId, projectId), data);

            if (thumbData != null)
                File.WriteAllBytes(string.Format("{0}{1}_{2}.thumb", projectsPath, userId, projectId), thumbData);

            //Create one file of project not every 5 minutes
            if (ts.TotalMinutes > 5)
            {
                File.WriteAllBytes(string.Format("{0}{1}_{2}_{3}.u3d", projectsPath, userId, projectId, PostUtility.TimeStamp), data);

                if (thumbData != null)
                    File.WriteAllBytes(string.Format("{0}{1}_{2}_{3}.thumb", projectsPath, userId, projectId, PostUtility.TimeStamp), thumbData);
                
                ClampProjectFiles(projectId, userId);
            }

            return true;
        }
        catch (Exception exc)
        {
            Debug.LogWarningFormat("Add local save error {0}", exc.Message);
            return false;
        }
    }
    
    static bool CreateFolderForLocalSaves()
    {
        try
        {
            if (Directory.Exists(projectsPath))
                return true;
            
            Directory.CreateDirectory(projectsPath);
            
            return Directory.Exists(projectsPath);
        }
        catch (Exception exc)
        {
            Debug.LogWarningFormat("Error create folder for local saves {0}", exc.Message);
        }
        return false;
    }
    
    /// <summary>
    /// Get last creation timeStamp of local saves which was create by pattern <userId>_<projectId>_*
    /// </summary>
    /// 
    /// <param name="projectId"></param>
    /// 
    /// <param name="userId"></param>
    /// 
    /// <returns>Timestamp or 0 if not local saves</returns>
    static long GetLastLocalSaveTimeStamp(string projectId, string userId)
    {
        if (!CreateFolderForLocalSaves())
            return 0;   
        
        // The underscore after the project id limits this to timestamped copies, both .u3d and
        // .thumb, and leaves out the rolling file.
        var files = GetLocalSaves(projectId, userId, "{0}_{1}_*");

        if (files == null || files.Length == 0)
            return 0;
        
        long lastTs = 0;
        for (int i = 0; i < files.Length; i++)
            if (files[i].CreationTimeUtc.Ticks > lastTs)
                lastTs = files[i].CreationTimeUtc.Ticks;

        return lastTs;
    }

    //Remove old project files
    static void ClampProjectFiles(string projectId, string userId, int maxCount = 100)
    {
        if (!CreateFolderForLocalSaves())
            return;   
        
        var files = GetLocalSaves(projectId, userId);

        if (files == null || files.Length == 0)
            return;
        
        // Starting at now means a file with a future creation time is never picked. The loop keeps
        // the earliest creation time, so the oldest .u3d is the only candidate.
        long lastTs = DateTime.UtcNow.Ticks;
        FileInfo file = null;
        for (int i = 0; i < files.Length; i++)
            if (files[i].CreationTimeUtc.Ticks < lastTs)
            {
                lastTs = files[i].CreationTimeUtc.Ticks;
                file = files[i];
            }
        try
        {
            // Deletes one file, and only while more than maxCount files match. With 101 files the
            // oldest goes and 100 remain.
            if (files.Length > maxCount && file != null)
                File.Delete(file.FullName);
        }
        catch (Exception exc)
        {
            Debug.LogWarningFormat("Clamp local saves error {0}", exc.Message);
        }
    }
}
