/*
 * Shows the floor index of the current project's flat in a text label, refreshed every half second
 * while the component is enabled. The flat is cached from project-change notifications, which are
 * subscribed in OnEnable and removed in OnDisable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FlatInfo : MonoBehaviour
{
    public Text txtCurrentFloorNumber;
    private Flat currentFlat;

    private void OnEnable()
    {
        StartCoroutine(UpdateInfo());
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }

    private void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }

    private void OnCurrentProjectChange(Project project)
    {
        // A null project clears the cached flat, and the label then keeps its last text.
        currentFlat = project?.Flat;
    }


    IEnumerator UpdateInfo()
    {
        while (enabled)
        {
            if(txtCurrentFloorNumber != null && currentFlat != null)
            {
                txtCurrentFloorNumber.text = $"Current floor index: {currentFlat.CurrentFloorID}";
            }
            // The half-second poll keeps the label in step with floor changes without touching it
            // every frame.
            yield return new WaitForSeconds(0.5f);
        }
    }
}
