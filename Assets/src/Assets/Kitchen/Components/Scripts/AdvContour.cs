/*
 * Defines the pickable vertices (AdvPoint) and edges (AdvNode) of a contour. Each one owns a
 * trigger-collider GameObject on AdvContour.ObjsLayer, so a mouse ray limited to that layer can
 * tell which one is under the cursor. A point keeps its position only in its collider object's
 * transform. A node joins two points: straight nodes stretch a box collider between them on every
 * draw, while curved nodes keep an offset point as an angle and a length ratio relative to the
 * ps→pe segment, sample BezjeInterp for drawing, and rebuild a flat mesh collider. Drawing is
 * queued as GLDrawer delegates, which is why each delegate re-checks its objects before issuing GL
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;

public class AdvPoint
{
    public GameObject myCol;
    private CollisionDetector coltemp;

    /// <summary>
    /// The getter resolves the detector lazily: it uses the cache, then the existing component, and
    /// adds one only if neither exists, so myCol must already be set.
    /// </summary>
    public CollisionDetector colDetector
    {
        get
        {
            if (coltemp == null) coltemp = myCol.GetComponent<CollisionDetector>();
            if (coltemp == null) coltemp = myCol.AddComponent<CollisionDetector>();
            return coltemp;
        }
        set { coltemp = value; }
    }

    public Vector3 position
    {
        get 
        {
            // Combines the parent's localPosition with the parent's rotation applied to the local
            // offset, and ignores parent scale. For example, a parent at (1,0,0) turned 90° about
            // y with a local offset of (0,0,1) gives (1,0,0)+(1,0,0) = (2,0,0); the setter below
            // inverts exactly this.
            if (myCol != null)
                return myCol.transform.parent.localPosition + myCol.transform.parent.rotation * myCol.transform.localPosition;
            else
                return Vector3.zero;
        }
        set 
        {
            if (myCol != null)
                myCol.transform.localPosition = Quaternion.Inverse(myCol.transform.parent.rotation) * (value - myCol.transform.parent.localPosition);
        }
    }

    public Vector3 localPosition
    {
        get
        {
            if (myCol != null)
                return myCol.transform.localPosition;
            else
                return Vector3.zero;
        }
        set
        {
            if (myCol != null)
                myCol.transform.localPosition = value;
        }
    }

    public float size = 0.05f;

    /// <summary>
    /// The kinematic Rigidbody lets the trigger BoxCollider report contacts without physics moving
    /// it, and the tag and layer let raycasts and lookups single the point out.
    /// </summary>
    public AdvPoint()
    {
        myCol = new GameObject("advPointCol");
        myCol.AddComponent<BoxCollider>().isTrigger = true;
        myCol.AddComponent<Rigidbody>().isKinematic = true;
        
        // Assigning the cache here saves the getter its component lookup later.
        colDetector = myCol.AddComponent<CollisionDetector>();
        myCol.tag = "advancedContourPoint";
        myCol.layer = AdvContour.ObjsLayer;
        RescalePoint();
    }

    /// <summary>
    /// The x and z scale of 2·Scale matches the drawn quad, whose corners sit ±Scale from the
    /// centre.
    /// </summary>
    public void RescalePoint()
    {
        if (myCol == null) return;
        myCol.transform.localScale = new Vector3(AdvContour.Scale * 2f, 0.11f, AdvContour.Scale * 2f);
    }

    /// <summary>
    /// idx 0 is drawn grey, idx 2 blue and any other index in drawColor; the hover test runs last,
    /// so hovering overrides all three. The colour is fixed now, but the corners are read from the
    /// transform when the delegate runs.
    /// </summary>
    public void DrawThis(int idx)
    {
        Color c = AdvContour.drawColor;
        if (idx == 0) c = Color.grey;
        if (idx == 2) c = Color.blue;
        RaycastHit hit;
        if (Physics.Raycast(FUtilities.MouseRay, out hit, 1000f, 1 << AdvContour.ObjsLayer))
            if (hit.transform == myCol.transform)
                c = UGlobalParameters.handler.hoverColor;
        GLDrawer.AddDrawer(delegate
        {
            if (myCol != null)
            {
                GL.Begin(GL.QUADS);
                GL.Color(c);
                // The quad is laid out along the world x and z axes, so it ignores the object's
                // rotation.
                GL.Vertex(myCol.transform.position + ((Vector3.right + Vector3.forward) * AdvContour.Scale));
                GL.Vertex(myCol.transform.position + ((Vector3.right - Vector3.forward) * AdvContour.Scale));
                GL.Vertex(myCol.transform.position + ((-Vector3.right - Vector3.forward) * AdvContour.Scale));
                GL.Vertex(myCol.transform.position + ((-Vector3.right + Vector3.forward) * AdvContour.Scale));
                GL.End();
            }
        });
    }

}

public class AdvNode
{
    
    public bool curved = false;
    private CollisionDetector coltemp;

    public CollisionDetector colDetector
    {
        get
        {
            if (coltemp == null) coltemp = myCol.GetComponent<CollisionDetector>();
            if (coltemp == null) coltemp = myCol.AddComponent<CollisionDetector>();
            return coltemp;
        }
        set { coltemp = value; }
    }

    /// <summary>
    /// Degrees of turn about y from the ps→pe direction, signed by the cross product in the
    /// curvePoint setter.
    /// </summary>
    private float splineAngle = 0;
    /// <summary>
    /// The offset length as a fraction of the ps→pe distance.
    /// </summary>
    private float splineCoef = 0;
    public AdvPoint pe;
    public AdvPoint ps;
    public GameObject myCol;
    private BoxCollider bc;
    private MeshCollider mc;

    /// <summary>
    /// The same construction as curvePoint, but built from the points' local positions.
    /// </summary>
    public Vector3 curveLocalPoint
    {
        get
        {
            return ps.localPosition + (Quaternion.Euler(new Vector3(0, splineAngle, 0)) * (pe.localPosition - ps.localPosition) * splineCoef);
        }
    }

    public Vector3 curvePoint
    {
        get
        {
            return ps.position + (Quaternion.Euler(new Vector3(0, splineAngle, 0)) * (pe.position - ps.position) * splineCoef);
        }
        // Needs ps and pe at distinct positions, since their distance is the divisor. For example,
        // with ps (0,0,0), pe (2,0,0) and value (1,0,1): coef = √2/2 ≈ 0.707, the angle is 45°,
        // and the cross product's y of −2 makes it −45°. The getter then turns (2,0,0) by −45° to
        // (1.414,0,1.414) and scales it by 0.707, giving back (1,0,1). Mathf.Sign of 0 is 1, so a
        // collinear value keeps a positive angle.
        set
        {
            splineCoef = (value - ps.position).magnitude / (pe.position - ps.position).magnitude;
            splineAngle = Vector3.Angle(pe.position - ps.position, value - ps.position);
            splineAngle *= Mathf.Sign(Vector3.Cross(pe.position - ps.position, value - ps.position).y);
        }
    }

    /// <summary>
    /// Taken from AdvContour.drawColor when the node is constructed.
    /// </summary>
    public Color lCol = AdvContour.drawColor;

    /// <summary>
    /// Leaves myCol null, so CreateMyCollider must run before DrawThis, RebuildCollider or
    /// colDetector are used.
    /// </summary>
    public AdvNode()
    {
        
    }

    public AdvNode(AdvPoint _pe, AdvPoint _ps, Transform _parent)
    {
        pe = _pe;
        ps = _ps;
        CreateMyCollider(_parent);
    }

    /// <summary>
    /// Starts with a 0.1 trigger box; RebuildCollider then keeps the box or swaps in a mesh
    /// collider, depending on curved.
    /// </summary>
    public void CreateMyCollider(Transform _parent)
    {
        myCol = new GameObject("advNodeCol");
        myCol.transform.parent = _parent;
        myCol.transform.localPosition = Vector3.zero;
        BoxCollider col = myCol.AddComponent<BoxCollider>();
        col.isTrigger = true;
        col.size = Vector3.one * 0.1f;
        colDetector = myCol.AddComponent<CollisionDetector>();
        myCol.tag = "advancedContourNode";
        myCol.layer = AdvContour.ObjsLayer;
        RebuildCollider();
    }

    public void DrawThis()
    {
        Color c = lCol;
        RaycastHit hit;
        if (Physics.Raycast(FUtilities.MouseRay, out hit, 1000f, 1 << AdvContour.ObjsLayer))
            if (hit.transform == myCol.transform)
                c = UGlobalParameters.handler.hoverColor;
        if (!curved)
        {
            // The delegate runs later, so it checks again that both endpoint objects still exist
            // before drawing.
            GLDrawer.AddDrawer(delegate
            {
                bool b = true;
                if (ps == null || ps.myCol == null || ps.myCol.transform == null || pe == null || pe.myCol == null || pe.myCol.transform == null)
                    b = false;
                if (b)
                {
                    GL.Begin(GL.LINES);
                    GL.Color(c);
                    GL.Vertex(ps.myCol.transform.position);
                    GL.Vertex(pe.myCol.transform.position);
                    GL.End();
                }
            });
            if (myCol != null)
            {
                // Re-fitting the collider on every draw keeps it on the edge when points move: the
                // right axis lies along ps→pe, the centre is the midpoint and the box length is
                // the edge length. For example, ps (0,0,0) and pe (2,0,0) give a centre at (1,0,0)
                // and a size x of 2.
                myCol.transform.right = pe.myCol.transform.position - ps.myCol.transform.position;
                myCol.transform.position = Vector3.Lerp(pe.myCol.transform.position, ps.myCol.transform.position, 0.5f);
                if (bc != null)
                    bc.size = new Vector3((pe.myCol.transform.position - ps.myCol.transform.position).magnitude, 0.05f, 0.05f);
            }
        }
        else
        {
            GLDrawer.AddDrawer(delegate
            {
                if (this == null) return;
                bool b = true;
                if (ps == null || ps.myCol == null || ps.myCol.transform == null || pe == null || pe.myCol == null || pe.myCol.transform == null)
                    b = false;
                if (b)
                {
                    GL.Begin(GL.LINES);
                    GL.Color(c);
                    // Each step adds two vertices because GL.LINES pairs them; steps of 0.02 in
                    // the curve parameter approximate the curve as short straight segments.
                    for (float i = 0; i < 0.98f; i += 0.02f)
                    {                       
                        GL.Vertex(BezjeInterp.GetBInterp(this, i));
                        GL.Vertex(BezjeInterp.GetBInterp(this, i + 0.02f));                        
                    }
                    GL.End();
                }
            });
        }
    }

    public bool HasPoint(AdvPoint _p)
    {
        if(_p == null) 
            return false;
        return HasPoint(_p.myCol);
    }
    /// <summary>
    /// Matches by collider GameObject against either endpoint; a null argument is never a match.
    /// </summary>
    public bool HasPoint(GameObject _p)
    {
        if(_p == null)
            return false;
        return _p == pe.myCol || _p == ps.myCol;
    }

    public void RebuildCollider()
    {
        
        // A straight node turns off any mesh collider left from a curved state and re-enables the
        // box.
        if(!curved)
        {
            if (mc == null) mc = myCol.GetComponent<MeshCollider>();
            if (mc != null) mc.enabled = false;
            if (bc == null) bc = myCol.GetComponent<BoxCollider>();
            if (bc == null) myCol.AddComponent<BoxCollider>();
            else bc.enabled = true;
            return;
        }
        if (bc == null ) bc = myCol.GetComponent<BoxCollider>();
        if (bc != null) bc.enabled = false;
        MeshCreator mCr = new MeshCreator();
        mCr.StartNew();
        List<Vector3> cPoints = new List<Vector3>();
        Vector3 normal = Vector3.zero;
        // Builds a strip 0.05 wide (±0.025 across the curve) from 100 parameter steps. Each quad
        // joins samples at i and i+0.01, offset along the horizontal normal given by the cross
        // product with up.
        for (float i = 0; i < 1f; i += 0.01f)
        {
            cPoints = new List<Vector3>();
            normal = Vector3.Cross(BezjeInterp.GetBInterp(this, i + 0.01f) - BezjeInterp.GetBInterp(this, i), Vector3.up).normalized;
            // The points are converted into myCol's local space because a MeshCollider reads its
            // mesh in local coordinates. AddIfNotContains drops repeated points, so a zero normal
            // collapses a quad instead of adding duplicate vertices.
            cPoints.AddIfNotContains(myCol.transform.InverseTransformPoint(BezjeInterp.GetBInterp(this, i) + normal * 0.025f));
            cPoints.AddIfNotContains(myCol.transform.InverseTransformPoint(BezjeInterp.GetBInterp(this, i) - normal * 0.025f));
            cPoints.AddIfNotContains(myCol.transform.InverseTransformPoint(BezjeInterp.GetBInterp(this, i + 0.01f) - normal * 0.025f));
            cPoints.AddIfNotContains(myCol.transform.InverseTransformPoint(BezjeInterp.GetBInterp(this, i + 0.01f) + normal * 0.025f));
            mCr.AddPoly(cPoints, Vector3.up);
        }
        Mesh m = mCr.Export(false, null);
        m.name = "dont_destroy";

        MeshFilter mf = myCol.GetComponent<MeshFilter>();
        if (mf == null) mf = myCol.AddComponent<MeshFilter>();
        // Destroying the previous generated mesh keeps repeated rebuilds from piling up meshes.
        if (mf.sharedMesh != null) UnityEngine.Object.Destroy(mf.sharedMesh);
        mf.sharedMesh = m;

        if (mc == null) mc = myCol.GetComponent<MeshCollider>();
        if (mc == null) mc = myCol.AddComponent<MeshCollider>();
        else mc.enabled = true;
        mc.sharedMesh = m;

    }

    /// <summary>
    /// Samples at k/_step for k = 1, 2, … while below 1, so both endpoints are left out. For
    /// example, _step 4 gives parameters 0.25, 0.5 and 0.75. When _p is ps, the list runs from the
    /// ps end; otherwise it uses 1−parameter and runs from pe. Results are x,z in _parent's local
    /// space, and a _step of 1 or less returns an empty list.
    /// </summary>
    public List<Vector2> Export(float _step, Transform _parent, AdvPoint _p)
    {
        List<Vector2> pts = new List<Vector2>();
        float lableSpace = 1f/_step;
        float space = lableSpace;
        Vector3 point;
        while (space < 1)
        {
            if (_p == ps)
                point = BezjeInterp.GetBInterp(this, space);
            else
                point = BezjeInterp.GetBInterp(this, 1f-space);
            
            pts.Add(new Vector2(_parent.InverseTransformPoint(point).x, _parent.InverseTransformPoint(point).z));

            space += lableSpace;
        }
        return pts;
    }
}
