/*
 * MonoBehaviour holding Inspector-assigned references to a map camera and plane object.
 */
using UnityEngine;

public class MapManager : MonoBehaviour
{
    private static MapManager handler = null;

    public Camera mapCam;
    public GameObject plane;
}
