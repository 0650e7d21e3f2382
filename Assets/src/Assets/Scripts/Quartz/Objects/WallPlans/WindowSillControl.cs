/*
 * Holds a reference to a sill object and has no behaviour of its own.
 */
using UnityEngine;

public class WindowSillControl : MonoBehaviour {
    public GameObject sill;
}
