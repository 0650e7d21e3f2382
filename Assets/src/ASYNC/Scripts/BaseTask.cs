/*
 * Runs a subclass's Execute on a new background thread and reports progress through Status, which
 * coroutines poll each frame through Wait or Run. RunExecute moves Status from Wait to Running.
 * Subclasses set Done themselves, and an exception in Execute sets Error. If the thread cannot be
 * started, Execute runs synchronously with Status InMainThread.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BaseTask
{
    public BaseTask()
    {

    }

    public string Alias { get; set; }

    public TaskStatus Status { get; protected set; } = TaskStatus.Wait;

    public IEnumerator Wait()    {
        // Ends once Status is Done, Error, None or InMainThread, so a task whose Execute never
        // leaves Running keeps this loop going.
        while (Status == TaskStatus.Running || Status == TaskStatus.Wait)
            yield return null;
    }

    public IEnumerator Run() {        
        RunExecute();

        while (Status == TaskStatus.Running)
            yield return null;
    }


    public bool RunExecute() {
        Status = TaskStatus.Running;
        try
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    Execute();
                }
                catch (Exception ex)
                {
                    Debug.Log("Task execute ex: " + ex.Message);
                    Status = TaskStatus.Error;
                }
            });
            thread.Start();
			return true;
        }
        catch (Exception err)
        {
            Debug.Log("Then try run export geometry job ex: " + err.Message + "\nTry run in main thread.");            
			Status = TaskStatus.InMainThread;

			Execute();

			return false;
		}
    }

	public virtual void Execute() { }

    #region Sub classes

    public enum TaskStatus
    {
        None,
        Running,
        Done,
        Error,
        InMainThread,
		Wait
    }

    #endregion


}
