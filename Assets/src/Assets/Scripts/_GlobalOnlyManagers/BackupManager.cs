/*
 * Builds the list of project backups by combining the server's history for a project with local
 * save files, sorted by time. It also keeps a single in-memory JSON snapshot of the current flat.
 * That snapshot can later be rebuilt through EndDragLotFunctions, and it is dropped by
 * CleanTemporaryBackupProject. The snapshot is shared static state, so each new
 * CreateTemporaryBackupProject call overwrites the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class BackupManager
{
    private static byte[] currentVersionBytes = null;
    private static Hashtable currentSubstrates = null;

    /// <summary>
    /// Exits without calling callback on a transport error, an empty reply, a server error or a
    /// missing backups array.
    /// </summary>
    public static IEnumerator UpdateBackups(string projectId, System.Action<List<BackupFile>> callback )
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("id", projectId);

        string resp = null;
        string error = null;

        yield return WWWHelper.WWWPop("/projects/history/", parameters, (r) => { resp = r; }, (err) => { error = err; } );

        if (!string.IsNullOrEmpty(error) || string.IsNullOrEmpty(resp))
        {
            Debug.Log("Update backups error: " + error);
            yield break;
        }

        Hashtable tab = JSON.JsonDecodeH(resp);
        string errorText;

        if (!ServerErrorAnalizer.AnalizeResponse(tab, out tab, out errorText, false))
        {
            Debug.Log("Update backups error: " + resp);
            yield break;
        }

        ArrayList backups = tab["backups"] as ArrayList;

        if (backups == null)
        {
            Debug.Log("Update backups error: backups is NULL!");
            yield break;
        }

        List<BackupFile> listBackupFilse = new List<BackupFile>();

        foreach (Hashtable hashBackup in backups)
        {
            try
            {
                // lastModified is read as Unix seconds. ToLocalTime treats the unspecified-kind
                // epoch as UTC and moves it to local time, so 3600 in a UTC+3 zone gives 1 Jan
                // 1970 04:00. Server entries and local LastWriteTime values therefore share
                // local-time ticks for sorting.
                long lastModified = CUtility.TryGetLong(hashBackup, "lastModified", 0);
                System.DateTime dateStart = new System.DateTime(1970, 1, 1);
                dateStart = dateStart.ToLocalTime();
                dateStart = dateStart.AddSeconds(lastModified);
                long ticks = dateStart.Ticks;

                try
                {
                    listBackupFilse.Add(new BackupFile
                    {
                        ticks = ticks,
                        file = CUtility.TryGetString(hashBackup, "file", ""),
                        thumb = CUtility.TryGetString(hashBackup, "thumb", ""),
                        caption = new System.DateTime(ticks).ToString("dd MMM HH:mm:ss"),
                        isLocal = false
                    });
                }
                catch (System.Exception ex)
                {
                    Debug.LogFormat("Error then create date {0}", ex.Message);
                    continue;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogFormat("Error then create date {0}", ex.Message);
                continue;
            }
        }

        FileInfo[] localSaves = ProjectsLocalStorage.GetLocalSaves(UGlobalParameters.ProjectId, UGlobalParameters.CurrentUser.Id, "{0}_{1}*.u3d");
        if (localSaves != null && localSaves.Length > 0)
        {
            for(int i=0; i<localSaves.Length; i++)
            {
                string thumbPath = Path.Combine(Path.GetDirectoryName(localSaves[i].FullName), Path.GetFileNameWithoutExtension(localSaves[i].FullName) + ".thumb");
                try
                {
                    listBackupFilse.Add(new BackupFile
                    {
                        ticks = localSaves[i].LastWriteTime.Ticks,
                        file = "file:///" + localSaves[i].FullName,
                        thumb = File.Exists(thumbPath) ? "file:///"+ thumbPath : "",
                        caption = localSaves[i].LastWriteTime.ToString("dd MMM HH:mm:ss"),
                        isLocal = true
                    });
                }
                catch (System.Exception ex)
                {
                    Debug.LogFormat("Error then create date {0}", ex.Message);
                    continue;
                }
            }
        }

        //sort
        listBackupFilse.Sort((BackupFile a, BackupFile b) =>
        {
            // Ascending ticks put the oldest backup first, with server and local entries
            // interleaved by time.
            return a.ticks.CompareTo(b.ticks);
        });

        if (callback != null)
            callback(listBackupFilse);
    }

    /// <summary>
    /// Serializes the flat to JSON bytes and keeps its substrates table for a later restore. It
    /// returns without touching an earlier snapshot when the project or its FlatSerializer is null.
    /// </summary>
    public static void CreateTemporaryBackupProject(Project projectFlat)
    {
        if(projectFlat == null || projectFlat.FlatSerializer==null) {
            return;
        }

        currentVersionBytes = ProjectSaverStatic.SerializeProject(projectFlat.Flat.SerializeToFS(false), ProjectFileFormat.JSON);
        currentSubstrates =  projectFlat.Flat.substrates;
    }

    /// <summary>
    /// Without a snapshot or an EndDragLotFunctions handler, the callback runs at once. Otherwise
    /// the flat is rebuilt from the stored bytes in a coroutine, and the callback is handed to
    /// CommonHelper.RunCoroutine.
    /// </summary>
    public static void RestoreFromTemporaryBackupProject(System.Action _callback=null)
    {
        if(currentVersionBytes == null || EndDragLotFunctions.handler==null) {
            if(_callback!=null)
                _callback();
            return;
        }

        CommonHelper.RunCoroutine(EndDragLotFunctions.handler.CreateFlatFromBytes(currentVersionBytes, currentSubstrates), _callback);
    }

    /// <summary>
    /// After this call, RestoreFromTemporaryBackupProject only runs its callback.
    /// </summary>
    public static void CleanTemporaryBackupProject()
    {
        currentVersionBytes = null;
        currentSubstrates = null;
    }
}
