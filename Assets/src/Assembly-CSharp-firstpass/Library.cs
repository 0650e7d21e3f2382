/*
 * Holds one catalog library: its identity, visibility and tariff limits, plus a tree of Category
 * objects, and notifies listeners through two actions. OnLibraryChangeParams fires when the
 * caption or tariff limits change. OnLibraryChangeStructure fires when categories are added, moved
 * or removed, unless the caller passes false to batch changes and later calls
 * CallOnLibraryChangeStructure. The Hashtable constructor fills fields from server data and builds
 * the top-level categories. Lookups walk the tree depth first and return the first match.
 */
using System.Collections.Generic;
using System.Collections;

[System.Serializable]
public class Library : IParentable, IBaseCatalogStructure
{
    public int id;
    public string logo;
    public string tags;

    
    public FindLotsParameters findLotsParameters;

    #region user props

    public System.Action OnLibraryChangeStructure;
    public System.Action OnLibraryChangeParams;

    private string name = "";

    /// <summary>
    /// Название
    /// </summary>
    public string Caption
    {
        get { return name; }
        set
        {
            name = value;
            OnLibraryChangeParams?.Invoke();
        }
    }

    /// <summary>
    /// id библиотеки
    /// </summary>
    public string s_id
    {
        get { return id.ToString(); }
    }

    public string IconURL
    {
        get { return logo; }
    }

    /// <summary>
    /// ссылка на дочерние категории
    /// </summary>
    public List<Category> categories { get; set; }

    /// <summary>
    /// скрыта ли библиотека
    /// </summary>
    private bool hidden;
    public bool Hidden
    {
        get
        {
            // Hidden is true when the stored flag is set or the modifiers contain
            // HiddenForNewInterface; setting false does not clear the modifier case.
            if (hidden) return true;
            if (HasModifier("HiddenForNewInterface")) return true;
            return false;
        }
        set { hidden = value; }
    }

    /// <summary>
    /// время последней модификации
    /// </summary>
    public long modified = -1;

    /// <summary>
    /// закрытый ключ библиотеки ("" - если библиотека открытая)
    /// </summary>
    public string catalogAccesKey = "";

    private List<string> catsIds;
    public List<string> CatsIds
    {
        get
        {
            // Built on first read and then cached; later changes to categories do not rebuild it.
            if (catsIds != null) return catsIds;
            catsIds = new List<string>();
            if (categories != null)
            {
                foreach (var c in categories)
                {
                    catsIds.AddRange(c.CatsIds);
                }
            }
            return catsIds;
        }
    }

    private List<string> catsFilters;
    public List<string> CatsFilters
    {
        get
        {
            // Cached like CatsIds: collected once from each top-level category's GetFilters.
            if (catsFilters != null) return catsFilters;
            catsFilters = new List<string>();
            if (categories != null)
            {
                foreach (var c in categories)
                {
                    catsFilters.AddRange(c.GetFilters());
                }
            }
            return catsFilters;
        }
    }
    #endregion

    #region tariff props
    public bool CanShareLots { get; private set; }
    public bool CanShareCategories { get; private set; }
    /// <summary>
    /// Starts at -1, so AllowAddCategoryByNesetingLevel stays false until UpdateTariffLimits passes
    /// a level of 0 or more.
    /// </summary>
    public int AllowedNesetingLevel { get; private set; } = -1;
    public bool AllowAddCategoryByNesetingLevel { get { return AllowedNesetingLevel >= 0; } }
    #endregion

    #region editable props
    public BaseLibrary EditableLibrary { get; set; }
    public bool IsEditable { get { return EditableLibrary != null; } }
    #endregion

    private string modifiers = string.Empty;

    /// <summary>
    /// Есть ли у библиотеки заданный модификатор
    /// </summary>
    /// <param name="mod"></param>
    /// <returns></returns>
    public bool HasModifier(string mod)
    {
        // Matches by substring on the raw modifiers text, so any occurrence of mod inside it
        // counts; empty or null text never matches.
        if (string.IsNullOrEmpty(modifiers)) return false;
        return modifiers.Contains(mod);
    }

    public Library() { }

    public Library(Hashtable data)
    {
        id = CUtility.TryGetInt(data, "id");
        name = CUtility.TryGetString(data, "name");
        logo = CUtility.TryGetString(data, "logo");
        hidden = CUtility.TryGetBool(data, "is_hidden");
        modifiers = CUtility.TryGetString(data, "modifiers");

        // categories stays null when the data has no categories array, and the lookups below treat
        // null as empty.
        var arCategories = CUtility.TryGetValue(data, "categories") as ArrayList;
        if (arCategories != null)
        {
            categories = new List<Category>();
            for (int i = 0; i < arCategories.Count; i++)
            {
                var cat0 = new category(arCategories[i] as Hashtable);
                cat0.lib = this;
                cat0.libName = name;
                cat0.libID = id;
                cat0.libLogo = logo;

                // Each top-level Category is built from the same hashtable entry with this library
                // and a null parent.
                categories.Add(new Category(arCategories[i] as Hashtable, this, null));
            }
        }
    }

    /// <summary>
    /// Задаёт название библиотеки
    /// </summary>
    /// <param name="_name"></param>
    public void SetName(string _name)
    {
        Caption = _name;
        OnLibraryChangeParams?.Invoke();
    }

