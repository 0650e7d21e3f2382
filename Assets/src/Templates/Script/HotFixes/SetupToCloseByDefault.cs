/*
 * After a drag from the catalog, SetDoState false is sent to all scripts on this object.
 */
using UnityEngine;

public class SetupToCloseByDefault : MonoBehaviour {

    private void OnEndDragFromCatalog()
    {

        gameObject.SendMessage("SetDoState", false, SendMessageOptions.DontRequireReceiver);
    }
}
