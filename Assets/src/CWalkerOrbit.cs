/*
 * Moves the object through its Rigidbody in the physics step. It steers velocity toward an
 * input-derived target, applies its own gravity and allows a jump. The URGui forward/backward
 * events feed a one-step value into the vertical axis. Ground contact is tracked by clearing
 * grounded at the end of each FixedUpdate and letting OnCollisionStay set it again, so input only
 * applies on steps that follow a contact. A Rigidbody on the object and a non-null URGui handler
 * at enable time are required.
 */
using UnityEngine;

public class CWalkerOrbit : MonoBehaviour
{
    void OnEnable()
    {
        URGui.handler.OnMoveForward += MoveForward;
        URGui.handler.OnMoveBackward += MoveBackward;
    }

    void Awake()
    {
        tRigidbody = GetComponent<Rigidbody>();
    }

    void OnDisable()
    {
        URGui.handler.OnMoveForward -= MoveForward;
        URGui.handler.OnMoveBackward -= MoveBackward;
    }

    public float speed = 6.0f;
    public float maxVelocityChange = 10.0f;
    public float jumpSpeed = 8.0f;
    public float gravity = 20.0f;
    Vector3 moveDirection = Vector3.zero;
    bool grounded = true;
    bool canJump = true;

    private Rigidbody tRigidbody;

    void FixedUpdate()
    {
        if (grounded)
        {
            Vector3 targetVelocity = new Vector3(InputVCR.handler.GetAxis("HorizontalStraght"), 0, InputVCR.handler.GetAxis("Vertical") + InputVCR.handler.GetAxis("JoistickAxis6") + moveByGUI);
            targetVelocity = transform.TransformDirection(targetVelocity);
            targetVelocity *= speed;

            // This is only cleared inside the grounded branch, so a GUI press received while
            // airborne is kept until the next grounded step.
            moveByGUI = 0;

            // The needed change is clamped on x and z to ±maxVelocityChange per step, and y is
            // zeroed so steering never alters vertical motion. For example, a target x of 6
            // against a current x of -8 needs 14, which is clamped to 10.
            Vector3 velocity = tRigidbody.velocity;
            Vector3 velocityChange = (targetVelocity - velocity);
            velocityChange.x = Mathf.Clamp(velocityChange.x, -maxVelocityChange, maxVelocityChange);
            velocityChange.z = Mathf.Clamp(velocityChange.z, -maxVelocityChange, maxVelocityChange);
            velocityChange.y = 0;
            tRigidbody.AddForce(velocityChange, ForceMode.VelocityChange);

            if (canJump && InputVCR.handler.GetButton("Jump"))
            {
                // Only the vertical component is replaced and horizontal velocity is kept; the
                // defaults give sqrt(2 · 8 · 20) ≈ 17.9.
                tRigidbody.velocity = new Vector3(velocity.x, CalculateJumpVerticalSpeed(), velocity.z);
            }
        }

        // Gravity is applied as a force proportional to mass, so the resulting acceleration equals
        // gravity whatever the mass. It runs on every step, grounded or not.
        tRigidbody.AddForce(new Vector3(0, -gravity * tRigidbody.mass, 0));
        // Set back to true by OnCollisionStay, which Unity calls after this step's physics
        // simulation.
        grounded = false;
    }

    void OnCollisionStay()
    {
        grounded = true;
    }

    float moveByGUI = 0;
    void MoveByGUI(float _dir)
    {
        moveByGUI = _dir;
    }

    float CalculateJumpVerticalSpeed()
    {
        return Mathf.Sqrt(2 * jumpSpeed * gravity);
    }

    void Moving(float valY)
    {
        moveDirection = new Vector3(InputVCR.handler.GetAxis("Horizontal"), 0f, valY);
        moveDirection = transform.TransformDirection(moveDirection);
        moveDirection *= speed;
    }

    void MoveBackward()
    {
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
