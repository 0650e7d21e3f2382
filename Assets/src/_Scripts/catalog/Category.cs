/*
 * Models one node of a catalog tree that links back through parent and Lib. CanAddCategory treats
 * a node as holding either child categories or lots, kept in lots or, in LocalOnlyLots mode, also
 * as ids in onlyThisLots. The Hashtable constructor builds a whole subtree from decoded data, and
 * AddCategory, AddLot and the Remove methods edit it afterwards. Most structural edits end in
 * CallOnCategoryChangeStructure, which raises the event on this node and then on every ancestor.
 * Counts, preview ids and id lists are derived by walking the tree, and CatsIds and the preview
 * ids are cached after first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class Category : Optionable, IParentable, IBaseCatalogStructure
{
    public System.Action OnCategoryChangeStructure;
    public System.Action OnCategoryChangeParams;

    public string id = string.Empty;
    public string tags = string.Empty;
    public string lotsIdForDisplay = string.Empty;
    public string modifiers = string.Empty;
    public string icon = string.Empty;
    public string iconAlias = string.Empty;
    public string description = string.Empty;
    public CatalogType type = CatalogType.Object3D;
    [Obsolete("These fields are obsolete and will eventually be deleted.", true)]
    public CatalogType parentType = CatalogType.Object3D;
    public Color bgColor = Color.white;
    public bool canInstantiateLots = true;
    public List<string> filters;
    public List<string> onlyThisLots;
    Category.TypesAllowedForLoading typesForUploading;
    /// <summary>
    /// Reports None whenever the category has subcategories, so uploads are only offered on leaf
    /// categories; otherwise returns the stored value.
    /// </summary>
    public Category.TypesAllowedForLoading TypesForUploading
    {
        get
        {
            if (categories != null && categories.Count > 0)
                return Category.TypesAllowedForLoading.None;
            return typesForUploading;
        }
        set
        {
            typesForUploading = value;
        }
    }
    public enum TypesAllowedForLoading
    {
        None,
        All,
        Textures,
        ModelsAndWindows,
    }
    public enum LotStorageMode
    {
        OnServerByCategoryId,
        LocalOnlyLots,
        ByFindLotsParams,
    }
    public LotStorageMode StorageMode { get; set; }
    public FindLotsParameters findLotsParameters;

    [Obsolete("These fields are obsolete and will eventually be deleted.", true)]
    public CatalogType rootType;
    public int nestingLevel = 0;
    public bool shared = false;
    /// <summary>
    /// True if this category or any ancestor is marked shared; the check climbs parent links up to
    /// the root.
    /// </summary>
    public bool IsSharedInHierarchy
    {
        get
        {
            if (shared)
                return true;
            return parent != null ? parent.IsSharedInHierarchy : false;
        }
    }
    /// <summary>
    /// False without a Lib; otherwise the nesting level must be below the library limit, e.g. with
    /// a limit of 3 a level-2 category allows children and a level-3 one does not.
    /// </summary>
    public bool AllowAddCategoryOnThisNesetingLevel
    {
        get
        {
            if (Lib == null || nestingLevel >= Lib.AllowedNesetingLevel)
                return false;
            return true;
        }
    }
    public LotManipulation afterInitFunction;
    public LotManipulation onDragFunction;
    public LotManipulation OnEndDrag;
    public int priority = 0;
    public int lotsCount = 0;
    public bool hidden = false;

    /// <summary>
    /// A category that already has subcategories may take more; one that holds lots, directly or by
    /// id, may not, so this check keeps lots and subcategories apart. An empty category accepts
    /// either.
    /// </summary>
    public bool CanAddCategory
    {
        get
        {
            if (categories != null && categories.Count > 0)
                return true;
            if (lots != null && lots.Count > 0)
                return false;
            if (onlyThisLots != null && onlyThisLots.Count > 0)
                return false;
            return true;
        }
    }

    public bool isFav = false;
    public bool isCard = false;
    public bool isCustom = false;
    public SearchLotsParams searchLotsParams;
    public bool dontShowInRoot = false;

    public string s_id
    {
        get { return id; }
    }
    public string IconURL
    {
        get { return icon; }
    }
    /// <summary>
    /// Matches either of the two id constants declared below.
    /// </summary>
    public bool IsSavedObjectsCat { get { return id.Equals(SavedObectCatId) || id.Equals(CommonObjectCatId); } }
    public Library Lib { get; set; }
    /// <summary>
    /// Without a library, filtering counts as available and LibID falls back to 0.
    /// </summary>
    public bool FilteringAvailable { get { return Lib != null ? Lib.FilteringAvailable : true; } }
    public int LibID { get { return Lib != null ? Lib.id : 0; } }
    /// <summary>
    /// Logs, raises this node's structure event, then recurses into the parent so every ancestor's
    /// listeners hear about the change, ending at the root.
    /// </summary>
    public void CallOnCategoryChangeStructure()
    {
        Debug.Log("OnCategoryChangeStructure for " + Caption + "[" + id + "]");
        OnCategoryChangeStructure?.Invoke();
        if (parent != null)
        {
            parent.CallOnCategoryChangeStructure();
        }
    }
    public void CallOnCategoryChangeParams()
    {
        OnCategoryChangeParams?.Invoke();
    }
    public const string SavedObectCatId = "savedobjs";
    public const string CommonObjectCatId = "commonobjs";
    public List<Lot> lots { get; set; }

    private List<Lot> displayLots { get; set; }
    [HideInInspector]
    public List<Category> categories { get; set; }
    /// <summary>
    /// Builds a fresh list on each call holding only non-hidden children; returns null, not an
    /// empty list, when categories is null.
    /// </summary>
    public List<Category> unhidenCatalogs
    {
        get
        {
            if (categories == null)
                return null;
            List<Category> list = new List<Category>();
            for (int i = 0; i < categories.Count; i++)
            {
                if (!categories[i].hidden)
                    list.Add(categories[i]);
            }
            return list;
        }
    }

    private string[] catCaps = new string[]
    {
        "1", "2"
    };

    public Category parent { get; set; }
    /// <summary>
    /// CanBeSelected depends only on ReadOnly, so a writable category returns true at once; a
    /// read-only one returns true only if some descendant, searched depth-first, is writable.
    /// </summary>
    public bool HasCatalogForSelect
    {
        get
        {
            if (!CanBeSelected)
            {
                if (categories != null && categories.Count > 0)
                {
                    for (int i = 0; i < categories.Count; i++)
                    {
                        if (categories[i].CanBeSelected)
                            return true;
                        if (categories[i].HasCatalogForSelect)
                            return true;
                    }
                }
            }
            return CanBeSelected;
        }
    }
    public bool HasContentLotsOrSubcategories
    {
        get
        {
            if (categories != null && categories.Count > 0)
                return true;
            if (lots != null && lots.Count > 0)
                return true;
            if (onlyThisLots != null && onlyThisLots.Count > 0)
                return true;
            return false;
        }
    }
    public bool CanBeSelected
    {
        get
        {
            if (ReadOnly)
                return false;
            return true;
        }
    }
    private string name;
    /// <summary>
    /// The setter raises OnCategoryChangeParams; the Hashtable constructor writes the backing field
    /// directly, so no event fires during construction.
    /// </summary>
    public string Caption
    {
        get { return name; }
        set
        {
            name = value;
            OnCategoryChangeParams?.Invoke();
        }
    }
    /// <summary>
    /// Stored in the option store inherited from Optionable under "captionKey", with an empty
    /// string as default.
    /// </summary>
    public string CaptionKey
    {
        get { return GetOption("captionKey", ""); }
        set { SetOption("captionKey", value); }
    }
    /// <summary>
    /// Looks up CaptionKey with the current caption as the second argument and assigns through
    /// Caption, so the params event fires.
    /// </summary>
    public void UpdateCaptionTranslate()
    {
        Caption = LanguageManager.GetTranslateWord(CaptionKey, Caption);
    }
    public bool ReadOnly { get; set; }
    public bool IsExternal { get; set; }

    public bool IsExternalInHierarchy
    {
        get
        {
            if (IsExternal)
                return true;
            return parent != null ? parent.IsExternalInHierarchy : false;
        }
    }

    List<string> catsIds;
    /// <summary>
    /// Lazily builds and caches this id followed by every descendant id in depth-first order, e.g.
    /// parent "a" with children "b" and "c" gives [a, b, c]. Assigning any value only clears this
    /// node's cache; children keep their own cached lists, which this getter reuses.
    /// </summary>
    public List<string> CatsIds
    {
        get
        {
            if (catsIds != null)
                return catsIds;
            catsIds = new List<string>();
            catsIds.Add(this.id);
            if (categories != null)
            {
                foreach (var cat in categories)
                {
                    catsIds.AddRange(cat.CatsIds);
                }
            }
            return catsIds;
        }
        set
        {
            catsIds = null;
        }
    }

    private List<string> lotIdsForDisplay;

    /// <summary>
    /// Starts with empty lot and category lists, unlike the Hashtable constructor, which leaves
    /// categories null when the data has none.
    /// </summary>
    public Category()
    {
        lots = new List<Lot>();
        categories = new List<Category>();
    }

    /// <summary>
    /// Reads fields from a decoded key-value table and recursively builds child categories, passing
    /// this as their parent, the same library and the accumulated tags.
    /// </summary>
    public Category(System.Collections.Hashtable data, Library lib, Category parentCategory, string _tags = null)
    {
        string colorStr = CUtility.TryGetString(data, "color", "ffffff");
        // An explicitly empty color value falls back to opaque white in eight-digit form.
        if (string.IsNullOrEmpty(colorStr))
            colorStr = "ffffffff";

        this.bgColor = ColorHelper.RGBFromHex(colorStr);
        this.Lib = lib;
        this.id = CUtility.TryGetString(data, "id", "0");
        this.lotsCount = CUtility.TryGetInt(data, "lotsCount", 0);

        this.lotsIdForDisplay = CUtility.TryGetString(data, "lotsId");
        // Enum.Parse throws if the type string is not a CatalogType name.
        this.type = (CatalogType)Enum.Parse(typeof(CatalogType), CUtility.TryGetString(data, "type", "None"));
        // Tags accumulate down the tree: a parent with tags "a" and data tags "b" yields "a,b",
        // and that string becomes the prefix for its own children.
        this.tags = (string.IsNullOrEmpty(_tags) ? "" : _tags + ",") + CUtility.TryGetString(data, "tags");
        this.description = CUtility.TryGetString(data, "description");
        this.modifiers = CUtility.TryGetString(data, "modifiers");
        this.priority = CUtility.TryGetInt(data, "priority", 0);
        this.hidden = CUtility.TryGetBool(data, "hidden", false);
        this.icon = CUtility.TryGetString(data, "image");
        this.filters = new List<string>();
        lots = new List<Lot>();
        name = CUtility.TryGetString(data, "name");
        shared = CUtility.TryGetBool(data, "shared", false);
        // The filters string is split on commas and added without duplicates, so "3,5,3" gives [3,
        // 5]; "0" is passed as the default when the key is absent.
        string fText = CUtility.TryGetString(data, "filters", "0");
        string[] fs = fText.Split(',');
        if (fs.Length > 0)
        {
            for (int i = 0; i < fs.Length; i++)
            {
                FUtilities.AddIfNotContains(filters, fs[i]);
            }
        }
        else
        {
            filters.Add(fText);
        }
        this.parent = parentCategory;
        // categories keeps its current value, null here, unless the data holds a "categories"
        // array.
        System.Collections.ArrayList catArray = CUtility.TryGetValue(data, "categories", null) as System.Collections.ArrayList;

        if (catArray != null)
        {
            categories = new List<Category>();
            for (int i = 0; i < catArray.Count; i++)
            {
                var cat = new Category(catArray[i] as System.Collections.Hashtable, lib, this, this.tags);
                this.categories.Add(cat);
            }
        }
    }

    /// <summary>
    /// Removes lots the current user's catalog no longer resolves; the index is decremented after
    /// each removal so the next element is not skipped. While that catalog is not initialized the
    /// lookup returns null, so every lot is removed.
    /// </summary>
    public void CheckLots()
    {
        if (lots != null && lots.Count > 0)
        {
            for (int i = 0; i < lots.Count; i++)
            {
                Lot lot = CatalogObjectStatic.FindLotById(lots[i].id);
                if (lot == null)
                {
                    lots.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// For custom categories the own count comes from onlyThisLots in LocalOnlyLots mode, else from
    /// lots. With children, the count is rebuilt bottom-up as own count (custom only) plus the
    /// children's totals: a custom LocalOnlyLots parent with 2 ids and children of 3 and 4 ends at
    /// 9, a non-custom parent at 7. A non-custom leaf keeps the count read from data.
    /// </summary>
    public void CountLots()
    {
        if (isCustom)
        {
            if (StorageMode == LotStorageMode.LocalOnlyLots)
                lotsCount = onlyThisLots != null ? onlyThisLots.Count : 0;
            else
                lotsCount = lots.Count;
        }
        if (categories != null && categories.Count > 0)
        {
            int lotsCount = isCustom ? this.lotsCount : 0;
            for (int i = 0; i < categories.Count; i++)
            {
                categories[i].CountLots();
                lotsCount += categories[i].lotsCount;
            }
            this.lotsCount = lotsCount;
        }
    }

    public void RemoveLot(Lot lot)
    {
        if (lot == null)
            return;
        RemoveLotById(lot.id);
    }

    /// <summary>
    /// Removes each lot across the subtree without this node's per-lot event and raises one
    /// structure event at the end; child nodes still raise theirs, as described on RemoveLotById.
    /// </summary>
    public void RemoveLots(List<Lot> lots)
    {
        if (lots == null)
            return;

        foreach (Lot lot in lots)
        {
            RemoveLotById(lot.id, false);
        }
        CallOnCategoryChangeStructure();
    }

    /// <summary>
    /// Removes the first lot with this id from lots and recounts, drops the id from onlyThisLots in
    /// LocalOnlyLots mode, then repeats in every child. The child calls use the default argument,
    /// so each child raises its own structure event, which bubbles up, before this node's event.
    /// </summary>
    public void RemoveLotById(string _id, bool callOnCategoryChange = true)
    {
        if (lots != null && lots.Count > 0)
        {
            for (int i = 0; i < lots.Count; i++)
            {
                if (lots[i].id.Equals(_id))
                {
                    lots.RemoveAt(i);
                    CountLots();
                    break;
                }
            }
        }
        if (StorageMode == LotStorageMode.LocalOnlyLots)
        {
            if (onlyThisLots != null && onlyThisLots.Contains(_id))
            {
                onlyThisLots.Remove(_id);
            }
        }
        if (categories != null)
        {
            for (int i = 0; i < categories.Count; i++)
            {
                categories[i].RemoveLotById(_id);
            }
        }
        if (callOnCategoryChange)
        {
            CallOnCategoryChangeStructure();
        }
    }

    /// <summary>
    /// Appends onlyThisLots of this node and all descendants, depth-first, into ids, creating the
    /// list if it is null; duplicates are kept.
    /// </summary>
    public void GetOnlyThisLotsIds(ref List<string> ids)
    {
        if (ids == null)
            ids = new List<string>();
        if (onlyThisLots != null)
        {
            ids.AddRange(onlyThisLots);
        }
        if (categories != null)
        {
            for (int i = 0; i < categories.Count; i++)
            {
                categories[i].GetOnlyThisLotsIds(ref ids);
            }
        }
    }

    /// <summary>
    /// A node with a categories list returns the concatenation of its children's results, which is
    /// empty when that list is empty; only a node whose categories is null returns its own filters,
    /// joined into one comma-separated string.
    /// </summary>
    public List<string> GetFilters()
    {
        if (categories != null)
        {
            List<string> filters = new List<string>();
            for (int i = 0; i < categories.Count; i++)
            {
                filters.AddRange(categories[i].GetFilters());
            }
            return filters;
        }
        if (filters != null)
        {
            return new List<string>() { string.Join(',', this.filters) };
        }
        return null;
    }

    /// <summary>
    /// Depth-first search starting with this node; returns the first match, or null for no match
    /// and for a null or empty id.
    /// </summary>
    public Category FindCategory(string catId)
    {
        if (string.IsNullOrEmpty(catId))
            return null;

        if (id.Equals(catId))
            return this;

        if (categories == null || categories.Count <= 0)
            return null;
        for (int i = 0; i < categories.Count; i++)
        {
            var cat = categories[i].FindCategory(catId);
            if (cat != null)
                return cat;
        }
        return null;
    }

    /// <summary>
    /// Walks up from cat's parent and is true if this is any ancestor of cat; IsParentFor(this) is
    /// false.
    /// </summary>
    public bool IsParentFor( Category cat )
    {
        if( cat == null || cat.parent == null )
            return false;

        if (cat.parent == this)
            return true;

        return IsParentFor(cat.parent);
    }

    /// <summary>
    /// An index outside the list appends; otherwise the child is inserted at idx. The child then
    /// takes a nesting level one deeper, this as parent and this library.
    /// </summary>
    public void AddCategory(Category cat, bool callOnStructureChange = true, int idx = -1)
    {
        if (cat == null)
            return;

        if (categories == null)
            categories = new List<Category>();

        if (idx < 0 || idx >= categories.Count)
            categories.Add(cat);
        else
            categories.Insert(idx, cat);

        cat.nestingLevel = nestingLevel + 1;
        cat.parent = this;
        cat.Lib = Lib;

        if( callOnStructureChange )
          CallOnCategoryChangeStructure();
    }

    /// <summary>
    /// If idx is out of range or cat is not yet a child, cat ends up last, after any existing entry
    /// is removed; otherwise CUtility.MoveTo repositions it. parent and Lib are reassigned but
    /// nestingLevel is not changed.
    /// </summary>
    public void MoveCategory(Category cat, int idx, bool callOnStructureChange = true)
    {
        if (cat == null)
            return;

        if (categories == null)
            categories = new List<Category>();

        if (idx < 0 || idx >= categories.Count || !categories.Contains(cat))
        {
            categories.Remove(cat);
            categories.Add(cat);
        }
        else
            CUtility.MoveTo(categories, cat, idx);

        cat.parent = this;
        cat.Lib = Lib;

        if (callOnStructureChange)
            CallOnCategoryChangeStructure();
    }

    /// <summary>
    /// Searches direct children only and removes the first id match; a match on this node's own id
    /// does nothing. The structure event fires even if no child matched, and the removed child's
    /// parent link is left as it was.
    /// </summary>
    public void RemoveCategory(string catId)
    {
        if (string.IsNullOrEmpty(catId))
            return;

        if (id.Equals(catId))
            return;

        if (categories == null || categories.Count <= 0)
            return;

        for (int i = 0; i < categories.Count; i++)
        {
            if (categories[i].id.Equals(catId))
            {
                categories.RemoveAt(i);
                break;
            }
        }
        CallOnCategoryChangeStructure();
    }

    /// <summary>
    /// Acts only on a direct child; its parent link is cleared before removal so its later events
    /// no longer bubble into this node.
    /// </summary>
    public void RemoveCategory(Category cat, bool callOnChangeStructure = true)
    {
        if (cat == null)
            return;
        if (categories == null || categories.Count <= 0)
            return;
        if (!categories.Contains(cat))
            return;

        if (cat.parent == this)
            cat.parent = null;

        categories.Remove(cat);

        if (callOnChangeStructure)
            CallOnCategoryChangeStructure();
    }
    /// <summary>
    /// Builds the caption list with a leading entry followed by each child caption, starts
    /// preloading every lot, then computes preview ids and fetches their lots asynchronously.
    /// lotsForDisplay is set only once that fetch, which first waits for the user's catalog,
    /// completes.
    /// </summary>
    public void Init()
    {
        if (categories != null && categories.Count > 0)
        {
            catCaps = new string[categories.Count + 1];
            catCaps[0] = "Всё";
            for (int i = 0; i < categories.Count; i++)
            {
                catCaps[i + 1] = categories[i].Caption;
            }
        }
        else
        {
            catCaps = new string[1]
            {
                "Всё"
            };
        }
        displayLots = lots;
        if (lots != null)
        {
            for (int i = 0; i < lots.Count; i++)
            {
                CommonHelper.RunCoroutine(lots[i].Preload());
            }
        }

        GetPreviewLots();
        CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(lotIdsForDisplay, (sres) => {
            lotsForDisplay = sres.lots;
        }));
    }
    public List<Lot> lotsForDisplay;

    /// <summary>
    /// Follows parent links until it reaches a node without a parent.
    /// </summary>
    public Category GetRootCategory()
    {
        if (parent != null)
            return parent.GetRootCategory();
        return this;
    }

    /// <summary>
    /// Adds each lot without per-lot events and raises one structure event at the end.
    /// </summary>
    public void AddLots(List<Lot> _lots)
    {
        if (_lots == null)
            return;
        for (int i = 0; i < _lots.Count; i++)
        {
            AddLot(_lots[i], false, false);
        }
        CallOnCategoryChangeStructure();
    }
    /// <summary>
    /// In LocalOnlyLots mode the id goes into onlyThisLots and the object into lots, both at the
    /// front when asFirst; a repeated id is ignored and lotsCount equals the id count. Otherwise a
    /// lot with the same id is replaced in place and the method returns without counting or raising
    /// an event; a new lot increments lotsCount. Requires lots to be non-null.
    /// </summary>
    public void AddLot(Lot _l, bool asFirst = false, bool callOnCategoryChange = true)
    {
        if (_l == null)
            return;
        if (Lib != null && Lib.IsEditable)
        {
            _l.isMyLot = Lib.EditableLibrary.Ownership.Equals(_l.ownership);
        }
        if (StorageMode == LotStorageMode.LocalOnlyLots)
        {
            if (onlyThisLots == null)
                onlyThisLots = new List<string>();
            if (!onlyThisLots.Contains(_l.id))
            {
                if (asFirst) { onlyThisLots.Insert(0, _l.id); lots.Insert(0, _l); } else { onlyThisLots.Add(_l.id); lots.Add(_l); }
                lotsCount = onlyThisLots.Count;
            }
        }
        else
        {
            for (int i = 0; i < lots.Count; i++)
            {
                if (lots[i].id == _l.id)
                {
                    lots[i] = _l;
                    return;
                }
            }
            if (asFirst) lots.Insert(0, _l); else lots.Add(_l);
            lotsCount++;
        }
        if (callOnCategoryChange)
            CallOnCategoryChangeStructure();
    }

    /// <summary>
    /// Checks both loaded lots and stored ids, of this node only and not its children.
    /// </summary>
    public bool HasLot( string _lotId )
    {
        if (lots != null)
        {
            for (int i = 0; i < lots.Count; i++)
            {
                if (lots[i].id.Equals(_lotId))
                    return true;
            }
        }
        if (onlyThisLots != null && onlyThisLots.Contains(_lotId))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts one coroutine per lot without waiting for any; lots must be non-null, as in
    /// LoadSources.
    /// </summary>
    public void PreloadImages()
    {
        for (int i = 0; i < lots.Count; i++)
        {
            CommonHelper.RunCoroutine(lots[i].Preload());
        }
    }

    public void LoadSources()
    {
        for (int i = 0; i < lots.Count; i++)
        {
            CommonHelper.RunCoroutine(lots[i].LoadObjects());
        }
    }

    /// <summary>
    /// Looks only in this node's lots, not in descendants.
    /// </summary>
    public Lot GetLotById(string lotId)
    {
        if (lots == null || lots.Count <= 0)
            return null;
        for (int i = 0; i < lots.Count; i++)
        {
            if (lots[i].id.Equals(lotId))
                return lots[i];
        }
        return null;
    }

    public void UpdateLotsSizeInEDITOR()
    {
        for (int i = 0; i < lots.Count; i++)
        {
            Debug.LogError("Need add calculate size for Model");
        }
    }
    /// <summary>
    /// Cached once computed. A leaf uses its own comma list; a parent gathers each leaf's list and
    /// takes ids round-robin by position, skipping duplicates, up to four. Leaves [a,b], [c],
    /// [d,e,f] give a, c, d from position 0, then b, producing [a,c,d,b]. A leaf with no ids
    /// returns an empty list without caching it.
    /// </summary>
    public List<string> GetPreviewLots()
    {
        if (lotIdsForDisplay != null)
            return lotIdsForDisplay;
        List<string> ids = new List<string>();
        if (categories == null || categories.Count == 0)
        {
            if (string.IsNullOrEmpty(lotsIdForDisplay))
                return ids;
            string[] idsString = lotsIdForDisplay.Split(',');
            if (idsString == null || idsString.Length == 0)
                return ids;
            for (int i = 0; i < idsString.Length; i++)
            {
                ids.Add(idsString[i]);
            }
            lotIdsForDisplay = ids;
            return ids;
        }
        List<List<string>> list = new List<List<string>>();
        for (int i = 0; i < categories.Count; i++)
        {
            categories[i].GetChildPrevs(ref list);
        }
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < list.Count; j++)
            {
                if (list[j].Count > i)
                {
                    FUtilities.AddIfNotContains(ids, list[j][i]);
                    if (ids.Count == 4)
                    {
                        lotIdsForDisplay = ids;
                        return ids;
                    }
                }
            }
        }
        lotIdsForDisplay = ids;
        return ids;
    }

    /// <summary>
    /// Descends to leaves only; an intermediate category's own preview ids are ignored, and a leaf
    /// without ids adds no entry.
    /// </summary>
    void GetChildPrevs(ref List<List<string>> _list)
    {
        if (categories != null && categories.Count > 0)
        {
            for (int i = 0; i < categories.Count; i++)
            {
                categories[i].GetChildPrevs(ref _list);
            }
            return;
        }
        var item = new List<string>();
        if (string.IsNullOrEmpty(lotsIdForDisplay))
            return;
        string[] idsString = lotsIdForDisplay.Split(',');
        if (idsString == null || idsString.Length == 0)
            return;
        for (int i = 0; i < idsString.Length; i++)
        {
            item.Add(idsString[i]);
        }
        _list.Add(item);
    }

    /// <summary>
    /// Depth-first over non-hidden descendants: appends each child's lots, then recurses into it,
    /// stopping once _lots reaches count. Hidden children and their whole subtree are skipped, and
    /// _lots must be non-null.
    /// </summary>
    public void FillPrewieLots(ref List<Lot> _lots, int count)
    {
        if (categories == null)
            return;
        if (_lots.Count >= count)
            return;
        for (int i = 0; i < categories.Count; i++)
        {
            if (categories[i].hidden)
                continue;
            bool _b = false;
            if (categories[i].lots != null)
            {
                for (int j = 0; j < categories[i].lots.Count; j++)
                {
                    _lots.Add(categories[i].lots[j]);
                    if (_lots.Count >= count)
                    {
                        _b = true;
                        return;
                    }
                }
            }
            if (_b)
                return;

            categories[i].FillPrewieLots(ref _lots, count);
        }
    }

    /// <summary>
    /// Same walk without a limit: appends the lots of all non-hidden descendants, leaving out this
    /// node's own lots.
    /// </summary>
    public void FillPrewieLots(ref List<Lot> _lots)
    {
        if (categories == null)
            return;
        for (int i = 0; i < categories.Count; i++)
        {
            if (categories[i].hidden)
                continue;
            if (categories[i].lots != null)
            {
                _lots.AddRange(categories[i].lots);
            }
            categories[i].FillPrewieLots(ref _lots);
        }
    }
}
