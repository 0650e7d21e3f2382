/*
 * Binds one PlanColorSet to a row of UI controls. CreateScheme copies the set's name, floor type,
 * colours and flags into the images and toggles, and indexes each child Image whose name contains
 * "_button" so that swatch shows the set's colour for that name. Edits write back into mySet and
 * push the whole set to the current flat through CustomPlanColors.ApplyPlanColorSet; floor colour
 * edits also save the sets through settingsGUI. The static currentScheme records which controller
 * last applied its set. CreateScheme must run before the other handlers, because most of them
 * dereference mySet without a check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class SchemeColorController : MonoBehaviour {

	public TextMeshProUGUI floorTypeCaption;
	public InputField captionInput;
	public Image wallImg;
	public Image windowsImg;
	public Image doorsImg;
	public Image floorImg;
	public Image wcImg;
	public Image balconyImg;
	public Image furnImg;
	public Image sanitaryImg;
	
	public Image floorImage;
	public Image textImage;
	public Image planBGImage;
	public Toggle disDoors;
	public Toggle disWindows;
	public Toggle disBG;
	public Toggle myToggle;
	public GameObject colorSettings;
	public Button deleteButton;

	public Dictionary<string, Image> pickerButtons;
	public CanvasGroup settingsCG;
	public PlanColorSet mySet;
	public RoomTypeSelector roomTypesSelector;
	public PlanSettingsGUI settingsGUI;

	public static SchemeColorController currentScheme;

	public void CreateScheme( PlanColorSet cs ) {
		mySet = cs;
		// A default set can still be chosen, but its delete button and its settings group are made
		// non-interactive.
		if( cs.isDefault ) {
			deleteButton.interactable = false; 
			settingsCG.interactable = false;
		}

		// currentScheme is only claimed while it is still null, so the first controller whose set
		// id matches the flat's last scheme is marked current and later matches are not.
		if( cs.id == ProjectsManager.CurrentFlat.lastPlanColorScheme && currentScheme == null ) {
			currentScheme = this;
			myToggle.isOn = true;
		}

		captionInput.SetText( cs.name );
		// This needs mySet to be assigned already, because OnSelectType writes the caption back
		// into it and reads the floor colour from it.
		OnSelectType( cs.floorTypeCaption );
		wallImg.color = cs.walls;
		windowsImg.color = cs.windows;
		doorsImg.color = cs.doors;
		floorImg.color = cs.floor;
		wcImg.color = cs.floorBath;
		balconyImg.color = cs.floorBalcony;
		furnImg.color = cs.furniture;
		sanitaryImg.color = cs.sanitary;
		textImage.color = cs.label;
		planBGImage.color = cs.bg;
		disDoors.isOn = cs.disableDoors;
		disWindows.isOn = cs.disableWindows;
		disBG.isOn = cs.transpBG;

		// Passing true includes inactive children. The dictionary is keyed by GameObject name, so
		// when two Images share a name only the first one is indexed and tinted, and Add never
		// sees a duplicate key.
		Image[] images = colorSettings.GetComponentsInChildren<Image>( true );
		pickerButtons = new Dictionary<string, Image>();
		foreach( Image i in images ) {
			if( i.name.Contains( "_button" ) && !pickerButtons.ContainsKey( i.name ) ) {
				pickerButtons.Add( i.name, i );
				i.color = cs.getColor( i.name );
			}
		}
	}

	public void ShowFloorsTypes( RectTransform _t ) {
		roomTypesSelector.CreateTypeButtons( _t, null );
		roomTypesSelector.onClick = OnSelectType;
	}

	public void OnSelectType( string _val ) {
		mySet.floorTypeCaption = _val;
		// The caption starts as the translated value. If the value parses as an integer and
		// settings exist for that room type, the settings' Caption replaces it; for example, "3"
		// shows GetRoomTypeSettings(3).Caption. A non-numeric value keeps the translation.
		floorTypeCaption.text = LanguageManager.GetTranslateWord( _val );
		int type = 0;
		if( int.TryParse( _val, out type ) ) {
			RoomTypeSettings r = UGlobalParameters.GetRoomTypeSettings( type );
			if( r != null ) {
				floorTypeCaption.text = r.Caption;
			}
		}

		// If the set has no colour for this caption, the floor swatch keeps whatever colour it had
		// before.
		if( mySet.ContainsColorCaption( mySet.floorTypeCaption ) ) {
			floorImage.color = mySet.GetFloorColor( mySet.floorTypeCaption );
		}
	}

	public void OnChooseScheme( bool _choose ) {
		if( _choose ) {
			Apply();
		}
	}

	public void OnChooseCurrentFloorColor(Image _im ) {
		if( _im == null ) { return; }
		// The first callback only tints the swatch. The set is updated, applied to the flat and
		// saved only in the second callback, using the swatch's colour at that moment.
		POPColorChooser.CreateColorChooser( _im.color, ( Color _c )=> { _im.color = _c; }, ()=>{
			mySet.SetFloorColor( mySet.floorTypeCaption, _im.color );
			CustomPlanColors.ApplyPlanColorSet( ProjectsManager.CurrentFlat, mySet );
			settingsGUI.SaveColorSets();
		} );
	}

	public void OnCaptionSubmit( string _cap ) {
		mySet.name = _cap;
	}

	/// <summary>
	/// With no set assigned, nothing happens and currentScheme is left unchanged.
	/// </summary>
	public void Apply() {
		if( mySet != null ) {
			currentScheme = this;
			CustomPlanColors.ApplyPlanColorSet( ProjectsManager.CurrentFlat, mySet );
			ProjectsManager.CurrentFlat.lastPlanColorScheme = mySet.id;
		}
	}

	private void OnDestroy() {
		// The chooser's callbacks capture this controller's images and set, so an open chooser is
		// closed along with the controller.
		POPColorChooser.CloseIfActive();
	}

	public void ChooseColor(Image img) {
		if( img == null ) { return; }
		POPColorChooser.CreateColorChooser( img.color, ( Color _c )=> { 
			// The swatch may be destroyed while the chooser is still open, and Unity's null check
			// catches that case.
			if( img == null ) { return; }
			img.color = _c; 
			// Each change is stored by name through SetColor. For the names listed below, it is
			// also stored in the matching field of the set, and where a summary image exists that
			// image is retinted. Other names go only through SetColor.
			mySet.SetColor( img.name, _c );
			
			switch( img.gameObject.name ) {
				case "wall_color_button": wallImg.color = mySet.walls = _c; break;
				case "railing_color_button": mySet.railing = _c; break;
				case "windows_button": windowsImg.color = mySet.windows = _c; break;
				case "door_button": doorsImg.color = mySet.doors = _c; break;
				case "floor_color_button": floorImg.color = mySet.floor = _c; break;
				case "bath_color_button": wcImg.color = mySet.floorBath = _c; break;
				case "balcony_color_button": balconyImg.color = mySet.floorBalcony = _c; break;
				case "furn_color_button": furnImg.color = mySet.furniture = _c; break;
				case "sanitary_color_button": sanitaryImg.color = mySet.sanitary = _c; break;
				case "railing_contour_button": mySet.railingContour = _c; break;
				case "lighting_color_button": mySet.lightings = _c; break;
				case "stairs_color_button": mySet.stairs = _c; break;
				case "text_button": mySet.label = _c; break;
				case "bg_button": mySet.bg = _c; break;
			}

			// The set is reapplied to the flat on every colour change, so the plan previews the
			// edit live.
			CustomPlanColors.ApplyPlanColorSet( ProjectsManager.CurrentFlat, mySet );

		}, () => {}  );
	}

	public bool disableDoors {
		// With no set assigned, the getter returns false and the setter does nothing. The two
		// properties below follow the same pattern.
		get { return mySet != null ? mySet.disableDoors : false; }
		set { if( mySet != null ) { mySet.disableDoors = value; } }
	}

	public bool disableWindows {
		get { return mySet != null ? mySet.disableWindows : false; }
		set { if( mySet != null ) { mySet.disableWindows = value; } }
	}

	public void OnUpdateTextColor() {
		// The flag is raised only for this single apply and then cleared, so later applies run
		// with it off.
		mySet.reassignTextColor = true;
		CustomPlanColors.ApplyPlanColorSet( ProjectsManager.CurrentFlat, mySet );
		mySet.reassignTextColor = false;
	}

	public bool reassignTextColor {
		get { return mySet != null ? mySet.reassignTextColor : false; }
		set { if( mySet != null ) { mySet.reassignTextColor = value; } }
	}

	public void OnBGEnable( bool _enable ) {
		mySet.transpBG = _enable;
	}

}
