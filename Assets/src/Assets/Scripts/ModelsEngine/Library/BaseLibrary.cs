/*
 * Keeps the user's editable catalog library in step with a server endpoint under "/libraries/": it
 * builds a category tree from the server's reply, tracks the ids of the user's own lots by kind,
 * and marks those lots in the shared catalog as shared or view-only. Edits to categories and lots
 * run as coroutines that send a form from GetWForm through BaseRequest, and several of them change
 * local state first and undo it in the error callback. When the server rejects the checksum,
 * BaseRequest reloads the structure through Initialize and retries while the given validator still
 * passes. A reload reuses existing Category objects by id, so references held elsewhere stay
 * valid. The user lot lists stay null until Initialize fills them, so the lot-status members do
 * nothing before that.
 */
using System;
using ModelsEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Base for editable libraries; subclasses can override Ownership, AccesMask, Initialize,
/// InitLibrary, RemoveFromFavorites and GetWForm to change what is sent and how the tree is built.
/// </summary>
public class BaseLibrary
{
    #region
    /// <summary>
    /// Shared lot registry: lots are looked up here by id to write their shared and viewOnly flags,
    /// and it calls back into IsLotLocked and IsSelfShared.
    /// </summary>
    protected CatalogObject catalogObject;
    protected SavedObjectsAPI savedObjectsAPI;

    /// <summary>
    /// Both lists stay null until filled: selfSharedLots from a reply carrying "shared_lots",
    /// lockedLots from UpdateUserLotsLimits. Null is read as "nothing shared" or "nothing locked".
    /// </summary>
    protected List<string> selfSharedLots, lockedLots;

    /// <summary>
    /// Created by the first InitLibrary call and kept afterwards; later rebuilds only replace its
    /// categories list.
    /// </summary>
    public Library Library { get; private set; }

    /// <summary>
    /// Null in the base class; SaveLot copies this value, read from the target category's library,
    /// onto each saved lot.
    /// </summary>
    public virtual string Ownership
    {
        get { return null; }
    }

    public virtual int AccesMask
    {
        get { return 0; }
    }
    #endregion

    /// <summary>
    /// Flat snapshot of the previous category tree, taken when InitLibrary rebuilds. CreateCategory
    /// looks ids up here to reuse the old objects; it is null on the first build, so every category
    /// is new then.
    /// </summary>
    private List<Category> saveStructureForUpdate;
    /// <summary>
    /// Ids of the user's own lots, one list per kind, in server order. AddIdsToLocked locks from
    /// the front of each list, so the order decides which lots become view-only. A list is null
    /// when the server reply omits its array.
    /// </summary>
    protected List<string> userTextures, userLotGroups, userModels, userDesigns;
    /// <summary>
    /// SavedObjects and CommonObjects refer to the same category object; InitLibrary sets both.
    /// </summary>
    public Category SavedObjects { get; private set; }
    public Category CommonObjects { get; private set; }

    /// <summary>
    /// Rebuilt on every InitLibrary call with two search-driven categories, separate from the main
    /// Library tree.
    /// </summary>
    [Obsolete("These fields are obsolete and will be deleted after run shared structure.")]
    public Library SharedObjects { get; private set; }

    /// <summary>
    /// Version token sent with every request by GetWForm. It is refreshed from replies, and the
    /// server rejects forms carrying an outdated value, which triggers the reload in BaseRequest.
    /// Starts empty.
    /// </summary>
    private string checksum = "";

    #region Initialization
    /// <summary>
    /// Registers this instance's lookups as the catalog's locked and self-shared validators, so the
    /// catalog asks this library about lot status from now on.
    /// </summary>
    public BaseLibrary(CatalogObject catObj, SavedObjectsAPI soAPI)
    {
        catalogObject = catObj;
        catalogObject.LotLockedVaidator = IsLotLocked;
        catalogObject.LotSelfSharedVaidator = IsSelfShared;
        savedObjectsAPI = soAPI;
    }

    /// <summary>
    /// Returns false until a shared list has arrived; after that it is a plain exact-match
    /// membership test.
    /// </summary>
    public bool IsSelfShared(string id)
    {
        if (selfSharedLots == null)
        {
            return false;
        }

        return selfSharedLots.Contains(id);
    }

    /// <summary>
    /// Returns false until UpdateUserLotsLimits has built a locked list; after that it is a plain
    /// exact-match membership test.
    /// </summary>
    public bool IsLotLocked(string id)
    {
        if (lockedLots == null)
        {
            return false;
        }

        return lockedLots.Contains(id);
    }

    public void SetSavedObjectAPI(SavedObjectsAPI soAPI)
    {
        savedObjectsAPI = soAPI;
    }

    /// <summary>
    /// Loads the whole library from the root action ("/libraries/"). Order matters: the tree is
    /// built first, then the user lot lists, then shared flags, which need those lists, and finally
    /// the common category, which needs both the tree and the lists. With no reply, only an empty
    /// tree with the common category is built, and the user lists and common lots are left
    /// untouched.
    /// </summary>
    public virtual IEnumerator Initialize()
    {
        var wform = GetWForm();
        Hashtable hData = null;
        // The error callback is empty, so a failed request is detected only by hData staying null.
        yield return BaseRequest("", wform, (Hashtable res) => { hData = res; }, (string err) => { });

        if (hData == null)
        {
            InitLibrary(null);
            yield break;
        }
        // A missing "checksum" key leaves the current value in place.
        UpdateChecksumFromHData(hData);

        // "categories_external" entries become read-only categories with "team_"-prefixed ids.
        InitLibrary(CUtility.TryGetArray(hData, "categories"), CUtility.TryGetArray(hData, "categories_external"));

        InitializeLots(
            CUtility.TryGetArray(hData, "textures"),
            CUtility.TryGetArray(hData, "lotGroups"),
            CUtility.TryGetArray(hData, "models"),
            CUtility.TryGetArray(hData, "designs"));

        UpdateSelfsharedLotsFromHData(hData);
        InitCommon();
    }

    /// <summary>
    /// Lets BaseRequest reload the full structure after a checksum rejection; Initialize itself
    /// goes through BaseRequest, so the reload also fetches a new checksum.
    /// </summary>
    private IEnumerator UpdateStruct()
    {
        yield return Initialize();
    }

    /// <summary>
    /// The current checksum is the default, so a reply without the key changes nothing.
    /// </summary>
    private void UpdateChecksumFromHData(Hashtable hData)
    {
        checksum = CUtility.TryGetString(hData, "checksum", checksum);
    }

    /// <summary>
    /// When "shared_lots" is absent, the previous list and flags are kept. When present, even if
    /// empty, it replaces the list and rewrites the shared flag of every user lot found in the
    /// catalog.
    /// </summary>
    private void UpdateSelfsharedLotsFromHData(Hashtable hData)
    {
        ArrayList _ar = CUtility.TryGetArray(hData, "shared_lots");
        if (_ar == null)
        {
            return;
        }
        selfSharedLots = ArrayToList(_ar);
        UpdateUserLotsSharedStatus();
    }

    private void UpdateUserLotsSharedStatus()
    {
        UpdateSharedStatusForIds(userTextures);
        UpdateSharedStatusForIds(userLotGroups);
        UpdateSharedStatusForIds(userModels);
        UpdateSharedStatusForIds(userDesigns);
    }

    /// <summary>
    /// Ids that the catalog does not hold (GetLotById returns null) are skipped; lots that are
    /// found get shared set or cleared, never just set.
    /// </summary>
    private void UpdateSharedStatusForIds(List<string> ids)
    {
        if (ids == null)
        {
            return;
        }

        foreach (string s in ids)
        {
            var l = catalogObject.GetLotById(s);
            if(l != null)
            {
                l.shared = IsSelfShared(s);
            }
        }
    }

