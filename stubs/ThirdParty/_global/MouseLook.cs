// Stand-in for Standard Assets' MouseLook script: turns its object with the mouse (yaw from "Mouse X", pitch from "Mouse Y")
// around the rotation it started from; the app can switch all of them off at once and turn one towards a target.
using System.Collections;
using UnityEngine;

public class MouseLook : MonoBehaviour
{
    public static bool Active = true;

    const float sensitivityX = 5f;
    const float sensitivityY = 5f;
    const float minimumY = -80f;
    const float maximumY = 80f;

    Quaternion startRotation = Quaternion.identity;
    float rotationX;
    float rotationY;

    void Start()
    {
        UpdateStartParams();
    }

    // Takes the current rotation as the one the mouse turns from.
    public void UpdateStartParams()
    {
        startRotation = transform.localRotation;
        rotationX = 0f;
        rotationY = 0f;
    }

    void Update()
    {
        if (!Active)
            return;
        rotationX += Input.GetAxis("Mouse X") * sensitivityX;
        rotationY = Mathf.Clamp(rotationY + Input.GetAxis("Mouse Y") * sensitivityY, minimumY, maximumY);
        transform.localRotation = startRotation * Quaternion.Euler(-rotationY, rotationX, 0f);
    }

    // Turns towards the target over half a second, then looks on from there.
    public IEnumerator LookAtIE(Transform target)
    {
        if (target == null)
            yield break;
        Quaternion from = transform.rotation;
        Vector3 direction = target.position - transform.position;
        if (direction.sqrMagnitude < 1e-8f)
            yield break;
        Quaternion to = Quaternion.LookRotation(direction.normalized, Vector3.up);
        const float duration = 0.5f;
        for (float t = 0f; t < duration; t += Mathf.Max(Time.deltaTime, 1f / 60f))
        {
            transform.rotation = Quaternion.Slerp(from, to, t / duration);
            yield return null;
        }
        transform.rotation = to;
        UpdateStartParams();
    }
}
