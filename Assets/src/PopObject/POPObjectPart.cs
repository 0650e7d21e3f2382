/*
 * Ties a GameObject to its POPObject, looking the owner up on Start when none was assigned.
 */
using UnityEngine;

public class POPObjectPart : MonoBehaviour
{
    public POPObject myPObject;

    private void Start()
    {
        if (myPObject == null)
        {
            myPObject = CUtility.GetPOPObject(gameObject);
        }
    }
}
