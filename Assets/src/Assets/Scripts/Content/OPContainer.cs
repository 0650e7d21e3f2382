/*
 * Every frame, redraws the linked OPObject in red at this transform using the shared GL line
 * material.
 */
using UnityEngine;

public class OPContainer : MonoBehaviour
{
    public OPObject opObject;
    Material mat;
    private void Awake()
    {
        mat = UGlobalParameters.GLLineMaterial;
    }

    void Update()
    {
        OPDrawer.Draw(opObject, mat, transform, transform.position, opObject.height, opObject.width, Color.red);
    }
}
