/*
 * Drives the right-side settings panel for the plan object the user picked. ShowSettingsFor is the
 * entry point. Furniture, light sources and groups make it return early. Every other object goes
 * through UpdateSettingsForLocal, which picks a Setup method; each one records clickedGO and ends
 * in SetupStartData, which passes the object to every UI module and sets the icon and caption. The
 * static handler ties the static entry points to the one panel instance, and the panel follows the
 * shown object's OnObjectChange so edits refresh it. OnDisable clears the selection, the
 * subscriptions and the object references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlanObjectGUI : MonoBehaviour, IScreenAreaWindow
{
	public ScrollRect contentScroll;

	public RectTransform contentRect;

	public CanvasGroup cgRoot;

	public TextMeshProUGUI windowCaption;

	public Image favIcon;

	public Texture dimensionIcon;

	public ObjInputUIModule inputModule;

	public TogglesUIModule togglesUIModule;

	public ObjButtonsUIModule topButtonsModule;

	public ObjPreviewModule objPreviewModule;

	public ObjCaptionUIModule objCaptionUIModule;

	public MaterialsUIModule materialsUIModule;

	public SurfaceDesignUIModule surfaceDesignUIModule;

	public InfoPointUIModule infoPointUIModule;

	public WallsPlanUIModule wallsPlanUIModule;

	public SpecUIModule specUIModule;

	public LightSourceUIModule lightsourceModule;

	public RoofRiseUIModule roofRiseModule;

	public HoleBelonginsUIModule holeBelongModule;

	public PlanIconUIModule planIconUIModule;

	public LightSettingsUIModule lightSettingsUIModule;

	public RoomObjUIModule roomObjUIModule;

	public RoomTypesUIModule roomTypesUIModule;

	public WallObjUIModule wallObjUIModule;

	public GroupUIModule groupUIModule;

	public AligmentUIModule aligmentUIModule;

	public WallTypesUIModule wallTypesUIModule;

	public DimensionLineUIModule dimensionLineUIModule;

	public LabelUIModule labelUIModule;

	public NoteObjectUIModule noteObjectUIModule;

	public Figure2dUIModule figure2DUIModule;

	public TableUIModule tableUIModule;

	private WidgetObjectUIModule widgetOptsUIModule;

	private List<POPObject> selectedGroupableObjects = new List<POPObject>();

	private Vector2 lastScreenSize = Vector2.zero;

	private Dictionary<GameObject, POPObject> groupFurnitures;

	/// <summary>
	/// Game object of the object last bound. CloseSettingsFor compares against it, and
	/// UpdateGOReflect uses it to pick the wall part or room to refresh.
	/// </summary>
	private GameObject clickedGO;

	public POPObject pobj;

	/// <summary>
	/// The single panel instance, set in Awake or lazily by CheckHandler. Every static method does
	/// nothing while it is null.
	/// </summary>
	public static PlanObjectGUI handler;

	/// <summary>
	/// Content height at the last layout pass; Update compares against it to notice that modules
	/// grew or shrank.
	/// </summary>
	private float lastContentHeight;

	/// <summary>
	/// Unlike SelectedPOBJ, this returns the bound object even while the panel is hidden.
	/// </summary>
	public static POPObject ShowedPOPObj
	{
		get
		{
			if (handler == null)
			{
				return null;
			}
			return handler.pobj;
		}
	}

	/// <summary>
	/// Lazily fills handler from UGlobalParameters when no instance has registered itself through
	/// Awake.
	/// </summary>
	private static void CheckHandler()
	{
		if (handler == null && UGlobalParameters.handler != null)
		{
			handler = UGlobalParameters.PlanObjectGUI;
		}
	}

	/// <summary>
	/// Rebinds the same object after it reports a change. The focused input field is saved and put
	/// back around the rebind so the field the user had focused keeps focus.
	/// </summary>
	private void OnPObjectChange()
	{
		Selectable inputFieldInFocus = GLobalUI.InputFieldInFocus;
		UpdateSettingsForLocal(pobj);
		GLobalUI.InputFieldInFocus = inputFieldInFocus;
	}

	/// <summary>
	/// Must run before pobj is replaced, or the previous object would keep calling OnPObjectChange
	/// on this panel.
	/// </summary>
	private void UnsubscribeFromOnPObjectChange()
	{
		if (pobj != null)
		{
			pobj.OnObjectChange -= OnPObjectChange;
		}
	}

	/// <summary>
	/// The order matters: unsubscribe from the old object, rebind, then subscribe to whatever pobj
	/// now holds, so only one object drives refreshes at a time.
	/// </summary>
	public static void ShowSettingsFor(POPObject pobj)
	{
		CheckHandler();
		if (ShowNewWindow(pobj))
		{
			return;
		}
		Debug.Log("Show oldUI settings");
		if (!(handler == null))
		{
			UITMain.RightScreenAreaController.HideAllEcept(handler);
			handler.UnsubscribeFromOnPObjectChange();
			handler.UpdateSettingsForLocal(pobj);
			if (handler.pobj != null)
			{
				handler.pobj.OnObjectChange += handler.OnPObjectChange;
			}
		}
	}

	/// <summary>
	/// True for FurnitureControl, LightSourceControl or GroupControl, and false for anything else,
	/// including null.
	/// </summary>
	public static bool ShouldUseNewUIFor(POPObject pobj)
	{
		if (!(pobj is FurnitureControl) && !(pobj is LightSourceControl))
		{
			return pobj is GroupControl;
		}
		return true;
	}

	/// <summary>
	/// Only answers whether the object belongs to the newer window; callers return early or skip
	/// binding when it is true.
	/// </summary>
	private static bool ShowNewWindow(POPObject pOPObject)
	{
		if (ShouldUseNewUIFor(pOPObject))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Contour and wall-plan controls hide the panel and leave pobj unchanged. The panel is
	/// activated before any setup because Unity will not start the coroutine at the end on an
	/// inactive object.
	/// </summary>
	private void UpdateSettingsForLocal(POPObject pobj)
	{
		if (pobj is ContourControl || pobj is WallPlanControl)
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		// Scroll is kept only when rebinding the same object; for example, at 0.4 it returns to
		// 0.4, while a different object starts at 1 (top).
		float saveVerticalScroll = 1f;
		if (this.pobj == pobj)
		{
			saveVerticalScroll = contentScroll.verticalNormalizedPosition;
		}
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(value: true);
		}
		if (pobj is FurnitureControl)
		{
			SetupFurnitureControl(pobj as FurnitureControl);
		}
		else if (pobj is GroupControl)
		{
			SetupGroupControl(pobj as GroupControl);
		}
		else if (pobj is LightSourceControl)
		{
			SetupLightSource(pobj as LightSourceControl);
		}
		else if (pobj is AdvContour)
		{
			SetupAdvContour(pobj as AdvContour);
		}
		else if (pobj is LabelControl || pobj is Figure2D || pobj is NoteObject || pobj is DimensionLine || pobj is UFHole || pobj is UFWallsPlan || pobj is Room || pobj is RoofObject)
		{
			SetupCommonObject(pobj);
		}
		else if (pobj is PolygonalChain)
		{
			SetupCommonObject(pobj);
		}
		else
		{
			SetupCommonObject(pobj);
		}
		// SetupStartData resets the scroll to 1, so the saved value is applied at end of frame,
		// after that reset.
		StartCoroutine(RestoreScrollAfterFrame(saveVerticalScroll));
	}

	private IEnumerator RestoreScrollAfterFrame(float saveVerticalScroll)
	{
		yield return new WaitForEndOfFrame();
		contentScroll.verticalNormalizedPosition = saveVerticalScroll;
	}

	/// <summary>
	/// Hides both this panel and the newer settings window without checking which object is shown.
	/// </summary>
	public static void CloseSettings()
	{
		CheckHandler();
		if (handler != null)
		{
			handler.gameObject.SetActive(value: false);
		}
		UITMain.UITObjectSettings?.HideWindow();
	}

	/// <summary>
	/// Closes only when no object is given or the given object's game object is the one currently
	/// shown; a request for any other object leaves the panel open.
	/// </summary>
	public static void CloseSettingsFor(POPObject pobj = null)
	{
		CheckHandler();
		if (!(handler == null) && (pobj == null || !(handler.clickedGO != pobj.gameObject)))
		{
			handler.gameObject.SetActive(value: false);
			UITMain.UITObjectSettings?.HideWindow();
		}
	}

	/// <summary>
	/// Null whenever the panel is inactive, so callers can use it as "object whose settings are
	/// open".
	/// </summary>
	public static POPObject SelectedPOBJ
	{
		get
		{
			if (handler == null || !handler.gameObject.activeSelf)
			{
				return null;
			}
			return handler.pobj;
		}
	}

	private void Awake()
	{
		handler = this;
		UITMain.RightScreenAreaController.RegistryWindow(this);
	}

	/// <summary>
	/// Binds the group, then rechecks the save-to-favorites button as a store update would.
	/// </summary>
	public void SetupGroupControl(GroupControl gr)
	{
		clickedGO = gr.gameObject;
		SetupStartData(gr);
		OnUpdateStore();
	}

	/// <summary>
	/// Store-update handler; the data argument is ignored.
	/// </summary>
	private void OnUpdateStore(Hashtable data = null)
	{
		topButtonsModule.CheckEnableSaveFavoriteButon();
	}

	/// <summary>
	/// With a multiselection active, binding goes through CheckForMultiSelect instead. Trace: the
	/// furniture resolves to a FurnitureControl, ShowNewWindow is true, so SetupStartData is
	/// skipped and only the total square refreshes.
	/// </summary>
	public void SetupFurnitureControl(FurnitureControl _fc)
	{
		if (!(_fc == null))
		{
			clickedGO = _fc.gameObject;
			if (MultiselectManager.HasSelected)
			{
				CheckForMultiSelect(_fc.gameObject, _select: true);
			}
			else
			{
				SetupStartData(_fc);
			}
		}
	}

	/// <summary>
	/// Binds first. With a multiselection active, CheckForMultiSelect binds the resolved object
	/// again and refreshes the total square.
	/// </summary>
	public void SetupAdvContour(AdvContour _ac)
	{
		clickedGO = _ac.gameObject;
		SetupStartData(_ac);
		if (MultiselectManager.HasSelected)
		{
			CheckForMultiSelect(_ac.gameObject, _select: true);
		}
	}

	/// <summary>
	/// Same pattern as SetupAdvContour, but a light source belongs to the newer window, so the
	/// second pass only refreshes the total square.
	/// </summary>
	private void SetupLightSource(LightSourceControl _lightSource)
	{
		clickedGO = _lightSource.gameObject;
		SetupStartData(_lightSource);
		if (MultiselectManager.HasSelected)
		{
			CheckForMultiSelect(_lightSource.gameObject, _select: true);
		}
	}

	/// <summary>
	/// A null object is ignored and the previous binding stays.
	/// </summary>
	public void SetupCommonObject(POPObject _p)
	{
		if (!(_p == null))
		{
			clickedGO = _p.gameObject;
			SetupStartData(_p);
		}
	}

	/// <summary>
	/// Re-lays out when the screen size or content height changes. OnDisable zeroes lastScreenSize,
	/// which forces a layout on the first frame after re-enabling.
	/// </summary>
	private void Update()
	{
		if (!base.enabled)
		{
			return;
		}
		if (lastScreenSize.x != (float)Screen.width || lastScreenSize.y != (float)Screen.height || lastContentHeight != contentRect.sizeDelta.y)
		{
			CountContentRect();
		}
	}

	public void UpdateStrings()
	{
		inputModule.UpdateStrings();
	}

	/// <summary>
	/// Releases unselect locks, then calls CheckAddSelect with no object and checkCtrl false.
	/// </summary>
	public void OnTryToClose()
	{
		ForceUnselectIfNeeded();
		MultiselectManager.CheckAddSelect(null, checkCtrl: false);
	}

	/// <summary>
	/// These subscriptions are paired with removals in OnDisable; without the removal a hidden
	/// panel would still react to store updates and other windows opening.
	/// </summary>
	private void OnEnable()
	{
		StoreManager.OnUpdateStore += OnUpdateStore;
		GLobalUI.onOpenOtherWindow += Close;
		ActiveWindowController component = base.gameObject.GetComponent<ActiveWindowController>();
		if (component != null)
		{
			component.donCloseByEcape = true;
		}
	}

	/// <summary>
	/// Controls3DManager and UpdateGOReflect run before pobj and clickedGO are cleared, because
	/// UpdateGOReflect reads both.
	/// </summary>
	public void OnDisable()
	{
		POPColorChooser.handler.Close();
		if (pobj == MultiselectManager.Selected)
		{
			MultiselectManager.Unselect();
		}
		LotsDisplayGUI.Close();
		if (MaterialSetterGUI.handler.clickedGO != null)
		{
			MaterialSetterGUI.handler.clickedGO.SendMessage("OnDeselectIn3D", SendMessageOptions.DontRequireReceiver);
			MaterialSetterGUI.handler.clickedGO = null;
		}
		lastScreenSize = Vector2.zero;
		StoreManager.OnUpdateStore -= OnUpdateStore;
		GLobalUI.onOpenOtherWindow -= Close;
		if (URGui.in3D)
		{
			Controls3DManager.SetTargetToNullImmidliate();
			UpdateGOReflect();
		}
		UnsubscribeFromOnPObjectChange();
		pobj = null;
		clickedGO = null;
	}

	/// <summary>
	/// A room refreshes itself with force. A walls plan refreshes only the room bound to the
	/// clicked wall part. Any other object refreshes, without force, the room found under
	/// clickedGO's position.
	/// </summary>
	public void UpdateGOReflect()
	{
		if (pobj == null)
		{
			return;
		}
		if (pobj is Room)
		{
			(pobj as Room).UpdateReflect(force: true);
			return;
		}
		if (pobj is UFWallsPlan)
		{
			UFWallsPlan uFWallsPlan = pobj as UFWallsPlan;
			if (uFWallsPlan.roomForPart1 != null && clickedGO == uFWallsPlan.solidWallPart1)
			{
				uFWallsPlan.roomForPart1.UpdateReflect(force: true);
			}
			if (uFWallsPlan.roomForPart2 != null && clickedGO == uFWallsPlan.solidWallPart2)
			{
				uFWallsPlan.roomForPart2.UpdateReflect(force: true);
			}
		}
		else if (clickedGO != null)
		{
			Room roomUnderPoint = Room.GetRoomUnderPoint(clickedGO.transform.position, 1000f);
			if (roomUnderPoint != null)
			{
				roomUnderPoint.UpdateReflect(force: false);
			}
		}
	}

	public void UpdateMyFav(Lot _l)
	{
		topButtonsModule.UpdateMyFav(_l);
	}

	/// <summary>
	/// The activeSelf guard makes repeated close requests harmless. SetActive(false) runs OnDisable
	/// at once, so pobj is already null when ForceUnselectIfNeeded runs and only
	/// AdvContour.AllowUnselect takes effect there.
	/// </summary>
	private void Close()
	{
		if (!(base.gameObject == null) && base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(value: false);
			ForceUnselectIfNeeded();
		}
	}

	public void HideWindow()
	{
		Close();
	}

	private void ForceUnselectIfNeeded()
	{
		AdvContour.AllowUnselect();
		if (pobj is DrawedTable)
		{
			(pobj as DrawedTable).AllowUnselect();
		}
	}

	/// <summary>
	/// With WallsPlanUI active, the panel sits at (-10,-70). Otherwise it sits at (-54,-54) unless
	/// ShapesUI is active, which leaves it where it is.
	/// </summary>
	public void CountContentRect()
	{
		lastScreenSize = new Vector2(Screen.width, Screen.height);
		RectTransform rectTransform = base.transform as RectTransform;
		if (WallsPlanUI.isActive)
		{
			rectTransform.anchoredPosition = new Vector3(-10f, -70f, 0f);
		}
		else if (!ShapesUI.isActive)
		{
			rectTransform.anchoredPosition = new Vector3(-54f, -54f, 0f);
		}
		// The bottom offset is worked out in world units and then divided by scale. Example at
		// scale 1: position.y 900 and content height 500 give 900-636=264. At scale 1.5 the result
		// is negative and is clamped to 0.
		rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, Mathf.Max(0f, rectTransform.position.y - (contentRect.rect.height + 136f) * contentRect.lossyScale.y) / contentRect.lossyScale.y);
		lastContentHeight = contentRect.sizeDelta.y;
	}

	/// <summary>
	/// Every module receives the object and this panel; only the widget module gets
	/// StoreManager.HasWidgetGoods instead of true as its third argument. Multi-selected groups
	/// override both the icon and the caption set here, and rooms and walls plans always hide the
	/// icon.
	/// </summary>
	public void SetupStartData(POPObject _o)
	{
		CheckForUploadModules();
		pobj = _o;
		Debug.LogFormat("Set pobj {0}", _o.name);
		surfaceDesignUIModule.SetObject(_o, base.gameObject, true);
		wallsPlanUIModule.SetObject(_o, base.gameObject, true);
		specUIModule.SetObject(_o, base.gameObject, true);
		lightsourceModule.SetObject(_o, base.gameObject, true);
		holeBelongModule.SetObject(_o, base.gameObject, true);
		planIconUIModule.SetObject(_o, base.gameObject, true);
		roomObjUIModule.SetObject(_o, base.gameObject, true);
		roomTypesUIModule.SetObject(_o, base.gameObject, true);
		objPreviewModule.SetObject(_o, base.gameObject, true);
		aligmentUIModule.SetObject(_o, base.gameObject, true);
		groupUIModule.SetObject(_o, base.gameObject, true);
		inputModule.SetObject(_o, base.gameObject, true);
		togglesUIModule.SetObject(_o, base.gameObject, true);
		topButtonsModule.SetObject(_o, base.gameObject, true);
		objCaptionUIModule.SetObject(_o, base.gameObject, true);
		wallObjUIModule.SetObject(_o, base.gameObject, true);
		wallTypesUIModule.SetObject(_o, base.gameObject, true);
		materialsUIModule.SetObject(_o, base.gameObject, true);
		roofRiseModule.SetObject(_o, base.gameObject, true);
		lightSettingsUIModule.SetObject(pobj, base.gameObject, true);
		dimensionLineUIModule.SetObject(pobj, base.gameObject, true);
		labelUIModule.SetObject(pobj, base.gameObject, true);
		noteObjectUIModule.SetObject(pobj, base.gameObject, true);
		figure2DUIModule.SetObject(pobj, base.gameObject, true);
		infoPointUIModule.SetObject(pobj, base.gameObject, true);
		tableUIModule.SetObject(pobj, base.gameObject, true);
		widgetOptsUIModule.SetObject(pobj, base.gameObject, StoreManager.HasWidgetGoods);
		Texture2D texture2D = UITSuperTypeIcons.GetIconBySuperTypeAlias(pobj.SuperTypeAlias);
		if (MultiselectManager.hasMultiSelectedGroups)
		{
			texture2D = UITSuperTypeIcons.GetIconBySuperTypeAlias("group");
		}
		if (pobj is Room || pobj is UFWallsPlan)
		{
			favIcon.gameObject.SetActive(value: false);
		}
		else
		{
			favIcon.gameObject.SetActive(texture2D != null);
		}
		if (texture2D != null)
		{
			favIcon.sprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2((float)texture2D.width * 0.5f, (float)texture2D.height * 0.5f));
		}
		if (pobj is DimensionLine || pobj is LabelControl || pobj is NoteObject || pobj is Figure2D || pobj is PolygonalChain || pobj is DrawedTable)
		{
			windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_DimensionLine");
		}
		else if (pobj.lot != null)
		{
			windowCaption.text = CatalogObjectStatic.GetSettingsWindowCaption(pobj.lot.groupType);
		}
		else if (pobj is GroupControl)
		{
			windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_GroupFurniture");
		}
		else if (pobj is Room)
		{
			// In 3D, the layer name of MaterialSetterGUI.ClickedGO picks the caption: "ceil", then
			// "floor", and anything else falls back to the wall-presets caption.
			if (URGui.in3D)
			{
				if (MaterialSetterGUI.ClickedGO != null)
				{
					if (LayerMask.LayerToName(MaterialSetterGUI.ClickedGO.gameObject.layer).Contains("ceil"))
					{
						windowCaption.text = LanguageManager.GetTranslateWord("ceil settings");
					}
					else if (LayerMask.LayerToName(MaterialSetterGUI.ClickedGO.gameObject.layer).Contains("floor"))
					{
						windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_Floor");
					}
					else
					{
						windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_WallPresets");
					}
				}
				else
				{
					windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_WallPresets");
				}
			}
			else
			{
				windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_WallPresets");
			}
		}
		else if (pobj is UFWallsPlan)
		{
			windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_Walls");
		}
		else
		{
			windowCaption.text = LanguageManager.GetTranslateWord("2_settings");
		}
		if (MultiselectManager.hasMultiSelectedGroups)
		{
			windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_GroupFurniture");
		}
		// Each binding starts at the top; UpdateSettingsForLocal restores the scroll afterwards
		// when the same object is rebound.
		contentScroll.verticalNormalizedPosition = 1f;
	}

	/// <summary>
	/// Instantiates the widget module from Resources once, then reuses it. It is placed at child
	/// index 16 of the content so it appears at that position among the modules.
	/// </summary>
	private void CheckForUploadModules()
	{
		if (widgetOptsUIModule == null)
		{
			GameObject gameObject = Resources.Load<GameObject>("WidgetOptionsModule");
			if (gameObject != null)
			{
				gameObject = UnityEngine.Object.Instantiate(gameObject);
				widgetOptsUIModule = gameObject.GetComponent<WidgetObjectUIModule>();
				gameObject.transform.SetParent(contentRect.transform, worldPositionStays: false);
				gameObject.transform.SetSiblingIndex(16);
			}
		}
	}

	/// <summary>
	/// Same caption choice as SetupStartData without the 2D-annotation and 3D room cases; a true
	/// flag shows the generic objects caption instead.
	/// </summary>
	private void UpdateWindowCaptionForGroup(bool _isGroup)
	{
		if (_isGroup)
		{
			windowCaption.text = LanguageManager.GetTranslateWord("objects settings");
		}
		else
		{
			Lot lot = pobj.lot;
			if (lot != null)
			{
				windowCaption.text = CatalogObjectStatic.GetSettingsWindowCaption(lot.groupType);
			}
			else if (pobj is GroupControl)
			{
				windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_GroupFurniture");
			}
			else if (pobj is Room)
			{
				windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_WallPresets");
			}
			else if (pobj is UFWallsPlan)
			{
				windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_Walls");
			}
			else
			{
				windowCaption.text = LanguageManager.GetTranslateWord("2_settings");
			}
		}
		if (MultiselectManager.hasMultiSelectedGroups)
		{
			windowCaption.text = LanguageManager.GetTranslateWord("setting_caption_group_GroupFurniture");
		}
	}

	/// <summary>
	/// Resolves a part through its owning object's instance game object.
	/// </summary>
	public static void CheckForMultiSelect(POPObjectPart _g, bool _select)
	{
		CheckForMultiSelect(_g.myPObject.instanceGO, _select);
	}

	/// <summary>
	/// Runs only while the panel is enabled. It binds the resolved object only when it belongs to
	/// this panel rather than the newer window, and always refreshes the total square.
	/// </summary>
	public static void CheckForMultiSelect(GameObject _g, bool _select)
	{
		if (!(handler == null) && handler.enabled)
		{
			POPObject pOPObject = CUtility.GetPOPObject(_g);
			if (_g != null && pOPObject != null && !ShowNewWindow(pOPObject))
			{
				handler.SetupStartData(pOPObject);
			}
			UpdateTotalSquare();
		}
	}

	/// <summary>
	/// Forwards to the top buttons module only while the panel is enabled.
	/// </summary>
	public static void UpdateTotalSquare()
	{
		if (!(handler == null) && handler.enabled)
		{
			handler.topButtonsModule.UpdateTotalSquare();
		}
	}
}
