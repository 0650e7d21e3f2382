/*
 * Passes each entering trigger collider, with cols, to FUtilities.AddIfNotContains, and removes
 * each exiting collider from cols.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollisionDetector : MonoBehaviour
{
    public List<Collider> cols = new List<Collider>();

    private void OnTriggerEnter(Collider col)
    {
        FUtilities.AddIfNotContains(cols, col);
    }

    private void OnTriggerExit(Collider c)
    {
        cols.Remove(c);
    }
}
