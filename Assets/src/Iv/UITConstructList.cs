/*
 * Builds the construction panel of the catalog: five wall-construction mode buttons, a button that
 * loads a plan as a substrate, and one block of draggable lot buttons per subcategory. Init must
 * run before ShowCategory, because the category blocks are added under the lots root that Init
 * looks up. Mode buttons are keyed 0–4 by the value passed to URGui.handler.OnConstructModeChange.
 * UpdateSelectedMode is registered with MouseModeManager and highlights the button whose key
 * matches URGui.currentConstructMode. Each ConstructCategory fetches its lots asynchronously, and
 * a left press on a lot button starts a coroutine that moves a floating icon until the mouse is
 * released or the lot dragger reports it is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

///<summary> Панель с функциями конструктора и конструкциями </summary>
public class UITConstructList : UIRoot
{
    /// <summary>
    /// Container for the category blocks built in ShowCategory; it stays null until Init runs.
    /// </summary>
    private VisualElement lotsParent;

    public Category myCat;
    private List<ConstructCategory> categories;
    /// <summary>
    /// Maps a construct-mode index (0 center, 1 edge, 2 room, 3 drywall, 4 balcony) to its button,
    /// so UpdateSelectedMode can compare keys with URGui.currentConstructMode.
    /// </summary>
    private Dictionary<int, VisualElement> mouseModeButtons;
    private bool inited;

    public override void Init(VisualTreeAsset _myAsset, UITCatalogSettings _catSettings)
    {
        // A second Init returns here, so the MouseModeManager delegate and the click handlers are
        // registered only once.
        if (inited)
        {
            return;
        }

        base.Init(_myAsset, _catSettings);

        lotsParent = main.Q<VisualElement>("LotsListRoot");
        
        UpdateTranslations();
        SetButtons();
        
        MouseModeManager.AddDelegate(UpdateSelectedMode);
        // Applies the current mode at once, so the buttons show the right selection before the
        // first mode change. UpdateSelectedMode ignores the second argument.
        UpdateSelectedMode(MouseModeManager.currentMode, MouseMode.SelectAndMove);

        inited = true;
        
        // The handler looks up the about button again with ?. and passes it as the anchor for the
        // info banner shown by alias.
        main
            .Q<VisualElement>("SubstrateBlok")
            .Q<PIconButton>("AboutButton").clicked += () => ReleaseNoteManager.handler.ShowInfoBanneraByAlias("substrate", main.Q<VisualElement>("SubstrateBlok")?.Q<PIconButton>("AboutButton"));
        
        main
            .Q<VisualElement>("StaticBlok")
            .Q<PIconButton>("AboutButton").clicked += () => ReleaseNoteManager.handler.ShowInfoBanneraByAlias("info.wallsConstruction", main.Q<VisualElement>("StaticBlok")?.Q<PIconButton>("AboutButton"));
    }

    private void UpdateTranslations()
    {
        // The `is { }` pattern binds the caption only when it is found, so a missing caption label
        // is skipped instead of dereferenced.
        if (main.Q<VisualElement>("SubstrateBlok").Q<Label>("caption") is { } substrateLabel)
        {
            UITTranslationsManager.BindLabel(substrateLabel, "create by substrate");
        }
        
        if (main.Q<VisualElement>("StaticBlok").Q<Label>("caption") is { } staticBlock)
        {
            UITTranslationsManager.BindLabel(staticBlock, "wall construction modes");
        }
    }
    
    /// <summary>
    /// Each mode button sends an analytics action and then calls OnConstructClick with its index.
    /// That same index is the button's key in mouseModeButtons, which is what lets
    /// UpdateSelectedMode find it.
    /// </summary>
    private void SetButtons()
    {
        mouseModeButtons = new();

        VisualElement staticBlock = main.Q<VisualElement>("StaticBlok");

        VisualElement btn = staticBlock.Q<VisualElement>("build-center");
        btn.AddManipulator(new Clickable(() =>
        {
            AnalitycsSender.AddAction("uicatalog.constructbycenter");
            OnConstructClick(0);
        }));
        UITTranslationsManager.BindLabel(btn.Q<Label>(), "on center");
        new UITTooltipObject(btn, null, helperKey: "helper-constructbycenter");
        mouseModeButtons.Add(0, btn);

        btn = staticBlock.Q<VisualElement>("build-edge");
        btn.AddManipulator(new Clickable(() =>
        {
            AnalitycsSender.AddAction("uicatalog.constructbyedge");
            OnConstructClick(1);
        }));
        UITTranslationsManager.BindLabel(btn.Q<Label>(), "on edge");
        new UITTooltipObject(btn, null, helperKey: "helper-constructbyedge", helperWindowAlign: ScrollViewMode.Horizontal, sizeScaleForShift: 1);
        mouseModeButtons.Add(1, btn);

        btn = staticBlock.Q<VisualElement>("build-room");
        btn.AddManipulator(new Clickable(() =>
        {
            AnalitycsSender.AddAction("uicatalog.constructbyroom");
            OnConstructClick(2);
        }));
        UITTranslationsManager.BindLabel(btn.Q<Label>(), "by room");
        new UITTooltipObject(btn, null, helperKey: "helper-constructbyroom");
        mouseModeButtons.Add(2, btn);

        btn = staticBlock.Q<VisualElement>("build-drywall");
        btn.AddManipulator(new Clickable(() =>
        {
            AnalitycsSender.AddAction("uicatalog.constructdrywall");
            OnConstructClick(3);
        }));
        UITTranslationsManager.BindLabel(btn.Q<Label>(), "drywall", false, true);
        new UITTooltipObject(btn, null, helperKey: "helper-constructdrywall", helperWindowAlign: ScrollViewMode.Horizontal, sizeScaleForShift: 1);
        mouseModeButtons.Add(3, btn);

        btn = staticBlock.Q<VisualElement>("build-balcony");
        btn.AddManipulator(new Clickable(() =>
        {
            AnalitycsSender.AddAction("uicatalog.constructglazing");
            OnConstructClick(4);
        }));
        UITTranslationsManager.BindLabel(btn.Q<Label>(), "balcony");
        new UITTooltipObject(btn, null, helperKey: "helper-constructbalcony");
        mouseModeButtons.Add(4, btn);

        VisualElement substrateBlock = main.Q<VisualElement>("SubstrateBlok");
        // The substrate button is not put into mouseModeButtons, so UpdateSelectedMode never
        // highlights it.
        btn = substrateBlock.Q<VisualElement>("substrateButton");
        btn.AddManipulator(new Clickable(() =>
        {
            // In 3D the loader is not started and no analytics action is sent; the 2D-only warning
            // is shown instead.
            if (URGui.in3D)
            {
                Show2dWarning();
                return;
            }
            AnalitycsSender.AddAction("uicatalog.showsubstratemenu");
            URGui.handler.StartSubstrateLoader();
        }));
        UITTranslationsManager.BindLabel(btn.Q<Label>(), "load plan as substrate");
        new UITTooltipObject(btn, null, helperKey: "helper-showsubstratemenu", helperWindowAlign: ScrollViewMode.Horizontal, sizeScaleForShift: 1);
    }

    /// <summary>
    /// Construct modes can only be changed in 2D. In 3D the warning is shown and the current mode
    /// stays as it is.
    /// </summary>
    private void OnConstructClick(int val)
    {
        if (URGui.in3D)
        {
            Show2dWarning();
            return;
        }
        URGui.handler.OnConstructModeChange(val);
    }

    public void Show2dWarning()
    {
        // One balloon callback does nothing and the other calls URGui.handler.OnPlanToggleClick.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon
        (
            LanguageManager.GetTranslateWord("warning"),
            LanguageManager.GetTranslateWord("187_object_only_2d"),
            () => { },
            () => URGui.handler.OnPlanToggleClick(),
            true
        );
    }

    /// <summary>
    /// Runs on every mouse-mode change. A button gets the selected class only when the new mode is
    /// Creator and its key equals URGui.currentConstructMode; every other button gets the plain
    /// class. For example, in Creator mode with currentConstructMode 2, the room button is selected
    /// and the other four are plain. Before SetButtons has run, the method returns early.
    /// </summary>
    private void UpdateSelectedMode(MouseMode newMM, MouseMode oldMM)
    {
        if (mouseModeButtons == null)
        {
            return;
        }
        
        foreach (int key in mouseModeButtons.Keys)
        {
            if (newMM == MouseMode.Creator && key == URGui.currentConstructMode)
            {
                mouseModeButtons[key].AddToClassList("constructButton_selected");
                mouseModeButtons[key].RemoveFromClassList("constructButton");
            }
            else
            {
                mouseModeButtons[key].AddToClassList("constructButton");
                mouseModeButtons[key].RemoveFromClassList("constructButton_selected");
            }
        }
    }
    /// <summary>
    /// The category is stored even when it has no subcategories; in that case no blocks are built.
    /// </summary>
    public void ShowCategory(Category _cat)
    {
        myCat = _cat;
        if (myCat.categories == null || myCat.categories.Count == 0)
        {
            return;
        }

        categories = new List<ConstructCategory>();
        foreach (Category cat in myCat.categories)
        {
            // Creates one block per subcategory, and each block appends itself under lotsParent in
            // subcategory order.
            ConstructCategory _cc = new ConstructCategory();
            _cc.Init(this, lotsParent, cat);
            categories.Add(_cc);
        }
    }
}

///<summary> Класс одной категории строительных объектов </summary> 
class ConstructCategory
{
    private VisualElement myParent;
    private VisualElement buttonsParent;

    private VisualElement main;

    private Category myCat;
    private UITConstructList myList;

    /// <summary>
    /// Pairs each lot with its button element. GetButtonByVisualElement searches this list to find
    /// the lot behind a pressed button.
    /// </summary>
    private List<ConstructLotButton> lotButtons;

    private UITCatalogSettings catSettings;
    
    public void Init(UITConstructList _list, VisualElement _parent, Category cat)
    {
        myParent = _parent;
        myCat = cat;
        myList = _list;

        catSettings = myList.catSettings;

        lotButtons = new List<ConstructLotButton>();

        VisualTreeAsset asset = UXMLElements.DefaultElements.construcButtonsBlok;
        main = asset.Instantiate().Q<VisualElement>("RootPanel");

        buttonsParent = main.Q<VisualElement>("ButtonsBlok");
        SetCatName();

        // Keeps the caption in step with later changes to the category's parameters.
        myCat.OnCategoryChangeParams += SetCatName;

        // The block is attached before its lots load, so the caption shows first and the buttons
        // appear once the search returns.
        myParent.Add(main);

        LoadLots();
    }

    private void SetCatName()
    {
        main.Q<Label>("caption").text = myCat.Caption;
    }

    private void LoadLots()
    {
        // The lot search runs as a coroutine. Buttons are created only for a non-null, non-empty
        // result; otherwise the block keeps just its caption.
        CommonHelper.RunCoroutine(myList.catSettings.userObject.CatalogObject.FindLotsByCategory(myCat, (SearchLotsResult res) =>
        {
            if (res.lots != null && res.lots.Count > 0)
            {
                CreateLots(res.lots);
            }
        }));
    }

    void CreateLots(List<Lot> _lots)
    {
        VisualTreeAsset asset = UXMLElements.DefaultElements.constructButtonInCat;
        foreach (Lot l in _lots)
        {
            VisualElement button = asset.Instantiate().Q<VisualElement>("RootPanel");
            lotButtons.Add(new ConstructLotButton(button, l));
            buttonsParent.Add(button);

            // Only the left mouse button starts a drag; presses with other buttons are ignored.
            button.RegisterCallback<PointerDownEvent>(ev =>
            {
                if (ev.button == (int)MouseButton.LeftMouse)
                {
                    OnPointerDown(button, ev);
                }
            });

            // For categories with the non_colored_preview modifier, the default button style class
            // is swapped for its colored variant.
            if (myCat.modifiers.Contains("non_colored_preview"))
            {
                button.EnableInClassList("defaultLotButtonStyle", false);
                button.EnableInClassList("defaultLotButtonStyleColored", true);
            }
        }
    }

    /// <summary>
    /// Linear search by element equality. Returns null when the element belongs to no lot button of
    /// this category.
    /// </summary>
    ConstructLotButton GetButtonByVisualElement(VisualElement el)
    {
        foreach (ConstructLotButton c in lotButtons)
        {
            if (c.UI.Equals(el))
            {
                return c;
            }
        }
        return null;
    }

    void OnPointerDown(VisualElement _button, PointerDownEvent _ev)
    {
        ConstructLotButton b = GetButtonByVisualElement(_button);
        if (b == null)
        {
            return;
        }

        // Drag subtracts delta from the cursor position; zeroing it places the icon's top-left
        // corner on the pointer.
        delta = Vector2.zero;

        // Creates a floating copy of the button's icon in the main document root, sized by the UI
        // scale.
        VisualElement dragEl = UITLotElement.GetDraggetLotElementInstance(_button.Q<VisualElement>("icon"), UITMain.MainDocumentRootVisualElement, UITMain.uiScale, ColorHelper.RGBFromHex("292929"));
        CommonHelper.RunCoroutine(Drag(dragEl, b.Lot));
    }

    private Vector2 delta = 5 * Vector2.one;

    /// <summary>
    /// Starts UITLotDragger.DragLot in parallel. It receives a callback that sets stopDrag and a
    /// predicate that is true while the pointer is outside the catalog. Each frame while the left
    /// button is held, the icon follows the cursor. The loop ends on release or on stopDrag, and
    /// then the icon is removed.
    /// </summary>
    IEnumerator Drag(VisualElement _el, Lot myLot)
    {
        bool stopDrag = false;
        CommonHelper.RunCoroutine
        (
            UITLotDragger.DragLot
            (
                myLot,
                () => stopDrag = true,
                () => !UITCatalogController.MouseOverCatalog
            )
        );

        while (Input.GetMouseButton(0))
        {
            _el.style.left = Input.mousePosition.x / UITMain.uiScale - delta.x;
            // Input's origin is bottom-left and the UI's is top-left, so Y is flipped before
            // dividing by the UI scale. For example, with a screen height of 1080, a mouse y of
            // 1000 and a scale of 2: (1080 − 1000) / 2 = 40.
            _el.style.top = (Screen.height - Input.mousePosition.y) / UITMain.uiScale - delta.y;

            if (stopDrag)
            {
                break;
            }

            yield return null;
        }
        OnPointerUp(_el);
    }

    void OnPointerUp(VisualElement _el)
    {
        UITMain.MainDocumentRootVisualElement.Remove(_el);
    }

    /// <summary>
    /// Binds one lot to its button element and redraws the caption and preview whenever the lot
    /// reports a change.
    /// </summary>
    private class ConstructLotButton
    {
        VisualElement _el;
        Lot _lot;

        public VisualElement UI => _el;
        public Lot Lot => _lot;

        public ConstructLotButton(VisualElement el, Lot l)
        {
            _lot = l;
            _el = el;

            _lot.OnLotChange += OnLotChange;

            UpdateUI();
        }

        public void OnLotChange(bool upd2D,bool upd3D)
        {
            UpdateUI();
        }

        void UpdateUI()
        {
            // A caption made only of this blank character hides the label instead of showing it.
            if (_lot.caption.Equals("⠀"))
            {
                _el.Q<Label>().SetVisible(false);
            }
            else
            {
                _el.Q<Label>().text = _lot.caption;
            }
            SetLotImage(_el, _lot);
        }

        void SetLotImage(VisualElement _main, Lot l)
        {
            // Preview size is 46 scaled by the global UI scale; a scale of 1.5 gives 69. The same
            // size is used both to load and to fetch the image.
            int size = (int)(46 * GLobalUI.GlobalUIScale);
            //тут загружается картинка в превью
            CommonHelper.RunCoroutine(l.LoadPreviewImage(size), () =>
            {
                // The icon background changes only when a preview image exists for this size.
                if (l.GetPreviewImage(size) != null)
                {
                    _main.Q<VisualElement>("icon").style.backgroundImage = l.GetPreviewImage(size) as Texture2D;
                }
            });
        }
    }


}
