/*
 * Moves wall-editor points and lines with the mouse and rewires the wall graph when a drop lands
 * on another point or line. Update starts StartDrag on a mouse press. StartDrag raycasts the
 * "2DWalls" layer for a line and gathers the points to move. It hands that set to DragPointsGroup,
 * or falls back to moving a single line or point itself. Each coroutine polls input once per frame
 * until release, then calls CheckDragedPoint to merge or split, and refreshes the sections through
 * WECommonGUI. The dragging flag keeps these coroutines from overlapping, and the point, line,
 * startPos, diff fields and currPos are shared scratch state between them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WEDragger : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake to the last instance that woke, so other code can reach the dragger without a
	/// lookup.
	/// </summary>
	public static WEDragger handler;

	WEPoint point;
	WELine line;
	Vector3 startPos;
	/// <summary>
	/// Offset from the grab position; for a point it is cursor minus point, for a line it holds the
	/// line's midpoint.
	/// </summary>
	Vector3 diff;
	/// <summary>
	/// Midpoint minus line start; DragLine subtracts it to keep the start at the same offset from
	/// the moving midpoint.
	/// </summary>
	Vector3 sDiff;
	Vector3 eDiff;

	public bool dragging;

	void Awake(){
		handler = this;
	}

	void Update(){

		if (!WECommonGUI.isActive)
			return;

        if (FUtilities.IsPointOnInterface())
            return;

		// Left press always starts a drag attempt; right press only does so in administrator mode
		// or in the editor.
		if (InputVCR.handler.GetMouseButtonDown (0)) {
			StartCoroutine(StartDrag());
		}
		if (HiddenControlPanel.AdministaratorModeEnabled || Application.isEditor) {
			if (InputVCR.handler.GetMouseButtonDown(1)) {
				StartCoroutine(StartDrag());
			}
		}
	}

	/// <summary>
	/// Presets line, so StartDrag skips its raycast and goes straight to the plain midpoint line
	/// drag.
	/// </summary>
	public void StartDragLine(WELine _l){
		if (!dragging && _l.dragable) {
			line = _l;
			StartCoroutine(StartDrag());
		}
	}

	IEnumerator StartDrag(){
		// A second start while a drag runs clears point and line and exits without touching the
		// running drag's flag.
		if (dragging) {

			point = null;
			line = null;
			yield break;
		}
		dragging = true;
		diff = Vector3.zero;
		sDiff = Vector3.zero;
		eDiff= Vector3.zero;

		RaycastHit _hit;
		// The raycast only runs when nothing was preset, so a line passed in by StartDragLine
		// bypasses the group logic below.
		if (point == null && line == null && Physics.Raycast (WECommonGUI.handler.myCam.ScreenPointToRay (InputVCR.handler.mousePosition), out _hit, 100f, 1 << LayerMask.NameToLayer ("2DWalls"))) {
			line = _hit.transform.GetComponent<WELine> ();

			if (line != null) {
				//если у линии выключено перетаскивание или мы щелкнули по ней, после чего повели мышкой, отменяем действие
				if (!line.dragable || WECommonGUI.hovered != line) {
					line = null;
					dragging = false;
					yield break;
				}

				WEDragSection _sec = new WEDragSection ();
				_sec.points = new List<WEDragPoint> ();
				diff = line.PointOnThis (WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition));
				// Right button moves only the endpoint nearer the cursor: if start is farther than
				// end, end is picked, and on a tie start is picked.
				if (InputVCR.handler.GetMouseButtonDown (1)) {
					if (Vector3.Distance (WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition), line.start.transform.position) > Vector3.Distance (WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition), line.end.transform.position)) {
						_sec.points.Add (new WEDragPoint (line.end));
					} else {
						_sec.points.Add (new WEDragPoint (line.start));
					}
					WECommonGUI.controlCamera = false;
				} else {
					Vector3 _normal = line.type == WELine.LineType.horizontal ? Vector3.right : Vector3.up;   // along the line: the points in its row move with it
					// Casts 200 units along the line's own axis, starting 100 back from the end,
					// so every SimplePoint in the same row or column is collected and moves with
					// the line.
					RaycastHit[] _h = Physics.RaycastAll(line.end.transform.position - _normal.normalized * 100f, _normal.normalized, 200f, 1 << LayerMask.NameToLayer ("SimplePoint"));
					WEPoint _p = null;
					for (int i = 0; i < _h.Length; i++) {
						_p = _h [i].transform.GetComponent<WEPoint> ();
						if(_p!=null){
							FUtilities.AddIfNotContains(_sec.points, new WEDragPoint(_p));
						}
					}
					// Second cast runs from 100 past the start back the other way, so points on
					// either side of the line are added too.
					_h = Physics.RaycastAll(line.start.transform.position + _normal.normalized * 100f, -_normal.normalized, 200f, 1 << LayerMask.NameToLayer ("SimplePoint"));
					_p = null;
					for (int i = 0; i < _h.Length; i++) {
						_p = _h [i].transform.GetComponent<WEPoint> ();
						if(_p!=null){
							FUtilities.AddIfNotContains(_sec.points, new WEDragPoint(_p));
						}
					}
				}


				// With no points found, control falls through and line is still set, so the plain
				// midpoint drag below is used.
				if (_sec.points.Count > 0) {
					// Cleared before handing off, because DragPointsGroup exits at once when
					// dragging is already true.
					dragging = false;
					yield return StartCoroutine (DragPointsGroup (_sec, line));
					line = null;
					yield break;
				}
			}
		}


		if (line == null && point == null) {
			dragging = false;
			yield break;
		}

		if (line != null) {
			// Worked example: start (0,0), end (4,0) gives diff (2,0), sDiff (2,0), eDiff (-2,0);
			// moving the midpoint to (2,3) puts the ends at (0,3) and (4,3).
			diff = Vector3.Lerp (line.start.transform.position, line.end.transform.position, 0.5f);
			sDiff = diff - line.start.transform.position;
			eDiff = diff - line.end.transform.position;
		}
		if (point != null) {
			diff = WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition) - point.transform.position;
		}
		startPos = WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition);
		bool _mouseMoved = true;

		// Waits until the cursor's world position changes; a left release before that marks the
		// press as a click, and the drag loop is skipped.
		while(startPos == WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition)){
			if (InputVCR.handler.GetMouseButtonUp (0)) {
				_mouseMoved = false;
				break;
			}

			yield return null;
		}




		// Each frame the grabbed item follows the cursor until either button is released.
		while(_mouseMoved){
			if (InputVCR.handler.GetMouseButtonUp (0)) {
				break;
			}

			if (InputVCR.handler.GetMouseButtonUp (1)) {
				WECommonGUI.controlCamera = false;
				break;
			}


			if (point != null) {
				DragPoint (point);
			} else if (line != null) {
				DragLine (line);
			}



			yield return null;
		}



		// A drop onto another point merges the two, and a drop onto a line splits that line.
		if (point != null) {
			CheckDragedPoint (point);
		}
		if (line != null) {
			CheckDraggedLine (line);

		}
		// Waiting a frame lets objects destroyed during the merge or split be removed before the
		// sections are rebuilt.
		yield return null;

		WECommonGUI.handler.UpdateSections ();


		point = null;
		line = null;
		dragging = false;
	}

	public void DragSection(WESection _s){
		StartCoroutine (DragSection(new WEDragSection(_s)));
	}

	IEnumerator DragPointsGroup(WEDragSection _s, WELine _l){
		if (dragging)
			yield break;

		WECommonGUI.handler.InitURState ();

		// Perpendicular to the line, the opposite of the axis used to collect the points, so the
		// group slides across the line's direction.
		Vector3 _normal = _l.type == WELine.LineType.horizontal ? Vector3.up : Vector3.right;
		dragging = true;
		// Large starting limits mean the drag is effectively unbounded in a direction where no
		// point lies ahead.
		float forward = 10000;
		float back = 10000;

		RaycastHit _hit;
		foreach (WEDragPoint _p in _s.points) {//нахождения расстоения до следующих сечений для ограничения дистанции перетаскивания
			if(Physics.Raycast(_p.point.transform.position, _normal, out _hit, Mathf.Infinity, 1 << LayerMask.NameToLayer ("SimplePoint")) && _hit.distance < forward){
				forward = _hit.distance;
			}
			if(Physics.Raycast(_p.point.transform.position, -_normal, out _hit, Mathf.Infinity, 1 << LayerMask.NameToLayer ("SimplePoint")) && _hit.distance < back){
				back = _hit.distance;
			}
		}

		startPos = WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition);


		// With Control held on a level horizontal line, only the line's two ends are dragged.
		// Where more points lie beyond an end, a vertical line is inserted there first, so the
		// line detaches from its row.
		if (HotKeysManager.ControlDown && _l.type == WELine.LineType.horizontal && _l.start.transform.position.y.Approximately (_l.end.transform.position.y)) {
			Vector3 _n = (_l.end.transform.position - _l.start.transform.position).normalized;
			RaycastHit[] _h = Physics.RaycastAll(_l.end.transform.position, _n, 200f, 1 << LayerMask.NameToLayer ("SimplePoint"));

			_s.points = new List<WEDragPoint> ();

			if (_h.Length >= 1) {
				WECommonGUI.InsertLineInPoint (_l.end, _l, WELine.LineType.vertical);
			}
			if (Physics.RaycastAll (_l.start.transform.position, -_n, 200f, 1 << LayerMask.NameToLayer ("SimplePoint")).Length >= 1) {
				WECommonGUI.InsertLineInPoint (_l.start, _l, WELine.LineType.vertical);
			}

			_s.points.Add (new WEDragPoint (_l.start));
			_s.points.Add (new WEDragPoint (_l.end));
		}


		bool _mouseMoved = true;
        // Right release without movement opens the line's UI in administrator or editor mode and
        // gives control back to the camera.
        while (startPos == WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition)){
            if (InputVCR.handler.GetMouseButtonUp(0)){
                _mouseMoved = false;
                break;
            }
            else if (InputVCR.handler.GetMouseButtonUp(1)){
                if(HiddenControlPanel.AdministaratorModeEnabled || Application.isEditor){
                    _l.ShowUI();
                }
                _mouseMoved = false;
                WECommonGUI.controlCamera = true;
                break;
            }
            
            yield return null;
        }


			// Sent once before the drag loop, including when the press ended without movement.
			WECommonGUI.handler.sections.BroadcastMessage ("StartChangeSize", _s.points, SendMessageOptions.DontRequireReceiver);
			WECommonGUI.handler.sections.BroadcastMessage ("UpdateMyOpenPart", true, SendMessageOptions.DontRequireReceiver);



		while(_mouseMoved){
			if (InputVCR.handler.GetMouseButtonUp (0)) {
				break;
			}

			if (InputVCR.handler.GetMouseButtonUp (1)) {
				WECommonGUI.controlCamera = true;
				break;
			}

			Vector3 _curr = WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition);

			// Holding left constrains the move to the normal; otherwise each point follows the
			// cursor freely.
			if (InputVCR.handler.GetMouseButton (0)) {
				Vector3 _drag = Vector3.Project (_curr - startPos, _normal);

				if (Mathf.Sign (Mathf.Cos (Vector3.Angle (_drag, _normal))) > 0f) {
					// Keeps a 0.025 gap before the nearest point ahead; with forward 2, the group
					// can move at most 1.975 along the normal.
					if (_drag.magnitude >= forward - 0.025f) {
						_drag = _normal * (forward - 0.025f);
					}
				} else {
					if (_drag.magnitude >= back - 0.025f) {
						_drag = -_normal * (back - 0.025f);
					}
				}

				for (int i = 0; i < _s.points.Count; i++) {
					// diff is the cursor minus localPosition at creation, so with zero drag each
					// point stays where it was and then shifts by exactly _drag.
					currPos = (startPos + _drag - _s.points [i].diff);
					currPos = new Vector3 (currPos.x, currPos.y, 0f);
					_s.points [i].point.transform.localPosition = currPos;
					_s.points [i].point.RecountLines (true);
				}
			} else {
				for (int i = 0; i < _s.points.Count; i++) {
					currPos = (_curr - _s.points [i].diff);
					currPos = new Vector3 (currPos.x, currPos.y, 0f);
					_s.points [i].point.transform.localPosition = currPos;
					_s.points [i].point.RecountLines (true);
				}
			}

				WECommonGUI.handler.UpdateWindowSize(); 

			yield return null;
		}



		// Merges and splits run for every moved point only after release.
		for (int i = 0; i < _s.points.Count; i++) {
			CheckDragedPoint (_s.points [i].point);
		}


        // Rebuilding of the sections starts only after a physics step and a frame have passed, and
        // it runs in several stages split by frames.
        yield return new WaitForFixedUpdate();

        yield return null;

		WECommonGUI.handler.UpdateSections ();
		yield return null;
		yield return null;
		WECommonGUI.handler.RecalcSection();
		yield return null;

		// Closes the change opened by InitURState at the start of this coroutine; dragging is
		// cleared last so no new group drag starts mid-update.
		WECommonGUI.handler.CheckAddUR ();

		dragging = false;
	}

	/// <summary>
	/// Moves a whole section's points, each keeping its own offset from the cursor, with axis
	/// snapping applied per point.
	/// </summary>
	IEnumerator DragSection(WEDragSection _s){
		if (dragging)
			yield break;
		
		dragging = true;

		startPos = WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition);

		bool _mouseMoved = true;
		while(startPos != WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition)){
			if (InputVCR.handler.GetMouseButtonUp (0)) {
				_mouseMoved = false;
				break;
			}

			yield return null;
		}


		while(_mouseMoved){
			if (InputVCR.handler.GetMouseButtonUp (0)) {
				break;
			}


			for (int i = 0; i < _s.points.Count; i++) {
				// World position is set here, while DragPoints below sets localPosition.
				currPos = (WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition) - _s.points [i].diff);
				currPos = new Vector3 (currPos.x, currPos.y, 0f);
				currPos = CheckDragPoint (currPos, _s.points [i].point.transform);
				_s.points [i].point.transform.position = currPos;
				_s.points [i].point.RecountLines (false);
			}

			WECommonGUI.handler.RecountAllSections();

			yield return null;
		}




		for (int i = 0; i < _s.points.Count; i++) {
			CheckDragedPoint (_s.points [i].point);
		}



		dragging = false;
	}

	/// <summary>
	/// Same loop as DragSection for a loose list of points.
	/// </summary>
	IEnumerator DragPoints(List<WEDragPoint> _p){
		if (dragging)
			yield break;

		dragging = true;

		startPos = WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition);

		bool _mouseMoved = true;
		while(startPos != WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition)){
			if (InputVCR.handler.GetMouseButtonUp (0)) {
				_mouseMoved = false;
				break;
			}

			yield return null;
		}


		while(_mouseMoved){
			if (InputVCR.handler.GetMouseButtonUp (0)) {
				break;
			}


			for (int i = 0; i < _p.Count; i++) {
				currPos = WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition) - _p [i].diff;
				currPos = new Vector3 (currPos.x, currPos.y, 0f);
				currPos = CheckDragPoint(currPos, _p [i].point.transform);
				_p [i].point.transform.localPosition = currPos;
				_p [i].point.RecountLines (false);
			}

			WECommonGUI.handler.RecountAllSections();

			yield return null;
		}



		for (int i = 0; i < _p.Count; i++) {
			CheckDragedPoint (_p [i].point);
		}

		dragging = false;
	}

	void CheckDraggedLine(WELine _l){
		// The end is captured before the start is checked, so the original end is still checked if
		// handling the start rewires the line.
		WEPoint _p = _l.end;
		CheckDragedPoint (_l.start);
		CheckDragedPoint (_p);
	}

	/// <summary>
	/// Returns 1 after merging into a colliding point, 2 after splitting a colliding line, and 0
	/// otherwise; a point collision takes precedence.
	/// </summary>
	public static int CheckDragedPoint(WEPoint _p){
		_p.RecountLines(false);
		_p.CheckCollisions ();
		if (_p.colPoint != null) {
			Replacepoints (_p.colPoint, _p);
			return 1;
		} else if (_p.colLine != null) {
			SplitLine (_p.colLine, _p);
			return 2;
		}
		return 0;
	}
		
	public static void SplitLine(WELine _l, WEPoint _p){
		// Moves the point onto the line before it is linked in.
		Vector3 _pos = _l.PointOnThis (_p.transform.position);
		_p.transform.localPosition = _pos;

		// Already connected to this line, so there is nothing to split.
		if (_p.HasLine (_l.transform))
			return;

		List<WELine> _rem = new List<WELine> ();
		// Lines from the point to either end of the split line would duplicate the two new halves,
		// so they are collected and destroyed at the end.
		for (int i = 0; i < _p.lines.Count; i++) {
			if(_p.lines[i].GetOtherpoint(_p).id == _l.end.id || _p.lines[i].GetOtherpoint(_p).id == _l.start.id){
				_rem.Add (_p.lines [i]);
			}
		}



		// Example: line A–B split at P becomes A–P, and a new line P–B copies its type, dragable
		// flag and radius.
		WEPoint _newEnd = _l.end;

		_newEnd.RemoveLine (_l);
		_l.end = _p;
		_p.AddLine ( _l);
		_l.UpdateKofr ();

		WELine _newLine = WECommonGUI.CreateLine ();
		_newLine.type = _l.type;
		_newLine.dragable = _l.dragable;
		_newLine.radius = _l.radius;

		_newLine.start = _p;
		_newLine.end = _newEnd;

		_p.AddLine(_newLine);
		_newEnd.AddLine(_newLine);
		_newLine.UpdateKofr ();

		_p.RecountLines (false);
		_newEnd.RecountLines (false);
		_newLine.RecountMesh ();

		while (_rem.Count > 0) {
			_rem [0].DestroyThis ();
			_rem.RemoveAt (0);
		}
		_p.colLine = null;
	}

	static void Replacepoints(WEPoint _from, WEPoint _to){
		// _to takes _from's place and inherits all its lines.
		_to.transform.position = _from.transform.position;
		List<WELine> _rem = new List<WELine> ();
		for (int i = 0; i < _from.lines.Count; i++) {
			for (int j = 0; j < _to.lines.Count; j++) {
				// Marks _from's lines that would duplicate a connection: one that runs to _to
				// itself, or to a point _to already links to.
				if( _from.lines[i].GetOtherpoint(_from) == _to || _from.lines[i].GetOtherpoint(_from) == _to.lines[j].GetOtherpoint(_to))
					_rem.Add (_from.lines [i]);
			}
		}

		for (int i = 0; i < _from.lines.Count; i++) {
			_from.lines[i].ReplacePoint (_from, _to);
			_to.lines.Add (_from.lines [i]);
		}
		for (int i = 0; i < _rem.Count; i++) {
			_rem [i].start.lines.Remove (_rem [i]);
			_rem [i].end.lines.Remove (_rem [i]);
			Destroy (_rem [i].gameObject);
		}
		Destroy (_from.gameObject);
		_to.RecountLines (false);
		// A point left with no lines after the merge is removed as well.
		if(_to.lines.Count == 0)
			Destroy (_to.gameObject);
	}


	void DragPoint(WEPoint _p){
		currPos = (WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition) - diff);
		currPos = new Vector3 (currPos.x, currPos.y, 0f);
		currPos = CheckDragPoint(currPos, _p.transform);
		_p.transform.position = currPos;
	}

	void DragLine(WELine _l){
		// The new midpoint comes from the line through diff in the direction of getNormal and the
		// cursor, then it is snapped against the start point's layer.
		currPos = FUtilities.MinDistToLinePosXY (diff, diff + _l.getNormal, WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition));
		currPos = new Vector3 (currPos.x, currPos.y, 0f);
		currPos = CheckDragPoint (currPos, line.start.transform);
		_l.start.transform.position = currPos - sDiff;
		_l.end.transform.position = currPos - eDiff;
	}

	/// <summary>
	/// Scratch position shared by all the drag routines; it holds no state between frames.
	/// </summary>
	Vector3 currPos;
	/// <summary>
	/// Snaps a proposed position into alignment with other objects on t's layer. A horizontal
	/// 100-unit ray through _curr that hits another object makes the result take its y, and a
	/// vertical ray makes it take its x. Red guide lines are queued for each axis that matched, and
	/// z is forced to 0.
	/// </summary>
	Vector3 CheckDragPoint(Vector3 _curr, Transform t){
		RaycastHit _hitX = new RaycastHit();
		RaycastHit _hitY = new RaycastHit();
		Vector3 _currE = _curr;//для возращения точки к точкам, которые нашли свое пересечение
		bool _findX;
		bool _findY;
		float _dist = 0;

		RaycastHit[] _hits;
		_findX = false;_dist = 0;//нахождения пересечения на прямой от этой точки на оси X и на Y
		_hits = Physics.RaycastAll (_curr - Vector3.right * 50f, Vector3.right, 100f, FUtilities.GetMaskForLayers(new int[]{t.gameObject.layer}));
		for (int i = 0; i < _hits.Length; i++) {
			if (_hits [i].transform != t && Vector3.Distance (_hits [i].transform.position, _curr) > _dist) {
				_findX = true;
				_hitX = _hits [i];
				_dist = Vector3.Distance (_hits [i].transform.position, t.position);
				_currE = new Vector3 (_currE.x, _hitX.transform.position.y, _currE.z);

			}
		}
		_findY = false;_dist = 0;
		_hits = Physics.RaycastAll (_curr - Vector3.up * 50f, Vector3.up, 100f, FUtilities.GetMaskForLayers(new int[]{t.gameObject.layer}));
		for (int i = 0; i < _hits.Length; i++) {
			if (_hits [i].transform != t && Vector3.Distance (_hits [i].transform.position, _curr) > _dist) {
				_findY = true;
				_hitY = _hits [i];
				_dist = Vector3.Distance (_hits [i].transform.position, t.position);
				_currE = new Vector3 (_hitY.transform.position.x, _currE.y, _currE.z);
			}
		}

		if (_findX) {
			GLDrawer.AddDrawer (() => {
				GL.Color(Color.red);
				GL.Begin(GL.LINES);
				GL.Vertex (_hitX.transform.position - Vector3.right * 50f);
				GL.Vertex (_hitX.transform.position + Vector3.right * 50f);
				GL.End();
			});
		}
		if (_findY) {
			GLDrawer.AddDrawer (() => {
				GL.Color(Color.red);
				GL.Begin(GL.LINES);
				GL.Vertex (_hitY.transform.position - Vector3.up * 50f);
				GL.Vertex (_hitY.transform.position + Vector3.up * 50f);
				GL.End();
			});
		}

		_currE = new Vector3 (_currE.x, _currE.y, 0f);
		return _currE;
	}

}

/// <summary>
/// The parameterless constructor leaves points null, so the caller must assign the list.
/// </summary>
public class WEDragSection{
	public WESection section;
	public List<WEDragPoint> points;

	public WEDragSection(){
	}
	public WEDragSection(WESection _sec){
		section = _sec;
		points = new List<WEDragPoint> ();
		for (int i = 0; i < _sec.points.Count; i++) {
			points.Add (new WEDragPoint (_sec.points [i]));
		}
	}
}

public class WEDragObject{
	public Vector3 diff;
}

public class WEDragPoint:WEDragObject{
	public WEPoint point;

	public WEDragPoint(){
	}
	/// <summary>
	/// The offset is taken from the cursor at construction, so the drag point must be built while
	/// the cursor is still at the grab position.
	/// </summary>
	public WEDragPoint(WEPoint _p){
		point = _p;
		diff = WECommonGUI.handler.myCam.ScreenToWorldPoint (InputVCR.handler.mousePosition) - point.transform.localPosition;
	}

}
