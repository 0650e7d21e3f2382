/*
 * Declares a static file-open entry point that takes a path, a search pattern, a callback for the
 * chosen path and a cancel callback.
 */
using UnityEngine;
using System.IO;
using System;

public class FileOpenDialog : MonoBehaviour
{
    public static void OpenFile(string path, string searchPattern, Action<string> callback, Action cncleCallback)
    {
        
    }

    void GetFiles(string path, string searchPattern)
    {
        Directory.GetFiles(path, searchPattern);
    }
}
