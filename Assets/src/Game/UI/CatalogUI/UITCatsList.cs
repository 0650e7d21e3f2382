/*
 * Builds and maintains a tree of CategoryBlok elements for one library, for one category, or for
 * all brand libraries, and maps each blok to the structure it shows in categoryButtons. ShowLibs,
 * ShowLib and ShowCat each renew childBloks and that map, build bloks recursively with
 * CreateChildren, and then reselect lastOpenedCat, which onShowCategoryLots updates on every open.
 * For an editable library it listens for structure and parameter changes: it adds, removes and
 * reorders top-level bloks without rebuilding the rest, and it drives the add-category button and
 * its lock overlay. At the start of a drag it dims the categories that the dragged item's
 * validator rejects.
 */
using System;
using System.Collections.Generic;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class UITCatsList : UIRoot
{
    public Library myLib;
    public Category myCat;
    public ScrollView myScroll;
    public List<IBaseCatalogStructure> myLibs;
    bool expanded = false;
    public VisualElement catsParent;

    PIconButton expandButton;
    PIconButton addCatButton;
    VisualElement lockAddButton;
    /// <summary>
    /// Holds every created blok, at every depth, together with its library or category. Selection,
    /// expand-all, lookup and drag code walk its keys, while childBloks holds only the top level.
    /// </summary>
    Dictionary<CategoryBlok, IBaseCatalogStructure> categoryButtons;
    public IBaseCatalogStructure lastOpenedCat;

    List<CategoryBlok> childBloks;
    public System.Action<IBaseCatalogStructure> onShowCategoryLots, onCloseCategoryLots;
    public bool draggingElement = false;
    /// <summary>
    /// Starts true, becomes false when ShowLibs runs, and becomes true again only when Reset clears
    /// a built tree.
    /// </summary>
    public bool NeedRebuildLib { get; private set; } = true;
    public override void Init(VisualTreeAsset _myAsset, UITCatalogSettings _catSettings)
    {
        base.Init(_myAsset, _catSettings);
        // Both handlers run on every category open. The first marks only the opened blok as
        // selected, and the second remembers the category so rebuilds can reopen it.
        onShowCategoryLots += CheckSelectedCatColor;
        onShowCategoryLots += (c) => { lastOpenedCat = c; };
        myScroll = main.Q<ScrollView>();
        catsParent = main.Q<VisualElement>("CategoryListRoot");
        expandButton = main.Q<PIconButton>("expand-all-cats-button");
        if (expandButton != null)
        {
            expandButton.clicked += ExpandAll;
            new UITTooltipObject(expandButton, "collapse/expand", null, ScrollViewMode.VerticalAndHorizontal);
        }
        addCatButton = main.Q<PIconButton>("add-category-button");
        // The invisible locked overlay sits inside the add button and is shown only when the
        // library forbids more nesting. Clicks then reach OnClickLockedButton instead of adding a
        // category.
        lockAddButton = LockedElementManager.GetLockedElementByType(LockedElementManager.LockedElementType.invisible).Instantiate().Q<VisualElement>("RootPanel");
        lockAddButton.SetVisible(false);
        lockAddButton.AddManipulator(new Clickable(OnClickLockedButton));
        addCatButton.Add(lockAddButton);

        Label capt = main.Q<VisualElement>("PanelCaptionBlok").Q<Label>();
        if (capt != null)
            UITTranslationsManager.BindLabel(capt, "category structure");
    }
    /// <summary>
    /// Turns each brand library from GetBrandsLibs into a top-level blok flagged as a brand, hides
    /// the add button, and reopens the last category. On null or empty input it returns with the
    /// collections emptied and NeedRebuildLib already false.
    /// </summary>
    public void ShowLibs()
    {
        childBloks = new List<CategoryBlok>();
        categoryButtons = new Dictionary<CategoryBlok, IBaseCatalogStructure>();
        NeedRebuildLib = false;
        List<Library> libs = catSettings.GetBrandsLibs();
        if (libs == null || libs.Count == 0)
            return;
        List<IBaseCatalogStructure> catsList = new List<IBaseCatalogStructure>();
        for (int i = 0; i < libs.Count; i++)
        {
            catsList.AddIfNotContains(libs[i]);
        }

        if (addCatButton != null)
            addCatButton.SetVisible(false);

        foreach (IBaseCatalogStructure lib in catsList)
        {
            childBloks.AddIfNotNull(CreateChildren(catsParent, lib, null, true));
        }
        FindAndShowCategory(lastOpenedCat);
    }

    public void ShowLib(Library _lib, bool reset = false)
    {
        if (reset)
            Reset();
        childBloks = new List<CategoryBlok>();
        categoryButtons = new Dictionary<CategoryBlok, IBaseCatalogStructure>();
        myLib = _lib;
        myCat = null;
        if (addCatButton != null)
        {
            if (myLib.IsEditable)
            {
                addCatButton.SetVisible(!catSettings.ReplacementInProgress);
                CheckEmptyLibInfo();
                // Assigned with = rather than +=, so this replaces any handler set earlier instead
                // of stacking a second one.
                addCatButton.clicked = AddCategoryToLib;
                // Subscribes on each ShowLib of an editable library. Structure changes arrive in
                // OnLibraryChange and parameter changes in OnLibraryChangeParams.
                myLib.OnLibraryChangeStructure += OnLibraryChange;
                myLib.OnLibraryChangeParams += OnLibraryChangeParams;
                CheckLockAddButton();
            }
            else
                addCatButton.SetVisible(false);

        }
        if (myLib.categories == null || myLib.categories.Count == 0)
            return;
        foreach (Category cat in myLib.categories)
        {
            if (!cat.hidden)
                childBloks.AddIfNotNull(CreateChildren(catsParent, cat));
        }
        FindAndShowCategory(lastOpenedCat);
    }

    /// <summary>
    /// Shows a category's visible subcategories as top-level bloks. myLib is set to null, so the
    /// add button, library events and drag dimming take no part here.
    /// </summary>
    public void ShowCat(Category _cat, bool reset = false)
    {
        if (reset)
            Reset();
        childBloks = new List<CategoryBlok>();
        categoryButtons = new Dictionary<CategoryBlok, IBaseCatalogStructure>();
        myCat = _cat;
        myLib = null;
        catsParent = main.Q<VisualElement>("CategoryListRoot");
        if (myCat.categories == null || myCat.categories.Count == 0)
            return;
        foreach (Category cat in myCat.categories)
        {
            if (!cat.hidden)
                childBloks.AddIfNotNull(CreateChildren(catsParent, cat));
        }

        FindAndShowCategory(lastOpenedCat);
    }
    void OnClickLockedButton()
    {
        AnalyticsManager.CustomEvent("project_event", "locked_feature", UGlobalParameters.ProjectId, "locked.addingfolders", "feature_click");
        UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, "locked.addingfolders");
    }
    /// <summary>
    /// When nothing was ever shown (childBloks is null), only myCat and myLib are cleared and
    /// NeedRebuildLib stays as it was. Otherwise the visuals and both collections are cleared.
    /// </summary>
    public void Reset()
    {
        myCat = null;
        myLib = null;
        if (childBloks == null)
            return;
        catsParent.Clear();
        childBloks = new List<CategoryBlok>();
        categoryButtons = new Dictionary<CategoryBlok, IBaseCatalogStructure>();
        NeedRebuildLib = true;
    }
    void CheckEmptyLibInfo()
    {
        if (myLib.categories == null || myLib.categories.Count == 0)
            main.Q<VisualElement>("EmptyLibInfo").SetVisible(true);
    }
    public override void Show(VisualElement _root)
    {
        base.Show(_root);
        catSettings.currentCatsList = this;
        FindAndShowCategory(lastOpenedCat);
    }
    /// <summary>
    /// Recursive. It creates and registers a blok, builds its visible child categories into
    /// cb.children with this blok as their parent, and then attaches the blok to _parent. A null
    /// _cat, used for a new unsaved category, gives a blok with no children. Each call makes a new
    /// blok, so the dictionary keys never collide.
    /// </summary>
    public CategoryBlok CreateChildren(VisualElement _parent, IBaseCatalogStructure _cat, CategoryBlok _parentBlok = null, bool _isBarnd = false)
    {
        CategoryBlok cb = new CategoryBlok();
        cb.Init(_cat, this, _isBarnd);
        cb.parentBlok = _parentBlok;
        categoryButtons.Add(cb, _cat);

        if (_cat == null || _cat.categories == null || _cat.categories.Count == 0)
        {
            _parent.Add(cb.main);
            return cb;
        }
        foreach (Category cat in _cat.categories)
        {
            if (!cat.hidden)
                cb.childBloks.Add(CreateChildren(cb.children, cat, cb));
        }
        _parent.Add(cb.main);
        return cb;
    }
    void CheckLockAddButton()
    {
        if (myLib != null)
            lockAddButton.SetVisible(!myLib.AllowAddCategoryByNesetingLevel);
        else
            lockAddButton.SetVisible(false);
    }
    void OnLibraryChangeParams()
    {
        CheckLockAddButton();
    }
    /// <summary>
    /// Reconciles top-level bloks with myLib.categories. Existing bloks are reused by matching id,
    /// and visible new categories get new bloks. Bloks whose category is gone are detached and
    /// unregistered along with their descendants. For example, bloks A and B with categories B and
    /// C give the list [B, new C], and A is removed.
    /// </summary>
    void OnLibraryChange()
    {
        if (myLib == null)
            return;
        List<CategoryBlok> newChildBloks = new List<CategoryBlok>();
        for (int i = 0; i < myLib.categories.Count; i++)
        {
            bool exists = false;
            for (int j = 0; j < childBloks.Count; j++)
            {
                if (childBloks[j].myCat.id.Equals(myLib.categories[i].id))
                {
                    newChildBloks.Add(childBloks[j]);
                    exists = true;
                    break;
                }
            }
            if (!exists && !myLib.categories[i].hidden)
                newChildBloks.Add(CreateChildren(catsParent, myLib.categories[i]));
        }
        for (int j = 0; j < childBloks.Count; j++)
        {
            if (!newChildBloks.Contains(childBloks[j]))
            {
                catsParent.Remove(childBloks[j].main);
                RemoveBlok(childBloks[j], true);
            }

        }
        childBloks = newChildBloks;

        // Reorders catsParent to follow the new childBloks order. Any child that is not a
        // top-level blok gets -1 and so sorts before all bloks.
        catsParent.Sort((a, b) => IndexOfVEInBloks(a).CompareTo(IndexOfVEInBloks(b)));

    }
    int IndexOfVEInBloks(VisualElement el)
    {
        for (int i = 0; i < childBloks.Count; i++)
        {
            if (childBloks[i].main == el)
                return i;
        }
        return -1;
    }
    /// <summary>
    /// Stops at the first top-level blok whose SetAsLast returns true.
    /// </summary>
    void SetUnsortedBlokAsLast()
    {
        if (childBloks == null)
            return;
        for (int i = 0; i < childBloks.Count; i++)
        {
            if (childBloks[i].SetAsLast())
                return;
        }
    }
    /// <summary>
    /// Adds a temporary blok with no category, which is kept out of childBloks, and opens rename on
    /// it. An empty name, or one longer than 64 characters, shows a hint and removes the temporary
    /// blok; for example, a name of 65 characters shows category.name.toolong. Otherwise
    /// AddCategory runs as a coroutine, and the action passed after it removes the temporary blok.
    /// Cancelling the rename also removes it.
    /// </summary>
    void AddCategoryToLib()
    {
        if (!myLib.AllowAddCategoryByNesetingLevel)
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
            return;
        }
        CategoryBlok newCatBlok = CreateChildren(catsParent, null);
        CheckEmptyLibInfo();
        SetUnsortedBlokAsLast();
        newCatBlok.OnRename(() =>
        {
            string oldCatName = newCatBlok.caption.text;
            if (string.IsNullOrEmpty(newCatBlok.captionInput.value) || (newCatBlok.captionInput.value.Length > 64))
            {
                UITHintManager.ShowHintFromTranslation(newCatBlok.captionInput.value.Length > 64 ? "category.name.toolong" : "action is impossible");
                newCatBlok.captionInput.SetValueWithoutNotify(oldCatName);
                newCatBlok.caption.text = oldCatName;
                catsParent.Remove(newCatBlok.main);
                categoryButtons.Remove(newCatBlok);
            }
            else
            {
                CommonHelper.RunCoroutine(myLib.EditableLibrary.AddCategory(newCatBlok.captionInput.value, null, myLib,
                (cat) =>
                {
                    UITHintManager.ShowHintFromTranslation("category added");
                },
                (err) =>
                {
                    UITHintManager.ShowHintFromTranslation("category adding failed");
                }, null, null), () =>
            {
                catsParent.Remove(newCatBlok.main);
                categoryButtons.Remove(newCatBlok);
            });
            }
        }, () =>
        {
            catsParent.Remove(newCatBlok.main);
            categoryButtons.Remove(newCatBlok);
        });
    }
    /// <summary>
    /// Toggles one shared flag, so a click expands or collapses every blok at every depth
    /// regardless of each blok's own state.
    /// </summary>
    void ExpandAll()
    {
        expanded = !expanded;
        foreach (CategoryBlok cb in categoryButtons.Keys)
        {
            cb.ExpandChildren(expanded);
        }
        AnalitycsSender.AddAction("uicatalog.expandstructure", expanded.ToString());
    }

    /// <summary>
    /// Passing null deselects every blok, which Hide relies on.
    /// </summary>
    void CheckSelectedCatColor(IBaseCatalogStructure _cat)
    {
        if (categoryButtons == null || categoryButtons.Count == 0)
            return;
        foreach (CategoryBlok cb in categoryButtons.Keys)
        {
            cb.Selected = categoryButtons[cb] == _cat;
        }
    }
    /// <summary>
    /// Removes entries from the map only; the caller must detach the visual element itself.
    /// </summary>
    public void RemoveBlok(CategoryBlok _blok, bool _includeChildren = false)
    {
        if (_includeChildren)
            for (int i = 0; i < _blok.childBloks.Count; i++)
            {
                RemoveBlok(_blok.childBloks[i], true);
            }
        categoryButtons.Remove(_blok);
    }
    public override void Hide()
    {
        base.Hide();
        CheckSelectedCatColor(null);
        catSettings.currentCatsList = null;
    }
    public CategoryBlok FindCategoryByElemennt(VisualElement _el)
    {
        if (categoryButtons == null || _el == null)
            return null;
        foreach (CategoryBlok cb in categoryButtons.Keys)
        {
            if (cb.topBlok == _el)
                return cb;
        }
        return null;
    }
    public void StartDragCategory(bool _drag, CategoryBlok cb)
    {
        if (_drag)
            OnStartDragCategoryBlok(cb);
        else
            OnEndDragCategoryBlok(cb);
    }
    public void FindAndShowCategory(IBaseCatalogStructure _cat)
    {
        if (_cat == null)
            return;
        FindAndShowCategory(_cat.s_id);
    }
    /// <summary>
    /// The first blok whose structure's s_id matches wins. Its parents are expanded and its click
    /// handler opens it, which also runs onShowCategoryLots. Scrolling waits one frame so that
    /// worldBound reflects the new layout.
    /// </summary>
    public void FindAndShowCategory(string _cat)
    {
        if (string.IsNullOrEmpty(_cat))
            return;
        CategoryBlok selectedBlok = null;
        foreach (CategoryBlok cb in categoryButtons.Keys)
        {
            if (categoryButtons[cb].s_id.Equals(_cat))
            {
                selectedBlok = cb;
                break;
            }
        }
        if (selectedBlok != null)
        {
            selectedBlok.ExpandParent(true);
            selectedBlok.OnCategoryClick();
            CommonHelper.WaitForFrame(() =>
            {
                ScrollToSelected(selectedBlok);
            });
        }
    }
    /// <summary>
    /// Does nothing if the blok already overlaps the viewport. Otherwise the blok's top lands half
    /// a view height below the viewport's top. For example, with the view at y=100 and height 400
    /// and the blok at y=700, offset.y -= 100 - 700 + 200, so the offset grows by 400 and the blok
    /// ends 200 below the top.
    /// </summary>
    void ScrollToSelected(CategoryBlok blok)
    {
        if (myScroll.worldBound.Overlaps(blok.main.worldBound))
            return;
        Vector2 scrollOffset = myScroll.scrollOffset;
        scrollOffset.y -= myScroll.worldBound.y - blok.main.worldBound.y + myScroll.worldBound.height * 0.5f;
        myScroll.scrollOffset = scrollOffset;
    }
    public void OnStartDragElement(UITLotElement _le)
    {
        OnStartDragLotElementOrCategoryBlok(_le.CanDragToCategoryValidator);
    }

    void OnStartDragCategoryBlok(CategoryBlok _cb)
    {
        OnStartDragLotElementOrCategoryBlok(_cb.CanDragToCategoryValidator);
    }

    /// <summary>
    /// Dimming applies only while an editable library is shown. Each structure is cast to Category,
    /// so a library entry passes null to the validator.
    /// </summary>
    void OnStartDragLotElementOrCategoryBlok(Func<Category, bool> toCategoryValidator)
    {
        draggingElement = true;
        if (myLib != null && myLib.IsEditable && toCategoryValidator != null)
        {
            foreach (CategoryBlok cb in categoryButtons.Keys)
            {
                cb.SetInactive(!toCategoryValidator(categoryButtons[cb] as Category));
            }
        }
    }
    /// <summary>
    /// Reactivates all bloks under the same editable-library condition as at drag start; _le is not
    /// read, which lets OnEndDragCategoryBlok pass null.
    /// </summary>
    public void OnEndDragElement(UITLotElement _le)
    {
        draggingElement = false;
        if (myLib != null && myLib.IsEditable)
            foreach (CategoryBlok cb in categoryButtons.Keys)
                cb.SetInactive(false);
    }

    void OnEndDragCategoryBlok(CategoryBlok _cb)
    {
        OnEndDragElement(null);
    }
}
