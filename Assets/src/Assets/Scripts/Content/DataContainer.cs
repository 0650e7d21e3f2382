/*
 * Component that stores object references, a data string and a setuped lot string on a GameObject.
 */
using UnityEngine;

public class DataContainer : MonoBehaviour
{
    public GameObject[] refs;
    public string data = string.Empty;
    public string setupedLot = string.Empty;
}
