/*
 * Tracks the current project's flat while enabled and exports it as a QR widget on request,
 * keeping the panel non-interactive until the export callback runs.
 */
using UnityEngine;

public class QRSettings : MonoBehaviour
{
    public CanvasGroup canvGroup;

    private Flat currentFlat;

    private void OnEnable()
    {
        ProjectsManager.SubscribeOnCurrentProjectChange( OnCurrentProjectChange, true );
    }

    private void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange( OnCurrentProjectChange );
    }

    private void OnCurrentProjectChange( Project project )
    {
        // The flat is null when there is no project.
        currentFlat = project == null ? null : project.Flat;
    }

    public void StartExport()
    {
        canvGroup.interactable = false;
        HiddenControlPanel.ExportWidget( currentFlat, HiddenControlPanel.GUIWidgetPage.QR, () =>
        {
            canvGroup.interactable = true;
        } );
    }
}
