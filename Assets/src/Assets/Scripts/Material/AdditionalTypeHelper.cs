/*
 * Passes its inspector-set props string to the linked MatTypesGUI when SetupType is invoked.
 */
using UnityEngine;

public class AdditionalTypeHelper : MonoBehaviour
{
    public MatTypesGUI matTypesGUI;
    public string props = "";

    public void SetupType()
    {
        matTypesGUI.SetMatType(props);
    }
}
