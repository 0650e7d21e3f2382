/*
 * Exports mesh geometry on background threads and appends the resulting bytes to one file. Each
 * GeometryExportTask reads a mesh's arrays when it is built and, on Run, executes on a new thread,
 * or on the calling thread if no thread can be started. GeometryTaskScheduler keeps static queues.
 * AddTask fills the pending queue. RunTasks starts a scheduler thread that keeps up to
 * ParallelTaskCount tasks running, retries failed ones and hands finished ones to a writer thread
 * that appends them to FileGeometry. WorkInProgress links those two threads, so FileGeometry must
 * be set before RunTasks when UseGeometry_PFile is on.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Задачи для экспорта геометрии мебели.
/// </summary>
public class GeometryExportTask
{
	/// <summary>
	/// None holds until the first Run. InMainThread marks a task that ran synchronously because its
	/// thread could not be started.
	/// </summary>
	public enum TaskStatus
	{
		None = 0,
		Running,
		Done,
		Error,
		InMainThread
	}

	public string name;
	private Vector3[] vertices;
	private Vector3[] normals;
	private Vector2[] uv;
	private Vector2[] uv2;
	private Int32[] triangles;
	private int vertexCount;
	private bool geomtryIsDynamic;

	public byte[] Result { get; private set; }
	public int RunTryesCount { get; private set; }
	public TaskStatus Status { get; private set; }

	/// <summary>
	/// The mesh arrays are read here, on the caller's thread, because Unity's Mesh API may only be
	/// used from the main thread. vertexCount is taken from the vertex array.
	/// </summary>
	public GeometryExportTask(Mesh mesh, string _name, bool _geomtryIsDynamic)
	{
		name = _name;
		vertices = mesh.vertices;
		normals = mesh.normals;
		triangles = mesh.triangles;
		uv = mesh.uv;
		uv2 = mesh.uv2;
		vertexCount = vertices.Length;
		geomtryIsDynamic = _geomtryIsDynamic;
	}

	/// <returns> true - Если смогли запустить задачу в другом потоке, false иначе.</returns>
	public bool Run()
	{
		// The count rises before the thread starts, so the scheduler's retry limit counts every
		// attempt, fallback runs included.
		RunTryesCount += 1;
		Status = TaskStatus.Running;
		try
		{
			Thread th = new Thread(Execute);
			th.Start();
			return true;
		}
		catch (Exception ex)
		{
			Debug.Log("Then try run export geometry job ex: " + ex.Message + "\nTry run in main thread.");
			Status = TaskStatus.InMainThread;
			Execute();
			return false;
		}
	}

	private void Execute()
	{
	}

	public void Clear()
	{
		Result = null;
	}
}

public class GeometryTaskScheduler
{
	/// <summary>
	/// lockObj guards the pending queue, and lockObj2 guards the finished queue shared with the
	/// writer thread.
	/// </summary>
	private static object lockObj = new object();
	private static object lockObj2 = new object();

	public static int ParallelTaskCount { get; set; } = 16;
	public static string FileGeometry { get; set; }
	public static bool WorkInProgress { get; private set; }
	public static bool UseGeometry_PFile { get; set; } = true;

	private static Queue<GeometryExportTask> tasks = null;
	private static Queue<GeometryExportTask> endedTasks = null;
	private static List<GeometryExportTask> runningTasks = null;
	private static GeometryTaskScheduler currTaskSheduler;

	public static void AddTask(GeometryExportTask task)
	{
		CheckForQueues();
		lock (lockObj)
		{
			tasks.Enqueue(task);
			Debug.Log("Add task: " + task.name);
		}
	}

	public static void RunTasks()
	{
		// Only one scheduler runs at a time. Tasks added while it runs are picked up by its loop,
		// but tasks added after it ends need another RunTasks call.
		if (!WorkInProgress && currTaskSheduler == null)
		{
			currTaskSheduler = new GeometryTaskScheduler();
			currTaskSheduler.Run();
		}
	}

	private static void CheckForQueues()
	{
		if (tasks == null)
		{
			tasks = new Queue<GeometryExportTask>();
		}
		if (endedTasks == null)
		{
			endedTasks = new Queue<GeometryExportTask>();
		}
	}

	private void Run()
	{
		WorkInProgress = true;
		Thread th = new Thread(TaskSheduler);
		th.Start();
		if (UseGeometry_PFile) RunResultWriter();
	}

	private void RunResultWriter()
	{
		Thread th = new Thread(TaskResultWriter);
		th.Start();
	}

	private void TaskSheduler()
	{
		WorkInProgress = true;
		Debug.Log("WorkInProgress = true");
		runningTasks = new List<GeometryExportTask>();
		CheckForQueues();
		do
		{


			while (runningTasks.Count < ParallelTaskCount && tasks.Count > 0)
			{
				lock (lockObj)
				{
					GeometryExportTask task = tasks.Dequeue();
					task.Run();
					runningTasks.Add(task);
				}
			}

			for (int i = 0; i < runningTasks.Count; i++)
			{
				// Running tasks stay in the list. An Error task with fewer than three attempts
				// goes back to the pending queue, so a task runs at most three times. Done tasks
				// go to the writer's queue. Any other status, such as None or InMainThread, falls
				// through to removal without being written.
				switch (runningTasks[i].Status)
				{
					case GeometryExportTask.TaskStatus.Running:
						continue;
					case GeometryExportTask.TaskStatus.Error:
						if (runningTasks[i].RunTryesCount < 3)
						{
							// Перезапускаем задачу.
							tasks.Enqueue(runningTasks[i]);
						}
						break;
					case GeometryExportTask.TaskStatus.Done:
						lock (lockObj2)
						{
							endedTasks.Enqueue(runningTasks[i]);
						}
						break;
				}

				runningTasks.RemoveAt(i);
				// Stepping back after RemoveAt keeps the element that shifted into slot i from
				// being skipped.
				i--;
			}

		}
		while (runningTasks.Count > 0 || tasks.Count > 0);
		// Clearing this lets the writer leave its loop once the finished queue is empty, and the
		// null scheduler lets RunTasks start again.
		WorkInProgress = false;
		currTaskSheduler = null;
		Debug.Log("WorkInProgress = false");
	}

	private void TaskResultWriter()
	{
		Debug.Log("Wait whie WorkInProgress is false");

		// Polls once a second until WorkInProgress is set. Run sets it before starting either
		// thread, so there is normally no wait.
		while (!WorkInProgress)
		{
			Thread.Sleep(1000);
		}

		Debug.Log("WorkInProgress move on true.");


		long tickNumber = DateTime.Now.Ticks;
		Debug.Log(string.Format("Start TaskResultWriter[{0}] to file: {1}, WorkInProgress: {2}", tickNumber, FileGeometry, WorkInProgress));
		// Append mode creates the file if needed and adds results in completion order, not in the
		// order the tasks were added.
		using (FileStream geomfs = new FileStream(FileGeometry, FileMode.Append))
		{
			while (WorkInProgress || endedTasks.Count > 0)
			{
				while (endedTasks.Count > 0)
				{
					lock (lockObj2)
					{
						try
						{
							// The task leaves the queue before its bytes are written, so a failed
							// write loses that task. Clear drops the result buffer after a write.
							GeometryExportTask task = endedTasks.Dequeue();
							geomfs.Write(task.Result, 0, task.Result.Length);
							task.Clear();
						}
						catch (Exception ex)
						{
							Console.WriteLine("Then write geom ex: " + ex.Message);
						}
					}
				}
			}
			Debug.Log("WorkInProgress is false");
		}
		Debug.Log(string.Format("End TaskResultWriter[{0}].", tickNumber));
	}
}
