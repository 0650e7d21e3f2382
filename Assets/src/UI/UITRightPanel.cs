/*
 * Builds the top-right view panel from a UXML template and attaches it to the given parent; Show
 * adds or removes it. The 2D, 3D and centre buttons raise the public actions. The walk button can
 * be clicked to switch view, or dragged onto the scene to start walking at the drop point.
 * Bindings on in2D, in3D, inWalk and sliderValue read URGui state and push it into button
 * highlights and the slider position. Entering walk mode turns the zoom slider into a reversed
 * height control up to the flat's total height and shows a camera-height label; leaving walk mode,
 * or switching the project to 2D, restores the zoom slider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Панель справа сверху
/// </summary>
public class UITRightPanel
{

	private VisualElement main;
	private VisualElement parent;
	
    private VisualElement walkIcon;
	private VisualElement buttonWalk;
	private PIconButton button2d;
	private PIconButton button3d;
	public Action on2DClick;
	public Action on3DClick;
	public Action onWalkClick;
    public Action onCenterClick;
    public Action onPlusClick;
    public Action onMinusClick;

	private PVerticalSlider pVerticalSlider;
    private Label camHeightLabel;
    
    private ProjectEventsSubscriber flatSubscriber;
    private BindingData<float, float> camHeightBinding;

	public void Init(VisualElement _parent)
	{
		// The subscriber is created only once, so repeated Init calls reuse it; Subscribe(true)
		// still runs on each call.
		if (flatSubscriber == null)
		{
			flatSubscriber = new ProjectEventsSubscriber(null, null, null, null, null, OnProjectViewModeChange);
		}
		flatSubscriber.Subscribe(true);

		main = UXMLElements.DefaultElements.rightPanel.Instantiate().Q<VisualElement>("RootPanel");

		parent = _parent;
		parent.Add(main);

		button2d = main.Q<PIconButton>("2DButton");
		button2d.clicked += () =>
		{
			AnalitycsSender.AddAction("uiright.plantoggle","",true);
			on2DClick?.Invoke();
		};

		// Binds the property to itself: the getter reads URGui, and the setter toggles the
		// button's selected class.
		new BindingData<bool, bool>(this, nameof(in2D), this, nameof(in2D));

		button3d = main.Q<PIconButton>("3DButton");
		button3d.clicked += () =>
		{
			AnalitycsSender.AddAction("uiright.3dtoggle","",true);
			on3DClick?.Invoke();
		};
		new BindingData<bool, bool>(this, nameof(in3D), this, nameof(in3D));

		//walk
		buttonWalk = main.Q<VisualElement>("WalkButton");

		new BindingData<bool, bool>(this, nameof(inWalk), this, nameof(inWalk));
		
		walkIcon = buttonWalk.Q<VisualElement>("icon");
		// Down, move and up together form the walk-button drag handled below.
		buttonWalk.RegisterCallback<PointerDownEvent>(OnBeginWalkDrag);
		buttonWalk.RegisterCallback<PointerMoveEvent>(OnDrag);
		buttonWalk.RegisterCallback<PointerUpEvent>(OnEndDrag);
		new UITTooltipObject(buttonWalk, "walk", null, ScrollViewMode.VerticalAndHorizontal);
		
		PIconButton CenterButton = main.Q<PIconButton>("CenterButton");
		CenterButton.clicked += () => { onCenterClick?.Invoke(); };
		new UITTooltipObject(CenterButton, "69_tocenter", null, ScrollViewMode.VerticalAndHorizontal);

		VisualElement plusBut = main.Q<VisualElement>("PlusButton");
		// The plus and minus buttons only start a coroutine on pointer down; it keeps running
		// while the left mouse button stays held.
		plusBut.RegisterCallback<PointerDownEvent>(OnStartPlus);

		VisualElement minusBut = main.Q<VisualElement>("MinusButton");
		minusBut.RegisterCallback<PointerDownEvent>(OnStartMinus);

		pVerticalSlider = new PVerticalSlider();
		main.Q<VisualElement>("SliderParent").Add(pVerticalSlider);
		// Shows the current zoom on a 0 to 1 range.
		pVerticalSlider.Show(URGui.ZoomViewValue, 0.0f, 1.0f);
		pVerticalSlider.ShowActiveArea = false;
		pVerticalSlider.onChangeValue += (val) =>
		{
		    URGui.ZoomViewValue = val;
		};

		new BindingData<float, float>(this, nameof(sliderValue), this, nameof(sliderValue));
		URGui.handler.onGoToWalk.AddListener(OnGoToWalk);
		URGui.handler.onGoTo3dFromWalk.AddListener(OnGoFromWalk);
        
        camHeightLabel = main.Q<Label>("CamHeightLabel");
	}

    void OnProjectViewModeChange(ProjectViewMode mode)
	{
		if (mode == ProjectViewMode.In2D)
			OnGoFromWalk();
	}
	
	public void Show(bool _show)
	{
		if (_show)
		{
			parent?.Add(main);
			return;
		}

		main.RemoveFromHierarchy();
	}

	public bool in2D
	{
		get { return URGui.in2D; }
		set
		{
			button2d.EnableInClassList("icon-button-selected", value);
		}
	}

	public bool in3D
	{
		// Returns false while walking, so the 3D and walk buttons are never highlighted at the
		// same time.
		get { return URGui.in3D && !inWalk; }
		set
		{
			button3d.EnableInClassList("icon-button-selected", value);
		}
	}

	public bool inWalk
	{
		get { return URGui.walking; }
		set
		{
			buttonWalk.EnableInClassList("icon-button-selected", value);
		}
	}

	//0-1
	public float sliderValue
	{
		get { return URGui.ZoomViewValue; }
		set
		{
			// Writes to the slider only when the value differs by more than 1e-6, which skips
			// redundant position updates.
			if (pVerticalSlider != null && !Extensions.Approximately(pVerticalSlider.Value, value, 1e-06f))
			{
				pVerticalSlider.Value = value;
				pVerticalSlider.UpdatePositions();
			}
		}
	}

	void OnGoToWalk()
	{
		// In walk mode the slider's upper limit becomes the flat's total height, and its direction
		// is reversed.
		pVerticalSlider.MaxLimit = flatSubscriber.CurrentFlat.TotalHeght;
		pVerticalSlider.ReversedDirection = true;
		main.Q<PIconButton>("CenterButton").SetVisible(false);
        
        camHeightLabel.SetVisible(true);
        // Routes sliderValue into CameraHeightText; OnGoFromWalk disposes this binding.
        camHeightBinding = new BindingData<float, float>(this, nameof(sliderValue), this, nameof(CameraHeightText));


		// The slider value is set from ZoomViewValue one frame later, after the new limit and
		// direction have been applied.
		CommonHelper.WaitForFrame(() =>
		{
			pVerticalSlider.Value = URGui.ZoomViewValue;
		});
	}

	void OnGoFromWalk()
	{
		// Restores the normal 0 to 1 zoom range and direction.
		pVerticalSlider.MaxLimit = 1f;
        pVerticalSlider.ReversedDirection = false;
        pVerticalSlider.Value = URGui.ZoomViewValue;
        main.Q<PIconButton>("CenterButton").SetVisible(true);

        camHeightLabel.SetVisible(false);
        if(camHeightBinding!=null) camHeightBinding.Dispose();
	}

    public float CameraHeightText
	{
		set
		{
			// Shows the height with two decimals, for example 1.7 as "1.70".
			camHeightLabel.text = value.ToString("f2");
		}
	}
    
	void OnBeginWalkDrag(PointerDownEvent _ev)
	{
		draggingWalk = true;
		// Capturing the mouse lets move and up events reach the button even when the pointer is
		// outside it.
		MouseCaptureController.CaptureMouse(buttonWalk);

        spos = _ev.position;
    }
    
	bool draggingWalk;
	Vector3 spos;

	void OnDrag(PointerMoveEvent _ev)
	{
		if (!draggingWalk) return;
        //ДЛЯ драга 
        Vector3 locPos = buttonWalk.WorldToLocal(_ev.position);

	    // Centres the icon on the pointer by shifting it 8 scaled units; with uiScale 1.5 the
	    // shift is 12.
	    walkIcon.style.top = locPos.y - 8 * UITMain.uiScale;
	    walkIcon.style.left = locPos.x - 8 * UITMain.uiScale;

    }

	void OnEndDrag(PointerUpEvent _ev)
	{
		if (!draggingWalk) return;
		AnalitycsSender.AddAction("uiright.walktoggle", "true", true);
        draggingWalk = false;
		MouseCaptureController.ReleaseMouse(buttonWalk);

		walkIcon.style.top = 0;
		walkIcon.style.left = 0;
		// Records the view change in undo history before switching: the source is 1 in 3D or 0
		// otherwise, and the target is 2.
		UndoRedo.InsertIntoUndoRedo(new URChangeView(URGui.in3D ? 1 : 0, 2));
		
		// Movement under 1 unit counts as a click and switches the view. Otherwise the drop point
		// is taken from the mouse ray onto the plane and raised to the current floor's Y plus 1.7.
		if((spos - _ev.position).magnitude<1f)
		{
			CommonHelper.RunCoroutine(URGui.handler.ChangeView(2, null));
		}
		else
		{
			Vector3 pos = FUtilities.MouseRayToPlanePos;
			pos.y = flatSubscriber.CurrentFlat.CurrentFloorTotalY + 1.7f;
            CommonHelper.RunCoroutine(URGui.handler.GoToWalk(pos));
		}
	}

    private void OnStartPlus(PointerDownEvent _ev)
    {
        CommonHelper.RunCoroutine(ChangeScroll(true));
    }

    private void OnStartMinus(PointerDownEvent _ev)
    {
        CommonHelper.RunCoroutine(ChangeScroll(false));
    }

    /// <summary>
    /// Changes the zoom at 0.1 per second starting from its value at the press; plus uses a
    /// negative step. In walk mode the step is multiplied by -10, so plus becomes +1 per second and
    /// minus -1 per second. The loop advances once per frame until the left mouse button is
    /// released.
    /// </summary>
    private IEnumerator ChangeScroll(bool _plus)
    {
        float zoom = URGui.ZoomViewValue;
        float step = 0.1f;
        if (_plus) step *= -1;
        if (inWalk) step *= -10;
        while(Input.GetMouseButton(0))
        {
            zoom+=step * Time.deltaTime;
            URGui.ZoomViewValue = zoom;
            yield return null;
        }
    }
}
