/*
 * Holds the server's reply for an uploaded file; url starts empty.
 */
using UnityEngine;

public class UploadFileResponce : ServerResponceBase {

	public int fileId;
	public string url = string.Empty;
}
