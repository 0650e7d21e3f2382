/*
 * Holds the server's reply after a render task is queued.
 */
using UnityEngine;

public class AddTaskResponce : ServerResponceBase
{
	public int avgTime;
	public int queuePos;
	public int taskId;
	public string userEmail;
}
