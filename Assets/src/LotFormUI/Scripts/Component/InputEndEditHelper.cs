/*
 * Makes ending an edit in the first InputField below this object also raise that field's onSubmit.
 * Listeners for submit then run when focus leaves the field, too.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputEndEditHelper : MonoBehaviour
{
    InputField myIF = null;

    void Awake()
    {
        // The true argument also finds a field on an inactive child; the search covers this object
        // and its children.
        myIF = this.gameObject.GetComponentInChildren<InputField>(true);
        if (myIF != null)
        {
            myIF.onEndEdit.AddListener(OnEndEdit);
        }
    }

    void OnEndEdit(string _val)
    {
        if(myIF != null)
        {
            myIF.onSubmit?.Invoke(_val);
        }
    }
}
