/*
 * Uses physics raycasts to decide whether a camera's near clip plane sits inside or just behind
 * scene geometry, and whether a point counts as outdoors. The Camera and FSCamera overloads of
 * CameraNearObject reduce a camera to a position, a forward direction and a near clip distance,
 * then call the core overload. That overload casts one ray forward and one ray back toward the
 * camera, both against URGui.mask3D. CameraOutdoor checks for a room below the point and for a
 * floor at a suitable height.
 */
using UnityEngine;
using static PanoEnums;

public class CameraPosChecker
{
    static public bool CameraNearObject(Camera _c)
    {
        return CameraNearObject(_c.transform.position, _c.transform.forward, _c.nearClipPlane);
    }
    static public bool CameraNearObject(FSCamera _c)
    {
        // Uses the FSCamera's own near clip only when its clipping is enabled; otherwise it uses
        // the near clip of CCamera.current.
        float val = _c.clippingEnabled ? _c.nearClip : CCamera.current.nearClipPlane;
        return CameraNearObject(_c.position, Quaternion.Euler(_c.euler) * Vector3.forward, val);
    }
    const float goodPanoCamHeight = 1.5f;
    static public float distance = 5f;
    static public bool CameraNearObject(Vector3 _pos, Vector3 _forward, float _nearClip)
    {
        // The forward ray starts on the near clip plane rather than at the camera, and its nearest
        // hit becomes backSideHit.
        RaycastHit[] forwardHits = Physics.RaycastAll(new Ray(_pos + _forward * _nearClip, _forward), distance, URGui.mask3D);
        GameObject backSideHit = null;
        GameObject frontSideHit = null;
        float backSideDist = 0f;
        float frontSideDist = 0f;

        if (forwardHits.Length != 0)
        {
            RaycastHit min = forwardHits[0];
            for (int i = 0; i < forwardHits.Length; i++)
            {
                if (min.distance > forwardHits[i].distance)
                {
                    min = forwardHits[i];
                }
            }
            backSideDist = min.distance;
            backSideHit = min.collider.gameObject;
        }

        // The backward ray starts distance plus near clip ahead and runs back to the near clip
        // plane, so its farthest hit is the surface nearest that plane.
        RaycastHit[] backwardHits = Physics.RaycastAll(new Ray(_pos + _forward * (distance + _nearClip), -_forward), distance, URGui.mask3D);
        if (backwardHits.Length != 0)
        {
            RaycastHit max = backwardHits[0];
            for (int i = 0; i < backwardHits.Length; i++)
            {
                if (max.distance < backwardHits[i].distance)
                {
                    max = backwardHits[i];
                }
            }
            frontSideHit = max.collider.gameObject;
            // Turns the hit into a distance from the near clip plane: with distance 5, a backward
            // hit at 4.5 gives frontSideDist 0.5.
            frontSideDist = distance - max.distance;
        }

        if (frontSideHit != null)
        {
            // Backward hits on objects whose names contain ceil or fpwalkercs are ignored.
            if (frontSideHit.name.ToLower().Contains("ceil") || frontSideHit.name.ToLower().Contains("fpwalkercs"))
            {
                frontSideHit = null;
                frontSideDist = 0f;
            }
        }

        // This also covers the case where both rays miss, so no hits at all gives false.
        if(frontSideHit == backSideHit)
        {
            return false;
        }

        // Returns true when the backward ray found a surface and that surface is either the only
        // hit or nearer than the forward ray's first hit.
        if (frontSideHit != null)
        {
            if (backSideHit == null)
            {
                return true;
            }
            if (frontSideDist < backSideDist)
            {
                return true;
            }
        }
        
        return false;
    }

    static public bool CameraOutdoor(Flat flat, Vector3 pos)
    {
        if(Room.GetRoomUnderPoint(pos, 1000f) == null)
        {
            return true;
        }

        bool floorExist = false;

        foreach (Floor f in flat.floors)
        {
            float localY = f.root3DObject.transform.InverseTransformPoint(pos).y;
            // A floor counts only when the point lies between 0.5 and 2.5 units above it in that
            // floor's local space. A point with no room below within 1000 units, or with no such
            // floor, is outdoors.
            if (localY < 2.5f && localY > 0.5f)
            {
                floorExist = true;
                break;
            }
        }

        if (!floorExist)
        {
            return true;
        }
        
        return false;
    }
}