    /// <summary>
    /// Recomputes lockedLots from scratch and then writes viewOnly on every user lot found in the
    /// catalog, so lots that fell back within their limit are unlocked again. Example: textures
    /// limit 3 with 5 user textures locks the first 2.
    /// </summary>
    public void UpdateUserLotsLimits(int texturesLimit, int lotGroupsLimit, int modelsLimit, int designsLimit)
    {
        ApplyUserLotsLimits(userTextures, texturesLimit, userLotGroups, lotGroupsLimit, userModels, modelsLimit, userDesigns, designsLimit);
        UpdateLockedStatusForIds(userTextures);
        UpdateLockedStatusForIds(userLotGroups);
        UpdateLockedStatusForIds(userModels);
        UpdateLockedStatusForIds(userDesigns);
    }

    private void UpdateLockedStatusForIds(List<string> ids)
    {
        if (ids == null)
        {
            return;
        }

        foreach (string s in ids)
        {
            var l = catalogObject.GetLotById(s);
            if (l != null)
            {
                l.viewOnly = IsLotLocked(s);
            }
        }
    }

    /// <summary>
    /// Resetting to null first means that a call where no list exceeds its limit leaves nothing
    /// locked. A limit of -1 (the default) leaves that list unlimited.
    /// </summary>
    void ApplyUserLotsLimits(List<string> _userTextures, int texturesLimit,
        List<string> _userGroups = null, int groupsLimit = -1,
        List<string> _userModels = null, int modelsLimit = -1,
        List<string> _userDesigns = null, int designsLimit = -1)
    {
        lockedLots = null;
        AddIdsToLocked(_userTextures, texturesLimit);
        AddIdsToLocked(_userModels, modelsLimit);
        AddIdsToLocked(_userDesigns, designsLimit);
        AddIdsToLocked(_userGroups, groupsLimit);
    }

    /// <summary>
    /// Skips the list when it is null, when the limit is negative, or when the list already fits. A
    /// limit equal to the count still creates an empty lockedLots.
    /// </summary>
    void AddIdsToLocked(List<string> ids, int limit = -1)
    {
        if (limit < 0 || ids == null || limit > ids.Count)
        {
            return;
        }

        if (lockedLots == null)
        {
            lockedLots = new List<string>();
        }

        // Locks the leading entries and keeps the last `limit` ids usable. Example: 5 ids and
        // limit 3 gives i < 2, so ids[0] and ids[1] are locked.
        for (int i = 0; i < ids.Count - limit; i++)
        {
            lockedLots.Add(ids[i]);
        }
    }

    /// <summary>
    /// Главыный метод перестроения библиотеки
    /// </summary>
    public virtual void InitLibrary(ArrayList arCategories, ArrayList arCategoriesExternal = null)
    {
        //Изменение структуры
        if (Library == null)
        {
            // The first build creates the Library with filtering off, a back-reference to this
            // editor and a translated caption.
            Library = new Library() { categories = new List<Category>(), EditableLibrary = this, FilteringAvailable = false, Caption = LanguageManager.GetTranslateWord("my catalog") };
        }
        else
        {
            // On a rebuild, the old tree is flattened first so CreateCategory can hand back the
            // same Category objects by id, and then the top-level list is emptied before it is
            // refilled.
            saveStructureForUpdate = new List<Category>();
            ToFlatList(Library.categories, ref saveStructureForUpdate);
            Library.categories = new List<Category>();
        }

        if (arCategories != null)
        {
            // Entries that are not Hashtables make CreateSubCategory return null, and that null is
            // passed on to AddCategory.
            for (int i = 0; i < arCategories.Count; i++)
            {
                //Recursive is OK
                Library.AddCategory(CreateSubCategory(arCategories[i] as Hashtable), false, -1);
            }
        }

        if (arCategoriesExternal != null)
        {
            for (int i = 0; i < arCategoriesExternal.Count; i++)
            {
                Hashtable hEtCat = arCategoriesExternal[i] as Hashtable;
                if (hEtCat != null)
                {
                    // Reshapes an external entry into the keys CreateSubCategory reads: "caption"
                    // becomes "name" and the id gets a "team_" prefix (id "7" becomes "team_7").
                    // lotsId, icon and hidden are not copied, so their defaults apply.
                    Hashtable hCat = new Hashtable
                    { 
                        { "name", CUtility.TryGetString(hEtCat, "caption", "") },
                        {"id", "team_" + CUtility.TryGetString(hEtCat, "id", "") },
                        {"categories", CUtility.TryGetArray(hEtCat, "categories")}
                    };
                    // The read-only flag is passed down to every nested subcategory, but
                    // IsExternal is set only on the top category.
                    var cat = CreateSubCategory(hCat, true);
                    cat.IsExternal = true;
                    Library.AddCategory(cat, false, -1);
                }
            }
        }

        // Added with Library as parent, after the server categories. Read-only, with no upload
        // types. Because the caption is empty and a caption key is given, CreateCategory fills the
        // caption with the translation of "commonobjs_catalog". If the snapshot held "commonobjs",
        // the old object is reused.
        CommonObjects = CreateCategory(
            id: "commonobjs",
            readOnly: true,
            type: CatalogType.Mixed,
            captionKey: "commonobjs_catalog",
            parent: Library,
            storageMode: Category.LotStorageMode.LocalOnlyLots,
            typesForUpoading: Category.TypesAllowedForLoading.None);
        SavedObjects = CommonObjects;

        InitSharedObjectsLibrary();

        // The structure-change event fires only once the whole tree, the common category and the
        // shared library are in place.
        Library.CallOnLibraryChangeStructure();
    }

    /// <summary>
    /// These categories hold no id lists: their lots come from a "shared_search" query by type, and
    /// "disregard_ownership" set to "1" is an extra search field.
    /// </summary>
    private void InitSharedObjectsLibrary()
    {
        SharedObjects = new Library
        {
            Caption =  LanguageManager.GetTranslateWord("shared objects"),
            categories = new List<Category>()
        };
        SharedObjects.AddCategory(new Category
        {
            Caption =  LanguageManager.GetTranslateWord("textures"),
            CaptionKey = "textures",
            findLotsParameters = new FindLotsParameters()
            {
                type = "Material",
                scope = "shared_search",
                addFields = new Dictionary<string, string>
                {
                    {"disregard_ownership", "1"}
                }
            },
            StorageMode = Category.LotStorageMode.ByFindLotsParams
        }, true, -1);
        SharedObjects.AddCategory(new Category
        {
            Caption =  LanguageManager.GetTranslateWord("models"),
            CaptionKey = "models",
            findLotsParameters = new FindLotsParameters()
            {
                type = "Object",
                scope = "shared_search",
                addFields = new Dictionary<string, string>
                {
                    {"disregard_ownership", "1"}
                }
            },
            StorageMode = Category.LotStorageMode.ByFindLotsParams
        }, true, -1);
    }

    /// <summary>
    /// Returns null before the first rebuild, because the snapshot does not exist yet.
    /// </summary>
    private Category TryGetCategoryFromSavedStructure(string id)
    {
        return GetCategoryById(id, saveStructureForUpdate);
    }

