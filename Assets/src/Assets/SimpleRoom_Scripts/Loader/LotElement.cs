/*
 * Drives one catalog tile for a Lot. SetupLot binds the lot and sets the favourite toggle, the
 * blocked overlay and the import status block, then schedules OnScrollChange. OnScrollChange loads
 * a thumbnail only while some corner of the tile lies inside the scroll viewport; group lots
 * without their own preview get a row of small member previews instead. Hovering starts a delayed
 * big tooltip that all tiles share through a static field, and Update keeps it vertically aligned
 * with the tile. DragLot tells a click from a drag by whether the mouse moves before the button is
 * released. The setupImgInProgress flag keeps image loads from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LotElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
	public Lot myLot;
	public Image lotImg;
	public Image previewGroup;
	private List<GameObject> groupPrevs = new List<GameObject>();
	private bool CanActiveInFav => true;
	public Toggle myFavToggle;
	public Toggle myFavCopy;
	public Toggle selectToggle;
	public Button myButt;
	public GameObject tooltipObj;
	public GameObject blockedObject;
	public GameObject statusBlok;
	public GameObject openStoreButton;
	public GameObject openStore_small;
	public RectTransform viewPortTransform;
	public RectTransform myTransform;
	public Action<string, bool> OnToogleSelectChange;
	/// <summary>
	/// Static, so every tile shares it and only one big tooltip exists at a time; localTooltip
	/// records the one this tile created, so that OnDestroy removes only its own.
	/// </summary>
	static GameObject myTooltip;
	GameObject localTooltip;
	GameObject previewCopy;
	public bool shouldShowBigHint;

	bool showTooltip;

	/// <summary>
	/// 0 means the tile sits in the left half of the screen and 1 means the right half;
	/// ShowBigTooltip uses it to pick the tooltip's side.
	/// </summary>
	public int horizontalPosition;

	public bool lotLoaded;

	public void SetupLot(Lot _lot)
	{
		lotLoaded = false;
		myLot = _lot;
		if (!CanActiveInFav)
		{
			myFavToggle.gameObject.SetActive(false);
		}
		else if (myLot.InFav)
		{
			myFavToggle.gameObject.SetActive(true);
		}
		myFavToggle.SetValue(_lot.InFav);

		if (blockedObject != null)
		{
			blockedObject.SetActive(myLot.viewOnly);
		}
		// Example: on a 1920-pixel-wide screen, a tile at x=1200 is past 960, so
		// horizontalPosition becomes 1.
		if (transform.position.x > Screen.width * 0.5f)
		{
			horizontalPosition = 1;
		}
        // IsVisible tests against this great-grandparent rect, so the hierarchy depth matters
        // here.
        viewPortTransform = transform.parent.parent.parent as RectTransform;

		lotLoaded = true;
		if (gameObject != null)
		{
			gameObject.SendMessage("SetTooltipText", _lot.caption, SendMessageOptions.DontRequireReceiver);
			myButt.interactable = true;
		}

		if (myLot.isMyLot && myLot.rootType == CatalogType.Object3D && statusBlok != null)
		{
			// Finished means either there is no render task or the import completed without error;
			// otherwise the status block shows the task's text and colour.
			var isFinished = myLot.TaskStatus == RenderTaskStatus.None || (myLot.ImportDone && !myLot.ImportDoneError);
			statusBlok.SetActive(!isFinished);
			if (!isFinished)
			{
				statusBlok.SendMessage("SetText_GES",
					WidgetCommonElement.GetTextStatus(myLot.TaskStatus),
					SendMessageOptions.DontRequireReceiver);
				statusBlok.SendMessage("SetTextureColor",
					WidgetGUICOntroller.ColorGetStatusColor(myLot.TaskStatus),
					SendMessageOptions.DontRequireReceiver);
			}
		}

		// Deferred by one frame's duration instead of being called directly, after which the
		// thumbnail loads only if the tile is visible.
		Invoke("OnScrollChange", Time.deltaTime);
	}

	public void OnSelectToogle(bool val)
	{
		if (OnToogleSelectChange != null)
			OnToogleSelectChange(myLot.id, val);
	}

	int myWidth => (int)myTransform.rect.width;

	public void OnPointerEnter(PointerEventData _p)
	{
		// Hover events are ignored while the tile is not interactable in its hierarchy.
		if(!GUtilities.interactableInHierarchy(transform))
		{
			return;
		}
		if (shouldShowBigHint)
		{
			StartCoroutine("ShowBigTooltip");
		}

		if (CanActiveInFav)
		{
			myFavToggle.gameObject.SetActive(true);
		}
	}

	public void OnPointerExit(PointerEventData _p)
	{
		if (!GUtilities.interactableInHierarchy(transform))
		{
			return;
		}
		if (shouldShowBigHint)
		{
			HideBigTooltip();
		}

		if (!myLot.InFav)
		{
			myFavToggle.gameObject.SetActive(false);
		}
	}

	IEnumerator ShowBigTooltip()
	{
		// draggingLot is static, so no tile opens a tooltip while any lot is being dragged.
		if (draggingLot)
		{
			yield break;
		}
		yield return new WaitForSeconds(UGlobalParameters.hintAppearenceDelay);

		if (myTooltip != null)
		{
			Destroy(myTooltip);
		}
		myTooltip = Instantiate(tooltipObj, tooltipObj.transform.parent);
		Vector3 v = myTooltip.transform.position;
		// Left-half tiles put the tooltip at a fixed x of 251 times the scale, and right-half
		// tiles put it 300 scaled units left of the tile. For example, at scale 1 a tile at x=1200
		// gives x=900.
		v.x = horizontalPosition == 0 ? 251 * transform.lossyScale.x : transform.position.x - 300 * transform.lossyScale.x;
		// The clamp keeps the tooltip at least 351 scaled units up, so at scale 1 a tile at y=200
		// gives y=351.
		v.y = Mathf.Clamp(transform.position.y, 351 * transform.lossyScale.y, Screen.height);
		myTooltip.transform.position = v;
		yield return null;
		myTooltip.SetActive(true);
		localTooltip = myTooltip;
		string tooltipText = myLot.caption;
		if (myLot.price > 0)
		{
			tooltipText = string.Format("{0}\n{1}{2}", myLot.caption, myLot.price.ToString(), StoreManager.Currency);
		}
		else
		{
			tooltipText = string.Format("{0}", myLot.caption);
		}
		myTooltip.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Caption", tooltipText), SendMessageOptions.DontRequireReceiver);
		myTooltip.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("LOTid", string.Format("ID{0}", myLot.id)), SendMessageOptions.DontRequireReceiver);
		myTooltip.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("width", myLot.size.x.FloatToString("f2",true)),SendMessageOptions.DontRequireReceiver);
		myTooltip.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("height", myLot.size.y.FloatToString("f2", true)),SendMessageOptions.DontRequireReceiver);
		if(myLot.type != CatalogType.Material)
		{
			myTooltip.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("length", myLot.size.z.FloatToString("f2", true)), SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			myTooltip.BroadcastMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("length", false), SendMessageOptions.DontRequireReceiver);
			myTooltip.BroadcastMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("l", false), SendMessageOptions.DontRequireReceiver);
        }
		// _end keeps this coroutine running until the preview-load callback fires. The callback
		// checks myTooltip because the tooltip may have been destroyed while the image was
		// loading.
		bool _end = false;
		showTooltip = true;
		CommonHelper.RunCoroutine(myLot.LoadPreviewImage(300), () =>
		{
			if (myTooltip != null)
			{
				if (myLot.GetPreviewImage(300) != null)
				{
					myTooltip.BroadcastMessage("SetTextureWithName", new KeyValuePair<string, Texture>("Image", myLot.GetPreviewImage(300)),SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					myTooltip.BroadcastMessage("SetTextureColor", myLot.color, SendMessageOptions.DontRequireReceiver);
				}
			}
			_end = true;
		});
		while(!_end)
		{
			yield return null;
		}
	}
	public void HideBigTooltip()
	{
		// Stops a pending delayed show, so a tooltip does not appear after the pointer has already
		// left.
		StopCoroutine("ShowBigTooltip");
		myLot.UnloadPreviewImage(250);
		Destroy(myTooltip);
		showTooltip = false;
	}

	void Update()
	{
		// While the tooltip is shown it follows the tile during scrolling, using the same vertical
		// clamp as ShowBigTooltip.
		if (!showTooltip || myTooltip == null)
			return;
		var v = myTooltip.transform.position;
		v.y = Mathf.Clamp(transform.position.y, 351 * transform.lossyScale.y, Screen.height);
		myTooltip.transform.position = v;
	}

	/// <summary>
	/// The getter always returns true; the setter only mirrors the value onto the copy toggle, if
	/// one is assigned.
	/// </summary>
	public bool onFavChange
	{
		get { return true; }
		set { if (myFavCopy != null) { myFavCopy.SetValue(value); } }
	}
	public void UpdateMyFav(Lot _l)
	{
		// Matches by lot id. The toggle is only turned on here; turning it off is left to pointer
		// exit and OnDisable.
		if (myLot != null && myLot.id.Equals(_l.id) && myFavToggle != null)
		{
			if (_l.InFav)
			{
				myFavToggle.gameObject.SetActive(true);
			}
			myFavToggle.SetValue(_l.InFav);
		}
	}

	public void OpenInStore()
	{
		if (myLot != null)
			myLot.OpenInStore();
	}

	public void OnPointerDown(PointerEventData _d)
	{
	}
	/// <summary>
	/// Shared across all tiles and cleared on every exit path of DragLot except the early return
	/// when the global UI is disabled.
	/// </summary>
	public static bool draggingLot;
	public IEnumerator DragLot(Lot lot)
	{
		if(!GLobalUI.enableGlobalUI)
		{
			yield break;
		}
		draggingLot = true;

		Vector3 oldMousePos = InputVCR.handler.mousePosition;
		// Waits while the mouse stays still. A button release before any movement counts as a
		// click and shows the lot info instead of dragging.
		while (oldMousePos == InputVCR.handler.mousePosition)
		{
			if (InputVCR.handler.GetMouseButtonUp(0) == true)
			{
				DevDebug.Log(string.Format("Show lot info"));
				ShowLotInfo();
				draggingLot = false;
				yield break;
			}
			yield return null;
		}

		if (myTooltip != null)
		{
			Destroy(myTooltip);
			showTooltip = false;
		}
		// View-only lots open the quick store for their root type instead of being dragged. Other
		// root types do nothing.
		if(lot.viewOnly)
		{
			if(lot.rootType == CatalogType.Material)
			{
				UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, "locked.usertexture");
			}
			else if(lot.rootType == CatalogType.Object3D)
			{
				UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, "locked.usermodel");
			}
		}
		else
		{
			yield return LotDragger.DragLot(lot);
			AnalitycsSender.AddAction("uicatalog.draglot", "", true);
		}
		draggingLot = false;
	}
	private void ShowLotInfo()
	{
		// An unfinished, non-cancelled furniture model import shows a hint and stops, so analytics
		// for the lot card are not recorded.
		if (!myLot.ImportDone && myLot.rootType == CatalogType.Object3D && myLot.groupType == CatalogType.Furniture && myLot.TaskStatus != RenderTaskStatus.Cancel)
		{
			if (myLot.TaskStatus == RenderTaskStatus.InQuickImport)
			{
				UITHintManager.ShowHintFromTranslation("Unsupported now");
			}
			else
			{
				UITHintManager.ShowHintFromTranslation("the model is still being imported");
			}
			return;
		}
		
		AnalitycsSender.AddAction("uicatalog.showlotcard", myLot.id, true);
	}

	private void OnDestroy()
	{
		if (myTooltip != null && myTooltip == localTooltip)
		{
			Destroy(myTooltip);
		}
		if (previewCopy != null)
		{
			Destroy(previewCopy);
			previewCopy = null;
		}
	}

	void OnDisable()
	{
		if (!myLot.InFav)
		{
			myFavToggle.gameObject.SetActive(false);
		}
		// Passing null is fine because OnPointerExit does not read its argument; this closes any
		// open tooltip when the tile is disabled.
		OnPointerExit(null);
	}

	Vector3[] objectCorners = new Vector3[4];
	/// <summary>
	/// Returns true if any one of the tile's four world corners lies inside the viewport rect.
	/// Corner 0 is bottom-left and corner 2 is top-right, and objectCorners is a reused buffer.
	/// </summary>
	public bool IsVisible()
	{
		if (myTransform == null)
			return false;
		viewPortTransform.GetWorldCorners(objectCorners);
		Rect viewRect = new Rect(objectCorners[0], objectCorners[2] - objectCorners[0]);
		myTransform.GetWorldCorners(objectCorners);
		for (int i = 0; i < objectCorners.Length; i++)
		{
			if (viewRect.Contains(objectCorners[i]))
				return true;
		}
		return false;
	}
	public void UpdateLotImage()
	{
		StartCoroutine(SetupLotImage());
	}

	public void OnScrollChange()
	{
		// this == null uses Unity's overloaded check, so a deferred call on a destroyed tile
		// returns without doing anything.
		if (this == null || gameObject == null || !gameObject.activeSelf || !lotLoaded || setupImgInProgress)
			return;
		CommonHelper.RunCoroutine(SetupLotImage(), null);
	}

	bool setupImgInProgress = false;
	IEnumerator SetupLotImage()
	{
		if (setupImgInProgress)
			yield break;
		setupImgInProgress = true;
		// A group without its own preview hands off to UpdateGroupPrevs; its completion callback
		// clears the flag, which this loop waits on.
		if (myLot.type == CatalogType.GroupFurniture && string.IsNullOrEmpty(myLot.preview))
		{
			CommonHelper.RunCoroutine(UpdateGroupPrevs(), () => setupImgInProgress = false);
			while (setupImgInProgress)
				yield return null;
			yield break;
		}

		// One frame passes before the visibility check.
		yield return null;
		if (!IsVisible())
		{
			setupImgInProgress = false;
			yield break;
		}
		if (!gameObject.activeInHierarchy)
		{
			setupImgInProgress = false;
			yield break;
		}
		yield return StartCoroutine(myLot.LoadPreviewImage(105));
		var applyTexture = myLot.GetPreviewImage(105) as Texture2D;
		if (lotImg != null)
		{
			if (applyTexture != null && applyTexture.width > 0 && applyTexture.height > 0)
			{
				if (applyTexture.height > 105)
				{
					Debug.LogError("ALARMM!");
				}
				try
				{
					lotImg.sprite = Sprite.Create(applyTexture,
													new Rect(0, 0, applyTexture.width, applyTexture.height),
													new Vector2(applyTexture.width * 0.5f, applyTexture.height * 0.5f));
				}
				catch (Exception ex)
				{
					Debug.LogWarning("Create sprite error: " + ex.Message);
				}
			}
			else
			{
				// Without a usable texture, the tile shows the lot's colour instead.
				lotImg.color = myLot.color;
			}
		}
		setupImgInProgress = false;
	}

	IEnumerator UpdateGroupPrevs()
	{
		// Hides the single image and shows the container of member previews.
		lotImg.gameObject.SetActive(false);
		previewGroup.transform.parent.gameObject.SetActive(true);
		List<Lot> lots = null;

		yield return myLot.GetGroupLots((List<Lot> res) => lots = res);
		if (lots.Count <= 0)
			yield break;
		if (previewGroup == null)
			yield break;
		List<string> loadedPreviews = new List<string>();
		// Preview objects are named by lot id, so a rerun skips members already shown.
		for (int i = 0; i < groupPrevs.Count; i++)
		{
			loadedPreviews.Add(groupPrevs[i].name);
		}
		// index counts the previews already present and caps how many more are added.
		int index = groupPrevs.Count;
		for (int i = 0; i < lots.Count; i++)
		{
			if (previewGroup == null)
				yield break;
			if (index > 4)
				break;
			bool alreadyLoaded = false;
			for (int j = 0; j < loadedPreviews.Count; j++)
			{
				if (loadedPreviews[j] == string.Format("{0}", lots[i].id))
				{
					alreadyLoaded = true;
					break;
				}
			}
			if (!alreadyLoaded)
			{
				var fName = string.Format("{0}", lots[i].id);
				var g = Instantiate(previewGroup.gameObject, previewGroup.transform.parent);
				g.name = fName;
				g.SetActive(true);
				groupPrevs.Add(g);
				yield return lots[i].LoadPreviewImage(49);
				// g is checked after the load because the object may have been destroyed while
				// waiting.
				if (g != null)
				{
					g.GetComponent<Image>().SetTextureToImage(lots[i].GetPreviewImage(49) as Texture2D, false);
				}
				index++;
				loadedPreviews.Add(fName);
			}

		}
		// A second pass adds members left out by the first pass, one per iteration. It stops once
		// index reaches the member count or passes 4.
		for (int i = 0; i < lots.Count; i++)
		{
			if (previewGroup == null)
				yield break;
			var fName = string.Format("{0}", lots[i].id);
			if (!loadedPreviews.Contains(fName))
			{
				yield return lots[i].LoadPreviewImage(49);
				var g = Instantiate(previewGroup.gameObject, previewGroup.transform.parent);
				g.name = fName;
				g.SetActive(true);
				groupPrevs.Add(g);
				if (g != null)
				{
					g.GetComponent<Image>().SetTextureToImage(lots[i].GetPreviewImage(49) as Texture2D, false);
				}
				index++;
				loadedPreviews.Add(fName);
				if (index == lots.Count || index > 4)
					break;
			}
		}
	}
}
