/*
 * Lets an administrator mark a FurnitureControl as an info point by storing an alias in its
 * "s_infopoint_alias" option. The toggle shows whether that option exists, switching it off
 * deletes the option, and alias edits write it back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoPointUIModule : ObjUIModule
{
    public Toggle myToggle;

    public TMP_InputField aliasInput;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if (!(HiddenControlPanel.AdministaratorModeEnabled && _pobj is FurnitureControl))
        {
            CloseModule();
            return;
        }

        base.SetObject(_pobj, _myParent, enable);
        UpdateData();
    }

    private void UpdateData()
    {
        myToggle.SetValue(surfObj.HasOption("s_infopoint_alias"));
        // Runs the toggle's listeners with its current state, so handlers depending on it also run
        // when the panel opens.
        myToggle.onValueChanged.Invoke(myToggle.isOn);
    }

    public void OnShowPointToggle(bool _value)
    {
        if (_value)
        {
            aliasInput.SetText(surfObj.GetOption("s_infopoint_alias", ""));
        }
        else
        {
            surfObj.DeleteOption("s_infopoint_alias");
        }
    }

    public void OnSetAlias(string _alias)
    {
        surfObj.SetOption("s_infopoint_alias", _alias);
    }

    public override void CloseModule()
    {
        base.CloseModule();
    }
}
