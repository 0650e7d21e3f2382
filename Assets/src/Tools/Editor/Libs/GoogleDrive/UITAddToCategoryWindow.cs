/*
 * A popup that offers ways to add content to a catalog category: textures, folders, models and
 * windows. ShowWindow stores the category and the caller's callbacks, builds the UI once through
 * Init, then shows or hides each button based on the category's allowed upload types, the
 * replacement flag and the client config. Each click handler logs analytics, hands off to another
 * window or starts a coroutine, and then goes through OnClose, which also runs the caller's close
 * callback. The file-based model path picks a file, gathers matching image and .mtl siblings on a
 * worker task, zips them with the file when any are found, reads the bytes and creates a lot in a
 * library.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FilesZip;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UIElements;

public class UITAddToCategoryWindow : ActionsWindow
{
    /// <summary>
    /// Caller-supplied callbacks. ShowWindow overwrites them on every call, and the click handlers
    /// read them later, so each opening uses its own callbacks.
    /// </summary>
    System.Action onClose;
    System.Action onAddCategory;
    TextureCallback textureCallback;

    VisualElement addTextureButton;
    VisualElement addFolderButton;
    VisualElement addModelWebglButton;
    VisualElement addWindowButton;
    VisualElement addSketchupModelButton;
    VisualElement addModelButton;
    VisualElement lockedFolderButton;

    /// <summary>
    /// Category passed to the web loader, the window editor and the file upload coroutine.
    /// </summary>
    Category currentCat;

    /// <summary>
    /// Init returns early after its first run, so buttons are wired only once, while visibility is
    /// recomputed on every call. For example, with types ModelsAndWindows, isReplacement false and
    /// useNewModelLoader true, the model and window buttons show; the texture and SketchUp buttons
    /// stay hidden.
    /// </summary>
    public void ShowWindow(Category _cat, System.Action _onClose, UITCatalogSettings _catSettings, bool _canAddCategory = true, System.Action _onAddCat = null, TextureCallback _textureCallBack = null, bool isReplacement = false, bool allowAddCategory = false)
    {
        catSettings = _catSettings;
        currentCat = _cat;
        onAddCategory = _onAddCat;
        textureCallback = _textureCallBack;
        onClose = _onClose;

        Init(UXMLElements.DefaultElements.addToCategoryWindow);

        var types = currentCat.TypesForUploading;
        addTextureButton.SetVisible(types == Category.TypesAllowedForLoading.All || types == Category.TypesAllowedForLoading.Textures);
        addModelWebglButton.SetVisible((types == Category.TypesAllowedForLoading.All || types == Category.TypesAllowedForLoading.ModelsAndWindows) && !isReplacement && UGlobalParameters.clientConfig.allowWebglModelLoader);
        addWindowButton.SetVisible((types == Category.TypesAllowedForLoading.All || types == Category.TypesAllowedForLoading.ModelsAndWindows) && !isReplacement);
        addSketchupModelButton.SetVisible((types == Category.TypesAllowedForLoading.All || types == Category.TypesAllowedForLoading.ModelsAndWindows) && !isReplacement && !UGlobalParameters.clientConfig.useNewModelLoader);
        addModelButton.SetVisible((types == Category.TypesAllowedForLoading.All || types == Category.TypesAllowedForLoading.ModelsAndWindows) && !isReplacement && UGlobalParameters.clientConfig.useNewModelLoader);
        addFolderButton.SetVisible(_canAddCategory);
        // The locked overlay sits inside the folder button and is shown only when allowAddCategory
        // is false; its click opens the store instead of adding a folder.
        lockedFolderButton.SetVisible(!allowAddCategory);

        Show(true);
    }

    public override void Init(VisualTreeAsset _vta)
    {
        if (inited) return;
        base.Init(_vta);

        addTextureButton = main.Q("AddTextureButton");
        // OnClose is passed as the upload window's close callback, so the caller's onClose still
        // fires through this window's OnClose.
        addTextureButton.AddManipulator(new Clickable(() => { catSettings.uploadTextureWindow.ShowWindow(OnClose, catSettings, textureCallback, false); }));
        addTextureButton.Q<Label>().BindLabel("add_texture_shot");
        LockedElementManager.BindElement(addTextureButton, LockedElementManager.LockedElementType.diamondMiddleRight, "editor.maxTexturesLimit", "locked.maxTexturesLimit");

        addFolderButton = main.Q("AddFolderButton");
        addFolderButton.Q<Label>().BindLabel("add_folder_short");

        // A fresh overlay instance is built from the locked-element template and appended as a
        // child of the folder button.
        lockedFolderButton = LockedElementManager.GetLockedElementByType(LockedElementManager.LockedElementType.diamondMiddleRight).Instantiate().Q("RootPanel");
        lockedFolderButton.AddManipulator(new Clickable(OnClickLockedButton));
        addFolderButton.Add(lockedFolderButton);

        addModelWebglButton = main.Q("AddModelWebglButton");
        addModelWebglButton.Q<Label>().BindLabel("model");
        LockedElementManager.BindElement(addModelWebglButton, LockedElementManager.LockedElementType.diamondMiddleRight, "editor.maxModelCount", "locked.maxModelCount");
        addModelWebglButton.Q<PIconButton>("About-button").clicked = () => { ReleaseNoteManager.ShowInfoPointBanner("modelupload"); };

        addSketchupModelButton = main.Q("AddSKPModelButton");
        addSketchupModelButton.Q<Label>().BindLabel("model sketchup");
        LockedElementManager.BindElement(addSketchupModelButton, LockedElementManager.LockedElementType.diamondMiddleRight, "editor.maxModelCount", "locked.maxModelCount");
        addSketchupModelButton.Q<PIconButton>("About-button").clicked = () => { ReleaseNoteManager.ShowInfoPointBanner("modelupload"); };


        addModelButton = main.Q("AddModelButton");
        addModelButton.Q<Label>().BindLabel("model new");
        LockedElementManager.BindElement(addModelButton, LockedElementManager.LockedElementType.diamondMiddleRight, "editor.maxModelCount", "locked.maxModelCount");
        addModelButton.Q<PIconButton>("About-button").clicked = () => { ReleaseNoteManager.ShowInfoPointBanner("modelupload_new"); };


        addWindowButton = main.Q("AddWindowButton");
        addWindowButton.Q<Label>().BindLabel("window");
        LockedElementManager.BindElement(addWindowButton, LockedElementManager.LockedElementType.diamondMiddleRight, "editor.windowEditor", "locked.windowEditor");
        addWindowButton.Q<PIconButton>("About-button").clicked = () => { ReleaseNoteManager.ShowInfoPointBanner("windoweditor"); };

        var label = main.Q("CaptionBlok").Q<Label>();
        label.BindLabel("77_add");

        // The remaining click handlers are attached after every element has been queried; the
        // texture button was already wired above.
        addFolderButton.AddManipulator(new Clickable(OnAddCategory));
        addModelWebglButton.AddManipulator(new Clickable(OnAddWebglModel));
        addWindowButton.AddManipulator(new Clickable(OnAddWindow));
        addSketchupModelButton.AddManipulator(new Clickable(OnAddSKPModel));
        addModelButton.AddManipulator(new Clickable(OnAddModel));
    }

    /// <summary>
    /// Every add handler ends here, so the caller's close callback runs after each chosen action.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();
        onClose?.Invoke();
    }

    /// <summary>
    /// The caller's add-folder callback runs before the window closes.
    /// </summary>
    void OnAddCategory()
    {
        onAddCategory?.Invoke();
        OnClose();
    }
    /// <summary>
    /// Only records analytics and opens the store; the window stays open.
    /// </summary>
    void OnClickLockedButton()
    {
        AnalyticsManager.CustomEvent("project_event", "locked_feature", UGlobalParameters.ProjectId, "locked.addingfolders", "feature_click");
        UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, "locked.addingfolders");
    }
    void OnAddWebglModel()
    {
        AnalitycsSender.AddAction("uicatalog.addmodel", "", true);
        UIAPI.ShowWebglLoder("", currentCat);
        OnClose();
    }
    void OnAddWindow()
    {
        UnityEngine.Analytics.Analytics.CustomEvent("AddWindow");

        AnalitycsSender.AddAction("uicatalog.addwindow", "", true);

        // Clears selection and closes the substrate and material panels before the window editor
        // opens.
        MultiselectManager.UnselectAll();
        SubstrateControl.handler.CloseUI();
        MultiselectManager.UnselectAll();
        MaterialSetterGUI.CloseMaterialBaloon();

        WECommonGUI.handler.ShowUI(1, 1, true, currentCat, ()=>
        {
            AnalitycsSender.AddAction("uicatalog.window", "", true);
        });

        OnClose();
    }

    private void OnAddSKPModel()
    {
        AnalitycsSender.AddAction("uicatalog.addscetchup", "", true);

        // The legacy path uses the local extension list, no import data and the coroutine's
        // default analytics action.
        CommonHelper.RunCoroutine(AddNewModelFromFileIE(currentCat, UserLotManager.ModelExtensionsLocal, false));
        OnClose();
    }
    private void OnAddModel()
    {
        AnalitycsSender.AddAction("uicatalog.addmodel_new", "", true);

        // Import options are sent as JSON built from this table, together with a separate
        // analytics action for the new loader.
        var hash = new Hashtable() { { "parameters", "ImportPipelineHQ" } };
        CommonHelper.RunCoroutine(AddNewModelFromFileIE(currentCat, UserLotManager.ModelExtensionsLocalNew, true, JSON.JsonEncodeH(hash), "uicatalog.model_new"));
        OnClose();
    }
    static IEnumerator AddNewModelFromFileIE(Category category, string[] extensions, bool multiselect = false, string importData = null, string analitycAction = "uicatalog.scetchup")
    {
        string file = string.Empty;
        yield return UserLotManager.StartSelectFile(LanguageManager.GetTranslateWord("Select model"),
                                                            extensions, res => file = res);

        // A cancelled selection leaves before Busy is set, so nothing needs resetting.
        if (string.IsNullOrEmpty(file)) yield break;

        UGlobalParameters.Busy = true;
        var st = Time.realtimeSinceStartup;
        System.Threading.Tasks.Task<List<string>> collectTask = null;
        // CollectFilesBySelected contains no await, so it runs to completion on the worker thread.
        // collectTask is therefore finished once sfTask completes, and reading Result below does
        // not block.
        var sfTask = System.Threading.Tasks.Task.Run(() => { collectTask = CollectFilesBySelected(file); });
        // WaitUntil polls once per frame, keeping the main thread running while the directory is
        // scanned.
        yield return new WaitUntil(() => sfTask.IsCompleted);
        Debug.Log($"Collect took: {Time.realtimeSinceStartup - st}sec");
        UGlobalParameters.Busy = false;
        var filesToZip = collectTask.Result;
        if (filesToZip != null && filesToZip.Count>0)
        {
            UGlobalParameters.Busy = true;
            // The selected file goes first in the zip list. Example: for C:\m\chair.obj with
            // chair.mtl and wood.jpg found, the list is chair.obj, chair.mtl, wood.jpg, and file
            // becomes C:\m\chair.zip.
            filesToZip.Insert(0, file);
            DevDebug.LogPopDebug("Add support files " + string.Join(',', filesToZip));
            file = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".zip");
            var zipTask = ZipUtil.AddFilesToZipAsync(file, filesToZip);
            yield return new WaitUntil(() => zipTask.IsCompleted);
            UGlobalParameters.Busy = false;
        }

        DevDebug.Log("Try upload " + file);
        byte[] fileData = null;
        // A read failure shows a hint and logs the error; fileData stays null and the coroutine
        // stops below.
        try { 
            fileData = File.ReadAllBytes(file);
        }
        catch (System.Exception e) { 
            UITHintManager.ShowHintFromTranslation("cant open file");
            Debug.LogFormat("Can't read file from {0}, error: {1}", file, e.Message);
        }

        if (fileData == null) yield break;

        
        // Saves to the category's editable library when the whole chain is present; otherwise it
        // falls back to the current user's editable library.
        var libToSave = (category != null && category.Lib != null && category.Lib.EditableLibrary != null)
            ? category.Lib.EditableLibrary
            : UGlobalParameters.CurrentUser.CurrentElibrary;

        UGlobalParameters.Busy = true;
        // The lot name is the file name without extension, and the type is the extension without
        // its dot. For example, chair.zip gives "chair" and "zip".
        yield return libToSave.CreateLot(
            (l) => { 
                UITHintManager.ShowHintFromTranslation("models.save.success");
                AnalitycsSender.AddAction(analitycAction, "", true);
            }, 
            (err) =>
            { 
                // A limit error is detected by substring; partners get the cash message key and
                // others get the count key.
                if (err.Contains("Out of limit"))
                {
                    URGui.ShowBaloonCreateRenderLate("", LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"));
                    UITHintManager.ShowHintFromTranslation("models.save.outoflimit");
                    return;
                }
                UITHintManager.ShowHintFromTranslation("models.save.error");
            }, 
            Path.GetFileNameWithoutExtension(file),
            category,
            null, false, null, null, null, importData,
            fileData,
             Path.GetExtension(file).Replace(".",""));
        // Busy is cleared once CreateLot finishes, whether the success or the error callback ran.
        UGlobalParameters.Busy = false;
    }
    /// <summary>
    /// Finds sibling files that the selected model file refers to by name and returns them as full
    /// paths. It returns an empty list when none match.
    /// </summary>
    static async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> CollectFilesBySelected(string file)
    {
        var dir = Path.GetDirectoryName(file);
        var allfiles = Directory.GetFiles(dir);
        List<string> containedFiles = new List<string>();
        // Only these extensions are candidates; each file's extension is lowercased before the
        // check, so .PNG also qualifies.
        var checkEx = new List<string>() { ".jpg", ".png", ".bmp", ".mtl" };
        List<string> names = new List<string>();
        for (int i = 0; i < allfiles.Length; i++)
        {
            // Exact string comparison; the selected file is skipped so it is not added twice.
            if (file.Equals(allfiles[i])) continue; // skip sel file
            if (!checkEx.Contains(Path.GetExtension(allfiles[i]).ToLowerInvariant())) continue;
            names.Add(Path.GetFileName(allfiles[i]));
        }
        // The candidates are bare file names checked against the selected file's contents with
        // ordinal comparison. The results are names relative to dir, which the loop below turns
        // into full paths.
        containedFiles = FileSearch.ContainsStrings(file, names, System.StringComparison.Ordinal);
        for (int i = 0; i < containedFiles.Count; i++)
        {
            containedFiles[i] = Path.Combine(dir, containedFiles[i]);
        }

        return containedFiles;
    }
}
