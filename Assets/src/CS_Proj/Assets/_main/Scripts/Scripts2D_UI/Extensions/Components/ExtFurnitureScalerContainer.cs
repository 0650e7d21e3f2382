/*
 * Holds scaling flags for the inspector, and on Awake adds the component type named
 * FurnitureScaler, looked up by name.
 */
using UnityEngine;

public class ExtFurnitureScalerContainer : MonoBehaviour
{
    public bool scaleUV;
    public bool addWorldSpaceUVMap;
    public bool setV_Z;
    public bool isDuplicatable;
    public bool isUnscalable;

    private void Awake()
    {
        gameObject.AddComponent(System.Type.GetType("FurnitureScaler"));
    }
}
