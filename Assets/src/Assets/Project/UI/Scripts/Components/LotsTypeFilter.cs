/*
 * Maps two toggles to a type string and raises OnTypeChange only when the result differs from the
 * last value sent; RestoreValues resets both toggles and that memory.
 */
using UnityEngine;
using UnityEngine.UI;

public class LotsTypeFilter : MonoBehaviour
{
    public ButtonHelper.DataSendEvent OnTypeChange;

    public Toggle tgMaterial;
    public Toggle tgObject;

    private string lastSendedType = "";

    public void OnToggleChange()
    {
        string value = "";
        // If both toggles are on, "Object" wins.
        if (tgObject.isOn)
            value = "Object";
        else if (tgMaterial.isOn)
            value = "Material";

        if (!lastSendedType.Equals(value))
            OnTypeChange?.Invoke(value);

        lastSendedType = value;
    }

    public void RestoreValues(string type)
    {
        if (type == null)
            type = "";

        // Set before the toggles, so any OnToggleChange they trigger yielding this same type sends
        // nothing.
        lastSendedType = type;
        tgMaterial.SetValue(type.Equals("Material"));
        tgObject.SetValue(type.Equals("Object"));
    }

}
