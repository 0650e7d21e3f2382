/*
 * Forwards events from whichever project ProjectsManager reports as current to the optional
 * callbacks passed to the constructor. Subscribe registers for project changes. Each change
 * detaches the handlers from the old project and flat, attaches them to the new ones, and moves
 * the per-floor handler onto the flat's current floor. prevFloor remembers which floor carries
 * that handler, so a floor switch can detach it from the old floor first. Unsubscribe undoes all
 * of this.
 */
using System;

public class ProjectEventsSubscriber
{
	private readonly Action<Project> _onCurrentProjectChange;

	private readonly Action<Floor> _onCurrentFloorChange;

	private readonly Action<SaveProjectStatus> _onProjectSaved;

	private readonly Action _onFlatChange;

	private readonly Action _onFloorChange;

	private readonly Action<ProjectViewMode> _onProjectViewModeChange;

	/// <summary>
	/// Set by Subscribe when the caller asks not to be notified immediately, and cleared after the
	/// first OnCurrentProjectChange, so only that one callback is skipped.
	/// </summary>
	private bool dontCallFirstTime;

	/// <summary>
	/// Floor whose OnFloorChange currently has FloorChange attached. It is needed to detach the
	/// handler when the flat switches floors or on Unsubscribe.
	/// </summary>
	private Floor prevFloor;

	public Project CurrentProject { get; private set; }

	/// <summary>
	/// Null when no project is current, and then no flat, project or floor handlers are attached.
	/// </summary>
	public Flat CurrentFlat
	{
		get
		{
			Project currentProject = CurrentProject;
			if (currentProject == null)
			{
				return null;
			}
			return currentProject.Flat;
		}
	}

	public ProjectEventsSubscriber(Action<Project> onCurrentProjectChange = null, Action<Floor> onCurrentFloorChange = null, Action onFlatChange = null, Action onFloorChange = null, Action<SaveProjectStatus> onProjectSaved = null, Action<ProjectViewMode> onProjectViewModeChange = null)
	{
		_onCurrentProjectChange = onCurrentProjectChange;
		_onFlatChange = onFlatChange;
		_onCurrentFloorChange = onCurrentFloorChange;
		_onFloorChange = onFloorChange;
		_onProjectSaved = onProjectSaved;
		_onProjectViewModeChange = onProjectViewModeChange;
	}

	/// <summary>
	/// Passing false still attaches handlers to the delivered project, but suppresses
	/// _onCurrentProjectChange for that first delivery only.
	/// </summary>
	public void Subscribe(bool callOnCurrentFlatChangeImmediately = true)
	{
		dontCallFirstTime = !callOnCurrentFlatChangeImmediately;
		ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, callImmediately: true);
	}

	public void Unsubscribe()
	{
		ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
		UnsubscribeOnEventsForCurrentProject();
		UnsubscribeOnChangesForFloor(prevFloor);
		prevFloor = null;
	}

	private void OnCurrentProjectChange(Project project)
	{
		// Must run before CurrentProject is replaced, because the unsubscribe reads CurrentProject
		// and CurrentFlat to find the old event sources.
		UnsubscribeOnEventsForCurrentProject();
		CurrentProject = project;
		SubscribeOnEventsForCurrentProject();
		if (!dontCallFirstTime)
		{
			_onCurrentProjectChange?.Invoke(CurrentProject);
		}
		dontCallFirstTime = false;
	}

	private void UnsubscribeOnEventsForCurrentProject()
	{
		if (CurrentFlat != null)
		{
			CurrentFlat.OnSwitchFloor -= CurrentFloorChange;
			CurrentFlat.OnFlatChange -= FlatChange;
			CurrentProject.OnProjectSaved -= OnProjectSaved;
			CurrentProject.OnProjectViewModeChange -= OnProjectViewModeChange;
		}
	}

	private void SubscribeOnEventsForCurrentProject()
	{
		if (CurrentFlat != null)
		{
			CurrentFlat.OnSwitchFloor += CurrentFloorChange;
			CurrentFlat.OnFlatChange += FlatChange;
			CurrentProject.OnProjectSaved += OnProjectSaved;
			CurrentProject.OnProjectViewModeChange += OnProjectViewModeChange;
			// Hooks the new flat's current floor without firing _onCurrentFloorChange, so a
			// project switch is reported only through _onCurrentProjectChange.
			CurrentFloorChange(CurrentFlat.currentFloor, callOnCurrentFloorChange: false);
		}
	}

	private void CurrentFloorChange(Floor floor)
	{
		CurrentFloorChange(floor, callOnCurrentFloorChange: true);
	}

	/// <summary>
	/// Detaches from the previous floor before hooking the new one, so repeated switches never
	/// leave FloorChange attached to several floors. Null floors are skipped on both sides.
	/// </summary>
	private void CurrentFloorChange(Floor floor, bool callOnCurrentFloorChange)
	{
		UnsubscribeOnChangesForFloor(prevFloor);
		if (callOnCurrentFloorChange)
		{
			_onCurrentFloorChange?.Invoke(floor);
		}
		prevFloor = floor;
		SubscribeOnChangesForFloor(floor);
	}

	private void UnsubscribeOnChangesForFloor(Floor floor)
	{
		if (floor != null)
		{
			floor.OnFloorChange -= FloorChange;
		}
	}

	private void SubscribeOnChangesForFloor(Floor floor)
	{
		if (floor != null)
		{
			floor.OnFloorChange += FloorChange;
		}
	}

	private void FlatChange()
	{
		_onFlatChange?.Invoke();
	}

	private void FloorChange()
	{
		_onFloorChange?.Invoke();
	}

	private void OnProjectSaved(SaveProjectStatus status)
	{
		_onProjectSaved?.Invoke(status);
	}

	private void OnProjectViewModeChange(ProjectViewMode mode)
	{
		_onProjectViewModeChange?.Invoke(mode);
	}
}
