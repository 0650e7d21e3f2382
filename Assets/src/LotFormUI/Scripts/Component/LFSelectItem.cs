/*
 * A form item that shows a dropdown of choices and keeps the chosen entry's value. Init builds
 * option labels and a parallel list of raw values from the "items" entries. It preselects the
 * entry whose value equals the initial value. OnEValueChanged maps the dropdown index back to a
 * value through that parallel list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LFSelectItem : LotFormItemUI
{
    public Dropdown list;
    List<object> values;
    public override void Init(Hashtable _data)
    {
        base.Init(_data);
        // Without an "items" list, the dropdown options and the values list are left untouched.
        ArrayList _ai = CUtility.TryGetValue(_data, "items", null) as ArrayList;
        if (_ai != null)
        {
            list.options = new List<Dropdown.OptionData>();
            values = new List<object>();
            int _index = 0;
            for (int i = 0; i < _ai.Count; i++)
            {
                Hashtable _ht = _ai[i] as Hashtable;
                // Entries that are not hashtables are skipped in both lists, so option index i and
                // values[i] stay aligned.
                if (_ht != null)
                {
                    object _val = CUtility.TryGetValue(_ht, "value", null);
                    string _label = CUtility.TryGetValue(_ht, "label", "").ToString();
                    values.Add(_val);
                    list.options.Add(new Dropdown.OptionData(_label));
                    // object.Equals compares boxed values by type as well, so an int 1 does not
                    // match a long 1. If several entries match, the last one wins. If none match,
                    // index 0 is selected, e.g. items "a","b" with value "b" gives index 1.
                    if (Equals(value, _val))
                    {
                        _index = values.Count - 1;
                    }
                }
            }
            list.value = _index;
            list.RefreshShownValue();
        }
    }

    public void OnEValueChanged(int val)
    {
        // val is the dropdown option index, valid only after Init has filled values.
        value = values[val];
    }
}
