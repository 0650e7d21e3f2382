/*
 * Builds and drives one row of a category tree: it creates a row from a UXML template and wires
 * hover, click, drag-and-drop, rename, menu and add buttons to it. It keeps the row in step with a
 * Category by subscribing to its structure and parameter events. Init must run first, since it
 * stores the structure, subscribes through SetCategory, takes the settings and parent container,
 * and only then calls SetParams to build the visual tree. Child rows are made through the owning
 * UITCatsList and matched against the category's subcategories whenever its structure changes.
 * Rename, add, move, delete and share run as coroutines on the library's EditableLibrary and
 * report the outcome through translated hints.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UIElements;



public class CategoryBlok{

    /// <summary>
    /// Root of the instantiated template; its "Children" element holds the main elements of the
    /// child rows, and topBlok is the header that receives pointer input.
    /// </summary>
    public VisualElement main;
    public VisualElement topBlok;
    public VisualElement children;
    public VisualElement sharedIcon;
    public VisualElement teamIcon;
    public Label caption;
    

    /// <summary>
    /// After OnCategoryChange, this list is in the same order as myCat.categories, and the elements
    /// in children are sorted to match it.
    /// </summary>
    public List<CategoryBlok> childBloks = new List<CategoryBlok>();
    public CategoryBlok parentBlok;

    VisualElement activeBG;
    VisualElement catsParent;
    VisualElement botLine;
    VisualElement topLine;
    IBaseCatalogStructure myStruct;

    /// <summary>
    /// Set only when the structure passed to SetCategory is a Category; for a Library or a null
    /// structure it stays null.
    /// </summary>
    public Category myCat { get; private set; }

    bool myCatShared
    {
        get{
            return (myCat != null && myCat.shared);
        }
    }

    bool myCatIsExternal
    {
        get
        {
            return (myCat != null && myCat.IsExternal);
        }
    }

    /// <summary>
    /// Points to the list's handler, or, for the panel variant, to a lambda that passes on only
    /// Category values.
    /// </summary>
    Action<IBaseCatalogStructure> onShowCategoryLots;

    /// <summary>
    /// The order matters: isBrand and myCat must be set before SetParams, because SetParams reads
    /// both to choose icons and button visibility.
    /// </summary>
    public void Init(IBaseCatalogStructure _cat, UITCatsList _list, bool _isBrand = false)
    {
        myStruct = _cat;
        isBrand = _isBrand;

        SetCategory(_cat);

        myList = _list;
        catSettings = myList.catSettings;
        catsParent = myList.catsParent;

        onShowCategoryLots += myList.onShowCategoryLots;
        
        SetParams();
    }
    /// <summary>
    /// Panel variant: myList stays null, so dragging and dropping stop early, and only Category
    /// values reach the panel's handler.
    /// </summary>
    public void Init(IBaseCatalogStructure _cat, UITDrawingsPanel _panel)
    {
        myStruct = _cat;

        SetCategory(_cat);


        catSettings = _panel.catSettings;
        catsParent = _panel.catsParent;

        onShowCategoryLots += (IBaseCatalogStructure val) => {

            if (val is Category) _panel.onShowCategoryLots((val as Category));
        };

        SetParams();
    }

    /// <summary>
    /// Runs on parameter changes only, so it refreshes the caption and icons without rebuilding
    /// child rows.
    /// </summary>
    void OnCategoryChangeParams() 
    {
        SetCaptionFromMyCat();

        sharedIcon.SetVisible(myCatShared);
        teamIcon.SetVisible(myCatIsExternal);
    }

    /// <summary>
    /// Unsubscribes first, so the removed row stops reacting to its category's events, then takes
    /// it out of the UI, the list's registry and childBloks.
    /// </summary>
    void RemoveChildBlock(CategoryBlok childBlok)
    {
        childBlok.UnsubscribeFromCategoryChanges();
        children.Remove(childBlok.main);
        myList.RemoveBlok(childBlok, true);
        childBloks.Remove(childBlok);
    }
    /// <summary>
    /// Matches child rows to myCat.categories by id. Example: rows exist for A and B, and the
    /// categories are now B and C (C not hidden); existsBloks becomes [B, new C], A is removed, and
    /// children is sorted to B then C.
    /// </summary>
    void OnCategoryChange() 
    {
        if (myCat == null) return;

        // With no subcategories left, the row collapses and every child row is removed.
        if (myCat.categories == null || myCat.categories.Count <= 0)
        {
            ExpandChildren(false);
            // Runs backward because RemoveChildBlock shrinks childBloks while the loop walks it.
            for (int i = childBloks.Count - 1; i >= 0; i--)
            {
                RemoveChildBlock(childBloks[i]);
            }
        }
        else
        {
            List<CategoryBlok> existsBloks = new List<CategoryBlok>();

            for (int i = 0; i < myCat.categories.Count; i++)
            {
                bool isFind = false;
                for (int j = 0; j < childBloks.Count; j++)
                {
                    // A row that already exists is kept even if its category is now hidden; only
                    // new rows are filtered by the hidden flag.
                    if (childBloks[j].myCat.id.Equals(myCat.categories[i].id))
                    {
                        existsBloks.Add(childBloks[j]);
                        isFind = true;
                        break;
                    }
                }
                if (!isFind && !myCat.categories[i].hidden)
                {
                    existsBloks.Add(myList.CreateChildren(children, myCat.categories[i], this, false));
                }
            }

            // Runs backward for the same reason as above; any row whose category id no longer
            // appears is removed.
            for (int i = childBloks.Count - 1; i >= 0; i--)
            {
                if (!existsBloks.Contains(childBloks[i]))
                {
                    RemoveChildBlock(childBloks[i]);
                }
            }

            childBloks = existsBloks;
            // Sorts the elements by their position in childBloks; an element that belongs to no
            // row gets -1 and sorts first.
            children.Sort((VisualElement a, VisualElement b) => { return IndexOfVEInBloks(a).CompareTo(IndexOfVEInBloks(b)); });
        }



        sharedIcon.SetVisible(myCatShared);
        teamIcon.SetVisible(myCatIsExternal);
        
        UpdateChildren();
    }

    /// <summary>
    /// Linear search that matches by element identity and returns -1 when there is no match.
    /// </summary>
    int IndexOfVEInBloks(VisualElement el)
    {
        for(int i = 0; i < childBloks.Count; i++)
        {
            if(childBloks[i].main == el)
            {
               return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// For a Category it subscribes to both events and stores it. For anything else it unsubscribes
    /// from the current myCat but leaves myCat set.
    /// </summary>
    public void SetCategory(IBaseCatalogStructure baseStruct)
    {
        if (baseStruct != null && (baseStruct is Category))
        {
            Category cat = (baseStruct as Category);
                cat.OnCategoryChangeStructure += OnCategoryChange;
                cat.OnCategoryChangeParams += OnCategoryChangeParams;
                myCat = cat;
        }
        else
        {
            UnsubscribeFromCategoryChanges();
        }
    }

    public void UnsubscribeFromCategoryChanges()
    {
        if (myCat != null)
        {
            myCat.OnCategoryChangeStructure -= OnCategoryChange;
            myCat.OnCategoryChangeParams -= OnCategoryChangeParams;
        }
    }

    /// <summary>
    /// Looks up every part by name in the template instance, so renaming an element in the UXML
    /// breaks the matching lookup here.
    /// </summary>
    void SetParams()
    {
        VisualElement baseElement = UXMLElements.DefaultElements.categoryBlok.Instantiate();

        main = baseElement.Q<VisualElement>("RootElement");

        children = main.Q<VisualElement>("Children");

        caption = main.Q<Label>("caption");
        SetCaptionFromMyCat();

        topBlok = main.Q<VisualElement>("TopBlok");

        activeBG = topBlok.Q<VisualElement>("ActiveBG");
        topLine = topBlok.Q<VisualElement>("TopLine");
        botLine = topBlok.Q<VisualElement>("BottomLine");

        captionInput = topBlok.Q<PInputField>("CaptionInput");
        captionInput.SetValueWithoutNotify(caption.text);
        captionInput.RegisterValueChangedCallback((ChangeEvent<string> ev) => { });
        captionInput.onCancel += OnCancelRename;
        captionInput.onChange += OnNameChange;
        // Losing focus commits the typed name, so clicking away from the field ends the rename.
        captionInput.RegisterCallback((FocusOutEvent _event) => {
            OnApplyNewName(captionInput.text);
        });

        topBlok.RegisterCallback<PointerEnterEvent>(OnCaptionHover);
        topBlok.RegisterCallback<PointerLeaveEvent>((PointerLeaveEvent _event) => { OnCaptionUnhover(); });
        topBlok.RegisterCallback<PointerMoveEvent>(OnPointerMove);
        topBlok.RegisterCallback<PointerDownEvent>(OnPointerDown);

        // Share and unshare are offered only when the library allows sharing, and at most one of
        // them is non-null, chosen by the current shared state; both stay null otherwise.
        topBlok.Q<PIconButton>("MenuButton").clicked += () => {

            Action libShareAction = null;
            Action libUnshareAction = null;

            if (myCat != null && myCat.Lib != null && myCat.Lib.CanShareCategories)
            {
                if (myCatShared)
                {
                    libUnshareAction = OnUnshare;
                }
                else
                {
                    libShareAction = OnShare;
                }
            }


            catSettings.categoryMenu.ShowActions(StartRename, OnMove, OnDelete, OnClose, catSettings, libShareAction, libUnshareAction);
            Selected = true;
        };


        // The menu is hidden while a replacement is in progress.
        topBlok.Q<PIconButton>("MenuButton").visible = !catSettings.ReplacementInProgress;
        topBlok.Q<PIconButton>("AddButton").clicked += () => {

            catSettings.addToCategoryWindow.ShowWindow(
                myCat, 
                OnClose, 
                catSettings, 
                myCat.CanAddCategory && !catSettings.ReplacementInProgress,
                OnAddCategory, OnAddTextureToCat, catSettings.ReplacementInProgress, myCat.AllowAddCategoryOnThisNesetingLevel);
            Selected = true;
        };

 
        // The add button is hidden only while a replacement is in progress and the category
        // accepts neither All nor Textures types.
        if (myCat != null && myCat.TypesForUploading != Category.TypesAllowedForLoading.All && myCat.TypesForUploading != Category.TypesAllowedForLoading.Textures && catSettings.ReplacementInProgress)
        {
            topBlok.Q<PIconButton>("AddButton").visible = false;
        }
        else
        {
            topBlok.Q<PIconButton>("AddButton").visible = true;
        }

        sharedIcon = main.Q<VisualElement>("shared-icon");
        sharedIcon.SetVisible(myCatShared);

        teamIcon = main.Q<VisualElement>("team-icon");
        teamIcon.SetVisible(myCatIsExternal);

        // Clicking the icon area toggles the child container open or closed.
        main.Q<VisualElement>("icon-parent").AddManipulator(new Clickable(OnExpandClick));

        

        topBlok.Q<PIconButton>("SubmitRename").clicked += () => {
            captionInput.onSubmit?.Invoke(captionInput.value);
        };

        UpdateChildren();

        // A library with an icon URL either hides its caption and shows a large brand icon, or
        // loads the icon into the small "lib-icon" slot.
        if (myStruct != null)
        {
            if ((myStruct is Library) && !string.IsNullOrEmpty(myStruct.IconURL))
            {
                if (isBrand)
                {
                    topBlok.Q<VisualElement>("CaptionBlok").SetVisible(false);
                    SetupBrandIcon();
                    topBlok.style.paddingTop = topBlok.style.paddingBottom = 10f;
                }
                else
                {
                    CommonHelper.RunCoroutine(catSettings.SetIcon(topBlok.Q<VisualElement>("lib-icon"), myStruct.IconURL, true));
                }

            }

            // The "commonobjs" entry swaps the expand icon for the unsort icon; SetAsLast also
            // checks this id.
            if (myStruct.s_id.Equals("commonobjs"))
            {
                topBlok.Q<VisualElement>("icon-parent").SetVisible(false);
                topBlok.Q<VisualElement>("unsort-icon").SetVisible(true);
            }
        }
    }

    bool isBrand;

    /// <summary>
    /// Sizes the brand icon from the texture's aspect: scale = height / width. For 90x200, scale
    /// 0.45 gives width int(30 / 0.45) = 66. For 60x200, scale 0.3 is not above 0.3, so the
    /// template width stays. Tall images shrink, for example scale 1 gives 30, and the cap is 100.
    /// </summary>
    void SetupBrandIcon()
    {
        VisualElement brandIcon = topBlok.Q<VisualElement>("lib-icon-big");
        

        CommonHelper.RunCoroutine(LoadManager.LoadTexture(myStruct.IconURL, (Texture tex) => {
            float scale = (tex.height * 1f / tex.width);
            if (scale > 0.3f) brandIcon.style.width = (int)Mathf.Min(100, 30f/ scale);

            catSettings.SetTextureToIcon(brandIcon, tex as Texture2D);
            brandIcon.SetVisible(true);
        }, false, true, false));

        // Shows the library caption as a tooltip over the header, because the caption text itself
        // is hidden for brands.
        libIconTooltip = new UITTooltipObject(topBlok, myStruct.Caption, null, ScrollViewMode.VerticalAndHorizontal, 1, 0.5f);

    }

    void OnApplyNewName(string val)
    {
        CommonHelper.RunCoroutine(OnApplyNewNameIE(val));   
    }

    bool applyNameInProgress;

    /// <summary>
    /// The flag blocks a second apply until the next frame, so two triggers in the same frame run
    /// OnEndRename only once.
    /// </summary>
    IEnumerator OnApplyNewNameIE(string val)
    {
        if (applyNameInProgress) yield break;
        applyNameInProgress = true;

        OnEndRename(val);
        yield return null;

        applyNameInProgress = false;
    }

    UITTooltipObject libIconTooltip;

    /// <summary>
    /// Moves the "commonobjs" row to the end of its parent and reports whether it did.
    /// </summary>
    public bool SetAsLast()
    {
        if (myStruct != null && myStruct.s_id.Equals("commonobjs"))
        {
            main.BringToFront();

            return true;
        }
        return false;
    }

    /// <summary>
    /// A null texture, for example from a cancelled pick, is ignored.
    /// </summary>
    void OnAddTextureToCat(Texture2D _t)
    {
        if (_t == null) return;
        CommonHelper.RunCoroutine(UITLotsList.CreateLotFromTexture(_t, myCat));
    }

    /// <summary>
    /// Rows created with no structure, such as the temporary row from OnAddCategory, show the
    /// translated "new folder" text.
    /// </summary>
    void SetCaptionFromMyCat()
    {
        caption.text = myStruct != null ? myStruct.Caption : LanguageManager.GetTranslateWord("new folder");
    }
    public void SetInactive(bool _val)
    {
        caption.EnableInClassList("caption-inactive", _val);   
    }

    /// <summary>
    /// Uses visibility rather than display, so the expand icon keeps its space and captions stay
    /// aligned.
    /// </summary>
    public void UpdateChildren()
    {
        
        if (myStruct != null && myStruct.categories != null  && (myStruct.categories.Count > 0))
        {

            topBlok.Q<VisualElement>("expand_icon").style.visibility = Visibility.Visible;
        }
        else
        {
            topBlok.Q<VisualElement>("expand_icon").style.visibility = Visibility.Hidden;
        }
    }

    void OnPointerDown(PointerDownEvent _ev)
    {
        // Only the primary button starts a click or drag.
        if (_ev.button != 0) return;

        CommonHelper.RunCoroutine(StartDrag());
    }
        
    /// <summary>
    /// The pointer must move 5 pixels before a drag starts; releasing earlier counts as a click.
    /// Libraries, categories in non-editable libraries and panel-hosted rows never drag.
    /// </summary>
    IEnumerator StartDrag()
    {
        Vector3 startPos = Input.mousePosition;
        while ((startPos - Input.mousePosition).magnitude < 5f)
        {
            if (Input.GetMouseButtonUp(0))
            {
                OnCategoryClick();
                yield break;
            }
            yield return null;
        }

        if (myStruct != null && myStruct is Library) yield break;
        if (myCat == null || myCat != null && !myCat.Lib.IsEditable) yield break;


        if (myList == null) yield break;

        myList.StartDragCategory(true, this);
        catSettings.draggingCategory = true;

        VisualElement el = CreateCopy();
        while (Input.GetMouseButton(0))
        {
            // Turns screen coordinates (origin at bottom left) into panel coordinates (origin at
            // top left) and centres the ghost on the cursor. Example: uiScale 2, screen height
            // 1080, mouse (400, 1000) gives left 200 - w/2 and top 40 - h/2.
            el.style.left = Input.mousePosition.x / UITMain.uiScale - el.resolvedStyle.width * 0.5f;
            el.style.top = (Screen.height - Input.mousePosition.y) / UITMain.uiScale - el.resolvedStyle.height * 0.5f;
            yield return null;
        }
        OnEndDrag(el);
    }

    /// <summary>
    /// Clears the drag state and removes the ghost before checking the drop, so the ghost is not
    /// picked as a target.
    /// </summary>
    void OnEndDrag(VisualElement _el)
    {
        catSettings.draggingCategory = false;
        UITMain.MainDocumentRootVisualElement.Remove(_el);
        myList.StartDragCategory(false, this);

        CheckCategoryAfterDrag();
    }

    /// <summary>
    /// One ghost element is kept in catSettings and reused for every drag; only its caption
    /// changes.
    /// </summary>
    VisualElement CreateCopy()
    {
        if (catSettings.draggedCategory == null){
            VisualElement dragBlok = UXMLElements.DefaultElements.categoryBlokDraggedCopy.Instantiate().Q<VisualElement>("RootElement");
            dragBlok.pickingMode = PickingMode.Ignore;
            dragBlok.style.position = Position.Absolute;

            catSettings.draggedCategory = dragBlok;
        }
        catSettings.draggedCategory.Q<Label>("caption").text = myCat.Caption;
            
        UITMain.MainDocumentRootVisualElement.Add(catSettings.draggedCategory);
        return catSettings.draggedCategory;
    }

    /// <summary>
    /// Picks every element under the cursor; the first one that maps to a row is the target, and a
    /// drop outside all rows does nothing.
    /// </summary>
    void CheckCategoryAfterDrag()
    {
        if (myList == null) return;

        List<VisualElement> allPicked = new List<VisualElement>();
        Vector2 mpos = new Vector2(Input.mousePosition.x / UITMain.uiScale, (Screen.height - Input.mousePosition.y) / UITMain.uiScale);
        myList.main.panel.PickAll(mpos, allPicked);

        for (int i = 0; i < allPicked.Count; i++)
        {
            CategoryBlok cBlok = myList.FindCategoryByElemennt(allPicked[i]);

            if (cBlok != null)
            {
                MoveThisTo(cBlok, mpos);

                return;
            }
        }
    }

    /// <summary>
    /// A null target means the root level, which passes every target check; a category can't be
    /// moved into itself or into one of its own descendants.
    /// </summary>
    public bool CanDragToCategoryValidator(Category cat)
    {
        if (myCat == null || myCat.ReadOnly) return false;
        if (myCat.IsExternalInHierarchy) return false;

        if (cat != null)
        {
            if (cat.ReadOnly) return false;
            if (!cat.CanAddCategory) return false;
            if (!cat.AllowAddCategoryOnThisNesetingLevel) return false;
            if (myCat == cat) return false;
            if (myCat.IsParentFor(cat)) return false;
        }

        return true;
    }

    /// <summary>
    /// Splits the target header into zones. With a height of 40, y &gt; 30 inserts after the target
    /// as its sibling, y &lt; 10 inserts before it, and anything between moves into the target. The
    /// index starts from the target's position among its sibling elements.
    /// </summary>
    void MoveThisTo(CategoryBlok _cb, Vector2 _mPos)
    {
        int index = _cb.main.parent.IndexOf(_cb.main);
        int myIndex = main.parent.IndexOf(main);

        Category toCat = _cb.myCat;

        // The zones use this row's header height but the target's local coordinates, so they
        // assume all headers share one height.
        _mPos = _cb.topBlok.WorldToLocal(_mPos);

        bool isCommonObj = toCat.s_id.Equals("commonobjs");

        if (_mPos.y > topBlok.resolvedStyle.height * 0.75f)
        {
            // Dropping below "commonobjs" moves the category to the root level; the index is
            // decremented when it is already at the root.
            if (isCommonObj)
            {
                toCat = null;

                if(myCat.parent == null) index--;
            }
            else
            {
                if (toCat != null) toCat = toCat.parent;
                // Same parent: with siblings [A,B,C,D], dragging D (3) below A (0) gives index 1,
                // while dragging B (1) below D (3) keeps 3, because removing B shifts D down. A
                // different parent always inserts at index + 1.
                if (myCat.parent == toCat)
                {
                    if (myIndex > index) index += 1;
                }
                else index++;
            }
        }
        if (_mPos.y < topBlok.resolvedStyle.height * 0.25f)
        {
            if (toCat != null) toCat = toCat.parent;

            // Same parent: dropping above a later sibling subtracts one for the slot this row
            // frees.
            if (myCat.parent == toCat)
            {
                if(myIndex < index)index -= 1;
            }
        }

        if (!CanDragToCategoryValidator(toCat))
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
            return;
        }


        CommonHelper.RunCoroutine(myCat.Lib.EditableLibrary.MoveCategory(myCat, myCat.parent, toCat, index, (()=> {
            UITHintManager.ShowHintFromTranslation("Category movind success.");
        }), (err) => {
            UITHintManager.ShowHintFromTranslation("Category movind failed.");
        }));
    }

    /// <summary>
    /// Ignored while renaming, so clicks inside the rename field don't open the lots.
    /// </summary>
    public void OnCategoryClick()
    {
        if (renameInProgress) return;

        if (myStruct != null) onShowCategoryLots?.Invoke(myStruct);
        else onShowCategoryLots?.Invoke(myCat);

        if (myCat != null) AnalyticsManager.SendAnaliticEventsByOpen(myCat);
        else
        {
            if(myStruct!=null) AnalyticsManager.SendAnaliticEventsByOpen(myStruct);
        }
    }


    void OnExpandClick()
    {
        // Expansion is read from the children container's display style, so any value other than
        // Flex counts as collapsed.
        ExpandChildren(!(children.style.display == DisplayStyle.Flex));
    }

    bool selected_local;

    /// <summary>
    /// The highlight is stretched to the list container's width, so it spans the full row whatever
    /// the nesting depth.
    /// </summary>
    public bool Selected 
    {
        get { return selected_local; }
        set {
            selected_local = value;
            activeBG.SetVisible(value);
            if (value) activeBG.style.width = catsParent.resolvedStyle.width;
        }
    }

    public void ExpandChildren(bool _expand)
    {
        VisualElement expandIcon = main.Q<VisualElement>("expand_icon");

        if (children != null)
        {
            children.SetVisible(_expand);

            expandIcon.EnableInClassList("icon-show", !_expand);
            expandIcon.EnableInClassList("icon-hide", _expand);
        }
    }

    /// <summary>
    /// Recurses up to the root, so all ancestors open or close together.
    /// </summary>
    public void ExpandParent(bool _expand)
    {
        if (parentBlok != null)
        {
            parentBlok.ExpandChildren(_expand);
            parentBlok.ExpandParent(_expand);
        }
    }

    bool waitForExpand;

    void OnCaptionHover(PointerEnterEvent _ev)
    {
        // Action buttons appear only for editable, writable categories.
        if (myCat != null && myCat.Lib.IsEditable && !myCat.ReadOnly) {
            main.Q<VisualElement>("ActionsBlok").style.display = DisplayStyle.Flex;
             }
        activeBG.SetVisible(true);
        ChechkHoverPostition(_ev.localPosition);

        activeBG.style.width = catsParent.resolvedStyle.width;

        // During a drag, hovering for one second expands the row; OnCaptionUnhover clears
        // waitForExpand, which cancels a pending expand.
        if (catSettings.draggingCategory || (myList != null && myList.draggingElement))
        {
            waitForExpand = true;
            CommonHelper.WaitForSeconds(1f, () => {

                if (waitForExpand)
                {

                    if (catSettings.draggingCategory || (myList != null && myList.draggingElement))
                    {
                        ExpandChildren(true);
                    }
                }
                waitForExpand = false;
            });
        }
    }
    void OnCaptionUnhover()
    {
        waitForExpand = false;
        // Falls back to the Selected state, so a selected row keeps its highlight after the
        // pointer leaves.
        activeBG.SetVisible(Selected);
        main.Q<VisualElement>("ActionsBlok").style.display = DisplayStyle.None;
        botLine.visible = false;
        topLine.visible = false;
    }
    void OnPointerMove(PointerMoveEvent _ev)
    {
        ChechkHoverPostition(_ev.localPosition);
    }
    /// <summary>
    /// The zones match MoveThisTo's quarters and show the insert-before or insert-after line, but
    /// only while the list is dragging an element.
    /// </summary>
    void ChechkHoverPostition(Vector3 _pos)
    {
        if (myList == null || !myList.draggingElement) return;

        if (_pos.y > topBlok.resolvedStyle.height * 0.75f)
        {
            botLine.visible = true;
            activeBG.SetVisible(false);

            return;
        }
        if (_pos.y < topBlok.resolvedStyle.height * 0.25f)
        {
            topLine.visible = true;
            activeBG.SetVisible(false);

            return;
        }

        activeBG.SetVisible(true);
        botLine.visible = false;
        topLine.visible = false;
    }

    
    /// <summary>
    /// Refuses when the category already holds lots. Otherwise it adds a temporary child row with
    /// no category and puts it straight into rename mode; the row is discarded when the name is
    /// invalid, the edit is cancelled, or the add coroutine finishes.
    /// </summary>
    void OnAddCategory()
    {
        if (myCat.lots != null && myCat.lots.Count > 0)
        {
            UITHintManager.ShowHintFromTranslation("category has lots");
            return;
        }

        topBlok.Q<VisualElement>("expand_icon").style.visibility = Visibility.Visible;
        ExpandChildren(true);

        CategoryBlok newCatBlok = myList.CreateChildren(children, null, this, false);
        newCatBlok.OnRename(() => {
            DevDebug.Log("RENAME ADD2");

            string oldName = newCatBlok.caption.text;
            // A valid name is 1 to 64 characters; longer names get their own hint.
            if (string.IsNullOrEmpty(newCatBlok.captionInput.value) || newCatBlok.captionInput.value.Length > 64)
            {
                UITHintManager.ShowHintFromTranslation(newCatBlok.captionInput.value.Length > 64 ? "category.name.toolong" : "action is impossible");
                newCatBlok.captionInput.SetValueWithoutNotify(oldName);
                newCatBlok.caption.text = oldName;
                myList.RemoveBlok(newCatBlok);
                children.Remove(newCatBlok.main);

                return;
            }

            CommonHelper.RunCoroutine(myCat.Lib.EditableLibrary.AddCategory(newCatBlok.captionInput.value, myCat, myCat.Lib, (Category cat) =>
            {
                UITHintManager.ShowHintFromTranslation("category added");
            }, (err) =>
            {
                UITHintManager.ShowHintFromTranslation("category adding failed");

                // If the add failed and there are still no subcategories, the expand icon is
                // hidden again.
                if (myCat.categories.Count == 0)
                {
                    topBlok.Q<VisualElement>("expand_icon").style.visibility = Visibility.Hidden;
                    ExpandChildren(false);
                }
            }), ()=> {
                myList.RemoveBlok(newCatBlok);
                children.Remove(newCatBlok.main);
            });
        },
        () => {
            if (myCat.categories.Count == 0)
            {
                topBlok.Q<VisualElement>("expand_icon").style.visibility = Visibility.Hidden;
                ExpandChildren(false);
            }

            myList.RemoveBlok(newCatBlok);
            children.Remove(newCatBlok.main);
        });

    }

    /// <summary>
    /// Shows the new caption at once and restores the old one if the server edit fails.
    /// </summary>
    void StartRename()
    {
        OnRename(() => {
            DevDebug.Log("RENAME");
            
            string oldName = caption.text;
            if (string.IsNullOrEmpty(captionInput.value) || captionInput.value.Length > 64)
            {
                UITHintManager.ShowHintFromTranslation(captionInput.value.Length > 64 ? "category.name.toolong" : "action is impossible");
                captionInput.SetValueWithoutNotify(oldName);
                caption.text = oldName;
                return;
            }
            caption.text = captionInput.value;

            CommonHelper.RunCoroutine(myCat.Lib.EditableLibrary.EditCategory(myCat, captionInput.value, () =>
            {
                UITHintManager.ShowHintFromTranslation("category renamed");
                caption.text = captionInput.value;
            }, (err) =>
            {
                UITHintManager.ShowHintFromTranslation("renaming category failed");
                captionInput.SetValueWithoutNotify(oldName);
                caption.text = oldName;
            }));
        });
    }

    
    bool renameInProgress;
    UITCatalogSettings catSettings;
    UITCatsList myList;

    Action onSubmitRename;
    Action onCancelRename;

    /// <summary>
    /// Swaps the caption for the input field and stores the callbacks; OnEndRename calls the submit
    /// callback whenever the field commits.
    /// </summary>
    public void OnRename(Action _onSubmitRename, Action _onCancelRename = null)
    {
        renameInProgress = true;
        main.Q<VisualElement>("CaptionBlok").SetVisible(false);
        main.Q<VisualElement>("RenameBlok").SetVisible(true);
        captionInput.Focus();

        onSubmitRename = _onSubmitRename;
        onCancelRename = _onCancelRename;
    }


    public PInputField captionInput;

    void OnNameChange(string _val)
    {
    }

    void OnEndRename(string _val)
    {
        renameInProgress = false;
        onSubmitRename?.Invoke();

        main.Q<VisualElement>("CaptionBlok").SetVisible(true);
        main.Q<VisualElement>("RenameBlok").SetVisible(false);
    }

    /// <summary>
    /// Resets the field to the current caption and runs the cancel callback; it does not leave
    /// rename mode itself.
    /// </summary>
    void OnCancelRename()
    {
        captionInput.SetValueWithoutNotify(caption.text);
        onCancelRename?.Invoke();
    }

    void OnMove(){
    
    }

    void OnDelete()
    {
        // On success it asks the list to close any open lots view for this category; the
        // completion callback closes the category menu.
        CommonHelper.RunCoroutine(myCat.Lib.EditableLibrary.RemoveCategory(myCat, (()=> {
            UITHintManager.ShowHintFromTranslation("category deleted");
            myList.onCloseCategoryLots?.Invoke(myCat);
        }), (err) => {
            UITHintManager.ShowHintFromTranslation("delete category failed");
        }, true), () => { catSettings.categoryMenu.OnClose(); });

    }

    void OnClose()
    {
        Selected = false;
    }

    void OnShare()
    {
        // Works only for editable libraries; share errors are ignored without a hint.
        if(myCat != null && myCat.Lib != null && myCat.Lib.IsEditable)
        {
            CommonHelper.RunCoroutine(myCat.Lib.EditableLibrary.Share(null, myCat, (()=> {
                UITHintManager.ShowHintFromTranslation("category published");}), (val)=> { }));
        }
    }
    void OnUnshare()
    {
        if (myCat != null && myCat.Lib != null && myCat.Lib.IsEditable)
        {
            CommonHelper.RunCoroutine(myCat.Lib.EditableLibrary.Unshare(null, myCat, (()=> {
                UITHintManager.ShowHintFromTranslation("category unpublished");
            }), (val) => { }));
        }
    }
}
