/*
 * Keeps the latest FSFlat snapshot of a project and the tick time it was taken; ProjectSaver
 * watches that time to decide when to save. A background loop refreshes the snapshot every 10
 * seconds, after input stops and undo/redo processing finishes, and ends when the project becomes
 * inactive or this object is disposed. The constructor sets the initial snapshot before creating
 * ProjectSaver, which reads it at construction. SerializeAndSaveNow forces a snapshot and a save
 * as a coroutine.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

public class ProjectSerializer : IDisposable
{
	private bool _disposed;

	private readonly Project _project;

	private readonly ProjectSaver _projectSaver;

	private readonly Action<SaveProjectStatus> _onProjectSaved;

	private readonly Action _onPreProjectSerialize;

	public FSFlat LastSerializedState { get; private set; }

	public long LastSerializeTimeStamp { get; private set; }

	public long LastSaveTimeStamp => _projectSaver.LastSaveTimeStump;

	public string UserId { get; private set; }

	public bool SaveInProcess => _projectSaver?.SaveInProcess ?? false;

	private Flat _flat => _project?.Flat;

	public ProjectSerializer(Project project, FSFlat beginState, UserObject userObject, TeamObject teamObject = null, Action<SaveProjectStatus> onProjectSaved = null, Action onPreProjectSerialize = null)
	{
		_project = project;
		UserId = userObject?.Id;
		SetLastSerializedState(beginState);
		// The loop first waits 10 seconds, so the callbacks assigned below are in place before it
		// serializes.
		UpdateLastSerializedStateCycle();
		_onPreProjectSerialize = onPreProjectSerialize;
		_onProjectSaved = onProjectSaved;
		_projectSaver = new ProjectSaver(project, this, userObject, teamObject, CallOnProjectSaved);
	}

	private void CallOnProjectSaved(SaveProjectStatus status)
	{
		_onProjectSaved?.Invoke(status);
	}

	public void UpdateLastSerializedState(bool onlySelected = false)
	{
		Debug.Log(_flat?.MyProject?.ProjectId + ": NSPS: UpdateLastSerializedState");
		_onPreProjectSerialize?.Invoke();
		// A null result keeps the previous snapshot and timestamp, so no save is triggered.
		FSFlat fSFlat = _flat?.SerializeToFS(onlySelected);
		if (fSFlat == null)
		{
			Debug.Log(_flat.MyProject.ProjectId + ": NSPS: UpdateLastSerializedState: serialize project to fs error.");
		}
		else
		{
			SetLastSerializedState(fSFlat);
		}
	}

	private void SetLastSerializedState(FSFlat state)
	{
		LastSerializedState = state;
		// Every new snapshot changes the timestamp even when its content is identical;
		// ProjectSaver then compares checksums to skip redundant uploads.
		LastSerializeTimeStamp = DateTime.Now.Ticks;
	}

	/// <summary>
	/// True while any key or mouse button is held or any touch is active.
	/// </summary>
	private bool UserActivity
	{
		get
		{
			if (!Input.anyKey)
			{
				return Input.touchCount > 0;
			}
			return true;
		}
	}

	private async void UpdateLastSerializedStateCycle()
	{
		while (true)
		{
			await Task.Delay(10000);
			while (UserActivity)
			{
				await Task.Yield();
			}
			while (_project?.UndoRedoStack?.Processing == true && !_disposed)
			{
				await Task.Yield();
			}
			if (_project?.IsActive == false || _disposed)
			{
				break;
			}
			if (!(_flat?.RootFlat == null))
			{
				UpdateLastSerializedState();
			}
		}
	}

	public IEnumerator SerializeAndSaveNow()
	{
		while (_project.UndoRedoStack.Processing)
		{
			yield return null;
		}
		UpdateLastSerializedState();
		Task save = _projectSaver.SaveLastSerializedStateNow();
		// Keeps the coroutine running until the async save task finishes.
		yield return new WaitUntil(() => save.IsCompleted);
	}

	public void Dispose()
	{
		_disposed = true;
		_projectSaver.Dispose();
	}
}
