/*
 * Builds serializable models from Hashtable responses: a recursive folder tree, a project record
 * and a page of a user's projects. Each constructor reads keys through CUtility helpers and falls
 * back to defaults, so an absent key leaves a zero, empty string or null field rather than
 * failing. UFolders turns the "tree" array into root UFolder objects, and each UFolder recursively
 * builds its own children. UserProjects builds one UProject per entry and trims the list to one
 * page. UProject can be refreshed in place through UpdateFrom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UFolder
{
    public UFolder() { }
    /// <summary>
    /// Reads id, parent, owner, client and name from the nested "node" table, and level from the
    /// outer table. It then recurses into "children" and reads edit permissions, so a deep tree is
    /// built with one constructor call per node.
    /// </summary>
    public UFolder(Hashtable _folder)
    {
        Hashtable folderInfo = (Hashtable)CUtility.TryGetValue(_folder, "node", null);
        {
            if (folderInfo != null)
            {
                // The (int)(float) cast first unboxes and then truncates, so the stored value must
                // be a boxed float. A value boxed as another numeric type would throw
                // InvalidCastException here.
                id = (int)(float)CUtility.TryGetValue(folderInfo, "id", 0f);
                parent_id = (int)(float)CUtility.TryGetValue(folderInfo, "parent_id", 0f);
                users_id = (int)(float)CUtility.TryGetValue(folderInfo, "users_id", 0f);
                clients_id = (int)(float)CUtility.TryGetValue(folderInfo, "clients_id", 0f);
                name = (string)CUtility.TryGetValue(folderInfo, "name", string.Empty);
            }
        }
        level = (int)(float)CUtility.TryGetValue(_folder, "level", 0f);

        // Each entry of "children" becomes a UFolder built the same way. If the key is absent,
        // children stays null instead of becoming an empty array.
        ArrayList arr = CUtility.TryGetValue(_folder, "children", null) as ArrayList;
        if (arr != null)
        {
            List<UFolder> _folders = new List<UFolder>();
            for (int i = 0; i < arr.Count; i++)
            {
                UFolder f = new UFolder(arr[i] as Hashtable);
                if (f != null)
                    _folders.Add(f);
            }
            children = _folders.ToArray();
        }

        // Only the "edit" list under "permissions" is read. editPrmissions stays null when either
        // level is missing, which is different from an empty list.
        Hashtable permissions = CUtility.TryGetHash(_folder, "permissions");
        if (permissions != null)
        {
            ArrayList editpr = CUtility.TryGetArray(permissions, "edit");
            if (editpr != null)
            {
                editPrmissions = new List<int>();
                for (int i = 0; i < editpr.Count; i++)
                {
                    // Each entry goes through its text form, so 7 and "7" both give 7, while any
                    // non-integer text throws FormatException.
                    editPrmissions.Add(int.Parse(editpr[i].ToString()));
                }
            }
        }
    }

    public int clients_id;
    public int users_id;
    public int parent_id;
    public string name;
    public int id;
    /// <summary>
    /// The subtree is excluded from serialization, so a serialized copy of a folder keeps only its
    /// own flat fields and level.
    /// </summary>
    [System.NonSerialized]
    public UFolder[] children;
    public int level;
    public List<int> editPrmissions;
}
[System.Serializable]
public class UFolders
{
    public UFolders() { }
    /// <summary>
    /// Each element of the "tree" array becomes a root folder. When "tree" is missing, only a log
    /// line is written and folders stays null.
    /// </summary>
    public UFolders(Hashtable _data)
    {
        ArrayList arr = CUtility.TryGetValue(_data, "tree", null) as ArrayList;
        if (arr != null)
        {
            List<UFolder> _folders = new List<UFolder>();
            for (int i = 0; i < arr.Count; i++)
            {
                UFolder f = new UFolder(arr[i] as Hashtable);
                if (f != null)
                    _folders.Add(f);
            }
            folders = _folders.ToArray();
        }
        else
            Debug.Log("Res is null");
    }

    public UFolder[] folders;

}

[System.Serializable]
public class UProject
{
    public UProject() { }
    public UProject(Hashtable _data)
    {
        UpdateFrom(_data);
    }
    public enum OpenProjectMode
    {
        View = 1,
        Edit = 2,
    }

    /// <summary>
    /// Overwrites every field from the table, so keys missing from a partial update reset their
    /// fields to defaults rather than keeping the old values.
    /// </summary>
    public void UpdateFrom(Hashtable _data)
    {
        id = CUtility.TryGetInt(_data, "id", 0);
        folderId = CUtility.TryGetInt(_data, "folderId", 0);
        galleryCount = CUtility.TryGetInt(_data, "galleryCount", 0);
        name = CUtility.TryGetString(_data, "name", string.Empty);
        // Only the exact string "view" selects View; a missing key or any other value gives Edit.
        mode = CUtility.TryGetString(_data, "mode", "edit") == "view" ? OpenProjectMode.View : OpenProjectMode.Edit;
        urlPreview = CUtility.TryGetString(_data, "urlPreview", string.Empty);
        pathFile = CUtility.TryGetString(_data, "pathFile", string.Empty);
        pathFileFallback = CUtility.TryGetString(_data, "pathFileFallback", string.Empty);
        panoramaFile = CUtility.TryGetString(_data, "panoramaFile", string.Empty);
        substrateFile = CUtility.TryGetString(_data, "substrateFile", string.Empty);
        widgetURL = CUtility.TryGetString(_data, "widgetURL", string.Empty);
        estimateURL = CUtility.TryGetString(_data, "estimateURL", string.Empty);

        string thumb = CUtility.TryGetString(_data, "thumb", string.Empty); // for compatibility

        // When no preview URL is sent, the older "thumb" key is used in its place.
        if (string.IsNullOrEmpty(urlPreview))
            urlPreview = thumb;

        substrates = CUtility.TryGetValue(_data, "substrates", null) as Hashtable;
        // The last-saved time is preferred. Only when it reads as 0 does the creation time take
        // over, for example 0 and 1700 give 1700.
        lastModified = CUtility.TryGetLong(_data, "timeLastSaved", 0);
        if (lastModified == 0)
            lastModified = CUtility.TryGetInt(_data, "timeCreated", 0);
    }

    public int id;
    public int folderId;
    public long lastModified;
    public int galleryCount;
    public string name;
    public string urlPreview;
    public string pathFile;
    public string pathFileFallback;

    public string panoramaFile;
    public string substrateFile;
    public Hashtable substrates;

    // mode to open a project in Webim
    public OpenProjectMode mode = OpenProjectMode.Edit;

    public string widgetURL = string.Empty;
    public string estimateURL = string.Empty;
}

public class UserProjects : ServerResponceBase
{
    public UProject[] projects;

    public int totalCount;

    public bool hasNextPage;

    public UserProjects() { }

    /// <summary>
    /// The caller is expected to request one more item than projectsCountOnPage. The extra item
    /// only signals that another page exists and is never turned into a UProject. success defaults
    /// to true when the key is absent.
    /// </summary>
    public UserProjects(Hashtable _data, int projectsCountOnPage = 20)
    {
        success = CUtility.TryGetBool(_data, "success", true);
        errorText = CUtility.TryGetString(_data, "errorText", string.Empty);
        price = CUtility.TryGetInt(_data, "price", 0);
        totalCount = CUtility.TryGetInt(_data, "total_count_projects", 0);
        ArrayList projs = CUtility.TryGetArray(_data, "projects");
        if (projs != null)
        {
            // With the default page size of 20, a response of 21 projects gives hasNextPage true
            // and keeps 20 entries. A response of 20 or fewer gives false and keeps them all. If
            // "projects" is missing, projects stays null.
            hasNextPage = projs.Count > projectsCountOnPage;

            int resultLength = Mathf.Min(projs.Count, projectsCountOnPage);
            projects = new UProject[resultLength];
            for (int i = 0; i < resultLength; i++)
            {
                projects[i] = new UProject(projs[i] as Hashtable);
            }
        }
    }
}
