/*
 * Runs the floor picker: a list that opens on hover, holding one button per floor of the current
 * project plus a settings entry and a whole-project entry, and an icon showing the current floor.
 * Init builds a project event subscriber once, routes three of its callbacks to OnSwitchFloor and
 * its view-mode callback to OnProjectViewModeChange. OnSwitchFloor refreshes the icon and rebuilds
 * the buttons from the subscriber's CurrentFlat. Clicking a floor button looks its floor up in the
 * button-to-floor dictionary, records an undo step and starts the switch coroutine. The other
 * methods read elements that Init queries, so Init must run first.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

internal class UITFloorsList {

	VisualElement floorButton;
	VisualElement buttonsBlok;
	VisualElement wholeProjectButton;
	Dictionary<VisualElement, Floor> buttons;

	ProjectEventsSubscriber flatSubscriber;
	public void Init(VisualElement _parent) {
		// The subscriber is created only on the first Init; later calls reuse it and subscribe it
		// again.
		if(flatSubscriber == null) {
			flatSubscriber = new ProjectEventsSubscriber(
				(Project flat) => { OnSwitchFloor(null); },
				OnSwitchFloor,
				() => { OnSwitchFloor(null); },
				null,
				null,
				OnProjectViewModeChange);
		}
		flatSubscriber.Subscribe(true);

		floorButton = _parent.Q("FloorsButton");
		buttonsBlok = floorButton.Q("ButtonsList");

		// The list's parent is shown on hover only while the button is enabled in the hierarchy;
		// BringToFront keeps the list above its siblings.
		floorButton.RegisterCallback<PointerEnterEvent>((PointerEnterEvent ev) => {
			if(floorButton.enabledInHierarchy) {
				buttonsBlok.parent.SetVisible(true);
				buttonsBlok.BringToFront();
			}
		});

		floorButton.RegisterCallback<PointerLeaveEvent>((PointerLeaveEvent ev) => {
			buttonsBlok.parent.SetVisible(false);
		});

		buttonsBlok.Q("FloorsSettingsButton").AddManipulator(new Clickable(OnShowSettings));
		UITTranslationsManager.BindLabel(buttonsBlok.Q("FloorsSettingsButton").Q<Label>(), "floors settings");

		wholeProjectButton = buttonsBlok.Q("WholeProjectButton");
		wholeProjectButton.AddManipulator(new Clickable(OnShowAllHouse));
		UITTranslationsManager.BindLabel(wholeProjectButton.Q<Label>(), "full house");

		// Sets the whole-project button's pickability for the current mode before any view-mode
		// event arrives.
		OnSwitch3DMode();

		FloorsManager.OnShowWholeProject += () => OnSwitchFloor(null);
		UpdateFloorsButtons();
		UpdateIcon();
	}

	/// <summary>
	/// With PickingMode.Ignore the whole-project button gets no pointer events, so it can be
	/// clicked only in 3D.
	/// </summary>
	void OnSwitch3DMode() {
		wholeProjectButton.pickingMode = URGui.in3D ? PickingMode.Position : PickingMode.Ignore;
	}

	void UpdateFloorsButtons() {
		// remove
		if(buttons != null) foreach(VisualElement v in buttons.Keys) {
				// Old buttons are detached before the dictionary is replaced; without this each
				// rebuild would add a new set under the old one.
				v.RemoveFromHierarchy()
				;
			}

		// recreate
		buttons = new Dictionary<VisualElement, Floor>();
		if(flatSubscriber.CurrentFlat != null && flatSubscriber.CurrentFlat.floors != null) {
			// Walks the floors from last to first, so the highest index is added to the list
			// first. The label is i plus one, so floors[2] shows "3". A null floor is skipped
			// without renumbering the others.
			for(int i = flatSubscriber.CurrentFlat.floors.Count - 1; i >= 0; i--) {
				if(flatSubscriber.CurrentFlat.floors[i] != null) {
					var button = UXMLElements.DefaultElements.floorSwitchButton.Instantiate();
					button.Q<Label>("caption").text = flatSubscriber.CurrentFlat.floors[i].name;
					button.Q<Label>("index").text = (i + 1).ToString();
					button.AddManipulator(new Clickable(() => {
						// The closure captures the button from this iteration, so each click
						// reports and switches its own floor.
						AnalitycsSender.AddAction("uitop.showfloor", button.Q<Label>("caption").text);
						OnFloorButtonClick(button);
					}));
					buttons.Add(button, flatSubscriber.CurrentFlat.floors[i]);
					buttonsBlok.Add(button);
				}
			}
		}
	}

	private void OnFloorButtonClick(VisualElement _button) {
		if(buttons == null) { return; }
		if(!buttons.ContainsKey(_button)) { return; }

		Floor selected = buttons[_button];
		if(selected == null) { return; }

		FloorsManager.ShowingWholeProject = false;
		// The undo entry stores the floor shown now and the target id. It is inserted before the
		// switch starts, while currentFloor still holds the old floor.
		UndoRedo.InsertIntoUndoRedo(new FloorSwitch(flatSubscriber.CurrentFlat.currentFloor.id, selected.id));
		CommonHelper.RunCoroutine(FloorsManager.SwitchToFloor(selected.id));
	}

	void UpdateIcon() {
		if(floorButton == null)
			return;

		var iconBlok = floorButton.Q("iconBlok");
		// In whole-project mode the icon replaces the number. Otherwise the label shows
		// currentFloorIndex plus one, so index 0 shows "1". With no project the label keeps its
		// last text.
		if(FloorsManager.ShowingWholeProject) {
			iconBlok.Q<Label>().SetVisible(false);
			iconBlok.Q("icon").SetVisible(true);
		} else {
			iconBlok.Q<Label>().SetVisible(true);
			if(flatSubscriber.CurrentFlat != null) {
				iconBlok.Q<Label>().text = (flatSubscriber.CurrentFlat.currentFloorIndex + 1).ToString();
			}
			iconBlok.Q("icon").SetVisible(false);
		}
	}

	private void OnShowAllHouse() {
		AnalitycsSender.AddAction("uitop.showwholehouse", "");
		FloorsManager.handler.ShowAllHouse();
	}

	private void OnShowSettings() {
		AnalitycsSender.AddAction("uitop.showfloorslist", "");
		FloorsManager.ShowFloorsMenu();
	}

	void OnSwitchFloor(Floor _fl) {
		UpdateIcon();
		UpdateFloorsButtons();
	}

	void OnProjectViewModeChange(ProjectViewMode mode) {
		// Only the 2D and pre-3D modes recheck pickability; other modes leave it as it was.
		if(mode == ProjectViewMode.In2D || mode == ProjectViewMode.InPre3D)
			OnSwitch3DMode();
	}
}
