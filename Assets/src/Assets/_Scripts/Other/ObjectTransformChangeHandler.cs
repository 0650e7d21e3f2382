/*
 * Finds the plan walls under an object's footprint and flags them for a 3D rebuild. Start caches
 * the POPObject for this GameObject. UpdateConnectedObjects first flags the walls found last time,
 * then box-casts again through GetWallsInsideBox, stores the new list and flags those. As a
 * result, walls the object has left and walls it now covers are both rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectTransformChangeHandler : MonoBehaviour
{
    /// <summary>
    /// Walls flagged on the last update, kept so they can be flagged again once the object moves
    /// off them.
    /// </summary>
    public List<POPObject> currenObjList = new List<POPObject>();

    private POPObject myPobj;
    void Start()
    {
        myPobj = CUtility.GetPOPObject(gameObject);
        if (myPobj == null)
        {
            // Without a POPObject there is no Size to cast with, so the component removes itself.
            Destroy(this);
            return;
        }
    }

    void UpdateConnectedObjects()
    {
        //Update last objects
        if (currenObjList != null)
        {
            // The old list must be flagged before it is replaced below, or walls the object left
            // would keep stale geometry.
            for (int i = 0; i < currenObjList.Count; i++)
            {
                if (currenObjList[i] == null) continue;
                currenObjList[i].SendMessage("SetNeedRebuild3D", true, SendMessageOptions.DontRequireReceiver);
            }
        }
        //find new objects.
        currenObjList = GetWallsInsideBox(myPobj);
        //Update new objects
        for (int i = 0; i < currenObjList.Count; i++)
        {
            if (currenObjList[i] == null) continue;
            currenObjList[i].SendMessage("SetNeedRebuild3D", true, SendMessageOptions.DontRequireReceiver);
        }
    }

    public List<POPObject> GetWallsInsideBox(POPObject _obj)
    {
        List<POPObject> l = new List<POPObject>();
        if (_obj == null) return l;
        // Casts a box with half the object's Size as extents, from its position at height zero,
        // rotated like the object, one unit downward, hitting only the 2DWalls layer.
        RaycastHit[] hits = Physics.BoxCastAll(new Vector3(transform.position.x, 0, transform.position.z), _obj.Size * 0.5f, -Vector3.up, transform.rotation, 1, 1 << LayerMask.NameToLayer("2DWalls"));
        for (int i = 0; i < hits.Length; i++)
        {
            POPObject hitpop = CUtility.GetPOPObject(hits[i].transform.gameObject);
            // Only UFWallsPlan hits count: a hole keeps every wall, any other object keeps only
            // walls with buildtoroof set.
            if (hitpop == null || !(hitpop is UFWallsPlan)) continue;
            //wall crossing on roof === wall.buildtoroof
            //wall crossing on hole roof === hole.over_floor+ hole.height >= wall.floor.height) == over hole roof
            if ((hitpop as UFWallsPlan).buildtoroof || _obj is UFHole)
            {
                l.Add(hitpop);
            }
        }
        //for holes,check other levels.
        if (_obj is UFHole)
        {
            UFHole origH = _obj as UFHole;
            float top_over_floor = origH.over_floor + origH.Size.y;
            // Example: over_floor 2 and Size.y 1.5 give a top of 3.5, which is above a floor
            // Height of 3, so the hole reaches into the floors above.
            if (top_over_floor > origH.myFloor.Height)
            {
                bool blocked = false;
                for (int i = 0; i < _obj.myFlat.floors.Count; i++)
                {
                    if (_obj.myFlat.floors[i].id == origH.myFloor.id)
                    {
                        // Floors are walked in list order; every floor after the hole's own is
                        // cast against, shifted by that floor's 2D root position.
                        blocked = true;
                    }
                    else if (blocked)
                    {
                        Floor f = _obj.myFlat.floors[i];
                        hits = Physics.BoxCastAll(new Vector3(transform.position.x, 0, transform.position.z) + f.root2DObject.transform.position,
                        _obj.Size * 0.5f, -Vector3.up, transform.rotation, 1, 1 << LayerMask.NameToLayer("2DWalls"));

                        for (int ii = 0; ii < hits.Length; ii++)
                        {
                            POPObject hitpop = CUtility.GetPOPObject(hits[ii].transform.gameObject);
                            if (hitpop == null || !(hitpop is UFWallsPlan)) continue;
                            l.Add(hitpop);
                        }
                        // Stops at the first such floor whose TotalHeight is above the hole's top.
                        if (f.TotalHeight > top_over_floor) break;
                    }
                }
            }
        }
        return l;
    }
}
