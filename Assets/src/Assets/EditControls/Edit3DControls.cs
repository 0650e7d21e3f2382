/*
 * Lets the user move, rotate or scale the object it sits on through an on-screen gizmo drawn with
 * immediate-mode GL and picked through invisible box colliders. Each frame Update calls the draw
 * method for the current mode, which sizes the three axis colliders to about 100 screen pixels and
 * queues a GL closure with GLDrawer. A left click then raycasts those colliders on the
 * "3DControls" layer and starts a drag coroutine for the hit axis. Each coroutine highlights its
 * axis yellow, turns the shared helper addGo into a wide flat collider on the "Additional" layer,
 * and turns mouse hits on it into transform changes until the button is released. The axis
 * objects, addGo and the colour fields are shared by all three modes, and OnGUI buttons pick the
 * mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Edit3DControls : MonoBehaviour
{
    /// <summary>
    /// Selects which gizmo Update draws and which drag coroutine a click on an axis collider
    /// starts; the OnGUI buttons change it through SwitchToMode.
    /// </summary>
    public Edite3DMode mode;
    /// <summary>
    /// Camera used to size and project the gizmo; Start falls back to CCamera.current when none is
    /// assigned. Click and drag raycasts use Camera.main instead.
    /// </summary>
    public Camera cam;

    /// <summary>
    /// Object whose pose places and orients the gizmo; Start replaces any assigned value with this
    /// component's own object, and the drag coroutines change this component's transform.
    /// </summary>
    public GameObject target;

    /// <summary>
    /// Picking colliders for the X, Y and Z handles, created once in PrepareControls and re-placed
    /// by every draw call; the coroutines tell the axes apart by comparing the hit object with
    /// these references.
    /// </summary>
    private GameObject goXAxis = null;
    private GameObject goYAxis = null;
    private GameObject goZAxis = null;
    /// <summary>
    /// Helper collider that each drag reshapes into a wide flat plane, so the mouse ray yields a 3D
    /// point to measure drag distance against.
    /// </summary>
    private GameObject addGo = null;

    /// <summary>
    /// Current handle colours, read by the queued GL closures; a drag sets its own axis to yellow
    /// and puts back this starting colour on release.
    /// </summary>
    Color colXAxis = Color.red;
    Color colYAxis = Color.green;
    Color colZAxis = Color.blue;

    /// <summary>
    /// Number of straight pieces in each rotate-mode ring and disc: 72 gives 2π/72, i.e. 5 degrees
    /// per segment.
    /// </summary>
    int countSegments = 72;

    // Use this for initialization
    void Start ()
	{
	    // Replaces any assigned target with this object before the colliders are built.
	    target = gameObject;
	    if (cam == null) cam = CCamera.current;

	    // Must run before the first Update, because the draw methods set the axis colliders'
	    // transforms without checking them for null.
	    PrepareControls();
	}
	
	// Update is called once per frame
	void Update ()
	{
	    // Drawing runs before the click test, and it is the draw methods that place and size the
	    // axis colliders, so a click is tested against colliders laid out for the current mode.
	    switch (mode)
	    {
            case Edite3DMode.Move: DrawMoveModeControls();
                break;
            case Edite3DMode.Rotate: DrawRotateModeControls();
                break;
            case Edite3DMode.Scale: DrawScaleModeControls();
                break;
        }

	    if (InputVCR.handler.GetMouseButtonDown(0))
	    {
	        RaycastHit hit;
	        // Only colliders on the "3DControls" layer count, out to 1000 units; the hit object
	        // decides the axis, and a click that hits nothing is ignored.
	        if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000.0f, (1 << LayerMask.NameToLayer("3DControls"))))
	        {
	            switch (mode)
	            {
                    case Edite3DMode.Move: OnChildrenMoveMouseDown(hit.collider.gameObject);
	                    break;
                    case Edite3DMode.Rotate: OnChildrenRotateMouseDown(hit.collider.gameObject);
	                    break;
                    case Edite3DMode.Scale: OnChildrenScaleMouseDown(hit.collider.gameObject);
	                    break;
                }
	        }
	    }
	}

    /// <summary>
    /// Immediate-mode buttons, one per mode; a press only changes the field, and the new gizmo
    /// reshapes the colliders on the next Update.
    /// </summary>
    void OnGUI()
    {
        if (GUILayout.Button("Move"))
        {
            SwitchToMode(Edite3DMode.Move);
        }
        if (GUILayout.Button("Rotate"))
        {
            SwitchToMode(Edite3DMode.Rotate);
        }
        if (GUILayout.Button("Scale"))
        {
            SwitchToMode(Edite3DMode.Scale);
        }
    }

    void SwitchToMode(Edite3DMode m)
    {
        mode = m;
    }

    /// <summary>
    /// The helpers are separate scene roots made with new GameObject and not children of this
    /// object, so they are destroyed here along with it.
    /// </summary>
    void OnDestroy()
    {
        Destroy(goXAxis);
        Destroy(goYAxis);
        Destroy(goZAxis);
        Destroy(addGo);
    }

    private void PrepareControls()
    {
        // Prevents a second set of helpers from being built if this is called again.
        if (goXAxis != null) return;

        goXAxis = new GameObject("xAxisCollider");
        // These sizes hold only until the first draw call, which resizes every axis collider.
        goXAxis.AddComponent<BoxCollider>().size = new Vector3(1, 0.1f, 0.1f);
        goXAxis.layer = LayerMask.NameToLayer("3DControls");

        goYAxis = new GameObject("yAxisCollider");
        goYAxis.AddComponent<BoxCollider>().size = new Vector3(0.1f, 1f, 0.1f);
        goYAxis.layer = LayerMask.NameToLayer("3DControls");

        goZAxis = new GameObject("zAxisCollider");
        goZAxis.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 1f);
        goZAxis.layer = LayerMask.NameToLayer("3DControls");

        // Unnamed helper that starts 1000 units below the origin with a default one-unit box; only
        // the drag coroutines give it a useful place, size and rotation.
        addGo = new GameObject();
        addGo.transform.position = -Vector3.up * 1000;
        addGo.AddComponent<BoxCollider>();
        addGo.layer = LayerMask.NameToLayer("Additional");
    }

    // DRAW CONTROLS IN MOVE MODE AND ADD COLLIDERS
    void DrawMoveModeControls()
    {
        // Returns without moving colliders or queuing a draw when there is nothing to follow or no
        // camera.
        if (target == null) return;
        if (target.transform == null) return;
        if (cam == null) return;

        // Straight-line distance from camera to target, used as the depth at which screen pixels
        // are turned into world units.
        float d = (cam.transform.position - target.transform.position).magnitude;

        // World length covered by 100 horizontal pixels at that depth, so the gizmo keeps about
        // the same on-screen size as the camera moves; e.g. if 100 pixels span 2 units there, size
        // is 2 and sWidth is 0.4.
        float size = (cam.ScreenToWorldPoint(new Vector3(100.0f, 0.0f, d)) -
                     cam.ScreenToWorldPoint(new Vector3(0.0f,  0.0f,  d))).magnitude;

        float sWidth = size * 0.2f;

        Vector3 center = target.transform.position;
        // Target axes scaled to the gizmo length; the .normalized calls below recover unit
        // directions from them.
        Vector3 forw = target.transform.forward * size;
        Vector3 right = target.transform.right * size;
        Vector3 up = target.transform.up * size;

        // Screen positions of the centre and each axis tip, with z cleared because the GL closure
        // draws in pixel coordinates.
        Vector3 pos1 = cam.WorldToScreenPoint(center);
        pos1.z = 0;
        Vector3 posxw = cam.WorldToScreenPoint(center + right);
        posxw.z = 0;
        Vector3 posyw = cam.WorldToScreenPoint(center + up);
        posyw.z = 0;
        Vector3 poszw = cam.WorldToScreenPoint(center + forw);
        poszw.z = 0;

        // Arrowhead corners: each sits sWidth short of the tip and half sWidth to either side
        // along one of the other two axes, so every axis gets two crossed triangles.
        Vector3 posxw1 = cam.WorldToScreenPoint(center + right.normalized * (size - sWidth) + up.normalized * sWidth * 0.5f);
        posxw1.z = 0;
        Vector3 posxw2 = cam.WorldToScreenPoint(center + right.normalized * (size - sWidth) - up.normalized * sWidth * 0.5f);
        posxw2.z = 0;
        Vector3 posxw3 = cam.WorldToScreenPoint(center + right.normalized * (size - sWidth) + forw.normalized * sWidth * 0.5f);
        posxw3.z = 0;
        Vector3 posxw4 = cam.WorldToScreenPoint(center + right.normalized * (size - sWidth) - forw.normalized * sWidth * 0.5f);
        posxw4.z = 0;

        Vector3 posyw1 = cam.WorldToScreenPoint(center + up.normalized * (size - sWidth) + right.normalized * sWidth * 0.5f);
        posyw1.z = 0;
        Vector3 posyw2 = cam.WorldToScreenPoint(center + up.normalized * (size - sWidth) - right.normalized * sWidth * 0.5f);
        posyw2.z = 0;
        Vector3 posyw3 = cam.WorldToScreenPoint(center + up.normalized * (size - sWidth) + forw.normalized * sWidth * 0.5f);
        posyw3.z = 0;
        Vector3 posyw4 = cam.WorldToScreenPoint(center + up.normalized * (size - sWidth) - forw.normalized * sWidth * 0.5f);
        posyw4.z = 0;

        Vector3 poszw1 = cam.WorldToScreenPoint(center + forw.normalized * (size - sWidth) + right.normalized * sWidth * 0.5f);
        poszw1.z = 0;
        Vector3 poszw2 = cam.WorldToScreenPoint(center + forw.normalized * (size - sWidth) - right.normalized * sWidth * 0.5f);
        poszw2.z = 0;
        Vector3 poszw3 = cam.WorldToScreenPoint(center + forw.normalized * (size - sWidth) + up.normalized * sWidth * 0.5f);
        poszw3.z = 0;
        Vector3 poszw4 = cam.WorldToScreenPoint(center + forw.normalized * (size - sWidth) - up.normalized * sWidth * 0.5f);
        poszw4.z = 0;

        // Box centred halfway along the axis, size long and sWidth thick, turned to the target's
        // rotation so its local axes line up with the target's; this is the shape a click must
        // hit.
        goXAxis.transform.position = center + right * 0.5f;
        goXAxis.GetComponent<BoxCollider>().size = new Vector3(size, sWidth, sWidth);
        goXAxis.transform.rotation = target.transform.rotation;
        goYAxis.transform.position = center + up * 0.5f;
        goYAxis.GetComponent<BoxCollider>().size = new Vector3(sWidth, size, sWidth);
        goYAxis.transform.rotation = target.transform.rotation;
        goZAxis.transform.position = center + forw * 0.5f;
        goZAxis.GetComponent<BoxCollider>().size = new Vector3(sWidth, sWidth, size);
        goZAxis.transform.rotation = target.transform.rotation;

        // The closure captures this frame's screen points but reads the colour fields through this
        // instance when it runs, so a drag highlight shows in it.
        GLDrawer.AddDrawer(() =>
        {
            // The pixel matrix maps the stored screen coordinates straight onto the full-screen
            // viewport.
            GL.LoadPixelMatrix();
            GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));

            // Three lines from the centre, one per axis, each given as a vertex pair.
            GL.Begin(GL.LINES);

            GL.Color(colXAxis);
            GL.Vertex(pos1);
            GL.Vertex(posxw);

            GL.Color(colYAxis);
            GL.Vertex(pos1);
            GL.Vertex(posyw);

            GL.Color(colZAxis);
            GL.Vertex(pos1);
            GL.Vertex(poszw);

            GL.End();
            
            // !!! BLOCKS
            GL.Begin(GL.TRIANGLES);

            // Two triangles per axis, each from the tip to a pair of opposite base corners.
            GL.Color(colXAxis);
            GL.Vertex(posxw);
            GL.Vertex(posxw1);
            GL.Vertex(posxw2);

            GL.Vertex(posxw);
            GL.Vertex(posxw3);
            GL.Vertex(posxw4);

            GL.Color(colYAxis);
            GL.Vertex(posyw);
            GL.Vertex(posyw1);
            GL.Vertex(posyw2);

            GL.Vertex(posyw);
            GL.Vertex(posyw3);
            GL.Vertex(posyw4);

            GL.Color(colZAxis);
            GL.Vertex(poszw);
            GL.Vertex(poszw1);
            GL.Vertex(poszw2);

            GL.Vertex(poszw);
            GL.Vertex(poszw3);
            GL.Vertex(poszw4);

            GL.End();
        });
    }

    void OnChildrenMoveMouseDown(GameObject go)
    {
        // StartCoroutine runs the body up to its first yield at once, so the highlight and drag
        // plane are set in the click frame.
        StartCoroutine(IEMoveByAxis(go));
    }

    /// <summary>
    /// Drags the object along one of the target's axes while the left button is held, by casting
    /// the mouse ray onto a plane through that axis.
    /// </summary>
    IEnumerator IEMoveByAxis(GameObject go)
    {
        // Cleared for the whole drag and set back once the button is released.
        GLobalUI.enableGlobalUI = false;
        // Vector3.one is left only when the hit object is none of the three axis colliders.
        Vector3 direction = Vector3.one;
        if (go == goXAxis)
        {
            colXAxis = Color.yellow;
            direction = target.transform.right;
        }
        else if (go == goYAxis)
        {
            colYAxis = Color.yellow;
            direction = target.transform.up;
        }
        else if (go == goZAxis)
        {
            colZAxis = Color.yellow;
            direction = target.transform.forward;
        }
        // Builds a 1000 by 1000 plane, thin along its local y, through the X handle's position.
        // LookRotation points its local z along the drag axis and its local y toward the camera,
        // so the plane contains the axis and faces the viewer as far as it can.
        addGo.transform.position = goXAxis.transform.position;
        addGo.GetComponent<BoxCollider>().size = new Vector3(1000.0f, 0.001f, 1000.0f);
        addGo.transform.rotation = Quaternion.LookRotation(direction,
            (Camera.main.transform.position - target.transform.position).normalized);

        Vector3 bPoint = Vector3.zero;
        bool bPointSetuped = false;
        // Yields before each raycast, so the first ray is cast on the frame after the click; the
        // loop ends on the first frame the button is no longer held.
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000.0f, (1 << LayerMask.NameToLayer("Additional"))))
            {
                // The first hit on the plane only sets the reference point; nothing moves on that
                // frame.
                if (!bPointSetuped)
                {
                    bPoint = hit.point;
                    bPointSetuped = true;
                }
                else
                {
                    Vector3 ePoint = hit.point;
                    // Only the part of the mouse delta along the axis is applied, in world space,
                    // to this component's own transform; the reference then advances so each frame
                    // adds just its own step. E.g. a delta of (3,4,0) along axis (1,0,0) moves the
                    // object 3 units in x.
                    transform.Translate(Vector3.Project(ePoint - bPoint, direction), Space.World);
                    bPoint = ePoint;
                }
            }
        }
        // Puts back the starting colour of the axis that was highlighted.
        if (go == goXAxis)
        {
            colXAxis = Color.red;
        }
        else if (go == goYAxis)
        {
            colYAxis = Color.green;
        }
        else if (go == goZAxis)
        {
            colZAxis = Color.blue;
        }
        GLobalUI.enableGlobalUI = true;
    }

    void OnChildrenRotateMouseDown(GameObject go)
    {
        StartCoroutine(IERotateByAxis(go));
    }

    /// <summary>
    /// Rotates the object about one of the target's axes while the left button is held, turning
    /// mouse travel on the drag plane into an angle.
    /// </summary>
    IEnumerator IERotateByAxis(GameObject go)
    {
        GLobalUI.enableGlobalUI = false;
        // Plane is 1000 by 1000 with zero thickness along its local z, set at the Z handle's
        // position, which rotate mode puts at the target's centre.
        addGo.transform.position = goZAxis.transform.position;
        addGo.GetComponent<BoxCollider>().size = new Vector3(1000.0f, 1000.0f, 0.0f);
        Vector3 iPoint = Vector3.zero;
        bool bPointSetuped = false;
        Vector3 axisDirection = Vector3.one;
        if (go == goXAxis)
        {
            colXAxis = Color.yellow;
            // The cross product of the view vector and the rotation axis is perpendicular to both,
            // and drag distance is measured along it.
            axisDirection = Vector3.Cross((cam.transform.position - target.transform.position), target.transform.right).normalized;
            // The plane's local z is the rotation axis, so the plane lies in the plane of that
            // axis's ring.
            addGo.transform.rotation = Quaternion.LookRotation(transform.right, target.transform.up);
        }
        else if (go == goYAxis)
        {
            colYAxis = Color.yellow;
            axisDirection = Vector3.Cross((cam.transform.position - target.transform.position), target.transform.up).normalized;
            addGo.transform.rotation = Quaternion.LookRotation(transform.up, target.transform.forward);
        }
        else if (go == goZAxis)
        {
            colZAxis = Color.yellow;
            axisDirection = Vector3.Cross((cam.transform.position - target.transform.position), target.transform.forward).normalized;
            addGo.transform.rotation = Quaternion.LookRotation(transform.forward, target.transform.up);
        }

        // Starting rotation; every frame applies the whole angle to it again instead of adding to
        // the current rotation.
        Quaternion bQ = target.transform.rotation;
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000.0f, (1 << LayerMask.NameToLayer("Additional"))))
            {
                if (!bPointSetuped)
                {
                    // Unlike the move drag, this start point is kept for the whole drag, so the
                    // angle measures total travel since the first hit.
                    iPoint = hit.point;
                    bPointSetuped = true;
                }
                else
                {
                    Vector3 ePoint = hit.point;
                    // The signed distance along axisDirection is used directly as degrees,
                    // negated: dragging 30 units along axisDirection gives -30 degrees, 30 units
                    // the other way gives +30.
                    Vector3 axisDelta = Vector3.Project(ePoint - iPoint, axisDirection);
                    float signedAngle = -axisDelta.magnitude * Mathf.Sign(Vector3.Dot(axisDelta, axisDirection));
                    // A zero angle leaves the last applied rotation in place.
                    if (signedAngle != 0)
                    {                        
                        // Reset first, so the axis read below is the starting axis and the
                        // rotation is absolute, not accumulated.
                        transform.rotation = bQ;
                        if (go == goXAxis)
                        {
                            transform.Rotate(transform.right, signedAngle, Space.World);
                        }
                        else if (go == goYAxis)
                        {
                            transform.Rotate(transform.up, signedAngle, Space.World);
                        }
                        else if (go == goZAxis)
                        {
                            transform.Rotate(transform.forward, signedAngle, Space.World);
                        }
                    }
                }
            }
        }
        if (go == goXAxis)
        {
            colXAxis = Color.red;
        }
        else if (go == goYAxis)
        {
            colYAxis = Color.green;
        }
        else if (go == goZAxis)
        {
            colZAxis = Color.blue;
        }
        GLobalUI.enableGlobalUI = true;
    }

    /// <summary>
    /// Lays out the rotate gizmo: three rings of radius size/2 in the target's local planes, each
    /// with a see-through disc, and one flat box collider per ring.
    /// </summary>
    void DrawRotateModeControls()
    {
        if (target == null) return;
        if (target.transform == null) return;

        float d = (cam.transform.position - target.transform.position).magnitude;

        float size = (cam.ScreenToWorldPoint(new Vector3(100.0f, 0.0f, d)) -
                     cam.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, d))).magnitude;

        // Collider thickness is a tenth of size and ring radius is half of size, so a size by size
        // box reaches exactly to the ring.
        float sWidth = size * 0.1f;
        float halfSizeEl = size*0.5f;
        float radius = halfSizeEl;

        Vector3 tPos = target.transform.position;
        Vector3 forw = target.transform.forward * size;
        Vector3 right = target.transform.right * size;
        Vector3 up = target.transform.up * size;

        Vector3 pos1 = cam.WorldToScreenPoint(tPos);
        pos1.z = 0;
        Vector3 posxw = cam.WorldToScreenPoint(tPos + right);
        posxw.z = 0;
        Vector3 posyw = cam.WorldToScreenPoint(tPos + up);
        posyw.z = 0;
        Vector3 poszw = cam.WorldToScreenPoint(tPos + forw);
        poszw.z = 0;

        // All three colliders sit at the centre, each a size by size slab thin along its own axis
        // so it covers its ring's disc; where slabs overlap, the raycast reports the nearest one
        // hit.
        goXAxis.transform.position = tPos;
        goXAxis.GetComponent<BoxCollider>().size = new Vector3(sWidth, size, size);
        goXAxis.transform.rotation = target.transform.rotation;
        goYAxis.transform.position = tPos;
        goYAxis.GetComponent<BoxCollider>().size = new Vector3(size, sWidth, size);
        goYAxis.transform.rotation = target.transform.rotation;
        goZAxis.transform.position = tPos;
        goZAxis.GetComponent<BoxCollider>().size = new Vector3(size, size, sWidth);
        goZAxis.transform.rotation = target.transform.rotation;

        // The circle helpers project points as they run and read the target's axes then, while
        // tPos and radius are captured from this frame.
        GLDrawer.AddDrawer(() =>
        {
            GL.LoadPixelMatrix();
            GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));

            GL.Begin(GL.LINES);

            GL.Color(colXAxis);
            // The X ring lies in the up/forward plane, Y in right/forward and Z in up/right, so
            // each ring is perpendicular to its axis.
            DrawCircle(radius, target.transform.up, target.transform.forward, tPos);

            GL.Color(colYAxis);
            DrawCircle(radius, target.transform.right, target.transform.forward, tPos);

            GL.Color(colZAxis);
            DrawCircle(radius, target.transform.up, target.transform.right, tPos);

            GL.End();

            // The discs reuse the ring colours at half alpha.
            float opacity = 0.5f;
            GL.Begin(GL.TRIANGLES);

            GL.Color(new Color(colXAxis.r, colXAxis.g, colXAxis.b, opacity));
            DrawRound(radius, target.transform.up, target.transform.forward, tPos);

            GL.Color(new Color(colYAxis.r, colYAxis.g, colYAxis.b, opacity));
            DrawRound(radius, target.transform.right, target.transform.forward, tPos);

            GL.Color(new Color(colZAxis.r, colZAxis.g, colZAxis.b, opacity));
            DrawRound(radius, target.transform.up, target.transform.right, tPos);

            GL.End();
        });
    }

    /// <summary>
    /// Emits countSegments segments as vertex pairs, so it must be called between
    /// GL.Begin(GL.LINES) and GL.End. Point i is tPos + radius·(cos a·xShift + sin a·yShift) with a
    /// = 2πi/countSegments, projected to the screen; depth is kept but negated and scaled by 0.1
    /// rather than cleared as for the axis lines.
    /// </summary>
    void DrawCircle(float radius, Vector3 xShift, Vector3 yShift, Vector3 tPos)
    {
         for (int i = 0; i < countSegments; i++)
         {
             float x = 2 * Mathf.PI * i / countSegments;
             float xn = 2 * Mathf.PI * (i + 1) / countSegments;

             Vector3 v1 = cam.WorldToScreenPoint(tPos + Mathf.Sin(x) * radius * yShift + Mathf.Cos(x) * radius * xShift);
             v1.z *= -0.1f;
             Vector3 v2 = cam.WorldToScreenPoint(tPos + Mathf.Sin(xn) * radius * yShift + Mathf.Cos(xn) * radius * xShift);
             v2.z *= -0.1f;

             GL.Vertex(v1);
             GL.Vertex(v2);
         }
    }

    /// <summary>
    /// Uses the same rim points as DrawCircle but emits a fan of countSegments triangles around the
    /// projected centre, so it must be called inside GL.TRIANGLES.
    /// </summary>
    void DrawRound(float radius, Vector3 xShift, Vector3 yShift, Vector3 tPos)
    {
        Vector3 c = cam.WorldToScreenPoint(tPos);
        c.z *= -0.1f;

        for (int i = 0; i < countSegments; i++)
        {
            float x = 2 * Mathf.PI * i / countSegments;
            float xn = 2 * Mathf.PI * (i + 1) / countSegments;

            Vector3 v1 = cam.WorldToScreenPoint(tPos + Mathf.Sin(x) * radius * yShift + Mathf.Cos(x) * radius * xShift);
            v1.z *= -0.1f;
            Vector3 v2 = cam.WorldToScreenPoint(tPos + Mathf.Sin(xn) * radius * yShift + Mathf.Cos(xn) * radius * xShift);
            v2.z *= -0.1f;

            GL.Vertex(v1);
            GL.Vertex(c);
            GL.Vertex(v2);
        }
    }


    void OnChildrenScaleMouseDown(GameObject go)
    {
        StartCoroutine(IEScaleByAxis(go));
    }

    /// <summary>
    /// Scales the dragged axis in proportion to how far the mouse's hit on the drag plane lies from
    /// the target's centre along that axis.
    /// </summary>
    IEnumerator IEScaleByAxis(GameObject go)
    {
        GLobalUI.enableGlobalUI = false;
        Vector3 direction = Vector3.one;
        if (go == goXAxis)
        {
            colXAxis = Color.yellow;
            direction = target.transform.right;
        }
        else if (go == goYAxis)
        {
            colYAxis = Color.yellow;
            direction = target.transform.up;
        }
        else if (go == goZAxis)
        {
            colZAxis = Color.yellow;
            direction = target.transform.forward;
        }
        // The same camera-facing plane through the X handle as in the move drag.
        addGo.transform.position = goXAxis.transform.position;
        addGo.GetComponent<BoxCollider>().size = new Vector3(1000.0f, 0.001f, 1000.0f);
        addGo.transform.rotation = Quaternion.LookRotation(direction,
            (Camera.main.transform.position - target.transform.position).normalized);

        Vector3 bPoint = Vector3.zero;
        bool bPointSetuped = false;
        float bScale = 1.0f;
        float bXScale = 1.0f;
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000.0f, (1 << LayerMask.NameToLayer("Additional"))))
            {
                if (!bPointSetuped)
                {
                    bPoint = hit.point;
                    // The reference is the unsigned distance from the target's centre to the first
                    // hit, measured along the axis, together with that axis's scale component at
                    // that moment.
                    bScale = Vector3.Project(bPoint - target.transform.position, direction).magnitude;
                    if (go == goXAxis)
                    {
                        bXScale = target.transform.localScale.x;
                    }
                    else if (go == goYAxis)
                    {
                        bXScale = target.transform.localScale.y;
                    }
                    else if (go == goZAxis)
                    {
                        bXScale = target.transform.localScale.z;
                    }
                    bPointSetuped = true;
                }
                else
                {
                    Vector3 ePoint = hit.point;
                    // New component = starting component × current distance / starting distance;
                    // e.g. grabbing 2 units out at scale 1 and dragging to 3 units out gives 1.5.
                    // Both distances are magnitudes, so the ratio is never negative.
                    float scale = Vector3.Project(ePoint - target.transform.position, direction).magnitude;
                    if (go == goXAxis)
                    {
                        // Only the dragged component changes; the other two are copied from the
                        // current local scale.
                        transform.localScale = new Vector3(bXScale * scale / bScale, target.transform.localScale.y, target.transform.localScale.z);
                    }
                    else if (go == goYAxis)
                    {
                        transform.localScale = new Vector3(transform.localScale.x, bXScale * scale / bScale, target.transform.localScale.z);
                    }
                    else if (go == goZAxis)
                    {
                        transform.localScale = new Vector3(transform.localScale.x, target.transform.localScale.y, bXScale * scale / bScale);
                    }
                }
            }
        }
        if (go == goXAxis)
        {
            colXAxis = Color.red;
        }
        else if (go == goYAxis)
        {
            colYAxis = Color.green;
        }
        else if (go == goZAxis)
        {
            colZAxis = Color.blue;
        }
        GLobalUI.enableGlobalUI = true;
    }

    /// <summary>
    /// Lays out the scale gizmo like the move gizmo, but with a thinner sWidth of size/10 and
    /// square end blocks in place of arrowheads.
    /// </summary>
    void DrawScaleModeControls()
    {
        if (target == null) return;
        if (target.transform == null) return;

        float d = (cam.transform.position - target.transform.position).magnitude;

        float size = (cam.ScreenToWorldPoint(new Vector3(100.0f, 0.0f, d)) -
                     cam.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, d))).magnitude;

        float sWidth = size * 0.1f;

        Vector3 center = target.transform.position;
        Vector3 forw = target.transform.forward * size;
        Vector3 right = target.transform.right * size;
        Vector3 up = target.transform.up * size;

        Vector3 pos1 = cam.WorldToScreenPoint(center);
        pos1.z = 0;
        Vector3 posxw = cam.WorldToScreenPoint(center + right);
        posxw.z = 0;
        Vector3 posyw = cam.WorldToScreenPoint(center + up);
        posyw.z = 0;
        Vector3 poszw = cam.WorldToScreenPoint(center + forw);
        poszw.z = 0;

        // Each axis end gets two squares running from size - sWidth to size along the axis and
        // sWidth wide across one other axis; the 1/2 and 3/4 points are inner corners and the
        // 11/21 and 31/41 points outer ones.
        Vector3 posxw1 = cam.WorldToScreenPoint(center + right.normalized * (size - sWidth) + up.normalized * sWidth * 0.5f);
        posxw1.z = 0;
        Vector3 posxw2 = cam.WorldToScreenPoint(center + right.normalized * (size - sWidth) - up.normalized * sWidth * 0.5f);
        posxw2.z = 0;
        Vector3 posxw11 = cam.WorldToScreenPoint(center + right.normalized * (size) + up.normalized * sWidth * 0.5f);
        posxw11.z = 0;
        Vector3 posxw21 = cam.WorldToScreenPoint(center + right.normalized * (size) - up.normalized * sWidth * 0.5f);
        posxw21.z = 0;

        Vector3 posxw3 = cam.WorldToScreenPoint(center + right.normalized * (size - sWidth) + forw.normalized * sWidth * 0.5f);
        posxw3.z = 0;
        Vector3 posxw4 = cam.WorldToScreenPoint(center + right.normalized * (size - sWidth) - forw.normalized * sWidth * 0.5f);
        posxw4.z = 0;
        Vector3 posxw31 = cam.WorldToScreenPoint(center + right.normalized * (size) + forw.normalized * sWidth * 0.5f);
        posxw31.z = 0;
        Vector3 posxw41 = cam.WorldToScreenPoint(center + right.normalized * (size) - forw.normalized * sWidth * 0.5f);
        posxw41.z = 0;

        Vector3 posyw1 = cam.WorldToScreenPoint(center + up.normalized * (size - sWidth) + right.normalized * sWidth * 0.5f);
        posyw1.z = 0;
        Vector3 posyw2 = cam.WorldToScreenPoint(center + up.normalized * (size - sWidth) - right.normalized * sWidth * 0.5f);
        posyw2.z = 0;
        Vector3 posyw11 = cam.WorldToScreenPoint(center + up.normalized * (size) + right.normalized * sWidth * 0.5f);
        posyw11.z = 0;
        Vector3 posyw21 = cam.WorldToScreenPoint(center + up.normalized * (size) - right.normalized * sWidth * 0.5f);
        posyw21.z = 0;

        Vector3 posyw3 = cam.WorldToScreenPoint(center + up.normalized * (size - sWidth) + forw.normalized * sWidth * 0.5f);
        posyw3.z = 0;
        Vector3 posyw4 = cam.WorldToScreenPoint(center + up.normalized * (size - sWidth) - forw.normalized * sWidth * 0.5f);
        posyw4.z = 0;
        Vector3 posyw31 = cam.WorldToScreenPoint(center + up.normalized * (size) + forw.normalized * sWidth * 0.5f);
        posyw31.z = 0;
        Vector3 posyw41 = cam.WorldToScreenPoint(center + up.normalized * (size) - forw.normalized * sWidth * 0.5f);
        posyw41.z = 0;

        Vector3 poszw1 = cam.WorldToScreenPoint(center + forw.normalized * (size - sWidth) + right.normalized * sWidth * 0.5f);
        poszw1.z = 0;
        Vector3 poszw2 = cam.WorldToScreenPoint(center + forw.normalized * (size - sWidth) - right.normalized * sWidth * 0.5f);
        poszw2.z = 0;
        Vector3 poszw11 = cam.WorldToScreenPoint(center + forw.normalized * (size) + right.normalized * sWidth * 0.5f);
        poszw11.z = 0;
        Vector3 poszw21 = cam.WorldToScreenPoint(center + forw.normalized * (size) - right.normalized * sWidth * 0.5f);
        poszw21.z = 0;

        Vector3 poszw3 = cam.WorldToScreenPoint(center + forw.normalized * (size - sWidth) + up.normalized * sWidth * 0.5f);
        poszw3.z = 0;
        Vector3 poszw4 = cam.WorldToScreenPoint(center + forw.normalized * (size - sWidth) - up.normalized * sWidth * 0.5f);
        poszw4.z = 0;
        Vector3 poszw31 = cam.WorldToScreenPoint(center + forw.normalized * (size) + up.normalized * sWidth * 0.5f);
        poszw31.z = 0;
        Vector3 poszw41 = cam.WorldToScreenPoint(center + forw.normalized * (size) - up.normalized * sWidth * 0.5f);
        poszw41.z = 0;

        // Same collider layout as move mode, so a click anywhere on an axis shaft picks that axis.
        goXAxis.transform.position = center + right * 0.5f;
        goXAxis.GetComponent<BoxCollider>().size = new Vector3(size, sWidth, sWidth);
        goXAxis.transform.rotation = target.transform.rotation;
        goYAxis.transform.position = center + up * 0.5f;
        goYAxis.GetComponent<BoxCollider>().size = new Vector3(sWidth, size, sWidth);
        goYAxis.transform.rotation = target.transform.rotation;
        goZAxis.transform.position = center + forw * 0.5f;
        goZAxis.GetComponent<BoxCollider>().size = new Vector3(sWidth, sWidth, size);
        goZAxis.transform.rotation = target.transform.rotation;

        GLDrawer.AddDrawer(() =>
        {
            GL.LoadPixelMatrix();
            GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));

            GL.Begin(GL.LINES);

            GL.Color(colXAxis);
            GL.Vertex(pos1);
            GL.Vertex(posxw);

            GL.Color(colYAxis);
            GL.Vertex(pos1);
            GL.Vertex(posyw);

            GL.Color(colZAxis);
            GL.Vertex(pos1);
            GL.Vertex(poszw);

            GL.End();

            // !!! BLOCKS
            GL.Begin(GL.QUADS);

            // Corners go inner, outer, outer, inner, from one side to the other, tracing each
            // square's edge in the order GL.QUADS needs.
            GL.Color(colXAxis);
            GL.Vertex(posxw1);
            GL.Vertex(posxw11);
            GL.Vertex(posxw21);
            GL.Vertex(posxw2);

            GL.Vertex(posxw3);
            GL.Vertex(posxw31);
            GL.Vertex(posxw41);
            GL.Vertex(posxw4);

            GL.Color(colYAxis);
            GL.Vertex(posyw1);
            GL.Vertex(posyw11);
            GL.Vertex(posyw21);
            GL.Vertex(posyw2);

            GL.Vertex(posyw3);
            GL.Vertex(posyw31);
            GL.Vertex(posyw41);
            GL.Vertex(posyw4);

            GL.Color(colZAxis);
            GL.Vertex(poszw1);
            GL.Vertex(poszw11);
            GL.Vertex(poszw21);
            GL.Vertex(poszw2);

            GL.Vertex(poszw3);
            GL.Vertex(poszw31);
            GL.Vertex(poszw41);
            GL.Vertex(poszw4);

            GL.End();

            // !!! restore projection matrix
            GL.LoadProjectionMatrix(CCamera.current.transform.localToWorldMatrix);
        });
    }
}
