/*
 * Binds a child Toggle to one filter item: SetMyFilter copies the item's check state into the
 * toggle, and toggle changes write it back. Only OnElementToggleChange also asks gElGUI to
 * refilter; the onToggleValueChange setter just stores the flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FilterToggleControl : MonoBehaviour {

    public Filters.item myFilter;

    public GroupElementBaloonGUI gElGUI;
    public Text caption;

    public void SetMyFilter (Filters.item _filter)
    {
        myFilter = _filter;
        var toggle = GetComponentInChildren<Toggle>();
        if (toggle != null)
        {
            toggle.SetValue(myFilter.check);
        }
    }

    public bool onToggleValueChange
    {
        get
        {
            return true;
        }
        set
        {
            myFilter.check = value;
        }
    }

	public void OnElementToggleChange(bool _val)
    {
        myFilter.check = _val;
        gElGUI.FilterElements(myFilter);
    }
}
