/*
 * Modal file and folder picker built from button prefabs. GetFile, SetFile with a pattern and
 * SetFolder set the mode, pattern and callback, then ShowFileBrowser clears old buttons and lists
 * the drives, a breadcrumb of the current path, and that path's folders and files. Navigation
 * methods build a path ending in a separator and pass it to CreateDirectoryContent, which redraws
 * only if the folder can be read. The callback fires at most once per opening and is then cleared:
 * Cancel passes an empty string, Submit passes a path built by mode, and the parent object is
 * hidden. current_directory persists, so reopening starts where the last browse ended.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// File browser.
/// </summary>
public class FileBrowser : MonoBehaviour {
    public Button directoryPrefab;
    public Button filePrefab;
    public Button submitButton;

    public GameObject backButtonPrefab;
    public GameObject driveButtonPrefab;
    public GameObject backButton;

    public CanvasGroup canvGroup;
    public Image preview;
    public Text selectedFileName;
    public InputField ifSaveFileName;
    public Scrollbar scroll;

    /// <summary>
    /// Buttons for the listed folders and files, destroyed and rebuilt on every folder change.
    /// </summary>
    private List<GameObject> currentList = new List<GameObject>();
    private List<GameObject> driverList = new List<GameObject>();

    /// <summary>
    /// Stored with '/' turned into the platform separator. Every path handed to
    /// CreateDirectoryContent ends with a separator, so names can be appended to it directly.
    /// </summary>
    string current_directory {
        get { 
            return curDirLocal; 
        }
        set {
            curDirLocal = value.Replace('/', Path.DirectorySeparatorChar);
        }
    }

    string selectedPath {
        get { 
            return selectedPathLocal; 
        }
        // In openFile mode every assignment refreshes the preview and the submit button's state.
        set {
            selectedPathLocal = value;
            if (oMode == OpenMode.openFile)
                TryGetPreview(selectedPathLocal);
        }
    }

    string current_pattern = "";
    OpenMode oMode = OpenMode.openFile;

    System.Action<string> currentCallback;
    /// <summary>
    /// Breadcrumb buttons for the ancestors of the current folder, each mapped to its segment name;
    /// the current folder itself is not included.
    /// </summary>
    Dictionary<GameObject, string> pathList = new Dictionary<GameObject, string>();
    string curDirLocal = "";
    string selectedPathLocal = "";
    List<GameObject> pathButtons = new List<GameObject>();

    /// <summary>
    /// Joins the breadcrumb segments with no separator between them, and returns an empty string
    /// when there are no ancestors.
    /// </summary>
    private string getCurrPath() {
        if (pathList == null || pathList.Count == 0)
            return string.Empty;
        
        string path = "";
        foreach (GameObject go in pathList.Keys)
            path += pathList[go];
        
        return path;
    }

    /// <summary>
    /// Also called by ShowFileBrowser to clear buttons from a previous opening; currentList is
    /// reassigned later by CreateDirectoryContent.
    /// </summary>
    void OnDisable() {
        for (int i = 0; i < currentList.Count; i++)
            Object.Destroy(currentList[i]);

        for (int i = 0; i < pathButtons.Count; i++)
            Object.Destroy(pathButtons[i]);

        for (int i = 0; i < driverList.Count; i++)
            Object.Destroy(driverList[i]);

        driverList = new List<GameObject>();
        pathButtons = new List<GameObject>();
    }

    public void ShowFileBrowser() {
        OnDisable();
        // In openFile mode Submit stays off until TryGetPreview accepts an existing file.
        submitButton.interactable = !(oMode == OpenMode.openFile);
        transform.parent.gameObject.SetActive(true);
        if (ifSaveFileName != null)
            ifSaveFileName.gameObject.SetActive(oMode == OpenMode.saveFile);
        
        CreateDriversWindows();
        // устанавливаем начальную директорию
        selectedPath = string.Empty;
        // The first opening starts in Application.dataPath.
        if (string.IsNullOrEmpty(current_directory))
            current_directory = Application.dataPath + Path.DirectorySeparatorChar;
            
        CreateDirectoryContent(current_directory);         
    }

    public void GetFile(string _pattern, System.Action<string> callback) {
        oMode = OpenMode.openFile;
        current_pattern = _pattern;
        currentCallback = callback;
        ShowFileBrowser();
    }

    public void SetFile(string _pattern, System.Action<string> callback, string fileName) {
        oMode = OpenMode.saveFile;
        current_pattern = _pattern;
        currentCallback = callback;
        if (ifSaveFileName != null) {
            ifSaveFileName.gameObject.SetActive(true);
            ifSaveFileName.text = fileName;
        }

        ShowFileBrowser();
    }

    public void SetFolder(System.Action<string> callback) {
        oMode = OpenMode.saveFolder;
        current_pattern = "*.*";
        currentCallback = callback;
        ShowFileBrowser();
    }

    public void CancelBrowser() {
        if (currentCallback != null) {
            currentCallback(string.Empty);
            currentCallback = null;
        }
            
        current_pattern = string.Empty;
        transform.parent.gameObject.SetActive(false);
    }

    private void CreateDriversWindows() {
        string[] drivers = System.IO.Directory.GetLogicalDrives();
        if (drivers == null || drivers.Length == 0)
            return;
        for (int i = 0; i < drivers.Length; i++) {
            // Drive roots lose their backslashes, so "C:\" becomes "C:", and SwitchDrive adds the
            // separator back.
            string drive = drivers[i].Replace("\\", "");
            
            if (System.IO.Directory.Exists(drive)) {
                GameObject driver = Instantiate(driveButtonPrefab);
                driver.SetActive(true);
                driver.transform.SetParent(driveButtonPrefab.transform.parent, worldPositionStays: false);
                driver.BroadcastMessage("SetText_GES", drive, SendMessageOptions.DontRequireReceiver);
                driverList.Add(driver);
            }
        }
    }

    private void CreateDirectoryContent(string _path) {
        if (string.IsNullOrEmpty(_path))
            return;
        
        // попытка определить директорию
        try {
            // Probe only: a missing or unreadable folder logs a warning, shows a hint and returns,
            // leaving the previous listing and current_directory untouched.
            System.IO.Directory.GetDirectories(_path);
        } catch (System.Exception e) {
            Debug.LogWarning(e.Message);
            UITHintManager.ShowHint(e.Message);
            return;
        }

        // удаляем старый список
        for (int i = 0; i < currentList.Count; i++)
            Object.Destroy(currentList[i]);

        // сохраняем текущую директорию
        current_directory = _path;
        CreatePathButtons();

        // создаем новые кнопки
        currentList = new List<GameObject>(); 
        string[] directories = Directory.GetDirectories(current_directory);
        List<string> dirs = new List<string>();
        foreach (string d in directories) {
            DirectoryInfo di = new DirectoryInfo(d);
            // Hidden, system, device and temporary entries are skipped, and the same filter is
            // applied to files below.
            if ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden 
                && (di.Attributes & FileAttributes.System) != FileAttributes.System
                && (di.Attributes & FileAttributes.Device) != FileAttributes.Device
                && (di.Attributes & FileAttributes.Temporary) != FileAttributes.Temporary) {
                dirs.Add(di.Name);    
            }
        }

        // Folders are listed first and files after them, each group sorted by name.
        dirs.Sort();
        foreach (string d in dirs) {
            // создаем новую кнопку
            GameObject dbutton = Object.Instantiate(directoryPrefab.gameObject);
            dbutton.SetActive(true);
            dbutton.transform.SetParent(directoryPrefab.transform.parent, worldPositionStays: false);
            dbutton.BroadcastMessage("SetText_GES", d, SendMessageOptions.DontRequireReceiver);
            currentList.Add(dbutton);
        }

        // получаем файлы в директории согласно паттерну
        string[] files = getFiles(current_directory, current_pattern, SearchOption.TopDirectoryOnly);
        List<string> froms = new List<string>();
        foreach (string from in files) {
            FileInfo fi = new FileInfo(from);
            if ((fi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden 
                && (fi.Attributes & FileAttributes.System) != FileAttributes.System
                && (fi.Attributes & FileAttributes.Device) != FileAttributes.Device
                && (fi.Attributes & FileAttributes.Temporary) != FileAttributes.Temporary) {
                froms.Add(fi.Name);    
            }
        }
            
        froms.Sort();
        foreach (string from in froms) {
            GameObject fbutton = Object.Instantiate(filePrefab.gameObject);
            fbutton.SetActive(true);
            fbutton.transform.SetParent(filePrefab.transform.parent, worldPositionStays: false);
            fbutton.BroadcastMessage("SetText_GES", from, SendMessageOptions.DontRequireReceiver);
            currentList.Add(fbutton);
        }   
        // Resets the scrollbar value to 1 for the new listing.
        scroll.value = 1f;
    }

    public static string[] getFiles(string SourceFolder, string Filter, System.IO.SearchOption searchOption) {
        System.Collections.ArrayList alFiles = new System.Collections.ArrayList();
        // The pattern may hold several masks separated by '|'. For example, "*.png|*.jpg" runs two
        // searches and joins the results in that order, so a file matching both masks appears
        // twice.
        string[] MultipleFilters = Filter.Split('|');
        foreach (string FileFilter in MultipleFilters)
            alFiles.AddRange(System.IO.Directory.GetFiles(SourceFolder, FileFilter, searchOption));
        return (string[])alFiles.ToArray(typeof(string));
    }

    public void CreatePathButtons() {
        // удаляем старый список
        for (int i = 0; i < pathButtons.Count; i++)
            Object.Destroy(pathButtons[i]);

        pathButtons = new List<GameObject>();
        pathList = new Dictionary<GameObject, string>();
        char[] sep = {Path.DirectorySeparatorChar};
        // Splitting drops empty parts, so "C:\Users\Me\" gives C:, Users and Me, and a path
        // starting with "/" has no segment for the root.
        string[] currentPath = current_directory.Split(sep, System.StringSplitOptions.RemoveEmptyEntries);
        string partialPath = "";
        for (int i = 0; i < currentPath.Length; i++) {
            if (!string.IsNullOrEmpty(currentPath[i])) {
                partialPath = currentPath[i].Replace("/", "");
                // создаем новую кнопку
                GameObject dbutton = Instantiate(backButtonPrefab);
                dbutton.SetActive(true);
                dbutton.transform.SetParent(backButtonPrefab.transform.parent, worldPositionStays: false);
                dbutton.BroadcastMessage("SetText_GES", partialPath, SendMessageOptions.DontRequireReceiver);
                // The last segment is the current folder: its button is disabled and kept out of
                // pathList. pathList therefore holds only ancestors, and the back button shows
                // only when one exists.
                if (i == currentPath.Length - 1) {
                    Button buttonComponent = dbutton.GetComponent<Button>();
                    if (buttonComponent != null)
                        buttonComponent.interactable = false;
                } else {
                    pathList.Add(dbutton, partialPath);
                }

                pathButtons.Add(dbutton);
            }
        }
        backButton.SetActive(pathList.Count > 0);
    }

    public void SelectFolder(Text _t) {
        if (_t == null)
            return;
        
        GoToFolder(_t);        
    }

    public void GoToFolder(Text _t) {
        if (_t == null)
            return;
        
        // current_directory already ends with a separator, so this yields the child folder's path
        // with its own trailing separator.
        string path = current_directory + _t.text + Path.DirectorySeparatorChar;
        CreateDirectoryContent(path);
    }

    public void GoToDirectory(string _val) {
        if (string.IsNullOrEmpty(_val))
            return;
        
        // Adds a trailing separator when missing, matching the other callers of
        // CreateDirectoryContent.
        if (!_val.Substring(_val.Length - 1, 1).Equals(Path.DirectorySeparatorChar.ToString()))
            _val = _val + Path.DirectorySeparatorChar;
        CreateDirectoryContent(_val);
    }

    public void SwitchDrive(Text _t) {
        if (_t == null)
            return;
        string path = _t.text + Path.DirectorySeparatorChar;
        CreateDirectoryContent(path);
    }


    public void GoToUpFolder(GameObject _g) {
        if (_g == null)
            return;

        if (!pathList.ContainsKey(_g))
            return;

        // Rebuilds an ancestor's path by appending pathList segments in enumeration order, up to
        // and including the clicked button, with a leading separator when the current path starts
        // with one. Example: in "/home/me/docs/", clicking "me" gives "/home/me/".
        string path = current_directory.StartsWith(Path.DirectorySeparatorChar.ToString()) ? Path.DirectorySeparatorChar.ToString() : "";
        Debug.Log(path);
        foreach (GameObject go in pathList.Keys) {
            path += pathList[go] + Path.DirectorySeparatorChar;
            if (go == _g)
                break;
        }

        Debug.Log(path);

        CreateDirectoryContent(path);
    }

    public void SelectFile(Text _t) {
        if (_t == null)
            return;

        string path = current_directory + _t.text;

        if (!path.Equals(selectedPath))
            selectedPath = path;
        // In save modes a clicked file also fills the name field, so saving reuses that name.
        if (oMode != OpenMode.openFile)
            ifSaveFileName.text = _t.text;
    }

    public void OnEndEnterName(string fileName) {
        // In openFile mode this also reloads the preview through the selectedPath setter.
        selectedPath = current_directory + fileName;
    }

    public void SetFile(Text _t) {
        if (_t == null)
            return;
        string path = current_directory + _t.text;

        if (!File.Exists(path)) {
            Debug.LogWarning(path);
            return;
        }

        path = "file://" + path;

        if (currentCallback != null) {
            currentCallback(path);
            currentCallback = null;
        }
        current_pattern = string.Empty;
        transform.parent.gameObject.SetActive(false);
    }

    public void GoBack() {
        // The last pathList entry is the parent of the current folder.
        if (pathList.Count > 0)
            GoToUpFolder(pathList.Last().Key);
    }

    #region Input Fields
    public void Submit() {
        string result = "file://" + selectedPath;
        
        if (oMode != OpenMode.openFile) {
            if (oMode == OpenMode.saveFolder)
                result = current_directory;
            else
                result = current_directory + ifSaveFileName.text;
        }

        if (currentCallback != null) {
            currentCallback(result);
            currentCallback = null;
        }

        if (ifSaveFileName != null)
            ifSaveFileName.gameObject.SetActive(false);
        current_pattern = string.Empty;
        transform.parent.gameObject.SetActive(false);
    }
    #endregion

    private void TryGetPreview(string _f) {
        // Name and preview are hidden first, so a rejected selection shows nothing stale.
        selectedFileName.enabled = false;
        preview.enabled = false;
        
        if (oMode == OpenMode.openFile)
            submitButton.interactable = false;
        
        // A path is accepted only if it contains a separator and names an existing file. Its name
        // is then shown, Submit is enabled, and the global UI is turned off while the texture
        // loads; the second callback passed to RunCoroutine turns the global UI back on.
        if (string.IsNullOrEmpty(_f) || !_f.Contains(System.IO.Path.DirectorySeparatorChar) || !File.Exists(_f))
            return;
        string fileName = _f.Substring(_f.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
        selectedFileName.text = fileName;
        submitButton.interactable = true;
        selectedFileName.enabled = true;
        // скрываем глобальный интерфейс, чтобы отключить кнопки
        GLobalUI.enableGlobalUI = false;
        CommonHelper.RunCoroutine(LoadManager.LoadGUITexture("file://" + _f, _t => {
            FUtilities.SetTextureToImage(preview, _t as Texture2D, false);
            preview.enabled = true;
        }, true), () => {
            GLobalUI.enableGlobalUI = true;
        });
    }

    private enum OpenMode {
        openFile = 1,
        saveFile = 2,
        saveFolder = 3,
    }
}
