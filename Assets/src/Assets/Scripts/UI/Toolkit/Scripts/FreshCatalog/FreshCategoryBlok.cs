/*
 * Builds and manages one clickable category tile for UITFreshLibList. Init must run first: it
 * builds the tile from its UXML template, fills the caption, description and preview, subscribes
 * so the tile refreshes when the category changes, and forwards clicks to the list. Remove
 * detaches the tile and clears both delegates.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class FreshCategoryBlok
{
	public VisualElement main;
	public VisualElement descriptionBlok;
	public VisualElement preview;
	public Category myCat;

	private UITFreshLibList myList;

	private Label catCaption;
	private Label description;


	private System.Action<Category> onShowCategoryLots;

	public void Init(Category _category, UITFreshLibList _list)
	{
		myCat = _category;
		myList = _list;

		GetElements();
		UpdateCat();
		myCat.OnCategoryChangeParams += UpdateCat;

		// This copies the list's invocation list as it stands now; handlers added to the list's
		// field later are not called from this tile.
		onShowCategoryLots += myList.onShowCategoryLots;
	}

	public void Remove()
	{
		main.RemoveFromHierarchy();
		// Assigning null drops every subscriber of OnCategoryChangeParams, not only this tile's
		// UpdateCat.
		myCat.OnCategoryChangeParams = null;
		onShowCategoryLots = null;
	}

	private void GetElements()
	{
		main = UXMLElements.DefaultElements.freshCategoryBlok.Instantiate().Q<VisualElement>("RootElement");
		// The whole tile is clickable and opens the category.
		main.AddManipulator(new Clickable(OnClick));

		preview = main.Q<VisualElement>("PreviewBlok");
		catCaption = preview.Q<Label>("caption");
		preview.Q<PIconButton>("InfoButton").clicked += SwitchDescription;

		descriptionBlok = main.Q<VisualElement>("descriptionBlok");
		description = descriptionBlok.Q<Label>();
	}

	#region События
	private void OnClick()
	{
		onShowCategoryLots?.Invoke(myCat);

		// The analytics event is sent after the show handlers have run.
		AnalyticsManager.SendAnaliticEventsByOpen(myCat);
	}
	#endregion

	private void UpdateCat()
	{
		catCaption.text = myCat.Caption;
		description.text = myCat.description;
		UpdatePreview();
	}

	private void UpdatePreview()
	{
		// An empty URL resets the background to its initial value; otherwise the texture loads
		// through the cache and is applied in the callback, once it arrives.
		if(string.IsNullOrEmpty(myCat.IconURL))
		{
			preview.style.backgroundImage = StyleKeyword.Initial;
		}
		else
		{
			CommonHelper.RunCoroutine(LoadManager.LoadTexture(myCat.IconURL, (t) =>
			 {
				 preview.style.backgroundImage = t as Texture2D;
			 }, useCache: true), null);
		}
	}

	private void SwitchDescription()
	{
		if(descriptionBlok == null) return;
		// Toggles visibility based on whether the block is currently drawn.
		descriptionBlok.SetVisible(!descriptionBlok.IsDrawn());
	}

	/// <summary>
	/// Write-only; it adds or removes the "freshcatpreview-selected" class on the preview.
	/// </summary>
	public bool Selected { set => preview.EnableInClassList("freshcatpreview-selected", value); }
}
