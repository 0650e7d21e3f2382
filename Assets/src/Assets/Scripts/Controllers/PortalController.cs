/*
 * Draws a curved aiming arc from the director object every frame. While teleport display is on, it
 * places a target marker where the arc first hits a surface in mask, and blocks the target when a
 * blocking surface is hit first or overlaps it. Moving shifts the camera rig so that the camera
 * lands over the target, then notifies OnMove subscribers. The most recently awakened instance
 * serves the static move calls.
 */
using UnityEngine;

public class PortalController : MonoBehaviour
{
    public float velocity = 2f;
    public float gravity = -0.4f;
    public float maxDistance = 1000f;
    public LayerMask mask;
    public LayerMask blockingMask;
    public GameObject goTeleport;
    public GameObject goCameraControl;
    public GameObject goDirector;
    public GameObject goCamera;
    public Color lineColor;
    public Color blockedLineColor;
    public LineRenderer lr;
    private Transform directorTransform;
    public static System.Action<Vector3> OnMove;
    private static PortalController handler;

    private Vector3 up = Vector3.up;
    private bool showTeleport;
    private Vector3[] displayPoints;
    private bool blockTeleport = default;

    void Awake()
    {
        directorTransform = goDirector.transform;
        handler = this;
    }

    public void OnShowTeleport()
    {
        showTeleport = true;
        lr.gameObject.SetActive(true);
    }

    public void OnMoveToTeleport()
    {
        showTeleport = false;
        lr.gameObject.SetActive(false);
        // The move happens only if DrawTeleport left the marker active, meaning it found an
        // unblocked floor hit.
        if (!goTeleport.activeSelf) return;
        MoveTo(goTeleport.transform.position);
        goTeleport.SetActive(false);
    }

    private void MoveTo(Vector3 pos)
    {
        // The camera's local X/Z offset is subtracted so the camera, not the rig root, ends up
        // over pos. For example, a camera at local (0.3, 1.6, -0.2) and a target at (5, 0, 5) put
        // the rig at (4.7, 0, 5.2).
        var diff = goCamera.transform.localPosition;
        goCameraControl.transform.position = new Vector3(pos.x - diff.x, pos.y, pos.z - diff.z);
        if (OnMove != null)
            OnMove(pos);
    }

    private void RotateTo(Vector3 dir)
    {
        // Only the horizontal part of the camera's forward is compared with dir, and the rig turns
        // by the rotation between them.
        Vector3 currentDir = goCamera.transform.forward;
        currentDir.y = 0;
        currentDir.Normalize();
        Quaternion rot = Quaternion.FromToRotation(currentDir, dir);
        goCameraControl.transform.rotation *= rot;
    }

    public static void MoveToHeight(float h)
    {
        if (handler == null)
            return;
        var newpos = new Vector3(handler.goCamera.transform.position.x, h, handler.goCamera.transform.position.z);
        handler.MoveTo(newpos);
    }

    public static void MoveToPoint(Vector3 pos)
    {
        if (handler == null)
            return;
        handler.MoveTo(pos);
    }

    public static void MoveToPoint(Vector3 pos, Vector3 dir)
    {
        if (handler == null)
            return;
        handler.MoveTo(pos);
        handler.RotateTo(dir);
    }

    void Update()
    {
        // The arc is recomputed every frame, even while the teleport is hidden. The line color is
        // chosen after DrawTeleport decides whether the target is blocked.
        CalculatePoints(ref displayPoints);
        lr.positionCount = displayPoints.Length;
        lr.SetPositions(displayPoints);
        DrawTeleport();
        lr.startColor = lr.endColor = blockTeleport ? blockedLineColor : lineColor;
    }

    private void DrawTeleport()
    {
        // Each frame starts as blocked, so the line shows the blocked color unless a valid floor
        // hit is found.
        blockTeleport = true;
        if (!showTeleport)
            return;
        RaycastHit hit;
        // The arc is tested in about 20 segments; with 500 points the step is 25. Within a segment
        // the blocking mask is checked first, so a blocking hit in the same or an earlier segment
        // wins.
        int step = Mathf.Max(1, displayPoints.Length / 20);
        for (int i = 0; i < displayPoints.Length - step; i += step)
        {
            if (
                Physics.Raycast(new Ray(displayPoints[i], displayPoints[i + step] - displayPoints[i]), out hit,
                    (displayPoints[i + step] - displayPoints[i]).magnitude, (int) blockingMask))
            {
                goTeleport.transform.position = hit.point;
                goTeleport.SetActive(false);
                blockTeleport = true;
                break;
            }
            else
            {
                if (
                    Physics.Raycast(new Ray(displayPoints[i], displayPoints[i + step] - displayPoints[i]), out hit,
                        (displayPoints[i + step] - displayPoints[i]).magnitude, (int) mask))
                {
                    goTeleport.transform.position = hit.point;
                    blockTeleport = false;
                    if (goTeleport.activeSelf) break;
                    goTeleport.SetActive(true);
                    break;
                }
            }
        }

        // A sphere of radius 0.25, raised half a unit above the marker, rejects targets that
        // overlap blocking geometry even after a valid arc hit.
        var colliders = Physics.OverlapSphere(goTeleport.transform.position + Vector3.up * .5f, .25f,
            (int) blockingMask);
        if (colliders != null && colliders.Length > 0)
        {
            blockTeleport = true;
            goTeleport.SetActive(false);
        }
    }

    private void CalculatePoints(ref Vector3[] _displayPoints)
    {
        // The point count is maxDistance / velocity, so the defaults give 1000 / 2 = 500. Point i
        // is sampled at i times fixedDeltaTime, and gravity is the full coefficient of t squared.
        // With a 0.02 step the arc covers 10 seconds.
        int iterations = Mathf.RoundToInt(maxDistance / velocity);
        if (_displayPoints == null)
        {
            _displayPoints = new Vector3[iterations];
        }

        if (iterations != displayPoints.Length)
        {
            _displayPoints = new Vector3[iterations];
        }

        for (int i = 0; i < iterations; i++)
        {
            float t = i * Time.fixedDeltaTime;
            _displayPoints[i] = directorTransform.position + directorTransform.forward * velocity * t +
                                up * gravity * t * t;
        }
    }
}
