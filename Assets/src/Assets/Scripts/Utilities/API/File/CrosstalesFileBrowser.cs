/*
 * Implements AFileBrowser on the Crosstales FileBrowser singleton. Each ExtFilter becomes an
 * ExtensionFilter whose label lists its extensions. Synchronous calls return the chosen path;
 * async calls pass the result to the caller's callback.
 */
using System.Text;
using Crosstales.FB;

public class CrosstalesFileBrowser : AFileBrowser
{
    #region Public Methods

    public override void OpenFilePanelAsync(string title, string directory, ExtFilter filter, System.Action<string[]> callback, bool multiselect = false) {
        // Passes an empty default file name; the whole ExtFilter becomes a single ExtensionFilter.
        Crosstales.FB.FileBrowser.Instance.OpenFilesAsync(callback, title, directory, "", multiselect, new ExtensionFilter(ExtFilterToTitle(filter), filter.Extensions));
    }

    public override void OpenFolderPanelAsync(string title, string directory, System.Action<string[]> callback, bool multiselect = false) {
        Crosstales.FB.FileBrowser.Instance.OpenFoldersAsync(callback, title, directory, multiselect);
    }

    public override string OpenFolderPanel(string title, string directory) {
        string[] result = Crosstales.FB.FileBrowser.Instance.OpenFolders(title, directory);
        // Returns only the first selected folder, or null when the dialog gives no result or an
        // empty one.
        return result == null || result.Length == 0 ? null : result[0];
    }

    public override string SaveFilePanel(string title, string directory, string defaultName, ExtFilter filter) {
        return Crosstales.FB.FileBrowser.Instance.SaveFile(title, directory, defaultName, new ExtensionFilter(ExtFilterToTitle(filter), filter.Extensions));
    }

    public override void SaveFilePanelAsync(string title, string directory, string defaultName, ExtFilter filter, System.Action<string> callback) {

        Crosstales.FB.FileBrowser.Instance.SaveFileAsync(callback, title, directory, defaultName, new ExtensionFilter(ExtFilterToTitle(filter), filter.Extensions));

    }

    /// <summary>
    /// Builds the label shown in the dialog, in the same format as ExtFilter.ToString. Name
    /// "Images" with png and jpg gives "Images (*.png,*.jpg)"; with no extensions, the bare name is
    /// used.
    /// </summary>
    private string ExtFilterToTitle(ExtFilter filter) {
        if (filter.Extensions == null || filter.Extensions.Length == 0) {
            return filter.Name;
        } else {
            StringBuilder sb = new StringBuilder();

            sb.Append(filter.Name + " (");

            for (int ii = 0; ii < filter.Extensions.Length; ii++) {
                // A comma follows every extension but the last.
                sb.Append("*." + filter.Extensions[ii] + ((ii < (filter.Extensions.Length - 1)) ? "," : ""));
            }

            sb.Append(")");

            return sb.ToString();
        }
    }

    #endregion
}
