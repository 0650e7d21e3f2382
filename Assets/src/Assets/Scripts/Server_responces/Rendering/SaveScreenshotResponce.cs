/*
 * Holds the server's reply describing a saved screenshot and its links.
 */
using UnityEngine;

public class SaveScreenshotResponce : ServerResponceBase
{
	public string url;
	public string thumbUrl;
	public string userEmail;
	public string imgUri;
	public float avgTime;
	public int shId;
}
