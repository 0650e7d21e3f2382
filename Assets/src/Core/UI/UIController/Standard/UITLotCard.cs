/*
 * Shows a card for one catalog lot with its preview, caption, id, size, article, owner, status
 * badges and the actions the current user may take on it. ShowLot is the entry point: it records
 * the settings and the category the card was opened from, and looks up the category in the user's
 * or team library that really holds the lot. It then builds the UI once through Init, and InitLot
 * subscribes to the lot's change event so that UpdateLot can refresh every block from the lot and
 * the permission properties. Field edits write straight into the Lot and set lotHasChanges, and
 * SaveLotIE persists them through the editable library when the card closes or before publishing.
 * Pressing on the preview starts a drag coroutine that moves a ghost element with the mouse while
 * UITLotDragger handles the drop.
 */
#pragma warning disable CS0414

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITLotCard : ActionsWindow
{

	/// <summary>
	/// Category passed in by the caller, meaning the one the card was opened from. It is the
	/// fallback source for ELibrary, gates deletion when external, and has the lot removed from it
	/// after a successful delete.
	/// </summary>
	private Category myCurrentLotElementCategory = null;
	/// <summary>
	/// Category found in the current user's library, or else the team library, that holds the lot.
	/// IsEditable, publishing, saving and texture upload all depend on it.
	/// </summary>
	private Category myTrullyLotCategory = null;
	/// <summary>
	/// Lot currently shown. InitLot replaces it and moves the OnLotChange subscription to it.
	/// </summary>
	private Lot myLot = null;

	private VisualElement fabpreview = null;
	private VisualElement lotInStoreButton = null;
	private VisualElement settingsBlok = null;
	private VisualElement colorCorrButton = null;
	private VisualElement reloadButton = null;
	private VisualElement matTypeBlok = null;
	private VisualElement bottomBlok = null;
	private VisualElement renameBlok = null;
	private VisualElement publishButton = null;
	private VisualElement unPublishButton = null;
	private VisualElement ownerBlok = null;
	private VisualElement actionsBlok = null;
	private VisualElement objectTypeBlok = null;
	private VisualElement editModelMenuBlok = null;
	private VisualElement lotDescriptionBlok = null;
	private VisualElement lotCaptionBlok = null;
	private Label lotArticle = null;
	private Label lotCaption = null;
	private PFloatInputField lengthInput = null;
	private PFloatInputField widthInput = null;
	private PFloatInputField heightInput = null;
	private PInputField lotNameInput = null;
	private PInputField typeInput = null;
	private PIconButton updateLot = null;
	private PIconButton deleteButton = null;
	private PIconButton showInCat = null;
	/// <summary>
	/// Group of object-type filters chosen by the catalog option "lots.objectTypeFilterID". The
	/// type-filter methods return early when it is null.
	/// </summary>
	private FilterGroup lotTypesFilterGroup = null;
	private UITTextfieldModule articleBlok = null;

	/// <summary>
	/// Prefers the editable library of the real category and falls back to that of the opened-from
	/// category; it returns null when neither is editable. Example: a lot that is not in the user's
	/// library but was opened from an editable team folder resolves to that folder's library.
	/// </summary>
	private BaseLibrary ELibrary
	{
		get
		{
			if (myTrullyLotCategory == null || myTrullyLotCategory.Lib == null || !myTrullyLotCategory.Lib.IsEditable)
				if (myCurrentLotElementCategory == null || myCurrentLotElementCategory.Lib == null || !myCurrentLotElementCategory.Lib.IsEditable)
					return null;
				else
					return myCurrentLotElementCategory.Lib.EditableLibrary;
			else
				return myTrullyLotCategory.Lib.EditableLibrary;
		}
	}

	/// <summary>
	/// Only the real category counts here, so a lot opened from an editable folder but not found in
	/// the user or team library is not editable.
	/// </summary>
	private bool IsEditable
	{
		get { return myTrullyLotCategory != null && myTrullyLotCategory.Lib != null && myTrullyLotCategory.Lib.IsEditable; }
	}

	/// <summary>
	/// Requires an editable library and a lot that is either the user's own or has the same
	/// ownership as ELibrary. Example: a material lot owned by the team library passes even when
	/// isMyLot is false, while favorites and own group furniture never pass. Beyond materials, only
	/// window and door lots qualify.
	/// </summary>
	private bool isReplacable
	{
		get
		{
			if (!IsEditable) return false;
			if (myLot == null) return false;

			bool res = myLot.isMyLot;

			if (ELibrary != null && ELibrary.Ownership.Equals(myLot.ownership))
				res = true;

			return res && !IsGroupFurniture && myLot.groupType != CatalogType.Favorites
				&& (myLot.groupType == CatalogType.Windows
				|| myLot.groupType == CatalogType.Doors
				|| myLot.rootType == CatalogType.Material);
		}
	}

	/// <summary>
	/// Decides between rename mode, with editable name, size and article, and read mode, with the
	/// bottom block of fabricator, store link and owner.
	/// </summary>
	private bool isRenamable
	{
		get
		{
			if (!IsEditable) return false;
			if (myLot == null) return false;

			return myLot.isMyLot;
		}
	}

	/// <summary>
	/// Only own materials can be resized. Other own lots still show the size block, but UpdateLot
	/// disables it.
	/// </summary>
	private bool isResizeble
	{
		get
		{
			if (!IsEditable) return false;
			if (myLot == null) return false;

			return myLot.isMyLot && myLot.rootType == CatalogType.Material;
		}
	}

	/// <summary>
	/// The external-hierarchy check comes before the ownership check, so even an own lot cannot be
	/// deleted from an external category. After that, an own lot, catalog ACL access to ELibrary,
	/// or a favorite each allow deletion.
	/// </summary>
	private bool IsDeletebale
	{
		get
		{
			if (myLot == null) return false;
			if (!IsEditable) return false;
			if (myCurrentLotElementCategory != null && myCurrentLotElementCategory.IsExternalInHierarchy)
				return false;

			if (myLot.isMyLot)
				return true;

			if (ELibrary != null && TeamObject.CanAccess(ELibrary.AccesMask, TeamObject.AccesRules.ACL_CATALOG))
				return true;

			if (myLot.groupType == CatalogType.Favorites)
				return true;

			return false;
		}
	}

	/// <summary>
	/// Someone else's group-furniture lot returns false, so isReplacable does not exclude it
	/// through this property.
	/// </summary>
	private bool IsGroupFurniture
	{
		get
		{
			if (myLot == null || !myLot.isMyLot) return false;

			return myLot.groupType == CatalogType.GroupFurniture;
		}
	}

	/// <summary>
	/// True only for own lots whose group is a typal room or a wall template.
	/// </summary>
	private bool IsDesign
	{
		get
		{
			if (myLot == null || !myLot.isMyLot) return false;

			return myLot.groupType == CatalogType.TypalRoom || myLot.groupType == CatalogType.WallTemplate;
		}
	}

	/// <summary>
	/// Same condition as isResizeble; it controls the colour-correction action.
	/// </summary>
	private bool IsEditableUserTexture
	{
		get
		{
			if (!IsEditable) return false;
			if (myLot == null) return false;

			return myLot.isMyLot && myLot.rootType == CatalogType.Material;
		}
	}

	/// <summary>
	/// Delegates to the lot. UpdateLot also hides the edit-model action while the main UI is in
	/// isolate mode.
	/// </summary>
	public bool IsEditableModel
	{
		get
		{
			if (myLot == null)
				return false;

			return myLot.IsEditableModel;
		}
	}

	/// <summary>
	/// The order matters here. catSettings must be set before the filter group lookup reads its
	/// options, both categories must be set before the permission properties are read, and Init
	/// must run before showInCat is touched and before InitLot uses the preview element.
	/// </summary>
	public void ShowLot(Lot _l, UITCatalogSettings _settings, Category lotCategory = null, bool canDrag = true, bool allowShowICat = false)
	{
		catSettings = _settings;

		myCurrentLotElementCategory = lotCategory;
		canDragLot = canDrag;
		lotTypesFilterGroup = FiltersManager.GetFilterGroupById(catSettings.userObject.CatalogObject.Options.GetOption("lots.objectTypeFilterID", -1));

		if (UGlobalParameters.CurrentUser != null)
		{
			if (UGlobalParameters.CurrentUser.Library != null)
			{
				// The personal library is searched first. The team library is consulted only when
				// the lot was not found there and the user is in a team.
				myTrullyLotCategory = UGlobalParameters.CurrentUser.Library.Library.GetCategoryContainsLot(_l);
			}

			if (myTrullyLotCategory == null && UGlobalParameters.CurrentUser.InTeam)
			{
				myTrullyLotCategory = UGlobalParameters.CurrentUser.CurrentTeam.Library.Library.GetCategoryContainsLot(_l);
			}
		}

		Init(UXMLElements.DefaultElements.lotCard);
		showInCat.SetVisible(allowShowICat);
		Show();
		AnalitycsSender.AddAction("uicatalog.showlotcard", _l.id);
		AnalyticsManager.CustomEvent("project_event", "uicatalog_showlotcard", UGlobalParameters.ProjectId, _l.id);
		InitLot(_l);
	}
	
	/// <summary>
	/// Moves the OnLotChange subscription from the previous lot to the new one when their ids
	/// differ. From then on, any change raised by the lot re-runs UpdateLot through ReloadLot.
	/// </summary>
	private void InitLot(Lot _l)
	{
		if (myLot != null && !myLot.id.Equals(_l.id))
		{
			myLot.OnLotChange -= ReloadLot;
		}
		myLot = _l;
		myLot.OnLotChange += ReloadLot;

		preview.RegisterCallback<PointerDownEvent>(OnPointerDown);
		preview.RegisterCallback<MouseLeaveEvent>(OnMouseLeavePreview);
		preview.RegisterCallback<MouseEnterEvent>(OnMouseEnterPreview);

		UpdateLot(_l);
	}

	/// <summary>
	/// Refreshes every block from myLot; the parameter is not read. The preview is started first
	/// because it loads asynchronously. The method ends by clearing lotHasChanges, so an edit made
	/// before a refresh is saved on close only if another edit follows it.
	/// </summary>
	private void UpdateLot(Lot _l)
	{
		UpdatePreview();
		Label lotCaption = main.Q<Label>("LotCaption");
		if (!string.IsNullOrEmpty(myLot.caption))
		{
			lotCaption.text = myLot.caption;
			lotCaption.style.display = DisplayStyle.Flex;
		}
		else
		{
			lotCaption.style.display = DisplayStyle.None;
		}
		main.Q<Label>("LotID").text = "ID " + myLot.id;
		// Shows the size as x × y × z, which differs from the input fields, where length is z,
		// width is x and height is y.
		main.Q<Label>("LotSize").text = FUtilities.FloatToString(myLot.size.x, MetricType.Millimeters, "#0.###") + " × " +
									 FUtilities.FloatToString(myLot.size.y, MetricType.Millimeters, "#0.###") + " × " + FUtilities.FloatToString(myLot.size.z, MetricType.Millimeters, "#0.###") + " mm";
		renameBlok.SetVisible(isRenamable);
		bottomBlok.SetVisible(!isRenamable);

		lotNameInput.SetValueWithoutNotify(myLot.caption);
		renameBlok.Q<VisualElement>("wrongInput").SetVisible(false);
		if (isRenamable)
		{
			// Materials show the material-type picker instead of the length field.
			if (myLot.rootType == CatalogType.Material)
			{
				matTypeBlok.SetVisible(true);
				settingsBlok.Q<VisualElement>("LengthParent").SetVisible(false);
				UpdateMatType();
			}
			else
			{
				matTypeBlok.SetVisible(false);
				settingsBlok.Q<VisualElement>("LengthParent").SetVisible(true);
			}

			// Editing the article depends on the store tariff and not on the lot.
			if (StoreManager.Tariff.AllowEditLotArticle)
			{
				articleBlok.Show();
				articleBlok.SetValue(myLot.article);
			}
			else
			{
				articleBlok.Hide();
			}
		}
		else
		{
			// In read mode the fabricator logo loads asynchronously and appears only if the load
			// produced an image.
			if (myLot.fabricator != null)
			{
				CommonHelper.RunCoroutine(myLot.fabricator.LoadLogo(), () => {
					if (myLot.fabricator.logoImage != null)
					{
						fabpreview.style.display = DisplayStyle.Flex;
						fabpreview.style.backgroundImage = myLot.fabricator.logoImage as Texture2D;
					}
				});
			}
			else
			{
				lotInStoreButton.SetVisible(false);
				fabpreview.style.display = DisplayStyle.None;
			}
			// Store button visibility is set from storeUrl alone, whatever the fabricator branch
			// above did.
			lotInStoreButton.SetVisible(!string.IsNullOrEmpty(myLot.storeUrl));
			lotArticle.SetVisible(!string.IsNullOrEmpty(myLot.article));
			lotArticle.text = LanguageManager.GetTranslateWord("article_short") + " " + myLot.article;

		}

		
		// The reload-from-database button is shown only to users whose settings contain "EditLot".
		updateLot.SetVisible(UGlobalParameters.CurrentUser.Settings.HasSettings("EditLot"));
		settingsBlok.SetVisible(isRenamable);
		settingsBlok.SetEnabled(isResizeble);

		UpdateActions(isReplacable, IsEditableUserTexture, IsDeletebale, IsEditableModel && !UITMain.InIsolateMode);

		UpdateStatus();
		UpdatePublish();
		SetStrings();
		UpdateOwner();
		UpdateShareStatus();
		lotDescriptionBlok.SetVisible(!string.IsNullOrEmpty(myLot.description));

		Label description = lotDescriptionBlok.Q<Label>("lot-description");
		description.text = myLot.description;
		// Resets the description scroll so each lot's text starts at the top.
		var scroll = lotDescriptionBlok.Q<ScrollView>();
		scroll.verticalScroller.value = 0;
		lotHasChanges = false;
	}

	/// <summary>
	/// Hides the whole actions block when no action is allowed. Otherwise it toggles each button on
	/// its own.
	/// </summary>
	private void UpdateActions(bool replace, bool colorCorrect, bool delete, bool isEditableModel)
	{
		if (replace || colorCorrect || delete || isEditableModel)
		{
			actionsBlok.SetVisible(true);
			reloadButton.SetVisible(replace);
			deleteButton.SetVisible(delete);
			colorCorrButton.SetVisible(colorCorrect);
			editModelMenuBlok.SetVisible(isEditableModel);
		}
		else
		{
			actionsBlok.SetVisible(false);
		}
	}

	/// <summary>
	/// Dirty flag set by every edit handler and cleared by UpdateLot and by a successful save.
	/// </summary>
	private bool lotHasChanges = false;
	/// <summary>
	/// Created the first time the type field gets focus and reused after that.
	/// </summary>
	private PDropDown filtersDD = null;
	/// <summary>
	/// Type filter currently on the lot. ReplaceLotTypeFilter removes its id before adding the new
	/// one.
	/// </summary>
	private Filters.item currentLotTypeFilter = null;
	
	/// <summary>
	/// Shows the first filter of the group whose id is in the lot's filter list. If none matches,
	/// the field is reset and currentLotTypeFilter keeps its old value.
	/// </summary>
	private void UpdateLotType()
	{
		if (lotTypesFilterGroup == null) return;
		for(int i = 0; i < lotTypesFilterGroup.filters.Count; i++)
		{
			if(myLot.filters.Contains(lotTypesFilterGroup.filters[i].id))
			{
				typeInput.SetValueWithoutNotify(lotTypesFilterGroup.filters[i].name);
				currentLotTypeFilter = lotTypesFilterGroup.filters[i];
				return;
			}
		}
		typeInput.Reset();
	}

	/// <summary>
	/// Runs on focus of the type field. The dropdown lists the filters whose caption matches the
	/// typed text. The chosen index is mapped back by repeating the same GetFiltersByCaption query,
	/// so both lists must come from the same text.
	/// </summary>
	private void OnShowLotFilter()
	{
		if (lotTypesFilterGroup == null) return;
		if (filtersDD == null) filtersDD = new PDropDown();
		filtersDD.Show((val) =>
		{
			List<Filters.item> filters = lotTypesFilterGroup.GetFiltersByCaption(typeInput.value);
			if (filters.Count >= val)
			{
				ReplaceLotTypeFilter(currentLotTypeFilter, filters[val]);
				currentLotTypeFilter = filters[val];
				UpdateLotType();
			}
		}, -1, GetFiltersList(), typeInput);
	}

	/// <summary>
	/// Creates the filter list if it is missing. Removing the old id first keeps a single type
	/// filter on the lot, and a null old item just adds the new one.
	/// </summary>
	private void ReplaceLotTypeFilter(Filters.item _old, Filters.item _new)
	{
		if (myLot.filters == null) myLot.filters = new List<string>();
		if (_old != null) myLot.filters.Remove(_old.id);
		if (_new != null) myLot.filters.Add(_new.id);
	}

	/// <summary>
	/// Returns an empty list when no group is configured, so the dropdown then shows nothing.
	/// </summary>
	private List<string> GetFiltersList()
	{
		List<string> res = new List<string>();
		if (lotTypesFilterGroup == null) return res;
		List<Filters.item> filters = lotTypesFilterGroup.GetFiltersByCaption(typeInput.value);
		for (int i = 0; i < filters.Count; i++) res.Add(filters[i].name);
		return res;
	}

	/// <summary>
	/// Refreshes the list only once the dropdown exists, so typing before the first focus does
	/// nothing.
	/// </summary>
	private void OnLotTypeChange(string _val)
	{
		if (filtersDD == null) return;
		filtersDD.UpdateList(GetFiltersList());
	}
	
	/// <summary>
	/// Guards against overlapping owner requests and is cleared in the coroutine's completion
	/// callback. The block is hidden at the start of each call so a previous lot's owner never
	/// stays visible. An owner is fetched only when ownership is set and showOwnerInfo is true.
	/// </summary>
	private bool updateOwnerInProcess = false;
	private void UpdateOwner()
	{
		ownerBlok.SetVisible(false);

		if (updateOwnerInProcess || string.IsNullOrEmpty(myLot.ownership) || !myLot.showOwnerInfo)
			return;

		updateOwnerInProcess = true;
		CommonHelper.RunCoroutine(catSettings.userObject.Library.GetOwnerInfo(myLot.ownership, UpdateOwnerInfo, (string err)=> {
			ownerBlok.SetVisible(false);
		}), () => {
			updateOwnerInProcess = false;
		});
	}

	/// <summary>
	/// Null data hides the block. The avatar is cleared before the new picture loads so the
	/// previous owner's image does not linger, and it is set only if a texture arrives.
	/// </summary>
	private void UpdateOwnerInfo(Hashtable data)
	{
		if (data == null)
		{
			ownerBlok.SetVisible(false);
			return;
		}

		ownerBlok.Q<Label>("OwnerName").text = CUtility.TryGetString(data, "name", string.Empty);
		ownerBlok.Q<VisualElement>("OwnerAvatar").style.backgroundImage = null;
		ownerBlok.SetVisible(true);
		string avatarUrl = CUtility.TryGetString(data, "picture", string.Empty);
		if(!string.IsNullOrEmpty(avatarUrl))
		{
			CommonHelper.RunCoroutine(LoadManager.LoadGUITexture(avatarUrl, (tex) =>
			{
				if (tex != null) ownerBlok.Q<VisualElement>("OwnerAvatar").style.backgroundImage = tex as Texture2D;
			}));
		}
	}

	/// <summary>
	/// The whole publish container is hidden for libraries that cannot share, for external
	/// categories and for group-furniture, wall-template and typal-room lots. Otherwise it shows
	/// when rendering is complete or absent and publishing is neither in process nor rejected.
	/// Example: a published lot with a completed task shows the container with only the unpublish
	/// button.
	/// </summary>
	private void UpdatePublish()
	{
		if (myTrullyLotCategory == null || myTrullyLotCategory.Lib == null || !myTrullyLotCategory.Lib.CanShareLots || myTrullyLotCategory.IsExternalInHierarchy || 
			myLot.groupType == CatalogType.GroupFurniture || myLot.groupType == CatalogType.WallTemplate || myLot.groupType == CatalogType.TypalRoom)
		{
			publishButton.parent.SetVisible(false);
			return;
		}
        publishButton.parent.SetVisible((myLot.TaskStatus == RenderTaskStatus.Complete || myLot.TaskStatus == RenderTaskStatus.None) &&
                                        (myLot.PublishStatus != PublishType.InProcess && myLot.PublishStatus != PublishType.Rejected));

        publishButton.SetVisible(myLot.PublishStatus == PublishType.NONE || myLot.PublishStatus == PublishType.UnPublished);
		unPublishButton.SetVisible(myLot.PublishStatus == PublishType.Published);
	}

	/// <summary>
	/// Handler for OnLotChange; both flags are ignored and a full refresh runs.
	/// </summary>
	private void ReloadLot(bool upd2D, bool upd3D)
	{
		if (myLot != null)
		{
			UpdateLot(myLot);
		}
	}
	
	/// <summary>
	/// The model status badge applies only to the user's own 3D objects. It is hidden when there is
	/// no render task or the import finished without error, and otherwise it shows the task status
	/// text and colour.
	/// </summary>
	private void UpdateStatus()
	{
		VisualElement statuBlok = main.Q<VisualElement>("modelStatusBlok");
		bool show = true;
		if (myLot.isMyLot && myLot.rootType == CatalogType.Object3D)
		{
			show = myLot.TaskStatus == RenderTaskStatus.None || (myLot.ImportDone && !myLot.ImportDoneError);
		}

		statuBlok.SetVisible(!show);
		if (!show)
		{
			statuBlok.Q<Label>().text = WidgetCommonElement.GetTextStatus(myLot.TaskStatus);
			statuBlok.style.backgroundColor = WidgetGUICOntroller.ColorGetStatusColor(myLot.TaskStatus);
		}
	}

	/// <summary>
	/// Shows a badge for exactly the two publish states, in process and rejected, for which
	/// UpdatePublish hides its container.
	/// </summary>
	private void UpdateShareStatus()
	{
		VisualElement statuBlok = main.Q<VisualElement>("shareStatusBlok");

		if (myLot.PublishStatus == PublishType.InProcess || myLot.PublishStatus == PublishType.Rejected)
		{
			statuBlok.SetVisible(true);
			statuBlok.Q<Label>().text = WidgetCommonElement.GetShareStatusText(myLot.PublishStatus);
			statuBlok.style.backgroundColor = WidgetGUICOntroller.GetShareStatusColor(myLot.PublishStatus);
		}
		else
		{
			statuBlok.SetVisible(false);
		}
	}

	/// <summary>
	/// Shows the cached preview at catalog element size at once, then loads one sized to the
	/// element's resolved width times the interface scale. Example: width 200 and scale 1.5 request
	/// 300 pixels. If no image results, the lot colour fills the preview instead.
	/// </summary>
	private void UpdatePreview()
	{
		int previewSize = Mathf.RoundToInt(preview.resolvedStyle.width * GLobalUI.InterfaceScale);
		preview.style.backgroundImage = StyleKeyword.Null;
		if (myLot.GetPreviewImage(catSettings.lotElementSizePixels) != null)
		{
			preview.style.backgroundImage = myLot.GetPreviewImage(catSettings.lotElementSizePixels) as Texture2D;
		}
		CommonHelper.RunCoroutine(myLot.LoadPreviewImage(previewSize), () =>
		{
			if(preview != null && myLot.GetPreviewImage(previewSize) != null)
			{
				preview.style.backgroundImage = myLot.GetPreviewImage(previewSize) as Texture2D;
				preview.style.backgroundColor = StyleKeyword.Null;
			}
			else
			{
				preview.style.backgroundImage = StyleKeyword.Null;
				preview.style.backgroundColor = myLot.color;
			}
			UpdateLotCaption();
		});
	}

	/// <summary>
	/// Runs after the preview load. An own 3D object with no preview image shows its caption in
	/// place of the picture.
	/// </summary>
	private void UpdateLotCaption()
	{
		if(myLot.isMyLot && myLot.rootType == CatalogType.Object3D && preview.resolvedStyle.backgroundImage == null)
		{
			preview.style.backgroundImage = StyleKeyword.Null;
			preview.style.backgroundColor = StyleKeyword.Null;
			lotCaptionBlok.SetVisible(true);
			lotCaption.text = myLot.caption;
		}
		else
		{
			lotCaptionBlok.SetVisible(false);
		}
	}

	/// <summary>
	/// Uses the same axis mapping as the submit handlers: length is z, width is x and height is y.
	/// </summary>
	void SetStrings()
	{
		if (myLot == null) return;

		if (lengthInput != null)
			lengthInput.MetricValue = myLot.size.z;
		if (widthInput != null)
			widthInput.MetricValue = myLot.size.x;
		if (heightInput != null)
			heightInput.MetricValue = myLot.size.y;

		if (lotNameInput != null)
			lotNameInput.SetValueWithoutNotify(myLot.caption);
	}

	/// <summary>
	/// Pointer and mouse callbacks for dragging are registered on this element in InitLot.
	/// </summary>
	VisualElement preview = null;
	#region main Render
	/// <summary>
	/// Runs once per instance because of the inited guard. It looks up the named elements from the
	/// layout, binds translations and wires the handlers. The handlers read myLot when they fire,
	/// so they always act on the lot currently shown.
	/// </summary>
	public override void Init(VisualTreeAsset _vta)
	{
		if (inited) return;
		base.Init(_vta);
		preview = main.Q<VisualElement>("Preview");


		actionsBlok = main.Q<VisualElement>("LotActionsBlok");

		colorCorrButton = actionsBlok.Q<VisualElement>("ColorCorrButton");
		colorCorrButton.AddManipulator(new Clickable(OnStartEditUserTexture));
		UITTranslationsManager.BindLabel(colorCorrButton.Q<Label>(), "color correction");

		reloadButton = actionsBlok.Q<VisualElement>("ReloadLot");
		reloadButton.AddManipulator(new Clickable(OnReloadButton));
		UITTranslationsManager.BindLabel(reloadButton.Q<Label>(), "Replace");

		deleteButton = actionsBlok.Q<PIconButton>("DeleteLot");
		deleteButton.clicked += OnDeleteButton;

		lotInStoreButton = window.Q<VisualElement>("LotInStoreButton");
		lotInStoreButton.AddManipulator(new Clickable(() => ShowLotInStore()));
		UITTranslationsManager.BindLabel(lotInStoreButton.Q<Label>(), "open lot url");
		
	
		matTypeBlok = window.Q<VisualElement>("MatTypeBlok");
		UITTranslationsManager.BindLabel(matTypeBlok.Q<Label>("Caption"), "material");
		matTypeBlok.AddManipulator(new Clickable(OnChooseType));

		window.Q<PIconButton>("CopyLotID").clicked += () => CopyIDToClipboard();

		showInCat = window.Q<PIconButton>("FindInCat");
		showInCat.clicked += () =>
		{
			UITMain.CatalogController.FindAndShowLot(myLot);
			OnClose();
		};
		new UITTooltipObject(showInCat, "open containing folder");

		updateLot = window.Q<PIconButton>("UpdateLot");
		updateLot.clicked += UpdateLot;

		fabpreview = main.Q<VisualElement>("FabIcon");
		fabpreview.AddManipulator(new Clickable(() => OnOpenFabricatorURL()));

		publishButton = window.Q<VisualElement>("PublishButton");
		UITTranslationsManager.BindLabel(publishButton.Q<Label>(), "publish");
		publishButton.AddManipulator(new Clickable(OnPublish));
		
		unPublishButton = window.Q<VisualElement>("UnPublishButton");
		UITTranslationsManager.BindLabel(unPublishButton.Q<Label>(), "unpublish");
		unPublishButton.AddManipulator(new Clickable(OnUnpublish));

		lotCaptionBlok = main.Q<VisualElement>("lotCaptionBlok");
		lotCaption = lotCaptionBlok.Q<Label>("lotCaption");

		window.Q<VisualElement>("PublishBlok").Q<PIconButton>("AboutButton").clicked += OnShowAboutPublish;

		// Every float input in the card is initialised before the dimension blocks wrap their
		// fields.
		var a = main.Query<PFloatInputField>().ToList();
		for(int i = 0; i < a.Count; i++)
		{
			a[i].Init();
		}

		settingsBlok = main.Q<VisualElement>("SettingsBlok");

		// Each dimension block sends its end-of-edit value to a submit handler, and the length
		// field writes size.z.
		var l = new PFloatInputBlok(settingsBlok.Q<VisualElement>("LengthParent"));
		if (l != null)
		{
			lengthInput = l.myField;

			if (lengthInput != null)
			{
				lengthInput.onEndEdit += OnSubmitLotLength;
			}
			UITTranslationsManager.BindLabel(l.caption, "78_length");
		}

		var w = new PFloatInputBlok(settingsBlok.Q<VisualElement>("WidthParent"));
		if (w != null)
		{
			widthInput = w.myField;

			if (widthInput != null)
			{
				widthInput.onEndEdit += OnSubmitLotWidth;
			}
			UITTranslationsManager.BindLabel(w.caption, "32_width");
		}

		var h = new PFloatInputBlok(settingsBlok.Q<VisualElement>("HeightParent"));
		if (h != null)
		{
			heightInput = h.myField;

			if (heightInput != null)
			{
				heightInput.onEndEdit += OnSubmitLotHeight;
			}
			UITTranslationsManager.BindLabel(h.caption, "31_height");
		}

		renameBlok = main.Q<VisualElement>("RenameBlok");
		lotNameInput = renameBlok.Q<VisualElement>("LotNameParent").Q<PInputField>();
		// Both submit and end of edit go to the same handler, so leaving the field commits the
		// name just as Enter does.
		lotNameInput.onSubmit += OnSubmitLotName;
		lotNameInput.onEndEdit += OnSubmitLotName;
		lotNameInput.onCancel += OnCancelLotName;

		UITTranslationsManager.BindLabel(renameBlok.Q<Label>("Caption"), "54_name");

		// The article field is placed inside the rename block with a fixed width of 93 and at most
		// 255 characters.
		articleBlok = new UITTextfieldModule();
		articleBlok.Init(renameBlok);
		articleBlok.main.style.maxWidth = articleBlok.main.style.width = 93;
		articleBlok.MaxTextLengh = 255;
		UITTranslationsManager.BindLabel(articleBlok.caption, "article");
		articleBlok.onEndEdit += OnSubmitLotArtice;

		articleBlok.main.style.borderTopWidth = 0;
		articleBlok.main.style.paddingBottom = articleBlok.main.style.paddingRight = articleBlok.main.style.paddingTop = 0;
		articleBlok.main.style.paddingLeft = 8;
		articleBlok.main.style.flexGrow = 0;
		articleBlok.main.style.flexShrink = 0;

		objectTypeBlok = renameBlok.Q<VisualElement>("TypeBlok");
		UITTranslationsManager.BindLabel(objectTypeBlok.Q<Label>("Caption"), "object type");

		typeInput = objectTypeBlok.Q<PInputField>();
		typeInput.CheckPlaceHolder();
		UITTranslationsManager.BindLabel(typeInput.placeHolder, "write type of an object");
		
		objectTypeBlok.Q<PIconButton>("AboutButton").clicked += () =>
		{
			ReleaseNoteManager.handler.ShowInfoBanneraByAlias("info.whatisit", objectTypeBlok.Q<PIconButton>("AboutButton"));
		};

		typeInput.onChange += OnLotTypeChange;
		typeInput.onFocus += OnShowLotFilter;

		// The bottom block is the read-mode area. The article and caption labels are made
		// selectable so their text can be copied.
		bottomBlok = window.Q<VisualElement>("BottomBlok");
		lotArticle = bottomBlok.Q<Label>("LotArticle");
		lotArticle.selection.isSelectable = true;
		window.Q<Label>("LotCaption").selection.isSelectable = true;

		ownerBlok = bottomBlok.Q<VisualElement>("OwnerBlok");

		// Opens the model import UI for the current lot and closes the card.
		editModelMenuBlok = window.Q<VisualElement>("ImportModelMenuBlok");
		editModelMenuBlok.AddManipulator(new Clickable(() =>
		{
			UITHintManager.ShowHintFromTranslation("Try open preview model UI");
			UITMain.ShowImportModelUI(myLot);
            OnClose();
		}));

		UITTranslationsManager.BindLabel(editModelMenuBlok.Q<Label>(), "edit model");

		// Блокировка
		var blockedEditBlok = LockedElementManager.BindElement(editModelMenuBlok,
			LockedElementManager.LockedElementType.diamondMiddleRight,
			"editor.editmodel",
			"locked.editmodel");
		// Makes the lock overlay's background fully transparent.
		blockedEditBlok.Q<VisualElement>("Bg").style.backgroundColor = new Color(0, 0, 0, 0);

		lotDescriptionBlok = window.Q<VisualElement>("LotDescriptionBlok");

		inited = true;
	}

    /// <summary>
    /// Focusing the window moves focus off any input field, and the close and save wait one frame.
    /// End-of-edit handlers triggered by that focus change can therefore set lotHasChanges before
    /// SaveLot checks it.
    /// </summary>
    public override void OnClose()
    {
		window.Focus();
		CommonHelper.WaitForFrame(() =>
		{
			base.OnClose();
			SaveLot();
		});
	}

    /// <summary>
    /// Looks up the material-type lot that matches the lot's props. If none matches, the caption
    /// and icon keep their previous content.
    /// </summary>
    private void UpdateMatType()
	{
		Lot l = MaterialsManager.GetMaterialTypeLotByProps(myLot.props);
		if (l != null)
		{
			matTypeBlok.Q<Label>("MatCaption").text = l.caption;
			matTypeBlok.Q<VisualElement>("MatTypeIcon").style.backgroundImage = MaterialsManager.GetMaterialTypePreview(myLot) as Texture2D;
		}
	}
	/// <summary>
	/// The editor may return a different lot. A new id triggers a full re-initialisation, and
	/// otherwise only the preview is refreshed.
	/// </summary>
	private void OnStartEditUserTexture()
	{
		UserLotManager.StartEditUserTexture(myLot, OnEndEditTexture, null, myCurrentLotElementCategory);
	}

	private void OnEndEditTexture(Lot _lot)
	{
		if (_lot != null && !_lot.id.Equals(myLot.id))
		{
			InitLot(_lot);
		}
		else
		{
			UpdatePreview();
		}
	}

	/// <summary>
	/// Material lots get the texture publishing banner and all other lots get the model banner.
	/// </summary>
	private void OnShowAboutPublish()
    {
		if (myLot.rootType == CatalogType.Material)
		{
			ReleaseNoteManager.handler.ShowInfoBanneraByAlias("info.publishTexture", window.Q<VisualElement>("PublishBlok")?.Q<PIconButton>("AboutButton"));
		}
		else
		{
			ReleaseNoteManager.handler.ShowInfoBanneraByAlias("info.publishModel", window.Q<VisualElement>("PublishBlok")?.Q<PIconButton>("AboutButton"));
		}
	}

    /// <summary>
    /// Opens the material-type picker 200 pixels to the right of the mouse. The picked alias comes
    /// back through OnChangeIndex.
    /// </summary>
    private void OnChooseType()
	{
		UGlobalParameters.handler.matTypesGUI.transform.parent.gameObject.SetActive(true);
		UGlobalParameters.handler.matTypesGUI.SetUserTextureData(OnChangeIndex);
		UGlobalParameters.handler.matTypesGUI.transform.position = InputVCR.handler.mousePosition + Vector3.right * 200;
	}

	/// <summary>
	/// Copies the props of the chosen type lot onto this lot and marks it dirty. The change is
	/// saved on close.
	/// </summary>
	private void OnChangeIndex(string alias)
	{
		myLot.props = MaterialsManager.GetMaterialTypeLot(alias).props;
		UpdateMatType();
		lotHasChanges = true;
	}

	/// <summary>
	/// Negative input clamps to zero, so -5 stores 0. This applies to all three dimension handlers.
	/// </summary>
	private void OnSubmitLotWidth(float _val)
	{
		myLot.size.x = Mathf.Max(_val, 0);
		lotHasChanges = true;
	}

	private void OnSubmitLotLength(float _val)
	{
		myLot.size.z = Mathf.Max(_val, 0);
		lotHasChanges = true;
	}

	private void OnSubmitLotHeight(float _val)
	{
		myLot.size.y = Mathf.Max(_val, 0);
		lotHasChanges = true;
	}

	/// <summary>
	/// An empty name is rejected by restoring the current caption. A non-empty name is stored,
	/// marks the lot dirty and hides the wrong-input marker that OnPublish may have shown.
	/// </summary>
	private void OnSubmitLotName(string _name)
	{

		if (string.IsNullOrEmpty(_name))
		{
			lotNameInput.SetValueWithoutNotify(myLot.caption);
		}
		else
		{
			myLot.caption = _name;

			lotHasChanges = true;
		}

		if (!string.IsNullOrEmpty(_name))
			renameBlok.Q<VisualElement>("wrongInput").SetVisible(false);
	}

	/// <summary>
	/// The value is stored as entered, including an empty string.
	/// </summary>
	private void OnSubmitLotArtice(string _article)
	{
		myLot.article = _article;
		lotHasChanges = true;
	}

	private void OnCancelLotName()
	{
		if (lotNameInput != null)
			lotNameInput.SetValueWithoutNotify(myLot.caption);
	}

	/// <summary>
	/// An empty caption blocks publishing and shows the wrong-input marker. Otherwise the lot is
	/// shared only when the real category is editable.
	/// </summary>
	private void OnPublish()
	{
		if (string.IsNullOrEmpty(myLot.caption))
		{
			renameBlok.Q<VisualElement>("wrongInput").SetVisible(true);
			UITHintManager.ShowHintFromTranslation("lot caption can't be empty");
			return;
		}

		if (myTrullyLotCategory != null && myTrullyLotCategory.Lib != null && myTrullyLotCategory.Lib.IsEditable)
			CommonHelper.RunCoroutine(PublishLot());
	}

	/// <summary>
	/// Unsaved edits are saved first so the shared version includes them. The hint then reads the
	/// status after sharing, which is either published or on moderation.
	/// </summary>
	private IEnumerator PublishLot()
	{
		if (lotHasChanges)
			yield return SaveLotIE();
		yield return myTrullyLotCategory.Lib.EditableLibrary.Share(myLot, null, () => {
			UITHintManager.ShowHintFromTranslation(myLot.PublishStatus == PublishType.Published ? "lot published" : "lot on moderation");
		}, (string val) => { });
	}

	private void OnUnpublish()
	{
		if (myTrullyLotCategory != null && myTrullyLotCategory.Lib != null && myTrullyLotCategory.Lib.IsEditable)
			CommonHelper.RunCoroutine(myTrullyLotCategory.Lib.EditableLibrary.Unshare(myLot, null, () => {
				UITHintManager.ShowHintFromTranslation("lot unpublished");
			}, (string val) => { }));
	}

	/// <summary>
	/// For own materials this opens texture replacement. For own 3D windows, doors and walls it
	/// opens the window editor and closes the card, and other types do nothing.
	/// </summary>
	private void OnReloadButton()
	{
		if (myLot == null || !myLot.isMyLot) return;

		if (myLot.rootType == CatalogType.Material)
		{
			UpdateTexture();
		}
		else if (myLot.rootType == CatalogType.Object3D)
		{
			if(myLot.groupType == CatalogType.Windows || myLot.groupType == CatalogType.Doors || myLot.groupType == CatalogType.Walls)
			{
				WECommonGUI.handler.StartEditWindow(myLot, myCurrentLotElementCategory);
				OnClose();
			}
		}
	}

	private void UpdateTexture()
	{
		catSettings.uploadTextureWindow.ShowWindow(OnClose, catSettings, OnAddTextureToCat);
	}

	/// <summary>
	/// Images with an alpha channel are encoded as PNG and all others as JPG. The global busy flag
	/// stays set until the coroutine completes. Without a lot, a new one is created in the real
	/// category or the common objects; otherwise the lot is saved with the new bytes, and its
	/// texture is then re-applied to objects in the current flat.
	/// </summary>
	private void OnAddTextureToCat(Texture2D _t)
	{
		if (_t == null)
			return;

		UGlobalParameters.Busy = true;


		byte[] bytes = null;
		string extension = "jpg";
		if (UnityEngine.Experimental.Rendering.GraphicsFormatUtility.HasAlphaChannel(_t.graphicsFormat))
		{
			bytes = _t.EncodeToPNG();
			extension = "png";
		}
		else
		{
			bytes = _t.EncodeToJPG();
			extension = "jpg";
		}

		if (myLot == null)
		{
			CommonHelper.RunCoroutine(UGlobalParameters.CurrentUser.CurrentElibrary.CreateLot(UpdateLot, (string err) =>
			{

			}, _t.name, myTrullyLotCategory != null ? myTrullyLotCategory : UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects,
			null, false, null, null, null, null, null, nameof(FileType.fbx), null, nameof(FileType.jpg), bytes), () =>
			{
				UGlobalParameters.Busy = false;
			});
		}
		else
		{
			CommonHelper.RunCoroutine(UGlobalParameters.CurrentUser.CurrentElibrary.SaveLot(myLot, UpdateLot, (string err) =>
			{

			}, myTrullyLotCategory != null ? myTrullyLotCategory : UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects, null, false, false, bytes, extension), () =>
			{
				UGlobalParameters.Busy = false;
				CommonHelper.RunCoroutine(UserLotManager.ApplyNewTextureToObjects(ProjectsManager.CurrentFlat, myLot));
			});
		}

	}

	/// <summary>
	/// Asks for confirmation and closes the card before deleting. Favorites are removed from the
	/// team's saved list when the user is in a team, and from the user's own list otherwise.
	/// Editable lots are removed from the library and then from the opened-from category so that
	/// list updates.
	/// </summary>
	private void OnDeleteButton()
	{
		if (myLot == null) return;

		ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"), LanguageManager.GetTranslateWord("delete lot"),
			 LanguageManager.GetTranslateWord("217_yes"), LanguageManager.GetTranslateWord("218_no"), null, () =>
			 {
				 OnClose();

				 if (myLot.groupType == CatalogType.Favorites)
				 {
					 CommonHelper.RunCoroutine((UGlobalParameters.CurrentUser.InTeam ?
						 UGlobalParameters.CurrentUser.CurrentTeam.SavedObjectApi : UGlobalParameters.CurrentUser.SavedObjectApi).DeleteFromSaved(myLot, () =>
						 {
							 UITHintManager.ShowHintFromTranslation("Lot deleted successfully");
						 }, (string err) =>
						 {
							 UITHintManager.ShowHintFromTranslation("Error when delete model");
						 }, myCurrentLotElementCategory));
				 }
				 else if (IsEditable)
				 {
					 CommonHelper.RunCoroutine(ELibrary.RemoveLot(myLot, myTrullyLotCategory, () =>
					 {
						 UITHintManager.ShowHintFromTranslation("Lot deleted successfully");
						 if (myCurrentLotElementCategory != null)
						 {
							 myCurrentLotElementCategory.RemoveLot(myLot);
						 }
					 }, (string err) =>
					 {
						 UITHintManager.ShowHintFromTranslation("Error when delete lot");
					 }));
				 }
				 else
					 UITHintManager.ShowHintFromTranslation("Error when delete lot");
			 }, true, true);

	}

	/// <summary>
	/// Opens the fabricator site, then logs the click. The analytics id is "fabricator id / lot
	/// id".
	/// </summary>
	private void OnOpenFabricatorURL()
	{
		if (myLot == null || myLot.fabricator == null || string.IsNullOrEmpty(myLot.fabricator.webSite))
			return;

		Application.OpenURL(myLot.fabricator.webSite);
		string uid = myLot.id;

		Hashtable eventData = new Hashtable();
		if (myLot.fabricator != null)
		{
			eventData.Add("brandID", myLot.fabricator.id);
			uid = myLot.fabricator.id + " / " + myLot.id;
		}
		eventData.Add("lotID", myLot.id);
		eventData.Add("clickURL", myLot.storeUrl);
		AnalitycsSender.AddAction("uicatalog.lotbrandclick", JSON.JsonEncodeH(eventData));
		AnalyticsManager.CustomEvent("project_event", "uicatalog_lotbrandclick", UGlobalParameters.ProjectId, uid, myLot.fabricator.webSite);
	}

	/// <summary>
	/// Same pattern as the fabricator link, but for the lot's store address.
	/// </summary>
	private void ShowLotInStore()
	{
		if (myLot == null || string.IsNullOrEmpty(myLot.storeUrl))
			return;

		Application.OpenURL(myLot.storeUrl);

		string uid = myLot.id;

		Hashtable eventData = new Hashtable();
		if(myLot.fabricator != null)
        {
			eventData.Add("brandID", myLot.fabricator.id);
			uid = myLot.fabricator.id + " / " + myLot.id;
		}
		eventData.Add("lotID", myLot.id);
		eventData.Add("clickURL", myLot.storeUrl);
		AnalitycsSender.AddAction("uicatalog.lotinstoreclick", JSON.JsonEncodeH(eventData));
		AnalyticsManager.CustomEvent("project_event", "uicatalog_lotinstorelick", UGlobalParameters.ProjectId, uid, myLot.storeUrl);
	}

    /// <summary>
    /// Overload with no parameters, bound to the reload button. It refetches the lot from the
    /// database instead of redrawing from memory.
    /// </summary>
    private void UpdateLot()
    {
		CommonHelper.RunCoroutine(UpdateLotFromBDIE());
    }

    /// <summary>
    /// Disables the card during the fetch and clears cached previews so new ones load.
    /// CallChangeCallback then raises OnLotChange, which redraws the card through ReloadLot.
    /// </summary>
    private IEnumerator UpdateLotFromBDIE()
    {
		main.SetEnabled(false);
		myLot.ClearPreviews();
		yield return CatalogObjectStatic.UpdateLotFromBDIE(myLot.id);
		myLot.CallChangeCallback();
		main.SetEnabled(true);
	}
	#endregion
	
	public void CopyIDToClipboard()
	{
		GUIUtility.systemCopyBuffer = myLot.id;
		UITHintManager.ShowHintFromTranslation("copied to clipboard");
	}
	
	/// <summary>
	/// Fire-and-forget wrapper used on close. PublishLot awaits SaveLotIE directly instead.
	/// </summary>
	private void SaveLot()
	{
		CommonHelper.RunCoroutine(SaveLotIE());
	}

	/// <summary>
	/// Saves only own lots with pending edits. The flag is cleared only on success, so a failed
	/// save is tried again on the next close.
	/// </summary>
	private IEnumerator SaveLotIE()
	{
		if (lotHasChanges && myLot != null && myLot.isMyLot)
		{
			yield return ELibrary.SaveLot(myLot, (Lot l)=>
			{
				lotHasChanges = false;
				UITHintManager.ShowHintFromTranslation("lot saved");
			}, (string err) => 
			{
				UITHintManager.ShowHintFromTranslation("error saving lot");
			}, myTrullyLotCategory);
		}
	}

	/// <summary>
	/// Tracks whether the pointer is over the preview. The dragger is given its negation as a
	/// predicate.
	/// </summary>
	bool mouseOverLotCard = false;
	Vector3 startPos = Vector3.zero;
	bool inDrag = false;
	/// <summary>
	/// Set on every ShowLot from its canDrag argument.
	/// </summary>
	bool canDragLot = true;
	#region DRAG

	/// <summary>
	/// Leaving the preview while dragging closes the card, and the drag coroutine keeps running.
	/// </summary>
	private void OnMouseLeavePreview(MouseLeaveEvent ev)
    {
		if (inDrag)
			OnClose();
		mouseOverLotCard = false;
	}

	private void OnMouseEnterPreview(MouseEnterEvent ev)
    {
		mouseOverLotCard = true;
	}

    /// <summary>
    /// Only the left button starts a drag. A ghost copy of the preview is created under the action
    /// windows root and follows the mouse.
    /// </summary>
    private void OnPointerDown(PointerDownEvent _ev)
	{
		if (_ev.button != 0)
			return;

		if (!canDragLot)
			return;

		CommonHelper.RunCoroutine(Drag(UITLotElement.GetDraggetLotElementInstance(preview, UITMain.ActionWindowsRootVisualElement, UITMain.uiScale, Color.white)));
		startPos = Input.mousePosition;
	}

	/// <summary>
	/// Each frame converts the mouse's screen position, which has a bottom-left origin, to UI
	/// coordinates, which have a top-left origin, by flipping y and dividing by the UI scale, then
	/// adds the element offset. Example: screen height 1080, mouse y 80 and scale 2 give a top of
	/// 500 plus delta.y. The loop ends on release or when the dragger reports completion.
	/// </summary>
	private IEnumerator Drag(VisualElement _el)
	{
		bool stopDrag = false;
		inDrag = true;
		CommonHelper.RunCoroutine(UITLotDragger.DragLot(myLot, ()=>
		{
			stopDrag = true;
		}, ()=> { return !mouseOverLotCard; }));

		while (Input.GetMouseButton(0))
		{

			_el.style.left = Input.mousePosition.x/UITMain.uiScale + UITLotElement.delta.x;
			_el.style.top = (Screen.height - Input.mousePosition.y)/ UITMain.uiScale + UITLotElement.delta.y;

			if (stopDrag)
				break;

			yield return null;
		}

		OnPointerUp(_el);
		inDrag = false;
	}
	#endregion
	/// <summary>
	/// Removes the ghost element from the root once the drag ends.
	/// </summary>
	private void OnPointerUp(VisualElement _el)
	{
		UITMain.ActionWindowsRootVisualElement.Remove(_el);
	}
}


#pragma warning restore
