/*
 * Builds file-system locations: the executable path and root folder beside Unity's data folder,
 * and a per-user ApplicationData folder under the company and product names.
 */
using System;
using UnityEngine;
using System.IO;

public static class ApplicationPaths
{
	public static string AppPath
	{
		get { return Path.Combine(Path.GetDirectoryName(Application.dataPath), "telromex.exe"); }
	}

	public static string RootPath
	{
		get { return Path.GetDirectoryName(Application.dataPath); }
	}
	
	public static string DataPath
	{
		get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), Application.companyName, LocalPrefs.ProductName); }
	}
}
