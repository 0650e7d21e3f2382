/*
 * A UIRoot panel that lists a library's visible categories as FreshCategoryBlok tiles and tracks
 * which one is selected. Init wires onShowCategoryLots to highlight the matching tile and record
 * lastOpenedCat. Init must run before ShowLib, because tiles copy that delegate when they are
 * created. ShowLib matches the tiles to the library's categories, then reopens the last opened
 * category and scrolls it into view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITFreshLibList : UIRoot
{
	public Library myLib;

	public ScrollView myScroll;

	public VisualElement catsParent;
	public IBaseCatalogStructure lastOpenedCat;

	public Action<IBaseCatalogStructure> onShowCategoryLots;
	public Action<IBaseCatalogStructure> onCloseCategoryLots;

	#region самодельные кнопки Background
	/// <summary>
	/// Tiles in library category order; null until the first UpdateCatButtons call.
	/// </summary>
	private List<FreshCategoryBlok> catButtons = null;
	#endregion

	public override void Init(VisualTreeAsset _myAsset, UITCatalogSettings _catSettings)
	{
		base.Init(_myAsset, _catSettings);

		onShowCategoryLots += CheckSelectedCatColor;
		// Handlers run in the order added: the highlight first, then lastOpenedCat is stored.
		onShowCategoryLots += (c) => { lastOpenedCat = c; };

		myScroll = main.Q<ScrollView>();
		catsParent = main.Q<VisualElement>("CategoryListRoot");
	}

	public override void Show(VisualElement _root)
	{
		base.Show(_root);
		// The panel registers itself in the shared settings each time it is shown.
		catSettings.currentCatsList = this;
	}

	public void ShowLib(Library library)
	{
		myLib = library;
		UpdateCatButtons();
		FindAndShowCategory(lastOpenedCat);
	}

	#region создание кнопок и первое открытие
	private void UpdateCatButtons()
	{
		if(catButtons == null)
		{
			catButtons = new List<FreshCategoryBlok>();
		}

		// Tiles are matched by category id: with old tiles {A, B} and categories [B, C hidden, D],
		// the result is [B, new D] and A is removed. A reused tile keeps its place in catsParent,
		// and a new one is added at the end.
		List<FreshCategoryBlok> updatedCatButtons = new List<FreshCategoryBlok>();
		if(myLib.categories != null && myLib.categories.Count > 0)
		{
			for(int i = 0; i < myLib.categories.Count; i++)
			{
				// A hidden category gets no tile, and any existing tile for it is removed below.
				if(myLib.categories[i].hidden) continue;

				bool exist = false;
				foreach(var cb in catButtons)
				{
					if(cb.myCat.id == myLib.categories[i].id)
					{
						updatedCatButtons.Add(cb);
						exist = true;
						break;
					}
				}
				if(!exist)
				{
					updatedCatButtons.Add(CreateBlok(myLib.categories[i]));
				}
			}
		}

		// Tiles not carried over are detached and unsubscribed through Remove.
		for(int i = 0; i < catButtons.Count; i++)
		{
			if(!updatedCatButtons.Contains(catButtons[i]))
			{
				catButtons[i].Remove();
			}
		}

		catButtons = updatedCatButtons;
	}

	private FreshCategoryBlok CreateBlok(Category category)
	{
		FreshCategoryBlok catBtn = new FreshCategoryBlok();
		catBtn.Init(category, this);
		catsParent.Add(catBtn.main);
		return catBtn;
	}
	#endregion

	#region смена выделения кнопок
	private void CheckSelectedCatColor(IBaseCatalogStructure _cat)
	{
		if(catButtons == null || catButtons.Count == 0) return;
		for(int i = 0; i < catButtons.Count; i++)
		{
			// Matching is by reference, so only the tile holding this exact category object gets
			// the class, and all others lose it.
			catButtons[i].Selected = catButtons[i].myCat == _cat;
		}
	}

	public void FindAndShowCategory(IBaseCatalogStructure _cat)
	{
		if(_cat == null) return;
		// Looks up the category by s_id, compared against each tile's myCat.id.
		FindAndShowCategory(_cat.s_id);
	}

	public void FindAndShowCategory(string _cat)
	{
		// A null or empty id does nothing; any other id expects catButtons to have been built by
		// ShowLib.
		if(string.IsNullOrEmpty(_cat)) return;

		FreshCategoryBlok catBlok = null;
		foreach(FreshCategoryBlok cb in catButtons)
		{
			if(cb.myCat.id.Equals(_cat))
			{
				catBlok = cb;
				break;
			}
		}
		if(catBlok != null)
		{
			onShowCategoryLots?.Invoke(catBlok.myCat);
			// Scrolling waits a frame so worldBound reflects the layout after selection.
			CommonHelper.WaitForFrame(() =>
			{
				ScrollToSelected(catBlok.main);
			});
		}
	}

	private void ScrollToSelected(VisualElement blok)
	{
		// A tile that overlaps the visible area even partly causes no scroll.
		if(myScroll.worldBound.Overlaps(blok.worldBound))
		{
			return;
		}

		Vector2 scrollPos = myScroll.scrollOffset;
		// With the viewport at y 100 and height 400, a tile at y 900 and offset 0, the offset
		// grows by 600 and the tile moves to y 300, the middle of the viewport.
		scrollPos.y -= myScroll.worldBound.y - blok.worldBound.y + myScroll.worldBound.height * 0.5f;
		myScroll.scrollOffset = scrollPos;
	}
	#endregion
}
