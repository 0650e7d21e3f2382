/*
 * Sets up the surface-design panel: a back button, five shape buttons with tooltips, and a snaps
 * toggle. On pointer down, a shape button starts a coroutine that waits for a small drag. It then
 * moves a floating copy of the button's icon with the mouse until the left button is released, and
 * finally passes the shape type to the callback given to Init. The snaps toggle forwards its value
 * to URGui.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;

internal class UITShapesUI {
	VisualElement centerBlok;

	VisualElement parent;
	PToggleContainer snaps;
	public void Init(VisualElement _parent, System.Action clickCallback, System.Action<Shape.ShapeType> onDragShapeButton) {
		parent = _parent;
		_onDragShapeButton = onDragShapeButton;

		// header
		parent.Q("ShapesUICaptionBlok").Q<PIconButton>("BackButton").clicked += () => clickCallback?.Invoke();
		UITTranslationsManager.BindLabel(parent.Q("ShapesUICaptionBlok").Q<Label>("Caption"), "surface design");

		centerBlok = parent.Q("ShapesBlok");

		PreapareButton(centerBlok.Q("square"), Shape.ShapeType.Rectangle);
		PreapareButton(centerBlok.Q("circle"), Shape.ShapeType.Ellipse);
		PreapareButton(centerBlok.Q("polygon"), Shape.ShapeType.Polygon);
		PreapareButton(centerBlok.Q("fullheight"), Shape.ShapeType.FullHeight);
		PreapareButton(centerBlok.Q("fullwidth"), Shape.ShapeType.FullWidth);

		// snaps
		snaps = centerBlok.Q("ShapesBlok").Q<PToggleContainer>("SnapsToggle");
		snaps.onValueChanged += (bool val) => URGui.handler.SetupShowSnaps(val);
		new BindingData<bool, bool>(this, "ShapesSnapsEnabled", this, "ShapesSnapsEnabled");
	}

	System.Action<Shape.ShapeType> _onDragShapeButton;
	/// <summary>
	/// The getter reads EditSettings.MoveSnaps. The setter only changes the toggle's value and
	/// highlight, and its null checks let it run before Init has found the toggle.
	/// </summary>
	public bool ShapesSnapsEnabled {
		get => EditSettings.MoveSnaps;
		set {
			snaps?.SetValue(value);
			snaps?.EnableInClassList("icon-button-selected", value);
		}
	}

	void PreapareButton(VisualElement _b, Shape.ShapeType _type) {
		_b.RegisterCallback<PointerDownEvent>((PointerDownEvent ev) => {
			CommonHelper.RunCoroutine(StartDragShapeButton(_b, _type));
		});

		// Unknown shape types map to null and get no tooltip.
		string caption = _type switch {
			Shape.ShapeType.Rectangle => "square surface",
			Shape.ShapeType.Ellipse => "round surface",
			Shape.ShapeType.Polygon => "Polygon surface",
			Shape.ShapeType.FullHeight => "100% height surface",
			Shape.ShapeType.FullWidth => "100% width surface",
			_ => null
		};
		if(!string.IsNullOrEmpty(caption))
			new UITTooltipObject(_b, caption, helperWindowAlign: ScrollViewMode.VerticalAndHorizontal);
	}

	IEnumerator StartDragShapeButton(VisualElement _b, Shape.ShapeType _type) {
		Vector3 startPos = Input.mousePosition;

		// Waits until the pointer is at least 5 pixels from the press point. Releasing the left
		// button before that ends the coroutine without calling the callback, so a plain click
		// does nothing.
		while((startPos - Input.mousePosition).magnitude < 5) {
			if(Input.GetMouseButtonUp(0))
				yield break;
			yield return null;
		}

		ShapesUI.InitURState();
		// create icon copy
		{
			VisualElement icon = CreateCopy(_b.Q("icon"));
			MouseCaptureController.CaptureMouse(icon);
			while(Input.GetMouseButton(0)) {
				// Centers the copy on the pointer. Screen y grows upward, hence style.bottom, and
				// the result is divided by uiScale. For example, mouse (400, 300), a 40 by 40 icon
				// and scale 2 give left 190 and bottom 140.
				icon.style.bottom = (Input.mousePosition.y - icon.resolvedStyle.height * 0.5f) / UITMain.uiScale;
				icon.style.left = (Input.mousePosition.x - icon.resolvedStyle.width * 0.5f) / UITMain.uiScale;
				yield return null;
			}
			MouseCaptureController.ReleaseMouse(icon);
			icon.RemoveFromHierarchy();
		}

		_onDragShapeButton?.Invoke(_type);
	}

	VisualElement CreateCopy(VisualElement _v) {
		VisualElement v = new VisualElement();
		v.style.backgroundImage = _v.resolvedStyle.backgroundImage;
		v.style.width = _v.resolvedStyle.width;
		v.style.height = _v.resolvedStyle.height;
		v.style.unityBackgroundImageTintColor = _v.resolvedStyle.unityBackgroundImageTintColor;
		v.style.position = UnityEngine.UIElements.Position.Absolute;
		// The copy ignores picking, so it does not block pointer events for elements under the
		// cursor.
		v.pickingMode = PickingMode.Ignore;

		UITMain.ActionWindowsRootVisualElement.Add(v);
		return v;
	}
}
