/*
 * Shows a tour map panel with a draggable marker for each tour camera flagged for the map.
 * UITTourMapPointsPanel builds the panel once, adds it to the root and loads the map image in a
 * coroutine. When the load finishes, it places markers by mapping each camera's normalized shifted
 * position onto the area the image fills. A second coroutine rebuilds the markers when the screen
 * size changes. Each UITTourCamPoint centers its element after its first layout, and a drag writes
 * the new position back as the camera's shift from its stored position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITTourCamPoint {
	VisualElement el;
	PanoManager.TourContainer.TourCam cam;
	Vector2 contentSize;
	Vector2 contentShift;
	/// <summary>
	/// Stays zero until the first layout, so SetPosition before then places the element's top-left
	/// corner, not its center, on the point.
	/// </summary>
	Vector2 pointSize = Vector2.zero;


	public UITTourCamPoint(VisualElement el, PanoManager.TourContainer.TourCam cam, Vector2 contentSize, Vector2 contentShift) {
		this.el = el;
		this.cam = cam;
		this.contentSize = contentSize;
		this.contentShift = contentShift;

		this.el.style.position = Position.Absolute;
		this.el.RegisterCallback<PointerDownEvent>(OnDrag, TrickleDown.NoTrickleDown);
		this.el.RegisterCallback<GeometryChangedEvent>(OnGeometryChangedShiftPointOnHalfSize);
	}

	public void SetPosition(float left, float top) {
		el.style.left = left - 0.5f * pointSize.x;
		el.style.top = top - 0.5f * pointSize.y;
	}


	void OnDrag(PointerDownEvent _ev) {
		if(_ev.button != 0)
			return;

		CommonHelper.RunCoroutine(DragPoint());
	}


	IEnumerator DragPoint() {
		float mx = Input.mousePosition.x;
		// Flips mouse y to a top-left origin to match style.top. Keeping the pointer-to-element
		// offset stops the marker from jumping to the pointer on grab.
		float my = Screen.height - Input.mousePosition.y;
		float deltaX = el.style.left.value.value - mx;
		float deltaY = el.style.top.value.value - my;

		while(Input.GetMouseButton(0)) {

			yield return null;

			el.style.left = Input.mousePosition.x + deltaX;
			el.style.top = Screen.height - Input.mousePosition.y + deltaY;
		}

		UnityEngine.Debug.Log($"was: {cam.pos_x}, {cam.pos_y}");

		// Converts the marker's center back to a fraction of the image content and stores its
		// difference from the camera position. For example, content width 800, shift x 100 and a
		// center at left 500 give 0.5, and pos_x 0.3 leaves shift.x 0.2.
		cam.shift = new Vector2(
			(el.style.left.value.value + 0.5f * pointSize.x - contentShift.x) / contentSize.x - cam.pos_x.ToFloat(),
			(el.style.top.value.value + 0.5f * pointSize.y - contentShift.y) / contentSize.y - cam.pos_y.ToFloat()
		);

		UnityEngine.Debug.Log($"set: {cam.pos_x}, {cam.pos_y}");
	}


	void OnGeometryChangedShiftPointOnHalfSize(GeometryChangedEvent evt) {
		VisualElement point = evt.currentTarget as VisualElement;
		if(point != null) {
			pointSize = new Vector2(point.worldBound.width, point.worldBound.height);
			// Unregisters itself, so the half-size correction runs after the first layout only,
			// not on later geometry changes.
			point.UnregisterCallback<GeometryChangedEvent>(OnGeometryChangedShiftPointOnHalfSize);
			point.style.left = point.style.left.value.value - 0.5f * pointSize.x;
			point.style.top = point.style.top.value.value - 0.5f * pointSize.y;
		}
	}
}


public class UITTourMapPointsPanel {
	System.Action<PanoManager.TourContainer> onCloseCallback;
	VisualElement mainDocumentRootVisualElement;
	VisualElement main;
	VisualElement mapImage;
	Button closeButton;

	bool enabled;

	PanoManager.TourContainer tourContainer;

	List<UITTourCamPoint> camPoints;


	public void Init(VisualElement mainDocumentRootVisualElement, System.Action<PanoManager.TourContainer> onCloseCallback, string mapImageUrl, PanoManager.TourContainer tourContainer) {
		enabled = true;

		this.mainDocumentRootVisualElement = mainDocumentRootVisualElement;
		this.onCloseCallback = onCloseCallback;
		this.tourContainer = tourContainer;

		// The panel is built and the close handler attached only once; later Init calls reuse
		// both, so clicked is not subscribed twice.
		if(main == null) {
			main = UXMLElements.DefaultElements.tourMapPointsPanel.Instantiate().Q("RootPanel");
			main.style.position = Position.Absolute;
			mapImage = main.Q("MapImage");

			closeButton = main.Q<Button>("CloseButton");
			closeButton.clicked += OnClose;
		}
		this.mainDocumentRootVisualElement.Add(main);

		ResizeMainByScreen();

		// Markers are built only after the download finishes, since their placement needs the
		// texture size.
		CommonHelper.RunCoroutine(LoadMap(mapImageUrl, mapImage), () => {
			BuildCamPoints(UXMLElements.DefaultElements.tourCamPoint, mapImage, tourContainer);
		});

		CommonHelper.RunCoroutine(WatchScreen());
	}

	void ResizeMainByScreen() {
		if(main == null) {
			return;
		}

		main.style.left = 0;
		main.style.top = 0;

		main.style.width = new Length(100, LengthUnit.Percent);
		main.style.height = new Length(100, LengthUnit.Percent);
	}

	void OnClose() {
		UnityEngine.Object.Destroy(mapImage.style.backgroundImage.value.texture);
		mainDocumentRootVisualElement.Remove(main);
		mapImage.Clear();
		onCloseCallback?.Invoke(tourContainer);
	}

	void BuildCamPoints(VisualTreeAsset sourceCamPoint, VisualElement map, PanoManager.TourContainer tc) {
		// Returns without markers while the map has no texture, as when the download returned
		// none.
		if(map == null || map.style.backgroundImage.value.texture == null) {
			return;
		}

		float sx = map.worldBound.width / map.style.backgroundImage.value.texture.width;
		// Uses the smaller of the width and height ratios, so the image fits inside the map with
		// its aspect kept. For example, a 1000 by 500 map and a 2000 by 2000 texture give scale
		// 0.25, content 500 by 500 and shift (250, 0).
		float sy = Mathf.Min(map.worldBound.height / map.style.backgroundImage.value.texture.height, sx);
		Vector2 contentSize = new Vector2(map.style.backgroundImage.value.texture.width * sy, map.style.backgroundImage.value.texture.height * sy);
		Vector2 contentShift = new Vector2(0.5f * (map.worldBound.width - contentSize.x),
			0.5f * (map.worldBound.height - contentSize.y));

		camPoints = new List<UITTourCamPoint>();
		foreach(var cam in tc.cams) {
			if(!cam.show_on_map) {
				continue;
			}
			VisualElement camPointEl = sourceCamPoint.Instantiate();
			map.Add(camPointEl);
			UITTourCamPoint tourCamPoint = new UITTourCamPoint(camPointEl, cam, contentSize, contentShift);
			tourCamPoint.SetPosition(contentShift.x + cam.pos_x_shifted * contentSize.x, contentShift.y + cam.pos_y_shifted * contentSize.y);
			camPoints.Add(tourCamPoint);
		}
	}

	IEnumerator LoadMap(string url, VisualElement mapImage) {
		LoadManager.DownloadItem di = new LoadManager.DownloadItem(url, true);
		yield return new WaitUntil(() => di.isDone);
		if(di.texture != null) {
			mapImage.style.backgroundImage = di.texture;
		}

		yield return null;
	}

	IEnumerator WatchScreen() {
		int sw = Screen.width;
		int sh = Screen.height;
		// Polls the screen size every 0.1 seconds while enabled is true.
		WaitForSeconds w = new WaitForSeconds(0.1f);
		while(enabled) {
			if(sw != Screen.width || sh != Screen.height) {
				ResizeMainByScreen();
				// Clear removes the map's children, including the old markers, so the rebuild does
				// not duplicate them.
				mapImage.Clear();
				BuildCamPoints(UXMLElements.DefaultElements.tourCamPoint, mapImage, tourContainer);
			}
			sw = Screen.width;
			sh = Screen.height;
			yield return w;
		}
	}
}
