/*
 * Keeps this object at a chosen height, starting at its floor's Height. Awake removes the
 * component when no POPObject is found and otherwise snaps to that height. Drag messages then take
 * the furniture's overFloor when canChangeOF is set and the floor height when it is not. Each
 * change is followed by an UpdateOF message.
 */
using UnityEngine;

/// <summary>
/// Прилепается к потолку и перемещает прилепленную мебель вслед за собой
/// </summary>
public class SnapToCeil : MonoBehaviour
{
    Transform tr;
    FurnitureControl fc;
    POPObject pobj;

    public bool canChangeOF;

    void Awake()
    {
        pobj = CUtility.GetPOPObject(gameObject);
        fc = pobj as FurnitureControl;
        if (pobj == null)
        {
            Destroy(this);
            return;
        }

        tr = transform;
        tr.position = new Vector3(tr.position.x, pobj.myFloor.Height, tr.position.z);
    }

    void Start()
    {
        // Height can follow over-floor only when both FurnitureControl and COverFloorControl are
        // present.
        canChangeOF = (fc != null) && (GetComponent<COverFloorControl>() != null);
    }
    
    
    void OnDrag()
    {
        // If canChangeOF is set true without a FurnitureControl, the POPObject's own y is used.
        float currOF = canChangeOF ? (fc != null ? fc.overFloor : pobj.transform.position.y) : pobj.myFloor.Height;
        ChangeOF(currOF);
    }

    public void ChangeOF(float h)
    {
        tr.position = new Vector3(tr.position.x, h, tr.position.z);
        gameObject.SendMessage("UpdateOF", SendMessageOptions.DontRequireReceiver);
    }

    void OnPreDrag()
    {
        OnDrag();
    }

    void ResetOption()
    {
        ChangeOF(pobj.myFloor.Height);
    }

    void StartDragFromCatalog()
    {
        ResetOption();
    }
}
