// Stand-in for the DragRigidBody script (Standard Assets' mouse dragging of rigidbodies, extended with a "sick" physics mode):
// it keeps whether that mode was started and the root object the app restores afterwards.
using UnityEngine;

public class DragRigidBody : MonoBehaviour
{
    public static bool sickStarted;

    public static DragRigidBody handler;

    public GameObject _root;

    void Awake()
    {
        handler = this;
    }

    public void StartSick()
    {
        handler = this;
        sickStarted = true;
    }
}
