/*
 * Base panel for editing one selected object: subclasses override SetObject and CloseModule and
 * call the base versions. SetObject either hides the panel or shows it and caches the object, its
 * SurfacedObject cast, its instance, its lot, its game object and the parent passed in.
 */
using UnityEngine;

public class ObjUIModule : MonoBehaviour
{
    [HideInInspector]
    public Lot myLot;

    [HideInInspector]
    public POPObject pobj;
    
    [HideInInspector]
    public SurfacedObject surfObj;

    [HideInInspector]
    public GameObject clickedGO;

    [HideInInspector]
    public GameObject instanceGO;

    [HideInInspector]
    public GameObject myParent;

    public virtual void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        // A null object or enable set to false only hides the panel, so the fields cached by the
        // previous call are kept.
        if (_pobj == null || (!enable))
        {
            gameObject.SetActive(false);
            return;
        }
        myParent = _myParent;
        gameObject.SetActive(true);
        pobj = _pobj;
        if (pobj is SurfacedObject)
        {
            surfObj = pobj as SurfacedObject;
        }
        else
        {
            surfObj = null;
        }

        // instanceGO is replaced only when the new object has one.
        if(pobj.instanceGO != null)
        {
            instanceGO = pobj.instanceGO;
        }

        myLot = _pobj.lot;
        clickedGO = _pobj.gameObject;
    }

    private void OnDisable()
    {
    }

    public virtual void CloseModule()
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }
}
