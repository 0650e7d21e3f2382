/*
 * Component with two endpoint transforms; Unity adds the required LineRenderer alongside it.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LineDrawer : MonoBehaviour
{
    public Transform goFrom;
    public Transform goTo;
    LineRenderer lr;
}
