/*
 * Keeps a panel's hide-behind-collider component in step with the current 2D/3D view. Start checks
 * the polyline once to decide whether the panel lives in 3D, and only then does a coroutine poll
 * every corouineSecondsDelay seconds. While URGui.in3D is set, it enables the component and passes
 * it the polyline's end point; otherwise it disables it.
 */
using UnityEngine;
using System.Collections;

public class RouletteUIPanel : MonoBehaviour
{
    [SerializeField] private PolyLineControl polyLineControl;
    [SerializeField] private HideableBehindCollider thisHideableBehindCollider;

    [SerializeField] private float corouineSecondsDelay = 0.1f;

    private bool is3DRulette = false;

    void Awake()
    {
        if (!thisHideableBehindCollider)
        {
            thisHideableBehindCollider = GetComponent<HideableBehindCollider>();
        }
    }

    void Start()
    {
        // The dimension check must come first, because the coroutine exits at once while
        // is3DRulette is still false.
        CheckRuletteDimension();
        StartCoroutine(CoroutineUpdate());
    }

    private IEnumerator CoroutineUpdate()
    {
        //Started the object in the 3D space.
        while (true)
        {
            if (is3DRulette)
            {
                if (URGui.in3D)
                {
                    if (!thisHideableBehindCollider.enabled)
                    {
                        thisHideableBehindCollider.enabled = true;
                    }
                    // The polyline's last point is used, so Positions must hold at least one
                    // entry.
                    var fakePos = polyLineControl.Positions[polyLineControl.Positions.Length-1];
                    thisHideableBehindCollider.EnableUseFakePosition(fakePos);
                }
                else
                {
                    if (thisHideableBehindCollider.enabled)
                    {
                        thisHideableBehindCollider.enabled = false;
                    }
                }
            }
            else
            {
                // Only a panel that started in 2D reaches this, since nothing here changes
                // is3DRulette after Start.
                yield break;
            }
            yield return new WaitForSeconds(corouineSecondsDelay);
        }

    }

    private void CheckRuletteDimension()
    {
        //Started the ruler object in the 2D space.
        if (polyLineControl.is2D)
        {
            thisHideableBehindCollider.enabled = false;
            is3DRulette = false;
            return;
        }
        //Started the ruler object in the 3D space.
        is3DRulette = true;
    }
}
