/*
 * Lets the user draw cable runs through a room as point polylines, each shown as a tube mesh with
 * a list entry that reports its length. Lines are loaded from the flat's "engineering" option on
 * enable and written back to it before each project save and on disable. CreateLineIE runs once
 * per frame while a line is being drawn. It raycasts the mouse against walls, floor and ceiling,
 * snaps the hit point to the floor or ceiling height, to existing point heights and to the
 * positions of snap points, and adds the point on a click. The dictionary of lines is keyed by
 * each line's UI entry, and it is created lazily and set to null again on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class CommunicationEditManager : MonoBehaviour
{
	public Button btnAddLine;
	public GameObject lineUISource;
	public Material mtGofra;

	public Color snapColor;
	public Color nextPointColor;

	/// <summary>
	/// Static so that EngineeringLine can read mtGofra when it builds a mesh; it is set in Awake,
	/// so a manager must have woken before any line builds its mesh.
	/// </summary>
	static CommunicationEditManager handler;
	Dictionary<GameObject, EngineeringLine> electricalLines;
	/// <summary>
	/// Cross-section shape that is swept along every line's points; it is shared by all lines.
	/// </summary>
	static List<Vector2> contour;

	Hashtable hashEngineering;
	Project currentProject;

	EngineeringLine currLine;
	bool doLine = false;

	GameObject goLastPointPlane = null;
	bool showLastPointPlane;
	private void Awake ()
	{
		handler = this;
		contour = new List<Vector2> ();
		// Angles 0, 30, … 330 give 12 points on a circle of radius 0.008, which makes a thin round
		// tube.
		for (int angl = 0; angl < 360; angl += 30) {
			contour.Add (new Vector2 (Mathf.Cos (angl * Mathf.Deg2Rad) * 0.008f, Mathf.Sin (angl * Mathf.Deg2Rad) * 0.008f));
		}
	}
	private void OnEnable ()
	{
		ProjectsManager.SubscribeOnCurrentProjectChange (OnCurrentProjectChange, true);
		MouseControl.Enable = false;
		// currentProject is dereferenced right after subscribing, so it must already be non-null
		// here.
		currentProject.Flat.EnableBPointColliders (true);
		hashEngineering = currentProject.Flat.GetOption ("engineering");
		if(hashEngineering == null) {
			hashEngineering = new System.Collections.Hashtable ();
		}
		ArrayList arEl = CUtility.TryGetValue (hashEngineering, "electricalLines", null) as ArrayList;
		if(arEl != null) {
			for (int i = 0; i < arEl.Count; i++) {
				// Deserialize already builds the mesh; the returned line is rebuilt once more
				// here.
				AddLine (arEl[i] as Hashtable).UpdateSpline();
			}
		}
		currentProject.OnPreProjectSerialize += OnPreProjectSave;
	}

	private void OnDisable ()
	{
		ProjectsManager.UnSubscribeOnCurrentProjectChange (OnCurrentProjectChange);
		// Saving happens before the lines are destroyed, because OnPreProjectSave reads them from
		// the dictionary.
		OnPreProjectSave ();
		currentProject.OnPreProjectSerialize -= OnPreProjectSave;
		MouseControl.Enable = true;
		currentProject.Flat.EnableBPointColliders (false);
		DestroyLastPointPlane ();
		if (electricalLines != null) {
			foreach (var go in electricalLines.Keys) {
				electricalLines[go].Destroy ();
				Destroy (go);
			}
			// Nulling the dictionary makes the next enable rebuild everything from the saved
			// option.
			electricalLines.Clear ();
			electricalLines = null;
		}
	}

	private void OnCurrentProjectChange(Project project)
	{
		currentProject = project;
	}
	private void OnPreProjectSave ()
	{
		var arElectricalLines = new ArrayList ();
		// With no dictionary, the saved "electricalLines" entry is left as it was and the option
		// is written back unchanged.
		if (electricalLines != null) {
			foreach (var go in electricalLines.Keys) {
				arElectricalLines.Add (electricalLines[go].Serialize());
			}
			CUtility.TrySetValue (hashEngineering, "electricalLines", arElectricalLines);
		}
		currentProject.Flat.SetOption ("engineering", hashEngineering);
	}
	EngineeringLine AddLine ()
	{
		return AddLine (null);
	}

	EngineeringLine AddLine (Hashtable data)
	{
		GameObject gObj = null;
		return AddLine (data, ref gObj);
	}
	/// <summary>
	/// The label number is the dictionary count after the insert, so the third line added reads "3
	/// …", with its length to two decimals. The UI object is the key that DestroyLine later uses to
	/// find the line.
	/// </summary>
	EngineeringLine AddLine (Hashtable data, ref GameObject goUI)
	{
		if(electricalLines == null) {
			electricalLines = new Dictionary<GameObject, EngineeringLine> ();
		}
		goUI = Instantiate (lineUISource);
		goUI.transform.SetParent (lineUISource.transform.parent, false);
		goUI.SetActive (true);
		EngineeringLine newLine = new EngineeringLine ();
		if(data != null) {
			newLine.Deserialize (data);
		}
		electricalLines.Add (goUI, newLine);
		goUI.GetComponent<Text> ().text = string.Format ("{0} Длинна {1} м", electricalLines.Count, newLine.Length.ToString("f2"));
		return newLine;
	}
	public void StartAddLine()
	{
		StartCoroutine (CreateLineIE ());
	}
	IEnumerator CreateLineIE()
	{
		doLine = true;
		btnAddLine.interactable = false;
		UITHintManager.ShowHint("Кликаем на стены пол потолок для добавления точек в линию. Escape - завершение построения.");
		// Only ceiling, floor and Wall3D colliders within 100 units can supply a candidate point.
		int mask = FUtilities.GetMaskForLayers (LayerMask.NameToLayer ("ceil"), LayerMask.NameToLayer ("floor"), LayerMask.NameToLayer("Wall3D"));
		GameObject currLineUI = null;
		currLine = AddLine (null, ref currLineUI);
		Text lineText = currLineUI.GetComponent<Text> ();
		Vector3 pos = Vector3.zero;
		Vector3 norm = Vector3.one;

		float floorHeight = currentProject.Flat.currentFloor.Height;
		while (doLine) {
			yield return null;
			bool hited = false;
			RaycastHit hitInfo;
			hited = Physics.Raycast (FUtilities.MouseRay, out hitInfo, 100, mask);
			if(hited) {
				pos = hitInfo.point;
				norm = hitInfo.normal;
				bool snapOnFloorCeil = false;
				bool snapToBPoint = false;
				// Hits within 0.1 of the floor or ceiling are clamped to y = 0 or to the floor
				// height. For example, y = 2.65 with a height of 2.7 becomes 2.7.
				if(pos.y < 0.1f) {
					pos.y = 0;
					snapOnFloorCeil = true;
				} else if (pos.y > currentProject.Flat.currentFloor.Height - 0.1f) {
					pos.y = currentProject.Flat.currentFloor.Height;
					snapOnFloorCeil = true;
				} else if(hitInfo.collider.gameObject.layer == LayerMask.NameToLayer ("floor")){
					GLDrawer.AddDrawer (() => {
						var doesplayPos = pos + norm * 0.01f;
						GL.Begin (GL.LINES);
						GL.Color (snapColor);
						GL.Vertex (doesplayPos + Vector3.forward * 0.1f + Vector3.right  * 0.1f);
						GL.Vertex (doesplayPos - Vector3.forward * 0.1f + Vector3.right  * 0.1f);
						GL.Vertex (doesplayPos - Vector3.forward * 0.1f + Vector3.right  * 0.1f);
						GL.Vertex (doesplayPos - Vector3.forward * 0.1f - Vector3.right  * 0.1f);
						GL.Vertex (doesplayPos - Vector3.forward * 0.1f - Vector3.right  * 0.1f);
						GL.Vertex (doesplayPos + Vector3.forward * 0.1f - Vector3.right  * 0.1f);
						GL.Vertex (doesplayPos + Vector3.forward * 0.1f - Vector3.right  * 0.1f);
						GL.Vertex (doesplayPos + Vector3.forward * 0.1f + Vector3.right  * 0.1f);
						GL.End ();
					});
				}
				if(snapOnFloorCeil) {
					GLDrawer.AddDrawer (() => {
						var doesplayPos = pos + norm * 0.005f;
						GL.Begin (GL.QUADS);
						GL.Color (snapColor);
						GL.Vertex (doesplayPos + Vector3.forward * 0.1f + Vector3.right * 0.1f);
						GL.Vertex (doesplayPos - Vector3.forward * 0.1f + Vector3.right * 0.1f);
						GL.Vertex (doesplayPos - Vector3.forward * 0.1f - Vector3.right * 0.1f);
						GL.Vertex (doesplayPos + Vector3.forward * 0.1f - Vector3.right * 0.1f);
						GL.End ();
					});
				} else {
					// Otherwise the height snaps to the newest existing point within 0.1 in y. For
					// example, 1.23 next to a point at 1.2 becomes 1.2, which keeps runs level.
					for (int i = currLine.points.Count - 1; i >= 0; i--) {
						if(Mathf.Abs(pos.y - currLine.points[i].y) < 0.1f) {
							pos.y = currLine.points[i].y;
							snapToBPoint = true;
							GLDrawer.DrawLineInScreen (pos, currLine.points[i],  snapColor, true);
							break;
						}

					}
				}
				RaycastHit bPointHit;
				int maskSnapPoints = 1 << LayerMask.NameToLayer ("SnapPoint");
				// Casts 20 units down and then up for wall break points or earlier line points. On
				// a hit it takes their x and z and keeps the chosen height, which allows vertical
				// drops along a wall corner.
				if (Physics.Raycast (new Ray (pos, -Vector3.up), out bPointHit, 20f, maskSnapPoints)
					|| Physics.Raycast (new Ray(pos, Vector3.up), out bPointHit, 20f, maskSnapPoints)) {
					Vector3 bpPos = bPointHit.collider.transform.position;
					if (bPointHit.collider.gameObject.CompareTag ("WallBPoint")) {
						pos = new Vector3(bpPos.x, pos.y, bpPos.z);
						snapToBPoint = true;
						GLDrawer.DrawLineInScreen (bpPos, bpPos + Vector3.up * floorHeight, snapColor, true);
					}else if (bPointHit.collider.gameObject.CompareTag ("LineUPoint")) {
						pos = new Vector3(bpPos.x, pos.y, bpPos.z);
						snapToBPoint = true;
					}
				}
				if(currLine.points.Count > 0) {
					var lineColor = nextPointColor;
					if(snapToBPoint) {
						lineColor = snapColor;
					}
					GLDrawer.DrawLineInScreen (pos, currLine.points[currLine.points.Count-1], lineColor, true);
				}
			}
			// The point is added only after the button is released at the same position, so a drag
			// (for example a camera move) adds nothing. hited and pos come from the frame in which
			// the button went down.
			if(Input.GetMouseButtonDown(0)) {
				var mPos = Input.mousePosition;
				while (Input.GetMouseButton (0)) {
					yield return null;
				}
				if(mPos.ToString().Equals(Input.mousePosition.ToString())) {
					if (hited) {
						currLine.AddPoint (pos);
						// Each placed point gets a small SnapPoint collider tagged LineUPoint, so
						// the vertical snap casts can find it. Because it is parented to the
						// line's object, it is destroyed with the line.
						var o = new GameObject("LinePoint");
						o.layer = LayerMask.NameToLayer ("SnapPoint");
						o.tag = "LineUPoint";
						o.transform.parent = currLine.go.transform;
						o.transform.position = pos;
						var col = o.AddComponent<SphereCollider> ();
						col.radius = 0.05f;
						lineText.text = string.Format ("{0} Длинна {1} м", electricalLines.Count, currLine.Length.ToString ("f2"));
					}
				}
			}
			// A right click without a drag ends the drawing and keeps the line. Escape removes the
			// line being drawn.
			if(Input.GetMouseButtonDown(1)) {
				var mPos = Input.mousePosition;
				while (Input.GetMouseButton (1)) {
					yield return null;
				}
				if(mPos.ToString().Equals(Input.mousePosition.ToString())) {
					break;
				}
			}
			if (Input.GetKeyDown(KeyCode.Escape)) {
				DestroyLine (currLineUI);
				break;
			} else if(Input.GetKeyDown(KeyCode.Space) && currLine.points.Count > 0) {
				showLastPointPlane = !showLastPointPlane;
				ShowLastPointPlane (showLastPointPlane);
			}
		}
		// Runs on every exit path and restores the button and the plane state.
		btnAddLine.interactable = true;
		DestroyLastPointPlane ();
		doLine = false;
	}
	void ShowLastPointPlane(bool show)
	{
		// Hiding when no plane exists does nothing.
		if(!show && goLastPointPlane == null) {
			return;
		}
		if(goLastPointPlane == null) {
			goLastPointPlane = new GameObject ("LastPointPlane");
			// On the floor layer, the plane is hit by the drawing raycast, so points can be placed
			// in mid-air at the last point's height. When hidden, it is moved 10000 units down
			// instead of being destroyed.
			goLastPointPlane.layer = LayerMask.NameToLayer ("floor");
			var coll = goLastPointPlane.AddComponent<BoxCollider> ();
			coll.size = new Vector3 (100, 0, 100);
			coll.center = Vector3.zero;
		}
		goLastPointPlane.transform.position = show ? currLine.points[currLine.points.Count - 1] : -Vector3.up * 10000;
		UITHintManager.ShowHint (show ? "Построение в плоскости последней точки" : "Построение в обычном режиме");
	}
	void DestroyLastPointPlane()
	{
		Destroy (goLastPointPlane);
	}
	public void DestroyLine(GameObject ui)
	{
		electricalLines[ui].Destroy ();
		electricalLines.Remove (ui);
		Destroy (ui);
		// This also ends a running CreateLineIE loop at its next check.
		doLine = false;
	}
	class EngineeringLine
	{
		string name = string.Empty;
		public List<Vector3> points;
		public GameObject go;

		public EngineeringLine()
		{
			points = new List<Vector3> ();
		}

		public void Destroy()
		{
			Object.Destroy (go);
		}

		public void Deserialize(Hashtable data)
		{
			ArrayList arPoints = CUtility.TryGetValue (data, "points", null) as ArrayList;
			if(this.points == null) {
				points = new List<Vector3> ();
			}
			if (arPoints != null) {
				// Points are stored as a flat list of x, y, z values, so the count must be a
				// multiple of three; a partial triple at the end indexes past the list.
				for (int i = 0; i < arPoints.Count; i+=3) {
					points.Add (new Vector3 (CUtility.TryCastToFloat(arPoints[i], 0), CUtility.TryCastToFloat (arPoints[i+1], 0), CUtility.TryCastToFloat (arPoints[i+2], 0)));
				}
			}
			UpdateSpline ();
		}
		public Hashtable Serialize()
		{
			var elLine = new Hashtable ();
			// Deserialize ignores "type"; it reads only "points".
			elLine.Add ("type", "ElectricalCable");
			ArrayList arContourPoints = new ArrayList ();
			for (int i = 0; i < points.Count; i++) {
				arContourPoints.Add (points[i].x);
				arContourPoints.Add (points[i].y);
				arContourPoints.Add (points[i].z);
			}
			elLine.Add ("points", arContourPoints);
			return elLine;
		}

		public void UpdateSpline()
		{
			if (points == null)
				return;
			// The mesh object is created lazily on the first build and reused after that.
			if (go == null) {
				go = new GameObject (name);
				go.AddComponent<MeshFilter> ();
				var mr = go.AddComponent<MeshRenderer> ();
				mr.material = CommunicationEditManager.handler.mtGofra;
			}
			Mesh newMesh = GUtilities.BuildContourElementByPointsN (points, contour, false);

			var mf = go.GetComponent<MeshFilter> ();
			if (mf != null) {
				// The previous mesh is destroyed before it is replaced, so each rebuild leaves
				// only one mesh per line.
				Object.Destroy (mf.sharedMesh);
				mf.sharedMesh = newMesh;
			}
		}

		public void AddPoint(Vector3 point)
		{
			if(points == null) {
				points = new List<Vector3> ();
			}
			points.Add (point);
			UpdateSpline ();
		}

		public float Length {
			get {
				float length = 0;
				// The sum of segment lengths. For example, (0,0,0)→(3,0,0)→(3,4,0) gives 3 + 4 =
				// 7. Zero or one point gives 0.
				if(points != null && points.Count > 1) {
					for (int i = 0; i < points.Count - 1; i++) {
						length += Vector3.Magnitude (points[i] - points[i + 1]);
					}
				}
				return length;
			}
		}
	}
}
