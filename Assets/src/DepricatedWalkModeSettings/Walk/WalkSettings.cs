/*
 * Drives the walk page of the hidden control panel for the current project's flat. OnEnable
 * subscribes to project changes, which keep currentFlat up to date, and switches to the walk page
 * with the canvas group disabled until that finishes. The start-position and export buttons pass
 * currentFlat on, and export re-enables the group in its callback.
 */
using UnityEngine;

public class WalkSettings : MonoBehaviour
{
	public CanvasGroup canvGroup;
	public GameObject btnExportWebGL;

	private Flat currentFlat;

	void OnEnable()
	{
		ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, true);

		canvGroup.interactable = false;
		HiddenControlPanel.SwitchToPage(currentFlat, HiddenControlPanel.GUIWidgetPage.Walk, () => canvGroup.interactable = true);

		if (HiddenControlPanel.AdministaratorModeEnabled && btnExportWebGL != null)
		{
			btnExportWebGL.SetActive(true);
		}
	}

	private void OnDisable()
	{
		ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
	}

	private void OnCurrentProjectChange(Project project)
	{
		// A null project leaves currentFlat null.
		currentFlat = project?.Flat;
	}

	public void SetupStartpos()
	{
		HiddenControlPanel.SetupStartWalkPosition(currentFlat);
	}

	public void StartExport()
	{
		canvGroup.interactable = false;
		HiddenControlPanel.ExportWidget(currentFlat,
			HiddenControlPanel.GUIWidgetPage.Walk,
			() => canvGroup.interactable = true
			);
	}

	public void StartExportWebGL()
	{
		canvGroup.interactable = false;
	}
}