    /// <summary>
    /// Depth-first search that checks each parent before its children and returns the first match.
    /// Every category in the list must have a non-null id, because Equals is called on cat.id.
    /// </summary>
    private Category GetCategoryById(string id, List<Category> cats)
    {
        if (cats == null)
        {
            return null;
        }

        foreach (Category cat in cats)
        {
            if (cat.id.Equals(id))
            {
                return cat;
            }
            else
            {
                Category res = GetCategoryById(id, cat.categories);
                if (res != null)
                {
                    return res;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Collects every category in the main tree whose onlyThisLots contains the lot, at any depth.
    /// The result is an empty list when none match.
    /// </summary>
    public List<Category> CollectCategoriesInLibrariesByLotInOnlyLots(string lotId)
    {
        List<Category> founded = new List<Category>();
        CollectCategoriesByContainsInOnlyLots(lotId, Library.categories, ref founded);
        return founded;
    }

    private void CollectCategoriesByContainsInOnlyLots(string lotId, List<Category> catsIn, ref List<Category> cats)
    {
        if (catsIn == null)
        {
            return;
        }

        foreach (var c in catsIn)
        {
            // A null category, or one without an onlyThisLots list, is skipped together with all
            // of its subcategories.
            if (c == null || c.onlyThisLots == null)
            {
                continue;
            }

            if (c.onlyThisLots.Contains(lotId))
            {
                cats.Add(c);
            }
            CollectCategoriesByContainsInOnlyLots(lotId, c.categories, ref cats);
        }
    }

    /// <summary>
    /// Pre-order: each category is appended before its children, into the list the caller supplied.
    /// </summary>
    private void ToFlatList(List<Category> cats, ref List<Category> flatList)
    {
        if (cats == null)
        {
            return;
        }
        foreach (Category cat in cats)
        {
            flatList.Add(cat);
            ToFlatList(cat.categories, ref flatList);
        }
    }

    /// <summary>
    /// If a category with this id exists in the snapshot, it is reused and only its caption is
    /// reset. Type, read-only state, storage mode, tags, icon and hidden apply only to newly made
    /// categories, which are always marked custom and hidden from the root.
    /// </summary>
    private Category CreateCategory(string id, string caption = "", CatalogType type = CatalogType.Mixed, string captionKey = null,
        IParentable parent = null, Category.TypesAllowedForLoading typesForUpoading = Category.TypesAllowedForLoading.All, bool readOnly = false,
        Category.LotStorageMode storageMode = Category.LotStorageMode.LocalOnlyLots,
        string tags = "", string iconAlias = "", bool hidden = false)
    {
        Category category = TryGetCategoryFromSavedStructure(id);

        if (category == null)
        {
            category = new Category { Caption = caption, id = id, filters = null, isCustom = true, dontShowInRoot = true, type = type,
                TypesForUploading = typesForUpoading, StorageMode = storageMode, ReadOnly = readOnly, tags = tags,
                iconAlias = iconAlias, hidden = hidden };
        }
        else
        {
            category.Caption = caption;
        }

        // The caption key is stored as an option, and its translation replaces an empty caption.
        // Example: CommonObjects passes caption "" and key "commonobjs_catalog", so the caption
        // comes from the translation.
        if (!string.IsNullOrEmpty(captionKey))
        {
            category.SetOption("captionKey", captionKey);
            if (string.IsNullOrEmpty(caption))
            {
                category.Caption = LanguageManager.GetTranslateWord(captionKey);
            }
        }

        // The parent is optional; CreateSubCategory passes none and attaches the result itself.
        if(parent != null)
        {
            parent.AddCategory(category, true, -1);
        }

        return category;
    }

    /// <summary>
    /// Builds one category from a server hashtable and recurses into its "categories" array.
    /// nestingLevel counts depth from 0 at the top, and the read-only mark is passed to every
    /// descendant.
    /// </summary>
    private Category CreateSubCategory(Hashtable hCat, bool markAsReadOnly = false, int nestingLevel = 0)
    {
        if (hCat == null)
        {
            return null;
        }

        string lotIds = CUtility.TryGetString(hCat, "lotsId", "");
        Category cat = CreateCategory(CUtility.TryGetString(hCat, "id", ""), CUtility.TryGetString(hCat, "name", ""), CatalogType.Mixed, null, null, Category.TypesAllowedForLoading.All, false, Category.LotStorageMode.LocalOnlyLots, "", CUtility.TryGetString(hCat, "icon", ""), CUtility.TryGetBool(hCat, "hidden", false));

        // "lotsId" is a comma-separated string: "12,40" gives ["12","40"], and a missing or empty
        // value gives an empty list. Categories built here therefore never have a null
        // onlyThisLots.
        List<string> _onlyThisLotsIfTheyAre = string.IsNullOrEmpty(lotIds) ? new List<string>() : new List<string>(lotIds.Split(','));
        // Compares against the list a reused category already held. A category whose previous list
        // was null always counts as changed.
        bool callChange = !ListsEqualByContent(cat.onlyThisLots, _onlyThisLotsIfTheyAre);
        cat.onlyThisLots = _onlyThisLotsIfTheyAre;
        cat.lotsCount = CUtility.TryGetInt(hCat, "lotsCount", 0);
        cat.shared = CUtility.TryGetBool(hCat, "shared", false);

        if (markAsReadOnly)
        {
            cat.ReadOnly = true;
        }
        cat.nestingLevel = nestingLevel;

        ArrayList _ar = CUtility.TryGetArray(hCat, "categories");

        // When the reply has children, the child list is replaced and rebuilt, and the structure
        // event always fires. Without children, the structure event fires only if the lot id list
        // changed. The params event fires in both cases.
        if (_ar != null && _ar.Count > 0)
        {
            cat.categories = new List<Category>();
            for(int i = 0; i < _ar.Count; i++)
            {
                //Recursive is OK
                cat.AddCategory(CreateSubCategory(_ar[i] as Hashtable, markAsReadOnly, nestingLevel+1), false, -1);
            }

            cat.CallOnCategoryChangeStructure();
        }else if (callChange)
        {
            cat.CallOnCategoryChangeStructure();
        }
        cat.CallOnCategoryChangeParams();

        return cat;
    }

    /// <summary>
    /// Ignores order: ["a","b"] and ["b","a"] compare equal. The counts must match and each entry
    /// of l1 must appear in l2. A null on either side gives false.
    /// </summary>
    private bool ListsEqualByContent(List<string> l1, List<string> l2)
    {
        if (l1 == null || l2 == null || l1.Count != l2.Count)
        {
            return false;
        }

        foreach (string s in l1)
        {
            if (!l2.Contains(s))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Replaces all four lists at once; an array missing from the reply leaves its list null, and
    /// later members treat null as empty.
    /// </summary>
    void InitializeLots(ArrayList _userTextures, ArrayList _lotGroups, ArrayList _models, ArrayList _userDesigns)
    {
        userTextures = ArrayToList(_userTextures);
        userLotGroups = ArrayToList(_lotGroups);
        userModels = ArrayToList(_models);
        userDesigns = ArrayToList(_userDesigns);
    }

    /// <summary>
    /// Converts each element with ToString; a null array gives null rather than an empty list.
    /// </summary>
    private List<string> ArrayToList(ArrayList array)
    {
        if (array == null)
        {
            return null;
        }
        List<string> res = new List<string>();
        foreach (object s in array)
        {
            res.Add(s.ToString());
        }
        return res;
    }
    #endregion

    #region Edit structure
    /// <summary>
    /// A null parent, or the parent with id "user", is sent as parent_id "0", meaning top level.
    /// The server receives "New category" for an empty name, while the local copy uses the
    /// translated "category" and takes its id from "category_id" in the reply ("0" if missing).
    /// </summary>
    public IEnumerator AddCategory(string name, Category parent, Library lib, Action<Category> callback = null, Action<string> errorCallback = null, string iconAlias = null, string tags = null)
    {
        var wform = GetWForm();
        wform.Add("parent_id", parent != null && !parent.id.Equals("user") ? parent.id : "0");
        wform.Add("name", !string.IsNullOrEmpty(name) ? name : "New category");
        if(!string.IsNullOrEmpty(iconAlias))
        {
            wform.Add("icon", iconAlias);
        }
        if(!string.IsNullOrEmpty(tags))
        {
            wform.Add("options", tags);
        }
        // The validator decides whether to retry after a checksum reload: with no parent the
        // request is always retried, and with a parent only if it still exists and holds no lots.
        yield return BaseRequest("addcategory", wform, (Hashtable hData) =>
        {
            Category cat = CreateCategory(CUtility.TryGetString(hData, "category_id", "0"), !string.IsNullOrEmpty(name) ? name : LanguageManager.GetTranslateWord("category"), tags: CUtility.TryGetString(hData, "options", ""), iconAlias: CUtility.TryGetString(hData, "icon", ""));
            
            // Without a parent, the category goes into the library passed in, not necessarily
            // this.Library.
            if (parent == null)
            {
                lib.AddCategory(cat, true, -1);
            }
            else
            {
                parent.AddCategory(cat, true, -1);
            }
            callback?.Invoke(cat);
        }, errorCallback, parent == null ? (IELibValidator)new TrueValidator() : new CategoryExistValidator(parent, _checkForLots: true));
    }

    /// <summary>
    /// A category with lots or subcategories needs the user's confirmation first. withContent is
    /// sent as "1" or "0".
    /// </summary>
    public IEnumerator RemoveCategory(Category cat, Action callback = null, Action<string> errorCallback = null, bool withContent = false)
    {
        bool shouldDelete = false;
        if (cat.HasContentLotsOrSubcategories)
        {
            bool waitAnswer = true;
            // One button callback only stops the wait, while the other also sets shouldDelete.
            // WaitWhile suspends the coroutine until either one runs.
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("delete category", "category is not empty, delete",
                "217_yes", "218_no",
                () => { waitAnswer = false; },
                () => { shouldDelete = true; waitAnswer = false; },
                null);
            yield return new WaitWhile(() => waitAnswer);
        }
        else
        {
            shouldDelete = true;
        }

        if (shouldDelete)
        {
            var wform = GetWForm();
            wform.Add("category_id", cat.id);
            wform.Add("with_content", withContent ? "1" : "0");
            // Local removal happens only after the server succeeds: the catalog first drops the
            // category's lots entry, and then the category is detached from its parent, or from
            // its library if it is top level.
            yield return BaseRequest("removecategory", wform, (Hashtable hData) =>
            {
                catalogObject.DeleteLotsCategory(cat);

                if (cat.parent != null)
                {
                    cat.parent.RemoveCategory(cat, true);
                }
                else
                {
                    cat.Lib.RemoveCategory(cat, true);
                }
                callback?.Invoke();
            }, errorCallback, new CategoryExistValidator(cat));
        }
    }

    /// <summary>
    /// A null category ends the coroutine without calling either callback. The name is sent exactly
    /// as given.
    /// </summary>
    public IEnumerator EditCategory(Category cat, string name, Action callback = null, Action<string> errorCallback = null, string iconAlias = null, string tags = null)
    {
        if (cat == null)
        {
            yield break;
        }

        var wform = GetWForm();
        wform.Add("category_id", cat.id);
        wform.Add("name", name);
        if(!string.IsNullOrEmpty(iconAlias))
        {
            wform.Add("icon", iconAlias);
        }
        if(!string.IsNullOrEmpty(tags))
        {
            wform.Add("options", tags);
        }
        yield return BaseRequest("editcategory", wform, (Hashtable hData) =>
        {
            cat.Caption = name;
            // A null tag or icon keeps the current value. Empty strings are not sent to the server
            // but do overwrite the local value.
            cat.tags = tags ?? cat.tags;
            cat.iconAlias = iconAlias ?? cat.iconAlias;
            callback?.Invoke();
        }, errorCallback, new CategoryExistValidator(cat));
    }

    /// <summary>
    /// Moves a category in the local tree immediately and tells the server. If the server rejects
    /// the move, the category is put back at its old index.
    /// </summary>
    public IEnumerator MoveCategory(Category cat, Category catFrom, Category catTo, int idx = -1, Action callback = null, Action<string> errorCallback = null)
    {
        if (cat == null)
        {
            yield break;
        }

        // Rejected cases: same parent with no target index, moving into itself, moving into one of
        // its own descendants, or a target that forbids subcategories at its level. The code shows
        // a hint and calls neither callback.
        if ((catFrom == catTo && idx < 0)
            || cat == catTo
            || cat.IsParentFor(catTo)
            || (catTo != null && (!catTo.CanAddCategory || !catTo.AllowAddCategoryOnThisNesetingLevel)))
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
            yield break;
        }
        // Waits one frame before touching the tree.
        yield return null;

        // saveIndex records the old position for the rollback. After the local move, i is the new
        // position sent as "order"; for example, landing at index 2 under catTo sends order 2. A
        // negative i is not sent.
        int saveIndex = (cat.parent != null ? cat.parent.categories : cat.Lib.categories).IndexOf(cat);
        MoveCatFromTo(cat, catFrom, catTo, idx);
        int i = (cat.parent != null ? cat.parent.categories : cat.Lib.categories).IndexOf(cat);
        var wform = GetWForm();
        wform.Add("category_id", cat.id);
        // A null target means top level and is sent as "0".
        wform.Add("parent_id", catTo != null ? catTo.id : "0");

        if(i >= 0)
        {
            wform.Add("order", i);
        }

        yield return BaseRequest("movecategory", wform, (Hashtable hData) =>
        {
            callback?.Invoke();
        }, (string err) =>
        {
            // Undo: the from and to arguments are swapped and the category returns to saveIndex.
            MoveCatFromTo(cat, catTo, catFrom, saveIndex);
            errorCallback?.Invoke(err);
        }, new ListValidator(new IELibValidator[]
        {
            catTo == null ? (IELibValidator)new TrueValidator() : new CategoryExistValidator(catTo, _checkForLots: true),
            catFrom == null ? (IELibValidator)new TrueValidator() : new CategoryExistValidator(catFrom)
        }));
        // Logged after the request whether it succeeded or failed.
        DevDebug.Log("Move category from '" + (catFrom != null ? catFrom.Caption : cat.Lib.Caption) + "' to '" +
            (catTo != null ? catTo.Caption : cat.Lib.Caption) + "'");
    }

    /// <summary>
    /// Same parent means a reorder within it; otherwise the category is removed and then added at
    /// idx. A null side stands for the top level of the category's own library.
    /// </summary>
    void MoveCatFromTo(Category cat, Category from, Category to, int idx = -1)
    {
        if (from == to)
        {
            if(from == null)
            {
                cat.Lib.MoveCategory(cat, idx, true);
            }
            else
            {
                from.MoveCategory(cat, idx, true);
            }
        }
        else
        {
            if (from != null)
            {
                from.RemoveCategory(cat, true);
            }
            else
            {
                cat.Lib.RemoveCategory(cat, true);
            }

            if (to != null)
            {
                to.AddCategory(cat, true, idx);
            }
            else
            {
                cat.Lib.AddCategory(cat, true, idx);
            }
        }
    }

    /// <summary>
    /// Materials are sorted by type; everything else is sorted by groupType (design, group,
    /// otherwise model). AddIfNotContains keeps each list free of duplicates.
    /// </summary>
    public void StoreMyLot(Lot l)
    {
        if (l.type == CatalogType.Material)
        {
            FUtilities.AddIfNotContains(userTextures, l.id);
        }
        else
        {
            if (l.groupType == CatalogType.TypalRoom)
            {
                FUtilities.AddIfNotContains(userDesigns, l.id);
            }
            else
            {
                if (l.groupType == CatalogType.GroupFurniture)
                {
                    FUtilities.AddIfNotContains(userLotGroups, l.id);
                }
                else
                {
                    FUtilities.AddIfNotContains(userModels, l.id);
                }
            }
        }
    }

    /// <summary>
    /// A favorited lot is handed to RemoveFromFavorites, which is empty here, and stays in its user
    /// list. Other lots are removed from the list chosen by the same rules as StoreMyLot.
    /// </summary>
    public void UnStoreMyLot(Lot l)
    {
        if (l.InFav)
        {
            RemoveFromFavorites(l);
        }
        else
        {
            if (l.type == CatalogType.Material)
            {
                userTextures.Remove(l.id);
            }
            else
            {
                if (l.groupType == CatalogType.TypalRoom)
                {
                    userDesigns.Remove(l.id);
                }
                else
                {
                    if (l.groupType == CatalogType.GroupFurniture)
                    {
                        userLotGroups.Remove(l.id);
                    }
                    else
                    {
                        userModels.Remove(l.id);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only lots that the target lacks go into the form, each keyed by its index in the input list.
    /// Example: with [A,B] and A already in catTo, the form holds only id[1]=B.
    /// </summary>
    public IEnumerator MoveLots(List<Lot> lots, Category catFrom, Category catTo, Action callback, Action<string> errorCallback)
    {
        var wform = GetWForm();
        bool hasLotsToMove = false;
        for(int i = 0; i < lots.Count; i++)
        {
            if(!catTo.HasLot(lots[i].id))
            {
                wform.Add(string.Format("id[{0}]", i), lots[i].id);
                hasLotsToMove = true;
            }
        }

        // If every lot is already present, the code reports an error, sends no request and moves
        // nothing locally.
        if(!hasLotsToMove)
        {
            errorCallback?.Invoke("Category already contains lots.");
            yield break;
        }

        wform.Add("category_id", catTo.id);

        // All given lots are moved locally before the request; the error callback moves them back.
        // For a checksum retry, the target must still exist with no subcategories, and the source
        // must still exist.
        catFrom.RemoveLots(lots);
        catTo.AddLots(lots);
        yield return BaseRequest("movelot", wform, (Hashtable hData) =>
        {
            callback?.Invoke();
        }, (string err) =>
        {
            catTo.RemoveLots(lots);
            catFrom.AddLots(lots);
            errorCallback?.Invoke(err);
        }, new ListValidator(new IELibValidator[]
        {
            new CategoryExistValidator(catTo, _checkForCats: true),
            new CategoryExistValidator(catFrom)
        }));
        DevDebug.Log("Move lots from '" + catFrom.Caption + "': " + string.Join(",", catFrom.onlyThisLots)
            + "\nto '" + catTo.Caption + "': " + string.Join(",", catTo.onlyThisLots));
    }

    public IEnumerator RemoveLot(Lot lot, Category cat, Action callback, Action<string> errorCallback)
    {
        yield return RemoveLots(new List<Lot>() { lot }, cat, callback, errorCallback);
    }

    /// <summary>
    /// On success, the reply's checksum is applied, the lots are removed from the category, and
    /// each lot is dropped from the user lists. Nothing changes locally on failure.
    /// </summary>
    private IEnumerator RemoveLots(List<Lot> lots, Category cat, Action callback, Action<string> errorCallback)
    {
        var wform = GetWForm();
        for (int i = 0; i < lots.Count; i++)
        {
            wform.Add(string.Format("id[{0}]", i), lots[i].id);
        }

        yield return BaseRequest("deletelot", wform, (Hashtable hData) =>
        {
            UpdateChecksumFromHData(hData);
            cat.RemoveLots(lots);
            foreach(Lot l in lots)
            {
                UnStoreMyLot(l);
            }
            callback?.Invoke();
        }, errorCallback, new TrueValidator());
    }

    /// <summary>
    /// Shares a lot, a category or both, each as the single [0] entry of its form array. The flags
    /// are set and their change events raised before the request; failure sets them back to false.
    /// A successful reply refreshes the self-shared list.
    /// </summary>
    public IEnumerator Share(Lot lot, Category cat, Action callback, Action<string> errorCallback)
    {
        var wform = GetWForm();
        if (lot != null)
        {
            wform.Add("lot_id[0]", lot.id);
        }

        if (cat != null)
        {
            wform.Add("category_id[0]", cat.id);
        }

        if (cat != null)
        {
            cat.shared = true;
            cat.CallOnCategoryChangeParams();
        }
        if (lot != null)
        {
            lot.shared = true;
            lot.CallChangeCallback();
        }

        yield return BaseRequest("share", wform, (Hashtable hData) =>
        {
            UpdateSelfsharedLotsFromHData(hData);
            callback?.Invoke();
        }, (string err) =>
        {
            if (cat != null)
            {
                cat.shared = false;
                cat.CallOnCategoryChangeParams();
            }
            if (lot != null)
            {
                lot.shared = false;
                lot.CallChangeCallback();
            }
            errorCallback?.Invoke(err);
        }, cat == null ? (IELibValidator)new TrueValidator() : new CategoryExistValidator(cat));
    }

    /// <summary>
    /// Mirror of Share: the flags are cleared first, and failure sets them to true regardless of
    /// their earlier value.
    /// </summary>
    public IEnumerator Unshare(Lot lot, Category cat, Action callback, Action<string> errorCallback)
    {
        var wform = GetWForm();
        if (lot != null)
        {
            wform.Add("lot_id[0]", lot.id);
        }

        if (cat != null)
        {
            wform.Add("category_id[0]", cat.id);
        }

        if (cat != null)
        {
            cat.shared = false;
            cat.CallOnCategoryChangeParams();
        }
        if (lot != null)
        {
            lot.shared = false;
            lot.CallChangeCallback();
        }

        yield return BaseRequest("unshare", wform, (Hashtable hData) =>
        {
            UpdateSelfsharedLotsFromHData(hData);
            callback?.Invoke();
        }, (string err) =>
        {
            if (cat != null)
            {
                cat.shared = true;
                cat.CallOnCategoryChangeParams();
            }
            if (lot != null)
            {
                lot.shared = true;
                lot.CallChangeCallback();
            }
            errorCallback?.Invoke(err);
        }, cat == null ? (IELibValidator)new TrueValidator() : new CategoryExistValidator(cat));
    }

    /// <summary>
    /// Does nothing in the base class; UnStoreMyLot relies on it for favorited lots.
    /// </summary>
    public virtual void RemoveFromFavorites(Lot l)
    {
    }

    /// <summary>
    /// Wraps optional texture bytes as "file_texture". The content type is png when the extension
    /// contains "png" and jpeg otherwise, while the file name is always "texture.png". The type
    /// alias comes from lot.type.
    /// </summary>
    public IEnumerator SaveLot(Lot lot, Action<Lot> callback, Action<string> errorCallback, Category category = null, POPObject pobj = null, 
        bool createTaskImport = false, bool createTaskPreview = false, byte[] sourceFileForTexture = null, string extForFileTextureSource = "jpg", Hashtable importData = null, bool overrideScaleMats = false, string sourceLotId = null)
    {
        List<MultipartFormFileSection> files = null;
        if (sourceFileForTexture != null)
        {
            files = new List<MultipartFormFileSection>();
            string ext = extForFileTextureSource.Contains("png") ? "png" : "jpeg";
            files.Add(new MultipartFormFileSection("file_texture", sourceFileForTexture, "texture.png", "image/" + ext));
        }

        yield return SaveLot(lot, GetLotTypeAlias(lot.type), callback, errorCallback,
            category, files, createTaskImport, createTaskPreview, false, pobj, sourceLotId, importData, overrideScaleMats);
    }

    /// <summary>
    /// Picks the lot source from the first match in this order: group, wall template (needs both
    /// pobj and part), room, model file, texture file, copy (needs initState and a source lot), and
    /// finally lotForSave. It then applies filters, preview and caption, asks the server whether
    /// the type limit allows another lot, and saves.
    /// </summary>
    public IEnumerator CreateLot (Action<Lot> callback, Action<string> errorCallback,
        string caption = null, Category category = null, GroupControl group = null, bool createTaskPreview = false,
        ModificableSurfacedObject wallTemplatePobj = null, GameObject wallTemplatePart = null,
        Room room = null, 
        string importData = null, byte[] sourceFileForModel = null, string extForFileSource = "fbx",
        byte[] previewFile = null, string extForFilePreview = "jpg",
        byte[] sourceFileForTexture = null,
        POPObject popobjectToModel = null,
        Lot lotForSave = null, Lot sourceLotForCopy = null,
        string initState = null,
        int[] filters = null,
        Hashtable importDataH = null,
        bool overrideScaleMats = false)
    {
        bool createTaskImport = false;
        List<MultipartFormFileSection> files = new List<MultipartFormFileSection>();

        Lot _lotForSave = null;
        if (group != null)
        {
            // The group is serialized to a state string; an empty result stops with an error. The
            // state is uploaded as the "file_model" JSON section.
            _lotForSave = CreateLotForGroup(group);
            string initState_group = APITelromexCatalog.GroupToLotSate(group);
            if (string.IsNullOrEmpty(initState_group))
            {
                errorCallback?.Invoke("Error then create group lot.");
                yield break;
            }
            files.Add(new MultipartFormFileSection("file_model", Encoding.UTF8.GetBytes(initState_group), "file.json", "application/x-www-form-urlencoded"));
        }
        else if (wallTemplatePobj != null && wallTemplatePart != null)
        {
            _lotForSave = CreateLotForWallTemplate(wallTemplatePobj, wallTemplatePart);
        }
        else if (room != null)
        {
            // The room is serialized before its lot is built, so a serialization failure stops the
            // save before any lot exists.
            byte[] initState_room = APITelromexCatalog.SerializeRoomToBytes(room, true);
            if (initState_room == null)
            {
                errorCallback?.Invoke("Error then create design lot.");
                yield break;
            }
            _lotForSave = CreateLotFoRroom(room);
            files.Add(new MultipartFormFileSection("file_render", initState_room, "file.u3d", "application/x-www-form-urlencoded"));
        }
        else if (sourceFileForModel != null)
        {
            // The source file keeps its extension ("file.fbx" by default). The import config is
            // stored as a modifier, and an import task is requested.
            _lotForSave = CreateLotForModel();
            files.Add(new MultipartFormFileSection("file_source", sourceFileForModel, "file." + extForFileSource, "application/x-www-form-urlencoded"));
            if (!string.IsNullOrEmpty(importData))
            {
                _lotForSave.Set2DModifierValues("ImportConfig", new List<string>() { importData });
            }
            createTaskImport = true;
        }
        else if (sourceFileForTexture != null)
        {
            _lotForSave = CreateLotForTexture();
            // The format is read from the caption's extension: "wood.png" gives png, while
            // "wood.jpg" or no extension gives jpeg.
            string ext = Path.HasExtension(caption) && Path.GetExtension(caption).Contains("png") ? "png" : "jpeg";
            files.Add(new MultipartFormFileSection("file_texture", sourceFileForTexture, "texture.png", "image/" + ext));
        }
        else if (!string.IsNullOrEmpty(initState) && sourceLotForCopy != null)
        {
            _lotForSave = CreatetLotForCopyLot(sourceLotForCopy, initState);
        }
        else
        {
            _lotForSave = lotForSave;
        }

        // Reached when the chosen branch produced no lot, such as a wall template with no template
        // for the part, or no lotForSave in the fallback branch.
        if (_lotForSave == null)
        {
            errorCallback?.Invoke("Create lot error.");
            yield break;
        }

        // Integer filter ids are stored as strings without duplicates: {3,3,5} adds "3" and "5".
        if(filters != null)
        {
            if(_lotForSave.filters == null)
            {
                _lotForSave.filters = new List<string>();
            }

            for(int i = 0; i < filters.Length; i++)
            {
                _lotForSave.filters.AddIfNotContains(filters[i].ToString());
            }
        }

        // The preview is uploaded and also decoded locally so the lot shows it at once. If
        // decoding fails, the upload still happens.
        if (previewFile != null)
        {
            string ext = extForFilePreview.Contains("png") ? "png" : "jpeg";
            files.Add(new MultipartFormFileSection("preview", previewFile, "preview.png", "image/" + ext));
            var texpreview = new Texture2D(1, 1);
            if (texpreview.LoadImage(previewFile))
            {
                _lotForSave.SetPreviewImage(texpreview, texpreview.width);
            }
        }

        if (!string.IsNullOrEmpty(caption))
        {
            _lotForSave.caption = caption;
        }

        // The server limit check must succeed first. allowSave is set only in its success
        // callback, and on failure BaseRequest has already reported the error.
        string typeAlias = GetLotTypeAlias(_lotForSave.type);
        bool allowSave = false;
        yield return CheckSaveLot(typeAlias, () => { allowSave = true; }, errorCallback);
        if (!allowSave)
        {
            yield break;
        }

        yield return SaveLot(_lotForSave, typeAlias, callback, errorCallback,
            category, files, createTaskImport, createTaskPreview, false, popobjectToModel,
            sourceLotId: sourceLotForCopy != null ? sourceLotForCopy.id : null, importData: importDataH, overrideScaleMats: overrideScaleMats);
    }

    /// <summary>
    /// Asks "checklimitlot" whether another lot of this type alias may be created; only success
    /// calls the callback.
    /// </summary>
    IEnumerator CheckSaveLot(string typeAlias, Action callback, Action<string> errorCallback)
    {
        var wForm = GetWForm();
        wForm.Add("lot_type", typeAlias);
        yield return BaseRequest("checklimitlot", wForm, (Hashtable hData) =>
        {
            callback?.Invoke();
        }, errorCallback, new TrueValidator());
    }

    /// <summary>
    /// Turns a saved-object entry into a real lot. It decodes the "ObjectState" modifier, then its
    /// "data" string, then reads "lotid"; each missing step reports its own error and stops.
    /// </summary>
    public IEnumerator CreateLotFromSavedObject(Lot savedObjLot, Action<Lot> callback, Action<string> errorCallback, Category category = null)
    {
        Hashtable objState = JSON.JsonDecodeH(savedObjLot.Get2DModifierValue("ObjectState", ""));
        if(objState == null)
        {
            errorCallback?.Invoke("ObjectState is null.");
            yield break;
        }

        string stateObj = CUtility.TryGetString(objState, "data", "");
        if (string.IsNullOrEmpty(stateObj))
        {
            errorCallback?.Invoke("ObjectState.data is null.");
            yield break;
        }

        Hashtable hStateObj = JSON.JsonDecodeH(stateObj);
        if (hStateObj == null)
        {
            errorCallback?.Invoke("hStateObj is null.");
            yield break;
        }

        string sourceLotId = CUtility.TryGetString(hStateObj, "lotid", null);
        if(string.IsNullOrEmpty(sourceLotId))
        {
            errorCallback?.Invoke("Source lot id is null.");
            yield break;
        }

        // Loads the source lot into the catalog before reading it back by id.
        yield return catalogObject.FindLotsByIds(new List<string>() { sourceLotId });
        Lot sourceLot = catalogObject.GetLotById(sourceLotId);
        if(sourceLot == null)
        {
            errorCallback?.Invoke("Source lot is null.");
            yield break;
        }

        Lot newLot = null;
        string createError = null;
        // The copy takes its modifiers from the source lot and stores the saved state string as
        // InitState; a preview task is requested.
        yield return CreateLot((Lot lot) => { newLot = lot; },
            (string err) => { createError = err; },
            category: category,
            createTaskPreview: true,
            extForFileSource: "fbx",
            extForFilePreview: "jpg",
            sourceLotForCopy: sourceLot,
            initState: stateObj);

        if (!string.IsNullOrEmpty(createError)) {
            errorCallback?.Invoke(createError);
            yield break;
        }

        if (newLot == null)
        {
            errorCallback?.Invoke("Created lot is null.");
            yield break;
        }

        // The saved entry is deleted only after the new lot exists; the result of the deletion is
        // not checked before the callback runs.
        yield return savedObjectsAPI.DeleteFromSaved(savedObjLot, null, null, category);

        callback?.Invoke(newLot);
    }

    /// <summary>
    /// Builds and sends the "editlot" request. Lot data goes into a JSON "form_fields" value, while
    /// files, type, id, name and category are top-level form entries. On success the returned lot
    /// is merged in and registered everywhere.
    /// </summary>
    IEnumerator SaveLot(Lot lot, string typeAlias, Action<Lot> callback, Action<string> errorCallback, Category category = null, List<MultipartFormFileSection> files = null,
        bool createTaskImport = false, bool createTaskPreview = false, bool createTaskTop = false, POPObject pobj = null, string sourceLotId = null, Hashtable importData = null, bool overrideScaleMats = false)
    {
        var wform = GetWForm();
        List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();

        // Fields come from the placed object when one is given, otherwise from the lot itself.
        if (pobj != null)
        {
            APITelromexCatalog.POPObjectToFields(pobj, ref fields, false, overrideScaleMats);
        }else
        {
            APITelromexCatalog.LotToFields(lot, ref fields);
        }

        //cause same key error
        Hashtable form_fields = new Hashtable();
        // Keys already in the form, such as "checksum", are skipped, and null values are dropped.
        for (int i = 0; i < fields.Count; i++)
        {
            if (!wform.ContainsKey(fields[i].Key))
            {
                if (fields[i].Value != null)
                    form_fields.Add(fields[i].Key, fields[i].Value);
            }
        }

        // Any uploaded file makes UpdateFrom clear the lot's stored textures.
        bool _clearPSTextures = false;
        if (files != null)
        {
            foreach (MultipartFormFileSection f in files)
            {
                wform.Add(f.sectionName, f);
                _clearPSTextures = true;
            }
        }
        if (createTaskImport)
        {
            form_fields.Add("create_task_import", "1");
        }
        if (createTaskPreview)
        {
            form_fields.Add("create_task_preview", "1");
        }
        if (createTaskTop)
        {
            form_fields.Add("create_task_top", "1");
        }
        // The source id is sent both as a top-level field and inside form_fields.
        if (!string.IsNullOrEmpty(sourceLotId))
        {
            wform.Add("source_id", sourceLotId);
            form_fields.Add("source_id", sourceLotId);
        }
        // A null importData makes the condition false, so nothing is added.
        if (importData?.Count > 0)
        {
            form_fields.Add("import_data", JSON.JsonEncodeH(importData, true));
        }

        wform.Add("lot_type", typeAlias);
        wform.Add("form_fields", JSON.JsonEncodeH(form_fields, true));
        DevDebug.Log("form_fields:\n" + JSON.JsonEncodeH(form_fields, true));
        if (!string.IsNullOrEmpty(lot.id))
        {
            // A "u_" prefix is removed before sending: "u_123" goes out as "123". A lot without an
            // id is sent without one.
            wform.Add("id", lot.id.StartsWith("u_") ? lot.id.Substring(2) : lot.id);
        }
        // An empty caption is sent as the translation of "none".
        wform.Add("name", string.IsNullOrEmpty(lot.caption) ? LanguageManager.GetTranslateWord("none") : lot.caption);

        if (category != null)
        {
            // The saved-objects category is sent as "0".
            wform.Add("category_id", category.IsSavedObjectsCat ? "0" : category.id);
        }

        // Success order: shared list, lot data from "lot", checksum, user lists, own-lot mark,
        // ownership, catalog registration and category membership. Without a category, ownership
        // becomes null and no category gets the lot.
        yield return BaseRequest("editlot", wform, (Hashtable hData) =>
        {
            UpdateSelfsharedLotsFromHData(hData);
            lot.UpdateFrom(CUtility.TryGetHash(hData, "lot"), clearPSTextures: _clearPSTextures);
            UpdateChecksumFromHData(hData);
            StoreMyLot(lot);
            lot.isMyLot = true;
            lot.ownership = category?.Lib?.EditableLibrary?.Ownership;
            catalogObject.AddLot(lot);
            category?.AddLot(lot);

            callback?.Invoke(lot);
        }, errorCallback, new TrueValidator());
    }

    /// <summary>
    /// Size and caption come from the group; the lot has no id, so the server assigns one.
    /// </summary>
    Lot CreateLotForGroup(GroupControl group)
    {

        return new Lot
        {
            groupType = CatalogType.GroupFurniture,
            rootType = CatalogType.Object3D,
            size = group.Size,
            caption = group.Name
        };
    }

    /// <summary>
    /// Returns null when the object has no template for this part.
    /// </summary>
    Lot CreateLotForWallTemplate(ModificableSurfacedObject pobj, GameObject part)
    {
        string initTemplate = pobj.GetTemplateForPart(part);
        if(initTemplate == null)
        {
            return null;
        }

        // The runtime type name is stored as "ApplicableToType". The caption is the translation of
        // "obj.type." plus the part's layer name.
        string type = pobj.GetType().ToString();
        string caption = LanguageManager.GetTranslateWord(string.Format("obj.type.{0}", LayerMask.LayerToName(part.layer)));
        Lot wallTemplateLot = new Lot() { caption = caption, groupType = CatalogType.WallTemplate, rootType = CatalogType.Object3D, typeOnPlan = PlanObjectType.None };
        wallTemplateLot.Set2DModifierValues("WallTemplateData", new List<string>() { initTemplate });
        wallTemplateLot.Set2DModifierValues("ApplicableToType", new List<string>() { type });
        return wallTemplateLot;
    }

    Lot CreateLotFoRroom(Room room)
    {
        var lot = new Lot()
        {
            caption = room.roomName,
            groupType = CatalogType.TypalRoom,
            rootType = CatalogType.Object3D,
            typeOnPlan = PlanObjectType.None
        };
        // The room type id is stored as a string.
        lot.Set2DModifierValues("GetRoomTypeAsDesign", new List<string>() { room.typeId.ToString() });
        return lot;
    }

    /// <summary>
    /// New models start with import status "waiting" and a set of option modifiers that carry no
    /// values; the fast-import modifier is added only when its panel flag is on.
    /// </summary>
    Lot CreateLotForModel()
    {
        Lot lotForSave = new Lot()
        {
            caption = LanguageManager.GetTranslateWord("new model"),
            groupType = CatalogType.Furniture,
            rootType = CatalogType.Object3D,
            importStatus = "waiting"
        };
        lotForSave.Set2DModifierValues("COverFloorControl", null);
        lotForSave.Set2DModifierValues("CHeightOption", null);
        lotForSave.Set2DModifierValues("ResizeOption", null);
        lotForSave.Set2DModifierValues("RotateOption", null);
        if(HiddenControlPanel.ImportObjectFast)
        {
            lotForSave.Set2DModifierValues("ImportObjectFast", null);
        }

        return lotForSave;
    }

    /// <summary>
    /// Textures start white with unit size and are not placed on the plan.
    /// </summary>
    Lot CreateLotForTexture()
    {
        return new Lot()
        {
            caption = LanguageManager.GetTranslateWord("new texture"),
            groupType = CatalogType.Material,
            rootType = CatalogType.Material,
            typeOnPlan = PlanObjectType.None,
            color = Color.white,
            size = Vector3.one
        };
    }

    /// <summary>
    /// Copies the caption with " copy" appended, plus the type and size fields. Hashtable.Clone is
    /// shallow, so nested modifier values are shared with the source lot, and InitState then
    /// overrides the copied one.
    /// </summary>
    Lot CreatetLotForCopyLot(Lot lot, string InitState)
    {
        Lot res = new Lot()
        {
            caption = lot.caption + " copy",
            groupType = lot.groupType,
            rootType = lot.rootType,
            typeOnPlan = lot.typeOnPlan,
            size = lot.size,
        };
        res.SetModifiers(lot.HModifiers.Clone() as Hashtable);
        res.Set2DModifierValues("InitState", new List<string>() { InitState });
        return res;
    }

    /// <summary>
    /// Maps a lot type to the server's alias; every type not listed becomes "models".
    /// </summary>
    string GetLotTypeAlias(CatalogType lotType)
    {
        switch (lotType)
        {
            case CatalogType.Material:
                return "textures";
            case CatalogType.TypalRoom:
                return "designs";
            case CatalogType.GroupFurniture:
                return "lot_groups";
            default:
                return "models";
        }
    }

    /// <summary>
    /// Answers from the per-ownership cache when it can. On a miss, it sends a request and stores
    /// the reply after calling the callback.
    /// </summary>
    public IEnumerator GetOwnerInfo(string ownership, Action<Hashtable> callback, Action<string> errorCallback)
    {
        if (storeOwnershipInfo != null)
        {
            if (storeOwnershipInfo.ContainsKey(ownership))
            {
                callback?.Invoke(storeOwnershipInfo[ownership]);
                yield break;
            }
        }
        var wform = GetWForm();
        wform.Add("ownership", ownership);
        yield return BaseRequest("getownerinfo", wform, (Hashtable hdata) =>
        {
            callback?.Invoke(hdata);

            if (storeOwnershipInfo == null)
            {
                storeOwnershipInfo = new Dictionary<string, Hashtable>();
            }
            storeOwnershipInfo.Add(ownership, hdata);
        }, errorCallback);
    }
    #endregion

    #region Common
    /// <summary>
    /// Rebuilds the common category's lot list. The ids come from the "common_lots_ids" profile
    /// setting ("4,9" gives ["4","9"]), and then every user lot id not found under any top-level
    /// category is appended. InitLibrary must have run first, because it creates CommonObjects.
    /// </summary>
    public void InitCommon()
    {
        CommonObjects.lots = new List<Lot>();
        string _storedIds = ProfileManager.GetSetting("common_lots_ids", "");
        if (!string.IsNullOrEmpty(_storedIds))
        {
            string[] _arIds = _storedIds.Split(',');
            if (_arIds != null && _arIds.Length > 0)
            {
                CommonObjects.onlyThisLots = new List<string>(_arIds);
            }
        }

        // When the setting is empty, a list already held by a reused category is kept; only a null
        // list is replaced with an empty one.
        if (CommonObjects.onlyThisLots == null)
        {
            CommonObjects.onlyThisLots = new List<string>();
        }

        AddIfNotInStructure(userModels, ref CommonObjects.onlyThisLots);
        AddIfNotInStructure(userTextures, ref CommonObjects.onlyThisLots);
        AddIfNotInStructure(userLotGroups, ref CommonObjects.onlyThisLots);
        AddIfNotInStructure(userDesigns, ref CommonObjects.onlyThisLots);
    }

    private void AddIfNotInStructure(List<string> ids, ref List<string> onlyLots)
    {
        if (ids == null)
        {
            return;
        }
        foreach (string id in ids)
        {
            if (!InStruct(id))
            {
                onlyLots.Add(id);
            }
        }
    }

    /// <summary>
    /// Gathers, per top-level category, the ids that GetOnlyThisLotsIds reports into a fresh list,
    /// and stops at the first category that contains the id.
    /// </summary>
    private bool InStruct (string id)
    {
        foreach (Category cat in Library.categories)
        {
            List<string> ids = new List<string>();
            cat.GetOnlyThisLotsIds(ref ids);
            if (ids.Contains(id))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Utility
    /// <summary>
    /// An empty action gives "/libraries/", and "addcategory" gives "/libraries/addcategory/".
    /// </summary>
    string GetFullUrl(string action)
    {
        return "/" + "libraries" + (!string.IsNullOrEmpty(action) ? ("/" + action) : "") + "/";
    }

    /// <summary>
    /// Sends a request and retries only after a checksum rejection. The retry reloads the
    /// structure, puts the new checksum into the same form, and resends if the validator still
    /// passes. Network errors and other server errors stop at once, and the error callback gets the
    /// last error text.
    /// </summary>
    IEnumerator BaseRequest(string action, Dictionary<string, object> fields, Action<Hashtable> callback, 
        Action<string> errorCallback, IELibValidator validator = null, bool disableUpdateChecksum = false)
    { 
        int tryCount = 0;
        string errorText;
        do
        {
            string resp = null;
            string netErr = null;
            // `err ?? ""` makes even a null network error count as a failure, because a failure is
            // detected by netErr being non-null.
            yield return WWWHelper.WWWPop(GetFullUrl(action), fields, (string res) => { resp = res; }, (string err) => { netErr = err ?? ""; }, false, true, false);
            if (netErr != null)
            {
                errorText = netErr;
                break;
            }

            Hashtable hData;
            // A decoded reply is split into data and error text; on success the checksum is
            // refreshed unless disabled, and the callback runs.
            if (ServerErrorAnalizer.AnalizeResponse(JSON.JsonDecodeH(resp), out hData, out errorText))
            {
                if (!disableUpdateChecksum)
                {
                    UpdateChecksumFromHData(hData);
                }
                callback?.Invoke(hData);
                yield break;
            }
            else
            {
                if(errorText.Contains("Invalid checksum"))
                {
                    UpdateChecksumFromHData(hData);
                    UITHintManager.ShowHintFromTranslation("library.needupdate");
                    yield return UpdateStruct();
                    UITHintManager.ShowHintFromTranslation("library.updated");
                    // Only a form that carries a checksum key gets the new value; the same
                    // dictionary is sent again.
                    if (fields.ContainsKey("checksum"))
                    {
                        fields["checksum"] = checksum;
                    }
                    // Without a validator there is no retry. Trace: three rejections in a row
                    // raise tryCount to 1, 2 and 3, so at most three requests are sent before the
                    // error is reported.
                    if(validator != null && validator.Validate())
                    {
                        tryCount++;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }while(tryCount < 3);
        errorCallback?.Invoke(errorText);
    }

    /// <summary>
    /// Returns a new dictionary holding only the current checksum on each call; subclasses can add
    /// their own fields.
    /// </summary>
    protected virtual Dictionary<string, object> GetWForm()
    {
        Dictionary<string, object> wform = new Dictionary<string, object>
        {
            { "checksum", checksum }
        };
        return wform;
    }

    /// <summary>
    /// BaseRequest asks this, after a reload, whether retrying still makes sense.
    /// </summary>
    public interface IELibValidator
    {
        /// <summary>
        /// Проверяет корректность данных. В случае ошибки вернет false.
        /// </summary>
        bool Validate();
    }

    /// <summary>
    /// Stores the id and library when created, so after a reload it finds the category again by id.
    /// The category passed in must not be null.
    /// </summary>
    public class CategoryExistValidator : IELibValidator
    {
        string categoryId;
        Library library;
        bool checkForLots, checkForCats;
        public Category ValidateOut { get; private set; }

        public CategoryExistValidator(Category cat, bool _checkForLots = false, bool _checkForCats = false)
        {
            categoryId = cat.id;
            library = cat.Lib;
            checkForCats = _checkForCats;
            checkForLots = _checkForLots;
        }

        public bool Validate()
        {
            // ValidateOut keeps the category that was found. With checkForLots, any lots make it
            // fail; with checkForCats, any subcategories make it fail.
            ValidateOut = library.GetCategoryById(categoryId);
            if(ValidateOut == null)
            {
                return false;
            }
            if(checkForLots && ValidateOut.onlyThisLots != null && ValidateOut.onlyThisLots.Count > 0)
            {
                return false;
            }
            if(checkForCats && ValidateOut.categories != null && ValidateOut.categories.Count > 0)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Always allows a retry.
    /// </summary>
    public class TrueValidator : IELibValidator
    {
        public bool Validate()
        {
            return true;
        }
    }

    /// <summary>
    /// Passes only if every inner validator passes, stopping at the first failure; an empty array
    /// passes.
    /// </summary>
    public class ListValidator : IELibValidator
    {
        IELibValidator[] validators;
        public ListValidator(IELibValidator[] vals)
        {
            validators = vals;
        }

        public bool Validate()
        {
            foreach(IELibValidator val in validators)
            {
                if(!val.Validate())
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Cache used by GetOwnerInfo, keyed by ownership. It is created on first use and is not
    /// cleared here.
    /// </summary>
    Dictionary<string, Hashtable> storeOwnershipInfo = null;
    #endregion
}
