/*
 * LightSetuper switches off a Light on its object and sets that light's culling mask to
 * URGui.mask3D. VRLight holds colour, intensity and render flags, plus VRayData text and a
 * VRayHash table. Its rectangle and sphere subclasses draw their shapes as editor gizmos, and on
 * Start each adds a LightSetuper by type name, so a Unity Light on the same object is off at run
 * time.
 */
using UnityEngine;
using System.Collections;

public class LightSetuper : MonoBehaviour
{
    void Start()
    {
        if (GetComponent<Light>() == null)
            return;
        GetComponent<Light>().enabled = false;
        GetComponent<Light>().cullingMask = URGui.mask3D;
    }
}

public class VRLight : MonoBehaviour
{
    public Color color = Color.white;
    public float intensity = 600.0f;

    /// <summary>
    /// The value -10000 marks "not read yet": the first read of SaveIntensity copies intensity, and
    /// later changes to intensity no longer show through it.
    /// </summary>
    float intens = -10000;
    public float SaveIntensity
    {
        get
        {
            if (intens < -1000f)
            {
                intens = intensity;
            }
            return intens;
        }
    }
    public bool invisible = true;
    public bool affectReflections = true;
    public bool affectSpecular = true;
    public string VRayData
    {
        get;
        set;
    }
    public System.Collections.Hashtable VRayHash {
        get;
        set;
    }

    /// <summary>
    /// VRayData starts empty, while VRayHash stays null until something sets it.
    /// </summary>
    public VRLight()
    {
        VRayData = "";
    }
}

public class VRLightRectangle : VRLight
{
    public float u_size = 1.0f;
    public float v_size = 1.0f;
    public bool noDecay = true;
    public bool double_sided = true;
    public bool isDisc = false;

    void OnDrawGizmos()
    {
        // The corners lie at ±u_size and ±v_size in local space, so the drawn rectangle is twice
        // each size; for example, u_size 1 spans 2 units. Both diagonals are drawn as well.
        Vector3 A = transform.TransformPoint(Vector3.right * u_size + Vector3.up * v_size);
        Vector3 B = transform.TransformPoint(Vector3.right * u_size - Vector3.up * v_size);
        Vector3 C = transform.TransformPoint(-Vector3.right * u_size - Vector3.up * v_size);
        Vector3 D = transform.TransformPoint(-Vector3.right * u_size + Vector3.up * v_size);
        Gizmos.color = color;
        Gizmos.DrawLine(A, B);
        Gizmos.DrawLine(B, C);
        Gizmos.DrawLine(C, D);
        Gizmos.DrawLine(D, A);
        Gizmos.DrawLine(A, C);
        Gizmos.DrawLine(B, D);
        // The forward line is intensity units long, 600 by default, and is mirrored backwards when
        // double_sided is set.
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * intensity);
        if (double_sided)
            Gizmos.DrawLine(transform.position, transform.position - transform.forward * intensity);
    }
    void Start()
    {
        gameObject.AddComponent(System.Type.GetType("LightSetuper"));
    }
}

public class VRLightSphere : VRLight
{
    public float radius = 0.03f;
    public int sphere_segments = 10;
    public int subdivs = 8;

    void OnDrawGizmos()
    {
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
    void Start()
    {
        gameObject.AddComponent(System.Type.GetType("LightSetuper"));
    }
}
