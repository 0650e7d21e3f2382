/*
 * Sends HTTP POST requests carrying a fixed Basic Authorization header and returns the response
 * body or an error string. The fields go out URL-encoded, or as multipart form data with one file
 * attached. It also gives Unix-epoch timestamps in several units, one of them shifted by
 * NTPClient's offset. It signs a WWWForm's headers and data with a salt, and converts epoch
 * milliseconds back to local time. No member shares state beyond the two constants.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

public class PostUtility
{
	private const string BasicAuthCredentials = "<BASIC_AUTH_USER>:<BASIC_AUTH_PASSWORD>";
	private const string DefaultSignSalt = "<SIGN_SALT>";

	/// <summary>
	/// Passes an empty file path, so the request is sent URL-encoded rather than multipart.
	/// </summary>
	public static string HttpUploadFile(string url, NameValueCollection nvc)
	{
		return HttpUploadFile(url, string.Empty, string.Empty, string.Empty, nvc);
	}

	public static string HttpUploadFile(string url, string file, string paramName, string contentType, NameValueCollection nvc)
	{
		Debug.Log(string.Format("Request {0} to {1}", file, url));

		// The hex tick count gives each call its own boundary, which is used both in ContentType
		// and between the parts.
		string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
		byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");

		HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
		request.ContentType = "multipart/form-data; boundary=" + boundary;
		// An empty file path switches the whole request to URL-encoded, overwriting the multipart
		// content type set above.
		if (string.IsNullOrEmpty(file))
		{
			request.ContentType = "application/x-www-form-urlencoded";
		}
		request.Method = "POST";
		request.KeepAlive = true;
		request.Credentials = CredentialCache.DefaultCredentials;
		request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(BasicAuthCredentials));

		try
		{
			Stream requestStream = request.GetRequestStream();
			string formItemTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";

			if (string.IsNullOrEmpty(file))
			{
				// Each pair is escaped and followed by '&', so fields a=1 and b="x y" produce
				// a=1&b=x%20y& with the trailing ampersand kept.
				formItemTemplate = "{0}={1}&";
				string body = string.Empty;
				foreach (string key in nvc.Keys)
				{
					body += string.Format(formItemTemplate, Uri.EscapeDataString(key), Uri.EscapeDataString(nvc[key] ?? string.Empty));
				}
				byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
				requestStream.Write(bodyBytes, 0, bodyBytes.Length);
			}
			else
			{
				// A boundary line comes before each field, and the one written after the loop
				// opens the part that the file header fills.
				foreach (string key in nvc.Keys)
				{
					requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
					string formItem = string.Format(formItemTemplate, key, nvc[key]);
					byte[] formItemBytes = Encoding.UTF8.GetBytes(formItem);
					requestStream.Write(formItemBytes, 0, formItemBytes.Length);
				}
				requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
			}

			if (!string.IsNullOrEmpty(file))
			{
				string fileHeader = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", paramName, file, contentType);
				byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);
				requestStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

				FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
				byte[] buffer = new byte[4096];
				int bytesRead = 0;
				while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
				{
					requestStream.Write(buffer, 0, bytesRead);
				}
				fileStream.Close();

				// The closing delimiter with the trailing "--" ends the multipart body and is
				// written only when a file was sent.
				byte[] trailerBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
				requestStream.Write(trailerBytes, 0, trailerBytes.Length);
			}
			requestStream.Close();
		}
		catch (Exception ex)
		{
			// Write failures are only logged, and execution still goes on to GetResponse below.
			Debug.Log("Request error: " + ex);
		}

		WebResponse response = null;
		string result = string.Empty;
		try
		{
			response = request.GetResponse();
			Stream responseStream = response.GetResponseStream();
			TextReader reader = new StreamReader(responseStream, Encoding.UTF8);
			result = reader.ReadToEnd();
			reader.Close();
			responseStream.Close();
			Debug.Log(string.Format("On request {1}, server response is: {0}", result, url));
		}
		catch (Exception ex)
		{
			// On failure the caller receives this message as the result in place of a body, both
			// as plain strings.
			result = string.Format("Error request {0}: {1}", url, ex);
			Debug.Log(result);
			if (response != null)
			{
				response.Close();
				response = null;
			}
		}
		return result;
	}

	public static string TimeStampNetSyncronized
	{
		get
		{
			// "f0" rounds to whole seconds, while TimeStampInteger truncates: 100.6 s gives "101"
			// here but 100 there. NTPClient.DeltaTimeInSeconds is added before rounding.
			return ((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + NTPClient.DeltaTimeInSeconds).ToString("f0");
		}
	}

	public static string TimeStamp
	{
		get
		{
			return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds.ToString("f0");
		}
	}

	public static long TimeStampInteger
	{
		get
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		}
	}

	public static long TimeStampMilliSeconds
	{
		get
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
		}
	}

	public static long TimeStampTicks
	{
		get
		{
			return (DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks;
		}
	}

	public static string SignPost(WWWForm nvc)
	{
		return SignPost(nvc, DefaultSignSalt);
	}

	public static string SignPost(WWWForm nvc, string salt)
	{
		string signSource = string.Empty;
		List<string> keys = new List<string>();
		keys.AddRange(nvc.headers.Keys);
		// Sorting makes the signature independent of header insertion order, and pairs are joined
		// with no separator, so A=1 and B=2 become A=1B=2.
		keys.Sort((a, b) => a.CompareTo(b));
		foreach (string key in keys)
		{
			signSource += string.Format("{0}={1}", key, nvc.headers[key]);
		}
		// The result of Md5Sum on the form data is appended, then the salt, before the final
		// Md5Sum over the whole string.
		signSource += CEncrypt.Md5Sum(nvc.data);
		signSource += salt;
		signSource = CEncrypt.Md5Sum(signSource);
		return signSource;
	}

	public static DateTime TimeStumpToLocalTime(long totalMiliseconds)
	{
		// This value has Unspecified kind, which ToLocalTime treats as UTC, so 0 ms yields the
		// epoch expressed in the device's time zone.
		DateTime time = new DateTime(1970, 1, 1);
		time = time.AddMilliseconds(totalMiliseconds);
		return time.ToLocalTime();
	}
}
