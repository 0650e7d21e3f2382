/*
 * Measures an object's clearance from the nearest side obstacle along the straight wall behind it,
 * and its height above what lies below it. It shows both as scaled numbers on two labels placed
 * flat against the wall. A coroutine started in OnEnable calls UpdateValues once per frame, shows
 * or hides the labels when measuring starts or stops succeeding, and moves and resizes them every
 * frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SizeFromToWallDrawer : MonoBehaviour
{
    private Vector3 ph1 = Vector3.zero;

    private Vector3 ph2 = Vector3.zero;

    private Vector3 pv1 = Vector3.zero;

    private Vector3 pv2 = Vector3.zero;

    private Vector3 wallNormal = Vector3.forward;

    private Vector3 pC = Vector3.zero;

    private Bounds bb;

    private Transform thisTransform;

    private float textHOut;

    private float textVOut;

    private GameObject goHSize;

    private GameObject goVSize;

    private Text txHSize;

    private Text txVSize;

    private bool instantiated;

    private bool UpdateValues()
    {
        bool result = false;
        thisTransform = base.transform;
        bb = FUtilities.GetBoundsOfHierarchy(base.gameObject, _includeDisabled: true);
        UFWallsPlan uFWallsPlan = null;
        wallNormal = Vector3.forward;
        Vector3 rayOrigin = thisTransform.position + thisTransform.forward * bb.center.z + thisTransform.right * bb.center.x + thisTransform.up * bb.center.y;
        pC = Vector3.zero;
        // The probe starts at the bounds centre and runs backwards no further than half the depth
        // plus 0.05, so only a wall touching the object's back counts.
        if (Physics.Raycast(rayOrigin, -thisTransform.forward, out var hitInfo, bb.size.z * 0.5f + 0.05f, 1 << LayerMask.NameToLayer("Wall3D")))
        {
            POPObjectPart component = hitInfo.collider.gameObject.GetComponent<POPObjectPart>();
            if (component != null && component.myPObject != null && component.myPObject is UFWallsPlan)
            {
                uFWallsPlan = (UFWallsPlan)component.myPObject;
            }
            wallNormal = hitInfo.normal;
            pC = hitInfo.point;
        }
        // There are no measurements without a hit on an uncurved UFWallsPlan.
        if (uFWallsPlan == null || uFWallsPlan.curve)
        {
            return false;
        }
        int maskForLayers = FUtilities.GetMaskForLayers("Wall3D", "Default", "3DMoveObjects", "floor");
        // Each side ray starts at the matching side edge, 0.01 in front of the back face, and
        // casts outward up to 100 units. A side that hits nothing keeps the sentinel distance
        // 100000.
        rayOrigin = thisTransform.position + thisTransform.forward * bb.center.z - thisTransform.forward * (bb.size.z * 0.5f - 0.01f) + thisTransform.right * bb.center.x - thisTransform.right * (bb.size.x * 0.5f) + thisTransform.up * bb.center.y;
        Vector3 leftPoint = pC - thisTransform.right * bb.size.x * 0.5f;
        float leftDistance = 100000f;
        if (Physics.Raycast(rayOrigin, -thisTransform.right, out hitInfo, 100f, maskForLayers))
        {
            leftPoint = hitInfo.point;
            leftDistance = Vector3.Magnitude(leftPoint - rayOrigin);
            result = true;
        }
        rayOrigin = thisTransform.position + thisTransform.forward * bb.center.z - thisTransform.forward * (bb.size.z * 0.5f - 0.01f) + thisTransform.right * bb.center.x + thisTransform.right * (bb.size.x * 0.5f) + thisTransform.up * bb.center.y;
        Vector3 rightPoint = pC + thisTransform.right * bb.size.x * 0.5f;
        float rightDistance = 100000f;
        if (Physics.Raycast(rayOrigin, thisTransform.right, out hitInfo, 100f, maskForLayers))
        {
            rightPoint = hitInfo.point;
            rightDistance = Vector3.Magnitude(rightPoint - rayOrigin);
            result = true;
        }
        textHOut = rightDistance;
        ph2 = rightPoint;
        // The shorter side wins, and on a tie the right side is kept. For example, left at 0.3 and
        // right at 0.8 give textHOut 0.3 with ph2 on the left hit.
        if (rightDistance > leftDistance)
        {
            textHOut = leftDistance;
            ph2 = leftPoint;
        }
        // ph1 is the object's edge on the chosen side: half the width from the wall hit point
        // toward ph2.
        ph1 = pC + Vector3.Normalize(ph2 - pC) * bb.size.x * 0.5f;
        if (!result)
        {
            // If neither side hits, the horizontal span collapses to a zero-length segment at pC.
            ph1 = (ph2 = pC);
            textHOut = 0f;
        }
        pv1 = pC - Vector3.up * bb.size.y * 0.5f;
        // The vertical probe goes down from the object's bottom at pC. If it misses, pv2 keeps the
        // value it had before.
        if (Physics.Raycast(pv1, -thisTransform.up, out hitInfo, 100f, maskForLayers))
        {
            pv2 = hitInfo.point;
        }
        textVOut = pv1.y - pv2.y;
        return true;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(pC, 0.01f);
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(pv1, 0.01f);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(ph1, 0.01f);
    }

    private void OnDestroy()
    {
        if (goHSize != null)
        {
            Object.Destroy(goHSize);
        }
        if (goVSize != null)
        {
            Object.Destroy(goVSize);
        }
    }

    private void OnDisable()
    {
        if (goHSize != null)
        {
            goHSize.SetActive(value: false);
        }
        if (goVSize != null)
        {
            goVSize.SetActive(value: false);
        }
    }

    private void OnEnable()
    {
        StartCoroutine(StartCount());
    }

    private IEnumerator StartCount()
    {
        bool showSizes = false;
        bool hasSizes = false;
        // Checking enabled ends the loop after the component is disabled. OnEnable starts a new
        // loop with showSizes false again.
        while (base.enabled)
        {
            yield return null;
            hasSizes = UpdateValues();
            if (hasSizes != showSizes)
            {
                showSizes = hasSizes;
                // The two labels are cloned from the size3d template only once, and later
                // visibility changes just toggle them.
                if (showSizes && !instantiated)
                {
                    goHSize = Object.Instantiate(UGlobalParameters.handler.size3d);
                    goVSize = Object.Instantiate(UGlobalParameters.handler.size3d);
                    goHSize.name = "SizeHorizontal";
                    goVSize.name = "SizeVertical";
                    goHSize.SetActive(value: true);
                    goVSize.SetActive(value: true);
                    goHSize.transform.SetParent(UGlobalParameters.handler.size3d.transform.parent, worldPositionStays: false);
                    goVSize.transform.SetParent(UGlobalParameters.handler.size3d.transform.parent, worldPositionStays: false);
                    txHSize = goHSize.GetComponentInChildren<Text>();
                    txVSize = goVSize.GetComponentInChildren<Text>();
                    instantiated = true;
                }
                if (instantiated)
                {
                    goHSize.SetActive(showSizes);
                    goVSize.SetActive(showSizes);
                }
            }
            if (!instantiated)
            {
                continue;
            }
            // Distances are scaled by 1000 for the text and by 100 for the bar width. For example,
            // 0.3 shows "300" on a bar 30 wide.
            txHSize.text = (textHOut * 1000f).ToString("f0");
            txVSize.text = (textVOut * 1000f).ToString("f0");
            // Each label sits at the midpoint of its segment, 0.002 off the wall along its normal.
            // The vertical label's up vector lies along the wall, which turns it to run upright.
            goHSize.transform.position = (ph1 + ph2) * 0.5f + wallNormal * 0.002f;
            goVSize.transform.position = (pv1 + pv2) * 0.5f + wallNormal * 0.002f;
            goHSize.transform.rotation = Quaternion.LookRotation(-wallNormal, Vector3.up);
            goVSize.transform.rotation = Quaternion.LookRotation(-wallNormal, -Vector3.Cross(wallNormal, Vector3.up));
            (goHSize.transform as RectTransform).sizeDelta = new Vector2(textHOut * 100f, 2f);
            (goVSize.transform as RectTransform).sizeDelta = new Vector2(textVOut * 100f, 2f);
        }
    }

    private void OnDeselectIn3D()
    {
        // Only this component is removed. Its OnDestroy then destroys both labels.
        Object.Destroy(this);
    }
}
