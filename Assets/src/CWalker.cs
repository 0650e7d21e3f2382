/*
 * Moves the object across the world each frame, taking input from keyboard and joystick axes and
 * from forward/backward events raised by the URGui handler. It sets the transform directly instead
 * of using physics. On wake it removes any Rigidbody and CapsuleCollider, and when the static
 * isCollidy flag is false it also drops the object to height zero. OnEnable and OnDisable
 * subscribe and unsubscribe the same two handlers. A GUI press stores a one-frame value in
 * moveByGUI, which LateUpdate adds to the vertical axis and then clears.
 */
using UnityEngine;

public class CWalker : MonoBehaviour
{
    /// <summary>
    /// Static, so clearing it stops movement for every instance at once.
    /// </summary>
    public static bool Active = true;

    /// <summary>
    /// Holds the instance that woke most recently; Awake reads the capsule collider through it.
    /// </summary>
    static CWalker instance;

    static bool _isCollidy = true;
    public static bool isCollidy
    {
        get { return _isCollidy; }
        set
        {
            _isCollidy = value;
        }
    }

    void Awake()
    {
        instance = this;

        tRigidbody = GetComponent<Rigidbody>();
        if (tRigidbody != null)
        {
            tRigidbody.isKinematic = !_isCollidy;
            // Destroy is deferred by Unity until the end of the frame, so the component is only
            // removed after Awake returns.
            Destroy(tRigidbody);
        }

        CapsuleCollider cc = instance.GetComponent<CapsuleCollider>();
        if (cc != null)
        {
            cc.isTrigger = !_isCollidy;
            Destroy(cc);
        }

        // Only the height is flattened, and only when collisions are off: (3, 1.7, 5) becomes (3,
        // 0, 5).
        if (!_isCollidy) { transform.position = new Vector3(transform.position.x, 0f, transform.position.z); }
    }

    void OnEnable()
    {
        // If the handler does not exist yet when the component enables, no GUI events are hooked
        // for this enable.
        if (URGui.handler != null)
        {
            URGui.handler.OnMoveForward += MoveForward;
            URGui.handler.OnMoveBackward += MoveBackward;
        }
    }

    void OnDisable()
    {
        if (URGui.handler != null)
        {
            URGui.handler.OnMoveForward -= MoveForward;
            URGui.handler.OnMoveBackward -= MoveBackward;
        }
    }

    public float speed = 6.0f;
    public float maxVelocityChange = 10.0f;
    public float jumpSpeed = 8.0f;
    public float gravity = 20.0f;
    Vector3 moveDirection = Vector3.zero;
    bool grounded = true;
    bool canJump = true;

    private Rigidbody tRigidbody;

    void LateUpdate()
    {
        // Movement is skipped while globally inactive, while an input field has focus, or while
        // the pointer is over the HTML interface.
        if (!Active || GLobalUI.FocusInInputField || GLobalUI.PointerOnHTMLInterface)
        {
            return;
        }

        // Builds a local-space velocity with x from the strafe axis and z from the vertical axis
        // plus joystick axis 6 plus the GUI value. Holding forward (1) while a GUI forward press
        // arrives (1) gives z = 2, which is 12 units per second at speed 6.
        Vector3 targetVelocity = new Vector3(InputVCR.handler.GetAxis("HorizontalStraght"), 0f,
            InputVCR.handler.GetAxis("Vertical") + InputVCR.handler.GetAxis("JoistickAxis6") + moveByGUI);
        targetVelocity = transform.TransformDirection(targetVelocity);
        targetVelocity *= speed;

        // Cleared here, so one GUI event moves the object for one frame only.
        moveByGUI = 0f;

        // Multiplying by deltaTime keeps the speed frame-rate independent; Space.World is used
        // because the vector was already turned into world space.
        transform.Translate(targetVelocity * Time.deltaTime, Space.World);
    }

    void OnCollisionStay()
    {
        grounded = true;
    }

    float moveByGUI = 0f;
    void MoveByGUI(float _dir)
    {
        moveByGUI = _dir;
    }

    float CalculateJumpVerticalSpeed()
    {
        // From v² = 2gh with jumpSpeed as the height: the defaults 8 and 20 give sqrt(320) ≈ 17.9.
        return Mathf.Sqrt(2 * jumpSpeed * gravity);
    }

    void Moving(float valY)
    {
        // Direction is taken in local space from the horizontal axis and the given forward sign,
        // then rotated into world space and scaled by speed.
        moveDirection = new Vector3(InputVCR.handler.GetAxis("Horizontal"), 0f, valY);
        moveDirection = transform.TransformDirection(moveDirection);
        moveDirection *= speed;
    }

    void MoveBackward()
    {
        // While the wall GUI is showing, GUI move events are ignored.
        if (UGlobalParameters.showingWallGUI)
        {
            return;
        }

        Moving(-1f);
        MoveByGUI(-1f);
    }

    void MoveForward()
    {
        if (UGlobalParameters.showingWallGUI)
        {
            return;
        }

        Moving(1f);
        MoveByGUI(1f);
    }
}
