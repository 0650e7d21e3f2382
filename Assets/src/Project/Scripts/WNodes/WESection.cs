/*
 * Models one window or door opening in the 2D editor as a closed outline of WEPoint corners joined
 * by WELine edges. From that outline it builds a filled mesh, a collider, an area and bounds, plus
 * the open-direction glyphs, handle and frame drawn on top. A section is either plain, with its
 * own mesh from RecountMesh, or a union, whose outline RecountUnion rebuilds from its children's
 * points and lines and whose glyphs replace theirs. Children are linked both ways, by the union's
 * children list and by each child's parentId, and WECommonGUI.handler supplies lookups by id,
 * shared colors and the list of unions. ExportForUR and CreateFromPHSectionUR copy the state out
 * to a FSParametricHole.PHSection and back.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class WESection : MonoBehaviour {
    //Types and support
    public enum openType {closed = 0, top = 1, left = 2, right = 3,
        topleft = 4, topright = 5};
	/// <summary>
	/// Stored as its int value, so the order of Window and Door matters when sections are loaded
	/// back.
	/// </summary>
	public enum sType {Window, Door};

	public int id;
    public bool isUnion;
    /// <summary>
    /// Id of the union this section belongs to; 0 means it has none, which is what RecountMesh and
    /// DestroyThisMan test.
    /// </summary>
    public int parentId;

	public sType type;
	public openType opentType;

	/// <summary>
	/// Corners in walking order; SortPoints reverses the list when needed so its net turn is not
	/// positive (clockwise with x right and y up).
	/// </summary>
	public List<WEPoint> points;
    public List<WELine> lines;

	public GameObject handle;
	public GameObject W;
	public GameObject D;

    public GameObject sizeHint;

    public UI3DLines leftShape, rightShape, topShape, frame;

    /// <summary>
    /// Local outline cached by RecountMesh and RecountUnion and read by UpdateMyOpenPart for the
    /// frame; ExportForUR empties it.
    /// </summary>
    private List<Vector3> pts = new List<Vector3>();

    public List<WESection> children = new List<WESection>();

    public float area;
	
	public bool hovered = false;

    /// <summary>
    /// Inset of the handle from the side edge of bounds, in local units.
    /// </summary>
    public float handleCoef = 0.0285f;

    private Color col;

    public Bounds bounds;

    private Triangulator tr = new Triangulator();

	void Awake()
	{
		CheckColor();
	}

    /// <summary>
    /// Rebuilds the list from scratch by scanning every section in handler.weSecs for a parentId
    /// equal to this id; plain sections and a missing list leave children untouched.
    /// </summary>
    public void CollectChildren()
    {
        if (!isUnion || WECommonGUI.handler.weSecs == null)
            return;

        children = new List<WESection>();
        for (int i = 0; i < WECommonGUI.handler.weSecs.Count; i++)
        {
            if (WECommonGUI.handler.weSecs[i].parentId == id)
            {
                children.AddIfNotContains(WECommonGUI.handler.weSecs[i]);
            }
        }
    }
	
    /// <summary>
    /// Matches by id, not by reference, so a different object carrying the same id counts as a
    /// child.
    /// </summary>
    public bool HasChild(WESection _s)
    {
        if (!isUnion || _s == null || children == null)
            return false;

        for (int i = 0; i < children.Count; i++)
        {
            if (children[i].id == _s.id)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Links both ways, then recounts the child, whose RecountMesh now sees a nonzero parentId and
    /// hides the child's handle, frame and glyphs. Null, duplicates and non-union owners are
    /// ignored.
    /// </summary>
    public void AddChild(WESection _s)
    {
        if (!isUnion || _s == null || HasChild(_s))
            return;
        
        children.Add(_s);
        _s.parentId = id;

        _s.RecountMesh();
    }
	
	/// <summary>
	/// Walks backwards because RemoveChild takes items out of the same list.
	/// </summary>
	public void ClearChildren()
	{
		for (int i = children.Count - 1; i >= 0; i--)
			RemoveChild(children[i]);
		children = new List<WESection>();
	}

    /// <summary>
    /// Only unlinks: the child's parentId goes back to 0, but its mesh and open part are not
    /// refreshed here.
    /// </summary>
    public void RemoveChild(WESection _s)
    {
        if (_s == null)
            return;
        _s.parentId = 0;
        children.Remove(_s);
    }

    /// <summary>
    /// Refreshes the children first, then rebuilds this union's outline from them and fits bounds
    /// around it. Unlike RecountMesh, no mesh or area is made and the glyphs are never disabled. At
    /// least one local point is needed, since pts[0] is read unconditionally.
    /// </summary>
    public void RecountUnion()
    {
        for (int i = 0; i < children.Count; i++)
        {
            children[i].RecountMesh();
        }
        FindPointsAndLines();

        pts = GetLocalPoints();
        bounds = new Bounds(pts[0], Vector3.zero);
        for (int i = 1; i < pts.Count; i++)
            bounds.Encapsulate(pts[i]);

       UpdateMyOpenPart(false);
    }

    /// <summary>
    /// Pools the distinct points and lines of all children and lets DNodeSystem find the enclosing
    /// section. It maps that section's point and link ids back to WEPoint and WELine objects
    /// through the handler, skipping ids it can't resolve, then orders both lists.
    /// </summary>
    public void FindPointsAndLines()
    {
        if (!isUnion || children == null)
            return;
        List<WEPoint> allPoints = new List<WEPoint>();
        List<WELine> allLines = new List<WELine>();
        for (int i = 0; i < children.Count; i++)
        {
            WESection child = children[i];
            for (int p = 0; p < child.points.Count; p++)
            {
                allPoints.AddIfNotContains(child.points[p]);
            }

            for (int l = 0; l < child.lines.Count; l++)
            {
                allLines.AddIfNotContains(child.lines[l]);
            }
        }

        DNodeSystem nds = DNodeSystem.Init(allPoints.ToArray(), allLines.ToArray());
        DNodeSystem.DSection newDs = null;
        nds.FindSections(out newDs);
        points = new List<WEPoint>();
        for (int i = 0; i < newDs.points.Count; i++)
        {
            points.AddIfNotNull(WECommonGUI.handler.GetPointByID(newDs.points[i].id));
        }
        SortPoints();

        lines = new List<WELine>();
        for (int i = 0; i < newDs.links.Count; i++)
        {
            lines.AddIfNotNull(WECommonGUI.handler.GetLineByID(newDs.links[i].id));
        }
        SortLines();
    }

	/// <summary>
	/// Builds an order-free key from the corner ids: ids 7, 3, 12 give "_3_7_12", so the same
	/// corners in any order give the same string. Returns null when there are no points.
	/// </summary>
	public string GetStringID()
	{
		string result = "";
        if (points == null || points.Count == 0)
            return null;

        List<int> ids = new List<int>();
        for (int i = 0; i < points.Count; i++)
        {
            ids.Add(points[i].id);
        }
        ids.Sort();

        for (int i = 0; i < ids.Count; i++)
        {
            result += "_" + ids[i].ToString();
        }

		return result;
	}

	/// <summary>
	/// Shoelace formula on the world x and y of the corners only, each x times the difference of
	/// its neighbours' y. Unit square (0,0),(1,0),(1,1),(0,1): terms 0, 1*(0-1), 1*(0-1) and 0 sum
	/// to -2, so area is |-2/2| = 1. The absolute value makes the winding irrelevant.
	/// </summary>
	public void CountArea()
	{
		float s = 0f;
		for (int i = 0; i< points.Count; i++)
		{
            s += points[i].transform.position.x *
                (points[TriangulatorD.GetCircleIndex(i - 1, points.Count)].transform.position.y 
                    - points[TriangulatorD.GetCircleIndex(i + 1, points.Count)].transform.position.y);
        }
        area = Mathf.Abs(s/2f);
    }

    /// <summary>
    /// Unions return at once, since RecountUnion handles their shape. For a plain section the local
    /// outline gives the bounds and a polygon mesh facing -Vector3.forward, which is handed to an
    /// existing MeshCollider; area and glyphs are refreshed after. A section inside a union gets
    /// its glyphs disabled so only the union shows them.
    /// </summary>
    public void RecountMesh()
    {
        if (isUnion)
            return;
        pts = GetLocalPoints();
        bounds = new Bounds(pts[0], Vector3.zero);
        for (int i = 1; i < pts.Count; i++)
            bounds.Encapsulate(pts[i]);

        List<Vector2> mPts = new List<Vector2>();
        for (int i = 0; i < pts.Count; i++)
        {
            mPts.Add(new Vector2(pts[i].x, pts[i].y));
        }

        MeshFilter mFilter = gameObject.GetComponent<MeshFilter>();
        if (mFilter == null)
            mFilter = gameObject.AddComponent<MeshFilter>();

        MeshCreator mCreator = new MeshCreator();
        mCreator.StartNew();
        mCreator.AddPolyD(pts, -Vector3.forward, Vector3.right, null);

        mFilter.sharedMesh = mCreator.Export(false, null);

        MeshCollider mCol = GetComponent<MeshCollider>();
        if (mCol != null)
            mCol.sharedMesh = mFilter.sharedMesh;
        else
            mCol = gameObject.AddComponent<MeshCollider>();
        
        CountArea();

        UpdateMyOpenPart(parentId != 0);
    }

    /// <summary>
    /// Shows or hides the handle, frame, window or door icon and the triangle glyphs for the open
    /// direction. It reads bounds and pts, so RecountMesh or RecountUnion must have set them first.
    /// Passing true, or a closed section, hides everything.
    /// </summary>
    public void UpdateMyOpenPart(bool _disable)
    {
        if (_disable || opentType == openType.closed)
        {
            frame.gameObject.SetActive(false);
            handle.SetActive(false);
            W.SetActive(false);
            D.SetActive(false);
        }
        else
        {
            handle.SetActive(true);
            frame.gameObject.SetActive(true);
            topShape.gameObject.SetActive(opentType == openType.top || opentType == openType.topleft || opentType == openType.topright);
            leftShape.gameObject.SetActive(opentType == openType.left || opentType == openType.topleft);
            rightShape.gameObject.SetActive(opentType == openType.right || opentType == openType.topright);
            W.SetActive(type == sType.Window);
            if (W.activeSelf)
                W.transform.localPosition = bounds.center - Vector3.forward * 0.1f;
            D.SetActive(type == sType.Door);
            if (D.activeSelf)
                D.transform.localPosition = bounds.center - Vector3.forward * 0.1f;


            float shapeOffset = 0.1f;
            frame.transform.localPosition = Vector3.zero;
            // The handle goes on a side edge, inset by handleCoef: left and topleft put it on the
            // left edge, while right, top and topright put it on the right. With centre x 0 and
            // width 1 it lands at x -0.4715 or 0.4715.
            switch (opentType)
            {
                case openType.left:
                    handle.transform.localPosition = bounds.center - Vector3.right * (bounds.size.x * 0.5f - handleCoef) - Vector3.forward * 0.1f;
                    break;
                case openType.right:
                    handle.transform.localPosition = bounds.center + Vector3.right * (bounds.size.x * 0.5f - handleCoef) - Vector3.forward * 0.1f;
                    break;
                case openType.top:
                    handle.transform.localPosition = bounds.center + Vector3.right * (bounds.size.x * 0.5f - handleCoef) - Vector3.forward * 0.1f;
                    break;
                case openType.topleft:
                    handle.transform.localPosition = bounds.center - Vector3.right * (bounds.size.x * 0.5f - handleCoef) - Vector3.forward * 0.1f;
                    break;
                case openType.topright:
                    handle.transform.localPosition = bounds.center + Vector3.right * (bounds.size.x * 0.5f - handleCoef) - Vector3.forward * 0.1f;
                    break;
            }

            // Triangles are built around the centre of bounds and inset by shapeOffset from each
            // edge. For 1 by 2 bounds the left glyph is (0.4,-0.9), (-0.4,0), (0.4,0.9), with its
            // apex on the left and its base on the right. The right glyph mirrors it, and the top
            // glyph has its apex at the top middle.
            if (leftShape.gameObject.activeSelf)
            {
                leftShape.points[0] = new Vector3(bounds.size.x * 0.5f - shapeOffset, -bounds.size.y * 0.5f + shapeOffset, 0);
                leftShape.points[1] = new Vector3(-bounds.size.x * 0.5f + shapeOffset, 0, 0);
                leftShape.points[2] = new Vector3(bounds.size.x * 0.5f - shapeOffset, bounds.size.y * 0.5f - shapeOffset, 0);
                leftShape.Recalc();
                leftShape.transform.localPosition = bounds.center;
            }

            if (rightShape.gameObject.activeSelf)
            {
                rightShape.points[0] = new Vector3(-bounds.size.x * 0.5f + shapeOffset, -bounds.size.y * 0.5f + shapeOffset, 0);
                rightShape.points[1] = new Vector3(bounds.size.x * 0.5f - shapeOffset, 0, 0);
                rightShape.points[2] = new Vector3(-bounds.size.x * 0.5f + shapeOffset, bounds.size.y * 0.5f - shapeOffset, 0);
                rightShape.Recalc();
                rightShape.transform.localPosition = bounds.center;
            }

            if (topShape.gameObject.activeSelf)
            {
                topShape.points[0] = new Vector3(bounds.size.x * 0.5f - shapeOffset, -bounds.size.y * 0.5f + shapeOffset, 0);
                topShape.points[1] = new Vector3(0, bounds.size.y * 0.5f - shapeOffset, 0);
                topShape.points[2] = new Vector3(-bounds.size.x * 0.5f + shapeOffset, -bounds.size.y * 0.5f + shapeOffset, 0);
                topShape.Recalc();
                topShape.transform.localPosition = bounds.center;
            }

            // Direction passed to the frame offset: toward lookTargt when it is set, else toward
            // the current CCamera.
            Vector3 n;
            if (frame.lookTargt != null)
                n = (frame.lookTargt.position - transform.position).normalized;
            else
                n = ((CCamera.current).transform.position - transform.position).normalized;

            // The frame is the cached outline offset by -0.045 through GUtilities.GetInnerPoints,
            // so pts must be current.
            frame.points = GUtilities.GetInnerPoints(pts.ToArray(), n, frame.closed, -0.045f, 0);
            frame.Recalc();
        }
    }

	/// <summary>
	/// A right press over this section, and not over UI, starts a wait for release; whether the
	/// menu opens depends on whether the cursor moved.
	/// </summary>
	void Update()
	{
		if (hovered)
		{
            if (InputVCR.handler.GetMouseButtonDown(1))
			{
                if (!FUtilities.IsPointOnInterface())
                {
                    StartCoroutine(WaitForRightClick());
                }
			}
		}
	}

    /// <summary>
    /// Opens the section type menu only if the cursor is at exactly the same screen position on
    /// release as on press, so a right-drag opens nothing.
    /// </summary>
    IEnumerator WaitForRightClick()
    {
        Vector3 sPos = InputVCR.handler.mousePosition;
        while (InputVCR.handler.GetMouseButton(1))
            yield return null;
        if (sPos == InputVCR.handler.mousePosition)
        {
            WEditorUI.handler.ShowSectionTypeMenu(this);
            yield break;
        }
    }

	/// <summary>
	/// Hover is not picked up while something is being dragged; the flag gates the right-click
	/// check in Update.
	/// </summary>
	void OnMouseEnter()
	{
		if (WEDragger.handler.dragging)
			return;
		hovered = true;
	}

	void OnMouseDown()
	{
    }

	void OnMouseUp()
	{
	}

    private void OnMouseExit()
	{
        hovered = false;
	}

    void CheckColor()
	{
        if (hovered)
            col = WECommonGUI.handler.hoverColor;
        else
            col = WECommonGUI.handler.sectionColor;
	}

	/// <summary>
	/// Destroying a child also destroys its union, by sending the same message to the parent. A
	/// union first unlinks all its children, resetting their parentId to 0, and is then taken out
	/// of handler.unions before its GameObject is destroyed.
	/// </summary>
	public void DestroyThisMan()
	{
        if (parentId != 0)
        {
            WESection parent = WECommonGUI.handler.GetUnionByID(parentId);
            if (parent != null)
            {
                parent.SendMessage("DestroyThisMan");
            }
        }

		if (isUnion) {
            for (int i = 0; i < children.Count; i++)
                ClearChildren();
		}
        WECommonGUI.handler.unions.Remove(this);

        points.Clear();

        Destroy(gameObject);
	}

    /// <summary>
    /// Shows a live size label only when at least one dragged point is a corner of this section. A
    /// copy of sizeHint follows the screen position of the bounds centre while the left button is
    /// held, showing width and height to two decimals after the translated short labels. bounds is
    /// refreshed every frame from the current points, and the label is destroyed on release.
    /// </summary>
    IEnumerator StartChangeSize(List<WEDragPoint> _pts)
    {
        bool contains = false;
        for (int i = 0; i < _pts.Count; i++)
        {
            if (points.Contains(_pts[i].point))
            {
                contains = true;
                break;
            }
        }
        if (!contains)
            yield break;
        GameObject sH = Instantiate(sizeHint, sizeHint.transform.parent);
        sH.SetActive(true);
        Text t = sH.GetComponentInChildren<Text>();
        while (InputVCR.handler.GetMouseButton(0))
        {
            bounds = GetBounds();

            sH.transform.position = WECommonGUI.handler.myCam.WorldToScreenPoint(transform.TransformPoint(bounds.center));
            t.text = string.Format("{2}:{0}\n{3}:{1}", bounds.size.x.ToString("f2"), bounds.size.y.ToString("f2")
                , LanguageManager.GetTranslateWord("121_width_short"), LanguageManager.GetTranslateWord("120_height_short"));
            yield return null;
        }
        Destroy(sH);
    }

    /// <summary>
    /// For each corner and its successor, finds the line holding both and appends what that line's
    /// GetLocalPoints returns from the first corner; a pair with no shared line adds nothing. The
    /// list is then reversed when its net turn is positive. For example, the square
    /// (0,0),(1,0),(1,1),(0,1) turns left four times, gives w = 4, and comes back reversed.
    /// </summary>
    public List<Vector3> GetLocalPoints()
    {
        List<Vector3> result = new List<Vector3>();
        WEPoint p, p2;
        for (int i = 0; i < points.Count; i++)
        {
            p = points[i];
            p2 = points[TriangulatorD.GetCircleIndex(i + 1, points.Count)];
            for (int j = 0; j < lines.Count; j++)
            {
                if (lines[j].HasPoint(p) && lines[j].HasPoint(p2))
                {
                    result.AddRange(lines[j].GetLocalPoints(p));
                    break;
                }
            }
        }

        //Winding
        float w = 0;
        for (int i = 0; i < result.Count; i++)
        {
            Vector3 pT = result[TriangulatorD.GetCircleIndex(i - 1, result.Count)];
            Vector3 pC = result[i];
            Vector3 pN = result[TriangulatorD.GetCircleIndex(i + 1, result.Count)];
            Vector3 nT = (pC - pT);
            Vector3 nN = (pN - pC);
            // z of the cross product of the unit edge vectors: positive for a left turn, negative
            // for a right turn, near 0 on a straight run.
            float turn = Vector3.Cross(nT.normalized, nN.normalized).z;
            if (Mathf.Abs(turn) > 0.0001f)
                w += Mathf.Sign(turn);
        }
        if (w > 0)
            result.Reverse();

        return result;
    }

    /// <summary>
    /// Same box RecountMesh computes, returned without touching the bounds field; needs at least
    /// one local point.
    /// </summary>
    public Bounds GetBounds()
    {
        List<Vector3> lPoints = GetLocalPoints();
        Bounds b = new Bounds(lPoints[0], Vector3.zero);
        for (int i = 1; i < lPoints.Count; i++)
            b.Encapsulate(lPoints[i]);

        return b;
    }

    /// <summary>
    /// World-space box of the corner transforms only, so line points between corners are not
    /// included. Empty points give a zero box at the origin.
    /// </summary>
    public Bounds GetRealBounds()
    {
        if (points == null || points.Count == 0)
            return new Bounds(Vector3.zero, Vector3.zero);

        Bounds b = new Bounds(points[0].transform.position, Vector3.zero);
        for (int i = 1; i < points.Count; i++)
            b.Encapsulate(points[i].transform.position);

        return b;
    }

	public bool HasLine(WELine _l)
	{
        if (_l == null || lines == null)
            return false;
		foreach(WELine l in lines)
		{
			if (l.id == _l.id)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Writes the id plus the ids of points and lines, in their current order, through
	/// JSON.JsonEncodeH.
	/// </summary>
	public string ExportToJS()
	{
		Hashtable h = new Hashtable ();
		h.Add ("id", id);
		ArrayList pArr = new ArrayList();
		for(int i = 0; i < points.Count; i++)
		{
			pArr.Add(points[i].id);
		}
		h.Add ("points", pArr);
		ArrayList lArr = new ArrayList();
		for(int i = 0; i < lines.Count; i++)
		{
			lArr.Add(lines[i].id);
		}
		h.Add ("lines", lArr);
		
		return JSON.JsonEncodeH (h, true);
	}

	/// <summary>
	/// Gives the corners the same winding as GetLocalPoints, using the points' local positions. A
	/// reversed list flips the sign of w, so a second call changes nothing.
	/// </summary>
	public void SortPoints()
	{
        if (points == null || points.Count == 0)
            return;
        float w = 0;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 pT = points[TriangulatorD.GetCircleIndex(i - 1, points.Count)].transform.localPosition;
            Vector3 pC = points[i].transform.localPosition;
            Vector3 pN = points[TriangulatorD.GetCircleIndex(i + 1, points.Count)].transform.localPosition;
            Vector3 nT = (pC - pT);
            Vector3 nN = (pN - pC);
            float turn = Vector3.Cross(nT.normalized, nN.normalized).z;
            if (Mathf.Abs(turn) > 0.0001f)   // a point on a straight side turns neither way (Sign(0) is 1: the order flipped at each call)
                w += Mathf.Sign(turn);
        }
        if (w > 0)
            points.Reverse();
	}

	/// <summary>
	/// Uses only the first two lines: it finds their shared point and asks the handler for the line
	/// to the right of lines[0] there. If that line is lines[1], the whole list is reversed. Fewer
	/// than two lines, or no shared point, leave the order as it is.
	/// </summary>
	public void SortLines()
	{
        if (lines == null || lines.Count < 2)
            return;

        WEPoint cP = lines[0].GetCommonPoint(lines[1]);

        if (cP == null)
            return;

        WELine rL = WECommonGUI.handler.GetRightLine(lines[0], cP);

        if (rL == lines[1])
            lines.Reverse();
    }

    /// <summary>
    /// Copies the id, the union link and both enums as ints, the point and line ids in list order,
    /// and every WEMalding under the parent of h_maldingGO whose mySection is this section.
    /// maldings stays unset when none match. The cached pts is also emptied.
    /// </summary>
    public FSParametricHole.PHSection ExportForUR()
    {
        FSParametricHole.PHSection sec = new FSParametricHole.PHSection();

        sec.id = id;
        sec.isUnion = isUnion;
        sec.parentId = parentId;
        sec.openType = (int)opentType;
        sec.type = (int)type;

        List<int> licop = new List<int>();
        for (int p = 0; p < points.Count; p++)
        {
            licop.Add(points[p].id);
        }
        sec.pids = licop.ToArray();

        pts = new List<Vector3>();

        List<FSParametricHole.PHMalding> md = new List<FSParametricHole.PHMalding>();
        var mo = WECommonGUI.handler.h_maldingGO.transform.parent.GetComponentsInChildren<WEMalding>();
        for (int m = 0; m < mo.Length; m++)
        {
            if (mo[m].mySection == this)
            {
                md.Add((new FSParametricHole.PHMalding(mo[m])));
            }
        }
        if (md.Count > 0)
        {
            sec.maldings = md.ToArray();
        }


        List<int> licol = new List<int>();
        for (int l = 0; l < lines.Count; l++)
        {
            licol.Add(lines[l].id);
        }
        sec.lids = licol.ToArray();

        return sec;
    }

    /// <summary>
    /// Point and line ids are resolved through the handler, with missing ones dropped and
    /// duplicates skipped. Each stored malding is recreated from the v_maldingGO template and
    /// deserialized, or discarded when the copy has no WEMalding. The lists are then ordered and
    /// the mesh recounted, which does nothing for a union.
    /// </summary>
    public void CreateFromPHSectionUR(FSParametricHole.PHSection _s)
    {
        opentType = (openType)_s.openType;
        type = (sType)_s.type;
        points = new List<WEPoint>();

        parentId = _s.parentId;
        isUnion = _s.isUnion;

        for (int p = 0; p < _s.pids.Length; p++)
        {
            WEPoint wp = WECommonGUI.handler.GetPointByID(_s.pids[p]);
            if (wp != null)
                points.AddIfNotContains(wp);
        }

        lines = new List<WELine>();
        for (int l = 0; l < _s.lids.Length; l++)
        {
            WELine wl = WECommonGUI.handler.GetLineByID(_s.lids[l]);
            if (wl != null)
                lines.AddIfNotContains(wl);
        }

        if (_s.maldings != null)
        {
            for (int m = 0; m < _s.maldings.Length; m++)
            {
                GameObject oMGO = Instantiate(WECommonGUI.handler.v_maldingGO, WECommonGUI.handler.v_maldingGO.transform.parent);
                oMGO.SetActive(true);
                WEMalding oM = oMGO.GetComponentInChildren<WEMalding>();
                if (oM != null)
                {
                    oM.DeSerialize(_s.maldings[m]);
                }
                else
                    Destroy(oMGO);
            }
        }

        SortPoints();
        SortLines();

        RecountMesh();
    }
}
