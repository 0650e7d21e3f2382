/*
 * Drives the catalog side panel: a left category bar, a categories panel and a lots panel that sit
 * inside one content root. Init wires every element and callback, and must run before anything
 * else, because all other methods use the shared settings object and the queried elements. Clicks
 * on libraries, brands, fresh items, search or replacement requests close or reuse panels, then
 * draw a cached or newly built list into one of the two content panels. Each per-library,
 * per-category and per-lot-list view is built once and kept in a dictionary, and the other lists
 * are created lazily on the settings object. ChangeCategory tracks which category or library is
 * shown, so that caption updates follow it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITCatalogController : IScreenAreaWindow
{
	/// <summary>
	/// Set only by the mouse enter and leave callbacks registered on the content root in Init, so
	/// it reports whether the pointer is over the catalog content.
	/// </summary>
	public static bool MouseOverCatalog { get; private set; }

	public UITContentPanel catsContentPanel;
	public UITContentPanel lotsContentPanel;

	public UITCatalogSettings mySettings;
	public bool Inited;
	private VisualElement catalogContentParent;
	private VisualElement captionBlok;
	private VisualElement searchBlok;

	private VisualElement main;
	/// <summary>
	/// Caches the category list built for each library, so reopening a library reuses its list.
	/// </summary>
	private Dictionary<Library, UITCatsList> libContainers;
	/// <summary>
	/// Values are UIRoot because a cached entry can be a construction list, a drawings panel or a
	/// plain category list, depending on the category's modifiers.
	/// </summary>
	private Dictionary<Category, UIRoot> catsLists;
	/// <summary>
	/// Keys can be a Library or a Category; both lot views share this cache.
	/// </summary>
	private Dictionary<IBaseCatalogStructure, UITLotsList> lotsLists;

	private VisualElement materialsRepl;
	private VisualElement userTextureRepl;
	private VisualElement replBlok;
	private VisualElement replSearchBlok;

	private UITScreenAreaController _leftScreenAreaController;

	/// <summary>
	/// Created once and calls OnCurrentProjectChange when the current project changes.
	/// </summary>
	private ProjectEventsSubscriber flatSubscriber;

	public void HideWindow()
	{
		HideContent();
	}

	public void Init(UserObject _user, UITScreenAreaController leftScreenAreaController)
	{
		// An uninitialized catalog is only logged; setup continues anyway.
		if (!_user.CatalogInitialized)
		{
			Debug.LogError("UserObject.CatalogObject not initialized.");
		}

		_leftScreenAreaController = leftScreenAreaController;
		_leftScreenAreaController.RegistryWindow(this);

		// The settings object is the state shared with every list and panel, so it is built and
		// initialized before any list receives it.
		mySettings = new UITCatalogSettings
		{
			userObject = _user
		};
		mySettings.Init();
		mySettings.moveLotToCat += MoveLotToCat;
		mySettings.onUpdateCatLots += UpdateCatLots;
		// Id of the library that OpenCat treats as the main catalog; 0 when the option is absent.
		mySettings.mainLibId = mySettings.userObject.CatalogObject.Options.GetOption("catalog.mainLibrary", 0);
		main = UITMain.MainDocumentRootVisualElement.Q<VisualElement>("CatalogParent");

		libContainers = new Dictionary<Library, UITCatsList>();
		catsLists = new Dictionary<Category, UIRoot>();
		lotsLists = new Dictionary<IBaseCatalogStructure, UITLotsList>();

		// The content root must exist before InitSharedSearch and the queries below, which all
		// search inside it.
		catalogContentParent = UXMLElements.DefaultElements.catalogContentParent.Instantiate().Q<VisualElement>("RootPanel");
		mySettings.catalogContentParent = catalogContentParent;
		PIconButton close_main = catalogContentParent.Q<PIconButton>("close-main");
		if (close_main != null)
		{
			close_main.clicked += () =>
			{
				SendClosePanelAnalitycs();
				HideContent();
			};
		}

		// Drawing either panel unhides the content root and hides the other windows of the left
		// screen area; only the categories panel also reacts to closing.
		catsContentPanel = new UITContentPanel();
		catsContentPanel.myRoot = catalogContentParent.Q<VisualElement>("LeftPanel");
		catsContentPanel.onDrawPanel += OnDrawContent;
		catsContentPanel.onClosePanel += OnCloseContent;

		lotsContentPanel = new UITContentPanel();
		lotsContentPanel.myRoot = catalogContentParent.Q<VisualElement>("RightPanel");
		lotsContentPanel.onDrawPanel += OnDrawContent;
		// The lots panel starts at the narrow width; OnExpandPanel toggles it between the narrow
		// and wide widths.
		lotsContentPanel.myRoot.style.width = mySettings.thinList;

		InitSharedSearch();

		captionBlok = catalogContentParent.Q<VisualElement>("captionBlok");

		searchBlok = catalogContentParent.Q<VisualElement>("searchBlok");

		replSearchBlok = catalogContentParent.Q<VisualElement>("ReplParent");
		mySettings.replSearchInput = replSearchBlok.Q<PInputField>();
		UITTranslationsManager.BindLabel(mySettings.replSearchInput.placeHolder, "85_search");

		mySettings.searchInput = searchBlok.Q<PInputField>();
		PIconButton resetSearch = searchBlok.Q<PIconButton>("resetSearchButton");
		resetSearch.SetVisible(false);
		resetSearch.clicked += () =>
		{
			AnalitycsSender.AddAction("uicatalog.resetsearch", "");
			mySettings.searchInput.Reset();
		};
		// The reset button is visible only while the search field holds text.
		mySettings.searchInput.onChange += (val) =>
		{
			resetSearch.SetVisible(!string.IsNullOrEmpty(mySettings.searchInput.value));
		};
		UITTranslationsManager.BindLabel(mySettings.searchInput.placeHolder, "85_search");
		UITTranslationsManager.BindLabel(mySettings.searchInput.Q<Label>("placeHolder"), "85_search");

		mySettings.leftCatPanel.Init(OnLibClick, ShowOnlyCategory, OnOpenLiveSearch, OnShowBrands, mySettings, leftScreenAreaController, ShowSharedLib, OnShowFreshLib);
		main.Add(mySettings.leftCatPanel.main);

		catalogContentParent.style.display = DisplayStyle.None;
		main.Add(catalogContentParent);
		catalogContentParent.Q<PIconButton>("expand-button").clicked += OnExpandPanel;

		// Switching team closes all catalog content.
		mySettings.userObject.OnChangeTeam += (int id) =>
		{
			HideContent();
		};

		replBlok = catalogContentParent.Q<VisualElement>("replacementToggles");
		materialsRepl = replBlok.Q<VisualElement>("Materials");
		userTextureRepl = replBlok.Q<VisualElement>("UserTextures");

		// The two replacement toggles act as a pair: each click makes its own element active,
		// deactivates the other, and then OnReplSwitch reads which one is active.
		materialsRepl.AddManipulator(new Clickable(() =>
		{
			materialsRepl.AddToClassList("replace-cat-toggle-active");
			materialsRepl.RemoveFromClassList("replace-cat-toggle");
			userTextureRepl.AddToClassList("replace-cat-toggle");
			userTextureRepl.RemoveFromClassList("replace-cat-toggle-active");
			OnReplSwitch();
		}));

		userTextureRepl.AddManipulator(new Clickable(() =>
		{
			materialsRepl.RemoveFromClassList("replace-cat-toggle-active");
			materialsRepl.AddToClassList("replace-cat-toggle");
			userTextureRepl.RemoveFromClassList("replace-cat-toggle");
			userTextureRepl.AddToClassList("replace-cat-toggle-active");

			OnReplSwitch();
		}));
		catalogContentParent.RegisterCallback<MouseEnterEvent>((ev) => { MouseOverCatalog = true; });
		catalogContentParent.RegisterCallback<MouseLeaveEvent>((ev) => { MouseOverCatalog = false; });

		mySettings.catParentIcon = catalogContentParent.Q<VisualElement>("cat-parent-icon");

		UITTranslationsManager.BindLabel(materialsRepl.Q<Label>(), "materials");
		UITTranslationsManager.BindLabel(userTextureRepl.Q<Label>(), "my catalog");

		// The subscriber is created only once, but Subscribe runs on every Init call.
		if (flatSubscriber == null)
			flatSubscriber = new ProjectEventsSubscriber(OnCurrentProjectChange, null, null, null, null, null);
		flatSubscriber.Subscribe();

		// Set last, so WaitForInit only releases after the whole setup.
		Inited = true;
	}

	private void InitSharedSearch()
	{
		// Submitting searches the shared library, and cancelling searches with an empty string.
		mySettings.sharedSearchInput = catalogContentParent.Q<VisualElement>("SharedParent").Q<PInputField>();
		mySettings.sharedSearchInput.onSubmit += OnSearchShared;
		mySettings.sharedSearchInput.onCancel += () => { OnSearchShared(string.Empty); };
		PIconButton resetSearch = mySettings.sharedSearchInput.Q<PIconButton>("resetSearchButton");
		resetSearch.SetVisible(false);

		// Resetting clears the field and goes back to the shared library view.
		resetSearch.clicked += () =>
		{
			AnalitycsSender.AddAction("uicatalog.resetsearch", "");
			mySettings.sharedSearchInput.Reset();
			ShowSharedLib();
		};
		mySettings.sharedSearchInput.onChange += (val) =>
		{
			resetSearch.SetVisible(!string.IsNullOrEmpty(val));
		};
	}

	private void OnCurrentProjectChange(Project project)
	{
		// A null project is ignored. A view-only project hides the catalog, any other project
		// shows it, and a project with an empty file also opens the construction catalog.
		if (project == null)
		{
			return;
		}
		if (project.ViewOnly)
		{
			Hide();
		}
		else
		{
			Show();
		}
		if (project.IsProjectFileEmpty)
		{
			OpenConstructionCatalog();
		}
	}

	public bool isDrawn
	{
		get
		{
			// True only when the catalog root's parent uses flex display.
			return main.parent.style.display == DisplayStyle.Flex;
		}
	}

	public void Show()
	{
		DevDebug.Log("New UI catalog show");
		main.parent.SetVisible(true);
	}

	public void Hide()
	{
		DevDebug.Log("New UI catalog hide");
		main.parent.SetVisible(false);
	}

	public void OpenConstructionCatalog()
	{
		// The coroutine waits for Init, so the lookup of the category marked "construction_view"
		// runs on a controller that is ready. If no such category exists, nothing opens.
		CommonHelper.RunCoroutine(WaitForInit(), () =>
		{
			var cat = mySettings.userObject.CatalogObject.FindCategoryByModificator("construction_view");
			if (cat != null)
			{
				mySettings.leftCatPanel.SelectCategory(cat);
				ShowOnlyCategory(cat);
			}
		});
	}

	IEnumerator WaitForInit()
	{
		// Polls once a frame until Init finishes, then yields one more frame before completing.
		while (!Inited)
			yield return null;
		yield return null;
	}

	void OnExpandPanel()
	{
		VisualElement expand_icon = catalogContentParent.Q<PIconButton>("expand-button").Q<VisualElement>("icon");
		// Flips the expanded flag, swaps the icon class between collapse and expand, and resizes
		// the lots panel to the wide or thin width.
		mySettings.panelExpanded = !mySettings.panelExpanded;
		expand_icon.EnableInClassList("collapse-button", mySettings.panelExpanded);
		expand_icon.EnableInClassList("expand-button", !mySettings.panelExpanded);

		ExpandPanel(lotsContentPanel, mySettings.panelExpanded ? mySettings.wideList : mySettings.thinList);
		AnalitycsSender.AddAction("uicatalog.expandcatalog", mySettings.panelExpanded.ToString());
	}

	void ExpandPanel(UITContentPanel _panel, float _width)
	{
		_panel.myRoot.style.width = _width;
	}

	/// <summary>
	/// The expand button shows only while the lots panel is drawn and the live search, if it
	/// exists, is not shown.
	/// </summary>
	void CheckElements()
	{
		PIconButton expand_button = catalogContentParent.Q<PIconButton>("expand-button");
		bool show = lotsContentPanel.isDrawn;
		if (mySettings.liveSearch != null)
			show &= !mySettings.liveSearch.isShown;
		expand_button.SetVisible(show);
	}

	public void FindAndShowLot(Lot _l)
	{
		// Opens the first visible category that lists the lot, which also shows its lots.
		if (_l == null)
		{
			return;
		}

		OpenCatByFirstNonHiddenIds(_l.categories, _l.id);
	}

	public void ShowLotInfo(Lot _l)
	{
		if (_l == null)
		{
			return;
		}

		mySettings.lotCard.ShowLot(_l, mySettings);
	}

	void OnShowBrands()
	{
		// Clearing the tracked category and library stops their change events from overwriting the
		// brands caption.
		ChangeCategory(null, null);
		lotsContentPanel.ClosePanel(force: true);
		// The brands list is created once; it resets when the extended libraries change, and its
		// libraries are rebuilt only when it reports that it needs it.
		if (mySettings.brandsList == null)
		{
			mySettings.brandsList = new UITCatsList();
			mySettings.brandsList.Init(UXMLElements.DefaultElements.CategoryList, mySettings);
			mySettings.brandsList.onShowCategoryLots += OnShowBaseStructure;
			mySettings.brandsList.onCloseCategoryLots += OnCloseCategoryLots;
			mySettings.userObject.CatalogObject.OnExtendLibrariesChange += mySettings.brandsList.Reset;
		}

		if (mySettings.brandsList.NeedRebuildLib)
			mySettings.brandsList.ShowLibs();

		catsContentPanel.DrawPanel(mySettings.brandsList);
		SetCategoryContenParenCaption(LanguageManager.GetTranslateWord("brands"));

		AnalyticsManager.SendAnaliticEventsByOpen(LanguageManager.GetTranslateWord("brands"));

		CheckElements();
	}

	void OnShowFreshLib()
	{
		ChangeCategory(null, null);
		lotsContentPanel.ClosePanel(force: true);

		// The fresh list is created once but is refilled from the catalog's fresh library on every
		// call.
		if (mySettings.uITFreshLibList == null)
		{
			mySettings.uITFreshLibList = new UITFreshLibList();
			mySettings.uITFreshLibList.Init(UXMLElements.DefaultElements.FreshCatList, mySettings);
			mySettings.uITFreshLibList.onShowCategoryLots += OnShowBaseStructure;
		}
		mySettings.uITFreshLibList.ShowLib(mySettings.userObject.CatalogObject.Fresh);
		catsContentPanel.DrawPanel(mySettings.uITFreshLibList);
		SetCategoryContenParenCaption(mySettings.userObject.CatalogObject.Fresh.Caption);

		AnalyticsManager.SendAnaliticEventsByOpen(mySettings.userObject.CatalogObject.Fresh);
		CheckElements();
	}

	public void OpenCategory(Category _cat)
	{
		OpenCat(_cat);
	}

	void ShowSharedLib()
	{
		// Does nothing when there is no shared library. OnLibClick resets the top blocks to the
		// caption only, so ActivateTopBloks(2) has to come after it to add the shared search
		// field.
		var lib = mySettings.userObject.CatalogObject.SharedLibrary;
		if (lib == null) return;

		OnLibClick(lib);
		AnalyticsManager.SendAnaliticEventsByOpen(lib);

		ActivateTopBloks(2);
	}

	void OnLibClick(Library _lib)
	{
		if (_lib == null)
		{
			return;
		}

		// Starts following this library's parameter changes and clears any open lots before
		// drawing its categories.
		ChangeCategory(null, _lib);
		lotsContentPanel.ClosePanel(force: true);

		if (libContainers.ContainsKey(_lib))
		{
			catsContentPanel.DrawPanel(libContainers[_lib]);
		}
		else
		{
			UITCatsList _catsList = new UITCatsList();
			_catsList.Init(UXMLElements.DefaultElements.CategoryList, mySettings);
			_catsList.onShowCategoryLots += OnShowBaseStructure;
			_catsList.onCloseCategoryLots += OnCloseCategoryLots;
			_catsList.ShowLib(_lib);

			libContainers.Add(_lib, _catsList);
			catsContentPanel.DrawPanel(_catsList);
		}

		SetCategoryContenParenCaption(_lib.Caption);
		CommonHelper.RunCoroutine(mySettings.SetIcon(mySettings.catParentIcon, _lib.logo));
		CheckElements();
	}

	private void SetCategoryContenParenCaption(string cap)
	{
		// Setting a caption always switches the top area back to caption-only mode (type 0).
		Label caption = catalogContentParent.Q<Label>("cat-parent-caption");
		if (caption != null)
			caption.text = cap;
		ActivateTopBloks(0);
	}

	/// <summary>
	/// Type 0 shows the caption, 1 the replacement toggles, 2 the caption plus the shared search
	/// field, and 3 the main search. For example, type 2 sets captionBlok and SharedParent visible
	/// and hides the other two blocks.
	/// </summary>
	void ActivateTopBloks(int type)
	{
		captionBlok.SetVisible(type == 0 || type == 2);
		replBlok.SetVisible(type == 1);
		catalogContentParent.Q<VisualElement>("SharedParent").SetVisible(type == 2);
		searchBlok.SetVisible(type == 3);
	}

	void ShowOnlyCategory(Category _cat)
	{
		ChangeCategory(_cat, null);
		SetCategoryContenParenCaption(_cat.Caption);
		CommonHelper.RunCoroutine(mySettings.SetIcon(mySettings.catParentIcon, _cat.icon));

		// A category with subcategories is drawn in the categories panel; a leaf category closes
		// that panel and shows its lots directly.
		if (_cat.categories != null && _cat.categories.Count > 0)
		{
			lotsContentPanel.ClosePanel(force: true);
			if (catsLists.ContainsKey(_cat))
			{
				catsContentPanel.DrawPanel(catsLists[_cat]);
			}
			else
			{
				// The list type depends on the modifiers: "construction_view" builds a
				// construction list, "plan_elements" builds a drawings panel, and any other
				// category gets a plain category list. The result is cached in catsLists.
				if (_cat.modifiers.Contains("construction_view"))
				{
					UITConstructList construcsList = new UITConstructList();
					construcsList.Init(UXMLElements.DefaultElements.ConstructList, mySettings);
					construcsList.ShowCategory(_cat);

					catsLists.Add(_cat, construcsList);
					catsContentPanel.DrawPanel(construcsList);
				}
				else if (_cat.modifiers.Contains("plan_elements"))
				{
					UITDrawingsPanel drawingsPanel = new UITDrawingsPanel();
					drawingsPanel.Init(UXMLElements.DefaultElements.DrawingsList, mySettings);
					// The drawings panel reports a plain Category, so it is wired straight to
					// OnShowCategoryLots rather than to OnShowBaseStructure.
					drawingsPanel.onShowCategoryLots += OnShowCategoryLots;
					drawingsPanel.ShowCat(_cat);

					catsLists.Add(_cat, drawingsPanel);
					catsContentPanel.DrawPanel(drawingsPanel);
				}
				else
				{
					UITCatsList catsList = new UITCatsList();
					catsList.Init(UXMLElements.DefaultElements.CategoryList, mySettings);
					catsList.onShowCategoryLots += OnShowBaseStructure;
					catsList.onCloseCategoryLots += OnCloseCategoryLots;
					catsList.ShowCat(_cat);
					// Closing a plain category list also runs any close callback pending from a
					// replacement request.
					catsList.onClose += () =>
					{
						mySettings.onCatsCloseCallback?.Invoke();
					};

					catsLists.Add(_cat, catsList);
					catsContentPanel.DrawPanel(catsList);
				}
			}

			CheckElements();
		}
		else
		{
			catsContentPanel.ClosePanel(force: true);
			OnShowCategoryLots(_cat);
		}
	}

	private Category prevCat;
	private Library prevLib;

	void ChangeCategory(Category _cat, Library _lib)
	{
		// Moves the single handler from the previous category and library to the new ones. Passing
		// null detaches without attaching, so stale objects can no longer rewrite the caption.
		if (prevCat != null)
			prevCat.OnCategoryChangeParams -= OnCategoryChangeParams;
		if (_cat != null)
			_cat.OnCategoryChangeParams += OnCategoryChangeParams;
		prevCat = _cat;

		if (prevLib != null)
			prevLib.OnLibraryChangeParams -= OnCategoryChangeParams;
		if (_lib != null)
			_lib.OnLibraryChangeParams += OnCategoryChangeParams;
		prevLib = _lib;
	}

	void OnCategoryChangeParams()
	{
		// Every call to ChangeCategory in this class passes null for at least one argument, so at
		// most one of these captions is applied.
		if (prevCat != null)
			SetCategoryContenParenCaption(prevCat.Caption);
		if (prevLib != null)
			SetCategoryContenParenCaption(prevLib.Caption);
	}

	void OnCloseCategoryLots(IBaseCatalogStructure _cat)
	{
		lotsContentPanel.ClosePanel(force: true);
	}

	void OnShowBaseStructure(IBaseCatalogStructure _s)
	{
		// A Library goes to the library lots. Anything else is cast to Category; a structure that
		// is neither becomes null, which OnShowCategoryLots ignores.
		if (_s is Library)
			OnShowLibraryLots(_s as Library);
		else
			OnShowCategoryLots(_s as Category);
	}

	void OnShowLibraryLots(Library _lib)
	{
		if (_lib == null)
		{
			return;
		}

		// A cached lot list is redrawn and reloaded. A new list records whether the categories
		// panel is drawn at creation time, to decide if it shows its show-categories button.
		if (lotsLists.ContainsKey(_lib))
		{
			lotsContentPanel.DrawPanel(lotsLists[_lib]);
			lotsLists[_lib].ReloadThisList();
		}
		else
		{
			UITLotsList _lotsList = new UITLotsList();
			_lotsList.hideCatsListCallback += HideCatsList;
			_lotsList.Init(UXMLElements.DefaultElements.LotsList, mySettings);
			_lotsList.ShowLibrary(_lib);
			_lotsList.ShowCatsButtonVisible = catsContentPanel.isDrawn;

			lotsContentPanel.DrawPanel(_lotsList);
			lotsLists.Add(_lib, _lotsList);
		}

		CheckElements();
	}

	void OnShowCategoryLots(Category _cat)
	{
		if (_cat == null)
		{
			return;
		}

		// Same caching as OnShowLibraryLots, keyed by category.
		if (lotsLists.ContainsKey(_cat))
		{
			lotsContentPanel.DrawPanel(lotsLists[_cat]);
			lotsLists[_cat].ReloadThisList();
		}
		else
		{
			UITLotsList _lotsList = new UITLotsList();
			_lotsList.hideCatsListCallback += HideCatsList;
			_lotsList.Init(UXMLElements.DefaultElements.LotsList, mySettings);
			_lotsList.ShowCategory(_cat);
			_lotsList.ShowCatsButtonVisible = catsContentPanel.isDrawn;

			lotsContentPanel.DrawPanel(_lotsList);
			lotsLists.Add(_cat, _lotsList);
		}

		CheckElements();
	}

	void MoveLotToCat(UITLotElement _le, Category _newCat)
	{
		// Only a lot list that is already open for the target category receives the element.
		// Matching is by category id, and the first match wins.
		if (lotsLists == null || lotsLists.Count == 0)
		{
			return;
		}

		foreach (var l in lotsLists.Keys)
		{
			if (l is Category && (l as Category).id.Equals(_newCat.id))
			{
				lotsLists[l].AddLot(_le);
				break;
			}
		}
	}

	void HideCatsList()
	{
		// Reads the current display to toggle the categories panel. When it shows, it is hidden,
		// and the border and window state are then refreshed.
		bool show = catsContentPanel.myRoot.style.display == DisplayStyle.Flex;
		catsContentPanel.HidePanel(show);
		OnDrawContent();

		AnalitycsSender.AddAction("uicatalog.hidestructure", show.ToString(), true);
	}

	void OnDrawContent()
	{
		OnPanelDrawingChange();
		// Drawing catalog content hides every other window on the left screen area.
		_leftScreenAreaController.HideAllEcept(this);
	}

	void OnCloseContent()
	{
		OnPanelDrawingChange();
	}

	void OnPanelDrawingChange()
	{
		// Any change of panels makes the content root visible. The lots panel gets a left border
		// only while the categories panel is drawn beside it.
		catalogContentParent.style.display = DisplayStyle.Flex;

		if (catsContentPanel.isDrawn)
		{
			lotsContentPanel.myRoot.AddToClassList("panelLeftBorder");
		}
		else
		{
			lotsContentPanel.myRoot.RemoveFromClassList("panelLeftBorder");
		}
	}

	/// <summary>
	/// Closes both panels, hides the content root and turns off all buttons in the left bar. The
	/// replacement methods return this method so callers can close the catalog.
	/// </summary>
	void HideContent()
	{
		catsContentPanel.ClosePanel(force: true);
		lotsContentPanel.ClosePanel(force: true);

		catalogContentParent.style.display = DisplayStyle.None;
		mySettings.leftCatPanel.SwitchAllOff();
	}

	void SendClosePanelAnalitycs()
	{
		// Reports the close for the lots panel first and falls back to the categories panel.
		// Within a lot list, the category takes precedence over the library, and a categories list
		// that holds only brand libraries is reported as a brands close.
		if (lotsContentPanel.isDrawn)
		{
			if (lotsContentPanel.currentPanel is UITLotsList)
			{
				UITLotsList lotsList = lotsContentPanel.currentPanel as UITLotsList;
				if (lotsList.myCategory != null)
				{
					AnalyticsManager.SendAnalitycEvenClose(lotsList.myCategory);
					return;
				}
				if (lotsList.myLibrary != null)
				{
					AnalyticsManager.SendAnalitycEvenClose(lotsList.myLibrary);
					return;
				}
			}
			else if (lotsContentPanel.currentPanel is UITConstructList)
			{
				AnalyticsManager.SendAnalitycEvenClose((lotsContentPanel.currentPanel as UITConstructList).myCat);
				return;
			}
			else if (lotsContentPanel.currentPanel is UITDrawingsPanel)
			{
				AnalyticsManager.SendAnalitycEvenClose((lotsContentPanel.currentPanel as UITDrawingsPanel).myCat);
				return;
			}
		}
		else if (catsContentPanel.isDrawn)
		{
			if (catsContentPanel.currentPanel is UITCatsList)
			{
				UITCatsList list = catsContentPanel.currentPanel as UITCatsList;
				if (list.myCat != null)
				{
					AnalyticsManager.SendAnalitycEvenClose(list.myCat);
					return;
				}
				if (list.myLib != null)
				{
					AnalyticsManager.SendAnalitycEvenClose(list.myLib);
					return;
				}
				if (list.myLibs != null)
				{
					AnalitycsSender.AddAction("uicatalog.closecatalog", LanguageManager.GetTranslateWord("brands"));
				}
			}
		}
	}

	void OnOpenLiveSearch()
	{
		// With text already typed, the call runs a plain string search instead of opening live
		// search.
		if (!string.IsNullOrEmpty(mySettings.searchInput.value))
		{
			OnStringSearch(mySettings.searchInput.value, string.Empty);
			return;
		}
		catsContentPanel.ClosePanel(force: true);

		// Live search is built once. While it is hidden, a change in its input closes the
		// categories panel and redraws it in the lots panel.
		if (mySettings.liveSearch == null)
		{
			mySettings.liveSearch = new UITLiveSearchList();
			mySettings.liveSearch.Init(UXMLElements.DefaultElements.liveSearchList, mySettings);
			mySettings.liveSearch.onOpen += () => { ActivateTopBloks(3); };
			mySettings.liveSearch.onLiveSearchChange += () =>
			{
				if (!mySettings.liveSearch.isShown)
				{
					catsContentPanel.ClosePanel(force: true);
					mySettings.liveSearch.Show();
					lotsContentPanel.DrawPanel(mySettings.liveSearch);
					CheckElements();
				}
			};
			mySettings.liveSearch.onCatSearch += OpenCatById;
			mySettings.liveSearch.onBrandSearch += OnBrandSearch;
			mySettings.liveSearch.onStringSearch += OnStringSearch;
		}
		else
		{
			mySettings.liveSearch.Show();
		}

		lotsContentPanel.DrawPanel(mySettings.liveSearch);
		CheckElements();
	}

	void UpdateCatLots(Category _cat)
	{
		// Only a lot list already cached for this category is refreshed.
		if (lotsLists == null || !lotsLists.ContainsKey(_cat))
		{
			return;
		}

		lotsLists[_cat].UpdateList(null);
	}

	void OpenCatById(string _s)
	{
		Category _cat = mySettings.userObject.CatalogObject.FindCategoryInLibrariesById(_s);
		OpenCat(_cat);
	}

	private void OpenCatByFirstNonHiddenIds(List<string> ids, string lotId)
	{
		// Candidates are the categories whose ids appear in the lot's category list, followed by
		// the user library categories that hold the lot. The first one that is not hidden and
		// whose library is either visible or the main library is opened.
		List<Category> categories = mySettings.userObject.CatalogObject.CollectCategoriesInLibrariesByContainsIdInListIds(ids);
		categories.AddRange(mySettings.userObject.Library.CollectCategoriesInLibrariesByLotInOnlyLots(lotId));
		foreach (Category cat in categories)
		{
			if (!cat.hidden && (!cat.Lib.Hidden || cat.Lib.id == mySettings.mainLibId))
			{
				OpenCat(cat);
				return;
			}
		}
	}

	private void OpenCat(Category cat)
	{
		if (cat == null || cat.Lib == null)
		{
			return;
		}

		// For the main library, the root category is selected and shown first. A deeper category
		// is then located one frame later, after the root's list has been built, and only if that
		// list is a plain category list.
		if (cat.Lib.id == mySettings.mainLibId)
		{
			var rootCategory = cat.GetRootCategory();
			mySettings.leftCatPanel.SelectCategory(rootCategory);
			ShowOnlyCategory(rootCategory);
			if (cat != rootCategory && catsLists.ContainsKey(rootCategory) && catsLists[rootCategory] is UITCatsList list)
			{
				CommonHelper.WaitForFrame(() =>
				{
					list.FindAndShowCategory(cat);
				});
			}
		}
		else
		{
			// Categories from the user's or the team's library open through that library. Any
			// other library is reached through the brands list. In both cases the category is
			// located one frame later.
			if (cat.Lib == mySettings.userObject.Library.Library ||
				(mySettings.teamObject != null && cat.Lib == mySettings.teamObject.Library.Library))
			{
				OnLibClick(cat.Lib);
				CommonHelper.WaitForFrame(() =>
				{
					if (mySettings.currentCatsList != null && mySettings.currentCatsList is UITCatsList)
						(mySettings.currentCatsList as UITCatsList).FindAndShowCategory(cat);
				});
			}
			else
			{
				OnShowBrands();
				CommonHelper.WaitForFrame(() =>
				{
					mySettings.brandsList.FindAndShowCategory(cat);
				});
			}
			mySettings.leftCatPanel.SelectCategory(cat, cat.Lib);
		}
	}

	/// <summary>
	/// Searches depth-first through the nested categories and returns the first category with a
	/// matching id, or null when there is none.
	/// </summary>
	Category GetCatByID(List<Category> _cats, string _id)
	{
		Category cat = null;
		for (int i = 0; i < _cats.Count; i++)
		{
			if (_cats[i].id == _id)
			{
				return _cats[i];
			}
			else
			{
				if (_cats[i].categories != null)
				{
					cat = GetCatByID(_cats[i].categories, _id);
					if (cat != null)
					{
						return cat;
					}
				}
			}
		}

		return cat;
	}

	public void OnStringSearch(string _searchString, string _filter)
	{
		// The shared search list is created on first use and reused by the string, brand, type and
		// shared searches.
		catsContentPanel.ClosePanel(force: true);

		if (mySettings.searchList == null)
		{
			InitSearchList();
		}
		mySettings.searchList.ShowLots(_searchString, _filter, null, null, null);
		lotsContentPanel.DrawPanel(mySettings.searchList);

		CheckElements();
	}

	public void OnBrandSearch(string _brandId)
	{
		catsContentPanel.ClosePanel(force: true);

		if (mySettings.searchList == null)
		{
			InitSearchList();
		}
		mySettings.searchList.SearchByBrand(_brandId);
		lotsContentPanel.DrawPanel(mySettings.searchList);

		CheckElements();
	}

	public void ShowLotsByType(CatalogType type)
	{
		catsContentPanel.ClosePanel(force: true);

		if (mySettings.searchList == null)
		{
			InitSearchList();
		}
		mySettings.searchList.ShowLotsByType(type);
		lotsContentPanel.DrawPanel(mySettings.searchList);

		CheckElements();
	}

	void InitSearchList()
	{
		mySettings.searchList = new UITLotsList();
		mySettings.searchList.Init(UXMLElements.DefaultElements.LotsList, mySettings);
		// Opening the search list switches the top area to the search block.
		mySettings.searchList.onOpen += () => { ActivateTopBloks(3); };
		mySettings.searchList.ShowCatsButtonVisible = false;
	}

	/// <summary>
	/// Returns HideContent so the caller can close the picker. With a library, that library's
	/// categories are shown; without one, the given lots, filters or type are shown as a flat lot
	/// list. The chosen lot goes to onChooseLot.
	/// </summary>
	public System.Action ShowReplacements(System.Action<Lot> callback, System.Action closeCallback, List<Lot> lots = null, List<string> filters = null, int[] replacements = null, CatalogType type = CatalogType.None, Library library = null)
	{
		ChangeCategory(null, null);
		if (library != null)
		{
			lotsContentPanel.ClosePanel(force: true);
			mySettings.onChooseLot = callback;
			mySettings.onCatsCloseCallback = closeCallback;
			// The handlers are attached only when the list is created, so repeated calls do not
			// stack them.
			if (mySettings.replCatsList == null)
			{
				mySettings.replCatsList = new UITCatsList();
				mySettings.replCatsList.Init(UXMLElements.DefaultElements.CategoryList, mySettings);
				mySettings.replCatsList.onShowCategoryLots += OnShowBaseStructure;
				mySettings.replCatsList.onOpen += () =>
				{
					mySettings.leftCatPanel.ShowPanel(false);
				};

				mySettings.replCatsList.onClose += () =>
				{
					mySettings.leftCatPanel.ShowPanel(true);
					mySettings.onCatsCloseCallback?.Invoke();
					ClearLotsCallback();
				};
			}

			SetCategoryContenParenCaption(library.Caption);
			mySettings.replCatsList.ShowLib(library, true);
			catsContentPanel.DrawPanel(mySettings.replCatsList);
		}
		else
		{
			catsContentPanel.ClosePanel(force: true);
			mySettings.onChooseLot = callback;
			mySettings.onCatsCloseCallback = closeCallback;
			if (mySettings.replacementsList == null)
			{
				mySettings.replacementsList = new UITLotsList();
				mySettings.replacementsList.Init(UXMLElements.DefaultElements.LotsList, mySettings);

				mySettings.replacementsList.ShowCatsButtonVisible = false;
			}
			// The null checks prevent duplicate handlers on a list that can be reused or created
			// by InitReplacementList without them.
			if (mySettings.replacementsList.onOpen == null)
			{
				mySettings.replacementsList.onOpen += () =>
				{
					mySettings.leftCatPanel.ShowPanel(false);
				};
			}
			if (mySettings.replacementsList.onClose == null)
			{
				mySettings.replacementsList.onClose += () =>
				{
					mySettings.leftCatPanel.ShowPanel(true);
					mySettings.onCatsCloseCallback?.Invoke();
					ClearLotsCallback();
				};
			}
			mySettings.replacementsList.ShowReplacements(lots, filters, replacements, type);
			lotsContentPanel.DrawPanel(mySettings.replacementsList);
		}

		CheckElements();
		// When the catalog was hidden before this call, Hide is added to the close callback, so
		// closing the picker hides the catalog again.
		if (!isDrawn)
		{
			mySettings.onCatsCloseCallback += Hide;
			Show();
		}
		// Runs after the branch, so the replacement caption replaces any library caption set above
		// and the top area ends in caption mode.
		SetCategoryContenParenCaption(LanguageManager.GetTranslateWord("replacement"));
		mySettings.SetTextureToIcon(mySettings.catParentIcon, UXMLElements.DefaultElements.replaceIcon);

		return HideContent;
	}

	public System.Action ShowMaterials(System.Action<Lot> callBack, System.Action closeCallback, bool callPrevCloseCallback = false)
	{
		// OnReplSwitch needs both replacement lists, so they are created on the first call.
		if (mySettings.replMatsList == null)
		{
			InitReplacementList();
		}

		mySettings.onChooseLot = callBack;
		// Optionally runs the previous picker's close callback before it is replaced.
		if (callPrevCloseCallback)
		{
			mySettings.onCatsCloseCallback?.Invoke();
		}
		mySettings.onCatsCloseCallback = closeCallback;

		OnReplSwitch();
		mySettings.SetTextureToIcon(mySettings.catParentIcon, UXMLElements.DefaultElements.replaceIcon);

		if (!isDrawn)
		{
			mySettings.onCatsCloseCallback += Hide;
			Show();
		}
		return HideContent;
	}

	private void InitReplacementList()
	{
		// Opening the materials list hides the left bar and shows the replacement toggles and
		// search. Closing it runs the pending close callback, restores the left bar and clears
		// both callbacks.
		mySettings.replMatsList = new UITCatsList();
		mySettings.replMatsList.onShowCategoryLots += OnShowBaseStructure;
		mySettings.replMatsList.Init(UXMLElements.DefaultElements.CategoryList, mySettings);
		mySettings.replMatsList.onOpen += () =>
		{
			mySettings.leftCatPanel.ShowPanel(false);
			ActivateTopBloks(1);
			replSearchBlok.SetVisible(true);
		};
		mySettings.replMatsList.onClose += () =>
		{
			mySettings.onCatsCloseCallback?.Invoke();
			mySettings.leftCatPanel.ShowPanel(true);
			ClearLotsCallback();

			replSearchBlok.SetVisible(false);
		};

		mySettings.replacementsList = new UITLotsList();
		mySettings.replacementsList.Init(UXMLElements.DefaultElements.LotsList, mySettings);
		mySettings.replacementsList.showFiltersToggle = false;
		mySettings.replacementsList.ShowCatsButtonVisible = false;
		replSearchBlok.Q<PIconButton>("resetSearchButton").clicked += () =>
		{
			AnalitycsSender.AddAction("uicatalog.resetsearch", "");
			mySettings.replSearchInput.Reset();
		};
		mySettings.replSearchInput.onCancel += () =>
		{
			OnReplSwitch();
		};
		mySettings.replSearchInput.onChange += (val) =>
		{
			replSearchBlok.Q<PIconButton>("resetSearchButton").SetVisible(!string.IsNullOrEmpty(mySettings.replSearchInput.value));
		};
		// Submitting hides the categories panel and searches lots within the category or library
		// the materials list currently shows.
		mySettings.replSearchInput.onSubmit += (val) =>
		{
			AnalitycsSender.AddAction("uicatalog.searchinput", "str:" + val);
			catsContentPanel.HidePanel(_hide: true);
			mySettings.replacementsList.ShowLots(val, string.Empty, string.Empty, mySettings.replMatsList.myCat, mySettings.replMatsList.myLib);
			lotsContentPanel.DrawPanel(mySettings.replacementsList);
		};
	}

	void OnReplSwitch()
	{
		// Each switch clears the replacement search without raising change events and resets the
		// replacement lot list.
		catsContentPanel.HidePanel(false);

		mySettings.replSearchInput.SetValueWithoutNotify(string.Empty);
		mySettings.replacementsList.DropSearch(true);

		// Materials mode shows the category marked "ReplacementMaterials" and stops if there is
		// none. When the list has not opened a subcategory yet, that category's lots are shown
		// too. The other mode shows the user's current library instead.
		if (materialsRepl.ClassListContains("replace-cat-toggle-active"))
		{
			var cat = mySettings.userObject.CatalogObject.FindCategoryByModificator("ReplacementMaterials");
			if (cat == null) return;
			mySettings.replMatsList.ShowCat(cat, true);
			catsContentPanel.DrawPanel(mySettings.replMatsList);
			if (mySettings.replMatsList.lastOpenedCat == null) OnShowCategoryLots(cat);
		}
		else
		{
			lotsContentPanel.ClosePanel(force: true);
			mySettings.replMatsList.ShowLib(mySettings.userObject.CurrentElibrary.Library, true);
			catsContentPanel.DrawPanel(mySettings.replMatsList);
		}
	}

	void ClearLotsCallback()
	{
		// Resets both callbacks, so a later selection or close does not reach a finished picker.
		mySettings.onChooseLot = null;
		mySettings.onCatsCloseCallback = null;
	}

	void OnSearchShared(string _value)
	{
		// Searches only the shared library and keeps the shared search field visible with the
		// caption.
		AnalitycsSender.AddAction("uicatalog.searchinput", "str:" + _value);
		catsContentPanel.ClosePanel(force: true);

		if (mySettings.searchList == null)
		{
			InitSearchList();
		}
		mySettings.searchList.ShowLots(_value, string.Empty, null, null, mySettings.userObject.CatalogObject.SharedLibrary);
		lotsContentPanel.DrawPanel(mySettings.searchList);
		ActivateTopBloks(2);
		CheckElements();
	}
}
