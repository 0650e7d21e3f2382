/*
 * Builds the left catalog sidebar from a UXML template and turns button clicks into the callbacks
 * passed to Init. Init wires the fixed buttons first. A coroutine then waits for the user's
 * catalog to load, finds the main library and adds one button per visible category, mapped back to
 * its Category through catButtons. UpdateSelected keeps at most one button highlighted, and
 * SelectCategory lets outside code move that highlight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class LeftCatPanel
{	
	Action<Library> onChooseLib;
	Action<Category> onChooseCat;
	Action openSearch;
	Action onShowBrands;
	Action onShowSharedLib;
	Action onShowFresh;
	/// <summary>
	/// These map a sidebar button back to the library or category it opens. The click handlers and
	/// SelectCategory read them.
	/// </summary>
	Dictionary<PIconButton, Library> libButtons;
	Dictionary<PIconButton, Category> catButtons;
	public VisualElement main;
	UITCatalogSettings catSettings;

	/// <summary>
	/// This is the one highlighted button, or null. It is assigned only in UpdateSelected, which
	/// removes the old highlight first.
	/// </summary>
	PIconButton selectedButton;

	PIconButton userCatButton;
	PIconButton teamButton;
	PIconButton searchButton;
	PIconButton objectsButton;
	PIconButton replacementsButton;
	PIconButton brandsButton;
	PIconButton sharedLibButton;
	PIconButton freshButton;

	VisualElement userParent;
	VisualElement mainLibParent;
	/// <summary>
	/// OpenCatalogObject sets this field. It stays null when no library matches mainLibId, and then
	/// no category buttons are built.
	/// </summary>
	Library mainLib;
	ScrollView scroll;
	UITObjectsList uitObjectsList;

	/// <summary>
	/// Order matters here. Buttons must be queried before CheckFresh uses freshButton, and
	/// ActivateUserButtons assigns userCatButton and teamButton, which InitTeamCat toggles.
	/// </summary>
	public void Init(Action<Library> _chooseLib, Action<Category> _chooseCat, Action _openSearch, Action _onShowBrands, UITCatalogSettings _catSettings, UITScreenAreaController leftScreenAreaController, Action _onShowShared = null, Action _onShowFresh = null)
	{
		onChooseLib = _chooseLib;
		onChooseCat = _chooseCat;
		catSettings = _catSettings; 
		openSearch = _openSearch;
		onShowBrands = _onShowBrands;
		onShowSharedLib = _onShowShared;
		onShowFresh = _onShowFresh;
		
		main = UXMLElements.DefaultElements.LeftCat.Instantiate().Q<VisualElement>("RootPanel");
		userParent = main.Q<VisualElement>("UserCatParent");
		mainLibParent = main.Q<VisualElement>("MainLibParent");
		libButtons = new Dictionary<PIconButton, Library>();
		catButtons = new Dictionary<PIconButton, Category>();
		scroll = main.Q<ScrollView>();

		objectsButton = main.Q<PIconButton>("ObjectsButton");
		objectsButton.clicked += () => { AnalyticsManager.SendAnaliticEventsByOpen(LanguageManager.GetTranslateWord("analytic.objectslist")); ShowObjectsList(); };
		new UITTooltipObject(objectsButton, "object list");
		LockedElementManager.BindElement(objectsButton, LockedElementManager.LockedElementType.diamondBottomRightSmall, "editor.objectsList", "locked.objectsList");
        
		replacementsButton = main.Q<PIconButton>("ReplaceButton");
		
		freshButton = main.Q<PIconButton>("FreshButton");
		freshButton.clicked += OnShowFresh;
		new UITTooltipObject(freshButton, "new items");
		CheckFresh();

		ActivateUserButtons();
		InitUserCat();
		InitTeamCat();

		// Whenever the user's team changes, team visibility is checked again, so the team and
		// personal catalog buttons swap.
		catSettings.userObject.OnChangeTeam += (id) => { InitTeamCat(); };

		uitObjectsList = new UITObjectsList();
		uitObjectsList.Init(UITMain.MainDocumentRootVisualElement, leftScreenAreaController);
	}

	void InitUserCat()
	{
		// Category buttons need the loaded catalog, so InitMainLib is passed along to follow the
		// waiting coroutine.
		CommonHelper.RunCoroutine(OpenCatalogObject(catSettings.userObject.CatalogObject, userParent), () => InitMainLib(mainLibParent));
	}

	/// <summary>
	/// Shows one of the team and personal catalog buttons: the team button when the current team
	/// exists and is active, otherwise the personal one.
	/// </summary>
	void InitTeamCat()
	{
		bool hasTeam = false;
		TeamObject teamObject = catSettings.userObject.CurrentTeam;
		if (teamObject != null && teamObject.IsActive)
		{
			catSettings.teamObject = teamObject;
			hasTeam = true;
		}

		teamButton.SetVisible(hasTeam);
		userCatButton.SetVisible(!hasTeam);
	}

	/// <summary>
	/// Polls once per frame until the catalog reports Initialized. It then reveals the parent and
	/// stores the first library whose id equals mainLibId. A null catalog ends the coroutine at
	/// once and leaves mainLib unset.
	/// </summary>
	IEnumerator OpenCatalogObject(CatalogObject _cat, VisualElement _parent)
	{
		if (_cat == null)
			yield break;

		while (!_cat.Initialized)
			yield return null;

		_parent.SetVisible(true);		
		foreach (Library lib in _cat.Libraries)
		{
			if (lib.id == catSettings.mainLibId)
			{
				mainLib = lib;
				break;
			}
		}		
	}

	/// <summary>
	/// Adds one button per non-hidden category, in list order. A category with an icon loads it
	/// asynchronously. Otherwise the icon is hidden and a two-letter abbreviation of the caption is
	/// shown.
	/// </summary>
	void InitMainLib(VisualElement _parent)
	{
		if (mainLib == null)
			return;		
		for (int i = 0; i < mainLib.categories.Count; i++)
		{
			Category cat = mainLib.categories[i];
			if(cat.hidden)
				continue;
			PIconButton but = UXMLElements.DefaultElements.leftCatIconButton.Instantiate().Q<PIconButton>();
			but.clicked += () => { OnCatButtonClick(but); };
			_parent.Add(but);
			catButtons.Add(but, cat);
			VisualElement icon = but.Q<VisualElement>("icon");
			if (!string.IsNullOrEmpty(cat.icon))
				CommonHelper.RunCoroutine(catSettings.SetIcon(icon, cat.icon));
			else
			{
				Label number = but.Q<Label>();
				icon.visible = false;
				number.visible = true;
				SetButton2LetterCaption(number, cat.Caption);
			}

			UITTooltipObject tooltip = new UITTooltipObject(but, cat.Caption);
			// The forward binding keeps the tooltip text following the category's Caption after it
			// changes.
			BindingData<string, string> data = new BindingData<string, string>(cat, "Caption", tooltip, "Text", BindingData<string, string>.Direction.Forward);
		}
	}

	/// <summary>
	/// With two or more space-separated words, takes the first letter of each of the first two
	/// ("Living Room" gives "LR"). With one word, takes its first two letters ("sofa" gives "SO").
	/// A caption shorter than two characters is used as is.
	/// </summary>
	public static void SetButton2LetterCaption(Label l, string _cap)
	{
		if (_cap.Length < 2) {
			l.text = _cap;
			return;
		}
		string[] words = _cap.Split(' ');
		l.text = words.Length > 1 ? words[0][0] + "" + words[1][0] : words[0].Substring(0, 2);
		l.text = l.text.ToUpper();
	}

	/// <summary>
	/// Each click invokes the matching callback and moves the highlight. Most clicks also swap the
	/// image shown in catParentIcon.
	/// </summary>
	void ActivateUserButtons()
	{
		PIconButton favsButton = main.Q<PIconButton>("FavsButton");
		favsButton.clicked += () => 
		{ 
			onChooseCat?.Invoke(catSettings.userObject.Library.Favorite); 
			UpdateSelected(favsButton) ;
			AnalyticsManager.SendAnaliticEventsByOpen(catSettings.userObject.Library.Favorite);
			catSettings.SetTextureToIcon(catSettings.catParentIcon, UXMLElements.DefaultElements.favsIcon);
		};
		new UITTooltipObject(favsButton, "118_favourite");
		PIconButton recentButton = main.Q<PIconButton>("RecentButton");
		recentButton.clicked += () => 
		{ 
			onChooseCat?.Invoke(catSettings.userObject.Library.Recently); 
			UpdateSelected(recentButton);
			AnalyticsManager.SendAnaliticEventsByOpen(catSettings.userObject.Library.Recently);
			catSettings.SetTextureToIcon(catSettings.catParentIcon, UXMLElements.DefaultElements.recentIcon);
		};
		new UITTooltipObject(recentButton, "recent");
		userCatButton = main.Q<PIconButton>("UserCatButton");
		userCatButton.clicked += () => 
		{ 
			onChooseLib?.Invoke(catSettings.userObject.Library.Library); 
			UpdateSelected(userCatButton);
			catSettings.SetTextureToIcon(catSettings.catParentIcon, UXMLElements.DefaultElements.userCatIcon);
		};
		new UITTooltipObject(userCatButton, "my catalog");
		
		teamButton = main.Q<PIconButton>("TeamCatButton");
		teamButton.clicked += () => 
		{ 
			// This reads catSettings.teamObject, which InitTeamCat sets only for an active team.
			// The button is hidden otherwise.
			onChooseLib?.Invoke(catSettings.teamObject.Library.Library); 
			UpdateSelected(teamButton);
		};
		new UITTooltipObject(teamButton, "team catalog");

		searchButton = main.Q<PIconButton>("SearchButton");
		searchButton.clicked += () => 
		{ 
			AnalyticsManager.SendAnaliticEventsByOpen(LanguageManager.GetTranslateWord("analytic.searchbutton"));
			openSearch?.Invoke(); 
			UpdateSelected(searchButton);
			
		};
		new UITTooltipObject(searchButton, "85_search");
		brandsButton = main.Q<PIconButton>("BrandsButton");
		brandsButton.clicked += () => { OnShowBrands(); UpdateSelected(brandsButton); };
		new UITTooltipObject(brandsButton, "brands");

		sharedLibButton = main.Q<PIconButton>("SharedButton");
		sharedLibButton.clicked += () => { OnShowShared(); UpdateSelected(sharedLibButton); };
		Library sharedLib = catSettings.userObject.CatalogObject.SharedLibrary;

		UITTooltipObject tooltip = new UITTooltipObject(sharedLibButton, sharedLib.Caption);
		BindingData<string, string> sharedLibTitleData = new BindingData<string, string>(sharedLib, "Caption", tooltip, "Text", BindingData<string, string>.Direction.Forward);
	}

	void OnShowBrands()
	{
		if (catSettings.catParentIcon != null)
			catSettings.catParentIcon.style.backgroundImage = brandsButton.Q<VisualElement>("icon").resolvedStyle.backgroundImage;
		onShowBrands?.Invoke();
	}

	void OnShowShared()
	{
		onShowSharedLib?.Invoke();
		if (catSettings.catParentIcon != null)
			catSettings.catParentIcon.style.backgroundImage = sharedLibButton.Q<VisualElement>("icon").resolvedStyle.backgroundImage;
	}

	/// <summary>
	/// Parses every category id as an integer and returns the largest; ids "3", "12" and "7" give
	/// 12. A null or empty library gives 0.
	/// </summary>
	int HighestCatIdOfLibrary(Library library) {
		if (library == null || library.categories == null || library.categories.Count == 0)
			return 0;

		int id = 0;
		foreach(Category category in library.categories) {
			id = Mathf.Max(id, int.Parse(category.id));
		}
		return id;
	}

	void OnShowFresh()
	{

		onShowFresh?.Invoke();
		if (catSettings.catParentIcon != null)
			catSettings.catParentIcon.style.backgroundImage = freshButton.Q<VisualElement>("icon").resolvedStyle.backgroundImage;
			
		UpdateSelected(freshButton);

		// Storing Fresh.modified as the last-viewed time makes CheckFresh's comparison false, so
		// the dot stays off until the fresh library is modified again.
		ProfileManager.SetSetting("lastViewedFreshLibraryTimeStamp", catSettings.userObject.CatalogObject.Fresh.modified);
		freshButton.Q<VisualElement>("dot").SetVisible(false);
	}

	/// <summary>
	/// Hides the fresh button when the fresh library has no categories. Otherwise the dot shows
	/// when the stored last-viewed time is older than modified. The -1 default means a user who
	/// never opened it sees the dot.
	/// </summary>
	void CheckFresh()
	{
		Library freshLibrary = catSettings.userObject.CatalogObject.Fresh;
		
		if (freshLibrary == null || freshLibrary.categories == null || freshLibrary.categories.Count == 0) {
			freshButton.SetVisible(false);
			return;
		}


		VisualElement dot = freshButton.Q<VisualElement>("dot");


		dot.SetVisible(ProfileManager.GetSetting("lastViewedFreshLibraryTimeStamp", (long)(-1)) < freshLibrary.modified);




	}


	/// <summary>
	/// The replacements button is visible only while replacements are shown, and showing it also
	/// highlights it.
	/// </summary>
	public void OnShowReplacements(bool _show)
	{
		replacementsButton.SetVisible(_show);
		if(_show)
			UpdateSelected(replacementsButton);
	}

	public void SwitchAllOff()
	{
		UpdateSelected(null);
	}

	void OnLibButtonClick(PIconButton _b)
	{
		if (_b != null && libButtons.ContainsKey(_b))
		{
			Library chooseLib = libButtons[_b];
			AnalyticsManager.SendAnaliticEventsByOpen(chooseLib);
			onChooseLib?.Invoke(chooseLib);
		}
		UpdateSelected(_b);
	}

	void OnCatButtonClick(PIconButton _b)
	{
		if (_b != null && catButtons.ContainsKey(_b))
		{
			Category choosedCat = catButtons[_b];
			AnalyticsManager.SendAnaliticEventsByOpen(choosedCat);
			onChooseCat?.Invoke(choosedCat);
		}
		UpdateSelected(_b);
	}

	/// <summary>
	/// The selected class is removed from the old button before being added to the new one, so at
	/// most one button is highlighted. Passing null just clears the highlight.
	/// </summary>
	void UpdateSelected(PIconButton _b)
	{
		if (selectedButton != null)
			selectedButton.EnableInClassList("icon-button-selected", false);
		selectedButton = _b;
		if (selectedButton != null)
			selectedButton.EnableInClassList("icon-button-selected", true);
		
	}

	/// <summary>
	/// Tries, in order, the user library, the team library, a category button, a library button and
	/// the brands libraries, and stops at the first match. When nothing matches, the highlight is
	/// left as it is.
	/// </summary>
	public void SelectCategory(Category _cat = null, Library _lib = null)
	{
		if (_lib == catSettings.userObject.Library.Library)
		{
			UpdateSelected(userCatButton);
			return;
		}
		if(catSettings.teamObject != null && _lib == catSettings.teamObject.Library.Library)
		{
			UpdateSelected(teamButton);
			return;
		}
		if (catButtons.ContainsValue(_cat))
		{
			foreach (PIconButton b in catButtons.Keys)
			{
				// Buttons are matched on id rather than reference. The scroll offset is then set
				// so the matching button's top is in view.
				if (catButtons[b].id.Equals(_cat.id))
				{
					Vector2 selectouPosition = scroll.scrollOffset;
					selectouPosition.y = b.resolvedStyle.top;
					scroll.scrollOffset = selectouPosition;
					UpdateSelected(b);
					return;
				}
			}
		}
		if (libButtons.ContainsValue(_lib))
		{
			foreach (PIconButton b in libButtons.Keys)
			{
				if (libButtons[b].id == _lib.id)
				{
					Vector2 selectouPosition = scroll.scrollOffset;
					selectouPosition.y = b.resolvedStyle.top;
					scroll.scrollOffset = selectouPosition;
					UpdateSelected(b);
					return;
				}
			}
		}
		List<Library> brands = catSettings.GetBrandsLibs();
		if (_lib != null && brands != null && brands.Contains(_lib))
		{
			Vector2 selectouPosition = scroll.scrollOffset;
			selectouPosition.y = brandsButton.resolvedStyle.top;
			scroll.scrollOffset = selectouPosition;
			UpdateSelected(brandsButton);
		}		
	}

    public void ShowPanel(bool _show)
    {
        main.SetVisible(_show);
    }

	/// <summary>
	/// Toggles the objects list. The highlight is cleared both by the callback passed to Show and
	/// when this button hides the list.
	/// </summary>
	public void ShowObjectsList()
	{
		if(uitObjectsList.IsActive)
		{
			uitObjectsList.Hide();
			UpdateSelected(null);
		}
		else
		{
			uitObjectsList.Show(() => 
			{
				UpdateSelected(null);
			});
			UpdateSelected(objectsButton);
		}
	}
}
