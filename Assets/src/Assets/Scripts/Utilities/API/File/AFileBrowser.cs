using System;

/// <summary>
/// Backend for native file and folder dialogs. PopFileBrowser sends every call to one instance of
/// it. The Async variants report the chosen paths through the callback, and the others return the
/// path directly.
/// </summary>
public abstract class AFileBrowser
{
    #region Public Methods

    /// <param name="title">Title of the select browser</param>
    /// <param name="directory">Initial directory</param>
    /// <param name="filter">File extension filters</param>
    /// <param name="callback">Called when done with the selected file path</param>
    /// <param name="multiselect">Allow multiselection of files</param>
    public abstract void OpenFilePanelAsync(string title, string directory, ExtFilter filter, Action<string[]> callback, bool multiselect = false);

    /// <param name="title">Title of the select browser</param>
    /// <param name="directory">Initial directory</param>
    /// <param name="defaultName">Initial filename</param>
    /// <param name="filter">File extension filters</param>
    /// <param name="callback">Called when done with the save path</param>
    public abstract void SaveFilePanelAsync(string title, string directory, string defaultName, ExtFilter filter, Action<string> callback);

    /// <param name="title">Title of the select browser</param>
    /// <param name="directory">Initial directory</param>
    /// <param name="defaultName">Initial filename</param>
    /// <param name="filter">File extension filters</param>
    public abstract string SaveFilePanel(string title, string directory, string defaultName, ExtFilter filter);

    /// <param name="title">Title of the select browser</param>
    /// <param name="directory">Initial directory</param>
    /// <param name="callback">Called when done with the selected folder path</param>
    /// <param name="multiselect">Allow multiselection of folders</param>
    public abstract void OpenFolderPanelAsync(string title, string directory, Action<string[]> callback, bool multiselect = false);

    /// <param name="title">Title of the select browser</param>
    /// <param name="directory">Initial directory</param>
    public abstract string OpenFolderPanel(string title, string directory);
    #endregion
}
