/*
 * Builds the drawing-tools panel and the tree of drawing categories. Init wires each static tool
 * button to start a drawing mode in DrawingManager, and ShowCat builds nested CategoryBlok
 * elements from a category's subcategories. A tool click sends an analytics action and then either
 * starts the tool or, outside 2D, shows a warning that offers to switch to the plan view. Each
 * tool button also listens to DrawingManager.CurrentDrawingTypeChange, so it is highlighted only
 * while the reported type number is its own. Category selection reaches CheckSelectedCatColor
 * through onShowCategoryLots, and both it and ExpandAll iterate the block dictionary that ShowCat
 * creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Панель "Чертежи"
/// </summary>
public class UITDrawingsPanel : UIRoot
{
    /// <summary>
    /// Основная категория - Чертежи
    /// </summary>
    public Category myCat;
    
    /// <summary>
    /// Элемент списка категорий для этой панели
    /// </summary>
    public VisualElement catsParent;
    /// <summary>
    /// Holds every block created by CreateChildren, at any depth, keyed to its category; ShowCat
    /// replaces it with a new dictionary on each call.
    /// </summary>
    private Dictionary<CategoryBlok, Category> categoryButtons;
    private PIconButton expandButton;
    /// <summary>
    /// Init adds CheckSelectedCatColor to this action, so whichever category is passed here becomes
    /// the highlighted block.
    /// </summary>
    public Action<Category> onShowCategoryLots;

    /// <summary>
    /// Flipped by every ExpandAll call; it starts false, so the first ShowCat expands all blocks
    /// and a later call collapses them again.
    /// </summary>
    private bool expanded;//развернуты ли все категории

    public override void Init(VisualTreeAsset _myAsset, UITCatalogSettings _catSettings)
    {
        base.Init(_myAsset, _catSettings);

        onShowCategoryLots += CheckSelectedCatColor;
        catsParent = main.Q<VisualElement>("CategoryListRoot");
        expandButton = main.Q<PIconButton>("expand-all-cats-button");
        // Closing the panel clears DrawingManager.Drawing.
        onClose += () => { DrawingManager.Drawing = false; };

        // The expand-all button may be absent from the layout; in that case only ShowCat calls
        // ExpandAll.
        if (expandButton != null)
        {
            expandButton.clicked += ExpandAll;
        }

        AddButtonsFunctions();
        
        UITTranslationsManager.BindLabel(main.Q<VisualElement>("StaticBlok").Q<Label>("caption"), "tools");
    }

    private void AddButtonsFunctions()
    {
        // The tool buttons below all sit inside StaticBlok. Each follows one pattern: a click
        // handler, a translated label, a tooltip, and a highlight hook tied to a drawing-type
        // number from 1 to 7.
        VisualElement butParent = main.Q<VisualElement>("StaticBlok");
        //линии размеров
        VisualElement but = butParent.Q<VisualElement>("DimLine");
        if (but != null)
        {
            but.AddManipulator(new Clickable(() =>
            {
                // The analytics action is sent before the 2D check, so a click is recorded even
                // when the tool does not start.
                AnalitycsSender.AddAction("uicatalog.adddimensionline","",true);
                if (Show2dWarning()) return;
                DrawingManager.StartAddDimensionLine();
            }));
        }

        UITTranslationsManager.BindLabel(but.Q<Label>(), "measure");
        UITTooltipObject tooltip = new UITTooltipObject(but, null, "helper-adddimensionline", ScrollViewMode.Horizontal, 3f);

        DrawingManager.CurrentDrawingTypeChange += (val) =>
        {
            // The button is looked up again by name on each change. The selected class is on only
            // when the type equals 1, so switching to another tool clears this highlight.
            butParent.Q<VisualElement>("DimLine").EnableInClassList("constructButton_selected", val == 1);
        };

        //полилинии
        but = butParent.Q<VisualElement>("PolyLine");
        if (but != null)
        {
            but.AddManipulator(new Clickable(() =>
            {
                AnalitycsSender.AddAction("uicatalog.addpolygonalline","",true);
                if (Show2dWarning()) return;
                DrawingManager.StartAddPolygonalLine();
            }));
        }
        UITTranslationsManager.BindLabel(but.Q<Label>(), "line");
        tooltip = new UITTooltipObject(but, null, "helper-addpolygonalline", ScrollViewMode.Horizontal, 1f);
        DrawingManager.CurrentDrawingTypeChange += (val) =>
        {
            // Highlighted only for drawing type 2.
            butParent.Q<VisualElement>("PolyLine").EnableInClassList("constructButton_selected", val == 2);
        };

        //фигура
        but = butParent.Q<VisualElement>("Figure");
        if (but != null)
        {
            but.AddManipulator(new Clickable(() =>
            {
                AnalitycsSender.AddAction("uicatalog.addfigure","",true);
                if (Show2dWarning()) return;
                DrawingManager.StartAddFigure2D();
            }));
        }
        UITTranslationsManager.BindLabel(but.Q<Label>(), "shape");
        tooltip = new UITTooltipObject(but, null, "helper-addfigure", ScrollViewMode.Horizontal, 3f);
        DrawingManager.CurrentDrawingTypeChange += (val) =>
        {
            // Highlighted only for drawing type 3.
            butParent.Q<VisualElement>("Figure").EnableInClassList("constructButton_selected", val == 3);
        };

        //текстовая выноска
        but = butParent.Q<VisualElement>("NoteObject");
        if (but != null)
        {
            but.AddManipulator(new Clickable(() =>
            {
                AnalitycsSender.AddAction("uicatalog.addcallout","",true);
                if (Show2dWarning()) return;
                DrawingManager.StartAddNoteObject();
            }));
        }
        UITTranslationsManager.BindLabel(but.Q<Label>(), "callout");
        tooltip = new UITTooltipObject(but, null, "helper-addcallout", ScrollViewMode.Horizontal, 1f);
        DrawingManager.CurrentDrawingTypeChange += (val) =>
        {
            // Highlighted only for drawing type 4.
            butParent.Q<VisualElement>("NoteObject").EnableInClassList("constructButton_selected", val == 4);
        };

        //текст
        but = butParent.Q<VisualElement>("LabelDrawing");
        if (but != null)
        {
            but.AddManipulator(new Clickable(() =>
            {
                AnalitycsSender.AddAction("uicatalog.addlabel","",true);
                if (Show2dWarning()) return;
                DrawingManager.StartAddLabel();
            }));
        }
        UITTranslationsManager.BindLabel(but.Q<Label>(), "47_text");
        tooltip = new UITTooltipObject(but, null, "helper-addlabel", ScrollViewMode.Horizontal, 3f);
        DrawingManager.CurrentDrawingTypeChange += (val) =>
        {
            // Highlighted only for drawing type 5.
            butParent.Q<VisualElement>("LabelDrawing").EnableInClassList("constructButton_selected", val == 5);
        };

        //таблица
        but = butParent.Q<VisualElement>("Table");
        if (but != null)
        {
            but.AddManipulator(new Clickable(() =>
            {
                AnalitycsSender.AddAction("uicatalog.addtable","",true);
                if (Show2dWarning()) return;
                DrawingManager.StartAddTable();
            }));
        }
        UITTranslationsManager.BindLabel(but.Q<Label>(), "table");
        tooltip = new UITTooltipObject(but, null, "helper-addtable", ScrollViewMode.Horizontal, 1f);
        DrawingManager.CurrentDrawingTypeChange += (val) =>
        {
            // Highlighted only for drawing type 6.
            butParent.Q<VisualElement>("Table").EnableInClassList("constructButton_selected", val == 6);
        };
        // Besides the usual wiring, the table button is registered with LockedElementManager under
        // the table-adding keys and a bottom-centre diamond marker.
        LockedElementManager.BindElement(but, LockedElementManager.LockedElementType.diamondBottomCenter,
            "editor.addingtable","locked.addingtable");

        //изображение
        but = butParent.Q<VisualElement>("Texture");
        if (but != null)
        {
            but.AddManipulator(new Clickable(() =>
            {
                AnalitycsSender.AddAction("uicatalog.addfigure","",true);
                if (Show2dWarning()) return;
                DrawingManager.StartAddUserTexture();
            }));
        }
        UITTranslationsManager.BindLabel(but.Q<Label>(), "image");
        tooltip = new UITTooltipObject(but, null, "helper-image", ScrollViewMode.Horizontal, 3f);
        DrawingManager.CurrentDrawingTypeChange += (val) =>
        {
            // Highlighted only for drawing type 7.
            butParent.Q<VisualElement>("Texture").EnableInClassList("constructButton_selected", val == 7);
        };
        // Registers the image button with LockedElementManager in the same way as the table
        // button.
        LockedElementManager.BindElement(but, LockedElementManager.LockedElementType.diamondBottomCenter,
            "editor.imageDrawing","locked.imageDrawing");

        //инфо
        PIconButton aboutButton = butParent.Q<VisualElement>("StaticBlok").Q<PIconButton>("AboutButton");
        // The handler looks up AboutButton again with a null-conditional and passes it to the
        // banner as its anchor element.
        aboutButton.clicked += () =>
        {
            ReleaseNoteManager.handler.ShowInfoBanneraByAlias("info.drawings",
                butParent.Q<VisualElement>("StaticBlok")?.Q<PIconButton>("AboutButton"));
        };
    }

    /// <summary>
    /// Returns false in 2D, so the caller goes on to start the tool. Otherwise it shows a
    /// translated warning balloon whose second callback toggles the plan view, and returns true so
    /// the caller returns without starting anything.
    /// </summary>
    bool Show2dWarning()
    {
        if (URGui.in2D) return false;

        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"), LanguageManager.GetTranslateWord("187_object_only_2d"), () => { }, () =>
        {
            URGui.handler.OnPlanToggleClick();
        });

        return true;
    }

    /// <summary>
    /// Builds one block recursively and registers it before its children. A leaf is added straight
    /// to _parent. Otherwise each subcategory is built into myBlok.children with its parentBlok set
    /// to this block, and only then is myBlok added to _parent. For example, a category with two
    /// leaf subcategories adds three entries to categoryButtons.
    /// </summary>
    public CategoryBlok CreateChildren(VisualElement _parent, Category _cat)
    {
        CategoryBlok myBlok = new CategoryBlok();
        myBlok.Init(_cat, this);
        categoryButtons.Add(myBlok, _cat);

        if (_cat.categories == null || _cat.categories.Count == 0)
        {
            _parent.Add(myBlok.main);
            return myBlok;
        }
        
        foreach (Category cat in _cat.categories)
        {
            CreateChildren(myBlok.children, cat).parentBlok = myBlok;
        }
        _parent.Add(myBlok.main);

        return myBlok;
    }

    /// <summary>
    /// Creates a new block dictionary and builds one top-level block per subcategory under
    /// CategoryListRoot.
    /// </summary>
    public void ShowCat(Category _cat)
    {
        categoryButtons = new Dictionary<CategoryBlok, Category>();
        myCat = _cat;

        catsParent = main.Q<VisualElement>("CategoryListRoot");
        // With no subcategories the method returns here, before ExpandAll, the caption update and
        // the change subscription.
        if (myCat.categories == null || myCat.categories.Count == 0) return;
        foreach (Category cat in myCat.categories)
        {
            CreateChildren(catsParent, cat);
        }
        ExpandAll();

        // Keeps the caption in step with later changes to the category's parameters.
        myCat.OnCategoryChangeParams += SetCatCaption;
        SetCatCaption();
    }

    private void SetCatCaption()
    {
        catsParent.Q<VisualElement>("CategoryListCaption").Q<Label>().text = myCat.Caption;
    }

    private void CheckSelectedCatColor(Category _cat)
    {
        if (categoryButtons == null || categoryButtons.Count == 0) return;
        foreach (KeyValuePair<CategoryBlok,Category> kvp in categoryButtons)
        {
            // The casts to object force a reference comparison, so only the block whose category
            // is the same instance is selected. Passing null deselects every block whose category
            // is not null.
            kvp.Key.Selected = ((object)kvp.Value == (object)_cat);
        }
    }

    private void ExpandAll()
    {
        expanded = !expanded;

        foreach (CategoryBlok blok in categoryButtons.Keys)
        {
            blok.ExpandChildren(expanded);
        }
    }

    public override void Hide()
    {
        base.Hide();
        // Passing null clears the highlight on every block when the panel hides.
        CheckSelectedCatColor(null);
    }
}
