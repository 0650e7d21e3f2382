/*
 * Forwards calls on this object to a linked FurnitureControl. A name containing "un_" sets its
 * doState to true; any other name sets it to false.
 */
using UnityEngine;

public class FCContainer : MonoBehaviour
{
    public FurnitureControl furnitureControl;

    void AddSubFurniture(AddSubFurnitureInfo info)
    {
        furnitureControl.AddSubFurniture(info);
    }

    void PlayAnimation_OLD_TO_DELETE(string _name)
    {
        var _pos = _name.IndexOf("un_");
        furnitureControl.doState = (_pos >= 0);
    }

    void CompositeObjectRebuilded()
    {
        furnitureControl.SendMessage("CompositeObjectRebuilded", SendMessageOptions.DontRequireReceiver);
    }
}
