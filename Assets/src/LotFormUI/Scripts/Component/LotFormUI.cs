/*
 * Builds form items from hashtable descriptions. CreateItem instantiates the prefab for each known
 * item type, initialises it and parents it under a container. It then walks the entry's "items"
 * list recursively. Children go into the new item's own child container, or into the same parent
 * when no item was created.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LotFormUI : MonoBehaviour
{
    public GameObject goForChild;
    public Text title;
    public GameObject textInput;
    public GameObject group;
    public GameObject fileInput;
    public GameObject select;

    void Awake()
    {
        string data = "";
        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        Hashtable _data = JSON.JsonDecodeH(data);
        if (_data != null)
        {
            title.text = CUtility.TryGetValue(_data, "title", "").ToString();
            ArrayList _as = CUtility.TryGetValue(_data, "form", null) as ArrayList;
            if (_as != null)
            {
                for (int i = 0; i < _as.Count; i++)
                {
                    CreateItem(_as[i] as Hashtable, goForChild);
                }
            }
        }
    }

    public void CreateItem(Hashtable data, GameObject parent)
    {
        string type = CUtility.TryGetValue(data, "type", "none").ToString();
        LotFormItemUI item = null;
        switch (type)
        {
            case "text":
                if (textInput != null)
                {
                    item = Instantiate(textInput).GetComponent<LotFormItemUI>();
                }
                break;
            // A group gets its own item only when it has a non-empty label; otherwise its children
            // are placed directly in the parent.
            case "group":
                if (!string.IsNullOrEmpty(CUtility.TryGetValue(data, "label", "").ToString()) && group != null)
                {
                    item = Instantiate(group).GetComponent<LotFormItemUI>();
                }
                break;
            case "file":
                if (fileInput != null)
                {
                    item = Instantiate(fileInput).GetComponent<LotFormItemUI>();
                }
                break;
            case "select":
                if (select != null)
                {
                    item = Instantiate(select).GetComponent<LotFormItemUI>();
                }
                break;
        }

        if (item != null)
        {
            item.Init(data);
            item.gameObject.SetActive(true);
            // worldPositionStays false makes the item keep its prefab's local layout under the new
            // parent.
            item.transform.SetParent(parent.transform, false);
        }
        // Entries without a recognised type create nothing themselves, but their own "items" are
        // still walked.
        ArrayList _itms = CUtility.TryGetValue(data, "items", null) as ArrayList;
        if (_itms != null)
        {
            for (int i = 0; i < _itms.Count; i++)
            {
                CreateItem(_itms[i] as Hashtable, (item != null) ? item.goForChild : parent);
            }
        }
    }
}
