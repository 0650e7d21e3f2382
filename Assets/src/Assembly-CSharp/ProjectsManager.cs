/*
 * Holds the single current project as static state, notifies subscribers when it changes, and
 * keeps a list of projects moved to the background. SetupCurrentProject fires the change event and
 * switches the undo/redo stack, while MoveToBackground clears the current project without doing
 * either. Closing and saving run as coroutines that wait on the project's own save and destroy
 * steps. Reset creates the background list, so before it runs the background helpers that check
 * for null do nothing.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ProjectsManager
{
    public static Project CurrentProject { get; private set; }
    public static Flat CurrentFlat { get { return CurrentProject?.Flat; } }

    private static Action<Project> onCurrentProjectChange;

    /// <summary>
    /// With callImmediately, the callback gets the current project at once, which may be null,
    /// instead of waiting for the next change.
    /// </summary>
    public static void SubscribeOnCurrentProjectChange(Action<Project> callback, bool callImmediately = true)
    {
        onCurrentProjectChange += callback;
        if(callImmediately)
            callback?.Invoke(CurrentProject);
    }

    public static void UnSubscribeOnCurrentProjectChange(Action<Project> callback)
    {
        onCurrentProjectChange -= callback;
    }

    public static IEnumerator CloseCurrentProject()
    {
        if (CurrentProject == null)
            yield break;

        yield return CurrentProject.SaveAndDestroy();

        SetupCurrentProject(null);
    }
    
    public static IEnumerator SaveCurrentProject()
    {
        if (CurrentProject == null)
            yield break;

        yield return CurrentProject.SaveNow();
    }

    const bool UseBackground = false;
    static List<Project> projectsInBackground;
    public static List<Project> ProjectsInBackground
    {
        get {
            return projectsInBackground;
        }
    }

    public static bool AnyProjectSaveInProgress
    {
        get
        {
            if (CurrentProject == null)
                return false;

            if (CurrentProject.SaveInProcess)
                return true;

            if (projectsInBackground != null)
                foreach (var p in projectsInBackground)
                    if (p.SaveInProcess)
                        return true;

            return false;
        }
    }

    public static bool CurrentProjectSceneLoaded
    {
        get {
            if (CurrentProject == null)
                return false;
            return CurrentProject.SceneLoaded;
        }
    }

    public static void SetupCurrentProject(Project project)
    {
        // Setting the same project again is a no-op, so subscribers are not notified twice.
        if (project == CurrentProject)
            return;

        CurrentProject = project;
        // Subscribers are notified before the undo/redo stack switches. Passing null gives
        // UndoRedo a null stack, yet it is still enabled.
        CallOnCurrentProjectChange(CurrentProject);
        UndoRedo.SetCurrentUndoRedoStack(project?.UndoRedoStack);
        UndoRedo.Enabled = true;
    }

    public static void CallOnCurrentProjectChange(Project project)
    {
        DevDebug.Log("Call OnCurrentFlatChange to " + project?.ProjectId);
        onCurrentProjectChange?.Invoke(project);
    }

    public static Flat GetFlatByProjectId(string id, bool bg = false)
    {
        // The current project is checked first, and background projects are searched only when bg
        // is true.
        if(CurrentProject != null && CurrentProject.ProjectId.Equals(id))
            return CurrentProject.Flat;

        if (bg)
            return GetFromBackgound(id)?.Flat;

        return null;
    }

    /// <summary>
    /// Runs before the first scene loads, so each run starts with no current project, no
    /// subscribers and an empty background list.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Reset()
    {
        onCurrentProjectChange = null;
        CurrentProject = null;
        projectsInBackground = new List<Project>();
    }
    
    public static IEnumerator SaveAndCloseAllUnsavedOpenedProjects()
    {
        if (CurrentProject != null)
        {
            yield return SaveProjectAnDestroy(CurrentProject);
            SetupCurrentProject(null);
        }

        // Background projects are saved and destroyed but stay in the list.
        foreach (var project in projectsInBackground)
            yield return SaveProjectAnDestroy(project);
    }

    private static IEnumerator SaveProjectAnDestroy(Project project)
    {
        int attemp = 0;

        //Repeat save in attempt < 5
        while (attemp < 5)
        {
            yield return project.SaveNow();

            // The project is destroyed only after a save reports NoChange or SuccessfullyLocal.
            // After five failed attempts and about half a second of waits, it is left alive.
            if (project.LastSaveProjectStatus == SaveProjectStatus.NoChange || project.LastSaveProjectStatus == SaveProjectStatus.SuccessfullyLocal)
            {
                yield return project.DisposeAndDestroy();
                break;
            }

            yield return new WaitForSeconds(0.1f);

            attemp++;
        }
    }

    public static IEnumerator MoveToBackground(Project project)
    {
        if (project == null)
            yield break;

        project.Hide();

        // The save and destroy starts without being awaited, so this coroutine ends at once. The
        // project is not added to the background list here.
        CommonHelper.RunCoroutine(project.SaveAndDestroy(), null);

        // Assigned directly, so no change event fires and the undo/redo stack is not switched.
        CurrentProject = null;

        yield break;
    }

    public static void ReturnFromBackground(Project project)
    {
        if(!projectsInBackground.Contains(project))
            return;

        // The project is removed from the list and shown, but it is not made current.
        projectsInBackground.Remove(project);

        project.Show();
    }

    public static Project GetFromBackgound(string projectId)
    {
        if (projectsInBackground == null)
            return null;

        foreach (var p in projectsInBackground)
        {
            // Null entries are skipped, and the first project with an equal id is returned.
            if (p == null)
                continue;

            if (p.ProjectId.Equals(projectId))
                return p;
        }
        return null;
    }

    public static void AddToBackgound(Project project)
    {
        if (projectsInBackground == null)
            return;

        projectsInBackground.AddIfNotNull(project);
    }
}
