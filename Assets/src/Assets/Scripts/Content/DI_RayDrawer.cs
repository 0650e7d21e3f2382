/*
 * Debug helper that spawns a new scene object drawing a ray's origin as a sphere and its segment
 * as a line, using editor gizmos.
 */
using UnityEngine;

public class DI_RayDrawer : MonoBehaviour
{
    public Vector3 orign;
    public Vector3 target;

    private void OnDrawGizmos()
    {
        Gizmos.DrawSphere(orign, 0.1f);
        Gizmos.DrawLine(orign, target);
    }

    public static void AddDrawer(Ray ray, float dist)
    {
        GameObject go = new GameObject("RayDrawer");
        var drawer = go.AddComponent<DI_RayDrawer>();
        drawer.orign = ray.origin;
        // The end point lies dist units from the origin along the ray, since Ray keeps its
        // direction normalized.
        drawer.target = ray.origin + ray.direction * dist;
    }
}
