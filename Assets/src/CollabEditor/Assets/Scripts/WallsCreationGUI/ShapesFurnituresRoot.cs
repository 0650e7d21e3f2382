/*
 * Carries a settable Transform reference to a target wall.
 */
using UnityEngine;

public class ShapesFurnituresRoot : MonoBehaviour {
    public Transform TargetWallTransform { get; set; }
}
