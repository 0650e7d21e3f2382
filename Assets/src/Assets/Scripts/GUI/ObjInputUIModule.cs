/*
 * Drives the property panel that edits the selected plan object's height, width, length, height
 * over the floor, rotations, shifts, window position and roof thickness. SetObject runs first: it
 * resets or reloads the stored shift, picks a setup routine by object type to show and fill the
 * input rows, and then reveals only the blocks that hold active inputs. Each Setup handler parses
 * the text typed into its field, clamps it, and applies it to every selected object through
 * MultiselectManager under an undo label. The Update*String helpers then write the value back, or
 * the translated word "mixed" when the selected objects disagree.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;

/// <summary>
/// Panel state belongs to the current pobj and surfObj, which the base module sets; most handlers
/// assume SetObject has already run for that object.
/// </summary>
public class ObjInputUIModule : ObjUIModule {	// GUI-module for editing objects
	public InputField heightInput, widthInput, lengthInput, windowShiftInput, overFloorInput, rotation_x, rotation_y, rotation_z, i_shiftX, i_shiftZ, thicknessInput;
	public GameObject setupSizeButton;
	public Toggle constrain;
	/// <summary>
	/// Last X/Z shift values shown in the shift inputs, reloaded from the f_xShift/f_zShift
	/// options. New input is applied as the difference from these values, not as an absolute
	/// position.
	/// </summary>
	private Vector3 startShift = Vector3.zero;
	/// <summary>
	/// Optional SettingsOption found in the object's children. When present, it supplies the shift
	/// axes and rotation center instead of the object itself.
	/// </summary>
	SettingsOption sOption;
	/// <summary>
	/// Copied from pobj.fixRadius on each SetObject. When set, width drives both width and length,
	/// and the length field is locked.
	/// </summary>
	bool setupRadius = false;
	/// <summary>
	/// Copied from pobj.fixWidthAndLength. When set, the constrain toggle is forced off and a width
	/// change rescales length by the same ratio.
	/// </summary>
	bool fixedScale = false;
	public CanvasGroup myCg;

	
	public override void SetObject (POPObject _pobj, GameObject _myParent = null, bool enable = true)
	{
		
		// The panel does not edit selections that contain groups, so it closes instead.
		if(MultiselectManager.hasMultiSelectedGroups)
		{
			CloseModule();
			return;
		}
		// Compared before base.SetObject replaces pobj, so a re-selection of the same object keeps
		// its shift values.
		bool sameObject = pobj == _pobj;
		if(!sameObject){
			startShift = Vector3.zero;
			// Clears the shift options of the previous surfObj, since base.SetObject has not yet
			// switched it to the new object.
			ClearShiftOption(surfObj);
			DisableInputs();
		}
		base.SetObject(_pobj, _myParent, enable);
		if(!myCg.interactable){
			myCg.interactable = true;
		}
		// For the same object, the stored options are the source of truth; a missing option resets
		// that axis to 0.
		if(sameObject){
			if(surfObj.HasOption("f_xShift")){
				startShift.x = surfObj.GetOption("f_xShift", startShift.x);
			}else{
				startShift.x = 0;
			}
			if(surfObj.HasOption("f_zShift")){
				startShift.z = surfObj.GetOption("f_zShift", startShift.z);
			}else{
				startShift.z = 0;
			}
		}else{
			// For a new object, any stale shift options on it are cleared, so its shift fields
			// start at 0 to match startShift.
			ClearShiftOption(surfObj);
		}

		sOption = _pobj.gameObject.GetComponentInChildren<SettingsOption>(true);
		setupRadius = pobj.fixRadius;
		fixedScale = pobj.fixWidthAndLength;
		// Setup is chosen by type. Any unhandled type closes the panel, but the constrain and
		// block code below still runs.
		if (pobj is FurnitureControl || pobj is LightSourceControl || pobj is AdvContour){
			SetStartFurnitureData();
		}
		else if(pobj is GroupControl){
			SetStartGroupData();
		}
		else if(pobj is UFHole){
			SetUFHoleData();
			// Hole inputs are editable only outside the 3D view.
			myCg.interactable = !URGui.in3D;
		}else if (pobj is RoofObject){
			SetRoofData();
		}else{
			CloseModule();
		}
		if(surfObj != null){
			// Constrain is shown on only when the object saved it on and its scale is not fixed.
			constrain.SetValue(surfObj.GetOption("b_constrain", false) && !fixedScale);
		}
		constrain.interactable = !fixedScale;
		// Constrained scaling is disabled for contours and groups.
		if(pobj is AdvContour || pobj is GroupControl){
			constrain.interactable = false;
		}
		// Must run after the type setup, because it hides the blocks whose inputs were all left
		// inactive.
		EnableInputBloks();
	}

	/// <summary>
	/// Direction used to turn the X shift value into a movement vector.
	/// </summary>
	Vector3 shiftRight{
		get{
			if(sOption != null){
				return sOption.right;
			}
			return pobj.right;
		}
	}
	/// <summary>
	/// Direction used to turn the Z shift value into a movement vector.
	/// </summary>
	Vector3 shiftForward{
		get{
			if(sOption != null){
				return sOption.forward;
			}
			return pobj.forward;
		}
	}
	/// <summary>
	/// Pivot point taken from SettingsOption when available, otherwise the object's local position.
	/// </summary>
	Vector3 rotationCenter{
		get{
			if(sOption != null){
				return sOption.center;
			}
			return pobj.transform.localPosition;
		}
	}
	/// <summary>
	/// Refreshes the visible fields from the current object after an edit; it does nothing when
	/// there is no object or the panel is inactive.
	/// </summary>
	public void UpdateStrings(){
		if(pobj == null || !gameObject.activeSelf){
			return;
		}
		if(pobj is UFHole){
			UFHole hole = pobj as UFHole;
			UpdateWidthString(FUtilities.FloatToString(hole.realWidth));	// width
			UpdateHeightString(FUtilities.FloatToString(hole.height));
			UpdateOverFloorString(FUtilities.FloatToString(hole.over_floor));	// overFloor
			if(hole is UFWindow){
				// Converts shiftOnWall from the -1..1 range into a distance along the wall, minus
				// half the window's size.z. For example, shiftOnWall 0, wall width 4 and size.z 1
				// give 0.5*4 - 0.5 = 1.5.
				float shift = ((hole as UFWindow).shiftOnWall / 2 + 0.5f) * (hole as UFWindow).myWall.width - (hole as UFWindow).lot.size.z * 0.5f;
				windowShiftInput.SetText(FUtilities.FloatToString(shift, "f2"));
			}
		}else{
			// In 3D the instance model carries the rotation; in 2D the clicked plan object does.
			GameObject curGO = URGui.in3D ? pobj.instanceGO : clickedGO;
			if(curGO != null)	// object settings
			{
				UpdateHeightString(FUtilities.FloatToString(pobj.Size.y));	// height
				UpdateXRotString(Mathf.RoundToInt(curGO.transform.localEulerAngles.x).ToString());
				UpdateYRotString(Mathf.RoundToInt(curGO.transform.localEulerAngles.y).ToString());
				UpdateZRotString(Mathf.RoundToInt(curGO.transform.localEulerAngles.z).ToString());
				UpdateWidthString(FUtilities.FloatToString(pobj.Size.x));	// width
				UpdateLengthString(FUtilities.FloatToString(pobj.Size.z));	// length
			}
			UpdateOverFloorString(FUtilities.FloatToString(pobj.OverFloor));	// overFloor
		}
	}
	/// <summary>
	/// Shows "mixed" when any selected object's width differs approximately from pobj's; otherwise
	/// it shows the given text. The height, length, over-floor and rotation helpers below follow
	/// the same pattern.
	/// </summary>
	void UpdateWidthString(string _val){
		List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();
		for(int i = 0; i < objs.Count; ++i){
			if(!pobj.Size.x.Approximately(objs[i].Size.x)){
				widthInput.SetText(LanguageManager.GetTranslateWord("mixed"), false);
				return;
			}
		}
		widthInput.SetText(_val);
	}
	void UpdateHeightString(string _val){
		List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();
		for(int i = 0; i < objs.Count; ++i){
			if(!pobj.Size.y.Approximately(objs[i].Size.y)){
				heightInput.SetText(LanguageManager.GetTranslateWord("mixed"), false);
				return;
			}
		}
		heightInput.SetText(_val);
	}
	void UpdateLengthString(string _val){
		List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();
		for(int i = 0; i < objs.Count; ++i){
			if(!pobj.Size.z.Approximately(objs[i].Size.z)){
				lengthInput.SetText(LanguageManager.GetTranslateWord("mixed"), false);
				return;
			}
		}
		lengthInput.SetText(_val);
	}
	void UpdateOverFloorString(string _val){
		List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();
		for(int i = 0; i < objs.Count; ++i){
			if(!pobj.OverFloor.Approximately(objs[i].OverFloor)){
				overFloorInput.SetText(LanguageManager.GetTranslateWord("mixed"), false);
				return;
			}
		}
		overFloorInput.SetText(_val);
	}
	void UpdateXRotString(string _val){
		List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();
		for(int i = 0; i < objs.Count; ++i){
			// Rotations are compared with a 0.01 tolerance on eulerOf3DObject, the 3D euler
			// values.
			if(!pobj.eulerOf3DObject.x.Approximately(objs[i].eulerOf3DObject.x, 0.01f)){
				rotation_x.SetText(LanguageManager.GetTranslateWord("mixed"), false);
				return;
			}
		}
		rotation_x.SetText(_val);
	}
	void UpdateZRotString(string _val){
		List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();
		for(int i = 0; i < objs.Count; ++i){
			if(!pobj.eulerOf3DObject.z.Approximately(objs[i].eulerOf3DObject.z, 0.01f)){
				rotation_z.SetText(LanguageManager.GetTranslateWord("mixed"), false);
				return;
			}
		}
		rotation_z.SetText(_val);
	}
	void UpdateYRotString(string _val){
		List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();
		for(int i = 0; i < objs.Count; ++i){
			// Unlike X and Z, Y is compared on the plan transform's local euler angles.
			if(!pobj.transform.localEulerAngles.y.Approximately(objs[i].transform.localEulerAngles.y, 0.01f)){
				rotation_y.SetText(LanguageManager.GetTranslateWord("mixed"), false);
				return;
			}
		}
		rotation_y.SetText(_val);
	}
	
	/// <summary>
	/// Also hides every input row and removes the stored shift options, so the next object opens
	/// with zero shifts.
	/// </summary>
	public override void CloseModule (){
		base.CloseModule();
		DisableInputs();
		ClearShiftOption(surfObj);
	}
	void ClearShiftOption(SurfacedObject _surf){
		if(_surf != null){
			_surf.DeleteOption("f_xShift");
			_surf.DeleteOption("f_zShift");
		}
	}
	/// <summary>
	/// Hides each input's parent row; the type-specific setup later turns on only the rows it
	/// needs.
	/// </summary>
	void DisableInputs(){
		setupSizeButton.SetActive(false);
		widthInput.transform.parent.gameObject.SetActive(false);
		lengthInput.transform.parent.gameObject.SetActive(false);
		overFloorInput.transform.parent.gameObject.SetActive(false);
		i_shiftX.transform.parent.gameObject.SetActive(false);
		i_shiftZ.transform.parent.gameObject.SetActive(false);
		heightInput.transform.parent.gameObject.SetActive(false);
		rotation_x.transform.parent.gameObject.SetActive(false);
		rotation_y.transform.parent.gameObject.SetActive(false);
		rotation_z.transform.parent.gameObject.SetActive(false);
		thicknessInput.transform.parent.gameObject.SetActive(false);
		windowShiftInput.transform.parent.gameObject.SetActive(false);
	}
	/// <summary>
	/// Each block is the grandparent of an input. GetComponentsInChildren without includeInactive
	/// finds only inputs on active objects, so a block stays visible only if one of its rows was
	/// enabled. The height block is also hidden during a multiselect drawing.
	/// </summary>
	void EnableInputBloks(){
		var children = heightInput.transform.parent.parent.GetComponentsInChildren<InputField>();
		heightInput.transform.parent.parent.gameObject.SetActive(children.Length != 0 && !MultiselectManager.hasMultiselectDrawing);
		children = overFloorInput.transform.parent.parent.GetComponentsInChildren<InputField>();
		overFloorInput.transform.parent.parent.gameObject.SetActive(children.Length != 0);
		children = rotation_x.transform.parent.parent.GetComponentsInChildren<InputField>();
		rotation_x.transform.parent.parent.gameObject.SetActive(children.Length != 0);
		children = thicknessInput.transform.parent.parent.GetComponentsInChildren<InputField>();
		thicknessInput.transform.parent.parent.gameObject.SetActive(children.Length != 0);
	}
	
	/// <summary>
	/// Groups get shift, over-floor and rotation fields. X and Z rotation are editable only in 3D,
	/// and all size fields are read-only.
	/// </summary>
	void SetStartGroupData(){
		// Without a target GameObject, no rows are enabled, so EnableInputBloks later hides their
		// blocks.
		GameObject curGO = URGui.in3D ? pobj.instanceGO : clickedGO;
		if(curGO == null){
			return;
		}
		
		// The size-setup button appears only in the 2D view.
		setupSizeButton.SetActive(URGui.in2D);
			
		// Show shift inputs
		i_shiftX.transform.parent.gameObject.SetActive(true);
		i_shiftX.SetText(FUtilities.FloatToString(startShift.x));
		i_shiftZ.transform.parent.gameObject.SetActive(true);
		i_shiftZ.SetText(FUtilities.FloatToString(startShift.z));
		// Show overFloor
		overFloorInput.transform.parent.gameObject.SetActive(true);
		CUtility.SetMyCanvasGroupInteractable(overFloorInput, true);
		UpdateOverFloorString(FUtilities.FloatToString(pobj.OverFloor));	// overFloor
		// Show rotator
		rotation_x.transform.parent.gameObject.SetActive(true);
		CUtility.SetMyCanvasGroupInteractable(rotation_x, URGui.in3D);
		// The X and Z values are rounded and passed through ClampAngle before display, as the
		// setup code shows them.
		UpdateXRotString(FUtilities.ClampAngle(Mathf.RoundToInt(curGO.transform.eulerAngles.x)).ToString());	// rotation X
		rotation_y.transform.parent.gameObject.SetActive(true);
		CUtility.SetMyCanvasGroupInteractable(rotation_y, true);
		UpdateYRotString(Mathf.RoundToInt(curGO.transform.eulerAngles.y).ToString());	// rotation Y
		rotation_z.transform.parent.gameObject.SetActive(true);
		CUtility.SetMyCanvasGroupInteractable(rotation_z, URGui.in3D);
		UpdateZRotString(FUtilities.ClampAngle(Mathf.RoundToInt(curGO.transform.eulerAngles.z)).ToString());	// rotation Z
		// Sizes
		widthInput.transform.parent.gameObject.SetActive(true);
		CUtility.SetMyCanvasGroupInteractable(widthInput, false);
		lengthInput.transform.parent.gameObject.SetActive(true);
		CUtility.SetMyCanvasGroupInteractable(lengthInput, false);
		heightInput.transform.parent.gameObject.SetActive(true);
		CUtility.SetMyCanvasGroupInteractable(heightInput, false);
		UpdateWidthString(FUtilities.FloatToString(pobj.Size.x));
		UpdateLengthString(FUtilities.FloatToString(pobj.Size.z));
		UpdateHeightString(FUtilities.FloatToString(pobj.Size.y));	// height
	}

	/// <summary>
	/// Used for furniture, lights, contours and, through SetRoofData, roofs. Each field's
	/// interactivity follows the lot's matching modifier.
	/// </summary>
	void SetStartFurnitureData(){
		GameObject curGO = URGui.in3D ? pobj.instanceGO : clickedGO;
		if(curGO == null){
			return;
		}
		
		setupSizeButton.SetActive(URGui.in2D);
		// Contours show the size-setup button but cannot use it.
		CUtility.SetMySelectableInteractable(setupSizeButton, !(pobj is AdvContour));
			
		// Show shift inputs
		i_shiftX.transform.parent.gameObject.SetActive(true);
		i_shiftX.SetText(FUtilities.FloatToString(startShift.x));
		i_shiftZ.transform.parent.gameObject.SetActive(true);
		i_shiftZ.SetText(FUtilities.FloatToString(startShift.z));
		// During a multiselect drawing, only shift, Y rotation and size rows are shown.
		if(!MultiselectManager.hasMultiselectDrawing){
			overFloorInput.transform.parent.gameObject.SetActive(true);
			CUtility.SetMyCanvasGroupInteractable(overFloorInput, myLot.HasModifier("COverFloorControl"));
			UpdateOverFloorString(FUtilities.FloatToString(pobj.OverFloor));	// overFloor
			heightInput.transform.parent.gameObject.SetActive(true);
			CUtility.SetMyCanvasGroupInteractable(heightInput,
				myLot.HasModifier("CHeightOption"));
			UpdateHeightString(FUtilities.FloatToString(pobj.Size.y));	// height
			// A contour's height can be viewed but not edited in 3D.
			if(pobj is AdvContour && URGui.in3D){
				CUtility.SetMyCanvasGroupInteractable(heightInput, false);
			}
			
			// Show rotator
			rotation_x.transform.parent.gameObject.SetActive(true);
			// X and Z rotation need both the RotateOption modifier and the 3D view; Y rotation
			// below needs only the modifier.
			CUtility.SetMyCanvasGroupInteractable(rotation_x,
				myLot.HasModifier("RotateOption") && URGui.in3D);
			UpdateXRotString(FUtilities.ClampAngle(Mathf.RoundToInt(pobj.eulerOf3DObject.x)).ToString());	// rotation X
			
			rotation_z.transform.parent.gameObject.SetActive(true);
			CUtility.SetMyCanvasGroupInteractable(rotation_z,
				myLot.HasModifier("RotateOption") && URGui.in3D);
			UpdateZRotString(Mathf.RoundToInt(pobj.eulerOf3DObject.z).ToString());	// rotation Z
		}
		rotation_y.transform.parent.gameObject.SetActive(true);
		CUtility.SetMyCanvasGroupInteractable(rotation_y,
			myLot.HasModifier("RotateOption"));
		UpdateYRotString(Mathf.RoundToInt(curGO.transform.eulerAngles.y).ToString());	// rotation Y
			
		// Sizes
		if (!widthInput.transform.parent.gameObject.activeSelf)
		{
			widthInput.transform.parent.gameObject.SetActive(true);
		}
		CUtility.SetMyCanvasGroupInteractable(widthInput,
			myLot.HasModifier("ResizeOption"));
		UpdateWidthString(FUtilities.FloatToString(pobj.Size.x));
		
		lengthInput.transform.parent.gameObject.SetActive(true);
		CUtility.SetMyCanvasGroupInteractable(lengthInput,
			myLot.HasModifier("ResizeOption"));
		UpdateLengthString(FUtilities.FloatToString(pobj.Size.z));
		// Radius objects show their width in the length field and lock it, since SetupWidth
		// applies width to both axes.
		if(setupRadius){
			CUtility.SetMyCanvasGroupInteractable(lengthInput, false);
			UpdateLengthString(FUtilities.FloatToString(pobj.Size.x));
		}
		if(fixedScale){
			CUtility.SetMyCanvasGroupInteractable(lengthInput, false);
		}
	}
	
	/// <summary>
	/// Holes show width, height and over-floor fields, each gated by its lot modifier. Windows also
	/// get a shift-along-wall field, computed as in UpdateStrings.
	/// </summary>
	void SetUFHoleData(){
		UFHole hole = pobj as UFHole;
		// Show
		widthInput.transform.parent.gameObject.SetActive(true);
		UpdateWidthString(FUtilities.FloatToString(hole.realWidth));
		heightInput.transform.parent.gameObject.SetActive(true);
		UpdateHeightString(FUtilities.FloatToString(hole.height));
		overFloorInput.transform.parent.gameObject.SetActive(true);
		UpdateOverFloorString(FUtilities.FloatToString(hole.OverFloor));
		CUtility.SetMyCanvasGroupInteractable(widthInput, myLot.HasModifier("ResizeOption"));
		CUtility.SetMyCanvasGroupInteractable(overFloorInput, myLot.HasModifier("COverFloorControl"));
		CUtility.SetMyCanvasGroupInteractable(heightInput, myLot.HasModifier("CHeightOption"));
		if(hole is UFWindow){
			windowShiftInput.transform.parent.gameObject.SetActive(true);
			float shift = ((hole as UFWindow).shiftOnWall / 2 + 0.5f) * (hole as UFWindow).myWall.width - (hole as UFWindow).lot.size.z * 0.5f;
			windowShiftInput.SetText(FUtilities.FloatToString(shift, "f2"));
		}
	}

	/// <summary>
	/// Roofs reuse the furniture setup and then add thickness. The height field is replaced with
	/// the roof's computed height.
	/// </summary>
	void SetRoofData(){
		SetStartFurnitureData();
		RoofObject roof = pobj as RoofObject;
		// thickness
		thicknessInput.transform.parent.gameObject.SetActive(true);
		thicknessInput.SetText(FUtilities.FloatToString(roof.thickness, "0.##"));
		UpdateHeightString(FUtilities.FloatToString(roof.getHeight, "0.##"));
		// Model roofs lock both height and thickness. Other roofs lock height only when the tilt
		// angle is fixed.
		if(roof.type == RoofObject.RoofType.model){
			CUtility.SetMyCanvasGroupInteractable(heightInput, false);
			CUtility.SetMyCanvasGroupInteractable(thicknessInput, false);
		}else{
			CUtility.SetMyCanvasGroupInteractable(heightInput, !roof.fixTiltAngle);
		}
	}

	void SetHeightInputInteractable(bool _val){
		CUtility.SetMyCanvasGroupInteractable(heightInput, _val);
	}

	/// <summary>
	/// Asks the current object to create dimension lines for itself.
	/// </summary>
	public void OnAddSizes(){
		if(pobj != null){
			pobj.GenerateDimensionLinesForThisObject();
		}
	}

	/// <summary>
	/// Stores the toggle on surfObj, so SetObject can restore it the next time this object is
	/// selected.
	/// </summary>
	public void OnConstrain(bool _val){
		if(surfObj != null){
			surfObj.SetOption("b_constrain", _val);
		}
	}
	
	/// <summary>
	/// Height is clamped to 0.001..1000. With constrain on, the change becomes a uniform scale
	/// factor: going from height 1 to 2 gives SetupScale(2).
	/// </summary>
	public void SetupHeight(string _h){
		float heightValue = 0;
		if(FUtilities.TryStringToFloat(ref _h, out heightValue))
		{
			heightValue = Mathf.Clamp(heightValue, 0.001f, 1000);
			if(constrain.isOn)
			{
				SetupScale(heightValue / pobj.Size.y);
				UpdateStrings();
			}
			else
			{
				MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {	// by Mult
                    // Objects whose lot lacks CHeightOption are skipped. Objects without a lot are
                    // still changed.
                    if (go.lot != null)
                    {
                        if(!go.lot.HasModifier("CHeightOption")) {
                            return;
                        }
                    }

                    // Width and depth are read from the real size, so only the height component
                    // changes.
                    Vector3 resh = ResizeOption.GetRealSize(go.transform);
					go.SendMessage("SetupHeight", new Vector3(resh.x, heightValue, resh.z), SendMessageOptions.DontRequireReceiver);
					go.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
				}, "Change object height");
				// Equal-distance alignment is rechecked after every size, shift or rotation
				// change.
				PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
				UpdateHeightString(FUtilities.FloatToString(heightValue));
			}
		}
	}
	
	/// <summary>
	/// Moves by the difference from the previous value, along shiftRight. If startShift.x is 0.5
	/// and the user types 2, the objects move by 1.5 and startShift.x becomes 2.
	/// </summary>
	public void SetupXShift(string _x){
		float x = 0;
		if(FUtilities.TryStringToFloat(_x, out x)){
			float shiftV = x - startShift.x;
			startShift.x = x;
			Vector3 shift = shiftRight * shiftV;
			ShiftSelected(shift, "f_xShift", x, "Change object shift X");
		}
	}
	/// <summary>
	/// Applies one shift vector to every selected object. Wall plans are skipped, and so is any
	/// object whose new local position would fall outside SpaceLimiter's limits.
	/// </summary>
	void ShiftSelected(Vector3 shift, string optionSetName = "", float optionSetValue = 0f, string urMess = ""){
		MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {
			if(go is UFWallsPlan){
				return;
			}
			if(SpaceLimiter.OutOfLimit(go.transform.localPosition + shift)){
				return;
			}

			// Groups move as a whole to the new position. Other objects shift, refresh their 3D
			// model in 3D view, and update their enclosing group.
			if(go is GroupControl){
				(go as GroupControl).MoveToPosition(go.transform.localPosition + shift);
			}else{
				go.ShiftPosition(shift);
				if(URGui.in3D){
					go.Update3D();
				}
				go.UpdateMyGroupIfExist();
			}
			// Only the primary object records the absolute shift value in its options.
			if(go == pobj && !string.IsNullOrEmpty(optionSetName)){
				surfObj.SetOption(optionSetName, optionSetValue);
			}
		}, urMess);
		// Recomputes the primary object's center once, after all objects have moved.
		pobj.SendMessage("CountCenter", SendMessageOptions.DontRequireReceiver);
	}
	/// <summary>
	/// Same delta scheme as SetupXShift, along shiftForward.
	/// </summary>
	public void SetupZShift(string _z){
		float z = 0;
		if(FUtilities.TryStringToFloat(_z, out z)){
			float shiftV = z - startShift.z;
			startShift.z = z;
			Vector3 shift = shiftForward * shiftV;
			ShiftSelected(shift, "f_zShift", z, "Change object shift Z");
		}
	}
	/// <summary>
	/// Takes a distance along the wall and clamps it to 0..(wall width - window size.z). It echoes
	/// the clamped value and converts it back to shiftOnWall for each selected window. With width
	/// 4, size.z 1 and input 1.5, the result is 2*((1.5+0.5)/4 - 0.5) = 0.
	/// </summary>
	public void OnWinShiftChange(string val){
		if(!(pobj is UFWindow)){
			return;
		}
		UFWindow window = pobj as UFWindow;
		float fVal = 0;
		if(!FUtilities.TryStringToFloat(val, out fVal)){
			return;
		}
		fVal = Mathf.Clamp(fVal, 0, window.myWall.width - window.lot.size.z);
		windowShiftInput.SetText(FUtilities.FloatToString(fVal, "f2"));
		MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {
			UFWindow wndow = go as UFWindow;
			if(wndow == null){
				return;
			}
			// The inverse of the display formula in UpdateStrings, computed with each window's own
			// wall and size.
			wndow.shiftOnWall = 2*((fVal + wndow.lot.size.z * 0.5f) / wndow.myWall.width - 0.5f);
			wndow.Update2DDrawer();
			wndow.SetMyWallDirty();
		}, "Change POPObject");
	}
	
	/// <summary>
	/// Clamps the value to -1000..1000 and passes it to every selected object's SetupOverFloor
	/// receiver.
	/// </summary>
	public void SetupOverFloor(string _of){
		float overFloor = 0;
		if(FUtilities.TryStringToFloat(ref _of, out overFloor))
		{
			if(overFloor<-1000 || overFloor>1000)
			{ overFloor = Mathf.Clamp(overFloor, -1000, 1000); }
			MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {	// by Mult
				go.SendMessage("SetupOverFloor", overFloor, SendMessageOptions.DontRequireReceiver);
			}, "Change object overfloor");
			PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
			UpdateOverFloorString(FUtilities.FloatToString(overFloor));
		}
	}
	
	/// <summary>
	/// Rotates each object about its local right axis through its rotationCenter, by the target
	/// angle minus its current local X angle. Groups are wrapped in their 3D rotate begin/end
	/// calls.
	/// </summary>
	public void SetupXRotation(string _angle){
		float angle = 0;
		if(FUtilities.FloatTryParse(ref _angle, out angle))
		{
			MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {	// by Mult
				if(go is GroupControl){
					(go as GroupControl).OnBeginRotate3D();
				}
				// In 3D the instance model turns; in 2D the plan object does.
				GameObject myGO = URGui.in3D ? go.instanceGO : go.gameObject;
				if(myGO != null){
					angle = FUtilities.ClampFloat(angle, 1f);
					float rot = angle - myGO.transform.localEulerAngles.x;
					myGO.transform.RotateAround(go.rotationCenter, myGO.transform.right, rot);
				}
				if(go is GroupControl){
					(go as GroupControl).OnEndRotate3D();
				}else{
					go.SendMessage("UpdateEulerFor3D", SendMessageOptions.DontRequireReceiver);
					if(URGui.in3D){
						go.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
					}
				}
			}, "Change X rotation");
			PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
		}
		// Runs even when parsing fails, so the field returns to the actual values.
		UpdateStrings();
		Controls3DManager.handler.UpdateTargetBounds();
	}
	/// <summary>
	/// Rotates the selection by a relative number of degrees. Groups are bracketed with the 3D or
	/// 2D rotation begin/end calls that match the view.
	/// </summary>
	public void ChangeYRotationOnDegree(float _degree){
		MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {	// by Mult
			if(go is UFWallsPlan){
				return;
			}
			if(go is GroupControl){
				if(URGui.in3D){
					(go as GroupControl).OnBeginRotate3D();
				}else{
					(go as GroupControl).OnBeginRotation();
				}
			}
			// In 3D the model turns about its up axis and the plan is synced from it. Otherwise
			// the plan's Y angle is set to its current value plus the step.
			if(URGui.in3D && go.instanceGO != null){
				go.instanceGO.transform.RotateAround(go.rotationCenter, go.instanceGO.transform.up, _degree);
				if(!(go is GroupControl)){
					go.Update2DFrom3D();
				}
			}else{
				go.SetYRotation(go.transform.localEulerAngles.y + _degree);
			}
			if(go is GroupControl){
				if(URGui.in3D){
					(go as GroupControl).OnEndRotate3D();
				}else{
					(go as GroupControl).OnEndRotation();
				}
			}else{
				go.SendMessage("UpdateEulerFor3D", SendMessageOptions.DontRequireReceiver);
			}
		}, "Change Y rotation");
		PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
		if(URGui.in2D){
			// In 2D the primary object gets its new world Y angle so it can update its group
			// sizes.
			pobj.SendMessage("UpdateGroupSizes", pobj.transform.eulerAngles.y, SendMessageOptions.DontRequireReceiver);
		}
		if(Controls3DManager.handler != null){
			Controls3DManager.handler.UpdateTargetBounds();
		}
		UpdateStrings();
	}
	/// <summary>
	/// Sets an absolute Y angle. In 3D the model turns by the target minus the plan's current Y
	/// angle: a target of 90 from 30 turns it by 60.
	/// </summary>
	public void SetupYRotation(string _angle){
		float angle = 0;
		if(FUtilities.FloatTryParse(ref _angle, out angle))
		{
			angle = FUtilities.ClampFloat(angle, 1f);
			MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {	// by Mult
				if(go is GroupControl){
					if(URGui.in3D){
						(go as GroupControl).OnBeginRotate3D();
					}else{
						(go as GroupControl).OnBeginRotation();
					}
				}
				if(URGui.in3D && go.instanceGO != null){
					go.instanceGO.transform.RotateAround(go.rotationCenter, go.instanceGO.transform.up, angle - go.transform.localEulerAngles.y);
					if(!(go is GroupControl)){
						go.Update2DFrom3D();
					}
				}else{
					go.SetYRotation(angle);
				}
				if(go is GroupControl){
					if(URGui.in3D){
						(go as GroupControl).OnEndRotate3D();
					}else{
						(go as GroupControl).OnEndRotation();
					}
				}else{
					go.SendMessage("UpdateEulerFor3D", SendMessageOptions.DontRequireReceiver);
					if(URGui.in3D){
						go.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
					}
				}
			}, "Change Y rotation");
			PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
			if(URGui.in2D){
				pobj.SendMessage("UpdateGroupSizes", angle, SendMessageOptions.DontRequireReceiver);
			}
			if(Controls3DManager.handler != null){
				Controls3DManager.handler.UpdateTargetBounds();
			}
		}
		UpdateStrings();
	}

	/// <summary>
	/// Mirror of SetupXRotation about the local forward axis.
	/// </summary>
	public void SetupZRotation(string _angle){
		float angle = 0;
		if (FUtilities.FloatTryParse(ref _angle, out angle)) {

			MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {	// by Mult
				if(go is GroupControl){
					(go as GroupControl).OnBeginRotate3D();
				}
				GameObject myGO = URGui.in3D ? go.instanceGO : go.gameObject;
				if( myGO != null){
					angle = FUtilities.ClampFloat(angle, 1f);
					float rot = angle - myGO.transform.localEulerAngles.z;
					myGO.transform.RotateAround(go.rotationCenter, myGO.transform.forward, rot);
				}
				if(go is GroupControl){
					(go as GroupControl).OnEndRotate3D();
				}else{
					go.SendMessage("UpdateEulerFor3D", SendMessageOptions.DontRequireReceiver);
					if(URGui.in3D){
						go.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
					}
				}
			}, "Change Z rotation");
			PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
		}
		UpdateStrings();
		Controls3DManager.handler.UpdateTargetBounds();
	}
	/// <summary>
	/// Ignores empty text and does nothing without a clicked object. Width is clamped to
	/// 0.001..1000, or becomes a scale factor when constrain is on.
	/// </summary>
	public void SetupWidth(string _w){
		if(string.IsNullOrEmpty(_w))
		{return;}
		if(clickedGO == null){ return; }
		float width = 0;
		if(FUtilities.TryStringToFloat(ref _w, out width))
		{
			width = Mathf.Clamp(width, 0.001f, 1000);
			if(constrain.isOn)
			{
				SetupScale(width/pobj.Size.x);
				UpdateStrings();
			}else
			{
				MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {	// by Mult
                    if(go.lot != null)
                    {
                        // Objects on lots without ResizeOption are left unchanged.
                        if(!go.lot.HasModifier("ResizeOption")) {
                            return;
                        }
                    }

                    Vector3 resh = ResizeOption.GetRealSize(go.transform);
					// Radius objects get the width on both X and Z.
					if(setupRadius){
						go.SendMessage("SetupSize", new Vector3(width, resh.y, width), SendMessageOptions.DontRequireReceiver);
					}else if(fixedScale){
						// Fixed-scale objects keep their proportions. For width going from 2 to 4
						// with length 1, the length becomes 1*4/2 = 2.
						resh.z *= width / go.Size.x;
						go.SendMessage("SetupSize", new Vector3(width, resh.y, resh.z), SendMessageOptions.DontRequireReceiver);
						UpdateLengthString(FUtilities.FloatToString(resh.z));
					}else{
						go.SendMessage("SetupSize", new Vector3(width, resh.y, resh.z), SendMessageOptions.DontRequireReceiver);
					}
					
					go.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
					go.SendMessage("Update2DView", SendMessageOptions.DontRequireReceiver);
					// Group bounds are refreshed after a member is resized.
					if(go.inGroup){
						go.myGroup.UpdateSize(true);
					}
				}, "Change object width");
				PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
				UpdateWidthString(FUtilities.FloatToString(width));
				if(setupRadius){
					UpdateLengthString(FUtilities.FloatToString(width));
				}
			}
		}
	}
	
	/// <summary>
	/// Sets only the Z size, with the same clamp, constrain and modifier rules as width.
	/// </summary>
	public void SetupLength(string _l){
		float length = 0;
		if(FUtilities.TryStringToFloat(ref _l, out length))
		{
			length = Mathf.Clamp(length, 0.001f, 1000);
			if(constrain.isOn)
			{
				SetupScale(length/pobj.Size.z);
				UpdateStrings();
			}else
			{
				MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {	// by Mult
                    if(go.lot != null)
                    {
                        if(!go.lot.HasModifier("ResizeOption")) {
                            return;
                        }
                    }

                    Vector3 resh = ResizeOption.GetRealSize(go.transform);
					go.SendMessage("SetupSize", new Vector3(resh.x, resh.y, length), SendMessageOptions.DontRequireReceiver);
					go.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
					go.SendMessage("Update2DView", SendMessageOptions.DontRequireReceiver);
					if(go.inGroup){
						go.myGroup.UpdateSize(true);
					}
				}, "Change object length");
				PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
				UpdateLengthString(FUtilities.FloatToString(length));
			}
		}
	}
	
	/// <summary>
	/// Multiplies only the axes whose inputs are interactable, so locked sizes stay unchanged. The
	/// same vector is sent to both the size and height receivers.
	/// </summary>
	public void SetupScale(float _coef){
		MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {
			Vector3 sizes = go.Size;
			if(heightInput.interactable){ sizes.y *= _coef;}
			if(widthInput.interactable){ sizes.x *= _coef;}
			if(lengthInput.interactable){ sizes.z *= _coef;}
			go.SendMessage("SetupSize", sizes, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("SetupHeight", sizes, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
			if(go.inGroup){
				go.myGroup.UpdateSize(true);
			}
		}, "Change object scale");
	}

	/// <summary>
	/// Clamps thickness to 0..100, shows the clamped value, and sends it to every selected object.
	/// </summary>
	public void SetupThickness(string _thickness){
		float thickness = 0;
		if(FUtilities.TryStringToFloat(_thickness, out thickness)){
			thickness = Mathf.Clamp(thickness, 0, 100);
			thicknessInput.SetText(FUtilities.FloatToString(thickness));
			MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {
				go.SendMessage("SetupThickness", thickness, SendMessageOptions.DontRequireReceiver);
			}, "Change roof thickness");
		}
	}
}
