/*
 * First-person controller whose camera transform is a child of a Rigidbody body. On start a
 * coroutine flies the camera from the main camera's pose to a point 0.7 above the parent over
 * about one second, and Update ignores input until that finishes. Update handles look and jump
 * input and stores walk axes in accelZ and accelX. FixedUpdate turns those axes into a
 * MovePosition on the parent's Rigidbody along the camera's flattened forward and right vectors.
 * An OnGUI toggle switches between mouse look and key look.
 */
using System.Collections;
using UnityEngine;

public class FPWalker : MonoBehaviour
{
    public float keySensitivityWalk;
    public float keySensitivityLook;
    public float sensitivityX;
    public float sensitivityY;
    public float minX;
    public float maxX;
    public float minY;
    public float maxY;
    public float speedWalk = 4f;
    public float jumpPower = 100f;
    public bool mouseLook;

    private Transform tParent;
    private Transform tTransform;

    private bool animating;
    private float coef;
    private Rigidbody tRigidbody;//与角色Collider绑定

    private void Awake()
    {
        tTransform = transform;
        tParent = tTransform.parent;
        // The Rigidbody lives on the parent, so moving it carries the camera along.
        tRigidbody = tParent.GetComponent<Rigidbody>();
    }

    void Start()
    {
        animating = true;
        StartCoroutine(AnimateCamera());
    }

    IEnumerator AnimateCamera()
    {
        GameObject mainCam = GameObject.FindGameObjectWithTag("MainCamera");
        // Without a main camera the fly-in is skipped and input is accepted at once.
        if (mainCam == null)
        {
            animating = false;
            yield break;
        }
        {
            tTransform.position = mainCam.transform.position;
            transform.transform.rotation = mainCam.transform.rotation;

            while (coef <= 1)
            {
                // coef grows by frame time from 0 until it passes 1, so the blend lasts about one
                // second. Each frame restarts the lerp from the main camera's current pose.
                tTransform.position = Vector3.Lerp(mainCam.transform.position, tParent.position + (Vector3.up * 0.7f), coef);
                transform.transform.rotation = Quaternion.Lerp(mainCam.transform.rotation, tParent.rotation, coef);
                coef += Time.deltaTime;

                yield return null;
            }

            animating = false;
        }
    }

    float accelZ;
    float accelX;

    void Update()
    {
        if (animating)
        {
            return;
        }

        if (tTransform == null || tParent == null || GLobalUI.FocusInInputField) return;

        if (mouseLook) { MouseLook(); } else { KeyLook(); }
        if (InputVCR.handler.GetButtonDown("Jump")) { Jump(); }
    }

    void FixedUpdate()
    {
        // Both axes are flattened to the ground plane and renormalised so that looking up or down
        // does not slow walking; forward (0, 0.6, 0.8) becomes (0, 0, 1). Looking straight up
        // leaves a zero vector, which gives no forward motion.
        Vector3 forward = new Vector3(tTransform.forward.x, 0, tTransform.forward.z).normalized;
        Vector3 strafe = new Vector3(tTransform.right.x, 0, tTransform.right.z).normalized;

       // At full input, speedWalk 4 and a 0.02 s step move the body 0.08 units per step.
       tRigidbody.MovePosition( tParent.transform.position +
            (forward * Time.fixedDeltaTime * speedWalk * accelZ) +
            (strafe * Time.fixedDeltaTime * speedWalk * accelX));
    }

    void Jump()
    {
        // Acceleration mode ignores mass, so one call adds jumpPower · fixedDeltaTime to the
        // velocity: 2 units/s at 100 and 0.02 s.
        tRigidbody.AddForce(Vector3.up * jumpPower, ForceMode.Acceleration);
    }

    void KeyLook()
    {
        // Key look yaws around the local up axis and writes only accelZ, so accelX keeps whatever
        // mouse mode last stored.
        accelZ = InputVCR.handler.GetAxis("Vertical");
        tTransform.Rotate(Vector3.up, keySensitivityLook * InputVCR.handler.GetAxis("Horizontal"));
    }

    void MouseLook()
    {
        accelZ = InputVCR.handler.GetAxis("Vertical");
        accelX = InputVCR.handler.GetAxis("Horizontal");

        // Mouse X yaws around local up, and Mouse Y pitches around the negated right axis in world
        // space; both use keySensitivityLook.
        tTransform.Rotate(Vector3.up, keySensitivityLook * InputVCR.handler.GetAxis("Mouse X"));
        tTransform.Rotate(-tTransform.right, keySensitivityLook * InputVCR.handler.GetAxis("Mouse Y"), Space.World);
    }

    void OnGUI()
    {
        // The toggle sits 190 pixels left of screen centre and 20 pixels above the bottom edge.
        mouseLook = GUI.Toggle(new Rect(Screen.width * 0.5f - 190, Screen.height - 20, 100, 18), mouseLook, "Mouse Look");
    }
}
