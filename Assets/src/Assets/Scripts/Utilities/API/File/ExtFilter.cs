/*
 * Pairs a filter name with file extensions for open and save dialogs and formats them as a display
 * label.
 */
using System.Text;

/// <summary>
/// Name/Extension pair for save/open file filters.
/// </summary>
public struct ExtFilter
{
    #region Variables

    /// <summary>
    /// Filter name.
    /// </summary>
    public string Name;

    /// <summary>
    /// File extensions.
    /// </summary>
    public string[] Extensions;

    #endregion


    #region Constructors

    /// <summary>
    /// params lets callers list extensions inline. Passing none gives an empty array, and ToString
    /// then returns just the name.
    /// </summary>
    public ExtFilter(string filterName, params string[] filterExtensions) {
        Name = filterName;
        Extensions = filterExtensions;
    }

    #endregion


    #region Overridden methods

    /// <summary>
    /// Produces "Name (*.ext1,*.ext2)", or just Name when there are no extensions or the array is
    /// null.
    /// </summary>
    public override string ToString() {
        if (Extensions == null || Extensions.Length == 0) {
            return Name;
        } else {
            StringBuilder sb = new StringBuilder();

            sb.Append(Name + " (");

            for (int ii = 0; ii < Extensions.Length; ii++) {
                sb.Append("*." + Extensions[ii] + ((ii < (Extensions.Length - 1)) ? "," : ""));
            }

            sb.Append(")");

            return sb.ToString();
        }
    }

    #endregion
}
