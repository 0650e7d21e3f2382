/*
 * Keeps a static queue of BaseTask objects keyed by Alias and feeds them to TaskWorker objects,
 * one per SystemInfo.processorCount. SheduleTask replaces a queued task with the same alias, or
 * else appends it. Its first call creates the workers and starts the Processing loop, which on
 * every pass gives the queue head to each worker whose Status is None. A task is held back while
 * any busy worker holds one with the same alias.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public static class TaskManager
{
    private static List<BaseTask> tasks = new List<BaseTask>();

    public static TaskWorker[] Workers { get { return workers; }}
    public static List<BaseTask> Tasks { get { return tasks; } }

    public static void SheduleTask(BaseTask task)
    {
        var existingTask = false;
        for (int i = 0; i < tasks.Count; i++)
        {
            // Queued tasks need a non-null Alias, because Equals is called on it.
            if (tasks[i].Alias.Equals(task.Alias))
            {
                tasks[i] = task;
                existingTask = true;
                break;
            }
        }

        if (!existingTask) tasks.Add(task);

        if (workers == null)
            StartProcessing();
    }

    private static TaskWorker[] workers;
    private static void StartProcessing() {
        workers = new TaskWorker[SystemInfo.processorCount];

        for (int i = 0; i < workers.Length; i++)
            workers[i] = new TaskWorker() { name = $"Worker_{i + 1}" };

        Processing();
    }

     private static  BaseTask GetNextTask() {
        if (tasks == null || tasks.Count <= 0) 
            return null;

        var task = tasks[0];

        if(IsSameTaskInProcess(task.Alias) == true) return null;

        tasks.RemoveAt(0);

        return task;
    }

    private static bool IsSameTaskInProcess(string taskAlias)
    {
        for (int i = 0; i < workers.Length; i++)
        {
            if (workers[i].Status != BaseTask.TaskStatus.None && workers[i].CurrentTask.Alias.Equals(taskAlias))
                return true;
        }

        return false;
    }

    private static async Task Processing() {
        while (true)
        {
            try
            {
            for (int i = 0; i < workers.Length; i++)
            {
                if (workers[i].Status == BaseTask.TaskStatus.None)
                {
                    var task = GetNextTask();

                    // A null head ends this pass, so while the head's alias is busy, every task
                    // queued behind it waits too.
                    if (task == null) break;

                    workers[i].SetNewTask(task);
                }
            }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            await Task.Yield();
        }
    }
}
