using UnityEngine;

// One of TaskManager's workers: runs one task at a time on its own thread (BaseTask.RunExecute).
public class TaskWorker
{
    public string name;

    public BaseTask CurrentTask { get; private set; }

    // None while idle; Running while the current task waits or runs.
    public BaseTask.TaskStatus Status
    {
        get
        {
            if (CurrentTask == null) return BaseTask.TaskStatus.None;
            switch (CurrentTask.Status)
            {
                case BaseTask.TaskStatus.Wait:
                case BaseTask.TaskStatus.Running:
                case BaseTask.TaskStatus.InMainThread:
                    return BaseTask.TaskStatus.Running;
                // Done, Error and None all count as idle, so the manager may hand this worker a
                // new task.
                default:
                    return BaseTask.TaskStatus.None;
            }
        }
    }

    public void SetNewTask(BaseTask task)
    {
        CurrentTask = task;
        // A null task leaves the worker idle without running anything.
        if (task == null) return;
        Debug.LogFormat("{0} runs task {1}", name, task.Alias);
        task.RunExecute();
    }
}
