/*
 * Shows the assistant button unless the client config has a disableHelpAssistant setting, and
 * opens the web assistant on click.
 */
using UnityEngine;

public class HelpCenterController : MonoBehaviour
{
    public GameObject btnAssistant;


    private void OnEnable()
    {
        bool hasBtn = !UGlobalParameters.clientConfig.HasSettingsByName("disableHelpAssistant");
        btnAssistant.SetActive(hasBtn);
    }

    public void OnAssistantClick()
    {
        UIAPI.ShowWebAssistant();
    }
}
