/*
 * Stores a comma-separated tag list from SetValue and passes it to the MaterialSetter of an object
 * given to SendTagsToMatS. A null object or a missing MaterialSetter only logs a warning. Before
 * SetValue runs, the tags passed on are null.
 */
using UnityEngine;

/// <summary>
/// Юзает текстуры только с нужными тегами
/// </summary>
public class UseOnlyMatsByTag : MonoBehaviour {
    string[] tags;

    private void SetValue(string _val)
    {
        if (string.IsNullOrEmpty(_val))
        {
            return;
        }
        tags = _val.Split(',');
    }

    private void SendTagsToMatS(GameObject _go)
    {
        if (_go == null)
        {
            Debug.LogWarning("SendTagsToMatS -> got null gameobject");
            return;
        }
        MaterialSetter ms = _go.GetComponent<MaterialSetter>();
        if (ms == null)
        {
            Debug.LogWarning("SendTagsToMatS -> Can't find MaterialSetter on recieved object");
            return;
        }
        ms.SetTagsForMats(tags);
    }
}
