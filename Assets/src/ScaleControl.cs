/*
 * Sets this object's local scale to a supplied value on request.
 */
using UnityEngine;

public class ScaleControl : MonoBehaviour
{
    public void SetupScale(Vector3 scale)
    {
        transform.localScale = scale;
    }
}
