/*
 * Drives one catalog tile for a lot. Init builds the tile from a UXML template, wires its buttons
 * and pointer callbacks, and subscribes to lot and tariff events. Detaching the tile from its
 * panel unsubscribes it, and reattaching subscribes it again. A left press on a lot that is not
 * view-only shows a shared floating preview and runs Drag, which moves the preview alongside
 * UITLotDragger.DragLot. When the button is released or DragLot reports an instantiation,
 * OnPointerUp removes the preview and, if the cursor moved far enough, moves the lot into the
 * category under the cursor. UpdateState refreshes size, preview and every indicator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

public class UITLotElement
{
	public VisualElement main;	
	public Lot myLot;
	public Category myCat;
	public VisualElement preview;
	public VisualElement parent;
	public VisualElement locked;
	public VisualElement sharedBlok;
	public VisualElement copiedBlok;
	public VisualElement lotCaptionBlok;
	public Label lotCaption;
	private PIconButton fav;
	private PIconButton favActive;
	private PIconButton info;
	
	private Action<UITLotElement> onBeginDrag;
	private Action<UITLotElement> onEndDrag;
	
	private UITCatalogSettings catSettings;

	~UITLotElement() {
		Clear();
	}
	
	public void Init(Lot _lot, Category _mycat, VisualElement _parent, UITCatalogSettings _settings, Action _onBeginDrag = null, Action _onEndDrag = null)
	{
		catSettings = _settings;
		// The template's "RootElement" becomes the tile itself, so everything queried below must
		// exist inside it.
		main = UXMLElements.DefaultElements.LotElement.Instantiate().Q<VisualElement>("RootElement");
		
		parent = _parent;
		
		_parent.Add(main);
		
		myLot = _lot;
		
		myCat = _mycat;
		
		preview = main.Q<VisualElement>("Preview");
		fav = main.Q<PIconButton>("FavButton");
		favActive = main.Q<PIconButton>("FavActiveButton");
		info = main.Q<PIconButton>("InfoButton");
		sharedBlok = main.Q<VisualElement>("shared-blok");
		lotCaptionBlok = main.Q<VisualElement>("lotCaptionBlok");
		lotCaption = lotCaptionBlok.Q<Label>("lotCaption");
		
		new UITTooltipObject(sharedBlok.Q<VisualElement>("sharedblocked-icon"), "publish lost", null, ScrollViewMode.VerticalAndHorizontal, 1f, 0f, null);
		
		UpdatePublishStatus();
		
		// Drag begin and end notifications reach the category list only when it is a UITCatsList;
		// otherwise the onBeginDrag and onEndDrag calls in Drag do nothing.
		if (catSettings.currentCatsList is UITCatsList)
		{
			onBeginDrag += (catSettings.currentCatsList as UITCatsList).OnStartDragElement;
			onEndDrag += (catSettings.currentCatsList as UITCatsList).OnEndDragElement;
		}
		
		copiedBlok = main.Q<VisualElement>("copied-blok");
		copiedBlok.SetVisible(false);
		
		fav.clicked += OnLotFavChange;
		favActive.clicked += OnLotFavChange;
		info.clicked += OnShowInfo;
		
		main.RegisterCallback<PointerEnterEvent>(OnPointerEnter);
		main.RegisterCallback<PointerLeaveEvent>(OnPointerExit);
		main.RegisterCallback<PointerDownEvent>(OnPointerDown);

		// The lock overlay is added after the other children and brought to the front so it covers
		// the preview; UpdateLocked toggles its visibility.
		locked = UXMLElements.DefaultElements.lockBottomRight.Instantiate().Q<VisualElement>("RootPanel");
		
		main.Add(locked);
		
		locked.BringToFront();
		
		myLot.OnLotChange += OnLotChange;
		myLot.OnLotDelete += OnLotDelete;
		StoreManager.OnTariffChange += OnTariffChange;
		
		// Subscribe clears the handlers before adding them, so the subscription made here plus the
		// one made on attach does not register each handler twice.
		main.RegisterCallback<DetachFromPanelEvent>(_ => Clear());
		main.RegisterCallback<AttachToPanelEvent>(_ => Subscribe());
	}
	
	private void Subscribe()
	{
		Clear();
		myLot.OnLotChange += OnLotChange;
		myLot.OnLotDelete += OnLotDelete;
		StoreManager.OnTariffChange += OnTariffChange;
	}
	
	private void OnTariffChange(Hashtable data)
	{
		UpdatePublishStatus();
	}

	public void RemoveFromParent()
	{
		if (parent.Contains(main))
		{
			parent.Remove(main);
		}
	}
	
	void OnPointerEnter(PointerEnterEvent _ev)
	{
		fav.SetVisible(true);
		info.SetVisible(true);
	}

	void OnPointerExit(PointerLeaveEvent _ev)
	{
		fav.SetVisible(false);
		info.SetVisible(false);
	}
	
	/// <summary>
	/// Offset in UI units that puts the floating preview beside the cursor. With the cursor at
	/// (400,300), a screen height of 1080 and uiScale 2, left is 200+5=205 and top is 390+5=395.
	/// </summary>
	public static Vector2 delta
	{
		get { return 5 * Vector2.one; }
	}

	void OnPointerDown(PointerDownEvent _ev)
	{
		// While a replacement is in progress, any press picks this lot and skips dragging,
		// whatever the button.
		if (catSettings.ReplacementInProgress)
		{
			catSettings.onChooseLot.Invoke(myLot);
			return;
		}
		
		if (_ev.button != (int)MouseButton.LeftMouse)
		{
			return;
		}
		
		if (myLot.viewOnly)
		{
			// View-only lots open the quick store for materials and 3D objects; other types do
			// nothing.
			if (myLot.rootType == CatalogType.Material)
			{
				UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, "locked.usertexture");	
			} 
			else if (myLot.rootType == CatalogType.Object3D)
			{
				UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, "locked.usermodel");
			}
			return;
		}
		else {
			var draggetElementInstance = GetDraggetLotElementInstance(this.preview, UITMain.MainDocumentRootVisualElement, UITMain.uiScale, Color.white);
			CommonHelper.RunCoroutine(Drag(draggetElementInstance));
		}
		
		// OnPointerUp compares the release position with this press position to tell a click from
		// a drag.
		startPos = Input.mousePosition;
	}

	/// <summary>
	/// Reuses the single static preview element across drags; its picking mode is ignored so that
	/// hit tests fall through to the catalog underneath. Its position is set only when it is first
	/// created, and Drag updates it on later frames.
	/// </summary>
	public static VisualElement GetDraggetLotElementInstance(VisualElement _preview, VisualElement rootVisualElement, float uiScale, Color color) {
		if (draggetLot == null)
		{
			draggetLot = new VisualElement();
			draggetLot.pickingMode = PickingMode.Ignore;
			draggetLot.style.position = Position.Absolute;
			draggetLot.style.opacity = 0.75f;
			draggetLot.style.left = (Input.mousePosition.x / uiScale) + delta.x;
			draggetLot.style.top = ((Screen.height - Input.mousePosition.y) / uiScale) + delta.y;
		}

		// GetLotElementSize(2) is 118/2, which integer division makes 59, so the preview is 59×59.
		draggetLot.style.height = GetLotElementSize(2);
		draggetLot.style.width = GetLotElementSize(2);
		draggetLot.style.backgroundImage = _preview.style.backgroundImage;
		draggetLot.style.unityBackgroundImageTintColor = color;
			
		rootVisualElement.Add(draggetLot);
		return draggetLot;
	}

	private static int GetLotElementSize(int type = 1)
	{
		switch (type)
		{
			case 0 : return 242;
			case 2 : return 118/2;
			case 1 :
			default: return 240/2;
		}
	}

	/// <summary>
	/// Loops while the left button is held, moving the preview and running DragLot in parallel.
	/// DragLot's verification passes only when the cursor is off the catalog, and its instance
	/// callback sets stopDrag, which ends the loop early.
	/// </summary>
	IEnumerator Drag(VisualElement _el)
	{
		var stopDrag = false;
		onBeginDrag?.Invoke(this);
		CommonHelper.RunCoroutine(UITLotDragger.DragLot(myLot, () => {
			stopDrag = true;
		}, () => UITCatalogController.MouseOverCatalog==false));
		
		while(Input.GetMouseButton(0))
		{
			_el.style.left = (Input.mousePosition.x / UITMain.uiScale) + delta.x;
			_el.style.top = ((Screen.height - Input.mousePosition.y) / UITMain.uiScale) + delta.y;        
			if (stopDrag)
			{
				break;
			}
			yield return null;
		}
		OnPointerUp(_el);
		onEndDrag?.Invoke(this);
	}

	private static VisualElement draggetLot;

	/// <summary>
	/// Mirrors the check in CheckHoveredCat. Because &amp;&amp; binds tighter than ||, the null
	/// test guards only the Count test, so any target that has subcategories is rejected.
	/// </summary>
	public bool CanDragToCategoryValidator(Category cat)
	{
		if (myCat.IsExternalInHierarchy)
		{
			return false;
		}
		if (cat.ReadOnly || cat.TypesForUploading == Category.TypesAllowedForLoading.None || cat.categories != null && cat.categories.Count > 0)
		{
			return false;
		}

		return true;
	}
	
	Vector3 startPos;
	void OnPointerUp(VisualElement _el)
	{
		UITMain.MainDocumentRootVisualElement.Remove(_el);
		// A move of more than 5 screen pixels since the press counts as a drop onto a category.
		if ((Input.mousePosition - startPos).magnitude > 5)
		{
			CheckHoveredCat();
		}
	}

	private void CheckHoveredCat()
	{
		// A lot can only be moved within an editable library that has a category list to drop
		// onto.
		if (catSettings.currentCatsList == null || myCat == null || myCat.Lib == null || !myCat.Lib.IsEditable)
			return;

		var pickedElements = new List<VisualElement>();
		// Converts screen coordinates, whose origin is at the bottom-left, into panel coordinates,
		// whose origin is at the top-left, then picks every element under that point.
		catSettings.currentCatsList.main.panel.PickAll(new Vector2(Input.mousePosition.x / UITMain.uiScale, (Screen.height - Input.mousePosition.y) / UITMain.uiScale), pickedElements);
		
		foreach (var t in pickedElements)
		{
			var cat = (catSettings.currentCatsList as UITCatsList).FindCategoryByElemennt(t);
			if (cat != null)
			{
				// The first picked element that maps to a category decides the outcome; a
				// forbidden target only shows a hint.
				if (cat.myCat.ReadOnly || cat.myCat.TypesForUploading == Category.TypesAllowedForLoading.None || cat.myCat.categories != null && cat.myCat.categories.Count > 0 || myCat.IsExternalInHierarchy)
				{
					UITHintManager.ShowHintFromTranslation("action is impossible");
					return;
				}
				
				// The old parent and index let onError put the tile back where it was if the move
				// fails.
				var from_cat = myCat;
				var oldParent = parent;
				var oldIndex = oldParent.IndexOf(main);
				
				void onError(string err)
				{
					UITHintManager.ShowHintFromTranslation("failed moving lot");
					oldParent.Insert(oldIndex, main);
				}
				
				// A favorite is copied into the target category as a new lot and then deleted from
				// the saved list. The completion callback passed to RunCoroutine clears Busy.
				if (myLot.groupType == CatalogType.Favorites)
				{
					UGlobalParameters.Busy = true;
					CommonHelper.RunCoroutine(myCat.Lib.EditableLibrary.CreateLotFromSavedObject(myLot, delegate(Lot l)
					{
						UITHintManager.ShowHint(
							$"{LanguageManager.GetTranslateWord("lot moved to")} {cat.myCat.Caption}");
						CommonHelper.RunCoroutine(UGlobalParameters.CurrentUser.CurrentSavedObject.DeleteFromSaved(myLot, null, null, myCat));
					}, onError, cat.myCat), () => { UGlobalParameters.Busy = false; });
				}
				else
				{
					// Any other lot is moved from its own category to the target; the hint caption
					// is limited to 64 characters.
					CommonHelper.RunCoroutine(myCat.Lib.EditableLibrary.MoveLots(new List<Lot>() { myLot }, from_cat, cat.myCat, delegate()
					{
						UITHintManager.ShowHint($"{LanguageManager.GetTranslateWord("lot moved to")} {CommonAPI.LimitString(cat.myCat.Caption, 64)}");
					}, onError));
				}
				return;
			}
		}
	}
	
	void OnShowInfo()
	{
		catSettings.lotCard.ShowLot(myLot, catSettings, myCat, !catSettings.ReplacementInProgress, false);
	}

	void OnLotFavChange()
	{
		// Toggles membership, then redraws the two favorite buttons.
		if (!catSettings.userObject.Library.HasInFavorites(myLot))
		{
			catSettings.userObject.Library.AddToFavorites(myLot);
		}
		else
		{
			catSettings.userObject.Library.RemoveFromFavorites(myLot);
		}

		UpdateLotFav();
	}

	void UpdateLotFav()
	{
		var favCat = myCat == null ? false : myCat.GetOption("isFavorite", false);
		var hasInFav = myLot.InFav;
		
		// Inside a favorites category only the plain button's container is shown, restyled with
		// the in-favcat icon class. Elsewhere exactly one of the two buttons is visible, chosen by
		// InFav.
		if(favCat){
			favActive.SetVisible(false);
			fav.parent.SetVisible(true);
			fav.Q<VisualElement>("icon").AddToClassList("fav-icon-in-favcat");
            fav.Q<VisualElement>("icon").RemoveFromClassList("fav-icon-common");
		}else{
			favActive.SetVisible(hasInFav);
			fav.parent.SetVisible(!hasInFav);
		}
	}

	void UpdateStatus()
	{
		var statusBlok = main.Q<VisualElement>("status-blok");
		// Render or import status for the user's own unfinished 3D lots takes priority over the
		// publish status. The label is hidden at lot size 2.
		if (myLot.isMyLot && myLot.rootType == CatalogType.Object3D && myLot.TaskStatus != RenderTaskStatus.None && (!myLot.ImportDone || myLot.ImportDoneError))
		{
			statusBlok.SetVisible(true);
			statusBlok.Q<Label>().text = WidgetCommonElement.GetTextStatus(myLot.TaskStatus);
			statusBlok.style.backgroundColor = WidgetGUICOntroller.ColorGetStatusColor(myLot.TaskStatus);
			statusBlok.Q<Label>().SetVisible(!(catSettings.currentLotSize == 2));
		}
		else if (myLot.PublishStatus == PublishType.InProcess || myLot.PublishStatus == PublishType.Rejected)
		{
			statusBlok.SetVisible(true);
			statusBlok.Q<Label>().text = WidgetCommonElement.GetShareStatusText(myLot.PublishStatus);
			statusBlok.style.backgroundColor = WidgetGUICOntroller.GetShareStatusColor(myLot.PublishStatus);
			statusBlok.Q<Label>().SetVisible(!(catSettings.currentLotSize == 2));
		}
		else
		{
			statusBlok.SetVisible(false);
		}
	}

	void UpdateLocked()
	{
		locked.SetVisible(myLot.viewOnly);
	}

	public void UpdateState()
	{
		main.style.width =
				main.style.height = catSettings.lotElementSizePixels;
		
		// Requests a preview in physical pixels; for example, 120 tile pixels at an InterfaceScale
		// of 1.5 rounds to 180.
		int previewSize = Mathf.RoundToInt(catSettings.lotElementSizePixels * GLobalUI.InterfaceScale);
		CommonHelper.RunCoroutine(myLot.LoadPreviewImage(previewSize), delegate ()
		{
			// берем типизированную превью с заказанным размером
			if (myLot.GetPreviewImage(previewSize) != null)
			{
				preview.style.backgroundImage = myLot.GetPreviewImage(previewSize) as Texture2D;
				preview.style.backgroundColor = StyleKeyword.Null;
			}
			else
			{
				preview.style.backgroundImage = StyleKeyword.Null;
				preview.style.backgroundColor = myLot.color;
			}
			
			// после того как загрузили и установили превьюху, делаем видимым название лота для лотов, которые содержат моделей
			UpdateLotCaption();
		});

		UpdateLotFav();

		UpdateStatus();
		
		UpdateLocked();
		
		UpdatePublishStatus();
	}

	void UpdateLotCaption()
	{
		// The caption is shown only for the user's own 3D lots that still have no preview image;
		// it is hidden for every other lot.
		if (!myLot.isMyLot || myLot.rootType != CatalogType.Object3D || preview.resolvedStyle.backgroundImage != (Texture2D)null || preview.style.backgroundImage.value.texture != null)
		{
			lotCaptionBlok.SetVisible(false);
			return;
		}
		
		preview.style.backgroundImage = StyleKeyword.Null;
		preview.style.backgroundColor = StyleKeyword.Null;

		lotCaptionBlok.SetVisible(true);
		lotCaption.text = myLot.caption;
		lotCaption.SetVisible(!(catSettings.currentLotSize == 2));
		lotCaptionBlok.EnableInClassList("empty-preview-normal", !(catSettings.currentLotSize == 2));
		lotCaptionBlok.EnableInClassList("empty-preview-small", catSettings.currentLotSize == 2);
	}

	void UpdatePublishStatus()
	{
		// The share icon and the blocked-share icon are mutually exclusive; the tariff decides
		// which one a published lot shows.
		sharedBlok.SetVisible(myLot.PublishStatus == PublishType.Published);
		
		sharedBlok.Q<VisualElement>("publish-icon").SetVisible(myLot.PublishStatus == PublishType.Published && StoreManager.Tariff.AllowShareLots);
		sharedBlok.Q<VisualElement>("sharedblocked-icon").SetVisible(myLot.PublishStatus == PublishType.Published && !StoreManager.Tariff.AllowShareLots);
	}

	public void OnLotChange(bool upd2D, bool upd3D)
	{
		UpdateState();
	}
	
	public void OnLotDelete()
	{
		main.RemoveFromHierarchy();
		Clear();
	}

	/// <summary>
	/// Removing a handler that is not subscribed has no effect, so Clear can run repeatedly, from
	/// detach, delete, Subscribe and the finalizer.
	/// </summary>
	void Clear()
	{
		myLot.OnLotDelete -= OnLotDelete;
		myLot.OnLotChange -= OnLotChange;
		StoreManager.OnTariffChange -= OnTariffChange;
	}
}
