/*
 * Requires a Camera on its object and only logs a message on Awake.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PerspectiveSwitcher : MonoBehaviour
{
    private void Awake()
    {
        Debug.Log("Destroy ME!!!");
    }
}
