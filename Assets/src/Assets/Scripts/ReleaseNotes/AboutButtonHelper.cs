/*
 * Shows the release-note info banner for the given alias, passing this object's RectTransform to
 * the shared handler.
 */
using UnityEngine;

public class AboutButtonHelper : MonoBehaviour
{
    #region Csharp: Public methods
    public void OnShowBanner(string alias)
    {
        ReleaseNoteManager.handler.ShowInfoBanneraByAlias(alias, transform as RectTransform);
    }
    #endregion
}