    /// <summary>
    /// Выставляет параметры для работы с тарифами
    /// </summary>
    /// <param name="canShareCategories"></param>
    /// <param name="canShareLots"></param>
    /// <param name="allowedNesetingLevel"></param>
    public void UpdateTariffLimits(bool canShareCategories, bool canShareLots, int allowedNesetingLevel)
    {
        CanShareCategories = canShareCategories;
        CanShareLots = canShareLots;
        AllowedNesetingLevel = allowedNesetingLevel;
        // Listeners are told only after all three limits are stored, so they see a consistent set.
        OnLibraryChangeParams?.Invoke();
    }

    /// <summary>
    /// Фильтровать ли категории по типу вывода плана (цвет)
    /// </summary>
    public bool FilteringAvailable { get; set; } = true;

    /// <summary>
    /// Ищет категорию, в которой находится заданный лот
    /// </summary>
    /// <param name="l"></param>
    /// <returns></returns>
    public Category GetCategoryContainsLot(Lot l)
    {
        if (categories == null) return null;
        foreach (var cat in categories)
        {
            var found = GetCategoryContainsLot(l, cat);
            if (found != null) return found;
        }
        return null;
    }

    private Category GetCategoryContainsLot(Lot l, Category cat)
    {
        // The category itself is checked before its children, so a lot listed at several levels
        // resolves to the highest, earliest one; recursion stops at the first hit.
        if (cat.onlyThisLots != null && cat.onlyThisLots.Contains(l.id)) return cat;
        if (cat.categories == null) return null;

        foreach (var child in cat.categories)
        {
            var found = GetCategoryContainsLot(l, child);
            if (found != null) return found;
        }
        return null;
    }

    public Category GetCategoryById(string id)
    {
        return GetCategoryById(id, categories);
    }

    private Category GetCategoryById(string id, List<Category> cats)
    {
        if (cats == null) return null;

        foreach (var cat in cats)
        {
            // Pre-order search: a parent whose id matches is returned before its subtree is
            // visited.
            if (cat.id.Equals(id))
                return cat;

            var found = GetCategoryById(id, cat.categories);
            if (found != null) return found;
        }

        return null;
    }

    /// <summary>
    /// Добавляет категорию в конкретную библиотеку
    /// </summary>
    /// <param name="cat"></param>
    /// <param name="callOnStructureChange"></param>
    /// <param name="idx"></param>
    public void AddCategory(Category cat, bool callOnStructureChange = true, int idx = -1)
    {
        if (cat == null) return;
        if (categories == null) categories = new List<Category>();

        //пресеты вставляем перед пустой категорией
        int countPrC = 0;
        // Only the last two entries are checked, so countPrC is 0, 1 or 2, and new categories go
        // in front of that read-only tail.
        if (categories.Count > 0 && categories[categories.Count - 1].ReadOnly) countPrC++;
        if (categories.Count > 1 && categories[categories.Count - 2].ReadOnly) countPrC++;

        if (countPrC == 0)
        {
            if (idx < 0 || idx >= categories.Count)//добавляем в конец
            {
                categories.Add(cat);
            }
            else //добавляем в нужный индекс
            {
                categories.Insert(idx, cat);
            }
        }
        else
        {
            // Worked example: [A, B, P1, P2] with P1 and P2 read-only gives countPrC 2. An idx of
            // -1 inserts at 4 - 2 = 2, giving [A, B, cat, P1, P2], while an idx of 1 inserts at 1.
            // An idx inside the tail, such as 3, counts as out of range and also lands at 2.
            if (idx < 0 || idx >= categories.Count - countPrC)
            {
                categories.Insert(categories.Count - countPrC, cat);
            }
            else
            {
                categories.Insert(idx, cat);
            }
        }

        // A category added directly to the library is top level, so its nesting level is reset to
        // 0; SetLibraryToAllCats then points it and every descendant at this library.
        cat.nestingLevel = 0;
        SetLibraryToAllCats(cat);
        if (callOnStructureChange) CallOnLibraryChangeStructure();
    }

    public void CallOnLibraryChangeStructure()
    {
        OnLibraryChangeStructure?.Invoke();
    }

    private void SetLibraryToAllCats(Category cat)
    {
        // Recursive, so every node of an added subtree gets the same Lib.
        cat.Lib = this;
        if (cat.categories == null) return;
        foreach (var c in cat.categories)
        {
            SetLibraryToAllCats(c);
        }
    }

    /// <summary>
    /// Перемещает категорию на новый индекс в списке категорий библиотеки
    /// </summary>
    /// <param name="cat"></param>
    /// <param name="idx"></param>
    public void MoveCategory(Category cat, int idx, bool callOnStructureChange = true)
    {
        if (cat == null) return;
        if (categories == null) categories = new List<Category>();

        // An out-of-range idx, or a category not yet in the list, means append; Remove does
        // nothing when the category is absent, so a foreign category is added at the end.
        if (idx < 0 || idx >= categories.Count || !categories.Contains(cat))//добавляем в конец
        {
            categories.Remove(cat);
            categories.Add(cat);
        }
        else //перемещаем элемент в заданый индекс
        {
            CUtility.MoveTo(categories, cat, idx);
        }
        // Unlike AddCategory, only the moved category gets Lib; its children and nesting level are
        // left as they are.
        cat.Lib = this;

        if (callOnStructureChange) CallOnLibraryChangeStructure();
    }

    /// <summary>
    /// Убирает категорию из библиотеки
    /// </summary>
    /// <param name="cat"></param>
    /// <param name="callOnChangeStructure"></param>
    public void RemoveCategory(Category cat, bool callOnChangeStructure = true)
    {
        if (cat == null || categories == null || !categories.Contains(cat)) return;
        // The removed category keeps its Lib reference.
        categories.Remove(cat);
        if (callOnChangeStructure) CallOnLibraryChangeStructure();
    }
}
