/*
 * Raises an index event when a list item is clicked and, if the index is inside captions, shows
 * its translated caption.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

public class DropDownList : MonoBehaviour
{
    [Serializable]
    public class DropDownListEvent : UnityEvent<int> { }
    public DropDownListEvent onItemChanged = new DropDownListEvent();
    
    public Text caption;
    public string[] captions;

    public void OnItemClick(int i)
    {
        if(onItemChanged != null)
        {
            // The event fires even for an index outside captions; only the caption update is
            // bounds-checked.
            onItemChanged.Invoke(i);
        }
        if (caption != null && captions != null && i >= 0 && i < captions.Length)
        {
            caption.text = LanguageManager.GetTranslateWord(captions[i]);
        }
    }
}
