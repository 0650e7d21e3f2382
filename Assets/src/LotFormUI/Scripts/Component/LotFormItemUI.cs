/*
 * Base for one field of a lot form. Init reads the field's type, name, label, hint, required flag
 * and initial value from a hashtable and shows the label as the caption. Subclasses extend Init
 * and keep value up to date. GetResult pairs the field name with the value's text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LotFormItemUI : MonoBehaviour
{
    public string type = "none";
    public string label = "";
    public string hint = "";
    public string fieldName = "";
    public bool required = false;
    public object value;
    public GameObject goForChild;
    public Text caption;

    public virtual void Init(Hashtable data)
    {
        // Missing keys fall back to defaults: "none" for type, empty strings for text and false
        // for required.
        type = CUtility.TryGetValue(data, "type", "none").ToString();
        fieldName = CUtility.TryGetValue(data, "name", "").ToString();
        label = CUtility.TryGetValue(data, "label", "").ToString();
        hint = CUtility.TryGetValue(data, "hint", "").ToString();
        required = CUtility.TryGetBool(data, "required", false);
        value = CUtility.TryGetValue(data, "value", null);
        caption.text = label;
    }

    public virtual KeyValuePair<string, string> GetResult()
    {
        return new KeyValuePair<string, string>(fieldName, value.ToString());
    }
}
